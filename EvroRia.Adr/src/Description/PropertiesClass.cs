/*
 * Reads a description element's optional DTC text sections and its Multimedia children once, at
 * construction, and exposes them as a heading-keyed dictionary and a read-only list. Lookups are
 * relative to the given node, and the four DTC sections are tried in a fixed order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace EvroRia.Adr.Description
{
    class PropertiesClass : StatementProperties
    {
        private readonly Dictionary<string, XmlNode> headerInformation =
            new Dictionary<string, XmlNode>();
        private List<Multimedia> multimedia = new List<Multimedia>();

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XmlNode dtc = SelectOptionalNode("adr:DTC");
            if (dtc != null)
            {
                AddToHeaderInformation("GenerationCondition", "Generation Condition");
                AddToHeaderInformation("Recoverability", "Recoverability");
                AddToHeaderInformation("ControlEffect", "Control Effect");
                AddToHeaderInformation("ProbableCause", "Probable Cause");
            }

            XPathNodeIterator multimediaIterator = Select("adr:Multimedia");
            while (multimediaIterator.MoveNext())
            {
                this.multimedia.Add(new Multimedia(multimediaIterator.Current));
            }
        }

        private void AddToHeaderInformation(string nodeName, string heading)
        {
            // For example, "ProbableCause" gives "adr:DTC/adr:ProbableCause/adr:Text"; a missing
            // node or empty text adds no entry.
            string xpath = "adr:DTC/adr:" + nodeName + "/adr:Text";
            XmlNode node = SelectOptionalNode(xpath);
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                // Add throws on a duplicate key, but each heading is passed only once per
                // instance.
                headerInformation.Add(heading, node);
            }
        }

        public IDictionary<string, XmlNode> HeaderInformation { get { return headerInformation; } }

        /// <summary>
        /// AsReadOnly gives a wrapper on each call, so callers cannot add items.
        /// </summary>
        public IList<Multimedia> Multimedia { get { return multimedia.AsReadOnly(); } }
    }
}
