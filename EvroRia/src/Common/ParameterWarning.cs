using System.Collections.Generic;

namespace EvroRia.Common
{
    /// <summary>
    /// Used to support the warning text presented to the user when writing a parameter.
    /// </summary>
    public class ParameterWarning
    {
        /// <summary>
        /// Dictionary of all loaded parameter warning messages.
        /// </summary>
        private Dictionary<string, string> parameterMessages = new Dictionary<string, string>();

        /// <summary>
        /// Private constructor; the single instance comes from GlobalInstance.
        /// </summary>
        private ParameterWarning() { }

        /// <summary>
        /// Gets the global instance of this class, which contains the parameter warning file
        /// information. 
        /// </summary>
        public static ParameterWarning GlobalInstance { get { return parameterWarning; } }

        private static string MakeKey(string ecu, string qualifier, string value)
        {
            // Key format is ecu.qualifier.value: ("ECU1", "Speed", "On") gives "ECU1.Speed.On".
            // Parts are joined without escaping, and a null part contributes an empty string.
            return ecu + "." + qualifier + "." + value;
        }

        /// <summary>
        /// Determines whether a warning exists for the specified ID. The ID is defined
        /// as Ecu.Qualifier.ValueName.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if [has warning] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasWarning(string key)
        {
            // Check to see if the document is loaded, and if not, load it
            if (!ParameterWarningDocument.FileLoaded)
            {
                // The warnings file is loaded lazily on the first query; every HasWarning and
                // Warning call passes through this check.
                ParameterWarningDocument.Deserialize(Directories.ParameterWarningsFile);
            }
            return parameterMessages.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the specified ecu has warning.
        /// </summary>
        /// <param name="ecu">The ECU.</param>
        /// <param name="qualifier">The qualifier.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if a warning exists for the specified name/value, <c>false</c> otherwise.</returns>
        public bool HasWarning(string ecu, string qualifier, string value)
        {
            string key = MakeKey(ecu, qualifier, value);
            return HasWarning(key);
        }

        /// <summary>
        /// Gets the warning text for the specified parameters. 
        /// </summary>
        /// <param name="ecu">The ECU.</param>
        /// <param name="qualifier">The qualifier.</param>
        /// <param name="value">The value.</param>
        /// <returns>The warning text for the parameters if found, or an empty string if not found.</returns>
        public string Warning(string ecu, string qualifier, string value)
        {
            string key = MakeKey(ecu, qualifier, value);
            string retval = string.Empty;
            // Goes through HasWarning so the file is loaded before the lookup. A missing key gives
            // an empty string, not an exception.
            if (HasWarning(key))
            {
                retval = parameterMessages[key];
            }

            return retval;
        }

        /// <summary>
        /// Adds a warning to the current list of warnings.
        /// </summary>
        /// <param name="ecu">The ecu the action is being performed against</param>
        /// <param name="qualifier">The qualifier for the information.</param>
        /// <param name="value">The value that the ECU is being updated to.</param>
        /// <param name="message">The warning message to display.</param>
        public void AddWarning(string ecu, string qualifier, string value, string message)
        {
            string key = MakeKey(ecu, qualifier, value);
            // Dictionary.Add throws ArgumentException for a duplicate key, so the same ecu,
            // qualifier and value cannot be added twice.
            parameterMessages.Add(key, message);
        }

        /// <summary>
        /// Created once by the static initializer; all callers share this one dictionary.
        /// </summary>
        private static ParameterWarning parameterWarning = new ParameterWarning();
    }
}
