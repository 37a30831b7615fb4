using System.Xml;

namespace EvroRia.Adr.Finished
{
    internal class PropertiesClass : StatementProperties
    {
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
        }
    }
}
