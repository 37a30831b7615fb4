/*
 * Converts between byte arrays and hexadecimal text, optionally with dashes between bytes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace EvroRia.Text.HexEncoding
{
    public sealed class HexEncoder
    {
        private HexEncoder() { }

        /// <summary>
        /// Each byte becomes two uppercase digits and a dash goes only between bytes, so {0x0A,
        /// 0xFF} gives "0A-FF" with dashes or "0AFF" without.
        /// </summary>
        public static string EncodeHex(byte[] bytes, bool dashes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(
                    string.Format(CultureInfo.InvariantCulture, "{0:X2}", bytes[i]));

                if (dashes && i < bytes.Length - 1)
                {
                    sb.Append("-");
                }
            }

            return sb.ToString();
        }

        public static string EncodeHex(byte[] bytes)
        {
            return EncodeHex(bytes, false);
        }

        /// <summary>
        /// Dashes are removed first, then each pair of digits is parsed; an odd trailing digit is
        /// ignored, so "ABC" gives {0xAB}, and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] DecodeHex(string encodedNumber)
        {
            encodedNumber = encodedNumber.Replace("-", "");

            int byteCount = encodedNumber.Length / 2;

            byte[] data = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                data[i] = byte.Parse(encodedNumber.Substring(i * 2, 2),
                    System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return data;
        }
    }
}
