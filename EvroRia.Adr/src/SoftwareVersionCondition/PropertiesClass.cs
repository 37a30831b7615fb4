/*
 * Reads a software-version condition: the target ECU name, a Hidden flag, and one Range per Range
 * child. Each Range is built from its optional Low and High children. The ECU is registered as
 * required and the condition runs automatically. EcuRange returns a read-only view, so callers
 * cannot change the list.
 */
namespace EvroRia.Adr.SoftwareVersionCondition
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;

    #region Class PropertiesClass
    class PropertiesClass : StatementProperties
    {
        private string ecuName;
        public string EcuName
        {
            get
            {
                return ecuName;
            }
        }

        private List<EvroRia.Adr.Range> ecuRange = new List<EvroRia.Adr.Range>();
        public IList<EvroRia.Adr.Range> EcuRange
        {
            get { return ecuRange.AsReadOnly(); }
        }

        private bool isHidden;
        public bool IsHidden
        {
            get { return isHidden; }
        }

        #region Class Constructor (1)

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XmlElement xmlElement = (node as XmlElement);

            string hidden = xmlElement.GetAttribute("Hidden");
            // Only the exact, case-sensitive "Yes" sets the flag. "yes" or an absent attribute
            // gives false.
            isHidden = string.Equals(hidden, "Yes");

            ecuName = xmlElement.GetAttribute("ECU");

            XPathNodeIterator nodeIterator = Select("adr:Range");
            
            while (nodeIterator.MoveNext())
            {
                XmlNode rangeNode = ((IHasXmlNode)(nodeIterator.Current)).GetNode();
                // Either node can be null when its child is absent, and it is passed to Range
                // unchanged.
                XmlNode lowNode = parser.SelectOptionalNode(rangeNode, "adr:Low");
                XmlNode highNode = parser.SelectOptionalNode(rangeNode, "adr:High");

                ecuRange.Add(new EvroRia.Adr.Range(lowNode, highNode));
            }

            // An absent ECU attribute gives an empty string, which is still registered.
            AddRequiredEcu(ecuName);
        }

        #endregion
        public override TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Automatic;
            }
        }
    }
    #endregion
}
