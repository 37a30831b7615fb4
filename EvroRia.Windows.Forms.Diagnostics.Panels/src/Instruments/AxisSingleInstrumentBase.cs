using System.ComponentModel;
using System.Drawing.Design;
using System;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{

	/// <summary>
	/// Base class for instruments that show a single value, along an axis.
	/// </summary>
	public class AxisSingleInstrumentBase : SingleInstrumentBase
	{

		#region Private fields

		private AxisRange axisRange;
		private Gradient gradient = new Gradient();
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public AxisSingleInstrumentBase()
		{
			InitializeComponent();
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the gradient to be displayed on the instrument.
		/// </summary>
		[Category("Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue(typeof(Gradient), "(Default)")]
		[Description("Set the gradient for the control")]
		[Editor(typeof(GradientEditor), typeof(UITypeEditor))]
		public Gradient Gradient
		{
			get
			{
				return gradient;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value", "Cannot provide a null gradient.");
				}
				gradient = value;
				// Keeps the gradient's qualifier in step with this instrument. OnQualifierChanged
				// does the same when the instrument changes later.
				gradient.Qualifier = Instrument;
				UpdateGradient();
			}
		}

		/// <summary>
		/// Can be set to provide a specific scaling factor for this instrument.  At runtime, raw signal
		/// value will be multiplied by the specified factor.  If no value is specified, the default
		/// scaling for the configured signal/units combination will be used. Both this an CustomOffset
		/// must be defined for a custom scaling to be applied.
		/// </summary>
		[Description("Set the custom scaling factor to be applied to values displayed in the control. Both this and CustomOffset must be defined for a custom scaling to be applied. ")]
		[Category("Appearance")]
		[DefaultValue(typeof(double?), null)]
		public double? CustomScalingFactor { get; set; }

		/// <summary>
		/// This value is added to the results of a CustomScalingFactor calculation to provide an adjusted scaling.
		/// If no value is specified, the default scaling for the configured signal/units combination will be used.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(double?), null)]
		[Description("Set the custom offset to be applied to values displayed in the control. Both this and CustomScalingFactor must be defined for a custom scaling to be applied. ")]
		public double? CustomOffset { get; set; }

		/// <summary>
		/// Gets or sets the preferred <see cref="EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.AxisRange"/>  for the instrument.&#13;
		/// Setting the range will override the default range provided by the configured signal.
		/// </summary>
		[Description("Specify a preferred range for the axis, overriding the range from the displayed instrument. The values are treated as being in the default units for the associated instrument and will be subject to unit conversion at runtime.")]
		[Localizable(false)]
		[Category("Appearance")]
		[DefaultValue(typeof(AxisRange), "")]
		public AxisRange PreferredAxisRange
		{
			get
			{
				return axisRange;
			}
			set
			{
				// Only a different range triggers a recalculation, so assigning the same range
				// again does no work.
				if (axisRange != value)
				{
					axisRange = value;
					UpdateAxisRange();
				}
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Called when the range of the axis needs to be set.&#13;
		/// Must be implemented by derived classes.
		/// </summary>
		/// <param name="range">The range to apply to the axis, in display units.</param>
		protected virtual void SetAxisRange(AxisRange range)
		{
			// These base methods throw, so every derived class must override all four.
			// UpdateAxisRange and UpdateInstrumentValue call them on the first data update.
			throw new NotImplementedException("Derived class must override this method.");
		}

		/// <summary>
		/// Event handler for painting of the gradient.
		/// Must be implemented by derived classes.
		/// </summary>
		/// <param name="gradient">The gradient to apply, in display units.</param>
		protected virtual void SetGradient(Gradient gradient)
		{
			throw new NotImplementedException("Derived class must override this method.");
		}

		/// <summary>
		/// Event handler called when the current value of the control needs to be set.
		/// Must be implemented by derived classes.
		/// </summary>
		/// <param name="value">The new, unconverted value of the control.</param>
		protected virtual void SetCurrentValue(double? value)
		{
			throw new NotImplementedException("Derived class must override this method.");
		}

		/// <summary>
		/// Event handler called when the precision of the control needs to be set.
		/// Must be implemented by derived classes.
		/// </summary>
		/// <param name="value">The new value of the control's precision.</param>
		protected virtual void SetPrecision(int value)
		{
			throw new NotImplementedException("Derived class must override this method.");
		}

		/// <summary>
		/// Refreshes the current limits for the display.&#13;
		/// Derived classes should call this method after any layout changes.
		/// </summary>
		protected void UpdateAxisRange()
		{
			// Precedence is the preferred range, then the data item's own axis limits, then an
			// empty range. The preferred range is taken to be in the instrument's default units,
			// so it is converted whenever a data item exists.
			AxisRange range; 
			if (axisRange.HasValue)
			{
				if (DataItem == null)
				{
					range = axisRange;
				}
				else
				{
					range = AxisRange.CreateConversion(this.axisRange,DataItem);
				}
			}
			else if (DataItem != null)
			{
				// A NaN limit falls back to 0. For example, a minimum of NaN and a maximum of 100
				// gives 0..100, and two NaN limits give 0..0.
				double? min = 0.0;
				if (!double.IsNaN(DataItem.AxisMinimum))
				{
					min = DataItem.AxisMinimum;
				}
				double? max = 0.0;
				if (!double.IsNaN(DataItem.AxisMaximum))
				{
					max = DataItem.AxisMaximum;
				}
				range = new AxisRange(min.Value, max.Value, DataItem.Units);
			}
			else
			{
				range = new AxisRange();
			}

			SetAxisRange(range);
		}

		/// <summary>
		/// Call this to refresh the gradient.
		/// </summary>
		/// <remarks>
		/// Call this after layout changes, after changes to the instrument,
		/// or after updates to the current value.
		/// </remarks>
		protected void UpdateGradient()
		{
			// A gradient set in the designer takes precedence over the data item's gradient.
			// Either one is converted into the data item's units. With no data item, the designer
			// gradient is passed on unconverted.
			Gradient newGradient = gradient;
			if (!gradient.IsEmpty && DataItem != null)
			{
				newGradient = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Gradient.CreateConversion(gradient,DataItem);
			}
			else if (DataItem != null && DataItem.Gradient != null)
			{
				newGradient = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Gradient.CreateConversion(DataItem.Gradient, DataItem);
			}
			SetGradient(newGradient);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Event handler.
		/// </summary>
		protected override void OnDataChanged()
		{
			UpdateInstrumentValue();
			base.OnDataChanged();
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		protected override void OnDataItemChanged()
		{
			UpdateInstrumentValue();
			base.OnDataItemChanged();
		}

		/// <summary>
		/// Event handler.
		/// </summary>
		protected override void OnQualifierChanged()
		{
			// The gradient is re-tagged before UpdateGradient so the rebuilt gradient starts from
			// a source that carries the new qualifier.
			gradient.Qualifier = Instrument;
			UpdateGradient();
			base.OnQualifierChanged();
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Called when the control needs to be updated.&#13;
		/// Derived classes should call this after changes to the instrument,
		/// or after updates to the current value.
		/// </summary>
		protected virtual void UpdateInstrumentValue()
		{
			// While frozen, nothing is refreshed: range, gradient, value and precision all keep
			// their last values.
			if (!FreezeValue)
			{
				//Controls should recalc their values every time the data changes.
				UpdateAxisRange();
				UpdateGradient();

				if (DataItem != null)
				{
					if (DataItem.Value != null)
					{
						double value = DataItem.ValueAsDouble(DataItem.Value);
						// Custom scaling applies only when both parts are set. For example, raw 10
						// with factor 2 and offset 5 displays 25. Only the value is scaled; the
						// axis range and gradient are not.
						if (CustomScalingFactor != null && CustomOffset != null)
						{
							value = (value * CustomScalingFactor.Value) + CustomOffset.Value;
						}
						SetCurrentValue(value);
					}
					else
					{
						// A missing value is passed on as null, which BarControl draws as the
						// no-data state outside design mode.
						SetCurrentValue(null);
					}
					
					SetPrecision(DataItem.Precision);					
				}
				else
				{
					// With no data item, the value is cleared and precision drops to 0.
					SetCurrentValue(null);
					SetPrecision(0);
				}
			}
		}
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Name = "AxisSingleInstrumentBase";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
