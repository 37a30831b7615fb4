using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvroRia.Utilities;

namespace EvroRia.Utilities
{
    /// <summary>
    /// Represents a group of subjects.
    /// </summary>
    /// <remarks>
    /// Yields subject names as strings.
    /// </remarks>
    [TypeConverter(typeof(SubjectCollectionTypeConverter))]
    [ImmutableObject(true)]
    public sealed class SubjectCollection : IEnumerable<string>, IEquatable<IEnumerable<string>>
    {
        List<string> subjects;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubjectCollection"/> class.
        /// </summary>
        public SubjectCollection()
        {
            subjects = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubjectCollection"/> class,
        /// adding the subject names in the <paramref name="subjects"/> collection.
        /// </summary>
        /// <param name="subjects">An initial collection of subject names.</param>
        public SubjectCollection(IEnumerable<string> subjects)
        {
            // The input is copied, so later changes to the source do not reach this collection. A
            // null argument throws.
            this.subjects = new List<string>(subjects);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubjectCollection"/> class,
        /// adding the comma-space separated subject names in the
        /// <paramref name="subject"/> collection.
        /// </summary>
        /// <param name="subject">An initial collection of subject names,
        /// separated by a comma followed by a space.</param>
        public SubjectCollection(string subject)
        {
            subjects = new List<string>();
            // Commas and spaces both separate names, so a name cannot contain a space. "a, b"
            // gives ["a", "b"], while "front axle" gives two names. A null string throws.
            subjects.AddRange(subject.Split(new char[] { ',', ' ' },
                StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Gets the count of subject names in the collection.
        /// </summary>
        public int Count
        {
            get { return subjects.Count; }
        }

        /// <summary>
        /// Determines whether an element is in the collection of subject names.
        /// </summary>
        /// <param name="item">The object to locate in the collection of subject names.
        /// The value can be null for reference types.</param>
        /// <returns></returns>
        /// <seealso cref="List<T>.Contains(T)"/>
        public bool Contains(string item)
        {
            return subjects.Contains(item);
        }

        /// <summary>
        /// Generates a hash value for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code based on the hashcode of
        /// the string representation of this instance.</returns>
        public override int GetHashCode()
        {
            // Equal sequences join to the same string, which keeps the hash consistent with
            // Equals.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns><c>true</c> if the specified object is on obj of the
        /// SubjectCollection class and the collections are equal, or <c>false</c> if
        /// the objects are different.</returns>
        public override bool Equals(object obj)
        {
            SubjectCollection value = obj as SubjectCollection;

            // The cast to object avoids the overloaded != operator, which would call Equals on a
            // null reference.
            return (object)value != null && Equals(value);
        }

        /// <summary>
        /// Determines whether the two <see cref="SubjectCollection"/> objects
        /// are equal.
        /// </summary>
        /// <param name="leftOperator">The left operand in a equality comparison.</param>
        /// <param name="rightOperator">The right operand in an equality comparison.</param>
        /// <returns><c>true</c> if the collections are of the same length and
        /// contain identical elements in the same order, otherwise <c>false</c>.</returns>
        public static bool operator ==(SubjectCollection leftOperator, IEnumerable<string> rightOperator)
        {
            // A null left operand throws NullReferenceException, so null checks must cast to
            // object first.
            return leftOperator.Equals(rightOperator);
        }

        /// <summary>
        /// Determines whether the two <see cref="SubjectCollection"/> objects
        /// are not equal.
        /// </summary>
        /// <param name="leftOperator">The left operand in an inequality comparison.</param>
        /// <param name="rightOperator">The right operand in an inequality comparison.</param>
        /// <returns><c>true</c> if the collections are not of the same
        /// length, or do not contain identical elements in the same order, or
        /// <c>false</c>.</returns>
        public static bool operator !=(SubjectCollection leftOperator, IEnumerable<string> rightOperator)
        {
            return !leftOperator.Equals(rightOperator);
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A string that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // An empty collection shows "(none)". Its hash therefore matches a collection holding
            // the single name "(none)", although the two are not equal.
            if (Count == 0)
            {
                return "(none)";
            }
            else
            {
                return string.Join(", ", subjects.ToArray());
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        /// <seealso cref="List<T>.GetEnumerator"/>
        public IEnumerator<string> GetEnumerator()
        {
            // Returning an iterator instead of the list's enumerator means callers cannot reach
            // the underlying list.
            foreach (string subject in subjects)
            {
                yield return subject;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return subjects.GetEnumerator();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the
        /// same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns><c>true</c> if the other collection is the same length and has
        /// the same subject names in the same order, or <c>false</c> if not.</returns>
        /// <seealso cref="Enumerable.SequenceEqual<string>"/>
        public bool Equals(IEnumerable<string> other)
        {
            // The comparison is order-sensitive and counts duplicates. For example, ["a", "b"]
            // does not equal ["b", "a"].
            return other != null && other.SequenceEqual(this);
        }
    }
}
