/*
 * Containers hear of a changed item at an index through a typed or an untyped interface.
 */
namespace UIData
{
    public interface IItemContainer<Item>
    {
        void InvalidateData(Item oldItem, Item newItem, int index, string propertyName);
    }

    public interface IItemContainer
    {
        void InvalidateData(object oldItem, object newItem, int index, string propertyName);
    }
}
