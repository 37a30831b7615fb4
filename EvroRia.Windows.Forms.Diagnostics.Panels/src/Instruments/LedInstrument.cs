using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms.Themed;
using System.Drawing.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	/// <summary>
	/// The LedInstrument displays an on/off value with a variable gradient LED.
	/// </summary>
	public class LedInstrument : SingleInstrumentBase
	{
		#region enums

		/// <summary>
		/// The shape of the instrument
		/// </summary>
		public enum Shape
		{
			Ellipse,
			Rectangle
		}

		#endregion

		#region private

		/// <summary>
		/// Never null: initialised here and the setter rejects null, which OnPaint and
		/// UpdateInstrumentValue rely on.
		/// </summary>
		private Gradient gradient = new Gradient ();
		private System.ComponentModel.IContainer components = null;
		private Shape shape = Shape.Ellipse;
		private ValueState representedState;

		#endregion

		#region public properties

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// The global theme provider holds a handler referencing this control; without removing
			// it the disposed control stays reachable and keeps receiving Invalidate calls.
			if (disposing)
			{
				//// unhook
				ThemeProvider.GlobalInstance.ThemeChanged -= new EventHandler (GlobalInstance_ThemeChanged);

				if (components != null)
				{
					components.Dispose ();
				}
			}
			base.Dispose (disposing);
		}

		private void InitializeComponent ()
		{
			this.components = new Container ();
			this.AutoScaleMode = AutoScaleMode.Font;
		}

		/// <summary>
		/// Create an instance of the LED Instrument.
		/// </summary>
		public LedInstrument ()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent ();

			// Double buffering with all painting in WM_PAINT and user paint avoids flicker;
			// ResizeRedraw repaints the whole shape on resize; not selectable keeps it out of
			// focus order.
			this.SetStyle (ControlStyles.ResizeRedraw, true);
			this.SetStyle (ControlStyles.DoubleBuffer, true);
			this.SetStyle (ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle (ControlStyles.UserPaint, true);
			this.SetStyle (ControlStyles.Selectable, false);
			// This instrument draws no title, so the title is turned off from the start.
			this.TitlePosition = LabelPosition.None;

			//// add a hook in case the theme changes
			ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler (GlobalInstance_ThemeChanged);
		}

		private void GlobalInstance_ThemeChanged (object sender, EventArgs e)
		{
			Invalidate ();
		}

		/// <summary>
		/// Gradient for the LEDInstrument.  Threshold definitions in the gradient will override the standard OnState and OffState.  If empty, the standard OnState and OffState are used.
		/// </summary>
		[Category ("Appearance")]
		[Description ("Set the gradient for the control")]
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
		[Editor(typeof(GradientEditor), typeof(UITypeEditor))]
		[DefaultValue(typeof(Gradient), "(Default)")]
		public Gradient Gradient
		{
			get { return gradient; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException ("value", "Cannot provide a null gradient.");
				}
				gradient = value;
				// The new gradient takes the current Instrument as qualifier so its thresholds
				// evaluate against the same source, then state is recomputed.
				gradient.Qualifier = Instrument;
				UpdateInstrumentValue ();
			}
		}

		/// <summary>
		/// The shape of the instrument: elliptical or rectangular.
		/// </summary>
		[Category ("Appearance")]
		[Description ("Defines the shape of the instrument")]
		[DefaultValue (typeof (Shape), "Ellipse")]
		public Shape ControlShape
		{
			get { return shape; }
			set
			{
				if (shape != value)
				{
					shape = value;
					// Called directly to rebuild the clipping Region for the new shape, since the
					// size itself has not changed.
					OnSizeChanged (new EventArgs ());
					this.Invalidate ();
				}
			}
		}

		/// <summary>
		/// Get the current represented state
		/// </summary>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public ValueState RepresentedState
		{
			get { return this.representedState; }
			set
			{
				// Repaints only on an actual state change.
				if (this.representedState != value)
				{
					this.representedState = value;
					this.Invalidate ();
				}
			}
		}

		#endregion

		#region overridden methods

		/// <summary>
		/// Raised when the instrument is data bound and received new data.  Updates instrument state then calls inherited OnDataChanged.
		/// </summary>
		protected override void OnDataChanged ()
		{
			// State is recomputed before the base handling runs.
			UpdateInstrumentValue ();
			base.OnDataChanged ();
		}

		/// <summary>
		/// Updates instrument state and then calls inherited OnLoad.
		/// </summary>
		protected override void OnLoad (EventArgs e)
		{
			// State is computed before the base load runs, so the first paint already has a state.
			UpdateInstrumentValue ();
			base.OnLoad (e);
		}

		/// <summary>
		/// Add the shape to the graphics path
		/// </summary>
		/// <param name="path">Path</param>
		/// <param name="rect">Rectangle</param>
		private void AddShape (GraphicsPath path, Rectangle rect)
		{
			switch (this.shape)
			{
				case Shape.Ellipse:
					path.AddEllipse (rect);
					break;

				case Shape.Rectangle:
					path.AddRectangle (rect);
					break;
			}
		}

		/// <summary>
		/// Refreshes the control when it's resized.
		/// </summary>
		protected override void OnSizeChanged (EventArgs e)
		{
			// Create a new graphics path and set up to draw.
			Rectangle rect = new Rectangle (this.ClientRectangle.Location, this.ClientRectangle.Size - new Size (1, 1));

			using (GraphicsPath region = new GraphicsPath ())
			{
				this.AddShape (region, rect);
				region.CloseAllFigures ();

				// The Region holds the shape, so clicks and painting outside the ellipse or
				// rectangle are excluded; the path can then be disposed.
				this.Region = new Region (region);
			}

			base.OnSizeChanged (e);
		}

		/// <summary>
		/// Paints the LED using the current gradient and instrument's value.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			// inset by 1 pixel on each size to avoid clip issues
			Rectangle ourRectangle = new Rectangle (new Point (this.ClientRectangle.Location.X + 1, this.ClientRectangle.Location.Y + 1), this.ClientRectangle.Size - new Size (3, 3));

			// The theme is read on every paint, so a theme change followed by Invalidate picks up
			// new colours.
			ThemeDefinition currentTheme = ThemeProvider.GlobalInstance.ActiveTheme;

			// Create a new graphics path and set up to draw.
			using (GraphicsPath path = new GraphicsPath ())
			using (Pen p = new Pen (currentTheme.AxisColor, 1.0f))
			{
				this.AddShape (path, ourRectangle);
				path.CloseAllFigures ();

				using (SolidBrush b = new SolidBrush (currentTheme.GetStateBackColor (this.RepresentedState)))
				using (LinearGradientBrush lgb = ThemeDefinition.CreateLinearGradientBrush (ourRectangle, LinearGradientMode.ForwardDiagonal))
				{
					// Solid state colour first, then the gradient brush over it; reversing the
					// order would cover the shading.
					e.Graphics.FillPath (b, path);
					e.Graphics.FillPath (lgb, path);
				}

				// The no-data overlay is drawn at run time when there is no data item or value,
				// and in any mode when the gradient's qualifier is invalid.
				if ((!SapiManager.GlobalInstance.DesignMode && (this.DataItem == null || this.DataItem.Value == null)) || (!gradient.Qualifier.IsValid))
				{
					currentTheme.DrawNoDataState (e.Graphics, this.ClientRectangle);
				}

				if (ShowBorder)
				{
					e.Graphics.DrawPath (p, path);
				}
			}

			base.OnPaint (e);
		}

		/// <summary>
		/// Updates gradient qualifier then calls base OnQualifierChanged.
		/// </summary>
		protected override void OnQualifierChanged ()
		{
			// Keeps the gradient's qualifier in step with the Instrument before base handling.
			gradient.Qualifier = Instrument;
			base.OnQualifierChanged ();
		}

		private void UpdateInstrumentValue ()
		{
			// While frozen, the last represented state is kept regardless of new data.
			if (!this.FreezeValue)
			{
				// Disabled is used when there is no data item or no value.
				ValueState representedState = ValueState.Disabled;

				if ((this.DataItem != null) && (this.DataItem.Value != null))
				{
					// A non-empty gradient's thresholds override the data item's own state.
					if (!this.gradient.IsEmpty)
					{
						representedState = this.gradient.GetState (this.DataItem);
					}
					else
					{
						representedState = this.DataItem.ValueState;
					}
				}

				if (this.RepresentedState != representedState)
				{
					this.RepresentedState = representedState;
				}
			}
		}

		/// <summary>
		/// The title position of the instrument.  Replaces base implementation by making private.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// <para>Can't use ShouldSerialize because DefaultValue is not serializable.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new LabelPosition TitlePosition
		{
			// These overrides keep title and unit settings out of the property grid and
			// designer-generated code while still passing values to the base.
			get { return base.TitlePosition; }
			set { base.TitlePosition = value; }
		}

		/// <summary>
		/// A custom title that can be specified for the instrument at run time
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new string CustomTitle
		{
			get { return base.CustomTitle; }
			set { base.CustomTitle = value; }
		}

		/// <summary>
		/// Indicates if the the value should be displayed as text.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new bool ShowValueReadout
		{
			get { return base.ShowValueReadout; }
			set { base.ShowValueReadout = value; }
		}

		/// <summary>
		/// Indicates if the title to be shown with this instrument is the shorter name.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new bool UseShortName
		{
			get { return base.UseShortName; }
			set { base.UseShortName = value; }
		}

		/// <summary>
		/// Indicates if the title should wrap.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new bool TitleWordWrap
		{
			get { return base.TitleWordWrap; }
			set { base.TitleWordWrap = value; }
		}

		/// <summary>
		/// The title orientation.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new Label.TextOrientation TitleOrientation
		{
			get { return base.TitleOrientation; }
			set { base.TitleOrientation = value; }
		}

		/// <summary>
		/// Sets the justification of the title displayed in the instrument using a standard .NET StringAlignment.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new StringAlignment TitleAlignment
		{
			get { return base.TitleAlignment; }
			set { base.TitleAlignment = value; }
		}

		/// <summary>
		/// Sets the justification of the units displayed in the instrument using a standard .NET StringAlignment.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new StringAlignment UnitAlignment
		{
			get { return base.UnitAlignment; }
			set { base.UnitAlignment = value; }
		}

		/// <summary>
		/// Whether the units should be displayed or not.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new bool ShowUnits
		{
			get { return base.ShowUnits; }
			set { base.ShowUnits = value; }
		}

		/// <summary>
		/// The percent allotted to the title from the control.
		/// <remarks>
		/// <para>This instrument doesn't use a title so hides the base implementation.</para>
		/// </remarks>
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
		public new int TitleLengthPercentOfControl
		{
			get { return base.TitleLengthPercentOfControl; }
			set { base.TitleLengthPercentOfControl = value; }
		}

		#endregion
	}
}
