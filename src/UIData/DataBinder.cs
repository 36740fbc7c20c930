/*
 * Keeps an items holder in step with a sequence of items, one container per item at the same
 * index. Containers are made by a create function and filled by an update action. If the sequence
 * raises collection-change events, adds, removes, replaces, moves and resets are mirrored in the
 * holder. If an item raises property-change events, its container is updated again. A list of
 * unsubscribe actions tracks the holder index for index. The begin and end callbacks bracket each
 * batch of changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace UIData
{
    public class DataBinder
    {
        public static DataBinder<Item, ItemContainer> New<Item, ItemContainer>(
            IEnumerable<Item> items,
            IItemsHolder<ItemContainer> itemsHolder,
            CreateFunc<Item, ItemContainer> create,
            UpdateAction<Item, ItemContainer> update,
            Action beginUpdate = null,
            Action endUpdate = null) =>
            new DataBinder<Item, ItemContainer>(items, itemsHolder, create, update, beginUpdate, endUpdate);

        public static DataBinder<Item, ItemContainer> New<Item, ItemContainer>(
            IEnumerable<Item> items,
            IItemsHolder<ItemContainer> itemsHolder,
            CreateFunc<Item, ItemContainer> create,
            Action beginUpdate = null,
            Action endUpdate = null)
        {
            // The default update tries the typed container interface first, then the untyped one.
            // A container with neither is left alone.
            return new DataBinder<Item, ItemContainer>(items, itemsHolder, create, (oldItem, newItem, index, propertyName, container) =>
            {
                if (container is IItemContainer<Item> typed)
                {
                    typed.InvalidateData(oldItem, newItem, index, propertyName);
                }
                else if (container is IItemContainer raw)
                {
                    raw.InvalidateData(oldItem, newItem, index, propertyName);
                }
            }, beginUpdate, endUpdate);
        }

        public static DataBinder<Item, ItemContainer> New<Item, ItemContainer>(
            IEnumerable<Item> items,
            IItemsHolder<ItemContainer> list)
            where ItemContainer : new() =>
            New(items, list, (item, index) => new ItemContainer());
    }

    public class DataBinder<Item, ItemContainer> : IDisposable
    {
        private IEnumerable<Item> _items;
        private IItemsHolder<ItemContainer> _itemsHolder;
        private readonly CreateFunc<Item, ItemContainer> _create;
        private readonly UpdateAction<Item, ItemContainer> _update;
        private readonly Action _begin;
        private readonly Action _end;

        /// <summary>
        /// Each entry sits at the same index as its container in the holder. The entry is null for
        /// items that do not raise property changes, so Count always equals the container count.
        /// </summary>
        private List<Action> _disposers = new List<Action>();

        public DataBinder(
            IEnumerable<Item> items,
            IItemsHolder<ItemContainer> itemsHolder,
            CreateFunc<Item, ItemContainer> create,
            UpdateAction<Item, ItemContainer> update,
            Action beginUpdate,
            Action endUpdate)
        {
            _items = items;
            _itemsHolder = itemsHolder;
            _create = create;
            _update = update;
            _begin = beginUpdate;
            _end = endUpdate;

            // Items already in the collection go through the same Add path as later additions, so
            // they are created and subscribed the same way, from index 0.
            if (items is INotifyCollectionChanged notify)
            {
                notify.CollectionChanged += CollectionChanged;
            }

            if (items.Any())
            {
                Insert(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items.ToArray(), 0));
            }
        }

        public void Update(int index)
        {
            Update(index, null);
        }

        public void Update(int index, string propertyName)
        {
            // ElementAt walks the sequence again, and the same item is passed as both the old and
            // the new value.
            var item = _items.ElementAt(index);
            var container = _itemsHolder[index];
            _update(item, item, index, propertyName, container);
        }

        public void UpdateAll()
        {
            UpdateAll(null);
        }

        public void UpdateAll(string propertyName)
        {
            int index = 0;
            _begin?.Invoke();
            foreach (var item in _items)
            {
                // This relies on the holder having a container at every item index.
                var container = _itemsHolder[index];
                _update(item, item, index, propertyName, container);
                index++;
            }
            _end?.Invoke();
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    Insert(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Remove(e);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    Replace(e);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Remove uses the old index and items, while Insert uses the new ones. A moved
                    // item therefore gets a new container from create, for example dropped at 0
                    // and rebuilt at 2.
                    Remove(e);
                    Insert(e);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Every container goes, then the items are read again from index 0.
                    _begin?.Invoke();
                    while (_disposers.Count > 0) RemoveAt(0);
                    // The rebuild below brackets itself, so a reset gives two begin/end batches.
                    _end?.Invoke();
                    if (_items.Any()) Insert(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _items.ToArray(), 0));
                    break;
            }
        }

        void Insert(NotifyCollectionChangedEventArgs e)
        {
            int startIndex = e.NewStartingIndex;
            int itemCount = e.NewItems.Count;
            _begin?.Invoke();
            for (int i = 0; i < itemCount; i++)
            {
                var item = (Item)e.NewItems[i];
                // Items go to consecutive slots, so two items starting at 3 land at 3 and 4.
                var index = i + startIndex;
                var container = _create(item, index);
                Insert(item, container, index);
            }
            _end?.Invoke();
        }

        void Remove(NotifyCollectionChangedEventArgs e)
        {
            int startIndex = e.OldStartingIndex;
            int itemCount = e.OldItems.Count;
            _begin?.Invoke();
            for (int i = 0; i < itemCount; i++)
            {
                // Every removal shifts later containers down, so the same start index is removed
                // each time.
                RemoveAt(startIndex);
            }
            _end?.Invoke();
        }

        void Insert(Item item, ItemContainer container, int index)
        {
            // The container is filled, with a default old item, before the holder receives it.
            _update(default(Item), item, index, null, container);
            _itemsHolder.Insert(container, index);

            // The unsubscribe entry is inserted at the same index, which keeps the list aligned
            // with the holder.
            _disposers.Insert(index, SubscribePropertyChanged(item, container));
        }

        Action SubscribePropertyChanged(Item item, ItemContainer container)
        {
            if (item is INotifyPropertyChanged publisher)
            {
                // The index is looked up when the property changes, since inserts and removes
                // before the item move it.
                Action disposer = null;
                PropertyChangedEventHandler handler = (sender, arg) =>
                {
                    var changedItem = (Item)sender;
                    _update(changedItem, changedItem, _disposers.IndexOf(disposer), arg.PropertyName, container);
                };
                publisher.PropertyChanged += handler;
                // The handler reads disposer only when an event fires, and it is assigned by then.
                // Each closure is its own delegate, so IndexOf finds exactly this entry.
                return disposer = () => publisher.PropertyChanged -= handler;
            }

            return null;
        }

        void RemoveAt(int index)
        {
            // The container is disposed before leaving the holder, then the item's subscription is
            // removed along with its entry.
            var container = _itemsHolder[index];
            if (container is IDisposable disposable) disposable.Dispose();

            _itemsHolder.RemoveAt(index);

            _disposers[index]?.Invoke();
            _disposers.RemoveAt(index);
        }

        void Replace(NotifyCollectionChangedEventArgs e)
        {
            int startIndex = e.NewStartingIndex;
            int itemCount = e.NewItems.Count;
            _begin?.Invoke();
            for (int i = 0; i < itemCount; i++)
            {
                int index = startIndex + i;
                var container = _itemsHolder[index];
                // The existing container is reused and updated with both the old and the new item.
                var oldItem = e.OldItems[i];
                var newItem = e.NewItems[i];
                _update((Item)oldItem, (Item)newItem, index, null, container);
                // The subscription is swapped only when the items differ by Equals. An equal item
                // keeps its current subscription.
                if (!object.Equals(oldItem, newItem))
                {
                    _disposers[index]?.Invoke();

                    _disposers[index] = SubscribePropertyChanged((Item)newItem, container);
                }
            }
            _end?.Invoke();
        }

        public void Dispose()
        {
            // All item subscriptions and the collection subscription are dropped, and the holder
            // is disposed if it supports that.
            foreach (var disposer in _disposers) disposer?.Invoke();

            if (_items is INotifyCollectionChanged notify) notify.CollectionChanged -= CollectionChanged;
            if (_itemsHolder is IDisposable disposable) disposable.Dispose();
        }
    }
}
