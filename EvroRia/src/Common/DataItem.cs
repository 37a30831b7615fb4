/*
 * Resolves a qualifier into a concrete data item over the channels of a connected ECU, and gives
 * every item one shared path for reading, scaling and writing values. The static Create overloads
 * first map a virtual qualifier through MappingsManager and send fake instruments to
 * FakeInstrumentManager. Otherwise they pick the subclass by qualifier type, using the channel
 * whose ECU name matches. A subclass constructor must call Init after its own fields are set,
 * because Init reads the abstract RawUnits to fetch the live unit conversion, subscribes to unit
 * selection changes, and loads the qualifier's AxisRange and Gradient properties. Reads apply that
 * conversion, writes reverse it, and Dispose removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

using EvroRia.UnitConversion;
using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using EvroRia.Extensions.FakeInstruments;

namespace EvroRia.Common
{
    //A data item is an object that represents some item
    //in the data model (such as a parameter or instrument).
    //It caches those values that don't change while it is open.
    public abstract class DataItem : IDisposable
    {
        /// <summary>
        /// Set once by the constructor; Init uses it to look up the mapping properties for this
        /// item.
        /// </summary>
        private Qualifier qualifier;
        /// <summary>
        /// Conversion from RawUnits to the selected display units. A null value means values pass
        /// through unscaled. OnConversionChanged replaces it whenever the unit selection changes.
        /// </summary>
        private Conversion unitConversion;
        private AxisRange axisRange;
        /// <summary>
        /// Starts as a default Gradient, so ValueState has something to evaluate when no Gradient
        /// property is mapped.
        /// </summary>
        private Gradient gradient = new Gradient();
        /// <summary>
        /// Filled by Init and null until then; GetProperty treats null as having no properties.
        /// </summary>
        private Dictionary<string, string> properties;

        #region Abstract Methods
        
        //Returns the raw units of the data item (before any live unit conversion)
        public abstract string RawUnits{ get; }
        /// <summary>
        /// Precision before unit conversion, held as an object; Precision passes it to
        /// Convert.ToInt32, so it must be convertible to an integer.
        /// </summary>
        protected abstract object RawPrecision { get; }

        public abstract object RawValue { get; set; }

        //The channel the data item belongs to
        public abstract Channel Channel { get; }

        //The type of the data item
        public abstract Type DataType { get; }

        //The read only state of the data item
        public abstract bool IsReadOnly { get; }

        //Returns the option minimum and maximum limits for this data item
        public abstract object Min { get; }
        public abstract object Max { get; }

        //Returns the name, short name, and description of the data item
        public abstract string Name { get; }
        public abstract string ShortName { get; }
        public abstract string Description { get; }

        //Returns the choices of the data item
        public abstract ChoiceCollection Choices { get; }



        #endregion

        // We provide an event updates when our value changes
        public event EventHandler<ResultEventArgs> UpdateEvent;

        //
        // Generic data item creator
        //
        private static IEnumerable<DataItem> Create(Qualifier qualifier, IEnumerable<Channel> channels, bool onlyOneRequired)
        {
            // Holds one item per matching channel; with onlyOneRequired the loop stops at the
            // first channel that yields one. A null channel list gives an empty read-only result.
            List<DataItem> list = new List<DataItem>();

            if (channels != null)
            {
                // A virtual qualifier is mapped to a concrete one first, so both the fake check
                // and the ECU comparison below use the mapped qualifier.
                if (string.Equals(qualifier.Ecu, "virtual", StringComparison.OrdinalIgnoreCase))
                {
                    qualifier = MappingsManager.GlobalInstance.MapQualifier(qualifier);
                }

                // Fake instruments come from FakeInstrumentManager whatever channels were passed,
                // giving at most one item; the channel loop is skipped entirely.
                if (FakeInstrumentManager.IsFakeInstrument(qualifier))
                {
                    FakeInstrument fake = FakeInstrumentManager.GlobalInstance.GetFakeInstrument(qualifier);
                    if (fake != null)
                    {
                        list.Add(new FakeInstrumentDataItem(fake, qualifier));
                    }
                }
                else
                {
                    foreach (Channel channel in channels)
                    {
                        // Channels are matched on an exact, case-sensitive ECU name; non-matching
                        // channels add nothing and never reach the type checks.
                        if (channel.Ecu.Name == qualifier.Ecu)
                        {
                            if (qualifier.Type == QualifierTypes.Instrument)
                            {
                                Instrument instrument = channel.Instruments[qualifier.Name];
                                if (instrument != null)
                                {
                                    list.Add(new InstrumentDataItem(instrument, qualifier));
                                }
                            }
                            else if (qualifier.Type == QualifierTypes.Parameter)
                            {
                                Parameter parameter = channel.Parameters[qualifier.Name];
                                if (parameter != null)
                                {
                                    list.Add(new ParameterDataItem(parameter, qualifier));
                                }
                            }
                            else if (qualifier.Type == QualifierTypes.EcuInformation)
                            {
                                // name may contain [0] to select specific component
                                String name = qualifier.Name.Split("[".ToCharArray())[0];
                                // The name is cut at the first bracket, so a name like X[0] is
                                // looked up as X, while the item still receives the full qualifier
                                // with its index.
                                EcuInfo ecuInfo = channel.EcuInfos[name];
                                if (ecuInfo != null)
                                {
                                    list.Add(new EcuInfoDataItem(ecuInfo, qualifier));
                                }
                            }
                            else if (qualifier.Type == QualifierTypes.FaultCode)
                            {
                                FaultCode faultCode = channel.FaultCodes[qualifier.Name];
                                if (faultCode != null)
                                {
                                    list.Add(new FaultCodeDataItem(faultCode, qualifier));
                                }
                            }
                            else if (qualifier.Type == QualifierTypes.ServiceRoutineOutput)
                            {
                                Service service = channel.Services[qualifier.Name];
                                // Only a service with exactly one output value becomes an item;
                                // services with none or several are skipped.
                                if (service != null && service.OutputValues.Count == 1)
                                {
                                    list.Add(new ServiceOutputDataItem(service.OutputValues[0], qualifier));
                                }
                            }
                            else if (qualifier.Type == QualifierTypes.ParameterGroup)
                            {
                                ParameterCollection parameters = channel.Parameters;
                                // A parameter group is represented by the first parameter whose
                                // GroupQualifier equals the qualifier name.
                                Parameter parameter = parameters.Where(p => p.GroupQualifier == qualifier.Name).FirstOrDefault();
                                if (parameter != null)
                                {
                                    list.Add(new ParameterGroupDataItem(parameter, qualifier));
                                }
                            }
                            else
                            {
                                // An unknown qualifier type throws only once some channel's ECU
                                // has matched; with no match the loop ends quietly.
                                throw new InvalidOperationException("Unknown data type");
                            }
                            // Checked after each matching channel, so the single-item Create stops
                            // as soon as an item exists, while CreateMultiple walks all channels.
                            if (onlyOneRequired && list.Count > 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return list.AsReadOnly();
        }

        /// <summary>
        /// Returns one item per matching channel, possibly none.
        /// </summary>
        public static IEnumerable<DataItem> CreateMultiple(Qualifier qualifier, IEnumerable<Channel> channels)
        {
            return Create(qualifier, channels, false);
        }

        public static DataItem Create(Qualifier qualifier, IEnumerable<Channel> channels)
        {
            // Returns the first item found, or null when nothing matched.
            return Create(qualifier, channels, true).FirstOrDefault();
        }

        //Create offline item will attempt to resolve a virtual qualifier
        //against the variant. It will return null if it cannot.
        public static DataItem CreateOffline(Qualifier qualifier)
        {
            // An invalid or non-virtual qualifier is used as given; a valid virtual one is
            // replaced by its first mapping target.
            Qualifier resolved = qualifier;
            if (qualifier.IsValid && string.Equals(qualifier.Ecu, "virtual", StringComparison.OrdinalIgnoreCase))
            {
                resolved = MappingsManager.GlobalInstance.GetTargets(qualifier).FirstOrDefault();
            }

            if (resolved.IsValid)
            {
                // Connections for the resolved ECU come from SapiManager's current variant; Create
                // then returns null if no channel yields an item.
                return Create(resolved, SapiManager.GlobalInstance.OpenCurrentVariantConnections(resolved.Ecu));
            }

            return null;
        }
        #region Constructor, Init, and Dispose
        /// <summary>
        /// Only stores the qualifier. Subclasses must call Init themselves once their state is
        /// ready, since Init calls abstract members.
        /// </summary>
        protected DataItem(Qualifier qualifier)
        {
            this.qualifier = qualifier;
        }

        protected void Init()
        {
            // A conversion is fetched even for empty units, but only items that have units listen
            // for later selection changes.
            unitConversion = Converter.GlobalInstance.GetConversion(RawUnits);
            if (!string.IsNullOrEmpty(RawUnits))
            {
                Converter.GlobalInstance.UnitsSelectionChanged += OnConversionChanged;
            }

            properties = MappingsManager.GlobalInstance.GetQualifierProperties(qualifier);

            string axisRangeString = GetProperty("AxisRange");
            if (axisRangeString != null)
            {
                // The property text is parsed with the AxisRange type converter in invariant
                // culture, then passed together with RawUnits to AxisRange.CreateConversion.
                AxisRange originalRange = (AxisRange)TypeDescriptor.GetConverter(typeof(AxisRange)).ConvertFromInvariantString(axisRangeString);
                axisRange = AxisRange.CreateConversion(originalRange, RawUnits);
            }

            // Without a Gradient property, the default Gradient from the field initializer stays
            // in place.
            object value = GetProperty("Gradient");
            if (value != null)
            {
                Gradient originalGradient = (Gradient)TypeDescriptor.GetConverter(typeof(Gradient)).ConvertFromInvariantString(value.ToString());
                gradient = Gradient.CreateConversion(originalGradient, RawUnits);
            }
        }

        ~DataItem()
        {
            // The finalizer passes false, so no Converter event is touched from finalization.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion




        protected AxisRange AxisRange { get { return axisRange; } }
        public Gradient Gradient { get { return gradient; } }
    
        /// <summary>
        /// Returns null both before Init has loaded the properties and when the key is absent.
        /// </summary>
        public string GetProperty(string property)
        {
            if (properties != null && properties.ContainsKey(property))
            {
                return properties[property];
            }
            return null;
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Converter.GlobalInstance.UnitsSelectionChanged -= OnConversionChanged;
            }
        }

        /// <summary>
        /// Re-fetches the conversion for the new unit selection and raises UpdateEvent with a null
        /// result, so listeners read values again in the new units.
        /// </summary>
        private void OnConversionChanged(object sender, EventArgs e)
        {
            unitConversion = Converter.GlobalInstance.GetConversion(RawUnits);
            OnUpdateEvent(new ResultEventArgs(null));
        }

        protected virtual void OnUpdateEvent(ResultEventArgs e)
        {
            if (UpdateEvent != null)
            {
                UpdateEvent(this, e);
            }
        }

        private Double CastToDouble(Object value)
        {
            Double newValue = Double.NaN;

            if (value != null)
            {
                // handle choice requests
                Choice choice = value as Choice;
                if (choice != null)
                {
                    newValue = Convert.ToDouble(choice.RawValue, CultureInfo.InvariantCulture);
                }
                // string or unsupported type 
                else if (value.GetType() != DataType || value.GetType() == typeof(String))
                {
                    // TryParse here uses the current culture, unlike the invariant conversions in
                    // the other branches.
                    if (!Double.TryParse(value.ToString(), out newValue))
                    {
                        newValue = Double.NaN;
                    }
                }
                else if (value.GetType() == typeof(Dump))
                {
                    newValue = Double.NaN;
                }
                else
                {
                    newValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }

            return newValue;
        }

        /// <summary>
        /// Unwraps an InstrumentValue to its Value, casts it, then scales it into display units.
        /// NaN from the cast is still passed to Convert.
        /// </summary>
        public double ValueAsDouble(object value)
        {
            double convertedValue = 0;

            // Try to pull the raw value from an instrument value
            InstrumentValue iv = value as InstrumentValue;
            if (iv != null)
            {
                convertedValue = CastToDouble(iv.Value);
            }
            else
            {
                convertedValue = CastToDouble(value);
            }

            // Check for units conversions
            if (unitConversion != null)
            {
                convertedValue = unitConversion.Convert(convertedValue);
            }

            // Convert to double
            return convertedValue;
        }

        /// <summary>
        /// Formatting with the conversion and RawPrecision is left to Converter.ConvertToString,
        /// using the current culture.
        /// </summary>
        public string ValueAsString(object value)
        {
            InstrumentValue iv = value as InstrumentValue;
            if (iv != null)
            {
                value = iv.Value;
            }

           return Converter.ConvertToString(CultureInfo.CurrentCulture, value, unitConversion, RawPrecision);
        }

        /// <summary>
        /// Same cast as ValueAsDouble but without unit conversion, giving the value in RawUnits.
        /// </summary>
        public double UnscaledValueAsDouble(object value)
        {
            InstrumentValue iv = value as InstrumentValue;
            if (iv != null)
            {
                return CastToDouble(iv.Value);
            }

            return CastToDouble(value);
        }

        public string FormattedString(double value)
        {
            // Precision already includes the conversion's PrecisionAdjustment, so the number of
            // decimals matches the display units.
            string formatString = Converter.GetFormatString(Precision);
            return string.Format(CultureInfo.CurrentCulture, formatString, value);
        }

        public object Value
        {
            get { return RawValue; }
        }

        public virtual ValueState ValueState
        {
            get
            {
                // The state is decided by the Gradient from Init, which receives this item to read
                // its value.
                return this.Gradient.GetState(this);
            }
        }

        /// <summary>
        /// Takes a value in display units and stores it in raw units. Doubles, parseable strings
        /// and other IConvertible values become a double. If a conversion exists and that double is
        /// finite, it is reverse-converted; otherwise the original object is written unchanged. For
        /// example, the string "abc" gives NaN, so "abc" itself reaches RawValue.
        /// </summary>
        public void WriteValue(object value)
        {
            // ValueAsDouble(value) will not work if string was sent.
            double newValue = Double.NaN;
            if (value is double)
            {
                newValue = (double)value;
            }
            else if (value is string)
            {
                string strValue = value.ToString();
                double outVal;
                if (strValue != null && double.TryParse(strValue, out outVal))
                {
                    newValue = outVal;
                }
            }
            else if (value is IConvertible) 
            {
                newValue = Convert.ToDouble(value, CultureInfo.CurrentCulture);
            }

            if (unitConversion != null && !Double.IsNaN(newValue) && !Double.IsInfinity(newValue))
            {
                RawValue = unitConversion.ReverseConvert(newValue);
            } 
            else 
            {
                RawValue = value;
            }
        }

        public Qualifier Qualifier
        {
            get { return qualifier; }
        }

        /// <summary>
        /// A mapped AxisRange wins over Min. Either value goes through ValueAsDouble, so the result
        /// is in display units; the fallback is 0 when neither exists.
        /// </summary>
        public virtual double AxisMinimum
        {
            get
            {
                if (axisRange.HasValue)
                {
                    return ValueAsDouble(axisRange.Minimum);
                }
                else if (Min != null)
                {
                    return ValueAsDouble(Min);
                }

                return 0;
            }
        }

        /// <summary>
        /// Mirrors AxisMinimum: the mapped range first, then Max, then 0.
        /// </summary>
        public virtual double AxisMaximum
        {
            get
            {
                if (axisRange.HasValue)
                {
                    return ValueAsDouble(axisRange.Maximum);
                }
                else if (Max != null)
                {
                    return ValueAsDouble(Max);
                }

                return 0;
            }
        }

        public String Units
        {
            get
            {
                string units = RawUnits;
                // With a conversion, the reported units are its output units, matching the scaled
                // values.
                if (unitConversion != null)
                {
                    units = unitConversion.OutputUnit;
                }
                return units;
            }
        }

        public int Precision
        {
            get
            {
                // For example, raw precision 2 with a PrecisionAdjustment of -3 gives Max(0, -1) =
                // 0 decimals; with a conversion the result is never below zero.
                int precision = Convert.ToInt32(RawPrecision, CultureInfo.InvariantCulture);
                if (unitConversion != null)
                {
                    precision = Math.Max(0, precision + unitConversion.PrecisionAdjustment);
                }
                return precision;
            }
        }
    }
}
