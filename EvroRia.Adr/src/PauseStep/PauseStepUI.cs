using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using EvroRia.Adr.Properties;

namespace EvroRia.Adr.PauseStep
{
    /// <summary>
    /// Binds the pause step's properties and logic to the shared statement UI.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }

    /// <summary>
    /// The user interface implementation of <see cref="PauseStep"/>.
    /// <see cref="StatementResult.Next"/> is only set after the timeout expires.
    /// </summary>
    internal class UIClass : Base
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UIClass"/> class.
        /// </summary>
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            this.InitializeComponent();
            
            // Update value from properties to designer
            if (this.Executive.DesignerMode) 
            {
                // The designer shows the configured time, because no countdown runs there.
                this.waitingTime.Text = this.Properties.Time.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Called when we are to populate the UI with fake data.
        /// </summary>
        public override void PopulateUI()
        {
            textDisplay.SetNotes(Resources.PauseStep_Execution_Start_Message);
            base.PopulateUI();
        }

        /// <summary>
        /// Called when the time value has changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The time left until the pause step ends.</param>
        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Countdown updates can arrive off the UI thread, so they are marshalled with a
                // blocking Invoke.
                this.Invoke(new EventHandler<UpdateEventArgs>(this.Logic_DataUpdated), new object[] { sender, e });
            }
            else
            {
                this.waitingTime.Text = e.Argument.ToString();

                // The countdown is done only when the argument's text is exactly "0". The
                // completion message then replaces the start message and the counter is hidden.
                if (string.Equals(this.waitingTime.Text, "0"))
                {
                    this.textDisplay.SetNotes(Resources.PauseStep_Execution_Completed_Message);
                    this.waitingTime.Visible = false;
                }
            }
        }

        /// <summary>
        /// Called first when the statement is displayed.
        /// </summary>
        public override void FirstDisplay()
        {
            // Subscribe before base.FirstDisplay initializes the logic, so updates raised during
            // Initialize are not missed.
            this.Logic.DataUpdated += this.Logic_DataUpdated;
            base.FirstDisplay();
            // Written with invariant culture so the report does not depend on the user's locale.
            this.ReporterNode.AddAttribute("time", this.Properties.Time.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Called when we are done with the statement.
        /// </summary>
        public override void OnEnd()
        {
            // Unsubscribe before the base ends the logic, so no late update touches this control.
            this.Logic.DataUpdated -= this.Logic_DataUpdated;
            base.OnEnd();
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
            this.panel = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
            this.waitingTime = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel();
            this.textDisplay = new FormattedDisplay();
            ((ISupportInitialize)this.panel).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            this.panel.Controls.Add(this.waitingTime);
            this.panel.Controls.Add(this.textDisplay);
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            this.waitingTime.Alignment = StringAlignment.Far;
            this.waitingTime.FontGroup = null;
            this.waitingTime.LineAlignment = StringAlignment.Center;
            resources.ApplyResources(this.waitingTime, "waitingTime");
            this.waitingTime.Name = "waitingTime";
            this.waitingTime.ShowBorder = false;
            resources.ApplyResources(this.textDisplay, "textDisplay");
            this.textDisplay.Name = "textDisplay";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "UIClass";
            ((ISupportInitialize)this.panel).EndInit();
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private IContainer components;
        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel panel;
        private FormattedDisplay textDisplay;
        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel waitingTime;
    }
}
