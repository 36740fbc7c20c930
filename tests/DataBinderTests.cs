/*
 * Tests DataBinder, which keeps a holder's containers lined up with an ObservableCollection and
 * passes item property changes on to them. Item reports whether any handler is attached to
 * PropertyChanged. Container logs each typed update and whether it was disposed, and Holder is a
 * List that also records its own disposal. The tests check container order after collection
 * changes, the old and new items passed on replace and update, unsubscribing on remove, clear and
 * dispose, and the object route for containers that have no typed interface.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using UIData;
using Xunit;

public class DataBinderTests
{
    public class Item : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while any handler is attached, which lets the tests see that the binder has
        /// unsubscribed.
        /// </summary>
        public bool Subscribed => PropertyChanged != null;

        public void Change(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Takes typed updates; an untyped one would throw.
    /// </summary>
    public class Container : IItemContainer<Item>, IItemContainer, IDisposable
    {
        public readonly List<(Item Old, Item New, int Index, string PropertyName)> Updates = new();
        public bool Disposed;

        public void InvalidateData(Item oldItem, Item newItem, int index, string propertyName) =>
            Updates.Add((oldItem, newItem, index, propertyName));

        /// <summary>
        /// Because this throws, a passing test shows the binder used the typed overload whenever a
        /// container offered it.
        /// </summary>
        void IItemContainer.InvalidateData(object oldItem, object newItem, int index, string propertyName) =>
            throw new InvalidOperationException("untyped update");

        public void Dispose() => Disposed = true;
    }

    public class RawContainer : IItemContainer
    {
        public object Item;

        public void InvalidateData(object oldItem, object newItem, int index, string propertyName) => Item = newItem;
    }

    /// <summary>
    /// The caller's list view.
    /// </summary>
    public class Holder<T> : List<T>, IItemsHolder<T>, IDisposable
    {
        public bool Disposed;

        /// <summary>
        /// IItemsHolder passes the container before the index; this forwards them in List.Insert's
        /// reversed order.
        /// </summary>
        public void Insert(T container, int index) => Insert(index, container);

        public void Dispose() => Disposed = true;
    }

    /// <summary>
    /// A field initializer, so each test gets an empty holder of its own.
    /// </summary>
    readonly Holder<Container> _holder = new();

    [Fact]
    public void BindingCreatesTheContainersOfTheItemsInOrder()
    {
        var items = new ObservableCollection<Item> { new(), new() };
        DataBinder.New(items, _holder);
        // The first binding gives each container exactly one update: a null old item, its item as
        // the new one, its index, and a null property name.
        Assert.Equal(new[] { ((Item)null, items[0], 0, (string)null) }, _holder[0].Updates);
        Assert.Equal(new[] { ((Item)null, items[1], 1, (string)null) }, _holder[1].Updates);
    }

    [Fact]
    public void AddInsertRemoveMoveAndClearKeepTheContainersAtTheItemsIndexes()
    {
        Item a = new(), b = new(), c = new();
        var items = new ObservableCollection<Item>();
        DataBinder.New(items, _holder);
        items.Add(a);
        items.Add(c);
        items.Insert(1, b);
        // Add, Add and Insert at 1 must leave the containers in item order a, b, c. Each container
        // also has a single update, so inserting did not update the others again.
        Assert.Equal(new[] { a, b, c }, _holder.Select(container => container.Updates.Single().New));
        var removed = _holder[1];
        items.RemoveAt(1);
        Assert.True(removed.Disposed);
        Assert.False(b.Subscribed);
        // After the removal, the two remaining containers still hold only their first update.
        Assert.Equal(new[] { a, c }, _holder.Select(container => container.Updates.Single().New));
        items.Move(0, 1);
        // After moving a from index 0 to 1, the latest update of each container, in holder order,
        // names c and then a.
        Assert.Equal(new[] { c, a }, _holder.Select(container => container.Updates.Last().New));
        items.Clear();
        items.Add(b);
        // Clear unsubscribes a, and adding b afterwards leaves exactly one container, for b.
        Assert.False(a.Subscribed);
        Assert.Same(b, _holder.Single().Updates.Last().New);
    }

    [Fact]
    public void ReplaceUpdatesTheContainerAndMovesThePropertySubscription()
    {
        var old = new Item();
        var replacement = new Item();
        var items = new ObservableCollection<Item> { old };
        DataBinder.New(items, _holder);
        items[0] = replacement;
        old.Change("Name");
        replacement.Change("Name");
        // Skip(1) drops the first binding update. The replace arrives as old to replacement with a
        // null property name. The change raised on old is ignored, and the change on replacement
        // arrives with the same item as both old and new.
        Assert.Equal(new[] { (old, replacement, 0, (string)null), (replacement, replacement, 0, "Name") }, _holder[0].Updates.Skip(1));
    }

    [Fact]
    public void UpdatesPassTheSameItemAsOldAndNew()
    {
        var items = new ObservableCollection<Item> { new(), new() };
        var binder = DataBinder.New(items, _holder);
        // UpdateAll reaches every container, while Update reaches only index 1.
        binder.UpdateAll("All");
        binder.Update(1, "One");
        Assert.Equal((items[0], items[0], 0, "All"), _holder[0].Updates.Last());
        Assert.Equal((items[1], items[1], 1, "One"), _holder[1].Updates.Last());
    }

    [Fact]
    public void DisposeUnsubscribesAndDisposesTheHolder()
    {
        var items = new ObservableCollection<Item> { new() };
        DataBinder.New(items, _holder).Dispose();
        // This add comes after Dispose, so the holder must still contain a single container.
        items.Add(new Item());
        Assert.False(items[0].Subscribed);
        Assert.Single(_holder);
        Assert.True(_holder.Disposed);
    }

    [Fact]
    public void UntypedContainersGetObjectUpdates()
    {
        var items = new ObservableCollection<Item> { new() };
        var holder = new Holder<RawContainer>();
        // RawContainer has only the untyped interface, so the item reaches it as an object.
        DataBinder.New(items, holder);
        Assert.Same(items[0], holder[0].Item);
    }
}
