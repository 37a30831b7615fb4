using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using SapiLayer1;
using EvroRia.Common;
using EvroRia.Common.Status;

namespace EvroRia.Extensions.FakeInstruments
{
    /// <summary>
    /// OffsetFakeInstrument class.
    /// </summary>
    public sealed class OffsetFakeInstrument : FakeInstrument
    {
        #region "overrides and fields"

        #region "event handlers"

        private void OnInstrumentUpdateEvent(object sender, ResultEventArgs e)
        {
            OnUpdate(e);
        }

        #endregion

        #region "private methods"

        /// <summary>
        /// Combines two values using the configured method. Division follows IEEE rules, so
        /// dividing by zero gives an infinity, or NaN for 0/0, and no exception is thrown. An
        /// unrecognised method yields NaN.
        /// </summary>
        private double CalculateValue(double valueOfBase, double valueOfOffset)
        {
            switch (method)
            {
                case OffsetMethod.Addition:
                    return valueOfBase + valueOfOffset;
                case OffsetMethod.Subtraction:
                    return valueOfBase - valueOfOffset;
                case OffsetMethod.Multiplication:
                    return valueOfBase * valueOfOffset;
                case OffsetMethod.Division:
                    return valueOfBase / valueOfOffset;
                default:
                    return Double.NaN;
            }
        }

        #endregion

        #region "public properties"

        /// <summary>
        /// Gets the channel object.
        /// </summary>
        public override Channel Channel
        {
            get
            {
                // OffsetFakeInstrument objects can theoretically have multiple channels.
                // We don't know which of the channels will be used to fill the data.
                // This function returns the first channel (probably only channel).
                return baseInstrument.Channel;
            }
        }

        /// <summary>
        /// Gets the precision object.
        /// </summary>
        public override object Precision
        {
            get { return baseInstrument.Precision; }
        }

        /// <summary>
        /// Gets the units object.
        /// </summary>
        public override string Units
        {
            // Only the offset's units are reported. In the bar-abs/mbar case this matches Value,
            // which converts the base reading to mbar.
            get
            {
                // Sometimes the base and offset fake instruments units may not match.  
                // If the units don't match always return the offsets.
                return offsetInstrument.Units;
            }
        }

        /// <summary>
        /// Gets the name object.
        /// </summary>
        public override string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the value object.
        /// </summary>
        public override object Value
        {
            get
            {
                double valueOfBase = 0;
                double valueOfOffset = 0;

                // Sometimes the base and offset fake instruments units may not match.  
                // If the units don't match, convert the base.
                if ((string.Equals(baseInstrument.Units, "bar-abs")) && (string.Equals(offsetInstrument.Units, "mbar")))
                {
                    // Converts bar to mbar. For example, a base of 1.2 bar-abs becomes 1200 mbar
                    // before it is combined with the offset.
                    valueOfBase = InstrumentToDouble(baseInstrument.InstrumentValues.Current)*1000;
                }
                else
                {
                   valueOfBase = InstrumentToDouble(baseInstrument.InstrumentValues.Current);
                }
                valueOfOffset = InstrumentToDouble(offsetInstrument.InstrumentValues.Current);

                // Return the value computed by combining the instrument values.
                if (!(double.IsNaN(valueOfBase) || double.IsNaN(valueOfOffset)))
                {
                    return CalculateValue(valueOfBase, valueOfOffset);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the datatype object.
        /// </summary>
        public override Type DataType
        {
            get { return typeof(double); }
        }

        /// <summary>
        /// Gets the minimum object.
        /// </summary>
        public override object Minimum
        {
            // Combines the two Min values using the same method as Value. No bar-to-mbar
            // conversion is applied here.
            get
            {
                double baseMinimum = ObjectToDouble(baseInstrument.Min);
                double offsetMinimum = ObjectToDouble(offsetInstrument.Min);

                if (!(double.IsNaN(baseMinimum) || double.IsNaN(offsetMinimum)))
                {
                    double result = CalculateValue(baseMinimum, offsetMinimum);

                    // An infinite result of either sign, for example a division by a zero minimum,
                    // is reported as Double.MinValue.
                    if (Double.IsInfinity(result))
                    {
                        return Double.MinValue;
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the maximum object.
        /// </summary>
        public override object Maximum
        {
            get
            {
                double baseMaximum = ObjectToDouble(baseInstrument.Max);
                double offsetMaximum = ObjectToDouble(offsetInstrument.Max);

                if (!(double.IsNaN(baseMaximum) || double.IsNaN(offsetMaximum)))
                {
                    double result = CalculateValue(baseMaximum, offsetMaximum);

                    if (Double.IsInfinity(result))
                    {
                        // An infinite result of either sign is reported as Double.MaxValue.
                        return Double.MaxValue;
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #endregion

        #region "static methods"

        /// <summary>
        /// Creates an offset fake instrument based on the information specified.
        /// </summary>
        /// <param name="name">The name of the OffsetFakeInstrument.</param>
        /// <param name="qualifier">The qualifier of the OffsetFakeInstrument.</param>
        /// <param name="method">The offset method.</param>
        /// <param name="baseQualifier">Qualifier for the base instrument.</param>
        /// <param name="offsetQualifier">Qualifier for the offset instrument.</param>
        /// <param name="channels">Collection to search for the instruments.</param>
        /// <returns>An OffsetFakeInstrument object based on specified information.</returns>
        public static OffsetFakeInstrument Create(string name, string qualifier, OffsetMethod method, Qualifier baseQualifier, Qualifier offsetQualifier, ChannelBaseCollection channels)
        {
            // Returns null when either qualifier finds no instrument or when the units are
            // incompatible, so callers must check for null.
            OffsetFakeInstrument offsetFakeInstrument = null;

            Instrument baseInstrument = GetInstrument(baseQualifier, channels);
            Instrument offsetInstrument = GetInstrument(offsetQualifier, channels);

            // If either of the instruments is missing, don't create the fake instrument.
            if (baseInstrument != null && offsetInstrument != null)
            {
                // If the two instruments below have matching units or the
                // units for the base instrument is bar-abs and units for the offset instrument is mbar,
                // create the object.
                // Sometimes the base and offset fake instruments units may not match.  
                // Check for this case, and allow the instrument to be created.
                if ((String.Equals(baseInstrument.Units, offsetInstrument.Units, StringComparison.Ordinal)) || 
                    ((string.Equals(baseInstrument.Units, "bar-abs")) &&(string.Equals(offsetInstrument.Units, "mbar")))
                    )
                {
                    offsetFakeInstrument = new OffsetFakeInstrument(name, qualifier, method, baseInstrument, offsetInstrument);
                }
                else
                {
                    StatusLog.Add(new StatusMessage(String.Format(CultureInfo.InvariantCulture, "Fake instrument inputs don't have matching units ({0})", qualifier), StatusMessageType.Failure, null));
                }
            }

            return offsetFakeInstrument;
        }

        #endregion

        #region "non-static fields"
        private readonly OffsetMethod method;
        private Instrument baseInstrument;
        private Instrument offsetInstrument;
        private readonly string name;
        #endregion

        #region "Constructor and destructor"

        /// <summary>
        /// The constructor is private, so instances exist only through Create, after the unit check
        /// has passed.
        /// </summary>
        private OffsetFakeInstrument(string name, string qualifier, OffsetMethod method, Instrument baseInstrument, Instrument offsetInstrument)
            : base(qualifier)
        {
            this.name = name;
            this.method = method;
            this.baseInstrument = baseInstrument;
            this.offsetInstrument = offsetInstrument;

            // Register events for both instruments.
            this.baseInstrument.InstrumentUpdateEvent += OnInstrumentUpdateEvent;
            this.offsetInstrument.InstrumentUpdateEvent += OnInstrumentUpdateEvent;
        }

        #endregion
    }
}
