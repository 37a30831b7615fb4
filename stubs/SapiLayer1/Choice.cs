// Stand-in for SapiLayer1.Choice and SapiLayer1.ChoiceCollection of the outside diagnostics library SapiLayer1:
// the named values of an enumerated item, looked up by name or by raw value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SapiLayer1
{
    public class Choice
    {
        internal Choice(string name, object rawValue)
            : this(name, rawValue, 0, null, null)
        {
        }

        internal Choice(string name, object rawValue, int index, int? min, int? max)
        {
            Name = name;
            RawValue = rawValue;
            Index = index;
            Min = min;
            Max = max;
        }

        public string Name { get; private set; }

        public object RawValue { get; private set; }

        /// <summary>Position of the choice in its collection.</summary>
        public int Index { get; private set; }

        /// <summary>Lowest raw value the choice covers when it stands for a range, otherwise null.</summary>
        public int? Min { get; private set; }

        /// <summary>Highest raw value the choice covers when it stands for a range, otherwise null.</summary>
        public int? Max { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ChoiceCollection : ItemList<Choice>
    {
        private static readonly Choice invalidChoice = new Choice("Invalid", null);

        internal ChoiceCollection()
        {
        }

        /// <summary>The value an item takes when its raw value matches none of its choices.</summary>
        public static Choice InvalidChoice
        {
            get { return invalidChoice; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public Choice this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>The choice with that name, or null.</summary>
        public Choice this[string name]
        {
            get { return items.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.Ordinal)); }
        }

        internal void Add(string name, object rawValue, int? min, int? max)
        {
            items.Add(new Choice(name, rawValue, items.Count, min, max));
        }

        /// <summary>
        /// The choice whose raw value equals raw (numbers compare by value, so 1, 1.0 and "1" match a raw 1) or
        /// whose range holds it; InvalidChoice when none does. A raw value that is not a number where the choices
        /// are numbers throws FormatException.
        /// </summary>
        public Choice GetItemFromRawValue(object raw)
        {
            if (raw == null)
            {
                return InvalidChoice;
            }

            Choice choice = raw as Choice;
            if (choice != null)
            {
                raw = choice.RawValue;
            }

            if (items.Count > 0 && items.All(c => c.RawValue == null || RawValues.IsNumber(c.RawValue)))
            {
                double number = RawValues.ToDouble(raw);
                return items.FirstOrDefault(c => (c.RawValue != null && RawValues.ToDouble(c.RawValue) == number)
                    || (c.Min.HasValue && c.Max.HasValue && c.Min.Value <= number && number <= c.Max.Value)) ?? InvalidChoice;
            }

            string text = Convert.ToString(raw, CultureInfo.InvariantCulture);
            return items.FirstOrDefault(c => string.Equals(Convert.ToString(c.RawValue, CultureInfo.InvariantCulture), text, StringComparison.Ordinal)) ?? InvalidChoice;
        }
    }

    /// <summary>Raw values as the description and the log files write them: integers, other numbers, or text.</summary>
    internal static class RawValues
    {
        public static object Parse(string text)
        {
            if (text == null)
            {
                return null;
            }

            long integer;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
            {
                return integer >= int.MinValue && integer <= int.MaxValue ? (object)(int)integer : integer;
            }

            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }

            return text;
        }

        public static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is float || value is decimal || value is byte || value is short || value is uint;
        }

        /// <summary>Throws FormatException for text that is not a number.</summary>
        public static double ToDouble(object value)
        {
            string text = value as string;
            if (text != null)
            {
                return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static string Format(object value)
        {
            Choice choice = value as Choice;
            if (choice != null)
            {
                return Format(choice.RawValue);
            }

            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
