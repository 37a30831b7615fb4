using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;

namespace EvroRia.UnitConversion
{
	/// <summary>Defines a physical measurement unit system.</summary>
	public enum UnitsSystemSelection
	{
		/// <summary>Undefined units system.</summary>
		Undefined = 0,
		/// <summary>English units system.</summary>
		English,
		/// <summary>Metric units system.</summary>
		Metric,
		/// <summary>"Universal" units system.  These units exist in every system.</summary>
		Universal,
		/// <summary>Standard (US customary) output: English units.</summary>
		Standard,
		/// <summary>British imperial output: English units.</summary>
		BSII,
		/// <summary>SI output: Metric units.</summary>
		SI
	}

	/// <summary>A singleton class that converts various measurement units to and from different units systems.</summary>
	[DebuggerDisplay("Unit System = {SelectedUnitSystem}")]
	public class Converter
	{
		#region Instance variables

		private static Converter globalInstance = new Converter();

		/// <summary>
		/// GlobalInstance
		/// </summary>
		public static Converter GlobalInstance
		{
			get
			{
				return globalInstance;
			}
		}

		static string timeZone;
		UnitsDictionary unitsDatabase;
		Dictionary<UnitsSystemSelection, Dictionary<string, UnitInfo>> outputDictionary;
		UnitsSystemSelection selectedUnitSystem;

		private Dictionary<UnitsSystemSelection, Dictionary<string, Conversion>> unitSystemCache = new Dictionary<UnitsSystemSelection, Dictionary<string, Conversion>>();

		#endregion

		#region Events
		/// <summary>Fires when the <see cref="SelectedUnitSystem"/> changes.</summary>
		public event EventHandler UnitsSelectionChanged;
		#endregion

		#region Constructors
		Converter()
		{
			unitsDatabase = new UnitsDictionary();
			outputDictionary = new Dictionary<UnitsSystemSelection, Dictionary<string, UnitInfo>>();
			selectedUnitSystem = UnitsSystemSelection.Undefined;

			// Conversion's constructor reads Converter.GlobalInstance, which stays null until this
			// constructor returns. Load and InitTimeZone must therefore never create a Conversion.
			Load();
			InitTimeZone();
		}
		#endregion

		void Load()
		{
			Stream xmlStream = GetType().Assembly.GetManifestResourceStream("EvroRia.UnitConversion.Converter.xml");

			UnitConversionXmlDocument doc = new UnitConversionXmlDocument();
			doc.Deserialize(unitsDatabase, xmlStream);
			UpdateSelectedUnitsSystem();
		}

		static void InitTimeZone()
		{
			if (String.IsNullOrEmpty(timeZone))
			{
				TimeZone zone = TimeZone.CurrentTimeZone;
				// The zone name is chosen once, from daylight saving at startup. Every later
				// timestamp carries that same label whatever its own date.
				if (zone.IsDaylightSavingTime(DateTime.Now)) timeZone = zone.DaylightName;
				else timeZone = zone.StandardName;
			}
		}

		#region Public methods
		/// <summary>Returns standardized dimension type names.</summary>
		/// <remarks>
		/// This method exists for the purpose of
		/// unifying a dimension type value that may have been defined with
		/// different values in different unit systems.
		/// </remarks>
		/// <param name="inputUnits">Case-insensitive input units (e.g. "Kg","k","kg").</param>
		/// <returns>For example, given "K", "k", or "Kelvin" input would return "Temperature"</returns>
		public string DimensionType(string inputUnits)
		{
			string dimensionType = inputUnits;

			// Unknown, null and empty units are returned unchanged, not as a dimension name.
			if (!String.IsNullOrEmpty(inputUnits) && unitsDatabase.ContainsKey(inputUnits))
			{
				UnitInfo unitInfo = unitsDatabase[inputUnits];
				dimensionType = unitInfo.DimensionType;
			}

			return dimensionType;
		}

		/// <summary>Returns the scaling factor used to convert the specified unit.</summary>
		/// <param name="unit">Case-insensitive unit descriptor (e.g. "kg","lbs","k")</param>
		/// <returns>The scale of the unit.</returns>
		public double GetScaleForUnit(string unit)
		{
			if (unit == null)
			{
				throw new ArgumentNullException("unit");
			}

			// Unknown units get scale 1.0, so they add no precision adjustment in Conversion.
			double returnValue = 1.0;
			if (unitsDatabase.ContainsKey(unit))
			{
				returnValue = unitsDatabase[unit].Scale;
			}
			return returnValue;
		}

		/// <summary>Returns the units system of the unit.</summary>
		/// <param name="unit">Case-insensitive unit descriptor (e.g. "kg","lbs","k")</param>
		public UnitsSystemSelection GetUnitSystemForUnit(string unit)
		{
			if (unit == null)
			{
				throw new ArgumentNullException("unit");
			}

			UnitsSystemSelection returnValue = UnitsSystemSelection.Undefined;
			if (unitsDatabase.ContainsKey(unit))
			{
				returnValue = unitsDatabase[unit].UnitsSystem;
			}

			return returnValue;
		}

		/// <summary>
		/// Converts the specified value from inputUnits and converts
		/// it to the default units as defined by this converter, formatted to the specified
		/// precision.
		/// </summary>
		/// <param name="inputValue">String input</param>
		/// <param name="inputUnits">Case-insensitive input units (e.g. "degc")</param>
		/// <param name="precision">Formatted precision, or -1 to autodetect a "sane" number of decimal places</param>
		public static string ConvertToString(IFormatProvider provider, object inputValue, string inputUnits, object precision)
		{
			return ConvertToString(provider, inputValue, GlobalInstance.GetConversion(inputUnits), precision);
		}

		/// <summary>Converts the specified value with the conversion, at an automatic precision.</summary>
		static public string ConvertToString(IFormatProvider provider, object inputValue, Conversion conversion)
		{
			return ConvertToString(provider, inputValue, conversion, -1);
		}

		/// <summary>
		/// Converts the specified value from inputUnits and converts
		/// it to the default units as defined by this converter, formatted to the specified
		/// precision.
		/// </summary>
		/// <param name="inputValue">String input</param>
		/// <param name="precision">Formatted precision, or -1 to autodetect a "sane" number of decimal places</param>
		static public string ConvertToString(IFormatProvider provider, object inputValue, Conversion conversion, object precision)
		{
			return ConvertToString(provider, inputValue, conversion, (precision != null) ? Convert.ToInt32(precision, provider) : -1);
		}

		/// <summary>
		/// Converts the specified value from inputUnits and converts
		/// it to the default units as defined by this converter, formatted to the specified
		/// precision.
		/// </summary>
		/// <param name="inputValue">String input</param>
		/// <param name="inputUnits">Case-insensitive input units (e.g. "degc")</param>
		/// <param name="precision">Formatted precision, or -1 to autodetect a "sane" number of decimal places</param>
		static public string ConvertToString(IFormatProvider provider, object inputValue, string inputUnits, int precision)
		{
			return ConvertToString(provider, inputValue, GlobalInstance.GetConversion(inputUnits), precision);
		}

		/// <summary>
		/// Converts the specified value from inputUnits and converts
		/// it to the default units as defined by this converter, formatted to the specified
		/// precision.
		/// </summary>
		/// <param name="inputValue">String input</param>
		/// <param name="precision">Formatted precision, or -1 to autodetect a "sane" number of decimal places</param>
		static public string ConvertToString(IFormatProvider provider, object inputValue, Conversion conversion, int precision)
		{
			string outputValue = string.Empty;

			if (inputValue != null)
			{
				// A string is parsed only when a conversion or an explicit precision is requested.
				// Otherwise it passes through unchanged. NumberStyle allows no exponent or
				// thousands separator, so "1e3" and "1,000" also pass through as text.
				bool doConversion = false;

				double doubleValue = Double.NaN;

				//Choice values should not be converted in this manner
				if (inputValue.GetType() != typeof(SapiLayer1.Choice))
				{
					if (inputValue.GetType().IsPrimitive)
					{
						doubleValue = Convert.ToDouble(inputValue, provider);
						doConversion = true;
					}
					else if (inputValue.GetType() == typeof(String))
					{
						//attempt to convert string to a double only when the intended operation is a conversion or a reformat
						if ((conversion != null || precision >= 0)
							&& Double.TryParse((String)inputValue, Conversion.NumberStyle, NumberFormatInfo.InvariantInfo, out doubleValue))
						{
							doConversion = true;
						}
					}
					else
					{
						TypeConverter converter = TypeDescriptor.GetConverter(inputValue);
						if (converter != null && converter.CanConvertTo(typeof(double)))
						{
							doubleValue = (double)converter.ConvertTo(inputValue, typeof(double));
							doConversion = true;
						}
					}
				}

				if (doConversion)
				{
					//If automatic (default) precision is desired,
					//Take a shot in the dark at a "reasonable decimal place" for our input format
					if (precision < 0)
					{
						//if value == 0.0, precision = 0
						if (doubleValue == 0.0)
						{
							precision = 0;
						}
						else
						{
							//take the fractional part of the value
							//multiply it by 1 billion and throw away any decimal places again

							double fracPart = (doubleValue % 1.0);
							// The fraction keeps the sign of the value (-2.5 % 1.0 is -0.5), hence
							// the Math.Abs below. Worked example: 2.5 gives fraction 0.5, then
							// 500000000, then Log10 of about 8.7, rounded down to 8, so 9 - 8 = 1 place.
							// 3.000000001 gives 1, then Log10 0, so 9 places.
							double multFracPart = Math.Truncate(1e9 * fracPart);

							//if the result == 0.0, there's nothing after the decimal place
							if (multFracPart == 0.0)
							{
								precision = 0;
							}
							else
							{
								//take the log10 of the remaining number,
								//round it down and subtract it from 9
								precision = 9 - (int)Math.Floor(Math.Log10(Math.Abs(multFracPart)));

								//The Log10 calculation results in an arbitrary number up to 9 decimal places                            
								if (precision > 9)
								{
									precision = 9;
								}
							}
						}
					}

					//convert the value to the output units
					if (conversion != null)
					{
						// Convert parses inputValue again itself. When a conversion exists,
						// doubleValue from above only feeds the precision estimate.
						doubleValue = conversion.Convert(inputValue);

						//Adjust the autoPrecision value to show consistent levels of precision
						//throughout the bounds of the units regardless of which unit system is currently selected.
						precision += conversion.PrecisionAdjustment;
					}

					// Check for overflow
					if (precision < 0)
					{
						precision = 0;
					}

					// The precision must not be negative here, because it becomes the digit count
					// of an "f" format.
					outputValue = string.Format(provider, GetFormatString(precision), doubleValue);
				}
				else
				{
					string valueString = inputValue.ToString();

					if (valueString.EndsWith("GMT", StringComparison.OrdinalIgnoreCase))
					{
						outputValue = ParseDateTime(valueString);
					}
					else
					{
						outputValue = valueString;
					}
				}
			}
			return outputValue;
		}

		/// <summary>Returns the proper String.Format() format string specifier.</summary>
		/// <remarks>Used by ConvertToString as an optimizeation.</remarks>
		/// <param name="precision">The precision specifier.</param>
		/// <returns>Returns an appropriate format string to apply to a <see cref="String.Format"/> call.</returns>
		public static string GetFormatString(int precision)
		{
			// The doubled braces are literal braces, so precision 3 yields "{0:f3}".
			return string.Format(CultureInfo.InvariantCulture, "{{0:f{0}}}", precision);
		}

		/// <summary>Converts a part number to a "human readable" part number.</summary>
		/// <remarks>SAP PN's have no embedded separator characters.</remarks>
		static public string FormatPartNumber(SapiLayer1.Part partNumber)
		{
			// The inserts run from the highest index down, so each insert leaves the earlier
			// offsets unchanged. Example: "ABCDEFGHIJK" becomes "ABCD EFG HI JK". Numbers shorter
			// than 9 characters make Insert throw ArgumentOutOfRangeException.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(partNumber.Number);

			//to allow us to avoid building an array, we process each insert backwards
			//to avoid calculating offsets
			sb.Insert(9, ' ');
			sb.Insert(7, ' ');
			sb.Insert(4, ' ');

			// If there is a valid version present, add it to the string with a pretty format
			if (partNumber.Version != null)
			{
				// For a numeric version, the "000" format zero-pads to three digits, so 7 becomes
				// " ZGS 007".
				sb.AppendFormat(" ZGS {0:000}", partNumber.Version);
			}

			return sb.ToString();

		}

		/// <summary>Detects and parses a part number.</summary>
		/// <remarks>Defaults to allowing formatting.</remarks>
		/// <returns>"friendly" part number, if applicable.</returns>
		public static string ParsePartNumber(object inputValue)
		{
			return ParsePartNumber(inputValue, true);
		}

		/// <summary>Detects and parses a part number.</summary>
		/// <param name="formatPartNumber">Allow formatting?</param>
		/// <returns>"friendly" part number, if applicable.</returns>
		public static string ParsePartNumber(object inputValue, bool formatPartNumber)
		{
			// inputValue must not be null.
			string outputValue = inputValue.ToString();

			#region PartNumber code

			SapiLayer1.Part partNumber = new SapiLayer1.Part(outputValue);

			// Only 11-character numbers are reformatted. All other input is returned as its
			// ToString text.
			if (formatPartNumber && partNumber.Number.Length == 11)
			{
				outputValue = FormatPartNumber(partNumber);
			}

			#endregion

			return outputValue;
		}

		static string ParseDateTime(string valueString)
		{
			string outputValue = string.Empty;

			try
			{
				// AssumeUniversal treats text with no zone as UTC before it is shifted to local
				// time. If parsing fails, the original text is returned.
				DateTime dt = DateTime.Parse(valueString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
				dt = dt.ToLocalTime();
				outputValue = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
				    dt.ToShortDateString(), dt.ToLongTimeString(), timeZone);
			}
			catch (System.FormatException)
			{
				outputValue = valueString.ToString(CultureInfo.InvariantCulture);
			}

			return outputValue;
		}

		/// <summary>Gets a converter from the selected unit system to the specified units.</summary>
		/// <param name="units">Input units (e.g. "degC")</param>
		/// <returns>A <see cref="Conversion"/> object that can convert to the selected output units.</returns>
		public Conversion GetConversion(string units)
		{
			return GetConversion(units, this.selectedUnitSystem);
		}

		/// <summary>Gets a converter from the source to the destination units.</summary>
		/// <param name="fromUnits">Source units (e.g. "degC")</param>
		/// <param name="toUnits">Destination units (e.g. "degF")</param>
		/// <returns>A <see cref="Conversion"/> object that can convert to the selected output units.</returns>
		public Conversion GetConversion(string fromUnits, string toUnits)
		{
			// Returns null when either descriptor is unknown. A null fromUnits or toUnits throws
			// ArgumentNullException from the dictionary lookup.
			if (unitsDatabase.ContainsKey(fromUnits))
			{
				UnitInfo from = unitsDatabase[fromUnits];

				if (unitsDatabase.ContainsKey(toUnits))
				{
					UnitInfo to = unitsDatabase[toUnits];
					return new Conversion(from, to);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true if the specified units descriptor is contained in the converter definition.
		/// This method is provided to assist calling code with dealing with unknown input.
		/// </summary>
		/// <param name="unit">Case-insensitive units (e.g. "ºF, degf, F")</param>
		/// <returns>true if the unit is defined, false otherwise.</returns>
		public bool UnitExists(string unit)
		{
			return unitsDatabase.ContainsKey(unit);
		}

		/// <summary>Gets a String array of all defined units.</summary>
		/// <returns>The list of units the <see cref="Converter"/> currently knows about.</returns>
		public string[] GetAvailableUnits()
		{
			string[] returnValue = new string[unitsDatabase.Keys.Count];

			int index = 0;

			foreach (string value in unitsDatabase.Keys)
			{
				returnValue[index++] = value;
			}
			return returnValue;
		}

		/// <summary>Gets a conversion object that can convert the specified units to the selected units system.</summary>
		/// <param name="units">Case-insensitive input units (e.g. "degC")</param>
		/// <param name="unitSystem">selection from <see cref="UnitsSystemSelection"/>.</param>
		/// <returns>A <see cref="Conversion"/> object</returns>
		public Conversion GetConversion(string units, UnitsSystemSelection unitSystem)
		{
			Conversion conversion = null;
			// Standard and BSII output English units, SI outputs Metric ones.
			if (unitSystem == UnitsSystemSelection.Standard || unitSystem == UnitsSystemSelection.BSII) unitSystem = UnitsSystemSelection.English;
			else if (unitSystem == UnitsSystemSelection.SI) unitSystem = UnitsSystemSelection.Metric;

			if (!string.IsNullOrEmpty(units))
			{
				// Only English and Metric have output units. Undefined and Universal always yield
				// null, and the value is then only formatted.
				if (unitSystem == UnitsSystemSelection.English || unitSystem == UnitsSystemSelection.Metric)
				{
					// This cache uses the default case-sensitive comparer, while unitsDatabase
					// ignores case. So "degC" and "DEGC" get separate cache entries, and both
					// resolve to the same unit.
					Dictionary<string, Conversion> conversionCache = null;

					if (unitSystemCache.ContainsKey(unitSystem))
					{
						//Retrieve the cache for the specified unit system

						conversionCache = unitSystemCache[unitSystem];
					}
					else
					{
						//Cache for the specified unit system missing; create it

						conversionCache = new Dictionary<string, Conversion>();
						unitSystemCache.Add(unitSystem, conversionCache);
					}

					//Now attempt to retrieve the cached object for the specified unit system
					//and units.
					if (conversionCache.ContainsKey(units))
					{
						//Retrieve from cache

						conversion = conversionCache[units];
					}
					else if (unitsDatabase.ContainsKey(units))
					{
						//Generate from source dictionary

						UnitInfo ui = unitsDatabase[units];

						if (outputDictionary.ContainsKey(unitSystem))
						{
							Dictionary<string, UnitInfo> di = outputDictionary[unitSystem];

							if (di.ContainsKey(ui.DimensionType))
							{
								UnitInfo destination = di[ui.DimensionType];

								// Returns null when the unit is already the output unit for its
								// dimension. Nothing is cached in that case, so the lookup repeats
								// on every call.
								if (destination.UnitDescriptor != ui.UnitDescriptor)
								{
									conversion = new Conversion(ui, destination);
									conversionCache.Add(units, conversion);
								}
							}
						}
					}
				}
			}
			return conversion;
		}

		#endregion Public methods

		#region Public Properties
		/// <summary>Gets or sets the currently selected units system.</summary>
		public UnitsSystemSelection SelectedUnitSystem
		{
			get
			{
				return selectedUnitSystem;
			}
			set
			{
				// The event is raised only on an actual change. Cached conversions stay valid
				// because the cache is keyed by units system.
				if (selectedUnitSystem != value)
				{
					selectedUnitSystem = value;

					if (UnitsSelectionChanged != null)
					{
						this.UnitsSelectionChanged(this, new EventArgs());
					}
				}
			}
		}

		#endregion

		#region Private Methods
		void UpdateSelectedUnitsSystem()
		{
			outputDictionary.Clear();

			//resources that are universal to all unit systems are set to the destination dictionary
			//for all unit systems

			Collection<KeyValuePair<string, UnitInfo>> universalList = new Collection<KeyValuePair<string, UnitInfo>>();
			UnitInfo unitInfo;
			Dictionary<string, UnitInfo> di;

			foreach (KeyValuePair<string, UnitInfo> kvPair in unitsDatabase)
			{
				unitInfo = kvPair.Value;

				if (unitInfo.PreferredOutput)
				{
					if (unitInfo.UnitsSystem == UnitsSystemSelection.Universal)
					{
						universalList.Add(kvPair);
					}
					else
					{
						di = null;

						if (outputDictionary.ContainsKey(unitInfo.UnitsSystem))
						{
							di = outputDictionary[unitInfo.UnitsSystem];
						}
						else
						{
							di = new Dictionary<string, UnitInfo>();
							outputDictionary.Add(unitInfo.UnitsSystem, di);
						}

						// Each units system allows only one PreferredOutput unit per dimension. A
						// second one makes Add throw ArgumentException while the singleton is
						// being built.
						di.Add(unitInfo.DimensionType, unitInfo);
					}
				}
			}


			// Now, process all the values that are universal to each unit system to ensure availibility
			foreach (UnitsSystemSelection usSelection in outputDictionary.Keys)
			{
				foreach (KeyValuePair<string, UnitInfo> kvPair in universalList)
				{
					// Universal units go into every system that has at least one preferred
					// non-universal unit. A universal unit whose dimension already has a preferred
					// unit in that system throws here.
					outputDictionary[usSelection].Add(kvPair.Value.DimensionType, kvPair.Value);
				}
			}

		}
		#endregion
	}

	/// <summary>Provides conversion services for <see cref="double"/> values.</summary>
	[DebuggerDisplay("From: {fromUnit} -> To: {toUnit}")]
	public class Conversion
	{

		/// <summary>Output units.</summary>
		public String OutputUnit
		{
			get
			{
				return toUnit.UnitDescriptor;
			}
		}

		public static bool CanConvert(Type type)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			return converter.CanConvertTo(typeof(Double));
		}

		/// <summary>
		/// input must not be null; its type is read first.
		/// </summary>
		public static bool CanConvert(object input)
		{
			double value;
			if (input.GetType() == typeof(String))
			{
				return Double.TryParse((string)input, Conversion.NumberStyle,
										NumberFormatInfo.InvariantInfo, out value);
			}

			TypeConverter converter
				= TypeDescriptor.GetConverter(input);

			return converter.CanConvertTo(typeof(Double));
		}

		internal const NumberStyles NumberStyle= NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

		public double Convert(object input)
		{
			double conversion = Double.NaN;
			// An unparsable string yields NaN, and NaN carries through both unit steps.
			if (input.GetType() == typeof(String))
			{
				if (!Double.TryParse((string)input, NumberStyle, NumberFormatInfo.InvariantInfo,
					out conversion))
				{
					conversion = double.NaN;
				}
			}
			else
			{
				TypeConverter converter
					= TypeDescriptor.GetConverter(input);

				conversion = (double)converter.ConvertTo(input, typeof(double));
			}

			return Convert(conversion);
		}

		public double Convert(double input)
		{
			// The value goes from source units to base units, then from base units to destination
			// units. From scale 1000 to scale 1, an input of 2 becomes 2000.
			double midResult = fromUnit.Convert(input);
			return toUnit.ReverseConvert(midResult);
		}

		public double ReverseConvert(Double input)
		{
			double midResult = toUnit.Convert(input);
			return fromUnit.ReverseConvert(midResult);
		}

		UnitInfo fromUnit;
		UnitInfo toUnit;

		internal Conversion(UnitInfo fromUnit, UnitInfo toUnit)
		{
			// Units of different dimensions can never be paired. GetConversion(string, string)
			// therefore throws for such units rather than returning null.
			if (fromUnit.DimensionType != toUnit.DimensionType)
			{
				throw new InvalidOperationException("Cannot convert between dissimilar units "
					+ fromUnit.DimensionType + " - " + toUnit.DimensionType);
			}

			// Calculate the precision adjustment.  For example, if SI units are selected, the source
			// might be termperature in the metric system in the form of "ºC", but the output is the exact same.
			// In this case, we'd like to ensure that they are both displayed to the same level of precision
			// to prevoid confusion/problems, so we try to adjust.

			double destinationScale = Converter.GlobalInstance.GetScaleForUnit(toUnit.UnitDescriptor);
			double sourceScale = Converter.GlobalInstance.GetScaleForUnit(fromUnit.UnitDescriptor);
			double scaleFactor = sourceScale / destinationScale;
			// Worked example: from scale 0.001 to scale 1 gives scaleFactor 0.001, Log10 gives -3,
			// and the adjustment is 3 extra decimal places. From scale 1000 to scale 1 gives -3,
			// which the Max below raises to 0, so the adjustment is never negative.
			precisionAdjustment = -(int)Math.Floor(Math.Log10(scaleFactor));

			// Make sure that we don't try to display a negative number of decimal places
			precisionAdjustment = Math.Max(precisionAdjustment, 0);

			this.fromUnit = fromUnit;
			this.toUnit = toUnit;
		}

		int precisionAdjustment;

		public int PrecisionAdjustment
		{
			get
			{
				return this.precisionAdjustment;
			}
		}

		public override string ToString()
		{
			return "From: " + fromUnit.UnitDescriptor + ", To: " + toUnit.UnitDescriptor;
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}
	}

    /// <summary>
    /// Unit information descriptor.
    /// </summary>
	internal class UnitInfo
	{
        /// <summary>
        /// Default constructor.
        /// </summary>
		public UnitInfo()
		{
		}

		public double Scale { get { return scale; } }

		public String DimensionType { get { return dimensionType; } }

		public String UnitDescriptor { get { return unitDescriptor; } }

		public bool PreferredOutput { get { return preferredOutput; } }

		public UnitsSystemSelection UnitsSystem { get { return unitsSystem; } }

		public double Convert(double inValue)
		{
			// Maps a value into the dimension's base units. With scale 2 and offset 10, 5 becomes
			// 20, and ReverseConvert maps 20 back to 5. A scale of zero makes ReverseConvert
			// divide by zero.
			return (inValue * scale) + offset;
		}

		public double ReverseConvert(double inValue)
		{
			return (inValue - offset) / scale;
		}

		public void Deserialize(System.Xml.XPath.IXPathNavigable ixNode)
		{
			System.Xml.XmlNode myNode = ixNode as System.Xml.XmlNode;

			// Every child element is required. A missing element makes SelectSingleNode return
			// null and the next line throw.
			System.Xml.XmlNode tempNode
				= myNode.SelectSingleNode("UnitDescriptor");

			unitDescriptor = tempNode.InnerText;

			tempNode = myNode.SelectSingleNode("Scale");
			scale = Double.Parse(tempNode.InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);

			tempNode = myNode.SelectSingleNode("Offset");
			offset = Double.Parse(tempNode.InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);

			tempNode = myNode.SelectSingleNode("DimensionType");
			dimensionType = tempNode.InnerText;

			tempNode = myNode.SelectSingleNode("PreferredOutput");
			preferredOutput = Boolean.Parse(tempNode.InnerText);

			tempNode = myNode.SelectSingleNode("UnitsSystem");
			// Enum.Parse is case-sensitive here, so the text must match a member name exactly,
			// such as "Metric".
			unitsSystem = (UnitsSystemSelection)Enum.Parse(typeof(UnitsSystemSelection), tempNode.InnerText);
		}

		string unitDescriptor;
		double scale = 1.0;
		double offset;
		string dimensionType;
		bool preferredOutput;
		UnitsSystemSelection unitsSystem;
	}

	[Serializable]
	internal class UnitsDictionary : Dictionary<string, UnitInfo>
	{
        /// <summary>
        /// Default constructor
        /// </summary>
		public UnitsDictionary()
			: base(StringComparer.CurrentCultureIgnoreCase)
		{
		}

		public void Add(UnitInfo value)
		{
			// Keys compare case-insensitively under the current culture. Descriptors that differ
			// only by case count as duplicates, and Add throws.
			base.Add(value.UnitDescriptor, value);
		}

		public void Deserialize(System.Xml.XPath.IXPathNavigable ixNode)
		{
			System.Xml.XmlNode myNode = ixNode as System.Xml.XmlNode;

			foreach (System.Xml.XmlNode itemNode in myNode)
			{
				if (itemNode.Name == "UnitDefinition")
				{

					UnitInfo ui = new UnitInfo();
					ui.Deserialize(itemNode);

					Add(ui);
				}
			}
		}
	}

	public class UnitListConverter : StringConverter
	{

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(Converter.GlobalInstance.GetAvailableUnits());
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Not exclusive, so values outside the listed units are still accepted.
			return false;
		}
	}

	internal class UnitConversionXmlDocument
	{
		System.Xml.XmlDocument document = new System.Xml.XmlDocument();
		System.Collections.ArrayList loadErrors = new System.Collections.ArrayList();
		const string RootNodeName = "UnitConversionXmlDocument";
		const string TimeAttributeName = "Time";
		const string VersionAttributeName = "version";

		string documentClass;
		int schemaVersion;

		int SchemaVersion { get { return schemaVersion; } }

		string SchemaFileName
		{
			get
			{
				return documentClass + "_" + schemaVersion + ".xsd";
			}
		}

		/// <summary>
		/// Schema version 1 is the only one Deserialize reads. Any other version, including 0 when
		/// the root node is missing, leaves the dictionary empty.
		/// </summary>
		const int UnitConversion_0 = 1;

		private void ShowCompileError(object sender
			,System.Xml.Schema.ValidationEventArgs e)
		{
			ReportError(e.Exception);
		}

		private void ReportError(System.Exception exception)
		{
			loadErrors.Add(exception);
		}

		public void Load(System.IO.Stream xmlFile)
		{
			try
			{
				// With no resolver, no external DTDs or entities are fetched while loading.
				document.XmlResolver = null;
				// Only FileNotFoundException is collected. An XmlException from malformed data
				// propagates out of the Converter constructor.
				document.Load(xmlFile);
				InternalLoad();
			}
			catch (System.IO.FileNotFoundException e)
			{
				ReportError(e);
			}
		}

		private void InternalLoad()
		{
			System.Xml.XmlNode root = RootNode;

			if (root == null)
			{
				ReportError(
					new System.Xml.XmlException(
					"XML data did not contain " + RootNodeName + " root node."));
				return;
			}

			System.Xml.XmlNode schemaNode = root.Attributes.GetNamedItem("xsi:noNamespaceSchemaLocation");

			if (schemaNode == null)
			{
				ReportError(new System.Xml.XmlException("XML data did not correctly specify a schema"));
				return;
			}

			string schemaFile = schemaNode.Value;

			// The schema location is split on '_' and '.', so "Units_1.xsd" gives class "Units"
			// and version 1. A location without '_' makes tokens[1] throw
			// IndexOutOfRangeException. Non-digits there make Int32.Parse throw FormatException.
			string[] tokens = schemaFile.Split("_.".ToCharArray());

			documentClass = tokens[0];
			schemaVersion = Int32.Parse(tokens[1], CultureInfo.InvariantCulture);

			Validate();
		}

		private System.Xml.Schema.XmlSchema GetSchema(string name)
		{

			System.Xml.Schema.XmlSchema returnValue = null;

			try
			{
				System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream("UnitConversion." + name);

				if (stream != null)
				{
					returnValue =
						System.Xml.Schema.XmlSchema.Read(
						stream, this.ShowCompileError);
				}
			}
			catch (System.Xml.Schema.XmlSchemaException e)
			{
				this.ReportError(e);
			}

			return returnValue;
		}

		private void Validate()
		{
			System.Xml.Schema.XmlSchema schema = GetSchema(SchemaFileName);

			if (schema != null)
			{
				document.Schemas.Add(schema);

				document.Validate(new System.Xml.Schema.ValidationEventHandler(ValidationEventHandler));
			}
			else
			{
				ReportError(new System.Xml.XmlException("Schema not found " + SchemaFileName));
			}
		}

		private void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			ReportError(e.Exception);
		}

		private System.Xml.XmlNodeList SelectNodesFromRoot(string xpath)
		{
			return RootNode.SelectNodes(xpath);
		}

		private System.Xml.XmlNode RootNode
		{
			get
			{
				return document.DocumentElement;
			}
		}

		public void Deserialize(UnitsDictionary unitsDatabase, System.IO.Stream xmlStream)
		{
			Load(xmlStream);

			System.Xml.XmlNodeList xmlNodeList;

			// schemaVersion is set by InternalLoad. It is still 0 if loading stopped before the
			// schema attribute was read.
			switch (SchemaVersion)
			{
				case UnitConversionXmlDocument.UnitConversion_0:

					#region Version 1.00
					// UnitDefinitions
					xmlNodeList = SelectNodesFromRoot("UnitDefinitions");
					foreach (System.Xml.XmlNode myNode in xmlNodeList)
					{
						if (myNode.Name == "UnitDefinitions")
						{
							unitsDatabase.Deserialize(myNode);
						}
					}
					break;

					#endregion

				default:
					ReportError(new NotSupportedException("Unsupported schema version encountered"));
					break;

			}

			// Load and validation errors are only written to the console. Units already read stay
			// in the dictionary regardless.
			foreach (Exception e in loadErrors)
			{
				Console.WriteLine("UnitConversionXmlDocument Load Error: {0}", e.Message);
			}
		}
	}
}
