/*
 * Shows the result of an ECU software version check. The constructor sets the title and default
 * notes. FirstDisplay records the hidden flag and ECU name to the report and asks the logic to
 * read and check the version. The first DataUpdated writes the version and Yes or No to the report
 * and replaces the notes with a text naming the ECU, the version and each allowed range. Outside
 * designer mode, a hidden step does not wait for the user.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Windows.Forms;
using EvroRia.Common;
using EvroRia.Adr.SoftwareVersionCondition;
using System.Globalization;

namespace EvroRia.Adr.SoftwareVersionCondition
{
    #region User Interface
    internal class UIClass : Base
    {
        private System.ComponentModel.IContainer components;
        private FormattedDisplay testDisplay;

        public UIClass(StatementContainer container, XmlNode node) : base(container, node) 
        {
            InitializeComponent();
            testDisplay.SetTitle(EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Title);
            testDisplay.SetNotes(EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_DefaultNotes);
            // The hidden message is set only here, and the notes are overwritten once the result
            // arrives.
            if (Properties.IsHidden)
            {
                testDisplay.SetMessage(EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_HiddenMessage);
            }
        }

        public override void FirstDisplay()
        {
            // Subscribed before base.FirstDisplay and ReadAndCheckEcuVersion, so an update raised
            // during the read reaches the handler.
            Logic.DataUpdated += new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            base.FirstDisplay();
            ReporterNode.AddAttribute("hidden", (Properties.IsHidden ? "Yes" : "No"));
            ReporterNode.AddAttribute("ecu", Properties.EcuName);
            Logic.ReadAndCheckEcuVersion();
        }

        void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            System.Text.StringBuilder resultString = new System.Text.StringBuilder();
            ReporterNode.AddElement("SoftwareVersionNumber", Logic.EcuVersion);
            ReporterNode.AddElement("Result", Logic.CurrentResult ? "Yes" : "No");
            string format = Logic.CurrentResult ? EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Format_Match : EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Format_NoMatch;
            resultString.AppendFormat(format, Properties.EcuName, Logic.EcuVersion);
            // Each range adds one phrase chosen by its bounds: both set gives a between phrase,
            // only Low gives an and-above phrase, only High gives an up-to phrase, and a range
            // with neither adds nothing.
            foreach (Range range in Properties.EcuRange)
            {
                if (range.Low != null && range.High != null)
                {
                    resultString.AppendFormat(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Format_BetweenRange, range.Low, range.High);
                }
                else if (range.Low != null)
                {
                    resultString.AppendFormat(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Format_EqualToAndAbove, range.Low);
                }
                else if (range.High != null)
                {
                    resultString.AppendFormat(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Format_Upto, range.High);
                }
            }
            // Handled once; later updates leave the display and report as they are.
            Logic.DataUpdated -= new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            testDisplay.SetTitle(EvroRia.Adr.Properties.Resources.SoftwareVersionCondition_Title);
            testDisplay.SetNotes(resultString.ToString());
            
        }

        public override DisplayResult DisplayRequired
        {
            get
            {
                // Immediate lets StatementContainer keep stepping without placing this control in
                // the panel; in designer mode a hidden step still returns Wait and is shown.
                if (Properties.IsHidden && !Executive.DesignerMode)
                {
                    return DisplayResult.Immediate;
                }
                else
                {
                    return DisplayResult.Wait;
                }
            }
        }

        public override void OnEnd()
        {
            // Also unsubscribes here, for a step that ends before any update arrives.
            Logic.DataUpdated -= new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            base.OnEnd();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.testDisplay = new FormattedDisplay();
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
    }
    #endregion
}
