namespace EvroRia.Adr.StopEngineStep
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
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
		private System.Windows.Forms.Label stopEngine;
		private System.Windows.Forms.Panel panel1;
		private DigitalReadoutInstrument digitalReadoutInstrument1;
		private System.Windows.Forms.Panel panel2;
		private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialInstrument dialInstrument1;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
			this.stopEngine = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.digitalReadoutInstrument1 = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DigitalReadoutInstrument();
			this.panel2 = new System.Windows.Forms.Panel();
			this.dialInstrument1 = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialInstrument();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// stopEngine
			// 
			this.stopEngine.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.stopEngine, "stopEngine");
			this.stopEngine.Name = "stopEngine";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.digitalReadoutInstrument1);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// digitalReadoutInstrument1
			// 
			this.digitalReadoutInstrument1.Alignment = System.Drawing.StringAlignment.Near;
			resources.ApplyResources(this.digitalReadoutInstrument1, "digitalReadoutInstrument1");
			this.digitalReadoutInstrument1.FreezeValue = false;
			this.digitalReadoutInstrument1.Instrument = new EvroRia.Common.Qualifier(EvroRia.Common.QualifierTypes.Instrument, null, null);
			this.digitalReadoutInstrument1.Name = "digitalReadoutInstrument1";
			this.digitalReadoutInstrument1.UnitAlignment = System.Drawing.StringAlignment.Near;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.dialInstrument1);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// dialInstrument1
			// 
			this.dialInstrument1.AngleRange = 180D;
			this.dialInstrument1.AngleStart = -180D;
			resources.ApplyResources(this.dialInstrument1, "dialInstrument1");
			this.dialInstrument1.FreezeValue = false;
			this.dialInstrument1.Instrument = new EvroRia.Common.Qualifier(EvroRia.Common.QualifierTypes.Instrument, null, null);
			this.dialInstrument1.Name = "dialInstrument1";
			this.dialInstrument1.TitlePosition = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.LabelPosition.Top;
			this.dialInstrument1.UnitAlignment = System.Drawing.StringAlignment.Near;
			// 
			// UIClass
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.stopEngine);
			this.Name = "UIClass";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>Initializes a new instance of the UIClass class with neither Logic nor Properties.</summary>
		/// <param name="container">The Statement that contains this instance.</param>
		/// <param name="node">The node from the file that contains the serialization data.</param>
		public UIClass(StatementContainer container, XmlNode node)
			: base(container, node)
		{
			InitializeComponent();
		}

		/// <summary>Perform one-time configuration of the UI, or any necessary startup.</summary>
        public override void FirstDisplay()
        {
            // Both instruments show the same engine-speed qualifier. The handler is attached
            // before base.FirstDisplay and CheckEngineStatus, so their first update is not missed.
            digitalReadoutInstrument1.Instrument = dialInstrument1.Instrument = Settings.GetEngineSpeedQualifier(Connections.ActiveChannels);
			Logic.DataUpdated += Logic_DataUpdated;

			base.FirstDisplay();
            
            Logic.CheckEngineStatus();
		}

		private void Logic_DataUpdated(object sender, UpdateEventArgs e)
		{
            double engineSpeed = (double)e.Argument;
			// An engine speed of exactly -1 marks the engine as stopped. Any other value keeps the
			// prompt.
			this.stopEngine.Text = engineSpeed == -1 ? "Engine stopped" : "Please stop the engine";
		}

		/// <summary>Method called when the statement is complete.</summary>
		public override void OnEnd()
		{
			// Freezing keeps the last reading on screen once the step ends. Logic.OnEnd runs
			// before unsubscribing, so updates it raises still reach the label.
			digitalReadoutInstrument1.FreezeValue = true;
			dialInstrument1.FreezeValue = true;
			Logic.OnEnd();
			Logic.DataUpdated -= Logic_DataUpdated;

			base.OnEnd();
		}
	}
}
