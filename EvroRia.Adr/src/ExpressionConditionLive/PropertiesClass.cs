/*
 * Expression properties for conditions evaluated against live data. They add a Hidden flag and,
 * when the node sits directly inside a WaitStep, the wait type taken from that parent.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using EvroRia.Common;
using System.Windows.Forms;
namespace EvroRia.Adr.ExpressionConditionLive
{
    class PropertiesClass : ExpressionProperties
    {
        public WaitProperties.WaitType WaitType
        {
            get
            {
                return waitType;
            }
        }

        public bool IsHidden
        {
            get
            {
                return isHidden;
            }
        }

        private WaitProperties.WaitType waitType;
        private bool isHidden;
        #region Constructors

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) :
            base(parser, node, designerMode)
        {
            XmlElement element = (XmlElement)node;
            string trueOrFalse = element.GetAttribute("Hidden");
            // Only the exact, case-sensitive "Yes" sets the flag. "yes" or a missing attribute
            // (GetAttribute returns "") leave it false.
            isHidden = String.Equals(trueOrFalse, "Yes");

            // Outside a WaitStep, waitType keeps its default zero value.
            if (String.Equals(node.ParentNode.Name, "WaitStep"))
            {
                XmlElement waitElement = (XmlElement)node.ParentNode;
                string waitTypeString = waitElement.GetAttribute("waitType");
                // Any value other than "Until", including a missing attribute, gives While.
                waitType = (String.Equals(waitTypeString, "Until")) ? WaitProperties.WaitType.Until : WaitProperties.WaitType.While;

            }
        }
        #endregion        
    }
}
