/*
 * Gives this step's screen the generic statement UI typed by its PropertiesClass and LogicClass.
 */
using System.Xml;

namespace EvroRia.Adr.CycleInputStep
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }
}
