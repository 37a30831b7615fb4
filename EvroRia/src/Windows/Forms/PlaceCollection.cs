/*
 * Presents the bar's places as a read-only list that leaves out the two scroll entries. List index
 * 0 maps to position FirstPlace in the bar's sorted list, and every lookup shifts by that amount.
 * Every mutating member throws InvalidOperationException, so places can only be added through the
 * bar's Add. The view keeps no copy: counts and items are read live from the bar and change as
 * soon as the bar adds entries.
 */
namespace EvroRia.Windows.Forms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Interfaces;

    public sealed partial class PlacesBar
    {
        private sealed class PlaceCollection : IList<IPlace>, IList
        {
            private readonly PlacesBar parent;

            public PlaceCollection(PlacesBar parent)
            {
                if (parent == null)
                {
                    throw new ArgumentNullException("parent", "Must have a valid parent.");
                }

                this.parent = parent;
            }

            /// <summary>
            /// Shifts the sorted-list position down by FirstPlace. A missing item (-1) becomes -3
            /// and a scroll entry (0 or 1) becomes negative, and all of these report -1.
            /// </summary>
            public int IndexOf(IPlace item)
            {
                int index = parent.placeButtons.IndexOfValue(item) - (int)PlacesBar.PlacePositions.FirstPlace;

                if (index >= 0)
                {
                    return index;
                }

                return -1;
            }

            public void Insert(int index, IPlace item)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            public void RemoveAt(int index)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            /// <summary>
            /// Out-of-range indexes return null rather than throwing; index 0 reads sorted-list
            /// position 2.
            /// </summary>
            public IPlace this[int index]
            {
                get
                {
                    IPlace place = null;

                    if ((index >= 0) && (index < this.Count))
                    {
                        place = this.parent.placeButtons.Values[index + (int)PlacesBar.PlacePositions.FirstPlace];
                    }

                    return place;
                }

                set
                {
                    throw new InvalidOperationException("This collection is read-only.");
                }
            }

            public void Add(IPlace item)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            public void Clear()
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            /// <summary>
            /// Searches every value in the bar's list, the two scroll entries included; matching
            /// goes through Place.Equals.
            /// </summary>
            public bool Contains(IPlace item)
            {
                return parent.placeButtons.ContainsValue(item);
            }

            /// <summary>
            /// Delegates to the non-generic CopyTo, which does the argument checks.
            /// </summary>
            public void CopyTo(IPlace[] array, int arrayIndex)
            {
                ((System.Collections.ICollection)this).CopyTo(array, arrayIndex);
            }

            /// <summary>
            /// Subtracts the two scroll entries and gives 0 when no place exists yet: 5 entries
            /// give 3.
            /// </summary>
            public int Count
            {
                get
                {
                    if (this.parent.placeButtons.Count <= (int)PlacesBar.PlacePositions.FirstPlace)
                    {
                        return 0;
                    }

                    return this.parent.placeButtons.Count - (int)PlacesBar.PlacePositions.FirstPlace;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            public bool Remove(IPlace item)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            /// <summary>
            /// Reads through the indexer and checks Count again on each step, so entries added
            /// during enumeration are included.
            /// </summary>
            public IEnumerator<IPlace> GetEnumerator()
            {
                for (int index = 0; index < this.Count; index++)
                {
                    yield return this[index];
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                for (int index = 0; index < this.Count; index++)
                {
                    yield return this[index];
                }
            }

            #region IList Members
            public int Add(object value)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            public bool Contains(object value)
            {
                IPlace place = value as IPlace;

                if (place != null)
                {
                    return this.Contains(place);
                }

                return false;
            }

            public int IndexOf(object value)
            {
                IPlace place = value as IPlace;

                if (place != null)
                {
                    return this.IndexOf(place);
                }

                return -1;
            }

            public void Insert(int index, object value)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            public bool IsFixedSize
            {
                get
                {
                    return true;
                }
            }

            public void Remove(object value)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }

            object IList.this[int index]
            {
                get
                {
                    return this[index];
                }

                set
                {
                    throw new InvalidOperationException("This collection is read-only.");
                }
            }

            #endregion
            #region ICollection Members
            /// <summary>
            /// Validates everything before writing anything. The bounds check also rejects an index
            /// equal to the array length even when there is nothing to copy; with a 5-element
            /// array, index 2 accepts at most 3 places.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }

                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                if (array.Rank > 1)
                {
                    throw new ArgumentException("The array has too many dimensions", "array");
                }

                if (index >= array.Length || this.Count > array.Length - index)
                {
                    throw new ArgumentException("The index references beyond the bounds of the array", "index");
                }

                foreach (IPlace place in this)
                {
                    array.SetValue(place, index);
                    index++;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns null, so there is no object to lock on for this collection.
            /// </summary>
            public object SyncRoot
            {
                get
                {
                    return null;
                }
            }

            #endregion
        }
    }
}
