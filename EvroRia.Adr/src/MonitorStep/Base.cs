/*
 * Binds the MonitorStep properties and logic types to the generic statement UI.
 */
using System.Xml;

namespace EvroRia.Adr.MonitorStep
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }
}
