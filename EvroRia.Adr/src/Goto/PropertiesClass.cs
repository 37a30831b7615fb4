/*
 * Properties whose Target is the inner text of the node's adr:Target child, read once at
 * construction and then exposed read-only.
 */
using System.Xml;
using EvroRia.Adr.Goto;

namespace EvroRia.Adr.Goto
{
    internal class PropertiesClass : StatementProperties
    {
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) : base(parser, node) 
        {
            this.target = SelectNode("adr:Target").InnerText;
        }

        private string target;
        public string Target { get { return target; } }
    }
}
