/*
 * Shows the outcome of an expression condition statement and records it in the report. The
 * constructor builds the display with the default title and notes. FirstDisplay chooses the
 * configured yes or no text for Result. When that text is empty, it falls back to a sentence
 * generated from the comparison settings. It then shows the text and writes both the text and the
 * result to the reporter node.
 */
using System;
using System.Windows.Forms;

namespace EvroRia.Adr.ExpressionCondition
{
    /// <summary>
    /// Passes the container and XML node straight to the generic statement UI, binding it to this
    /// statement's properties and logic types.
    /// </summary>
    class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, System.Xml.XmlNode node)
            : base(container, node)
        { }
    }

    class UIClass : Base
    {
        System.ComponentModel.IContainer components = null;

        FormattedDisplay testDisplay;

        public UIClass(StatementContainer container, System.Xml.XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
            testDisplay.SetTitle(EvroRia.Adr.Properties.Resources.ExpressionCondition_Title);
            testDisplay.SetNotes(EvroRia.Adr.Properties.Resources.ExpressionCondition_DefaultNotes);
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            string text = "";
            // Any result other than Yes selects NoText, not only an explicit No.
            if (Result == StatementResult.Yes)
            {
                text = Properties.YesText;
            }
            else
            {
                text = Properties.NoText;
            }
            if (text.Length == 0)
            {
                // If no text has been defined for YesText or NoText, create text from comparison configuration,
                text = DisplayComparison.GetResultString(Properties.Comparisons, Properties.Type, Result);
            }
            testDisplay.SetTitle(EvroRia.Adr.Properties.Resources.ExpressionCondition_Title);
            testDisplay.SetNotes(text);
            // The reporter gets exactly the text shown, whether it was configured or generated.
            AddToReporter(text);
        }

        private void AddToReporter(string text)
        {
            // The condition text is written first, followed by the result element.
            ReporterNode.AddElement("ConditionText", text);
            ReporterNode.AddResultElement(Result);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            testDisplay = new FormattedDisplay();
            SuspendLayout();
            // 
            // testDisplay
            // 
            resources.ApplyResources(testDisplay, "testDisplay");
            testDisplay.Name = "testDisplay";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(testDisplay);
            Name = "UIClass";
            ResumeLayout(false);

        }
    }
}
