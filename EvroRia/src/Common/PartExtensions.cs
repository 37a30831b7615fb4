using System;
using System.Globalization;
using SapiLayer1;
using EvroRia.Common;

namespace EvroRia.Common
{
    public static class PartExtensions
    {
        /// <summary>
        /// Converts Solvefen FATP Style part numbers to Flash-Key
        /// 
        /// FATP A22403267000 (000123-000-001) ==> Flash-Key 22403267_000
        /// </summary>
        /// <param name="value">non-null string</param>
        /// <returns>string</returns>
        public static string ToFlashKeyStyleString(this SapiLayer1.Part value)
        {
            // A null part or empty number gives an empty string.
            if (value != null && string.IsNullOrEmpty(value.Number) == false)
            {
                // A leading 'A' or 'a' is dropped. A numeric version is padded to three digits,
                // for example number "A123" with version 7 gives "123_007".
                if (value.Number[0] == 'A' || value.Number[0] == 'a')
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}_{1:000}", value.Number.Substring(1), value.Version);
                }
                else
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}_{1:000}", value.Number, value.Version);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts an eleven-character part number to Solvefen style: the first character is dropped
        /// and the rest is split into dash-separated groups of two, five and three characters.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToSolvefenStyleString(this SapiLayer1.Part value)
        {
            // Only numbers of exactly eleven characters are converted; anything else gives an
            // empty string. Example: "A1234567890" gives "12-34567-890".
            if (value != null && value.Number.Length == 11)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}", value.Number.Substring(1, 2), value.Number.Substring(3, 5), value.Number.Substring(8, 3));
            }
            else
            {
                return string.Empty;
            }
        }

        public static bool IsEqual(this SapiLayer1.Part partValue, string textValue)
        {
            // Null part and empty text count as equal. Otherwise the text is parsed into a Part
            // and compared.
            bool result = partValue == null && string.IsNullOrEmpty(textValue);

            if (result == false && partValue != null && string.IsNullOrEmpty(textValue) == false)
            {
                SapiLayer1.Part testPart = new SapiLayer1.Part(textValue);
                result = partValue.Equals(testPart);
            }
            return result;
        }
    }
}
