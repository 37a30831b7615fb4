using SapiLayer1;
using System.Xml;

namespace EvroRia.Adr.WithinConditionLive
{
    /// <summary>
    /// Contains the Properties of the WithinConditionLive statement
    /// </summary>
    class PropertiesClass : WithinProperties
    {
        /// <summary>
        /// Determines the type of wait - to test if a condition happens inside or outside a duration
        /// </summary>
        WaitProperties.WaitType waitType;

        /// <summary>
        /// Contains a constructr for the WithinConditionLive statement
        /// </summary>
        /// <param name="parser">Parser containing the file to be read</param>
        /// <param name="node">node containing the set of statements to be read</param>
        /// <param name="designerMode">boolean value denoting the designer state</param>
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node, designerMode)
        {
            // The wait type is read from the parent element, not from this node.
            XmlElement element = (XmlElement)node.ParentNode;
            string type = element.GetAttribute("waitType");
            // The ordinal, case-sensitive comparison means only "Until" exactly selects Until. Any
            // other value, or a missing attribute, gives While.
            waitType = (string.Equals(type, "Until")) ? WaitProperties.WaitType.Until : WaitProperties.WaitType.While;
        }

        /// <summary>
        /// Getter for the WaitType
        /// </summary>
        public WaitProperties.WaitType WaitType
        {
            get
            {
                return waitType;
            }
        }
    }
}
