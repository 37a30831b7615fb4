/*
 * Specializes StatementUI with this namespace's PropertiesClass and LogicClass, forwarding
 * container and node.
 */
using System.Xml;

namespace EvroRia.Adr.StartEngineStep
{
    class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }
}
