/*
 * Two list contracts that raise events when an item changes, is added or removed, or the list is
 * cleared. The non-generic one works over IList with object-typed event args, and the generic one
 * works over IList<T> with typed args and bulk-add methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvroRia.Interfaces
{
    public interface INotifyListCollection : IList
    {
        /// <summary>
        /// Handler for an item changed
        /// </summary>
        event EventHandler<ItemChangedEventArgs> ItemChanged;
        event EventHandler<CollectionChangedEventArgs> ItemAdded;
        event EventHandler<CollectionChangedEventArgs> ItemRemoved;
        event EventHandler CollectionCleared;
    }
    public interface INotifyListCollection<T> : IList<T>
    {
        event EventHandler<ItemChangedEventArgs<T>> ItemChanged;
        event EventHandler<CollectionChangedEventArgs<T>> ItemAdded;
        event EventHandler<CollectionChangedEventArgs<T>> ItemRemoved;
        event EventHandler CollectionCleared;
        /// <summary>
        /// AddRange takes a non-generic IEnumerable, so the element type is not checked at compile
        /// time.
        /// </summary>
        void AddRange(IEnumerable items);
        void AddRangeConditional(INotifyListCollection<T> items, Predicate<T> conditional);
        IDictionary<string, string> GetProperties(T item);
    }
}
