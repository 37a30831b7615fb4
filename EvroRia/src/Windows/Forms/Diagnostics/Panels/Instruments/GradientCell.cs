using System;
using System.ComponentModel;
using System.Globalization;
using EvroRia.Utilities;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Represents a cell that VehicleParameterIndicator uses to determine which background
    /// and foreground styles to draw.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(GradientCellConverter))]
    public struct GradientCell : IEquatable<GradientCell>
    {
        /// <summary>
        /// No member changes these fields after construction. default(GradientCell) has a lower
        /// boundary of 0 and is therefore valid; only NaN marks a cell invalid.
        /// </summary>
        private double lowerBoundary;
        private ValueState state;
        private string displayText;

        /// <summary>
        /// Gets the inclusive, lower limit of this cell.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LowerBoundary
        {
            get { return lowerBoundary; }
        }

        /// <summary>
        /// Gets the value state that indicates how this cell will be drawn.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ValueState State
        {
            get { return state; }
        }

        /// <summary>
        /// Gets the string that the VehicleParameterIndicator control will display in the
        /// area that this gradient cell describes.
        /// </summary>
        public string DisplayText
        {
            get { return displayText; }
        }

        /// <summary>
        /// Gets whether this cell is valid.
        /// </summary>
        /// <remarks>
        /// A invalid cell is one with a lower boundary of <see cref="Double.NaN"/>.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            get { return !Double.IsNaN(lowerBoundary); }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GradientCell"/> structure
        /// with the specified inclusive, lower bound and value state.
        /// </summary>
        /// <param name="lowerBound">The inclusive, lower limit of this cell.</param>
        /// <param name="state">The value state that indicates how this cell 
        /// will be drawn.</param>
        public GradientCell(double lowerBound, ValueState state)
            : this(lowerBound, state, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GradientCell"/> structure
        /// with the specified inclusive, lower bound, the value state, and the display text
        /// for the area this cell defines.
        /// </summary>
        /// <param name="lowerBound">The inclusive, lower limit of this cell.</param>
        /// <param name="state">The value state that indicates how this cell 
        /// will be drawn.</param>
        /// <param name="displayText">The string that will be displayed in the area this cell defines.</param>
        public GradientCell(double lowerBound, ValueState state, string displayText)
        {
            this.lowerBoundary = lowerBound;
            this.state = state;
            this.displayText = displayText;
        }

        #endregion

        /// <summary>
        /// Determines whether the inclusive, lower limit of this cell contains the specified value.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the cell contains the value; otherwise, false.</returns>
        public bool Contains(double value)
        {
            // A NaN value is never contained, and an invalid cell contains nothing. Example: a
            // cell at 80 contains 80 and 1000 but not 79.9, since the cell itself has no upper
            // limit.
            return IsValid && value >= lowerBoundary;
        }
        
        #region Equals, ToString and GetHashCode Methods

        /// <summary>
        /// Compares values for equality with another object.
        /// </summary>
        /// <param name="obj">The object this instance compares to test for equality.</param>
        /// <returns>True if <paramref name="obj"/> is a <see cref="GradientCell"/>
        /// with the same lower boundary and cell value;
        /// otherwise, False.</returns>
        public override bool Equals(object obj)
        {
            // Compares only lower boundary and state. Display text is not part of this comparison,
            // while == and Equals(GradientCell) include it.
            if (obj is GradientCell)
            {
                GradientCell cell = (GradientCell)obj;
                // NaN never equals NaN, so two invalid cells never compare equal, here or through
                // ==.
                return cell.lowerBoundary == this.lowerBoundary &&
                       cell.state == this.state;
            }
                
            return false;
        }

        /// <summary>
        /// Generates a string representation of the instance.
        /// </summary>
        /// <returns>A string that represents the current instance.</returns>
        public override string ToString()
        {
            string text = String.Empty;
            if (IsValid)
            {
                if (displayText != null)
                {
                    // Invariant culture writes 1234.5 as "1234.5" in every locale, never "1234,5",
                    // so the commas only separate fields. The state appears in its enum string
                    // form.
                    text = String.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", lowerBoundary, state, displayText);
                }
                else
                {
                    text = String.Format(CultureInfo.InvariantCulture, "{0},{1}", lowerBoundary, state);
                }
            }
            else
            {
                // Invalid cells ignore state and display text and always print as the fixed word
                // Invalid.
                text = "Invalid";
            }

            return text;
        }

        /// <summary>
        /// Gets a hash code for the instance.
        /// </summary>
        /// <returns>A hash code, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // A null display text is left out of the hash rather than dereferenced.
            if (displayText != null)
            {
                return lowerBoundary.GetHashCode() ^ state.GetHashCode() ^ displayText.GetHashCode();
            }
            else
            {
                return lowerBoundary.GetHashCode() ^ state.GetHashCode();
            }
        }

        #endregion

        #region Operator Overloading

        /// <summary>
        /// Compares values for equality.
        /// </summary>
        /// <param name="left">One operand.</param>
        /// <param name="right">The other operand.</param>
        /// <returns>True if both operands have the same lower boundary,
        /// state and display text values; otherwise, false.</returns>
        public static bool operator ==(GradientCell left, GradientCell right)
        {
            // String == compares text ordinally. Two null texts are equal, but a null text and an
            // empty text are not.
            return left.lowerBoundary == right.lowerBoundary && left.state == right.state &&
                   left.displayText == right.displayText;
        }

        /// <summary>
        /// Compares values for inequality.
        /// </summary>
        /// <param name="left">One operand.</param>
        /// <param name="right">The other operand.</param>
        /// <returns>True if the operands have unequal lower boundary,
        /// state or display text values; otherwise, false.</returns>
        public static bool operator !=(GradientCell left, GradientCell right)
        {
            return !(left == right);
        }

        #endregion
        #region IEquatable<GradientCell> Members

        /// <summary>
        /// Compares values for equality with another cell.
        /// </summary>
        /// <param name="other">The cell to test this instance against.</param>
        /// <returns>True if <paramref name="other"/> has the same lower boundary,
        /// state and display text as this instance; otherwise, False.</returns>
        public bool Equals(GradientCell other)
        {
            // Delegates to ==, so display text counts here too.
            return this == other;
        }

        #endregion
    }
}
