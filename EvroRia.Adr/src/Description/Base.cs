/*
 * Pairs PropertiesClass with LogicClass in StatementUI; the constructor only forwards container
 * and node.
 */
using System.Xml;

namespace EvroRia.Adr.Description
{
	internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }
}
