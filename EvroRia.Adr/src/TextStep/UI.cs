/*
 * Shows a text step's instruction and records it in the report. FirstDisplay copies the Text
 * element's children into a "Text" report node. The FormattedText control fills itself on demand,
 * through its TextRequired event, with a title, the notes and the multimedia. IsTrivial is always
 * true.
 */
namespace EvroRia.Adr.TextStep
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Xml;
	using EvroRia.Adr.Properties;
	using EvroRia.Common;

    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        #region Init

        public Base(StatementContainer container, XmlNode node) : base(container, node)
        {
        }

        #endregion
    }

    internal class UIClass : Base
    {
        private IContainer components = null;
        private FormattedText text;

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EvroRia.Adr.TextStep.UIClass));
            this.text = new EvroRia.Adr.FormattedText();
            this.SuspendLayout();
            // 
            // text
            // 
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            this.text.Shrunk = false;
            this.text.TextRequired += new System.EventHandler(this.text_TextRequired);
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.text);
            this.Name = "UIClass";
            this.ResumeLayout(false);
        }

        #endregion

        #region Init

        public UIClass(StatementContainer container, XmlNode node) : base(container, node)
        {
            InitializeComponent();
        }

        #endregion

        public override void FirstDisplay()
        {
            base.FirstDisplay();

            ReporterNode text = ReporterNode.AddElement("Text", string.Empty);
            // Only direct children are visited. br elements become br entries and everything else
            // becomes its inner text, so "Check <b>oil</b><br/>level" gives "Check ", "oil", a br
            // and "level".
            for (XmlNode n = Properties.TextElement.FirstChild; n != null; n = n.NextSibling)
            {
                if (n.LocalName == "br")
                {
                    text.AddElement("br", string.Empty);
                }
                else
                {
                    text.AddTextChild(n.InnerText);
                }
            }
        }

        public override bool IsTrivial
        {
            get { return true; }
        }

        #region Event Handlers

        private void text_TextRequired(object sender, System.EventArgs e)
        {
            // The control asks for its content through this event, and that content comes from the
            // same Text element that FirstDisplay reported.
            text.AddSpecialTitle("Instruction");
            text.AddNotes(this.Properties.TextElement);
            text.AddMultimedia(this.Properties.Multimedia);
        }
        #endregion
    }
}
