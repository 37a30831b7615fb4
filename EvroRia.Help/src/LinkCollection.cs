using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace EvroRia.Help
{
    /// <summary>
    /// A Collecton of Link Objects
    /// </summary>
    public sealed class LinkCollection : ICollection<Link>
    {
        /// <summary>
        /// Generates a keyed Collection of Items
        /// </summary>
        private sealed class InternalLinkCollection : KeyedCollection<string, Link>
        {
            public InternalLinkCollection()
            {
            }

            /// <summary>
            /// Get the Key for an item
            /// </summary>
            /// <param name="item">the item to return the key for</param>
            /// <returns>the Item's Key</returns>
            protected override string GetKeyForItem(Link item)
            {
                // Links are keyed by Identifier, so identifiers must be unique within one
                // collection.
                return item.Identifier;
            }
        }

        /// <summary>
        /// Internal Collection of Links
        /// </summary>
        private InternalLinkCollection links;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="links">An Enumerable of Link Objects</param>
        internal LinkCollection(IEnumerable<Link> links)
        {
            // Built once here. Add throws ArgumentException on a duplicate Identifier, and the
            // order follows the source enumeration, which for a loaded map is document order.
            this.links = new InternalLinkCollection();

            foreach (Link link in links)
            {
                this.links.Add(link);
            }
        }

        /// <summary>
        /// Determines if the object is found in the collection
        /// </summary>
        /// <param name="identifier">Identifier to query</param>
        /// <returns>true if identifier is found, otherwise false</returns>
        public bool Contains(string identifier)
        {
            return links.Contains(identifier);
        }

        /// <summary>
        /// Attempts to get the value associated witht he specified key
        /// </summary>
        /// <param name="identifier">identifier of Link to return</param>
        /// <param name="value">Link object or default value if no item is found with the specified key</param>
        /// <returns>true if Link is found, otherwise false</returns>
        public bool TryGetValue(string identifier, out Link value)
        {
            if(Contains(identifier))
            {
                value = this[identifier];
                return true;
            }

            value = default(Link);
            return false;
        }

        /// <summary>
        /// Gets the value associated witht he specified key or the default value
        /// </summary>
        /// <param name="identifier">identifier of Link to return</param>
        /// <returns>Link if it is found with the identifier, otherwise the default value</returns>
        public Link GetLinkOrEmpty(string identifier)
        {
            if(Contains(identifier))
            {
                return this[identifier];
            }

            return default(Link);
        }

        /// <summary>
        /// Indexed Property
        /// </summary>
        /// <param name="identifier">identifier of Link to return</param>
        public Link this[string identifier]
        {
            get
            {
                // An unknown identifier throws KeyNotFoundException; use TryGetValue or
                // GetLinkOrEmpty when a link may be absent.
                return links[identifier];
            }
        }

        #region IEnumerable Implementation

        /// <summary>
        /// Gets an Enumerator
        /// </summary>
        /// <returns>Link Enumerator</returns>
        public IEnumerator<Link> GetEnumerator()
        {
            return links.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection Implementation

        /// <summary>
        /// The mutators are hidden from the editor and always throw; the contents are fixed at
        /// construction.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void ICollection<Link>.Add(Link item)
        {
            throw new NotSupportedException("This collection is read-only.");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void ICollection<Link>.Clear()
        {
            throw new NotSupportedException("This collection is read-only.");
        }

        /// <summary>
        /// Determines if the object is found in the collection
        /// </summary>
        /// <param name="item">Item to examine</param>
        /// <returns>true if item is found, otherwise false</returns>
        public bool Contains(Link item)
        {
            // Matching is by Identifier only, so a different Link with the same Identifier counts
            // as contained.
            return Contains(item.Identifier);
        }

        /// <summary>
        /// Copies in insertion order.
        /// </summary>
        public void CopyTo(Link[] array, int arrayIndex)
        {
            links.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return links.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        bool ICollection<Link>.Remove(Link item)
        {
            throw new NotSupportedException("This collection is read-only.");
        }

        #endregion        
    }
}
