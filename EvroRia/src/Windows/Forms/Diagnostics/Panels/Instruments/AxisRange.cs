using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using EvroRia.Common;
using EvroRia.UnitConversion;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Defines a range for an axis.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(AxisRangeConverter))]
    public struct AxisRange : IEquatable<AxisRange>
    {
        /// <summary>
        /// Gets an instance of an empty axis range.
        /// </summary>
        public static readonly AxisRange Empty = new AxisRange(0, 0);

        /// <summary>
        /// Gets an instance of a null axis range.
        /// </summary>
        public static readonly AxisRange Null = new AxisRange();

        #region Private Member Fields

        /// <summary>
        /// When both bounds have values, minimum is at most maximum. The setters keep the two
        /// bounds both null or both set, and Null (the default struct) has both null.
        /// </summary>
        private double? minimum;
        private double? maximum;
        private string units;

        /// <summary>
        /// Not serialized, so it comes back null after deserialization and GetConversionTo rebuilds
        /// it on demand.
        /// </summary>
        [NonSerialized]
        private Conversion cachedConversion;

        #endregion Private Member Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisRange"/> class.
        /// </summary>
        /// <param name="minimum">The minimum value of this axis range.</param>
        /// <param name="maximum">The maximum value of this axis range.</param>
        public AxisRange(double minimum, double maximum)
            : this(minimum, maximum, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisRange"/> class.
        /// </summary>
        /// <param name="minimum">The minimum value of this axis range.</param>
        /// <param name="maximum">The maximum value of this axis range.</param>
        /// <param name="units">The units of this axis range.</param>
        public AxisRange(double minimum, double maximum, string units)
        {
            // NaN and infinities are rejected because NaN compares false with everything, so the
            // minimum > maximum check below could not catch it and Range would be meaningless.
            if (!IsValid(minimum))
            {
                throw new ArgumentException("Must be a valid value.", "minimum");
            }

            if (!IsValid(maximum))
            {
                throw new ArgumentException("Must be a valid value.", "maximum");
            }

            // Equal bounds are allowed and give a zero Range, which IsEmpty reports as true.
            if (minimum > maximum)
            {
                throw new ArgumentException("Maximum must be greater than or equal to minimum.");
            }

            this.minimum = minimum;
            this.maximum = maximum;
            // Units are stored as given, without the UnitExists check that the Units setter
            // applies.
            this.units = units;
            // The conversion cache starts empty and is filled on the first GetConversionTo call.
            cachedConversion = null;
        }

        /// <summary>
        /// Determines if the value is a valid value.
        /// </summary>
        /// <param name="value">Value to check.</param>
        /// <returns>True if the value is a valid value; False otherwise.</returns>
        private static bool IsValid(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        [Category("Appearance")]
        [Description("Specify a maximum value for the axis range.")]
        public double? Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                // Check for valid value
                if (value.HasValue && !IsValid(value.Value))
                {
                    // Unlike the constructor, the setter does not throw: an invalid value is
                    // treated as clearing the bound.
                    value = null;
                }

                // Update maximum
                if (maximum != value)
                {
                    maximum = value;

                    // Updating the maximum will cause the axis range to collapse if the current minimum is 
                    // greater than the new maximum, or if either value is missing, so the minimum will be moved to the new maximum.
                    if (!maximum.HasValue || !minimum.HasValue || minimum > maximum)
                    {
                        // Example: with 0..100, setting Maximum to -5 gives -5..-5. Setting
                        // Maximum to null also clears Minimum.
                        minimum = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        [Category("Appearance")]
        [Description("Specify a minimum value for the axis range.")]
        public double? Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                // Check for valid value
                if (value.HasValue && !IsValid(value.Value))
                {
                    value = null;
                }

                // Update minimum
                if (minimum != value)
                {
                    minimum = value;

                    // Updating the minimum will cause the axis range to collapse if the current maximum is 
                    // lower than the new minimum, or if either value is missing, so the maximum will be moved to the new minimum.
                    if (!maximum.HasValue || !minimum.HasValue || minimum > maximum)
                    {
                        // Example: with 0..100, setting Minimum to 150 gives 150..150. Setting
                        // Minimum to null also clears Maximum.
                        maximum = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        [Category("Appearance")]
        [Description("Units used for defining the axis range.")]
        [TypeConverter(typeof(UnitListConverter))]
        public string Units
        {
            get
            {
                return units;
            }
            set
            {
                // Null or empty units are accepted without a lookup. Any other name must be known
                // to the global converter.
                if (string.IsNullOrEmpty(value) || Converter.GlobalInstance.UnitExists(value))
                {
                    units = value;
                }
                else
                {
                    throw new ArgumentException("Unit does not exist");
                }
            }
        }

        /// <summary>
        /// Gets the axis range.
        /// </summary>
        [Browsable(false)]
        public double Range
        {
            get
            {
                // Example: 10..40 gives 30. A range with a missing bound gives NaN, so IsEmpty is
                // false for Null.
                if (maximum.HasValue && minimum.HasValue)
                {
                    return maximum.Value - minimum.Value;
                }

                return double.NaN;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Creates a conversion from an AxisRange's input units to output units.
        /// </summary>
        /// <param name="axisRange">An axis range.</param>
        /// <param name="outputUnit">An output unit.</param>
        /// <returns></returns>
        public static AxisRange CreateConversion(AxisRange axisRange, string outputUnit)
        {
            // Without a conversion the range comes back unchanged in its own units. Minimum.Value
            // and Maximum.Value throw InvalidOperationException when the range has no values.
            Conversion conversion = axisRange.GetConversionTo(outputUnit);

            return new AxisRange(
                (conversion == null) ? axisRange.Minimum.Value : conversion.Convert(axisRange.Minimum.Value),
                (conversion == null) ? axisRange.Maximum.Value : conversion.Convert(axisRange.Maximum.Value),
                (conversion == null) ? axisRange.Units : outputUnit);
        }

        /// <summary>
        /// Creates a conversion from an AxisRange's input units to a DataItem's raw units.
        /// </summary>
        /// <param name="axisRange">An axis range.</param>
        /// <param name="dataItem">A DataItem.</param>
        /// <returns></returns>
        public static AxisRange CreateConversion(AxisRange axisRange, DataItem dataItem)
        {
            // Converts in two steps: first into the data item's raw units, then each bound through
            // dataItem.ValueAsDouble, labelled with dataItem.Units.
            AxisRange axisRangeAsRawUnit = CreateConversion(axisRange, dataItem.RawUnits);

            return new AxisRange(
                dataItem.ValueAsDouble(axisRangeAsRawUnit.Minimum),
                dataItem.ValueAsDouble(axisRangeAsRawUnit.Maximum),
                dataItem.Units);
        }

        #endregion Public Methods

        #region Private Methods

        private Conversion GetConversionTo(string toUnits)
        {
            // If either unit is null, no lookup is made and whatever is already cached is
            // returned.
            if (toUnits != null && this.units != null)
            {
                // The cache is keyed only by output unit (ordinal, case-sensitive) and is replaced
                // when a different output unit is requested.
                if (cachedConversion == null || !string.Equals(cachedConversion.OutputUnit, toUnits))
                {
                    cachedConversion = Converter.GlobalInstance.GetConversion(this.units, toUnits);
                }
            }

            return cachedConversion;
        }
        #endregion Private Methods

        #region Overridden Methods

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null or any non-AxisRange object gives false.
            return obj is AxisRange && this == (AxisRange)obj;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash comes from the same fields that == compares, so equal ranges hash alike.
            // cachedConversion takes part in neither.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Null bounds or units print as nothing between the separators.
            return "{Minimum=" + minimum + ", Maximum=" + maximum + ", Units=" + units + "}";
        }

        #endregion Overridden Methods

        /// <summary>
        /// Determines whether this axis range is empty (ie: minimum = 0, maximum = 0).
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // True for any range with equal bounds (for example 5..5), not only 0..0.
                return Range == 0;
            }
        }

        /// <summary>
        /// Determines whether this instance has minimum and maximum values.
        /// </summary>
        [Browsable(false)]
        public bool HasValue
        {
            get
            {
                return minimum.HasValue && maximum.HasValue;
            }
        }

        /// <summary>
        /// Defines the equal operator for an <see cref="AxisRange"/> instance.
        /// </summary>
        /// <param name="left">Left side of the equal operator.</param>
        /// <param name="right">Right side of the equal operator.</param>
        public static bool operator ==(AxisRange left, AxisRange right)
        {
            // Two null bounds compare equal, and a null bound never equals a value. Units compare
            // ordinally, so null and empty units differ: new AxisRange(0, 0, null) != Empty.
            return left.minimum == right.minimum &&
                left.maximum == right.maximum &&
                string.Equals(left.units, right.units);
        }

        /// <summary>
        /// Defines the inequal operator for an <see cref="AxisRange"/> instance.
        /// </summary>
        /// <param name="left">Left side of the inequal operator.</param>
        /// <param name="right">Right side of the inequal operator.</param>
        public static bool operator !=(AxisRange left, AxisRange right)
        {
            return !(left == right);
        }

        #region IEquatable<AxisRange> Members

        /// <summary>
        /// Determines whether the specified <see cref="AxisRange"/> is equal to the current <see cref="AxisRange"/>.
        /// </summary>
        /// <param name="other">The <see cref="AxisRange"/> to compare with the current <see cref="AxisRange"/>.</param>
        /// <returns>
        /// true if the specified <see cref="AxisRange"/> is equal to the current <see cref="AxisRange"/>; otherwise, false.
        /// </returns>
        public bool Equals(AxisRange other)
        {
            return this == other;
        }

        #endregion
    }
}
