/*
 * Reads a range comparison statement from XML. Outside designer mode it takes the instrument
 * reference from the first child's "ref" attribute and gathers each adr:Datapoint value in
 * document order. It also keeps the first non-empty unit it finds. LowValue and HighValue are not
 * read from XML; the comparison logic fills them in. ExecutionMode is Automatic.
 */
namespace EvroRia.Adr.CompareWithRangeCondition
{
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Xml;

    internal class PropertiesClass : StatementProperties
    {
        private double lowValue;
        private double highValue;
        /// <summary>
        /// The collection can be changed, and the logic class overwrites its values in place when
        /// it converts units.
        /// </summary>
        private Collection<double> datapoints = new Collection<double>();
        private string unit;
        private string uniqueRef;

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) : base(parser, node)
        {
            if (!designerMode)
            {
                // The first child must be the instrument element and must carry a "ref" attribute,
                // because the attribute is read without a null check.
                XmlNode instrumentNode = node.FirstChild;
                uniqueRef = instrumentNode.Attributes["ref"].Value;

                System.Xml.XPath.XPathNodeIterator datapointIterator = Select("adr:Datapoint");
                while (datapointIterator.MoveNext())
                {
                    XmlNode xmlElement = ((System.Xml.IHasXmlNode)datapointIterator.Current).GetNode();
                    // Each Datapoint element holds its value as its first child and its unit as
                    // the sibling right after it.
                    XmlNode valueNode = xmlElement.FirstChild;
                    // Invariant culture makes "1.5" parse the same way whatever the machine's
                    // regional settings are.
                    double value = double.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);
                    datapoints.Add(value);

                    // Only the first non-empty unit is kept. Units on later datapoints are not
                    // checked against it, so all datapoints are treated as sharing that one unit.
                    if (unit == null)
                    {
                        XmlNode unitNode = valueNode.NextSibling;
                        if (!string.IsNullOrEmpty(unitNode.InnerText))
                        {
                            unit = unitNode.InnerText;
                        }
                    }
                }
            }
        }

        public double LowValue
        {
            get
            {
                return lowValue;
            }
            set
            {
                lowValue = value;
            }
        }
        public double HighValue
        {
            get
            {
                return highValue;
            }
            set
            {
                highValue = value;
            }
        }
        public Collection<double> Datapoints
        {
            get
            {
                return datapoints;
            }
        }
        public string Unit
        {
            get
            {
                return unit;
            }
        }

        public string UniqueRef
        {
            get
            {
                return uniqueRef;
            }
        }

        public override TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Automatic;
            }
        }
    }
}
