// Stand-in for SapiLayer1.Part of the outside diagnostics library SapiLayer1: a part number with an optional version.
using System;
using System.Globalization;

namespace SapiLayer1
{
    public class Part
    {
        public Part(string number)
        {
            // "A0001234567 ZGS 007" (the program's display form) or "A0001234567_007" carry a version.
            string text = number ?? string.Empty;
            int split = text.IndexOf("ZGS", StringComparison.OrdinalIgnoreCase);
            int length = split >= 0 ? 3 : 1;
            if (split < 0) split = text.IndexOf('_');
            Number = (split < 0 ? text : text.Substring(0, split)).Replace(" ", string.Empty);
            if (split >= 0) Version = ParseVersion(text.Substring(split + length));
        }

        public Part(string number, string version)
        {
            Number = (number ?? string.Empty).Replace(" ", string.Empty);
            Version = ParseVersion(version);
        }

        public string Number { get; private set; }

        /// <summary>The version as a uint, or null when there is none.</summary>
        public object Version { get; private set; }

        private static object ParseVersion(string version)
        {
            uint value;
            if (uint.TryParse((version ?? string.Empty).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value)) return value;
            return null;
        }

        public override bool Equals(object obj)
        {
            Part other = obj as Part;
            return other != null && string.Equals(Number, other.Number, StringComparison.OrdinalIgnoreCase) && Equals(Version, other.Version);
        }

        public override int GetHashCode()
        {
            return Number.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Version == null ? Number : string.Format(CultureInfo.InvariantCulture, "{0}_{1:000}", Number, Version);
        }
    }
}
