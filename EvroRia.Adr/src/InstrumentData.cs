using System;
using System.Text;
using EvroRia.Common;
using System.Globalization;
using SapiLayer1;
using System.ComponentModel;
using EvroRia.UnitConversion;

namespace EvroRia.Adr
{
    /// <summary>
    /// Represents a Meta data structure for describing Instruments. Meta for instruments and parameters.
    /// </summary>
    public class InstrumentData
    {
        /// <summary>
        /// Contains the instrument name
        /// </summary>
        string instrumentName;
        /// <summary>
        /// Stores the value of a qualifier instrument
        /// </summary>
        object value;
        /// <summary>
        /// stores the set of enumerations of an instrument
        /// </summary>
        ChoiceCollection choices;
        //  A flag to identify the instrument is of Choice- Someting/Something else type
        /// <summary>
        /// Determines if the type of the instrument is of enumerator type
        /// </summary>
        bool isChoiceType;
        /// <summary>
        /// Stores the value of currently enumerated value
        /// </summary>
        Choice valueAsChoice;
        /// <summary>
        /// Stores the double value of the enumerated expression stated
        /// </summary>
        double valueAsDouble;
        /// <summary>
        /// Stores the minimum value defidned in the IPW
        /// </summary>
        double minValue;
        /// <summary>
        /// Stores the maximum value defined in the IPW
        /// </summary>
        double maxValue;
        /// <summary>
        /// Defines the limit until which the automation layer has to read
        /// </summary>
        int precision;
        /// <summary>
        /// The units to be read from the instrument
        /// </summary>
        string unit;
        /// <summary>
        /// Boolean variable to denote if the value of the instrument is valid
        /// </summary>
        bool currentValueValid;


        /// <summary>
        /// Initializes the ServiceOutput class
        /// </summary>
        /// <param name="serviceOutput">Service Output value to be initalized to serviceOutput variable</param>
        public InstrumentData(ServiceOutputValue serviceOutput)
        {
            // Holds the metadata and latest reading of one instrument, parameter or service
            // output, plus the lowest and highest values seen. CurrentValueValid starts false, and
            // once set true it never returns to false. A service output gets metadata and value in
            // one step, so it is valid as soon as it is built.
            SetServiceOutputInfo(serviceOutput);
        }

        /// <summary>
        /// This function is used to Initialize the Ecu Channel and the necessary qualifier
        /// </summary>
        /// <param name="ecu">Value for the ecu channel</param>
        /// <param name="name">Instrument name for the qualifier</param>
        public InstrumentData(string ecu, string name)
            : this(ecu, name, QualifierTypes.Instrument)
        {
        }

        /// <summary>
        /// This function is used to initialize the Ecu Channel of given type and  the Instrument 
        /// </summary>
        /// <param name="ecu">ECU for the instrument</param>
        /// <param name="name">Qualifier name</param>
        /// <param name="type">Type of the qualifier instrument </param>
        public InstrumentData(string ecu, string name, QualifierTypes type)
        {
            // An instrument built from an ECU and name has no metadata or value until
            // SetInstrumentInfo, SetParameterInfo or SetValue runs.
            Instrument = new Qualifier(type, ecu, name);
        }

        /// <summary>
        /// Holds the type and ECU required by the Troubleshooting.  
        /// The qualifier is the type of item that is to be used    
        /// This is where you would get the information about about it
        /// </summary>
        public Qualifier Instrument
        {
            get;
            private set;
        }

        /// <summary>
        /// Represents The name of the used instrument.
        /// This could be troubleshooting, instrument or parameter
        /// </summary>
        public string InstrumentName
        {
            get
            {
                // The name is resolved in order: a name from SAPI, then the qualifier name, then
                // fixed text.
                if (instrumentName != null)
                {
                    return instrumentName;
                }
                else if (!(Instrument.IsEmpty ))
                {
                    return Instrument.Name;
                }
                else
                {
                    return "Unknown instrument";
                }
            }
            set
            {
                instrumentName = value;
            }
        }

        /// <summary>
        /// Contains the regular value of the instrument
        /// DisplayValue holds the value as the base value as normal is set for choice or readout.
        /// It would be kept to the value set when calling SetServiceRoutineOutputValue or setValue
        /// </summary>
        public object DisplayValue
        {
            get
            {
                // A choice instrument shows the held Choice, falling back to the raw value. A
                // numeric instrument shows the rounded double, which is 0 before any reading.
                if (isChoiceType)
                {
                    if (valueAsChoice != null)
                    {
                        return valueAsChoice;
                    }
                    return value;
                }
                return valueAsDouble;
            }
        }

        /// <summary>
        /// This functions raw value is always a representation of the value returned from the service
        /// When calling SetServiceRoutineOutputValue or SetValue - SapiProxyLayer will do a integer conversion to GetValue()
        /// instruments.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// This function is used to set the Service routine of the instruments
        /// </summary>
        /// <param name="value">the value of the instrument to be used in the service routine class</param>
        private void SetServiceRoutineOutputValue(object value)
        {
            // Check if it is choice first, otherwise - use unit as default.
            Choice choice = value as Choice;

            // Choices are stored as they are. Unit conversion applies only to numbers.
            if (choice != null)
            {
                this.value = value;
                valueAsChoice = choice;

            }
            else
            {
                Converter converter = Converter.GlobalInstance;
                // A Double whose unit belongs to another unit system than the selected one is
                // converted before storing, so stored values follow the selected system. The unit
                // must already be set, which SetServiceOutputInfo does before calling.
                if (converter.GetUnitSystemForUnit(unit) != converter.SelectedUnitSystem)
                {
                    Conversion conversion = converter.GetConversion(unit);
                    if (conversion != null && value is Double)
                    {
                        value = conversion.Convert((Double)value);
                    }
                }
                // GetDoubleValue must run before this.value is assigned, because a null this.value
                // is what marks the first reading for min and max.
                valueAsDouble = GetDoubleValue(value);
                this.value = value;
            }
            this.currentValueValid = true;
        }

        /// <summary>
        /// This function is used to set the value of the instrument
        /// </summary>
        /// <param name="dataItem">Data Item of from which the value is to be read</param>

        public void SetValue(DataItem dataItem)
        {
            InstrumentValue instrumentValue = dataItem.Value as InstrumentValue;

            // An InstrumentValue is unwrapped, and any other value is used as it is.
            object value = (instrumentValue != null) ? instrumentValue.Value : dataItem.Value;

            if (isChoiceType)
            {
                this.value = value;
                // An InvalidChoice is stored in value but leaves valueAsChoice and validity
                // unchanged, so DisplayValue keeps showing the last valid choice.
                if (this.value.GetType() == typeof(Choice) && this.value != ChoiceCollection.InvalidChoice)
                {
                    valueAsChoice = (Choice)value;
                    currentValueValid = true;
                }
            }
            else
            {
                // As above, rounding runs before this.value changes. value keeps the unrounded
                // double and ValueAsDouble the rounded one: at precision 1, 12.34 is stored with
                // 12.3 shown.
                double doubleValue = dataItem.ValueAsDouble(value);
                valueAsDouble = GetDoubleValue(doubleValue);
                this.value = doubleValue;
                currentValueValid = true;
            }
            // Units are refreshed on every reading, because they can change with the data item.
            unit = dataItem.Units;
        }
        
        /// <summary>
        /// A property to denote if the type of the data instance retrieved from the Sapi Layer is my defined type
        /// </summary>
        public bool IsChoiceType
        {
            get
            {
                return isChoiceType;
            }
        }

        /// <summary>
        /// returns the instance of the Choice class which contains the required precision to be read and frin here we know if this value is a number or a 
        /// constant specifying the data type from which the data has to be read.
        /// </summary>
        public Choice ValueAsChoice
        {
            get
            {
                return valueAsChoice;
            }
        }

        /// <summary>
        /// A property to retrieve the value read from sapilayer from the instrument
        /// </summary>
        public double ValueAsDouble
        {
            get
            {
                return valueAsDouble;
            }
        }

        /// <summary>
        /// This function is used to retreive the value as the given format and in the specified precision
        /// </summary>
        /// <param name="value">the object type to read the data from</param>
        /// <returns>The value of the instrument</returns>
        private double GetDoubleValue(object value)
        {
            // The first reading sets both min and max, and later readings only widen the range.
            // Once min is at most max, a value cannot be both below min and above max, so the
            // else-if chain misses nothing.
            double newValue = RoundValueToPrecision(value);

            if (this.value == null)
            {
                minValue = newValue;
                maxValue = newValue;
            }
            else if (newValue < minValue)
            {
                minValue = newValue;
            }
            else if (newValue > maxValue)
            {
                maxValue = newValue;
            }
            return newValue;
        }

        /// <summary>
        /// A property to read the minimum value of the data
        /// </summary>
        public double MinValue
        {
            get
            {
                return minValue;
            }
        }

        /// <summary>
        /// A property to read the maximum value of the data
        /// </summary>
        public double MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        /// <summary>
        /// A property to retrieve how far the data is to be read.
        /// </summary>
        public int Precision
        {
            get
            {
                return precision;
            }
        }

        /// <summary>
        /// A property to retrieve the unit of the data
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
            }
        }

        /// <summary>
        /// Boolean variable which returns if the value read is valid or not
        /// </summary>
        public bool CurrentValueValid
        {
            get
            {
                return currentValueValid;
            }
        }

        /// <summary>
        /// This function is used to set the sapilayer data to the instrument variables of its own
        /// </summary>
        /// <param name="dataItem">Data item from which the values are being read</param>
        public void SetInstrumentInfo(DataItem dataItem)
        {
            // A non-empty choice collection makes the instrument choice-typed. An empty one is
            // treated as numeric.
            isChoiceType = (dataItem.Choices != null) && dataItem.Choices.Count > 0;
            choices = dataItem.Choices;
            precision = dataItem.Precision;
            unit = dataItem.Units;
            instrumentName = dataItem.Name;
        }

        /// <summary>
        /// This function is used to set the sapilayer data to the serviceoutput instrument variables of its own
        /// </summary>
        /// <param name="serviceOutput">Data item from which the values are being read</param>
        private void SetServiceOutputInfo(ServiceOutputValue serviceOutput)
        {
            isChoiceType = (serviceOutput.Choices != null) && serviceOutput.Choices.Count > 0;
            choices = serviceOutput.Choices;
            precision = (serviceOutput.Precision == null) ? -1 : Int32.Parse(serviceOutput.Precision.ToString(), CultureInfo.InvariantCulture);
            unit = serviceOutput.Units;
            instrumentName = serviceOutput.Name;
            // The value is set last, because conversion and rounding depend on the unit and
            // precision set above.
            SetServiceRoutineOutputValue(serviceOutput.Value);
        }

        /// <summary>
        /// This is used to set the parameter being read from the sapilayer to its own instrument 
        /// </summary>
        /// <param name="parameter">parameter variable</param>
        public void SetParameterInfo(DataItem parameter)
        {
            isChoiceType = (parameter.Choices != null) && parameter.Choices.Count > 0;
            choices = parameter.Choices;
            precision = parameter.Precision;
            unit = parameter.Units;
            instrumentName = parameter.Name;

            // Names and units are copied before this check, so a failed read still updates them
            // before throwing.
            if (parameter.Value == null)
            {
                throw new ArgumentNullException("parameter", "Parameter can not be read");
            }
            SetValue(parameter);
        }

        /// <summary>
        /// This function is used to retrieve a choice object that matches a raw value.
        /// </summary>
        /// <param name="rawValue">string value to which the choice is matched to</param>
        ///<returns>A string containing the choice from the raw value that i s matched</returns>
        public string GetChoiceFromRawValue(string rawValue)
        {
            // Maps a raw value to the display name of its matching choice.
            return choices.GetItemFromRawValue(rawValue).Name;
        }

        /// <summary>
        /// Rounds the value to the precision of the instrument
        /// </summary>
        /// <param name="value">the value to be rounded</param>
        /// <returns>the rounded value, or 0 if the value can not be converted to a double</returns>
        double RoundValueToPrecision(object value)
        {
            double returnValue = 0;
            // Conversion goes through the value type's TypeConverter, and a type that cannot
            // convert to double gives 0. Precision is the number of decimal places: 3.14159 at
            // precision 2 gives 3.14. Math.Round accepts only 0 to 15 places and rounds halves to
            // even, so 2.5 at precision 0 gives 2.
            TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());

            if (converter.CanConvertTo(typeof(double)))
            {
                double doubleValue = (double)converter.ConvertTo(value, typeof(double));
                returnValue = (precision < 0) ? doubleValue : Math.Round(doubleValue, precision);
            }
            return returnValue;
        }
    }

    /// <summary>
    /// This class is used to begin reading with the Key and the associated value and unit and update it with the dictionary data
    /// </summary>
    class UpdateDictionaryData
    {
        /// <summary>
        /// Key value denoting from where the value is to be read
        /// </summary>
        private string key;
        /// <summary>
        /// Value from the key which is read
        /// </summary>
        private object value;
        /// <summary>
        /// unit to denote the dimensions in which the data is read
        /// </summary>
        private string unit;

        /// <summary>
        /// Key value denoting from where the value is to be read
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }
        }
        /// <summary>
        /// Value from the key which is read
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }
        }
        /// <summary>
        /// unit to denote the dimensions in which the data is read
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }
        }
        /// <summary>
        /// This is the constructor used whenever the data is updated in the dictionary
        /// </summary>
        /// <param name="key">the key value</param>
        /// <param name="value">the value from the key to be read</param>
        /// <param name="unit">the dimenssions in which the values are read</param>
        public UpdateDictionaryData(string key, Object value, string unit)
        {
            // Carries one reading for OnDataUpdated, keyed by qualifier name so the display
            // updates a single entry. The values are fixed at construction.
            this.key = key;
            this.value = value;
            this.unit = unit;
        }

    }
}
