/*
 * Fixes the generic statement UI to this step's PropertiesClass and LogicClass, forwarding
 * construction unchanged.
 */
using System.Windows.Forms;

namespace EvroRia.Adr.ServiceRoutineStep 
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, System.Xml.XmlNode node)
            : base(container, node)
        {
        }
    }
}
