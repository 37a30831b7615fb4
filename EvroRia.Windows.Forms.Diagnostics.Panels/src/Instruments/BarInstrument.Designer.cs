using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	partial class BarInstrument
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private BarControl barControl1;
		private DigitalReadoutInstrument digitalReadoutInstrumentValue;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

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

		#region Component Designer generated code

		#region Methods

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarInstrument));
			this.barControl1 = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.BarControl();
			this.digitalReadoutInstrumentValue = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DigitalReadoutInstrument();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// barControl1
			// 
			this.barControl1.BackColor = System.Drawing.SystemColors.Window;
			this.barControl1.CurrentValue = null;
			this.barControl1.DefaultPrecision = 0;
			resources.ApplyResources(this.barControl1, "barControl1");
			this.barControl1.Name = "barControl1";
			this.barControl1.Range = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.AxisRange(0, 0);
			this.barControl1.TabStop = false;
			// 
			// digitalReadoutInstrumentValue
			// 
			this.digitalReadoutInstrumentValue.Alignment = System.Drawing.StringAlignment.Center;
			resources.ApplyResources(this.digitalReadoutInstrumentValue, "digitalReadoutInstrumentValue");
			this.digitalReadoutInstrumentValue.FreezeValue = false;
			this.digitalReadoutInstrumentValue.Instrument = new EvroRia.Common.Qualifier(EvroRia.Common.QualifierTypes.Instrument, null, null);
			this.digitalReadoutInstrumentValue.Name = "digitalReadoutInstrumentValue";
			this.digitalReadoutInstrumentValue.TitleOrientation = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label.TextOrientation.Vertical;
			this.digitalReadoutInstrumentValue.TitlePosition = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.LabelPosition.None;
			this.digitalReadoutInstrumentValue.UnitAlignment = System.Drawing.StringAlignment.Near;
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.barControl1, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.digitalReadoutInstrumentValue, 0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// BarInstrument
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "BarInstrument";
			resources.ApplyResources(this, "$this");
			this.Controls.SetChildIndex(this.tableLayoutPanel, 0);
			this.tableLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#endregion
    }
}
