/*
 * Adds to the parsed expression the Yes and No annotation texts, which are read from sibling
 * elements of the condition node.
 */
using System.Xml;
using System.Xml.XPath;
using EvroRia.Common;
using System.Windows.Forms;
using System.Globalization;

namespace EvroRia.Adr.ExpressionCondition
{
    class PropertiesClass : ExpressionProperties
    {

        public string YesText
        {
            get
            {
                return yesText;
            }
        }

        public string NoText
        {
            get
            {
                return noText;
            }
        }

        #region Constructors

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node, designerMode)
        {
            yesText = YesNoText("Yes");
            noText = YesNoText("No");
        }

        private string YesNoText(string which)
        {
            string xpath = string.Format(CultureInfo.InvariantCulture, "../adr:*[@for='{0}']/adr:Annotation/adr:Text", which);
            return SelectOptionalText(xpath);
        }

        #endregion

        #region Members
        private string yesText;
        private string noText;
        #endregion

    }
}
