/*
 * Abstract base for objects that present a computed value the way an instrument does. Subclasses
 * supply the channel, name, value, range, units and data type, and announce changes by calling
 * OnUpdate, which raises Update. The static helpers let subclasses find a source Instrument or
 * EcuInfo by qualifier across a set of channels. They then turn its current value into a double,
 * with NaN standing for a missing or unconvertible value.
 */
using System;
using System.Globalization;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;
using EvroRia.Common;

namespace EvroRia.Extensions.FakeInstruments
{
    public abstract class FakeInstrument
    {
        /// <summary>
        /// Set once by the constructor and exposed unchanged through Qualifier.
        /// </summary>
        private readonly string qualifier;

        protected FakeInstrument(string qualifier)
        {
            this.qualifier = qualifier;
        }

        public abstract Channel Channel { get; }
        public abstract string Name { get; }
        public virtual string Description { get { return string.Empty; } }
        public string Qualifier { get { return qualifier; } }
        public abstract object Precision { get; }
        public abstract string Units { get; }
        public abstract object Value { get; }
        public abstract Type DataType { get; }
        public abstract object Minimum { get; }
        public abstract object Maximum { get; }
        public virtual ValueState ValueState { get { return ValueState.Default; } }

        public event EventHandler<ResultEventArgs> Update;

        /// <summary>
        /// Raises Update with this object as sender and does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnUpdate(ResultEventArgs e)
        {
            if (this.Update != null)
            {
                this.Update.Invoke(this, e);
            }
        }

        #region protected static helper methods

        /// <summary>
        /// Throws ArgumentException unless the qualifier names an instrument. The loop does not
        /// stop at the first hit, so when several channels belong to an ECU with the qualifier's
        /// ECU name the last one decides the result; null is returned when none matches.
        /// </summary>
        protected static Instrument GetInstrument(Qualifier qualifier, ChannelBaseCollection channels)
        {
            if (qualifier.Type != QualifierTypes.Instrument)
            {
                throw new ArgumentException("Only instruments are supported.", "qualifier");
            }
            Instrument instrument = null;
            foreach (Channel channel in channels)
            {
                if (channel.Ecu.Name == qualifier.Ecu)
                {
                    instrument = channel.Instruments[qualifier.Name];
                }
            }
            return instrument;
        }

        /// <summary>
        /// Same scan as GetInstrument but over ECU information entries, and it requires an
        /// EcuInformation qualifier instead.
        /// </summary>
        protected static EcuInfo GetEcuInfo(Qualifier qualifier, ChannelBaseCollection channels)
        {
            if (qualifier.Type != QualifierTypes.EcuInformation)
            {
                throw new ArgumentException("Only EcuInfos are supported.", "qualifier");
            }
            EcuInfo ecuInfo = null;
            foreach (Channel channel in channels)
            {
                if (channel.Ecu.Name == qualifier.Ecu)
                {
                    ecuInfo = channel.EcuInfos[qualifier.Name];
                }
            }
            return ecuInfo;
        }

        protected static double InstrumentToDouble(InstrumentValue value)
        {
            double result = double.NaN;
            if (value != null)
            {
                result = FakeInstrument.ObjectToDouble(value.Value);
            }
            return result;
        }

        protected static double EcuInfoToDouble(EcuInfoValue value)
        {
            double result = double.NaN;
            if (value != null)
            {
                result = FakeInstrument.ObjectToDouble(value.Value);
            }
            return result;
        }

        /// <summary>
        /// A Choice converts through its raw value, so a raw value of 3 gives 3.0. Other values use
        /// invariant-culture conversion: "12.5" gives 12.5, while "abc" (FormatException) or a
        /// DateTime (InvalidCastException) gives NaN. Any other exception, including one from
        /// converting a choice's raw value, propagates.
        /// </summary>
        protected static double ObjectToDouble(object value)
        {
            double result = double.NaN;
            if (value != null)
            {
                Choice cv = value as Choice;
                if (cv != null)
                {
                    result = Convert.ToDouble(cv.RawValue, CultureInfo.InvariantCulture);
                }
                else
                {
                    try
                    {
                        result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    catch (InvalidCastException)
                    {
                        result = double.NaN;
                    }
                    catch (FormatException)
                    {
                        result = double.NaN;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
