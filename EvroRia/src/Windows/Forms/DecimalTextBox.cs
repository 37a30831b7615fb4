using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// A text box for a number: typing takes only digits, a decimal separator when Precision allows
    /// decimals and a sign when MinimumValue is negative; on leaving, the number is kept between
    /// MinimumValue and MaximumValue and written with Precision decimals.
    /// </summary>
    public class DecimalTextBox : TextBox
    {
        [DefaultValue(0)]
        public int Precision { get; set; }

        [DefaultValue(0D)]
        public double MinimumValue { get; set; }

        [DefaultValue(0D)]
        public double MaximumValue { get; set; }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            NumberFormatInfo format = CultureInfo.CurrentCulture.NumberFormat;
            string key = e.KeyChar.ToString();
            bool allowed = char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar)
                || (Precision > 0 && key == format.NumberDecimalSeparator && !Text.Contains(format.NumberDecimalSeparator))
                || (MinimumValue < 0 && key == format.NegativeSign && SelectionStart == 0 && !Text.Contains(format.NegativeSign));
            e.Handled = !allowed;
            base.OnKeyPress(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            double value;
            if (double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
            {
                // Limits apply once they describe a range.
                if (MaximumValue > MinimumValue)
                {
                    value = Math.Max(MinimumValue, Math.Min(MaximumValue, value));
                }
                Text = Math.Round(value, Math.Max(0, Precision)).ToString("F" + Math.Max(0, Precision), CultureInfo.CurrentCulture);
            }
            base.OnLeave(e);
        }
    }
}
