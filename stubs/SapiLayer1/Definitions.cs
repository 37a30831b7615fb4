// Part of the stand-in for the outside diagnostics library SapiLayer1 (no type of the original): reads the item
// definitions that the vehicle description and the log files share (attributes such as qualifier, name, units,
// type, min, max, precision, and Choice children).
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SapiLayer1
{
    internal static class Definitions
    {
        public static string Text(XElement element, string name)
        {
            XAttribute attribute = element == null ? null : element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        public static int? Int(XElement element, string name)
        {
            string text = Text(element, name);
            if (text == null)
            {
                return null;
            }

            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static double? Double(XElement element, string name)
        {
            string text = Text(element, name);
            return text == null ? (double?)null : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>A number as an object (a double), or null when the attribute is absent.</summary>
        public static object Number(XElement element, string name)
        {
            double? value = Double(element, name);
            return value.HasValue ? (object)value.Value : null;
        }

        public static bool Bool(XElement element, string name, bool defaultValue)
        {
            string text = Text(element, name);
            return text == null ? defaultValue : XmlConvert.ToBoolean(text);
        }

        public static DateTime Time(XElement element, string name)
        {
            string text = Text(element, name);
            if (text == null)
            {
                throw new System.Data.DataException(string.Format(CultureInfo.InvariantCulture, "Element {0} lacks the time '{1}'.", element.Name, name));
            }

            return Sapi.TimeFromString(text);
        }

        public static string Required(XElement element, string name)
        {
            string text = Text(element, name);
            if (text == null)
            {
                throw new System.Data.DataException(string.Format(CultureInfo.InvariantCulture, "Element {0} lacks the attribute '{1}'.", element.Name, name));
            }

            return text;
        }

        public static ChoiceCollection Choices(XElement element)
        {
            ChoiceCollection choices = new ChoiceCollection();
            if (element != null)
            {
                foreach (XElement choice in element.Elements("Choice"))
                {
                    choices.Add(Required(choice, "name"), RawValues.Parse(Text(choice, "raw")), Int(choice, "min"), Int(choice, "max"));
                }
            }

            return choices;
        }

        /// <summary>The type attribute (double, string, choice, dump); without it, choice when there are choices, else double.</summary>
        public static Type ValueType(XElement element)
        {
            switch (Text(element, "type"))
            {
                case "string":
                    return typeof(string);
                case "choice":
                    return typeof(Choice);
                case "dump":
                    return typeof(Dump);
                case "double":
                    return typeof(double);
                default:
                    return element != null && element.Elements("Choice").Any() ? typeof(Choice) : typeof(double);
            }
        }

        public static string TypeName(Type type)
        {
            return type == typeof(string) ? "string" : type == typeof(Choice) ? "choice" : type == typeof(Dump) ? "dump" : "double";
        }

        /// <summary>Text as a value of the item's type: a double, a string, a Choice (text is the raw value) or a Dump.</summary>
        public static object ParseValue(XElement element, ChoiceCollection choices, string text)
        {
            if (text == null)
            {
                return null;
            }

            Type type = ValueType(element);
            if (type == typeof(string))
            {
                return text;
            }

            if (type == typeof(Choice))
            {
                return text.Length == 0 ? ChoiceCollection.InvalidChoice : choices.GetItemFromRawValue(RawValues.Parse(text));
            }

            if (type == typeof(Dump))
            {
                return Dump.Parse(text);
            }

            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>A value as ParseValue reads it back.</summary>
        public static string FormatValue(object value)
        {
            Dump dump = value as Dump;
            return dump != null ? dump.ToString() : RawValues.Format(value);
        }

        /// <summary>A copy of a definition with only the descriptive attributes and choices (what a log file keeps).</summary>
        public static XElement Describe(string elementName, XElement definition, params string[] attributes)
        {
            XElement copy = new XElement(elementName);
            foreach (string name in attributes)
            {
                string text = Text(definition, name);
                if (text != null)
                {
                    copy.SetAttributeValue(name, text);
                }
            }

            copy.SetAttributeValue("type", TypeName(ValueType(definition)));
            copy.Add(definition.Elements("Choice").Select(c => new XElement(c)));
            return copy;
        }
    }
}
