using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.ObjectModel;

namespace EvroRia.Collections
{
	/// <summary>
	/// Provides extensions related to collection classes.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	public static class CollectionExtensions
	{
		/// <summary>
		/// Returns a read-only <see cref="IDictionary{TKey,TValue}"/> wrapper for the current dictionary.
		/// </summary>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="source">The source dictionary.</param>
		/// <value><c>A read-only <see cref="IDictionary{TKey,TValue}"/> that wraps the current dictionary.</c></value>
		public static IDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> source)
		{
			return new ReadOnlyDictionary<TKey, TValue>(source);
		}

		/// <summary>
		/// Indicates if the collection contains at least the specified number of elements.
		/// </summary>
		/// <param name="sequence">The source sequence.</param>
		/// <param name="count">The minimum number of elements required for the sequence.</param>
		/// <returns><c><b>true</b></c> if the sequence contains at least the specified number of elements; otherwise <c><b>false</b></c>.</returns>
		/// <remarks>Count is zero-based where zero is the case of not even a single element.</remarks>
		/// <exception cref="ArgumentException">Count was less than zero.</exception>
		public static Boolean AtLeast<TElement>(this IEnumerable<TElement> sequence, Int32 count)
		{
			// Zero is valid and is met by every sequence, including an empty one.
			if (count < 0)
			{
				throw new ArgumentException("Count must be equal to or greater than zero", "count");
			}

			// With a count of zero the sequence is never enumerated.
			if (count > 0)
			{
				foreach (TElement element in sequence)
				{
					// Enumeration stops as soon as count elements are seen, so long or endless
					// sequences are only read partway. For example, a count of 3 on a ten-element
					// sequence reads three elements.
					if (--count == 0)
					{
						break;
					}
				}
			}
			return (count == 0);
		}

		/// <summary>
		/// Indicates if the collection contains exactly the specified number of elements.
		/// </summary>
		/// <param name="sequence">The source sequence.</param>
		/// <param name="count">The exact number of elements required for the sequence.</param>
		/// <returns><c><b>true</b></c> if the sequence contains exactly the specified number of elements; otherwise <c><b>false</b></c>.</returns>
		/// <remarks>Count is zero-based where zero is the case of not even a single element.</remarks>
		/// <exception cref="ArgumentException">Count was less than zero.</exception>
		public static Boolean Exactly<TElement>(this IEnumerable<TElement> sequence, Int32 count)
		{
			if (count < 0)
			{
				throw new ArgumentException("Count must be equal to or greater than zero", "count");
			}

			// At most count + 1 elements are read. An empty sequence with a count of 0 skips the
			// loop and returns true.
			foreach (TElement element in sequence)
			{
				// Going below zero means there are more than count elements. Breaking leaves count
				// at -1, so the result is false. For example, a count of 2 on [a, b, c] goes 1, 0,
				// -1 and then breaks.
				if (--count < 0)
				{
					break;
				}
			}
			return (count == 0);
		}

		/// <summary>
		/// Creates an enumerable from the passed name-value collection.
		/// </summary>
		/// <param name="collection">The source collection.</param>
		/// <returns>The enumerable collection as created from the passed collection.</returns>
		public static IEnumerable<KeyValuePair<String, String>> ToEnumerable(this NameValueCollection collection)
		{
			// The query is lazy, so values are read when it is enumerated. A key with several
			// values yields them as one comma-joined string, as NameValueCollection's indexer
			// returns them.
			return collection.Cast<String>().Select(key => new KeyValuePair<String, String>(key, collection[key]));
		}

		/// <summary>
		/// Returns the first element of a sequence, or a specified default value if the sequence contains no elements.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source.</typeparam>
		/// <param name="source">The IEnumerable(Of TSource) to return the first element of.</param>
		/// <param name="defaultValue">The value to return if the sequence is empty.</param>
		/// <returns><c><b>default(TSource)</b></c> if the source is empty; otherwise the first element in source.</returns>
		public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, TSource defaultValue)
		{
			// On an empty sequence DefaultIfEmpty supplies defaultValue as the only element, so
			// First never throws for emptiness.
			return source.DefaultIfEmpty(defaultValue).First();
		}

		/// <summary>
		/// Returns the first element of the sequence that satisfies a condition or a default value if no such element is found.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source.</typeparam>
		/// <param name="source">An IEnumerable(Of TSource) to return an element from.</param>
		/// <param name="predicate">A function to test each element for a condition.</param>
		/// <param name="defaultValue">A source element that is passed to predicate and is the default value to return if no element is found.</param>
		/// <returns><c><b>default(TSource)</b></c> if source is empty or if no element passes the test specified by predicate; otherwise, the first element in source that passes the test specified by predicate.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is <c><b>null</b></c>.
		/// -or-
		/// <paramref name="predicate"/> is <c><b>null</b></c>.</exception>
		public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, Boolean> predicate, TSource defaultValue)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}

			// The method returns at the first match, and the remaining elements are not
			// enumerated.
			foreach (TSource element in source)
			{
				if (predicate(element))
				{
					return element;
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Returns the only element of a sequence, or a specified default value if the sequence is empty or containts more than one element.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source.</typeparam>
		/// <param name="source">The IEnumerable(Of TSource) to return the single element of.</param>
		/// <param name="defaultValue">The value to return if the sequence is empty.</param>
		/// <returns><c><b>default(TSource)</b></c> if the source is empty or if no element passes the test specified by predicate; otherwise, the single element in source that passes the test specified by predicate.</returns>
		/// <exception cref="InvalidOperationException">source contains more than one element.</exception>
		public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source, TSource defaultValue)
		{
			// Only emptiness maps to defaultValue. Two or more elements still make Single throw
			// InvalidOperationException.
			return source.DefaultIfEmpty(defaultValue).Single();
		}

		/// <summary>
		/// Returns the only element of a sequence that satisfies a condition or a default value if no such element exists.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source.</typeparam>
		/// <param name="source">An IEnumerable(Of TSource) to return the single element of.</param>
		/// <param name="predicate">A function to test an element for a condition.</param>
		/// <param name="defaultValue">A source element that is passed to predicate and is the default value to return if no single element that passes the test specified by predicate is found.</param>
		/// <returns><c><b>default(TSource)</b></c> if the source is empty or if no element passes the test specified by predicate; otherwise, the single element in source that passes the test specified by predicate.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is <c><b>null</b></c>.
		/// -or-
		/// <paramref name="predicate"/> is <c><b>null</b></c>.</exception>
		/// <exception cref="InvalidOperationException">source contains more than one element that satisfies <paramref name="predicate"/>.</exception>
		public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, Boolean> predicate, TSource defaultValue)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}

			TSource result = default(TSource);
			Boolean foundItem = false;
			// Enumeration stops with an exception at the second match. Otherwise the whole
			// sequence is read to prove there is only one.
			foreach (TSource item in source.Where(predicate))
			{
				if (foundItem)
				{
					throw new InvalidOperationException("The input sequence contains more than one matching element");
				}
				else
				{
					foundItem = true;
					result = item;
				}
			}
			// foundItem separates a match whose value equals default(TSource) from no match at
			// all.
			return foundItem ? result : defaultValue;
		}

		/// <summary>
		/// Returns the last element of a sequence, or a specified default value if the sequence contains no elements.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source.</typeparam>
		/// <param name="source">The IEnumerable(Of TSource) to return the last element of.</param>
		/// <param name="defaultValue">The value to return if the sequence is empty.</param>
		/// <returns><c><b>default(TSource)</b></c> if the source is empty; otherwise, the last element in the IEnumerable(Of TSource).</returns>
		public static TSource LastOrDefault<TSource>(this IEnumerable<TSource> source, TSource defaultValue)
		{
			return source.DefaultIfEmpty(defaultValue).Last();
		}

		/// <summary>
		/// Returns the last element of a sequence that satisfies a condition or a default value if no such element is found.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source.</typeparam>
		/// <param name="source">An IEnumerable(Of TSource) to return an element from.</param>
		/// <param name="predicate">A function to test each element for a condition.</param>
		/// <param name="defaultValue">A source element that is passed to predicate and is the default value to return if no element is found.</param>
		/// <returns><c><b>default(TSource)</b></c> if source is empty or if no element passes the test specified by predicate; otherwise, the last element in the sequence that passes the test specified by predicate.</returns>
		public static TSource LastOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, Boolean> predicate, TSource defaultValue)
		{
			// found stays true until some element matches, so true at the end means no match and
			// defaultValue is returned. The whole sequence is always enumerated so that the last
			// match wins.
			Boolean found = true;
			TSource result = default(TSource);
			foreach (TSource item in source)
			{
				if (predicate(item))
				{
					result = item;
					found = false;
				}
			}

			return found ? defaultValue : result;
		}

		/// <summary>
		/// Removes a sequence of elements from a collection such that each remaining element is distinct by the key selector.
		/// </summary>
		/// <typeparam name="TSource">The type of the elemsents of source.</typeparam>
		/// <typeparam name="TKey">The type of the projected element.</typeparam>
		/// <param name="source">The sequence to remove duplicate elements from.</param>
		/// <param name="keySelector">A function to project a key for each element. Each element will be removed from the source if the key for another element is the same.</param>
		/// <returns>An IEnumerable(Of TSource) that contains distinct elements from the source sequence.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is <c><b>null</b></c>.
		/// -or-
		/// <paramref name="keySelector"/> is <c><b>null</b></c>.</exception>
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source", "source must not be null");
			}
			if (keySelector == null)
			{
				throw new ArgumentNullException("keySelector", "keySelector must not be null");
			}
			// Arguments are checked outside the iterator, so bad arguments throw at call time
			// rather than at the first MoveNext.
			return DistinctByImpl(source, keySelector);
		}

		private static IEnumerable<TSource> DistinctByImpl<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			// The first element seen for each key is kept, and later ones with an equal key are
			// skipped. Keys use the default equality comparer. For example, keys 1, 2, 1 yield the
			// first two elements.
			HashSet<TKey> knownKeys = new HashSet<TKey>();
			foreach (TSource element in source)
			{
				if (knownKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}
	}
}
