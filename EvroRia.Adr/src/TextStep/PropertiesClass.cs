using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace EvroRia.Adr.TextStep
{
    /// <summary>
    /// Class defining the properties of an ADR is Input Text.
    /// </summary>
    class PropertiesClass : StatementProperties
    {
        private XmlNode textElement;
        /// <summary>
        /// Multimedia entries are kept in document order.
        /// </summary>
        private List<Multimedia> multimedia = new List<Multimedia>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesClass"/> class.
        /// </summary>
        /// <param name="parser">The parser.</param>
        /// <param name="node">The node.</param>
        /// <param name="designerMode">if set to <c>true</c> [designer mode]</param>
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            this.textElement = SelectNode("adr:Text");
            XPathNodeIterator multimediaIterator = Select("adr:Multimedia");
            while (multimediaIterator.MoveNext())
            {
                this.multimedia.Add(new Multimedia(multimediaIterator.Current));
            }
        }

        /// <summary>
        /// Gets the text element.
        /// </summary>
        /// <value>The text element.</value>
        public XmlNode TextElement
        {
            get { return this.textElement; }
        }

        /// <summary>
        /// Gets the multimedia references.
        /// </summary>
        /// <value>The multimedia.</value>
        public IList<Multimedia> Multimedia
        {
            get { return multimedia.AsReadOnly(); }
        }

        /// <summary>
        /// Manual, because a text step waits for the operator.
        /// </summary>
        public override TimeMode ExecutionMode
        {
            get { return TimeMode.Manual; }
        }
    }
}
