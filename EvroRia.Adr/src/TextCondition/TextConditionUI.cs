using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Interfaces;
using System.Xml;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

namespace EvroRia.Adr.TextCondition 
{
    using TroubleshootingControls = EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting.TroubleshootingControls;

    /// <summary>
    /// Binds the text condition step's properties and logic to the shared statement UI.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }

    internal class UIClass : Base
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UIClass"/> class.
        /// </summary>
        /// <param name="container">The container of the statement.</param>
        /// <param name="node">The node to create the properties with.</param>
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            this.InitializeComponent();
            this.text.ChoiceSelected += new EventHandler<ChoiceSelectedEventArgs>(text_ChoiceSelected);

            // At run time the options are offered through the container's shared TControls, so the
            // embedded controls are shown only in the designer.
            if (!this.Executive.DesignerMode)
            {
                this.troubleshootingControls.Visible = false;
            }

            // One option per configured entry, kept in configuration order.
            foreach (string option in this.Properties.OptionList)
            {
                tOptionList.Add(new TroubleshootingOption(option));
            }
        }

        /// <summary>
        /// Notifies statements that the user is moving to a new regular statement.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void text_ChoiceSelected(object sender, ChoiceSelectedEventArgs e)
        {
            ChoiceSelected(e.SelectedChoice);
        }

        /// <summary>
        /// A user has chosen a button.
        /// </summary>
        /// <param name="option">The button that was chosen.</param>
        public void ChoiceSelected(string option)
        {
            // Result and answer are recorded before WhenNext, so the chosen option is already in
            // place when the executive moves on.
            this.Result = StatementResult.Option;
            this.answer = option;
            this.ExecutiveProvider.WhenNext();
        }

        /// <summary>
        /// Called first when this statement is going to be displayed.
        /// </summary>
        public override void FirstDisplay()
        {
            base.FirstDisplay();
            ReporterNode text = this.ReporterNode.AddElement("Text", string.Empty);
            
            // Add attributes and parameters.
            for (XmlNode fragment = this.Properties.TextElement.FirstChild; fragment != null; fragment = fragment.NextSibling)
            {
                // A br child becomes an empty br element. Any other child contributes only its
                // inner text, so nested markup is flattened.
                if (fragment.LocalName == "br")
                {
                    text.AddElement("br", string.Empty);
                }
                else
                {
                    text.AddTextChild(fragment.InnerText);
                }
            }
        }
       
        /// <summary>
        /// Call back function that displays text stuff on screen.
        /// </summary>
        public override void Display()
        {
            // Guards against repeated Display calls, which would add OptionClicked handlers again.
            // HideStatement clears the flag.
            if (this.isDisplayed == false)
            {
                bool isCurrentStageLast = ExecutiveProvider.IsCurrentStageLast;
                bool hasNotPressedAnOption = (Result == StatementResult.None);
                // All options stay available until one is chosen, and always on the last stage.
                // Otherwise the previous answer is passed on and the text's options are disabled
                // around it.
                bool showAllOptions = hasNotPressedAnOption || isCurrentStageLast;
                string textOption = showAllOptions ? null : answer;

                if (!showAllOptions)
                {
                    this.text.DisableOptions(textOption);
                }

                this.TControls.SetOptions(tOptionList, textOption);
                this.TControls.OptionClicked += OnOptionClick;
                // Options become available here, so this is when the NextEnabled time is stamped.
                this.ReporterNode.AddTimeAttribute("NextEnabled");
                this.isDisplayed = true;
            }
        }

        /// <summary>
        /// Hide statement if next button is pressed.
        /// </summary>
        public override void HideStatement()
        {
            // Detaches from the shared TControls so a hidden statement does not react to later
            // option clicks.
            this.TControls.OptionClicked -= OnOptionClick;
            this.isDisplayed = false;
        }

        /// <summary>
        /// Called when troubleshooting control is clicked. Perform required actions.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event data.</param>
        private void OnOptionClick(object sender, OptionClickEventArgs e)
        {
            this.ChoiceSelected(e.TroubleshootingOption.Name);
        }

        /// <summary>
        /// Gets the chosen option.
        /// </summary>
        public override string Answer
        {
            get { return this.answer; }
        }

        /// <summary>
        /// Gets a value the statement is trivial.
        /// </summary>
        public override bool IsTrivial
        {
            // A text condition step counts as trivial.
            get { return true; }
        }
        
        /// <summary>
        /// Event occurs when text for <see cref="FormattedText"/> is required.
        /// FormattedText.Notes is populatated with the output of this event.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event arguments object.</param>
        private void text_TextRequired(object sender, EventArgs e)
        {
            this.text.AddSpecialTitle("Question");
            this.text.AddNotes(this.Properties.TextElement);
            this.text.AddMultimedia(this.Properties.Multimedia);
        }

        /// <summary>
        /// Called just before Next button is pressed
        /// </summary>
        public override void OnEnd()
        {
            // The answer stays null if no option was chosen before ending.
            this.ReporterNode.AddResultElement(this.Answer);
            // Detached again in case Next is pressed while the statement is still displayed.
            this.TControls.OptionClicked -= OnOptionClick;
            base.OnEnd();
        }

        /// <summary>
        /// Populates the UI. This is only needed in the designer.
        /// </summary>
        public override void PopulateUI()
        {
            // The embedded controls show the options only in the designer; at run time Display
            // uses TControls instead.
            if (this.Executive.DesignerMode)
            {
                this.troubleshootingControls.SetControls(TroubleshootingButtons.None, tOptionList, null);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UIClass));
            this.text = new FormattedText();
            this.panel = new Panel();
            this.troubleshootingControls = new TroubleshootingControls();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            this.text.Shrunk = false;
            this.text.TextRequired += new EventHandler(this.text_TextRequired);
            this.panel.Controls.Add(this.troubleshootingControls);
            this.panel.Controls.Add(this.text);
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            resources.ApplyResources(this.troubleshootingControls, "troubleshootingControls");
            this.troubleshootingControls.Name = "troubleshootingControls";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.panel);
            this.Name = "UIClass";
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private bool isDisplayed;
        private string answer;
        private IContainer components;
        private FormattedText text;
        private Panel panel;
        private TroubleshootingControls troubleshootingControls;
        private List<ITroubleshootingOption> tOptionList = new List<ITroubleshootingOption>();
    }
}
