/*
 * Wraps Collection<T> so that each insert, replace, removal and clear made through it raises a
 * typed and an object-form notification, and keeps a map of string properties for each item. The
 * InsertItem, SetItem, RemoveItem and ClearItems overrides run the base change first and then the
 * matching On... method, so handlers see the collection already changed. Maps are made on demand
 * by GetProperties and emptied when an item leaves for good or the collection is cleared. The
 * explicit interface events forward to the ...Obj events, so both routes share one subscriber
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using EvroRia.Interfaces;

namespace EvroRia.Collections
{
    [Serializable]
    public class NotifyCollection<T> : Collection<T>, INotifyListCollection<T>, INotifyListCollection
    {
        public event EventHandler CollectionCleared;
        public event EventHandler<ItemChangedEventArgs<T>> ItemChanged;
        public event EventHandler<CollectionChangedEventArgs<T>> ItemRemoved;
        public event EventHandler<CollectionChangedEventArgs<T>> ItemAdded;
        public event EventHandler<ItemChangedEventArgs> ItemChangedObj;
        public event EventHandler<CollectionChangedEventArgs> ItemRemovedObj;
        public event EventHandler<CollectionChangedEventArgs> ItemAddedObj;
        /// <summary>
        /// Keyed by the item, so equal items share one map; a null item cannot be a key.
        /// </summary>
        Dictionary<T, Dictionary<string, string>> properties = new Dictionary<T, Dictionary<string, string>>();

        public NotifyCollection()
        { }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it; the property maps start
        /// empty whatever the source holds.
        /// </summary>
        public NotifyCollection(INotifyListCollection<T> list) : base(list)
        {
            this.properties = new Dictionary<T, Dictionary<string, string>>();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Raised before the maps are dropped, so handlers can still read the removed items'
            // properties.
            OnCollectionCleared();
            properties.Clear();
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnItemInserted(item);
        }
        
        protected override void RemoveItem(int index)
        {
            T oldItem = this[index];
            base.RemoveItem(index);
            OnItemRemoved(oldItem);
            // An item may sit at several positions, so its map is emptied only once its last
            // occurrence is gone; null has no map. The emptied map stays stored, so later
            // GetProperties calls return that same object.
            if (oldItem != null && !Contains(oldItem))
            {
                GetProperties(oldItem).Clear();
            }
        }

        protected override void SetItem(int index, T item)
        {
            T oldItem = this[index];
            base.SetItem(index, item);
            OnItemChanged(oldItem, item);
        }

        protected virtual void OnCollectionCleared()
        {
            if (CollectionCleared != null)
            {
                CollectionCleared(this, new EventArgs());
            }
        }

        protected virtual void OnItemInserted(T item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(this, new CollectionChangedEventArgs<T>(item));
            }
            if (ItemAddedObj != null)
            {
                ItemAddedObj(this, new CollectionChangedEventArgs(item));
            }
        }
        
        protected virtual void OnItemRemoved(T item)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new CollectionChangedEventArgs<T>(item));
            }
            if (ItemRemovedObj != null)
            {
                ItemRemovedObj(this, new CollectionChangedEventArgs(item));
            }
        }

        protected virtual void OnItemChanged(T oldItem, T newItem)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, new ItemChangedEventArgs<T>(oldItem, newItem));
            }
            if (ItemChangedObj != null)
            {
                ItemChangedObj(this, new ItemChangedEventArgs(oldItem, newItem));
            }
        }

        /// <summary>
        /// List&lt;T&gt;.Sort is not stable. Writing back through the indexer goes through SetItem,
        /// so ItemChanged fires once for every position, even where the item did not move.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            List<T> items = new List<T>(this);
            items.Sort(comparison);

            for (int i = 0; i < items.Count; ++i)
            {
                this[i] = items[i];
            }
        }

        event EventHandler<ItemChangedEventArgs> INotifyListCollection.ItemChanged
        {
            add
            {
                ItemChangedObj += value;
            }
            remove
            {
                ItemChangedObj -= value;
            }
        }

        event EventHandler<CollectionChangedEventArgs> INotifyListCollection.ItemAdded
        {
            add
            {
                ItemAddedObj += value;
            }
            remove
            {
                ItemAddedObj -= value;
            }
        }

        event EventHandler<CollectionChangedEventArgs> INotifyListCollection.ItemRemoved
        {
            add
            {
                ItemRemovedObj += value;
            }
            remove
            {
                ItemRemovedObj -= value;
            }
        }

        event EventHandler INotifyListCollection.CollectionCleared
        {
            add
            {
                CollectionCleared += value;
            }
            remove
            {
                CollectionCleared -= value;
            }
        }

        /// <summary>
        /// Returns the live map; a missing one is made and stored first.
        /// </summary>
        public IDictionary<string, string> GetProperties(T item)
        {
            Dictionary<string, string> itemProperties = null;

            if (!properties.TryGetValue(item, out itemProperties))
            {
                itemProperties = new Dictionary<string, string>();
                properties[item] = itemProperties;
            }

            return itemProperties;
        }

        /// <summary>
        /// The foreach casts each element to T, so an element of another type throws
        /// InvalidCastException after the earlier ones were already added.
        /// </summary>
        public void AddRange(IEnumerable items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public void AddRangeConditional(INotifyListCollection<T> items, Predicate<T> conditional)
        {
            IEnumerable<T> itemsToAdd = items.Where<T>(x => conditional(x));

            foreach (T item in itemsToAdd)
            {
                // Copied before Add so ItemAdded handlers already see the properties; keys present
                // here are overwritten, and reading the source's map makes an empty one there if
                // it had none.
                var otherProperties = items.GetProperties(item);
                var thisProperties = GetProperties(item);
                foreach (var otherProperty in otherProperties)
                {
                    thisProperties[otherProperty.Key] = otherProperty.Value;
                }

                Add(item);
            }
        }

        /// <summary>
        /// Adds to the underlying list directly, bypassing InsertItem, so no events fire and checks
        /// in derived overrides are skipped.
        /// </summary>
        protected void InternalAddRange(IEnumerable items)
        {
            foreach (T item in items)
            {
                Items.Add(item);
            }
        }
    }
}
