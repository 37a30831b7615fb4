using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvroRia.Common
{
	/// <summary>
	/// Encapsulates a weak-reference dictionary cache.
	/// </summary>
	/// <typeparam name="TKey">The type of the key.</typeparam>
	/// <typeparam name="TValue">The type of the value.</typeparam>
	/// <threadsafety static="true" instance="false"/>
	public sealed class WeakReferenceCacheDictionary<TKey, TValue> : IDictionary<TKey, TValue> where TValue : class
	{
		/// <summary>
		/// Values are held only weakly and may be collected while their key stays. A present key
		/// can therefore map to null, and Count includes such entries.
		/// </summary>
		private readonly Dictionary<TKey, WeakReference> cache;

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakReferenceCacheDictionary&lt;TKey, TValue&gt;"/> class using the default comparer.
		/// </summary>
		public WeakReferenceCacheDictionary()
		{
			this.cache = new Dictionary<TKey, WeakReference>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakReferenceCacheDictionary&lt;TKey, TValue&gt;"/> class using the default comparer
		/// and have the specified initial capacity.
		/// </summary>
		/// <param name="capacity">The initial number of elements the dictionary can hold.</param>
		public WeakReferenceCacheDictionary(Int32 capacity)
		{
			this.cache = new Dictionary<TKey, WeakReference>(capacity);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakReferenceCacheDictionary&lt;TKey, TValue&gt;"/> class using
		/// the specified comparer.
		/// </summary>
		/// <param name="comparer">The comparer to use.</param>
		public WeakReferenceCacheDictionary(IEqualityComparer<TKey> comparer)
		{
			this.cache = new Dictionary<TKey, WeakReference>(comparer);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakReferenceCacheDictionary&lt;TKey, TValue&gt;"/> class using
		/// the specified comparer and capacity.
		/// </summary>
		/// <param name="capacity">The initial number of elements the dictionary can hold.</param>
		/// <param name="comparer">The comparer to use.</param>
		public WeakReferenceCacheDictionary(Int32 capacity, IEqualityComparer<TKey> comparer)
		{
			this.cache = new Dictionary<TKey, WeakReference>(capacity, comparer);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakReferenceCacheDictionary&lt;TKey, TValue&gt;"/> class using the default comparer
		/// and have capacity for the contents of the passed-in dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary to copy the contents from.</param>
		public WeakReferenceCacheDictionary(IDictionary<TKey, TValue> dictionary)
		{
			// Each value is wrapped in a new WeakReference. The source dictionary keeps its own
			// strong references.
			this.cache = new Dictionary<TKey, WeakReference>(dictionary.ToDictionary(pair => pair.Key, pair => new WeakReference(pair.Value)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakReferenceCacheDictionary&lt;TKey, TValue&gt;"/> class using a
		/// specified comparer and have capacity for the contents of the passed-in dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary to copy the contents from.</param>
		/// <param name="comparer">The comparer to use.</param>
		public WeakReferenceCacheDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
		{
			// The intermediate ToDictionary uses the default comparer. Keys that are distinct
			// under it but equal under comparer make this constructor throw ArgumentException.
			this.cache = new Dictionary<TKey, WeakReference>(dictionary.ToDictionary(pair => pair.Key, pair => new WeakReference(pair.Value)), comparer);
		}

		#region IDictionary<TKey,WeakReference> Members

		/// <summary>
		/// Adds an entry with the specified key and value to the dictionary.
		/// </summary>
		/// <param name="key">The key of the entry to add.</param>
		/// <param name="value">The value of the entry to add.</param>
		public void Add(TKey key, TValue value)
		{
			// Dictionary.Add throws ArgumentException for a key already present, even one whose
			// value was collected.
			this.cache.Add(key, new WeakReference(value));
		}

		/// <summary>
		/// Determines if the specified key is contained in the dictionary.
		/// </summary>
		/// <param name="key">The key of the entry to search for.</param>
		/// <returns><see langword="true"/> if the dictionary contains the key; otherwise, <see langword="false"/>.</returns>
		public Boolean ContainsKey(TKey key)
		{
			// This is true for a key whose value has been collected.
			return this.cache.ContainsKey(key);
		}

		/// <summary>
		/// Gets an <see cref="ICollection{T}"/> with the keys from the dictionary.
		/// </summary>
		public ICollection<TKey> Keys
		{
			get { return this.cache.Keys; }
		}

		/// <summary>
		/// Removes an entry from the dictionary at the specified key.
		/// </summary>
		/// <param name="key">The key of the entry to remove.</param>
		/// <returns><see langword="true"/> if an entry at the specified key was removed; otherwise <see langword="false"/>.</returns>
		public Boolean Remove(TKey key)
		{
			return this.cache.Remove(key);
		}

		/// <summary>
		/// Attempts to retrieve an entry at the specified key.
		/// </summary>
		/// <param name="key">The key of the entry whose value is to be retrieved.</param>
		/// <param name="value">Returned entry with the specified key.</param>
		/// <returns><c><b>true</b></c> if the dictionary contains the specified key; otherwise <c><b>false</b></c>.</returns>
		public Boolean TryGetValue(TKey key, out TValue value)
		{
			WeakReference cachedReference;
			if (this.cache.TryGetValue(key, out cachedReference))
			{
				// This returns true with a null value when the target was collected, so callers
				// must check value and not just the result.
				value = (TValue)cachedReference.Target;
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Gets an <see cref="ICollection{T}"/> with the values from the dictionary.
		/// </summary>
		public ICollection<TValue> Values
		{
			// The result is a snapshot taken now. It may contain nulls for collected values.
			get { return this.cache.Values.Select(value => (TValue)value.Target).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// Gets or sets the value with the specified key.
		/// </summary>
		public TValue this[TKey key]
		{
			// A missing key throws KeyNotFoundException, while a collected value returns null. The
			// setter adds or replaces.
			get { return (TValue)this.cache[key].Target; }
			set { this.cache[key] = new WeakReference(value); }
		}

		#endregion

		#region ICollection<KeyValuePair<TKey,TValue>> Members

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		/// <summary>
		/// Removes all entries from the dictionary.
		/// </summary>
		public void Clear()
		{
			this.cache.Clear();
		}

		Boolean ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			// Only the key is compared, and the pair's value is ignored.
			return this.cache.ContainsKey(item.Key);
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, Int32 arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array", "Array cannot be null");
			}
			// An index equal to the array length passes here but fails the next check unless the
			// cache is empty.
			if ((arrayIndex < 0) || (arrayIndex > array.Length))
			{
				throw new ArgumentOutOfRangeException("array", "Index must be a non-negative value within the range of the passed array");
			}
			if ((array.Length - arrayIndex) < this.cache.Count)
			{
				throw new ArgumentException("Array plus offset is too small", "array");
			}

			foreach (KeyValuePair<TKey, WeakReference> item in this.cache)
			{
				// Collected entries are copied as pairs with a null value.
				array[arrayIndex++] = new KeyValuePair<TKey, TValue>(item.Key, (TValue)item.Value.Target);
			}
		}

		/// <summary>
		/// Gets the number of entries in the dictionary.
		/// </summary>
		public Int32 Count
		{
			get { return this.cache.Count; }
		}

		/// <summary>
		/// Gets a value indicating whether the dictionary is read-only.
		/// </summary>
		public Boolean IsReadOnly
		{
			get { return false; }
		}

		Boolean ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			// The pair is removed by key alone, whatever its value.
			return Remove(item.Key);
		}

		#endregion

		#region IEnumerable<KeyValuePair<TKey,TValue>> Members

		/// <summary>
		/// Returns an enumerator over a snapshot of the entries in the dictionary.
		/// </summary>
		/// <returns>An enumerator over the entries of the dictionary.</returns>
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// ToList takes a snapshot, so changing the dictionary during enumeration does not
			// throw. Targets are resolved at snapshot time.
			return this.cache.Select(pair => new KeyValuePair<TKey, TValue>(pair.Key, (TValue)pair.Value.Target)).ToList().GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
