using System.Xml;

namespace EvroRia.Adr.IgnitionOffStep
{
    /// <summary>
    /// The Base Class that manages both UI and logic
    /// </summary>
    internal class Base : StatementUI<IgnitionOnStep.PropertiesClass, IgnitionOnStep.LogicClass>
    {
        /// <summary>
        /// Pairs this UI with the IgnitionOnStep properties and logic types.
        /// </summary>
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }
}
