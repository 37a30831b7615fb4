/*
 * Binds the generic statement UI to this namespace's PropertiesClass and LogicClass, giving
 * UIClass typed Properties and Logic.
 */
using System.Xml;
using EvroRia.Common;
using System.Windows.Forms;
using SapiLayer1;
using EvroRia.Adr.SoftwareVersionCondition;

namespace EvroRia.Adr.SoftwareVersionCondition
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }
}
