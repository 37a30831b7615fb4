/*
 * Ties the parameter-condition UI to the live expression properties and this namespace's
 * LogicClass.
 */
using System.Xml;

namespace EvroRia.Adr.ParameterCondition
{
    class Base : StatementUI<ExpressionConditionLive.PropertiesClass, LogicClass>
    {
        #region Constructors

        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }

        #endregion

    }
}
