/*
 * Shows a running-engine step with the required engine speed, a waiting time and an engine-speed
 * dial. The constructor fills the speed label and, depending on designer mode, either writes the
 * static time or binds the dial's instrument. FirstDisplay subscribes to Logic.DataUpdated, which
 * refreshes the waiting-time label, and writes the speed and time attributes to the report. OnEnd
 * freezes the dial and unsubscribes.
 */
namespace EvroRia.Adr.RunEngineStep
{
	using System;
	using System.ComponentModel;
    using System.Globalization;
	using System.Xml;

	using EvroRia.Adr.Properties;
	using EvroRia.Common;
	using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
	
	/// <summary>The UI class is responsible for the display of the Statement.</summary>
	/// <remarks>
	/// The UI class inherits from Statement and is required to:
	/// <para>Provide a constructor with matching parameters.</para>
	/// <para>Implement the FirstDisplay method</para>
	/// <para>Set Statement.Result before exiting from FirstDisplay</para>
	/// </remarks>
	internal class UIClass : Base
	{
		private System.ComponentModel.IContainer components = null;
		private ScalingLabel requiredSpeed;
		private ScalingLabel waitingTime;
		private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialInstrument engineSpeedDialInstrument;
		
		/// <summary>Initializes a new instance of the UIClass class with neither Logic nor Properties.</summary>
		/// <param name="container">The Statement that contains this instance.</param>
		/// <param name="node">The node from the file that contains the serialization data.</param>
		public UIClass(StatementContainer container, XmlNode node)
			: base(container, node)
		{
			InitializeComponent();

            // A speed of zero or less shows the idle text instead of a number.
            requiredSpeed.Text = Properties.Speed > 0 ? Properties.Speed.ToString(System.Globalization.CultureInfo.CurrentCulture) : Resources.RunEngineStep_SpeedIdle;
			// The time is written here only in designer mode; at run time the label is filled by
			// Logic_DataUpdated.
			if (Executive.DesignerMode)
			{
                waitingTime.Text = Properties.Time.ToString(System.Globalization.CultureInfo.CurrentCulture);
			}

			if (!Executive.DesignerMode)
			{
                // In designer mode the dial keeps the empty qualifier set by InitializeComponent.
                engineSpeedDialInstrument.Instrument = Settings.GetEngineSpeedQualifier(Connections.ActiveChannels);
			}
		}

		private void Logic_DataUpdated(object sender, UpdateEventArgs e)
		{
			// Updates may arrive off the UI thread, so the handler re-invokes itself on the
			// control's thread before touching the label.
			if (InvokeRequired)
			{
				Invoke(new EventHandler<UpdateEventArgs>(Logic_DataUpdated), sender, e);
				return;
			}

            waitingTime.Text = e.Argument.ToString();
		}

		/// <summary>Perform one-time configuration of the UI, or any necessary startup.</summary>
		public override void FirstDisplay()
		{
			// Subscribing before base.FirstDisplay means that updates raised from then on reach
			// the label.
			Logic.DataUpdated += Logic_DataUpdated;
			base.FirstDisplay();

            // Invariant culture keeps the report's numbers independent of the user's locale.
            this.ReporterNode.AddAttribute("speed", this.Properties.Speed.ToString(CultureInfo.InvariantCulture));
            this.ReporterNode.AddAttribute("time", this.Properties.Time.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Method called when the statement is complete.</summary>
		public override void OnEnd()
		{
			// Freezes the dial's value and stops label updates once the step ends.
			engineSpeedDialInstrument.FreezeValue = true;
			Logic.DataUpdated -= Logic_DataUpdated;
			base.OnEnd();
		}

		/// <summary>Clean up any resources being used.</summary>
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
			EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel setSpeedPanel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
			this.requiredSpeed = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel();
			this.waitingTime = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel();
			this.engineSpeedDialInstrument = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialInstrument();
			setSpeedPanel = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
			EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label label6 = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label();
			EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel timePanel = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
			EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label label5 = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label();
			EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel headerPanel = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
			System.Windows.Forms.Label title = new System.Windows.Forms.Label();
			EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel speedPanel = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
			((System.ComponentModel.ISupportInitialize)(setSpeedPanel)).BeginInit();
			setSpeedPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(timePanel)).BeginInit();
			timePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(headerPanel)).BeginInit();
			headerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(speedPanel)).BeginInit();
			speedPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// setSpeedPanel
			// 
			setSpeedPanel.Controls.Add(this.requiredSpeed);
			setSpeedPanel.Controls.Add(label6);
			resources.ApplyResources(setSpeedPanel, "setSpeedPanel");
			setSpeedPanel.Name = "setSpeedPanel";
			// 
			// requiredSpeed
			// 
			this.requiredSpeed.Alignment = System.Drawing.StringAlignment.Far;
			resources.ApplyResources(this.requiredSpeed, "requiredSpeed");
			this.requiredSpeed.FontGroup = null;
			this.requiredSpeed.LineAlignment = System.Drawing.StringAlignment.Center;
			this.requiredSpeed.Name = "requiredSpeed";
			// 
			// label6
			// 
			label6.Alignment = System.Drawing.StringAlignment.Near;
			resources.ApplyResources(label6, "label6");
			label6.Name = "label6";
			label6.Orientation = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label.TextOrientation.TopRightToBottomLeft;
			// 
			// timePanel
			// 
			timePanel.Controls.Add(this.waitingTime);
			timePanel.Controls.Add(label5);
			resources.ApplyResources(timePanel, "timePanel");
			timePanel.Name = "timePanel";
			// 
			// waitingTime
			// 
			this.waitingTime.Alignment = System.Drawing.StringAlignment.Far;
			resources.ApplyResources(this.waitingTime, "waitingTime");
			this.waitingTime.FontGroup = null;
			this.waitingTime.LineAlignment = System.Drawing.StringAlignment.Center;
			this.waitingTime.Name = "waitingTime";
			// 
			// label5
			// 
			label5.Alignment = System.Drawing.StringAlignment.Near;
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			label5.Orientation = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label.TextOrientation.TopRightToBottomLeft;
			// 
			// headerPanel
			// 
			headerPanel.Controls.Add(title);
			headerPanel.Controls.Add(timePanel);
			headerPanel.Controls.Add(setSpeedPanel);
			resources.ApplyResources(headerPanel, "headerPanel");
			headerPanel.Name = "headerPanel";
			headerPanel.ShowBorder = false;
			// 
			// title
			// 
			resources.ApplyResources(title, "title");
			title.Name = "title";
			// 
			// speedPanel
			// 
			speedPanel.Controls.Add(this.engineSpeedDialInstrument);
			resources.ApplyResources(speedPanel, "speedPanel");
			speedPanel.Name = "speedPanel";
			// 
			// engineSpeedDialInstrument
			// 
			this.engineSpeedDialInstrument.AngleRange = 180D;
			this.engineSpeedDialInstrument.AngleStart = 180D;
			resources.ApplyResources(this.engineSpeedDialInstrument, "engineSpeedDialInstrument");
			this.engineSpeedDialInstrument.FontGroup = null;
			this.engineSpeedDialInstrument.FreezeValue = false;
			this.engineSpeedDialInstrument.Instrument = new EvroRia.Common.Qualifier(EvroRia.Common.QualifierTypes.Instrument, null, null);
			this.engineSpeedDialInstrument.Name = "engineSpeedDialInstrument";
			this.engineSpeedDialInstrument.TitlePosition = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.LabelPosition.Bottom;
			this.engineSpeedDialInstrument.UnitAlignment = System.Drawing.StringAlignment.Near;
			// 
			// UIClass
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.Controls.Add(speedPanel);
			this.Controls.Add(headerPanel);
			this.Name = "UIClass";
			((System.ComponentModel.ISupportInitialize)(setSpeedPanel)).EndInit();
			setSpeedPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(timePanel)).EndInit();
			timePanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(headerPanel)).EndInit();
			headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(speedPanel)).EndInit();
			speedPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
