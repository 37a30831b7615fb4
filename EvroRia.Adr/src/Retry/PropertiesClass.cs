/*
 * Reads the Retry statement's target from its adr:Target child. That element must exist, because
 * its InnerText is read without a null check.
 */
namespace EvroRia.Adr.Retry
{
    using System.Xml;

    internal class PropertiesClass : StatementProperties
    {
        private string target;

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) : base(parser, node)
        {
            XmlNode targetNode = SelectNode("adr:Target");
            target = targetNode.InnerText;
        }

        public string Target
        {
            get
            {
                return target;
            }
        }
    }

}
