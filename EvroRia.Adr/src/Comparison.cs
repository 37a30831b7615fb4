using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

using EvroRia.UnitConversion;
using EvroRia.Common;

using InstrumentNameValue = System.Collections.Generic.KeyValuePair<string, string>;

using SapiLayer1;

namespace EvroRia.Adr
{
    /// <summary>
    /// One condition read from script XML. A first operand is compared, through an operator, with a
    /// constant, a second instrument, or a second instrument plus a constant.
    /// </summary>
    class Comparison
    {
        private string instrumentOrParameter1;
        private string instrumentOrParameter2;
        private string op;
        private string constantValue;
        private string constantRawValue;
        private string constantUnit;
        private InstrumentData instrumentData1;
        private InstrumentData instrumentData2;
        private bool result;

        public Comparison(XmlNode node)
            : this(node, QualifierTypes.Instrument)
        {
        }
        public Comparison(XmlNode node, QualifierTypes type)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            // Expected child order: ItemRef or Item, then the operator, then ItemRef or Item or
            // Constant, then an optional Constant. If the first child is neither ItemRef nor Item,
            // both first-operand fields stay null.
            node = node.FirstChild;

            // If the script is newer there will be Item info or ItemRef info:

            XmlElement item = node as XmlElement;
            if (node.LocalName == "ItemRef")
            {
                instrumentOrParameter1 = item.GetAttribute("ref");
            }
            else if (node.LocalName == "Item")
            {
                string ecu = item.GetAttribute("ECU");
                string qualifier = item.GetAttribute("qualifier");
                instrumentData1 = new InstrumentData(ecu, qualifier, type);
                instrumentOrParameter1 = qualifier;
            }

            // The next element should be the operator:
            node = node.NextSibling;
            string opstr = node.InnerText.Trim();
            // The single not-equal character is turned into "!=" so that it matches the operator
            // cases in the comparisons.
            if (opstr == System.Convert.ToChar(0x2260).ToString())
            {
                // FYI: It is seriously not equal or not a very equal sign
                opstr = "!=";
            }
            op = opstr;
            node = node.NextSibling;
            
            item = (XmlElement)node;
            // A missing second operand throws here.
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            if (node.LocalName == "ItemRef")
            {
                instrumentOrParameter2 = item.GetAttribute("ref");

                // We may have .NET Item followed by Constant (new comparison). 
                // If not then this must be an old comparison and there is no constant.
                if (node.NextSibling != null)
                {
                    node = node.NextSibling;
                }
            }
            else if (node.LocalName == "Item")
            {
                string ecu = item.GetAttribute("ECU");
                string qualifier = item.GetAttribute("qualifier");
                instrumentData2 = new InstrumentData(ecu, qualifier, type);
                instrumentOrParameter2 = qualifier;

                // We may have .NET Item followed by Constant (new comparison). 
                // If not then this must be an old comparison and there is no constant.
                if (node.NextSibling != null)
                {
                    node = node.NextSibling;
                }
            }

            // If the third element is neither ItemRef nor Item, it is checked here directly as a
            // Constant.
            if (node.LocalName == "Constant")
            {
                node = node.FirstChild;

                TypeConverter converter = TypeDescriptor.GetConverter(typeof(string));
                // RawValue is optional and comes before the displayed value. A Unit element after
                // the value is optional as well.
                if (node.Name == "RawValue")
                {
                    if (!String.IsNullOrEmpty(node.InnerText))
                    {
                        constantRawValue = (string)converter.ConvertFromInvariantString(node.InnerText);
                    }
                    
                    node = node.NextSibling;
                }

                constantValue = (string)converter.ConvertFromInvariantString(node.InnerText);

                node = node.NextSibling;

                if (node != null)
                {
                    constantUnit = node.InnerText.Trim();
                }
            }
        }

        public string InstrumentOrParameter1
        {
            get { return instrumentOrParameter1; }
        }

        public string InstrumentOrParameter2
        {
            get { return instrumentOrParameter2; }
        }

        public string Operator
        {
            get { return op; }
        }

        public string ConstantValue
        {
            get { return constantValue; }
        }
        
        public InstrumentData InstrumentData1
        {
            get { return instrumentData1; }
            set { instrumentData1 = value; }
        }

        public InstrumentData InstrumentData2
        {
            get { return instrumentData2; }
            set { instrumentData2 = value; }
        }

        public bool Result
        {
            get { return result; }
        }

        /// <summary>
		/// This function is used to execute the dynamic comparison in the evaluate step.
		/// It will compare the values of the two instruments (or constant value) against an operator.
		/// If the instrument(s) is not on, meaning that the comparison will return an invalid data so
		/// it will break and returns false.
		/// </summary>
		/// <returns>bool:	Return false if failed.
		///					Return true	if passed.</returns>

         public bool ExecuteComparison()
        {
            // Whether the comparison is by choice or by number depends only on the first operand.
            // InstrumentData1 must be set before this is called.
            if (InstrumentData1.IsChoiceType) 
            {
                return CompareChoiceTypes();
            }
            else
            {
                return CompareDoubleTypes();
            }
        }

        private bool CompareChoiceTypes()
        {
            // The constant text is compared with the current choice name using string's
            // culture-sensitive CompareTo. Operators other than "=" and "!=" always give false.
            System.IComparable thisValue = constantValue;
            result = false;
            // A null constant or an invalid current value gives false.
            if ((thisValue != null) && (instrumentData1.CurrentValueValid))
            {
                int match = thisValue.CompareTo(instrumentData1.ValueAsChoice.Name);
                switch (Operator)
                {
                    case "=":
                        if (match == 0)
                        {
                            result = true;
                        }
                        break;
                    case "!=":
                        if (match != 0)
                        {
                            result = true;
                        }
                        break;
                }
            }
            return result;
        }

        private bool CompareDoubleTypes()
        {
            result = false;

            double otherValue = 0.0;
            // A missing or unparsable constant counts as 0. This lets a plain
            // instrument-to-instrument comparison work when there is no Constant.
            if (!Double.TryParse(constantValue, NumberStyles.Float, CultureInfo.InvariantCulture, out otherValue))
            {
                otherValue = 0.0;
            }

            if (instrumentData1.Unit != constantUnit)
            {
                Conversion c = Converter.GlobalInstance.GetConversion(constantUnit);
                // With a second instrument, subtracting Convert(0.0) removes any fixed offset, so only the scale is applied.
                // Example: with x*1.8+32, a constant of 10 becomes 50-32 = 18.
                otherValue = (c != null) ? (c.Convert(otherValue) - ((instrumentData2 != null) ? c.Convert(0.0) : 0.0)) : otherValue;
                // The converted constant is rounded to the first instrument's precision before it
                // is compared.
                otherValue = (instrumentData1.Precision < 0) ? otherValue : System.Math.Round(otherValue, instrumentData1.Precision);
            }

            if (!instrumentData1.CurrentValueValid || ((instrumentData2 != null) && !instrumentData2.CurrentValueValid))
            {
                return result;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(instrumentData1.ValueAsDouble);
            double thisValue = (double)converter.ConvertTo(instrumentData1.ValueAsDouble, typeof(double));

            if (instrumentData2 != null)
            {
                converter = TypeDescriptor.GetConverter(instrumentData2.ValueAsDouble);
                // With a second instrument the test is value1 op (constant + value2). Example: 80
                // >= 5 + 75 is true.
                otherValue += (double)converter.ConvertTo(instrumentData2.ValueAsDouble, typeof(double));
            }

            // "=" and "!=" are not handled for numbers and always give false.
            switch (Operator)
            {
                case ">":
                    if (thisValue > otherValue) result = true;
                    break;
                case "<":
                    if (thisValue < otherValue) result = true;
                    break;
                case ">=":
                    if (thisValue >= otherValue) result = true;
                    break;
                case "<=":
                    if (thisValue <= otherValue) result = true;
                    break;
            }
            
            return result;
        }

        /// <summary>
        /// Compare raw value instead of converted string for choice values.
        /// </summary>
        public void UpdateConstValueUsingRawValue()
        {
            if ((instrumentData1.IsChoiceType) && (constantRawValue != null))
            {
                constantValue = instrumentData1.GetChoiceFromRawValue(constantRawValue);
            }
        }
    }
}
