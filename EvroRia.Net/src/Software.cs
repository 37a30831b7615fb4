using System;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace EvroRia.Net
{
    /// <summary>
    /// Unique software which can be flashed.
    /// </summary>
    public class Software
    {
        /// <summary>
        /// A version of "ALL" matches any version of the same ECU in Equals.
        /// </summary>
        private const string allVersions = "ALL";

        private readonly string ecu;
        private readonly string softwareVersion;

        /// <summary>
        /// Ecu that the diagnostic software operates on.
        /// </summary>
        public string Ecu { get { return ecu; } }

        /// <summary>
        /// Software version.
        /// </summary>
        public string SoftwareVersion { get { return softwareVersion; } }

        internal static Software Deserialize(XmlNode software)
        {
            // A missing "device" or "version" attribute makes the indexer return null, and reading
            // Value then throws NullReferenceException.
            return new Software(software.Attributes["device"].Value, software.Attributes["version"].Value);
        }

        internal void Serialize(XmlNode software)
        {
            Utility.CreateAttribute(software, "device", ecu);
            Utility.CreateAttribute(software, "version", softwareVersion);
        }

        /// <summary>
        /// Create an instance of a Software class.
        /// </summary>
        /// <param name="ecu">ECU name.</param>
        /// <param name="softwareVersion">Software version.</param>
        public Software(string ecu, string softwareVersion)
        {
            this.ecu = ecu;
            this.softwareVersion = softwareVersion;
        }

        /// <summary>
        /// Convert to a string value.
        /// </summary>
        /// <returns>A string with the contents of this instance.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2201")]
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0} {1}", ecu, softwareVersion);
        }

        /// <summary>
        /// Object comparison helper.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>true when the object is the same.</returns>
        public override bool Equals(object obj)
        {
            Software s = obj as Software;
            if (s != null
                && string.Equals(s.ecu, ecu, StringComparison.OrdinalIgnoreCase)
                && CompareSoftwareVersion(s.softwareVersion, softwareVersion))
            {
                return true;
            }

            return false;
        }

        private static bool CompareSoftwareVersion(string softwareVersion1, string softwareVersion2)
        {
            // Versions compare ordinally and case-sensitively, so "all" is not a wildcard, while
            // ECU names compare ignoring case. Equality is not transitive: "E 1" equals "E ALL"
            // and "E ALL" equals "E 2", but "E 1" does not equal "E 2".
            return string.Equals(softwareVersion1, softwareVersion2) ||
                                 string.Equals(softwareVersion1, allVersions) ||
                                 string.Equals(softwareVersion2, allVersions);
        }

        /// <summary>
        /// Get hash code for this object.
        /// </summary>
        /// <returns>Hash value to be used for this object.</returns>
        public override int GetHashCode()
        {
            // The hash uses only the case-folded ECU name. Objects that are equal through the
            // "ALL" wildcard must share a hash, so the version cannot be part of it.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ecu);
        }
    }
}
