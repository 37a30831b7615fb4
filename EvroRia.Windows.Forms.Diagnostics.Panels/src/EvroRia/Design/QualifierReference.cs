using System;

namespace EvroRia.Design
{
    using EvroRia.Common;

    /// <summary>
    /// Reference to a qualifier.
    /// </summary>
    public struct QualifierReference
    {
        #region Private Members

        /// <summary>
        /// Both fields are readonly, so a reference never changes after construction.
        /// </summary>
        private readonly Qualifier qualifier;

        private readonly int startIndex;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the qualifier.
        /// </summary>
        public Qualifier Qualifier
        {
            get
            {
                return this.qualifier;
            }
        }

        /// <summary>
        /// Gets the start index of the qualifier with the containing text.
        /// </summary>
        public int StartIndex
        {
            get
            {
                return this.startIndex;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifierReference"/> structure.
        /// </summary>
        /// <param name="qualifier">The qualifier.</param>
        /// <param name="startIndex">The start index.</param>
        public QualifierReference(Qualifier qualifier, int startIndex)
            : this()
        {
            this.qualifier = qualifier;

            this.startIndex = startIndex;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Indicates whether two references are equal.
        /// </summary>
        public static bool operator ==(QualifierReference left, QualifierReference right)
        {
            // Both operators go through the Equals override, boxing each operand.
            return left.Equals(right);
        }

        /// <summary>
        /// Indicates whether two references are not equal.
        /// </summary>
        public static bool operator !=(QualifierReference left, QualifierReference right)
        {
            return !(left.Equals(right));
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>True if <paramref name="obj"/> is a reference with the same values; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // ValueType.Equals compares this struct field by field, so two references are equal
            // only when both the qualifier and the start index are equal.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit  integer that is the hash code for this instance
        /// and is suitable for use in hashing algorithms and data structures 
        /// like a hash table.</returns>
        public override int GetHashCode()
        {
            // ValueType.GetHashCode stays consistent with the field-wise Equals, though it may not
            // draw on every field.
            return base.GetHashCode();
        }

        #endregion
    }
}
