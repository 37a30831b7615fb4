namespace EvroRia.FileConversion
{
    using EvroRia.FileConversion.Properties;
    
    /// <summary>
    /// Class that encapsulates options that are available to the user for the given
    /// conversion format.
    /// </summary>
    public struct ConversionFormatInfo
    {
        #region Constructor/Destructor

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="format">The conversion format this class represents.</param>
        public ConversionFormatInfo(ConversionFormat format)
            : this()
        {
            // Struct constructors may assign to this, so the whole instance is replaced by the
            // preset from FromFormat rather than copied property by property.
            this = ConversionFormatInfo.FromFormat(format);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the ecu info checkbox should be enabled.
        /// </summary>
        public bool EcuInfoEnabled { get; private set; }

        /// <summary>
        /// Gets whether the split ecus checkbox should be enabled.
        /// </summary>
        public bool SplitEcusEnabled { get; private set; }

        /// <summary>
        /// Gets whether the export faults checkbox should be enabled.
        /// </summary>
        public bool ExportFaultsEnabled { get; private set; }

        /// <summary>
        /// Gets whether the export labels checkbox should be enabled.
        /// </summary>
        public bool ExportLabelsEnabled { get; private set; }

        /// <summary>
        /// Gets whether the specific time checkbox should be enabled.
        /// </summary>
        public bool SpecificTimeEnabled { get; private set; }

        /// <summary>
        /// Gets whether the export instruments checkbox should be enabled.
        /// </summary>
        public bool ExportInstrumentsEnabled { get; private set; }

        /// <summary>
        /// Gets whether the only export instrument value differences should be enabled.
        /// </summary>
        public bool OnlyInstrumentValueDifferencesEnabled { get; private set; }

        /// <summary>
        /// Gets whether the ecu info checkbox should be checked.
        /// </summary>
        public bool EcuInfoChecked { get; private set; }

        /// <summary>
        /// Gets whether the split ecus checkbox should be checked.
        /// </summary>
        public bool SplitEcusChecked { get; private set; }

        /// <summary>
        /// Gets whether the export faults checkbox should be checked.
        /// </summary>
        public bool ExportFaultsChecked { get; private set; }

        /// <summary>
        /// Gets whether the export labels checkbox should be checked.
        /// </summary>
        public bool ExportLabelsChecked { get; private set; }

        /// <summary>
        /// Gets whether the specific time checkbox should be checked.
        /// </summary>
        public bool SpecificTimeChecked { get; private set; }

        /// <summary>
        /// Gets whether the export instruments checkbox should be checked.
        /// </summary>
        public bool ExportInstrumentsChecked { get; private set; }

        /// <summary>
        /// Gets whether the only export instrument value differences should be checked.
        /// </summary>
        public bool OnlyInstrumentValueDifferencesChecked { get; private set; }

        /// <summary>
        /// Gets the conversion format that the object represents.
        /// </summary>
        public ConversionFormat Format { get; private set; }

        /// <summary>
        /// Gets the text that should display in the combo box for the current conversion format.
        /// </summary>
        public string ComboBoxText { get; private set; }

        /// <summary>
        /// Gets the text that should display in the save file browser aon the current conversion format.
        /// </summary>
        public string SaveFileFilter { get; private set; }

        /// <summary>
        /// Gets the extension of the output file for the current conversion format.
        /// </summary>
        public string SaveFileExtension { get; private set; }

        /// <summary>
        /// Gets the sample rate for the current conversion format.
        /// </summary>
        public int SampleRateValue { get; private set; }

        #endregion

        #region ToString/GetHashCode

        /// <summary>
        /// Build a ConversionFormatInfo from the conversion format.
        /// </summary>
        /// <param name="format">Conversion format.</param>
        /// <returns>Info of the corresponding conversion format.</returns>
        private static ConversionFormatInfo FromFormat(ConversionFormat format)
        {
            // Each preset keeps the passed Format. Equality and hashing use only Format, so any
            // value that falls through to the CSV preset still stays distinct from a real CSV
            // entry.
            switch (format)
            {
                case ConversionFormat.DrumrollToVectorAscii:
                    // Instruments are always exported here: the box is checked but disabled, so
                    // the user cannot untick it. Labels, faults and ECU info are unchecked and
                    // locked off.
                    return new ConversionFormatInfo
                    {
                        Format = format,
                        SplitEcusEnabled = true,
                        SpecificTimeEnabled = true,
                        OnlyInstrumentValueDifferencesEnabled = true,
                        ExportInstrumentsChecked = true,
                        OnlyInstrumentValueDifferencesChecked = true,
                        EcuInfoEnabled = false,
                        ExportLabelsEnabled = false,
                        ExportInstrumentsEnabled = false,
                        ExportFaultsEnabled = false,
                        EcuInfoChecked = false,
                        ExportFaultsChecked = false,
                        ExportLabelsChecked = false,
                        SpecificTimeChecked = false,
                        SplitEcusChecked = false,
                        ComboBoxText = Resources.ComboText_Vector,
                        SaveFileFilter = Resources.SaveFilter_Vector,
                        SaveFileExtension = "txt",
                        SampleRateValue = 60000,
                    };
                case ConversionFormat.DrumrollToCsv:
                // Unknown or undefined enum values get the CSV options and file extension.
                default:
                    return new ConversionFormatInfo
                    {
                        Format = format,
                        EcuInfoEnabled = true,
                        SplitEcusEnabled = true,
                        ExportFaultsEnabled = true,
                        ExportLabelsEnabled = true,
                        SpecificTimeEnabled = true,
                        ExportInstrumentsEnabled = true,
                        OnlyInstrumentValueDifferencesEnabled = true,
                        EcuInfoChecked = true,
                        SplitEcusChecked = true,
                        ExportFaultsChecked = true,
                        ExportLabelsChecked = true,
                        ExportInstrumentsChecked = true,
                        SampleRateValue = 60,
                        SpecificTimeChecked = false,
                        OnlyInstrumentValueDifferencesChecked = false,
                        ComboBoxText = Resources.ComboText_StandardCsv,
                        SaveFileFilter = Resources.SaveFilter_StandardCsv,
                        SaveFileExtension = "csv",
                    };
            }
        }

        /// <summary>
        /// Gets the string of the ComboBoxText.
        /// </summary>
        /// <returns>ComboBoxText</returns>
        public override string ToString()
        {
            // Combo boxes show items through ToString, so this supplies the displayed text.
            return this.ComboBoxText;
        }

        #endregion
        
        #region Operator Overloads
       
        /// <summary>
        /// Equals Operator
        /// </summary>
        /// <param name="first">Item on the left.</param>
        /// <param name="second">Item on the right.</param>
        /// <returns>True, if both items are equal.</returns>
        public static bool operator ==(ConversionFormatInfo first, ConversionFormatInfo second)
        {
            // Equality follows Equals, which compares only Format.
            return first.Equals(second);
        }

        /// <summary>
        /// Exclusion Operator
        /// </summary>
        /// <param name="first">Item on the left.</param>
        /// <param name="second">Item on the right.</param>
        /// <returns>True, if both items are unequal.</returns>
        public static bool operator !=(ConversionFormatInfo first, ConversionFormatInfo second)
        {
            return !first.Equals(second);
        }

        #endregion
        
        #region Equality Members
        
        /// <summary>
        /// Equality comparison. Compare based on current format <para/>
        /// Returns true if the formats are the same
        /// </summary>
        /// <param name="obj">Object to be compared to</param>
        /// <returns>True on same object</returns>
        public override bool Equals(object obj)
        {
            // The type test must pass before the unboxing cast below, which would otherwise throw
            // InvalidCastException.
            if (obj == null || !(obj is ConversionFormatInfo))
            {
                return false;
            }

            return this.Equals((ConversionFormatInfo)obj);
        }

        /// <summary>
        /// Equality comparison. Compare based on current format <para/>
        /// Returns true if the formats are the same
        /// </summary>
        /// <param name="other">Object to be compared to</param>
        /// <returns>True on same object</returns>
        public bool Equals(ConversionFormatInfo other)
        {
            // Only Format is compared. A default(ConversionFormatInfo) has Format DrumrollToCsv
            // with every flag false and null texts, yet it equals the real CSV preset.
            return other.Format == this.Format;
        }

        /// <summary>
        /// Gets the hash code for this object. <para/>
        /// Should be unique for every object, otherwise comparison bugs will occur.
        /// </summary>
        /// <returns>This object hash code</returns>
        public override int GetHashCode()
        {
            // Hashes on the same field Equals uses, so equal values always hash alike: CSV gives 0
            // and Vector gives 1.
            return (int)this.Format;
        }

        #endregion
    }
}
