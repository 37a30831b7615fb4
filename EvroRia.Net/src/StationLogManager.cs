using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using EvroRia.Common;

namespace EvroRia.Net
{
    /// <summary>
    /// Keeps the station log as one comma-separated line per entry: time, operation, ESN, VIN,
    /// device and extra. The time uses the current culture's default format, while the rest of the
    /// entry is formatted invariantly.
    /// </summary>
    public static class StationLogManager
    {

        #region Methods

        /// <summary>
        /// Writes an entry into the local log file
        /// </summary>
        /// <param name="operation">The operation which triggered the log event</param>
        /// <param name="engine">The engine serial number</param>
        /// <param name="vehicle">The vehicle identification number</param>
        /// <param name="device">The device name</param>
        /// <param name="extra">Any additional parameters to be saved in the log file</param>
        public static void Write(string operation, string engine, string vehicle, string device, string extra)
        {
            // Get the current time
            var entryParts = new object[] { DateTime.Now.ToString(), operation, engine, vehicle, device, extra, Environment.NewLine };

            // Construct the entry
            var entry = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}{6}", entryParts);

            // Append the entry to the log file
            File.AppendAllText(Directories.StationLogFile, entry);
        }

        /// <summary>
        /// Reads the contents of the local log and formats the contents into a human-readable format
        /// </summary>
        /// <returns>The formatted log.</returns>
        public static string Read()
        {
            var logEntries = new StringBuilder();

            // File.ReadAllLines throws FileNotFoundException if nothing has been logged yet.
            var entries = File.ReadAllLines(Directories.StationLogFile);

            foreach (string e in entries)
            {
                // Write does not escape commas, so an entry with a comma in any field splits into
                // more than six parts and is skipped.
                string[] parts = e.Split(',');

                // Ensure the proper number of parts
                if (parts.Length == 6)
                {
                    // Example: "t,Flash,123,VIN,DEV,ok" is shown as "t: Flash: 123/VIN/DEV - ok".
                    logEntries.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}: {2}/{3}/{4} - {5}", (object[])parts);
                    logEntries.Append(Environment.NewLine);
                }
            }

            return logEntries.ToString();
        }
        #endregion
    }
}
