/*
 * Ties the serial-number-condition UI to this namespace's properties and LogicClass.
 */
using System.Windows.Forms;
using System.Xml;

namespace EvroRia.Adr.SerialNumberCondition
{
    class Base : StatementUI<PropertiesClass, LogicClass>
    {
        #region Constructors

        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }

        #endregion

    }
}
