/*
 * Binds the generic statement UI to this namespace's PropertiesClass and LogicClass.
 */
using System.Windows.Forms;
using System.Xml;

namespace EvroRia.Adr.Retry
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }
}
