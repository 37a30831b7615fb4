using System.Xml;

namespace EvroRia.Adr.PanelDialogCondition
{
    /// <summary>
    /// Class defining the properties of an ADR Panel Dialog.
    /// </summary>
    class PropertiesClass : StatementProperties
    {
        string prompt;
        string dialogName;
        /// <summary>
        /// Always "ADR"; nothing in this class changes it.
        /// </summary>
        object argument = "ADR";

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesClass"/> class.
        /// </summary>
        /// <param name="parser">The parser.</param>
        /// <param name="node">The node.</param>
        /// <param name="designerMode">if set to <c>true</c> [designer mode]</param>
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XmlElement panelDialogConditionElement = node as XmlElement;

            dialogName = panelDialogConditionElement.GetAttribute("Dialog");
            // A missing or empty Dialog attribute rejects the whole file.
            if (string.IsNullOrEmpty(dialogName))
            {
                throw new InvalidAdfException("Dialog attribute of PanelDialogCondition must be present");
            }
            // The prompt element is optional.
            prompt = SelectOptionalText("adr:Prompt");
        }

        /// <summary>
        /// The prompt displayed on the button.
        /// </summary>
        public string Prompt
        {
            get { return prompt; }
        }

        /// <summary>
        /// The argument to be passed to the dialog.
        /// </summary>
        public object Argument
        {
            get { return argument; }
        }

        /// <summary>
        /// The name of the dialog to create.
        /// </summary>
        public string DialogName
        {
            get { return dialogName; }
        }

        public override TimeMode ExecutionMode
        {
            // Manual, because the dialog waits for the operator.
            get { return TimeMode.Manual; }
        }
    }
}
