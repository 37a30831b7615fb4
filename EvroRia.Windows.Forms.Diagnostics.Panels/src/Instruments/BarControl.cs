using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	/// <summary>
	/// A customized bar control, supporting vertical or horizontal orientation.
	/// </summary>
	public class BarControl : UserControl
	{
		#region Nested types

		/// <summary>
		/// Defines constants for managing the layout dirty state.
		/// </summary>
		[Flags]
		private enum DirtyFlags
		{
			/// <summary>
			/// The layout is up to date.
			/// </summary>
			None = 0,
			/// <summary>
			/// The current value indicators are out of date.
			/// </summary>
			CurrentValue = 0x0001,
			/// <summary>
			/// The axis is out of date.
			/// </summary>
			AxisLayout = 0x0002,
			/// <summary>
			/// Everything needs updating.
			/// </summary>
			All = 0xFFFF
		}

		/// <summary>
		/// Control orientation.
		/// </summary>
		public enum ControlOrientation
		{
			/// <summary>
			/// /// Instrument with a bar oriented horizontally.
			/// </summary>
			Horizontal = 0,
			/// <summary>
			/// Instrument with a bar oriented vertically.
			/// </summary>
			Vertical = 1
		}

		/// <summary>
		/// Control style.
		/// </summary>
		public enum ControlStyle
		{
			/// <summary>
			/// Display a large bar beside the axis.
			/// </summary>
			Bar = 0,
			/// <summary>
			/// Display a  thin elongated "thermometer" with a bolder element at the lower end.
			/// </summary>
			Thermometer = 1
		}
		#endregion

		#region Field Members

		#region Private fields

		private BarAxisControl axis;
		private BarIndicator barIndicator;
		private AxisRange range = new AxisRange(0, 0);
		private int defaultPrecision;
		private double? currentValue;
		/// <summary>
		/// Everything starts dirty so the first paint computes the axis and the indicator.
		/// </summary>
		private DirtyFlags layoutDirty = DirtyFlags.All;
		private ControlOrientation orientation;
		private ControlStyle style;
		private Gradient gradient = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion

		#region Private fields - corresponding public properties


		private bool showBorder = true;
		private bool showMajorTicks = true;
		private bool showMinorTicks = true;
		private bool showTickLabels = true;
		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public BarControl()
		{
			InitializeComponent();
			SetStyle(ControlStyles.ResizeRedraw, true);
			// Double buffering together with AllPaintingInWmPaint lets each frame be drawn
			// off-screen in one pass. Selectable false keeps the control out of focus and tab
			// order.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.Selectable, false);

			// The global provider holds a reference to this control until Dispose unsubscribes.
			// Unsubscribing with a new delegate works because delegates compare equal by target
			// and method.
			ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler(ThemeChanged);

			axis = new BarAxisControl();
			barIndicator = new BarIndicator();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Call this when the width of the control changes.
		/// </summary>
		/// <param name="graphics">The graphics context in use.</param>
		/// <param name="orientation">The current orientation of the control.</param>
		private void RecalculateLayout(System.Drawing.Graphics graphics, ControlOrientation orientation)
		{
			// The axis is laid out first because the indicator is positioned from it. When the
			// axis layout changes, the indicator is marked dirty too.
			if (IsDirty(DirtyFlags.AxisLayout))
			{
				int calculatedPrecision = EstimatePrecision();
				// A missing minimum or maximum is treated as 0.
				if (axis.RecalculateLayout(range.Minimum == null ? 0:range.Minimum.Value,range.Maximum == null ? 0 : range.Maximum.Value, calculatedPrecision, ActiveTheme, graphics, ClientRectangle, orientation, style))
				{
					MarkDirty(DirtyFlags.CurrentValue);
				}
				MarkClean(DirtyFlags.AxisLayout);
			}

			if (IsDirty(DirtyFlags.CurrentValue))
			{
				barIndicator.RecalculateLayout(currentValue, axis, orientation);
				MarkClean(DirtyFlags.CurrentValue);
			}
		}

		/// <summary>
		/// Mark this class as dirty.
		/// </summary>
		/// <param name="flags">Determines the aspect of the helper class to be marked as dirty.</param>
		private void MarkDirty(DirtyFlags flags)
		{
			// Layout is not computed here; it is deferred to the next OnPaint, which clears the
			// flags.
			layoutDirty |= flags;
			Invalidate();
		}

		/// <summary>
		/// Mark this class as clean.
		/// </summary>
		/// <param name="flags">Determines the aspect pf the helper class to be marked as clean.</param>
		private void MarkClean(DirtyFlags flags)
		{
			layoutDirty &= ~flags;
		}

		/// <summary>
		/// Determines if this class is dirty or not.
		/// </summary>
		/// <param name="flags">The argument used to determine if a part of this class is dirty.</param>
		/// <returns>Truth value of whether the class is dirty or not.</returns>
		private bool IsDirty(DirtyFlags flags)
		{
			return (layoutDirty & flags) > 0;
		}

		/// <summary>
		/// Gets the active theme.
		/// </summary>
		private static ThemeDefinition ActiveTheme
		{
			get
			{
				return ThemeProvider.GlobalInstance.ActiveTheme;
			}
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Manually set the precision of the instrument.
		/// </summary>
		/// <remarks>
		/// This is used for calculated axis markers and value labels.
		/// </remarks>
		public int DefaultPrecision
		{
			get
			{
				return defaultPrecision;
			}
			set
			{
				if (defaultPrecision != value)
				{
					defaultPrecision = value;

					// Precision affects both the axis labels and the indicator, so everything is
					// marked dirty.
					MarkDirty(DirtyFlags.All);
				}
			}
		}

		/// <summary>
		/// Manually set the range of the control.&#13;
		/// </summary>
		public AxisRange Range
		{
			get
			{
				return range;
			}
			set
			{
				if (range != value)
				{
					range = value;
					MarkDirty(DirtyFlags.All);
				}
			}
		}

		/// <summary>
		/// Manually set the current value of the control.
		/// </summary>
		public double? CurrentValue
		{
			get
			{
				return currentValue;
			}
			set
			{
				if (currentValue != value)
				{
					currentValue = value;
					// A value change only repositions the indicator and leaves the axis layout
					// alone.
					MarkDirty(DirtyFlags.CurrentValue);
				}
			}
		}

		/// <summary>
		/// Horizontal or Vertical orientation.
		/// </summary>
		[Description("Horizontal or Vertical orientation")]
		[DefaultValue(ControlOrientation.Horizontal)]
		[Category("Appearance")]
		public ControlOrientation Orientation
		{
			get
			{
				return orientation;
			}
			set
			{
				orientation = value;
				MarkDirty(DirtyFlags.All);
			}
		}

		/// <summary>
		/// Bar or thermometer Style.&#13;
		/// </summary>
		[DefaultValue(ControlStyle.Bar)]
		[Category("Appearance")]
		[Description("Bar or thermometer Syle")]
		public ControlStyle Style
		{
			get
			{
				return style;
			}
			set
			{
				style = value;
				MarkDirty(DirtyFlags.All);
			}
		}

		/// <summary>
		/// Gets or sets whether to show the border around the object.
		/// </summary>
		[DefaultValue(true)]
		[Description("Show a border?")]
		[Category("Appearance")]
		public bool ShowBorder
		{
			get
			{
				return showBorder;
			}
			set
			{
				showBorder = value;
				MarkDirty(DirtyFlags.All);
			}
		}

		/// <summary>
		/// Gets or sets whether to show the major ticks on the object.
		/// </summary>
		[DefaultValue(true)]
		[Category("Appearance")]
		[Description("Show major tick marks?")]
		public bool ShowMajorTicks
		{
			get
			{
				return showMajorTicks;
			}
			set
			{
				showMajorTicks = value;
				// Tick options only affect the axis. The indicator follows only if the axis
				// reports a changed layout.
				MarkDirty(DirtyFlags.AxisLayout);
			}
		}

		/// <summary>
		/// Gets or sets whether to show the minor ticks on the object.
		/// </summary>
		[DefaultValue(true)]
		[Description("Show minor tick marks?")]
		[Category("Appearance")]
		public bool ShowMinorTicks
		{
			get
			{
				return showMinorTicks;
			}
			set
			{
				showMinorTicks = value;
				MarkDirty(DirtyFlags.AxisLayout);
			}
		}

		/// <summary>
		/// Gets or sets whether to show the tick labels on the object.
		/// </summary>
		[Description("Show tick labels?")]
		[Category("Appearance")]
		[DefaultValue(true)]
		public bool ShowTickLabels
		{
			get
			{
				return showTickLabels;
			}
			set
			{
				showTickLabels = value;
				MarkDirty(DirtyFlags.AxisLayout);
			}
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// Event handler.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Painting is skipped for a zero-sized client area, and the dirty flags stay set until
			// a real paint.
			if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
			{
				return;
			}

			Graphics g = e.Graphics;

			g.ResetTransform();
			RecalculateLayout(g, orientation);

			// Draw the bar control background, NOT the background of the instrument.
			ActiveTheme.DrawBackground(g, ClientRectangle, ActiveTheme.BackgroundColor, showBorder);

			//Draw tick marks.
			if (axis.TickMarkRect.Width > 0 && axis.TickMarkRect.Height > 0)
			{
				// A LinearGradientBrush cannot be built on a zero-width or zero-height rectangle,
				// hence the size check above.
				using (Brush b = new LinearGradientBrush(axis.TickMarkRect,
														ActiveTheme.GraphGradientTop,
														ActiveTheme.GraphGradientBottom,
														(orientation == ControlOrientation.Horizontal) ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal))
				{
					g.FillRectangle(b, axis.TickMarkRect);
				}
			}

			//Draw gradient
			if (gradient != null && !gradient.IsEmpty && Range.HasValue && Range.Range > 0)
			{
				for (int i = 0; i < gradient.Cells.Count; i++)
				{
					GradientCell cell = gradient.Cells[i];
					if (cell.IsValid)
					{
						// A cell runs from its lower boundary to the next cell's lower boundary.
						// The first open-ended cell (MinValue) starts at the range minimum, and
						// the last cell ends at the range maximum. For example, range 0..100 with
						// cells at MinValue, 60 and 90 gives bands 0-60, 60-90 and 90-100. On a
						// 200-pixel-wide tick area, the middle band starts at left+120 and is 60
						// wide.
						double lowerBoundary = (cell.LowerBoundary == double.MinValue ? Range.Minimum.Value : cell.LowerBoundary);
						double upperBoundary = (i >= gradient.Cells.Count - 1 ? Range.Maximum.Value : gradient.Cells[i + 1].LowerBoundary);

						RectangleF gradientRect = axis.TickMarkRect;

						double lowerPoint = (lowerBoundary - range.Minimum.Value) / Range.Range;
						double upperPoint = (upperBoundary - range.Minimum.Value) / Range.Range;

						switch (orientation)
						{
							case ControlOrientation.Horizontal:
								gradientRect.X = gradientRect.Left + (int)(gradientRect.Width * lowerPoint);
								gradientRect.Width = (int)(gradientRect.Width * (upperPoint - lowerPoint));
								break;
							case ControlOrientation.Vertical:
								// The vertical axis grows upward, so the band's top is measured
								// from the bottom using its upper point.
								gradientRect.Y = gradientRect.Bottom - (int)(gradientRect.Height * upperPoint);
								gradientRect.Height = (int)(gradientRect.Height * (upperPoint - lowerPoint));
								break;
						}
						// Alpha 64 of 255 keeps the bands translucent over the tick area.
						using (Brush b = new SolidBrush(Color.FromArgb(64, ActiveTheme.GetStateBackColor(cell.State))))
						{
							g.FillRectangle(b, gradientRect);
						}
					}
				}
			}

			// Paint order is background, tick area, bands, indicator, axis, then the no-data
			// overlay on top of everything.
			barIndicator.Paint(g, ActiveTheme);

			if (axis.Visible)
			{
				axis.Paint(
					g,
					ActiveTheme,
					orientation,
					style,
					showMajorTicks,
					ShowMinorTicks,
					ShowTickLabels);
			}

			//Draw the NODATA indicator.
			g.ResetTransform();
			// No-data is drawn when the value is null outside design mode. It is also drawn, even
			// in design mode, when the gradient's qualifier is invalid.
			if ((!SapiManager.GlobalInstance.DesignMode && currentValue == null) || (gradient != null && !gradient.Qualifier.IsValid))
			{
				ActiveTheme.DrawNoDataState(g, this.ClientRectangle);
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Invalidates the control on a theme change event.
		/// </summary>
		private void ThemeChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Estimates the precision of the axis marker values.
		/// </summary>
		/// <remarks>
		/// This calculation tends to work for most "normal" values.  You may want to set this manually or disable the axis markers altogether if you experience weird values.
		/// </remarks>
		/// <returns>The precision of the axis marker values.</returns>
		private int EstimatePrecision()
		{
			// Precision is derived from axis units per pixel. For example, a range of 100 across
			// 200 pixels gives 0.5 per pixel, and its order of magnitude sets the digits. The
			// result is clamped to 0..15 and never falls below DefaultPrecision.
			int precision = 0;
			double pixelCount;
			if (orientation == ControlOrientation.Horizontal)
			{
				pixelCount = (double)ClientRectangle.Width;
			}
			else
			{
				pixelCount = (double)ClientRectangle.Height;
			}

			double rangeVal = range.Range;
			// An empty range skips the estimate and yields 0 digits.
			if (rangeVal == 0)
			{
				precision = 0;
			}
			else
			{
				double valInPixels = rangeVal / pixelCount;
				precision = BarAxisControl.EstimateOrderOfMagnitude(valInPixels);
			}

			if (precision < 0)
			{
				precision = 0;
			}
			else if (precision > 15)
			{
				precision = 15;
			}

			return Math.Max(defaultPrecision, precision);
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// provide the gradient to this view, the underlying model presentation child will do the updates
		/// The gradient values will need to conform to the expect underlying Unit for this instrument.
		/// </summary>
		/// <param name="gradient">The gradient.</param>
		internal void SetGradient(Gradient gradient)
        {
			// This neither marks the control dirty nor invalidates it, so the new gradient appears
			// at the next paint.
			this.gradient = gradient;
        }
		#endregion

		#region Overrides
		/// <summary>
		/// Event handler for size changes to the control.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnSizeChanged(EventArgs e)
		{
			// A new size changes both the axis layout and the estimated precision, so everything
			// is recalculated.
			MarkDirty(DirtyFlags.All);
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// Event handler for the disposal of the instrument.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Without unsubscribing, the global theme provider would keep this control alive
				// and keep invalidating it after disposal.
				ThemeProvider.GlobalInstance.ThemeChanged -= new EventHandler(ThemeChanged);
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code
		#region Methods

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarControl));
			SuspendLayout();
			// 
			// BarControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Name = "BarControl";
			ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
