using System;
using System.ComponentModel;
using System.Globalization;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Converts a Gradient to and from the text Gradient.ToString writes: the base cell "(State)" or
    /// "(State,text)", then each other cell in brackets as GradientCellConverter reads it, then the
    /// units, all separated by commas.
    /// </summary>
    public class GradientConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            Gradient gradient = new Gradient();
            TypeConverter cellConverter = TypeDescriptor.GetConverter(typeof(GradientCell));
            int position = 0;
            // Reads bracketed cells while the next character is '('. Index 0 is the base cell. For
            // "(S,low),(c),V", where S names a ValueState, the base cell gets state S and text
            // "low", one cell is read from "c", and the units are "V".
            for (int index = 0; position < text.Length && text[position] == '('; index++)
            {
                // A cell ends at the first ')', so no cell text can contain one. An unclosed cell
                // throws.
                int close = text.IndexOf(')', position);
                if (close < 0)
                {
                    throw new NotSupportedException("conversion not supported");
                }
                string cell = text.Substring(position + 1, close - position - 1);
                if (index == 0)
                {
                    // Splits at the first comma only, so the base cell's text may itself contain
                    // commas.
                    string[] parts = cell.Split(new char[] { ',' }, 2);
                    // Enum.Parse throws ArgumentException for a name that is not a ValueState
                    // member. The match is case-sensitive.
                    gradient.ModifyState(0, (ValueState)Enum.Parse(typeof(ValueState), parts[0]), parts.Length > 1 ? parts[1] : null);
                }
                else
                {
                    // The cell must be added before Modify can address it. Cells after the base
                    // are appended in order, so the new one is at position index.
                    gradient.Add();
                    gradient.Modify(index, (GradientCell)cellConverter.ConvertFromInvariantString(cell));
                }
                position = close + 1;
                if (position < text.Length && text[position] == ',')
                {
                    position++;
                }
            }
            // Everything after the last cell is the units, commas included. Text that does not
            // start with '(' is read entirely as units. Empty text gives a new Gradient with its
            // units untouched.
            if (position < text.Length)
            {
                gradient.Units = text.Substring(position);
            }
            return gradient;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Gradient)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
