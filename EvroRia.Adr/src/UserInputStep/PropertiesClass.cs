/*
 * Reads the prompt label of a user-input step from its adr:Text child; the step runs in manual
 * mode. With a null node, the label stays null.
 */
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;

using EvroRia.Common;

namespace EvroRia.Adr.UserInputStep
{
    class PropertiesClass : StatementProperties
    {
        #region Constructors
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            :base(parser, node)
        {
            if (node != null)
            {
                XmlNode textNode = this.SelectNode("adr:Text");
                // InnerText joins the text of all descendants and drops any markup.
                this.promptLabel = textNode.InnerText;
            }
        }
        #endregion

        #region Properties

        public string PromptLabel
        {
            get
            {
                return this.promptLabel;
            }
        }
        public override StatementProperties.TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Manual;
            }
        }
        #endregion

        #region Members
        private string promptLabel;
        #endregion
    }
}
