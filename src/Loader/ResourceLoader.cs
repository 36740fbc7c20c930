/*
 * Pairs a resource's Url with an abstract LoadAsync that subclasses implement to produce a T.
 */
using System.Threading.Tasks;

namespace WelneLio.Loader
{
    public interface IResourceInfo
    {
        string Url { get; }
    }

    public abstract class ResourceLoader<T>
    {
        protected ResourceLoader(IResourceInfo info)
        {
            ResourceInfo = info;
        }

        public IResourceInfo ResourceInfo { get; }

        public abstract Task<T> LoadAsync();
    }
}
