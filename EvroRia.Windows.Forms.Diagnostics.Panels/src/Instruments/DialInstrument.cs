using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// The DialInstrument displays a value within its range on an analog dial with or without a digital readout.
    /// </summary>
	/// <remarks>See ColorRangedInstrument for a DialInstrument with color ranges.</remarks>
    public sealed class DialInstrument : AxisSingleInstrumentBase
    {
        #region private fields

        /// <summary>
        /// Matches the DefaultValue attribute; since the setter relayouts only on change, OnLoad
        /// applies the layout for this default.
        /// </summary>
        Orientation orientation = Orientation.Vertical;
		private System.ComponentModel.IContainer components;
		private DialControl dial;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private DigitalReadoutInstrument digitalReadoutInstrumentValue;

		#endregion

        /// <summary>
        /// Designer-generated. The dial starts with range (0, 0) and no deflection until values are
        /// set; resources then override size and layout.
        /// </summary>
        private void InitializeComponent()
        {
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialInstrument));
        	this.dial = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialControl();
        	this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
        	this.digitalReadoutInstrumentValue = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DigitalReadoutInstrument();
        	this.tableLayoutPanel.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// dial
        	// 
        	this.dial.AngleRange = 90;
        	this.dial.AngleStart = -90;
        	this.dial.BackColor = System.Drawing.SystemColors.Control;
        	this.dial.DefaultPrecision = 0;
        	this.dial.DeflectionValue = null;
        	resources.ApplyResources(this.dial, "dial");
        	this.dial.ForeColor = System.Drawing.Color.Black;
        	this.dial.Name = "dial";
        	this.dial.Range = new Diagnostics.Panels.Instruments.AxisRange(0, 0);
        	// 
        	// tableLayoutPanel
        	// 
        	resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			
			this.tableLayoutPanel.Controls.Add(this.dial, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.digitalReadoutInstrumentValue, 1, 1);
        	this.tableLayoutPanel.Name = "tableLayoutPanel";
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
        	// DialInstrument
        	// 
        	this.Controls.Add(this.tableLayoutPanel);
        	this.Name = "DialInstrument";
        	resources.ApplyResources(this, "$this");
        	this.Controls.SetChildIndex(this.tableLayoutPanel, 0);
        	this.tableLayoutPanel.ResumeLayout(false);
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }

        #region public properties

        /// <summary>
        /// Show the gradient picture.
        /// </summary>
        [Category("Appearance"), Description("Show the gradient picture."), DefaultValue(false)]
        public bool ShowImage
        {
            get { return digitalReadoutInstrumentValue.ShowImage; }
            set { digitalReadoutInstrumentValue.ShowImage = value; }
        }

        /// <summary>
        /// Show a border?
        /// </summary>
        [Category("Appearance"), Description("Show a border?"), DefaultValue (true)] 
		public new bool ShowBorder
        {
            // True only when the dial, the readout and the base all show a border; a mixed state
            // reads false.
            get { return dial.ShowBorder && digitalReadoutInstrumentValue.ShowBorder && base.ShowBorder; }
            set 
            {
                dial.ShowBorder = value;
                digitalReadoutInstrumentValue.ShowBorder = value;
                base.ShowBorder = value;
            }
        }

        /// <summary>
        /// Start angle of the meter.
        /// </summary>
        [Category("Appearance"), Description("Start angle of the meter."), DefaultValue (-90.0)] 
		public double AngleStart
        {
            get { return dial.AngleStart; }
            set { dial.AngleStart = value; }
        }

        /// <summary>
        /// Sweep angle of the meter.
        /// </summary>
        [Category("Appearance"), Description("Sweep angle of the meter."), DefaultValue (90.0)] 
		public double AngleRange
        {
            get { return dial.AngleRange; }
            set { dial.AngleRange = value; }
        }

        /// <summary>
		/// The Angle Location of the unit display within the dial. Only set if units are to be displayed within the dial itself. UnitLocationPercent
        /// must also be set. Set to null if no units are to be displayed within the dial. 
        /// </summary>
		[Category("Appearance"), Description("The Angle Location of the unit display within the dial. Only set if units are to be displayed within the dial itself. UnitLocationPercent must also be set. Set to null if no units are to be displayed within the dial. "), DefaultValue((string)null)]
        public double? UnitLocationAngle
        {
            get { return dial.UnitLocationAngle; }
            set { dial.UnitLocationAngle = value; }
        }

        /// <summary>
        /// The Percent Location of the unit display within the dial, i.e. how far out into the diameter the unit display is. UnitLocationAngle
        /// must also be set. Set to null if no units are to be displayed within the dial. 
        /// </summary>
        [Category("Appearance"), Description("The Percent Location of the unit display within the dial, i.e. how far out into the diameter the unit display is. UnitLocationAngle must also be set. Set to null if no units are to be displayed within the dial. "), DefaultValue((string)null)]
        public double? UnitLocationPercent
        {
            get { return dial.UnitLocationPercent; }
            set { dial.UnitLocationPercent = value; }
        }

        /// <summary>
        /// Defines if a shaded background is shown for the dial.
        /// </summary>
        [Category("Appearance"), Description("Defines if a shaded background is shown for the dial."), DefaultValue(true)]
        public bool ShowShadedBackground
        {
            get { return dial.ShowShadedBackground; }
            set { dial.ShowShadedBackground = value; }
        }

		/// <summary>
		/// Orientation of the dial control.
		/// </summary>
		[Category("Appearance"), Description("Orientation of the dial control."), DefaultValue (typeof (Orientation), "Vertical")] 
		public Orientation Orientation
		{
			get { return this.orientation; }
			set 
			{ 
				if (this.orientation != value)
				{
					this.orientation = value;
					UpdateLayout ();
				}
			}
		}

		/// <summary>
		/// The group to which this control belongs that co-operates when choosing digital readout font size
		/// </summary>
		[Description ("The group to which this control belongs that co-operates when choosing digital readout font size"), Category ("Appearance"), TypeConverter (typeof (FontGroupConverter))] 
		public new string FontGroup
		{
			get { return digitalReadoutInstrumentValue.FontGroup; }
			set { digitalReadoutInstrumentValue.FontGroup = value; }
		}

		/// <summary>
		/// Event fired whenever the represented state has been changed
		/// </summary>		
		public event EventHandler RepresentedStateChanged
        {
			// Handlers are stored on the readout's event, not on this control.
			add { digitalReadoutInstrumentValue.RepresentedStateChanged += value; }
			remove { digitalReadoutInstrumentValue.RepresentedStateChanged -= value; }
        }

        /// <summary>
		/// Get the current represented state
        /// </summary>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)] 
		public ValueState RepresentedState
        {
			// State comes from the readout, so it follows the FreezeValue and Instrument forwarded
			// to it below.
			get { return digitalReadoutInstrumentValue.RepresentedState; }
        }
        #endregion

        /// <summary>
		/// Create an instance of the Dial Instrument. Set properties using the designer or code.
        /// </summary>
        public DialInstrument()
        {
            InitializeComponent();
        }

		#region overrides

		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad(e);
			// Run at load because property setters only relayout on change, and the default
			// orientation never triggers one.
			UpdateLayout ();
			UpdateGradient ();
		}

		protected override void UpdateLayout ()
		{
			bool showText = ShowValueReadout;

			// always remove it

			this.tableLayoutPanel.Controls.Remove (this.digitalReadoutInstrumentValue);

			switch (Orientation)
			{
				case Orientation.Horizontal:

					if (showText == true)
					{
						this.tableLayoutPanel.Controls.Add (this.digitalReadoutInstrumentValue, 0, 0);
					}

					// These indices assume the panel has at least two columns and two rows from
					// resources; fewer would throw.
					this.tableLayoutPanel.ColumnStyles [0].SizeType = SizeType.Percent;
					// Horizontal puts the readout left of the dial at 25/75; a hidden readout gets
					// 0 so the dial fills the width.
					this.tableLayoutPanel.ColumnStyles [0].Width = showText ? 25 : 0;

					this.tableLayoutPanel.ColumnStyles [1].SizeType = SizeType.Percent;
					this.tableLayoutPanel.ColumnStyles [1].Width = showText ? 75 : 100;

					this.tableLayoutPanel.RowStyles [0].SizeType = SizeType.Percent;
					this.tableLayoutPanel.RowStyles [0].Height = 100;

					// shrink to fit
					this.tableLayoutPanel.RowStyles [1].SizeType = SizeType.AutoSize;



					break;

				case System.Windows.Forms.Orientation.Vertical:

					// Vertical puts the readout under the dial, splitting height about one third
					// to two thirds; column 0 is empty and autosizes away.
					if (this.ShowValueReadout)
					{
						this.tableLayoutPanel.Controls.Add (this.digitalReadoutInstrumentValue, 1, 1);
					}

					this.tableLayoutPanel.RowStyles [1].SizeType = SizeType.Percent;
					this.tableLayoutPanel.RowStyles [1].Height = showText ? 33.33f : 0;

					this.tableLayoutPanel.RowStyles [0].SizeType = SizeType.Percent;
					this.tableLayoutPanel.RowStyles [0].Height = showText ? 66.66f : 100;

					this.tableLayoutPanel.ColumnStyles [0].SizeType = SizeType.AutoSize;
					this.tableLayoutPanel.ColumnStyles [1].SizeType = SizeType.Percent;
					this.tableLayoutPanel.ColumnStyles [1].Width = 100;

					break;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the Control and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        protected override void SetAxisRange(AxisRange range)
        {
            dial.Range = range;       
        }

        protected override void SetCurrentValue(double? value)
        {
            // A null value is passed on as no deflection.
            dial.DeflectionValue = value;
        }

		protected override void SetPrecision (int value)
		{
			dial.DefaultPrecision = value;
		}

		protected override void SetGradient(Gradient gradient)
		{
			// Both parts get the same gradient so the dial and readout colours agree.
			this.dial.SetGradient (gradient);		
			this.digitalReadoutInstrumentValue.Gradient = gradient;
		}

		protected override void OnFreezeValueChanged ()
		{
			// The readout is created in InitializeComponent, so it is null if this runs before
			// that.
			if (this.digitalReadoutInstrumentValue != null)
			{
				digitalReadoutInstrumentValue.FreezeValue = this.FreezeValue;
			}

			base.OnFreezeValueChanged ();
		}

		protected override void OnDataItemChanged ()
		{
			if (this.digitalReadoutInstrumentValue != null)
			{
				// The readout gets the same Instrument so its value and represented state track
				// this instrument.
				this.digitalReadoutInstrumentValue.Instrument = this.Instrument;
			}

			base.OnDataItemChanged ();
		}

		protected override void OnQualifierChanged ()
		{
			digitalReadoutInstrumentValue.Instrument = this.Instrument;
			base.OnQualifierChanged ();
		}
		
		#endregion
	}
}
