using System.Xml;

namespace EvroRia.Adr.FixCode
{
    /// <summary>
    /// This is the statement properties class for the
    /// <see cref="EvroRia.Adr.ADRServices">ADR</see>
    /// FixCode statement.
    /// </summary>
    class PropertiesClass : StatementProperties
    {
        /// <summary>
        /// All parsing is done by the StatementProperties base from the parser and node.
        /// </summary>
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
        }
    }
}
