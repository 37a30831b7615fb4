/*
 * Collects a stage's rationale text node, its caution names and its multimedia entries from the
 * stage XML. All lists are exposed as read-only views.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace EvroRia.Adr.Stage
{
    class PropertiesClass : StatementProperties
    {
        private XmlNode rationaleText = null;
        public XmlNode RationaleText
        {
            get { return rationaleText; }
        }

        private List<string> cautions = new List<string>();
        public IList<string> Cautions
        {
            get { return cautions.AsReadOnly(); }
        }

        private List<Multimedia> multimedia = new List<Multimedia>();
        public IList<Multimedia> Multimedia
        {
            get { return multimedia.AsReadOnly(); }
        }

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            // Rationale stays null unless the node exists and has non-empty text.
            XmlNode temp = SelectOptionalNode("adr:Rationale/adr:Text");
            if ((temp != null) && (!String.IsNullOrEmpty(temp.InnerText)))
            {
                rationaleText = temp;
            }

            XmlNode cautionsList = SelectOptionalNode("adr:Cautions");
            if ((cautionsList != null) && (!String.IsNullOrEmpty(cautionsList.InnerText)))
            {
                char[] delimiters = new char[] { ',', ' ' };
                // Splitting on both comma and space keeps empty entries, so "A, B" adds "A", "",
                // and "B".
                string[] substrings = cautionsList.InnerText.Split(delimiters);
                
                foreach (string substring in substrings)
                {
                    cautions.Add(substring);
                }
            }

            System.Xml.XPath.XPathNodeIterator multimediaNodes = Select("adr:Multimedia");
            while (multimediaNodes.MoveNext())
            {
                // Each Multimedia child becomes one entry, in document order.
                multimedia.Add(new Multimedia(multimediaNodes.Current));
            }

       }
    }
}
