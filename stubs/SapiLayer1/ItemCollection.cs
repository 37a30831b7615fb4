// Stand-in for SapiLayer1 (the outside diagnostics library): what its read-only collections have in common.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SapiLayer1
{
    /// <summary>The items of a collection, enumerated in order.</summary>
    public abstract class ItemList<T> : IEnumerable<T>
    {
        internal List<T> items = new List<T>();

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A collection that also hands its items on as an ICollection.</summary>
    public abstract class ItemCollection<T> : ItemList<T>, ICollection
    {
        public int Count
        {
            get { return items.Count; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return items; }
        }
    }
}
