using System;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Payload for a single added or removed item.
    /// </summary>
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        private T item;

        public T Item
        {
            get
            {
                return this.item;
            }
        }

        public CollectionChangedEventArgs(T item)
        {
            // For a non-nullable value type T this test is always false, so only reference or
            // nullable items can throw here.
            if (item == null)
            {
                throw new ArgumentNullException("item", "value must not be null");
            }
            this.item = item;
        }
    }
    // base class to avoid having to indicate the T when using the event args generically
    public class CollectionChangedEventArgs : CollectionChangedEventArgs<Object>
    {
        public CollectionChangedEventArgs(Object item)
            : base(item)
        { }
    }
}
