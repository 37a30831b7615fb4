/*
 * Shows the outcome of a serial-number check in a FormattedDisplay. The constructor sets the title
 * and notes, plus a message when the check is hidden. FirstDisplay subscribes to DataUpdated, runs
 * the base display, records the hidden flag and asks the logic to read the serial number. The
 * one-shot handler writes the serial number and result to the reporter, then replaces the notes
 * with the match text and a description of each range. OnEnd detaches the handler again in case no
 * data arrived. Hidden checks do not pause the run outside designer mode.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace EvroRia.Adr.SerialNumberCondition
{
    class UIClass : Base
    {
        #region Constructors

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();

            testDisplay.SetTitle(EvroRia.Adr.Properties.Resources.SerialNumberCondition_Title);
            testDisplay.SetNotes(EvroRia.Adr.Properties.Resources.SerialNumberCondition_Notes);
            if (Properties.IsHidden)
            {
                testDisplay.SetMessage(EvroRia.Adr.Properties.Resources.SerialNumberCondition_HiddenMessage);
            }
        }

        #endregion

        #region Methods

        public override void FirstDisplay()
        {
            // Subscribing before the base call and the read means an update raised synchronously
            // during them is not missed.
            Logic.DataUpdated += Logic_DataUpdated;

            base.FirstDisplay();

            // Written before the read, so the attribute appears even if no data ever arrives.
            ReporterNode.AddAttribute("hidden", Properties.IsHidden ? "Yes" : "No");
            Logic.ReadChannelSerialNumber();
        }

        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            StringBuilder builder = new StringBuilder();

            ReporterNode.AddElement("EngineSerialNumber", Logic.CurrentEngineSerialNumber);
            ReporterNode.AddElement("Result", Logic.CurrentResult ? "Yes" : "No");

            // The chosen format receives the serial number as its only argument.
            string format = Logic.CurrentResult ? EvroRia.Adr.Properties.Resources.SerialNumberCondition_Format_Match : EvroRia.Adr.Properties.Resources.SerialNumberCondition_Format_NoMatch;
            builder.AppendFormat(format, Logic.CurrentEngineSerialNumber);

            // Example: Low 100 and High 200 use the between format with both values. Low only uses
            // the equal-to-and-above format, and High only uses the up-to format. A range with
            // neither bound adds nothing. Descriptions are appended in document order.
            foreach (Range range in Properties.RangeElements)
            {
                if (range.Low != null && range.High != null)
                {
                    builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SerialNumberCondition_Format_BetweenRange, new object[] { range.Low, range.High });
                }
                else if (range.Low != null)
                {
                    builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SerialNumberCondition_Format_EqualToAndAbove, new object[] { range.Low });
                }
                else if (range.High != null)
                    builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SerialNumberCondition_Format_Upto, new object[] { range.High });
            }

            // One-shot: later updates are ignored.
            Logic.DataUpdated -= Logic_DataUpdated;

            testDisplay.SetTitle(EvroRia.Adr.Properties.Resources.SerialNumberCondition_Title);
            testDisplay.SetNotes(builder.ToString());
        }

        #endregion

        #region Properties

        public override DisplayResult DisplayRequired
        {
            get
            {
                // don't pause if not designing the ADR and it's a hidden check
                if (Properties.IsHidden && !Executive.DesignerMode)
                    return DisplayResult.Immediate;
                else
                    return DisplayResult.Wait;
            }
        }


        #endregion

        #region Members

        private System.ComponentModel.IContainer components;
        private FormattedDisplay testDisplay;

        #endregion

        public override void OnEnd()
        {
            // Removing a handler that is no longer attached does nothing in .NET, so this is
            // harmless after the handler has already detached itself.
            Logic.DataUpdated -= Logic_DataUpdated;

            base.OnEnd();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
        	this.testDisplay = new EvroRia.Adr.FormattedDisplay();
        	this.SuspendLayout();
        	// 
        	// testDisplay
        	// 
        	resources.ApplyResources(this.testDisplay, "testDisplay");
        	this.testDisplay.Name = "testDisplay";
        	// 
        	// UIClass
        	// 
        	resources.ApplyResources(this, "$this");
        	this.Controls.Add(this.testDisplay);
        	this.Name = "UIClass";
        	this.ResumeLayout(false);
        }

        #endregion
    }
}
