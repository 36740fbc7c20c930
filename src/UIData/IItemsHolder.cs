namespace UIData
{
    /// <summary>
    /// The caller's list of containers, kept in the order of the items.
    /// </summary>
    public interface IItemsHolder<ItemContainer>
    {
        ItemContainer this[int index] { get; }

        void Insert(ItemContainer container, int index);

        void RemoveAt(int index);
    }

    public delegate ItemContainer CreateFunc<Item, ItemContainer>(Item item, int index);

    /// <summary>
    /// oldItem is default for a new container, and the same as newItem for an update in place.
    /// </summary>
    public delegate void UpdateAction<Item, ItemContainer>(Item oldItem, Item newItem, int index, string propertyName, ItemContainer container);
}
