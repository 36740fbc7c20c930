namespace WelneLio
{
    /// <summary>
    /// Updated once a frame by whoever runs it, until IsDisposed is set.
    /// </summary>
    public interface IUpdatable
    {
        bool IsDisposed { get; }

        void Update();
    }
}
