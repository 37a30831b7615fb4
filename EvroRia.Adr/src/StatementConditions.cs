/*
 * Defines comparison operators, a Tolerance read from XML, and the factory that turns ADF elements
 * into statement controls. Tolerance parses a numeric value and a unit from its node's first two
 * children. It can rescale its value into another unit and checks whether the spread of instrument
 * readings fits within it. StatementFactory maps a WaitStep to a live condition control chosen by
 * its first child, and maps every other element to a UIClass found by name through reflection.
 */
using EvroRia.Adr.CompareWithRangeCondition;
using EvroRia.Adr.WithinConditionLive;
using System;
using System.ComponentModel;
using System.Xml;
using EvroRia.UnitConversion;

namespace EvroRia.Adr
{
    enum ComparisonType
    {
        Less,
        Greater,
        LessEqual,
        GreaterEqual,
        Equal,
        NotEqual
    }

    class Tolerance
    {
        private object value;

        public object Value
        {
            get { return value; }
        }
        private string unit;

        public string Unit
        {
            get { return unit; }
        }


        /// <summary>
        /// The first child holds the value, parsed as an invariant-culture double. Its next sibling
        /// holds the unit, which is trimmed. A missing node throws InvalidAdfException, and
        /// non-numeric text throws from the converter.
        /// </summary>
        public Tolerance(XmlNode node)
        {
            if (node == null)
            {
                throw new InvalidAdfException("Tolerance node can not be empty");
            }

            TypeConverter typeconverter = TypeDescriptor.GetConverter(typeof(double));
            node = node.FirstChild;

            if (node == null)
            {
                throw new InvalidAdfException("Value can not be empty");
            }
            value = typeconverter.ConvertFromInvariantString(node.InnerText);

            node = node.NextSibling;

            if (node == null)
            {
                throw new InvalidAdfException("Unit can not be empty");
            }
            unit = node.InnerText.Trim();
        }

        /// <summary>
        /// The conversion is looked up from the current unit alone; destUnit is only stored as the
        /// new unit label. If there is no conversion or the value is not convertible, nothing
        /// changes.
        /// </summary>
        public void ConvertToleranceValue(string destUnit)
        {
            Conversion conversion = Converter.GlobalInstance.GetConversion(unit);
            if(conversion != null)
            {
                System.ComponentModel.TypeConverter dependencyTypeConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(double));

                if (Conversion.CanConvert(value))
                {
                    double doubleValue = (double)dependencyTypeConverter.ConvertTo(value, typeof(double));
                    // Subtracting Convert(0) treats the tolerance as a difference, so offsets
                    // cancel. For f(x)=1.8x+32, a tolerance of 5 becomes 41 − 32 = 9.0 after
                    // rounding to one decimal.
                    double convertedValue = Math.Round(conversion.Convert(doubleValue) - conversion.Convert(0), 1);
                    unit = destUnit;
                    value = convertedValue;
                }
            }
        }

        /// <summary>
        /// Collects every reading, or each instrument's max and min for snapshots, and sorts them.
        /// The result is Yes when smallest + tolerance ≥ largest. For readings 10, 12 and 14, a
        /// tolerance of 5 gives 15 ≥ 14, so Yes; a tolerance of 3 gives 13 &lt; 14, so No.
        /// </summary>
        public StatementResult CheckWithinTolerance(TroubleshootingData data, bool forSnapShotValues)
        {
            StatementResult result = StatementResult.No;

            System.Collections.ArrayList ar = new System.Collections.ArrayList();
            string stringUnit = string.Empty;
            foreach (string id in data.Instruments.Keys)
            {
                if (forSnapShotValues)
                {
                    ar.Add(data.Instruments[id].MaxValue);
                    ar.Add(data.Instruments[id].MinValue);
                }
                else
                {
                    ar.Add(data.Instruments[id].Value);
                }
                stringUnit = data.Instruments[id].Unit;
            }
            // ArrayList.Sort uses the default comparer, so all readings must be comparable with
            // one another.
            ar.Sort();
            // With no instruments, ar is empty and ar[0] throws. The converter is chosen from the
            // first reading's type and applied to the last reading as well.
            TypeConverter typeConverter = TypeDescriptor.GetConverter(ar[0].GetType());
            double firstvalue = (double)typeConverter.ConvertTo(ar[0], typeof(double));
            double lastvalue = (double)typeConverter.ConvertTo(ar[ar.Count - 1], typeof(double));
            double dblvalue = 0;

            // Tolerance is added to the instrument value directly, no unit conversion is applied
            typeConverter = TypeDescriptor.GetConverter(this.Value.GetType());
            dblvalue = (double)typeConverter.ConvertTo(this.Value, typeof(double));

            if ((firstvalue + dblvalue) >= (lastvalue))
            {
                result = StatementResult.Yes;
            }

            return result;
        }
    }

    public static class StatementFactory
    {
        /// <summary>
        /// This is the exact constructor signature every UIClass must offer to be created by
        /// reflection.
        /// </summary>
        static Type[] constructorArgsTypes = new Type[] { typeof(StatementContainer), typeof(XmlNode) };

        //! Creates the statement UI control for the given node.
        /*!
        Wait steps are created from their first child condition. Any other element is created
        by late binding from the type "EvroRia.Adr.<element name>.UIClass", which must
        have a constructor taking a StatementContainer and an XmlNode.
        */
        internal static StatementUIControl Create(StatementContainer container, XmlNode currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            if (string.Equals(currentNode.Name, "WaitStep"))
            {
                XmlNode node = currentNode.FirstChild;

                if (node == null && container.Executive.DesignerMode)
                {
                    throw new InvalidAdfException();
                }
                else
                {
                    // The live control is built from the child condition node, not from the
                    // WaitStep node itself.
                    if (string.Equals(node.Name, "WithinCondition"))
                    {
                        return new EvroRia.Adr.WithinConditionLive.UIClass(container, node);
                    }
                    else if (string.Equals(node.Name, "ExpressionCondition"))
                    {
                        return new EvroRia.Adr.ExpressionConditionLive.UIClass(container, node);
                    }
                    else
                    {
                        throw new InvalidAdfException("Unexpected element <" + node.Name + "> in Wait");
                    }
                }
            }

            // Without an assembly name, Type.GetType searches only the calling assembly and
            // mscorlib. For example, element "Stage" resolves to EvroRia.Adr.Stage.UIClass.
            Type type = System.Type.GetType("EvroRia.Adr." + currentNode.Name + ".UIClass");
            if (type == null)
            {
                throw new InvalidAdfException("Unknown element <" + currentNode.Name + "> found");
            }

            // GetConstructor finds only public constructors with exactly these parameter types,
            // such as Description.UIClass's constructor.
            System.Reflection.ConstructorInfo ci = type.GetConstructor(constructorArgsTypes);
            object[] args = new object[] { container, currentNode };
            return (StatementUIControl)ci.Invoke(args);
        }
    }
}
