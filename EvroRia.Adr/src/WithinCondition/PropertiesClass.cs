using System.Xml;

namespace EvroRia.Adr.WithinCondition
{
    /// <summary>
    /// Class defining the properties of a ADR Within statement.
    /// </summary>
    class PropertiesClass : WithinProperties
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesClass"/> class.
        /// </summary>
        /// <param name="parser">The parser.</param>
        /// <param name="node">The node.</param>
        /// <param name="designerMode">if set to <c>true</c> [designer mode]</param>
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node, designerMode)
        {
        }
    }
}
