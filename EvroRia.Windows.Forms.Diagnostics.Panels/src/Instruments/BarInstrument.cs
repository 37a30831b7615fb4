using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using EvroRia.Common;
using System.ComponentModel.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	/// <summary>
	/// Instrument representing a bar control, with a digital readout.
	/// </summary>
	public sealed partial class BarInstrument : AxisSingleInstrumentBase
	{

		#region Nested Types
		/// <summary>
		/// Used for refreshing the display after screen communications have completed.
		/// </summary>
		private delegate void RefreshDelegate();
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public BarInstrument()
		{
			InitializeComponent();
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets whether to show the border around the object.
		/// </summary>
		[Description("Show a border?")]
		[Category("Appearance")]
		[DefaultValue(true)]
		public bool ShowBorder
		{
			get
			{
				// Reports true only when the bar, the readout and this control all show a border.
				return barControl1.ShowBorder && digitalReadoutInstrumentValue.ShowBorder && base.ShowBorder;
			}
			set
			{
				barControl1.ShowBorder = value;
				digitalReadoutInstrumentValue.ShowBorder = value;
				base.ShowBorder = value;
			}
		}

		/// <summary>
		/// The <c>DigitalReadoutInstrument</c> is the base for this instruments functionality,
		/// pass any events that this base instrument receives on up.
		/// </summary>
		public event EventHandler RepresentedStateChanged
		{
			// Subscriptions are stored on the inner readout, so the readout's state changes reach
			// these handlers directly.
			add
			{
				digitalReadoutInstrumentValue.RepresentedStateChanged += value;
			}
			remove
			{
				digitalReadoutInstrumentValue.RepresentedStateChanged -= value;
			}
		}

		/// <summary>
		/// Gets the represented state of this instrument.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ValueState RepresentedState
		{
			get
			{ return digitalReadoutInstrumentValue.RepresentedState; }
		}
		#region Public properties

		/// <summary>
		/// Gets or sets whether to show the major ticks on the bar instrument.
		/// </summary>
		[Description("Show major tick marks?")]
		[DefaultValue(true)]
		[Category("Appearance")]
		public bool ShowMajorTicks
		{
			get
			{
				return barControl1.ShowMajorTicks;
			}

			set
			{
				barControl1.ShowMajorTicks = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the minor ticks on the bar instrument.
		/// </summary>
		[DefaultValue(true)]
		[Category("Appearance")]
		[Description("Show minor tick marks?")]
		public bool ShowMinorTicks
		{
			get
			{
				return barControl1.ShowMinorTicks;
			}
			set
			{
				barControl1.ShowMinorTicks = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the tick labels on the bar instrument.
		/// </summary>
		[Description("Show tick labels?")]
		[Category("Appearance")]
		[DefaultValue(true)]
		public bool ShowTickLabels
		{
			get
			{
				return barControl1.ShowTickLabels;
			}
			set
			{
				barControl1.ShowTickLabels = value;
			}
		}

		/// <summary>
		/// Gets or sets the orientation of the bar control.
		/// </summary>
		[DefaultValue(BarControl.ControlOrientation.Horizontal)]
		[Category("Appearance")]
		[Description("Orientation of the bar control.")]
		public BarControl.ControlOrientation BarOrientation
		{
			get
			{
				return barControl1.Orientation;
			}
			set
			{
				barControl1.Orientation = value;
				// Orientation decides which table cell holds the readout, so the layout must be
				// rebuilt.
				UpdateLayout();
			}
		}

		/// <summary>
		/// Gets or sets the style of the bar control.
		/// </summary>
		[Description("Style of the bar control.")]
		[Category("Appearance")]
		[DefaultValue(BarControl.ControlStyle.Bar)]
		public BarControl.ControlStyle BarStyle
		{
			get
			{
				return barControl1.Style;
			}
			set
			{
				barControl1.Style = value;
			}
		}
		#endregion

		#endregion

		#region Protected properties

		[Description("The group to which this control belongs that co-operates when choosing digital readout font size")]
		[Category("Appearance")]
		[TypeConverter(typeof(FontGroupConverter))]
		public string FontGroup
        {
			//invoke through to the digital readout instrument in the control
			get
            {
				return digitalReadoutInstrumentValue.FontGroup;
            }
			set
            {
				digitalReadoutInstrumentValue.FontGroup = value;
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Event handler.
        /// </summary>
        protected override void UpdateLayout()
		{
			bool showReadout = ShowValueReadout;

			// The readout is always removed first and re-added only when shown. When hidden, its
			// column or row is sized to 0%.
			tableLayoutPanel.Controls.Remove(digitalReadoutInstrumentValue);

			switch(BarOrientation)
			{
				case BarControl.ControlOrientation.Horizontal:
					// In horizontal mode the readout sits left of the bar in column 0, with a
					// 25/75 width split.
					digitalReadoutInstrumentValue.Alignment = StringAlignment.Far;
					if (showReadout)
					{
						tableLayoutPanel.Controls.Add(digitalReadoutInstrumentValue, 0, 0);
					}

					tableLayoutPanel.ColumnStyles[0].SizeType = SizeType.Percent;
					tableLayoutPanel.ColumnStyles[1].SizeType = SizeType.Percent;
					tableLayoutPanel.ColumnStyles[0].Width = (showReadout ? 25 : 0);
					tableLayoutPanel.ColumnStyles[1].Width = (showReadout ? 75 : 100);
					tableLayoutPanel.RowStyles[0].SizeType = SizeType.Percent;
					tableLayoutPanel.RowStyles[0].Height = 100;
					tableLayoutPanel.RowStyles[1].SizeType = SizeType.AutoSize;
				break;

				// In vertical mode the readout sits under the bar in row 1, with a 16.67/83.33
				// height split (about 1:5).
				case BarControl.ControlOrientation.Vertical:
					digitalReadoutInstrumentValue.Alignment = StringAlignment.Center;
					if (showReadout)
					{
						tableLayoutPanel.Controls.Add(digitalReadoutInstrumentValue, 1, 1);
					}

					tableLayoutPanel.RowStyles[1].SizeType = SizeType.Percent;
					tableLayoutPanel.RowStyles[0].SizeType = SizeType.Percent;
					tableLayoutPanel.RowStyles[1].Height = (showReadout ? 16.67F : 0.0F);
					tableLayoutPanel.RowStyles[0].Height = (showReadout ? 83.33F : 100F);
					tableLayoutPanel.ColumnStyles[0].SizeType = SizeType.AutoSize;
					tableLayoutPanel.ColumnStyles[1].SizeType = SizeType.Percent;
					tableLayoutPanel.ColumnStyles[1].Width = 100;
				break;
			}
			
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Event handler.
		/// </summary>
		/// <param name="e">Event Arguments.</param>
		///
		protected override void OnLoad(EventArgs e)
		{
			// Layout and gradient are applied after the base load, once the designer properties
			// are in place.
			base.OnLoad(e);
			UpdateLayout();
			UpdateGradient();
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		protected override void OnFreezeValueChanged()
		{
			// Guards calls that can arrive before InitializeComponent has created the readout.
			if (digitalReadoutInstrumentValue != null)
			{
				digitalReadoutInstrumentValue.FreezeValue = FreezeValue;
			}
			base.OnFreezeValueChanged();
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		protected override void OnDataItemChanged()
		{
			if (digitalReadoutInstrumentValue != null)
			{
				digitalReadoutInstrumentValue.Instrument = Instrument;
			}
			base.OnDataItemChanged();
		}

        /// <summary>
        /// Event handler.
        /// </summary>
        protected override void OnQualifierChanged()
		{
			digitalReadoutInstrumentValue.Instrument = Instrument;
			base.OnQualifierChanged();
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		/// <param name="range">The axis range in display units.</param>
		/// 
		protected override void SetAxisRange(AxisRange range)
		{
			barControl1.Range = range;
		}

        /// <summary>
        /// Event handler.
        /// </summary>
        /// <param name="value">The new value of the control.</param>
        protected override void SetCurrentValue(double? value)
		{
			// The value arrives already custom-scaled by the base class.
			barControl1.CurrentValue = value;
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		/// <param name="value">The new value of the control's precision.</param>
		protected override void SetPrecision(int value)
		{
			barControl1.DefaultPrecision = value;
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		/// <param name="gradient">The gradient to apply, in display units.</param>
		protected override void SetGradient(Gradient gradient)
		{
			// The bar and the readout share one gradient, so both work from the same band
			// boundaries.
			barControl1.SetGradient(gradient);
			digitalReadoutInstrumentValue.Gradient = gradient;
		}
		#endregion
	}
}
