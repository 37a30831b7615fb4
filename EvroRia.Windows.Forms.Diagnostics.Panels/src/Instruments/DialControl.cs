/*
 * Draws a voltmeter-style dial as a Windows Forms control: a shaded pie sector, optional coloured
 * state bands, major and minor tick marks with numeric labels, a unit caption, a needle and a
 * centre hub. OnPaint draws it all in one pass. It first estimates the widest label and reserves
 * label margins around the arc's bounding box, which RelativeUsedSpace caches in a unit square
 * until MarkRelativeUsedSpaceDirty invalidates it. It then scales a square drawing space so the
 * used part of the circle fills what remains, and derives a tick spacing that keeps labels apart.
 * Angles follow the GDI+ convention of degrees clockwise from the positive x axis with y pointing
 * down, and values map linearly onto the sweep from AngleStart to AngleStart + AngleRange. Colours
 * and fonts come from the globally active theme, and a theme change triggers a repaint.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
  /// <summary>
  /// A control that draws a dial (like the one in a voltmeter) to display a range of system state. 
  /// </summary>
  [DefaultEvent("DeflectionChanged")]
  public class DialControl : UserControl
  {
    #region Private Constants
    /// <summary>
    /// Rim angle at which CalculateMinimumAngleStep measures how much arc a label needs, and also
    /// the spacing in degrees that EstimateMaxLabelSize assumes between labels when it guesses the
    /// widest one.
    /// </summary>
    private const double angleForMaxTextSize = 45.0;
    #endregion

    #region Private Fields
    /// <summary>
    /// When true, RelativeUsedSpace recomputes its cached rectangle on the next read. It starts
    /// false with relativeUsedSpace Empty, so the cache is first filled only after a call to
    /// MarkRelativeUsedSpaceDirty, such as the one OnSizeChanged makes.
    /// </summary>
    private bool relativeUsedSpaceDirty;
    /// <summary>
    /// Decimal places for the fallback tick spacing 10^-defaultPrecision in FindRangeResolution;
    /// for example, 2 gives 0.01.
    /// </summary>
    private int defaultPrecision;

    /// <summary>
    /// In GDI+ degrees, clockwise from the positive x axis with y down; the default sweep from -90
    /// to 0 draws the upper-right quarter of the circle.
    /// </summary>
    private double angleStart = -90.0;
    private double angleRange = 90.0;

    /// <summary>
    /// Hub radius factor of 4 percent; OnPaint multiplies it by the larger centre coordinate and
    /// then caps the result at half the label height.
    /// </summary>
    private float centerSize = 4.0f * 0.01f;

    /// <summary>
    /// Bounding box of the drawn arc plus the centre, in a unit square where the whole circle spans
    /// 0..1 on both axes; read through RelativeUsedSpace.
    /// </summary>
    private RectangleF relativeUsedSpace = RectangleF.Empty;

    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Unit caption placement; OnPaint draws the caption only when both of these are non-null and
    /// the range carries a units string.
    /// </summary>
    private double? unitLocationAngle = null;
    private double? unitLocationPercent = null;
    private bool showBorder = true;

    /// <summary>
    /// Show a shaded background?
    /// </summary>
    /// <remarks>
    /// Defaults to True.
    /// </remarks>
    /// <example>
    /// <code>
    /// DashboardMeter1.ShowShadedBackground = true;
    /// </code>
    /// </example>
    [DefaultValue(true)]
    [Category("Appearance")]
    [Description("Shade the background?")]
    private bool showShadedBackground = true;
    /// <summary>
    /// Value range of the dial; stays AxisRange(0,0) until a caller sets Range.
    /// </summary>
    private AxisRange range = new AxisRange(0,0);
    /// <summary>
    /// Optional state bands drawn as coloured rings; its Qualifier validity also decides whether
    /// the no-data overlay appears.
    /// </summary>
    private Gradient gradient;
    /// <summary>
    /// Raw needle value; null means no data and, outside design mode, brings up the no-data
    /// overlay.
    /// </summary>
    private double? deflectionValue;
    #endregion

    /// <summary>
    /// The currently active theme.
    /// </summary>
    private static ThemeDefinition ActiveTheme
    {
      get
      {
        // Read on every access, so a theme switch takes effect on the next paint.
        return ThemeProvider.GlobalInstance.ActiveTheme;
      }
    }

    /// <summary>
    /// Show a border?
    /// </summary>
    /// <remarks>
    /// Defaults to True.
    /// </remarks>
    /// <example>
    /// <code>
    /// DashboardMeter1.ShowBorder = true;
    /// </code>
    /// </example>
    [Description("Show a border?")]
    [DefaultValue(true)]
    [Category("Appearance")]
    public bool ShowBorder
    {
      get { return showBorder; }
      set
      {
        showBorder = value;
        // Goes through MarkRelativeUsedSpaceDirty, which both flags the layout cache and repaints.
        MarkRelativeUsedSpaceDirty();
      }
    }

    /// <summary>
    /// Show a shaded background?
    /// </summary>
    /// <remarks>
    /// Defaults to True.
    /// </remarks>
    /// <example>
    /// <code>
    /// DashboardMeter1.ShowShadedBackground = true;
    /// </code>
    /// </example>
    public bool ShowShadedBackground
    {
      get { return showShadedBackground; }
      set
      {
        showShadedBackground = value;
        // The flag only feeds the background and the no-data overlay, not the layout, so a plain
        // repaint is enough.
        Invalidate();
      }
    }

    /// <summary>
    /// Default Precision
    /// </summary>
    /// <remarks>
    /// Defaults to 0.
    /// </remarks>
    public int DefaultPrecision
    {
      get
      {
        return defaultPrecision;
      }
      set
      {
        // Repaints only on a real change; the value matters only when FindRangeResolution falls
        // back to its default spacing.
        if (defaultPrecision != value)
        {
          defaultPrecision = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// One tick: its angle in degrees, the value it stands for, and whether it is a short minor
    /// tick or a labelled major one.
    /// </summary>
    private class TickMark
    {
      private bool minor = false;

      private double angle = 0;

      private double value = 0;

      public bool Minor { get { return minor; } }

      public double Angle { get { return angle; } }

      public double Value { get { return value; } }

      public TickMark() { }

      public TickMark(double angle, double value, bool minor)
      {
        this.angle = angle;
        this.value = value;
        this.minor = minor;
      }
    }

    /// <summary>
    /// Builds the ordered tick list for a value range mapped linearly onto an angle span; MinRange
    /// and MaxRange hold the snapped range that OnPaint uses for the needle and the bands.
    /// </summary>
    private class TickMarks
    {
      private ArrayList tickMarks = new ArrayList();

      private double minRange = 0;
      private double maxRange = 0;

      public IList Marks { get { return tickMarks; } }

      public double MinRange { get { return minRange; } }

      public double MaxRange { get { return maxRange; } }

      public TickMarks(double rangeResolution, double minRange, double maxRange, double minAngle, double maxAngle)
      {
        // Each major interval is cut into five parts, so four minor ticks fall between consecutive
        // majors.
        double
            minorTickResolution = rangeResolution / 5,
            value,
            angle,
            lastAngle;

        int tickMarkNumber = 1;

        this.minRange = minRange;
        this.maxRange = maxRange;

        // A zero-width range cannot be interpolated because the mapping would divide by zero, so
        // it gets just two major ticks, at the start and end angles.
        if (AreDoubleValuesEqual(minRange, maxRange))
        {
          tickMarks.Add(new TickMark(minAngle, minRange, false));
          tickMarks.Add(new TickMark(maxAngle, maxRange, false));
        }
        else
        {
          value = minRange;
          // Linear value-to-angle mapping. Example: angles -90..0 and range 0..100 put value 20 at
          // -90 + 90 * 20 / 100 = -72.
          angle = NormalizeAngle(minAngle + (maxAngle - minAngle) * (value - minRange) / (maxRange - minRange));
          tickMarks.Add(new TickMark(
              angle,
              value,
              false));
          // lastAngle keeps the first tick's angle for the whole loop; reaching that angle again
          // means a full circle has wrapped around.
          lastAngle = angle;

          while (true)
          {
            // Minor ticks sit at value + resolution / 5 * i for i = 1..4; with resolution 20
            // starting from 0 they fall at 4, 8, 12 and 16.
            for (int i = 1; i < 5; i++)
            {
              double minorValue = value + minorTickResolution * i;
              angle = NormalizeAngle(minAngle + (maxAngle - minAngle) * (minorValue - minRange) / (maxRange - minRange));

              tickMarks.Add(new TickMark(
                  angle,
                  minorValue,
                  true));
            }

            // Computed from minRange plus the index times the spacing rather than by repeated
            // addition, so rounding errors do not build up across ticks.
            value = minRange + rangeResolution * tickMarkNumber;
            angle = NormalizeAngle(minAngle + (maxAngle - minAngle) * (value - minRange) / (maxRange - minRange));

            // On a 360-degree dial the top value maps back to the start angle, so the loop stops
            // instead of drawing a second tick over the first.
            if (AreDoubleValuesEqual(lastAngle, angle))
              break;

            tickMarks.Add(new TickMark(
                angle,
                value, false));

            // The loop has two exits: the angle wraps back to the start angle, or the value
            // reaches maxRange within 1e-7 or passes it.
            if (AreDoubleValuesEqual(value, maxRange) || value > maxRange)
              break;

            tickMarkNumber++;
          }
        }
      }
    }

    public DialControl()
    {
      InitializeComponent();
      
      // Double buffering with all painting in WM_PAINT and user paint lets OnPaint draw everything
      // itself without flicker; ResizeRedraw repaints on every resize.
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.DoubleBuffer 
        | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
      // The dial only displays a value and never takes keyboard focus.
      SetStyle(ControlStyles.Selectable, false);

      // Repaint whenever the theme changes.
      ThemeProvider.GlobalInstance.ThemeChanged += ThemeChanged;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      
        // The global provider holds a reference to this handler, so it must be removed here or the
        // disposed control stays reachable and keeps receiving theme events.
        ThemeProvider.GlobalInstance.ThemeChanged -= ThemeChanged;
      }
      
      base.Dispose(disposing);
    }

    #region Public methods

    /// <summary>
    /// Start angle of deflection meter. The meter range should not exceed 360 degrees. 
    /// </summary>
    /// <remarks>
    /// Defaults to -90.0
    /// </remarks>
    /// <example>
    /// <code>
    /// DashboardMeter1.AngleStart = -90.0;
    /// </code>
    /// </example>
    public double AngleStart
    {
      get { return angleStart; }

      // Stored modulo 360 with its sign kept, so -450 becomes -90 and 370 becomes 10.
      set { angleStart = NormalizeAngle(value); MarkRelativeUsedSpaceDirty(); }
    }

    /// <summary>
    /// Range of deflection meter in degrees. Full meter spans 360 degrees. Quarter of a meter spans 90 degrees. Begining of the meter is specified by start value.  
    /// </summary>
    /// <remarks>
    /// Defaults to 90.0
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException">The value is not between -360 and 360 degrees.</exception>
    /// <example>
    /// <code>
    /// DashboardMeter1.AngleRange = 90.0;
    /// </code>
    /// </example>
    public double AngleRange
    {
      get { return angleRange; }
      set
      {
        // A sweep may be negative, meaning counter-clockwise, but may not exceed one full turn.
        if (value < -360 || value > 360)
          throw new ArgumentOutOfRangeException("value", value, "value should be between -360 and +360 degrees.");

        angleRange = value;
        MarkRelativeUsedSpaceDirty();
      }
    }

    /// <summary>
    /// Angle that defines location of unit in degrees. UnitLocationPercent must be set independently in order for this property take effect.
    /// </summary>
    /// <remarks>
    /// Defaults to null. 
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException">The value is not between -360 and 360 degrees.</exception>
    /// <example>
    /// <code>
    /// DashboardMeter1.UnitLocationAngle  = 170.0;
    /// </code>
    /// </example>
    public double? UnitLocationAngle
    {
      get { return unitLocationAngle; }
      set
      {
        // Comparisons between a nullable double and null are false, so null always passes and
        // clears the angle.
        if ((value < -360) && value != null || (value > 360) && value != null)
          throw new ArgumentOutOfRangeException("value", value, "value should be between -360 and +360 degrees.");

        unitLocationAngle = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Percentage of the radius at which the unit should be drawn.
    /// </summary>
    /// <remarks>
    /// Defaults to null. 
    /// </remarks>
    /// <example>
    /// <code>
    /// DashboardMeter1.UnitLocationPercent = 50;
    /// </code>
    /// </example>
    public double? UnitLocationPercent
    {
      get { return unitLocationPercent; }
      set
      {
        unitLocationPercent = value;
        Invalidate();
      }
    }

    /// <summary>
    /// End angle of current meter position in degrees. Combines start value and range of meter for easier use. 
    /// </summary>
    private double AngleEnd { get { return angleStart + angleRange; } }
    #endregion

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // DialControl
      // 
      this.Name = "DialControl";
      this.ResumeLayout(false);
    }
    #endregion

    protected override void OnSizeChanged(EventArgs e)
    {
      // Label margins and scaling depend on the client size, so the cached used space has to be
      // recomputed.
      MarkRelativeUsedSpaceDirty();
      
      base.OnSizeChanged(e);
    }

    /// <summary>
    /// The only place that sets the dirty flag; it also invalidates, so every layout-affecting
    /// setter gets a repaint.
    /// </summary>
    private void MarkRelativeUsedSpaceDirty()
    {
      relativeUsedSpaceDirty = true;

      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Nothing can be drawn into an empty client area; only the base paint runs.
      if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
      {
        base.OnPaint(e);
        return;
      }

      Graphics graphics = e.Graphics;

      // The background is painted before any further checks, so the early exit below still leaves
      // a filled control.
      ActiveTheme.DrawBackground(graphics, ClientRectangle, ShowShadedBackground ? ActiveTheme.BackgroundColor : SystemColors.Control, showBorder, ShowShadedBackground);

      // Without a range there are no labels, so labelSize is empty: margins shrink to 5 pixels
      // and, because the hub is capped at half the label height, no hub is drawn.
      SizeF labelSize = range.HasValue ? EstimateMaxLabelSize(graphics, range.Minimum.Value, range.Maximum.Value) : SizeF.Empty;

      // Must run before CalculateVirtualDrawingSpace, because it reads RelativeUsedSpace, which
      // refreshes the relativeUsedSpace field that the next call reads directly.
      Rectangle innerRectangle = CalculateInnerRectangle(labelSize);

      // On a small control the label margins can consume the whole client area; then only the
      // background is shown.
      if (innerRectangle.Width <= 0 || innerRectangle.Height <= 0)
      {
        base.OnPaint(e);
        return;
      }

      // A square standing for the whole circle, possibly larger than the control, placed so that
      // only the used part of it lands inside innerRectangle.
      Rectangle drawingSpace = CalculateVirtualDrawingSpace(innerRectangle);

      PointF center = GetCenter(drawingSpace);

      // Smallest arc in degrees between labelled ticks that keeps labels from overlapping; a
      // non-positive result means no ticks are built below.
      double minAngleResolution = CalculateMinimumAngleStep(drawingSpace, labelSize);

      using (Pen needlePen = new Pen(ActiveTheme.NeedleColor, ActiveTheme.NeedlePenWidth))
      using (Pen linePen = new Pen(ActiveTheme.AxisColor, 1))
      using (Pen minorTickMarkPen = new Pen(ActiveTheme.AxisColor, ActiveTheme.AxisMinorPenWidth))
      using (Pen majorTickMarkPen = new Pen(ActiveTheme.AxisColor, ActiveTheme.AxisMajorPenWidth))
      using (SolidBrush brush = new SolidBrush(ActiveTheme.AxisTextColor))
      using (GraphicsPath path = new GraphicsPath())
      {
        // The sector path, so the gradient brush below fades from the hub colour at the centre to
        // the rim colour along the sector's edge.
        path.AddPie(drawingSpace, (float)angleStart, (float)angleRange);
        path.CloseFigure();

        PathGradientBrush pathGradientBrush = new PathGradientBrush(path);
        pathGradientBrush.CenterPoint = center;
        // Alpha 96 of 255 lets the themed background show through the sector.
        pathGradientBrush.CenterColor = Color.FromArgb(96, ActiveTheme.GraphGradientBottom);
        pathGradientBrush.SurroundColors = new Color[] { Color.FromArgb(96, ActiveTheme.GraphGradientTop) };

        // Fills the sector but outlines only its arc; the two straight radii get no outline.
        FillPie(graphics, linePen, pathGradientBrush, drawingSpace, angleStart, angleRange);

        //  Draw unit string
        if (unitLocationAngle != null && unitLocationPercent != null && !string.IsNullOrEmpty(range.Units))
        {
          // unitLocationPercent is a percentage of the radius; for example, 50 puts the caption
          // halfway between the centre and the rim along unitLocationAngle.
          PointF location = GetPointOnCircumference(drawingSpace, unitLocationAngle.Value, unitLocationPercent.Value);

          SizeF size = graphics.MeasureString(range.Units, ActiveTheme.Font);

          // Centres the measured caption box on the computed point.
          Rectangle unitRectangle = new Rectangle(new Point((int)location.X - (int)(size.Width / 2), (int)location.Y - (int)(size.Height / 2)), size.ToSize());
          graphics.DrawString(range.Units, ActiveTheme.Font, brush, unitRectangle, StringFormat.GenericTypographic);
        }

        TickMarks tickMarks = null;

        // No ticks are built without a range or when labels would need a non-positive step, and
        // the bands and needle are then skipped as well.
        if (minAngleResolution > 0 && range.HasValue)
          tickMarks = CalculateTickMarks(minAngleResolution, range.Minimum.Value, range.Maximum.Value);

        if (tickMarks != null)
        {
          // Value units per degree of sweep. Example: a tick range of 0..100 over 90 degrees gives
          // 1.111..., so the value 50 sits 45 degrees past angleStart.
          double stepPerUnit = (tickMarks.MaxRange - tickMarks.MinRange) / angleRange;

          // Each gradient cell runs from its own lower boundary up to the next cell's lower
          // boundary; the last cell runs up to the tick range maximum.
          if (gradient != null && !gradient.IsEmpty)
          {
            for (int i = 0; i < gradient.Cells.Count; i++)
            {
              GradientCell cell = gradient.Cells[i];

              if (cell.IsValid)
              {
                // double.MinValue marks an open lower boundary, so the band starts at the range
                // minimum.
                double startValue = cell.LowerBoundary != double.MinValue ? cell.LowerBoundary : tickMarks.MinRange;
                double endValue = i < gradient.Cells.Count - 1 ? gradient.Cells[i + 1].LowerBoundary : tickMarks.MaxRange;

                // Both ends are clamped into the tick range so a band never leaves the dial; a
                // band lying wholly outside collapses to zero length and fails the next test.
                startValue = Math.Min(Math.Max(startValue, tickMarks.MinRange), tickMarks.MaxRange);
                endValue = Math.Max(Math.Min(endValue, tickMarks.MaxRange), tickMarks.MinRange);

                if (endValue > startValue)
                {
                  // Example: range 0..100, angleStart -90, sweep 90 and a band from 50 to 100 give
                  // startAngle -45 and sweepAngle 45.
                  double startAngle = (startValue - tickMarks.MinRange) / stepPerUnit + angleStart;
                  double sweepAngle = (endValue - startValue) / stepPerUnit;

                  using (GraphicsPath stateArc = new GraphicsPath())
                  {
                    // Alpha 64 keeps the state colour faint so ticks and needle stay readable over
                    // it.
                    using (Brush gradientBrush = new SolidBrush(Color.FromArgb(64, ActiveTheme.GetStateBackColor(cell.State))))
                    {
                      Rectangle arcRectangle = drawingSpace;
                      // The band is a ring segment: the outer arc is traced forward, then an inner
                      // arc is traced backward on a rectangle shrunk on every edge by 5 percent of
                      // its side, and the two are closed into one figure.
                      stateArc.AddArc(arcRectangle, (float)startAngle, (float)sweepAngle);
                      arcRectangle.Inflate(-(int)(GetShortestSide(arcRectangle) * 0.05), -(int)(GetShortestSide(arcRectangle) * 0.05));
                      stateArc.AddArc(arcRectangle, (float)startAngle + (float)sweepAngle, (float)-sweepAngle);
                      stateArc.CloseAllFigures();

                      graphics.FillPath(gradientBrush, stateArc);
                    }
                  }
                }
              }
            }
          }

          // Minor ticks span the outer 5 percent of the radius and majors the outer 10 percent;
          // majors also get a value label formatted in the current culture.
          foreach (TickMark tickMark in tickMarks.Marks)
          {
            if (tickMark.Minor)
            {
              DrawRadial(graphics, minorTickMarkPen, drawingSpace, tickMark.Angle, 0.95f, 1);
            }
            else
            {
              DrawRadial(graphics, majorTickMarkPen, drawingSpace, tickMark.Angle, 0.90f, 1);
              DrawText(graphics, brush, drawingSpace, tickMark.Angle, tickMark.Value.ToString(CultureInfo.CurrentCulture));
            }
          }

          // Clamped to the tick range, so an out-of-range value pins the needle at the nearest end
          // of the dial.
          double? normalizedDeflectionValue = GetNormalizedDeflectionValue(tickMarks.MinRange, tickMarks.MaxRange);

          // A null or NaN value draws no needle.
          if (normalizedDeflectionValue != null && !Double.IsNaN(normalizedDeflectionValue.Value))
          {
            // When the tick range has zero width, stepPerUnit is zero and the needle is parked at
            // angleStart instead of dividing by zero.
            double needleAngle = AreDoubleValuesEqual(stepPerUnit, 0) ? angleStart
                : (normalizedDeflectionValue.Value - tickMarks.MinRange) / stepPerUnit + angleStart;

            // DrawRadial leaves the graphics rotated by the needle angle; the reset below undoes
            // this.
            DrawRadial(graphics, needlePen, drawingSpace, needleAngle, 0, 1);
          }

          //  RESET TRANSFORM
          Matrix mRelativeToPage = new Matrix();
          // The hub drawn next must not inherit the last rotation set by DrawRadial.
          graphics.Transform = mRelativeToPage;
        }

        // Draw the center of the dial
        int size1 = center.X > center.Y ? (int)(center.X * centerSize) : (int)(center.Y * centerSize);
        // Caps the hub at half the label height; with an empty labelSize the cap is 0, and the hub
        // is skipped.
        size1 = size1 > (int)labelSize.Height / 2 ? (int)labelSize.Height / 2 : size1;
        if (size1 > 0)
        {
          Rectangle centerRectangle = new Rectangle((int)(center.X - size1), (int)(center.Y - size1), size1 * 2, size1 * 2);
          SolidBrush centerBrush = new SolidBrush(ActiveTheme.CenterColor);

          graphics.FillEllipse(centerBrush, centerRectangle);
          graphics.DrawEllipse(needlePen, centerRectangle);
        }
      }

      // && binds tighter than ||, so the overlay shows when there is no value outside design mode,
      // or whenever a gradient is set whose qualifier is invalid, even in design mode.
      if (!SapiManager.GlobalInstance.DesignMode && deflectionValue == null
         || (gradient != null && !gradient.Qualifier.IsValid))
      {
        ActiveTheme.DrawNoDataState(graphics, this.ClientRectangle, showShadedBackground);
      }
      
      base.OnPaint(e);
    }

    #region Private (static) methods
    /// <summary>
    /// Places a label just outside the rim point at the given angle, offset by quadrant away from
    /// the centre so that its nearest corner or edge sits SPACING pixels from that point.
    /// </summary>
    private static void DrawText(Graphics graphics, Brush brush, Rectangle rectangle, double angle, string text)
    {
      const int SPACING = 2;
      PointF textPoint = GetPointOnCircumference(rectangle, angle);
      PointF center = GetCenter(rectangle);

      SizeF size = graphics.MeasureString(text, ActiveTheme.Font);

      RectangleF textRect = new RectangleF(0, 0, size.Width, size.Height);

      // Example: at angle 0 the point lies right of the centre at the same Y, so the text starts 2
      // pixels to its right and is centred vertically.
      if (textPoint.X > center.X)
      {
        if (textPoint.Y > center.Y)
        {
          textRect.Offset(textPoint.X + SPACING, textPoint.Y + SPACING);
        }
        else if (textPoint.Y < center.Y)
        {
          textRect.Offset(textPoint.X + SPACING, textPoint.Y - textRect.Height - SPACING);
        }
        else
        {
          textRect.Offset(textPoint.X + SPACING, textPoint.Y - textRect.Height / 2);
        }
      }
      else
        if (textPoint.X < center.X)
      {
        if (textPoint.Y > center.Y)
        {
          textRect.Offset(textPoint.X - textRect.Width - SPACING, textPoint.Y + SPACING);
        }
        else if (textPoint.Y < center.Y)
        {
          textRect.Offset(textPoint.X - textRect.Width - SPACING, textPoint.Y - textRect.Height - SPACING);
        }
        else
        {
          textRect.Offset(textPoint.X - textRect.Width - SPACING, textPoint.Y - textRect.Height / 2);
        }
      }
      else
        if (textPoint.Y > center.Y)
      {
        textRect.Offset(textPoint.X - textRect.Width / 2, textPoint.Y + SPACING);
      }
      else
      {
        textRect.Offset(textPoint.X - textRect.Width / 2, textPoint.Y - textRect.Height - SPACING);
      }

      // Reset the Rotation:
      Matrix mRelativeToPage = new Matrix();
      // DrawRadial may have left a rotation in place; labels are drawn unrotated in page
      // coordinates.
      graphics.Transform = mRelativeToPage;

      graphics.DrawString(text, ActiveTheme.Font, brush, textRect, StringFormat.GenericTypographic);
    }

    /// <summary>
    /// Draws one radius segment: the graphics is rotated by angle about the centre, then a
    /// horizontal line runs between start and end, both given as fractions of the radius. The
    /// rotation stays set for the caller to reset.
    /// </summary>
    private static void DrawRadial(Graphics graphics, Pen pen, Rectangle rectangle, double angle, double start, double end)
    {
      int size = GetShortestSide(rectangle);

      PointF center = GetCenter(rectangle);

      Matrix myMatrix = new Matrix();
      myMatrix.RotateAt((float)angle, new PointF(center.X, center.Y));

      graphics.Transform = myMatrix;

      // size * start / 2 equals start times the radius, since the radius is half the shortest
      // side.
      graphics.DrawLine(pen, (float)(center.X + size * start / 2), center.Y, (float)(center.X + size * end / 2), center.Y);
    }

    /// <summary>
    /// Fill pie with specified brush and draw boundaries with specified pen.
    /// </summary>
    /// <param name="graphics">Graphics object.</param>
    /// <param name="pen">Pen to draw pie boundaries.</param>
    /// <param name="brush">Brush to fill pie with.</param>
    /// <param name="rectangle">Bounding rectangle of the pie.</param>
    /// <param name="angleStart">Start angle of the pie.</param>
    /// <param name="angleRange">Range of the pie.</param>
    private static void FillPie(Graphics graphics, Pen pen, Brush brush, Rectangle rectangle, double angleStart, double angleRange)
    {
      graphics.FillPie(brush, rectangle, (float)angleStart, (float)angleRange);
      graphics.DrawArc(pen, rectangle, (float)angleStart, (float)angleRange);
    }

    /// <summary>
    /// Find out how many degrees of control arc do we need to avoid overlapping text on text strings.
    /// </summary>
    /// <param name="rectangle">Rectangle to which we should try to fit our arc step.</param>
    /// <param name="textSize">Size of the text strings we apply to this calculation.</param>
    /// <returns>The minimum number of degrees of the arc to support tick making and avoid overlapping.</returns>
    private static double CalculateMinimumAngleStep(Rectangle rectangle, SizeF textSize)
    {
      // Shifts the 45-degree rim point back by the label's width and by its height, then maps each
      // shifted coordinate back to an angle on the circle; each result is that angle minus 45.
      PointF point = GetPointOnCircumference(rectangle, angleForMaxTextSize);
      float pointX = point.X - textSize.Width;
      float pointY = point.Y - textSize.Height;

      int shortestSide = GetShortestSide(rectangle);

      PointF center = GetCenter(rectangle);

      double radius = shortestSide / 2.0;

      double angleX = Math.Asin((pointX - center.X) / radius) * 180.0 / -Math.PI + 90.0 - angleForMaxTextSize;
      double angleY = Math.Acos((pointY - center.Y) / radius) * 180.0 / -Math.PI + 90.0 - angleForMaxTextSize;

      // With a zero text size both estimates are 0, which OnPaint treats as leaving no room for
      // ticks.
      return angleX > angleY ? angleX : angleY;
    }

    /// <summary>
    /// Rim point at the full radius, a scale of 100 percent.
    /// </summary>
    private static PointF GetPointOnCircumference(Rectangle rectangle, double angle)
    {
      return GetPointOnCircumference(rectangle, angle, 100);
    }

    /// <summary>
    /// scale is a percentage of the radius, so radius = side * scale / 200. Angles are GDI+
    /// degrees: 0 lands to the right of the centre and 90 straight below it.
    /// </summary>
    private static PointF GetPointOnCircumference(Rectangle rectangle, double angle, double scale)
    {
      int shortestSide = GetShortestSide(rectangle);

      PointF center = GetCenter(rectangle);

      double radius = shortestSide / (200.0 / scale);

      double i = -Math.PI * (angle - 90.0) / 180.0;

      float pointX = (float)(center.X + radius * Math.Sin(i));
      float pointY = (float)(center.Y + radius * Math.Cos(i));

      return new PointF(pointX, pointY);
    }

    private static int GetShortestSide(Rectangle rectangle)
    {
      int shortestSide = 0;

      if (rectangle.Width < rectangle.Height)
        shortestSide = rectangle.Width;
      else
        shortestSide = rectangle.Height;

      return shortestSide;
    }

    /// <summary>
    /// Centre of the square of the shortest side anchored at the rectangle's top-left corner, which
    /// is not the centre of a non-square rectangle; the drawing space passed in is square, so there
    /// the two coincide.
    /// </summary>
    private static PointF GetCenter(Rectangle rectangle)
    {
      int shortestSide = GetShortestSide(rectangle);

      float centerX = rectangle.Left + shortestSide / 2f;
      float centerY = rectangle.Top + shortestSide / 2f;

      return new PointF(centerX, centerY);
    }
    #endregion

    #region Private members related to calculations
    /// <summary>
    /// Picks a round tick spacing from the minimum label step and widens the range outward to whole
    /// multiples of it. Example: range 0..100 with sweep 90 and step 10 gives 100 / (90 / 10) =
    /// 11.1 units, rounded to 20, so ticks fall at 0, 20, ..., 100. Returns null when the step is
    /// not smaller than the sweep.
    /// </summary>
    private TickMarks CalculateTickMarks(double minAngleResolution, double rangeStart, double rangeEnd)
    {
      TickMarks tickMarks = null;

      double actualRangeStart = 0;
      double actualRangeEnd = 0;

      if (minAngleResolution <= 0)
        throw new ArgumentException("minAngleResolution should be greater than 0", "minAngleResolution");

      double range = rangeEnd - rangeStart;
      double angle = angleRange;

      // A zero sweep gets a degenerate tick set at angle 0 and value 0.
      if (AreDoubleValuesEqual(angle, 0))
      {
        tickMarks = new TickMarks(0, 0, 0, 0, 0);
      }
      else if (minAngleResolution < Math.Abs(angle))
      {
        // The value covered by one minimum angle step.
        double minRangeResolution = range / (angle / minAngleResolution);
        double rangeResolution = FindRangeResolution(minRangeResolution);

        // C# % keeps the dividend's sign, so negative starts round up here and are corrected
        // below. Example: a start of -5 with spacing 20 gives -5 - (-5) = 0, and 0 > -5 moves it
        // to -20; an end of 93 gives 80, which then becomes 100.
        actualRangeStart = rangeStart - rangeStart % rangeResolution;
        actualRangeEnd = rangeEnd - rangeEnd % rangeResolution;

        if (actualRangeStart > rangeStart)
        {
          actualRangeStart = actualRangeStart - rangeResolution;
        }

        if (actualRangeEnd < rangeEnd)
        {
          actualRangeEnd = actualRangeEnd + rangeResolution;
        }

        tickMarks = new TickMarks(rangeResolution, actualRangeStart, actualRangeEnd, angleStart, this.AngleEnd);
      }

      return tickMarks;
    }

    /// <summary>
    /// The remainder keeps the sign, so results lie strictly between -360 and 360; callers that
    /// need 0..360 add 360 to negative results.
    /// </summary>
    private static double NormalizeAngle(double angle)
    {
      return angle % 360;
    }

    /// <summary>
    /// An absolute tolerance of 1e-7, used for angles and values alike.
    /// </summary>
    private static bool AreDoubleValuesEqual(double d1, double d2)
    {
      double epsilon = 0.0000001;

      return (Math.Abs(d1 - d2) < epsilon);
    }

    /// <summary>
    /// Rounds a minimum spacing up to a round number: first to the next power of ten, then to the
    /// smallest of its fifth, quarter or half that still exceeds the minimum. Examples: 11.1
    /// becomes 100 and then 20, and 30 becomes 100 and then 50. Input that is not positive keeps
    /// the 10^-defaultPrecision spacing.
    /// </summary>
    private double FindRangeResolution(double minRangeResolution)
    {
      double tickMarkSpacing = 0;

      tickMarkSpacing = Math.Pow(10, -defaultPrecision);

      if (minRangeResolution > 0)
      {
        tickMarkSpacing = Math.Pow(10, (int)Math.Ceiling(Math.Log10(minRangeResolution)));

        if ((tickMarkSpacing / 5) > minRangeResolution)
        {
          tickMarkSpacing = tickMarkSpacing / 5;
        }
        else if ((tickMarkSpacing / 4) > minRangeResolution)
        {
          tickMarkSpacing = tickMarkSpacing / 4;
        }
        else if ((tickMarkSpacing / 2) > minRangeResolution)
        {
          tickMarkSpacing = tickMarkSpacing / 2;
        }
      }

      return tickMarkSpacing;
    }

    /// <summary>
    /// Guesses the widest tick label by assuming one label per 45 degrees of sweep, taking the
    /// largest magnitude plus one spacing, putting the widest numeral in place of the listed
    /// digits, and adding a character for a minus sign. Example: 0..100 over 90 degrees gives
    /// spacing 100 and the label 200.
    /// </summary>
    private SizeF EstimateMaxLabelSize(Graphics g, double rangeStart, double rangeEnd)
    {
      double range = rangeEnd - rangeStart;
      double minRangeResolution = range / (this.angleRange / angleForMaxTextSize);
      double rangeResolution = FindRangeResolution(minRangeResolution);

      double maxNumberLabel = Math.Abs(rangeStart) > Math.Abs(rangeEnd) ?
          Math.Abs(rangeStart) : Math.Abs(rangeEnd);

      string maxLabelString = (Math.Floor(maxNumberLabel) + rangeResolution).ToString(CultureInfo.CurrentCulture);
      string widestNumeral = Resources.WidestNumeral;

      // 0-9 should be handled just fine and negation sign will be accounted for later,
      // but all other characters may exceed the text size of widest numeral
      maxLabelString = maxLabelString.Replace("0", widestNumeral);
      maxLabelString = maxLabelString.Replace("1", widestNumeral);
      maxLabelString = maxLabelString.Replace("2", widestNumeral);
      maxLabelString = maxLabelString.Replace("3", widestNumeral);
      maxLabelString = maxLabelString.Replace("4", widestNumeral);
      maxLabelString = maxLabelString.Replace("5", widestNumeral);
      maxLabelString = maxLabelString.Replace("6", widestNumeral);
      maxLabelString = maxLabelString.Replace("7", widestNumeral);
      maxLabelString = maxLabelString.Replace("9", widestNumeral);

      // Only the width counts, so the minus is simply appended at the end.
      if (rangeStart < 0)
        maxLabelString += "-";

      SizeF labelSize = g.MeasureString(maxLabelString, ActiveTheme.Font);

      return labelSize;
    }

    /// <summary>
    /// Computes, and caches until it is marked dirty, the bounding box of the arc plus the centre
    /// in a unit square whose circle has centre (0.5, 0.5) and radius 0.5. Example: the default
    /// start of -90 and sweep of 90 give (0.5, 0, 0.5, 0.5), the upper-right quarter.
    /// </summary>
    private RectangleF RelativeUsedSpace
    {
      get
      {
        if (relativeUsedSpaceDirty)
        {
          Rectangle virtualSpace = new Rectangle(0, 0, 1, 1);

          //  Default values representing 100% of used space.
          float rectangleTop = 0;
          float rectangleBottom = 1;
          float rectangleLeft = 0;
          float rectangleRight = 1;

          PointF start = GetPointOnCircumference(virtualSpace, angleStart);
          PointF end = GetPointOnCircumference(virtualSpace, AngleEnd);

          // Angles are moved into 0..360 so the crossing tests below can compare them.
          double normalizedAngleStart = NormalizeAngle(angleStart);
          if (normalizedAngleStart < 0)
            normalizedAngleStart = 360 + normalizedAngleStart;

          double normalizedAngleEnd = NormalizeAngle(AngleEnd);
          if (normalizedAngleEnd < 0)
            normalizedAngleEnd = 360 + normalizedAngleEnd;

          //  Do - Calculate the BOTTOM parameter of the rectangle.
          if ((normalizedAngleStart <= 90 && normalizedAngleEnd >= 90)
              || (normalizedAngleStart > normalizedAngleEnd && normalizedAngleEnd >= 90)
              || (normalizedAngleStart <= 90 && normalizedAngleStart > normalizedAngleEnd))
          {
            // The arc passes 90 degrees, the lowest point of the circle. The three tests cover a
            // plain sweep and the two ways a sweep that wraps past 0 can include 90.
            rectangleBottom = 1f;
          }
          else
          {
            // Otherwise the lower of the two end points bounds the arc.
            rectangleBottom = start.Y > end.Y ? start.Y : end.Y;
          }

          //  Do - Calculate the TOP parameter of the rectangle.

          if ((normalizedAngleStart <= 270 && normalizedAngleEnd >= 270)
              || (normalizedAngleStart > normalizedAngleEnd && normalizedAngleEnd >= 270)
              || (normalizedAngleStart <= 270 && normalizedAngleStart > normalizedAngleEnd))
          {
            // The same test around 270 degrees, the top of the circle.
            rectangleTop = 0;
          }
          else
          {
            rectangleTop = start.Y < end.Y ? start.Y : end.Y;
          }

          //  Do - Calculate the LEFT parameter of the rectangle.
          if ((normalizedAngleEnd >= 180 && (normalizedAngleStart <= 180 || normalizedAngleStart > normalizedAngleEnd))
              || (normalizedAngleEnd <= 180 && normalizedAngleStart <= 180 && normalizedAngleStart > normalizedAngleEnd))
          {
            // The arc passes 180 degrees, the leftmost point of the circle.
            rectangleLeft = 0;
          }
          else
          {
            rectangleLeft = start.X < end.X ? start.X : end.X;
          }

          //  Do - Calculate the RIGHT parameter of the rectangle.
          if (normalizedAngleStart > normalizedAngleEnd)
          {
            // A sweep that wraps past 0 degrees always passes the rightmost point.
            rectangleRight = 1;
          }
          else
          {
            rectangleRight = start.X > end.X ? start.X : end.X;
          }

          // A full dial covers the whole unit square, even though its two ends coincide.
          if (Math.Abs(angleRange) >= 360)
          {
            rectangleTop = 0;
            rectangleBottom = 1;
            rectangleLeft = 0;
            rectangleRight = 1;
          }

          // The box is forced to contain the centre at 0.5, where the needle and the sector begin.
          if (rectangleLeft > 0.5f)
            rectangleLeft = 0.5f;

          if (rectangleRight < 0.5f)
            rectangleRight = 0.5f;

          if (rectangleTop > 0.5f)
            rectangleTop = 0.5f;

          if (rectangleBottom < 0.5f)
            rectangleBottom = 0.5f;

          // Stored as left, top, width and height.
          relativeUsedSpace = new RectangleF(rectangleLeft, rectangleTop, rectangleRight - rectangleLeft, rectangleBottom - rectangleTop);
          relativeUsedSpaceDirty = false;
        }

        return relativeUsedSpace;
      }
    }

    /// <summary>
    /// Find out how much of margins is affected by labels space using max label size.
    /// </summary>
    /// <param name="maxLabelSize">Estimated maximum label size.</param>
    /// <returns>Inner rectangle.</returns>
    private Rectangle CalculateInnerRectangle(SizeF maxLabelSize)
    {
      Rectangle result = Rectangle.Empty;

      // Each margin is the label extent rounded up, plus 5 pixels.
      int labelHorizontalMargin = (int)Math.Ceiling(maxLabelSize.Width) + 5;
      int labelVerticalMargin = (int)Math.Ceiling(maxLabelSize.Height) + 5;

      RectangleF relativeRectangle = RelativeUsedSpace;

      // A side toward which the arc reaches past the centre gets the full margin for labels; a
      // side that holds only the centre gets half. For the upper-right quarter that means half on
      // the left and bottom, and full on the top and right.
      int left = relativeRectangle.Left < 0.5 ? (ClientRectangle.Left + labelHorizontalMargin)
          : (ClientRectangle.Left + labelHorizontalMargin / 2);

      int top = relativeRectangle.Top < 0.5 ? (ClientRectangle.Top + labelVerticalMargin)
          : (ClientRectangle.Top + labelVerticalMargin / 2);

      int right = relativeRectangle.Right > 0.5 ? (ClientRectangle.Right - labelHorizontalMargin)
          : (ClientRectangle.Right - labelHorizontalMargin / 2);

      int bottom = relativeRectangle.Bottom > 0.5 ? (ClientRectangle.Bottom - labelVerticalMargin)
          : (ClientRectangle.Bottom - labelVerticalMargin / 2);

      result = new Rectangle(left, top, right - left, bottom - top);

      return result;
    }

    /// <summary>
    /// Use relative used space to fit the drawing piece into available rectangle.
    /// </summary>
    /// <param name="innerRectangle">Control space.</param>
    /// <returns>Drawing space.</returns>
    private Rectangle CalculateVirtualDrawingSpace(Rectangle innerRectangle)
    {
      // Number of pixels per unit of measure.
      int pixelsInUnitWidth = (int)(innerRectangle.Width / relativeUsedSpace.Width);
      int pixelsInUnitHeight = (int)(innerRectangle.Height / relativeUsedSpace.Height);

      int draftWidth = pixelsInUnitWidth;
      int draftHeight = pixelsInUnitHeight;

      int wOffset = 0;
      int hOffset = 0;

      // Keeps the drawing space square by using the smaller scale, and shifts it along the other
      // axis by half the spare pixels so the used part is centred. Example: an inner 200x100 with
      // used space (0.5, 0, 0.5, 0.5) gives scales 400 and 200, an offset of (400 - 200) / 2 * 0.5
      // = 50 and a 200x200 square.
      if (pixelsInUnitWidth > pixelsInUnitHeight)
      {
        wOffset = (int)((pixelsInUnitWidth - pixelsInUnitHeight) / 2 * relativeUsedSpace.Width);
        draftWidth = pixelsInUnitHeight;
      }
      else if (pixelsInUnitWidth < pixelsInUnitHeight)
      {
        hOffset = (int)((pixelsInUnitHeight - pixelsInUnitWidth) / 2 * relativeUsedSpace.Height);
        draftHeight = pixelsInUnitWidth;
      }

      int relativeWidth = (innerRectangle.Width / relativeUsedSpace.Width) < draftWidth ?
          innerRectangle.Width : draftWidth;
      // Shifts the square left by the part of it that lies before the used region, so that region
      // starts at innerRectangle.Left; in the example that is 200 * 0.5 = 100 pixels.
      int left = innerRectangle.Left - (int)(relativeWidth * relativeUsedSpace.Left);

      int relativeHeight = (innerRectangle.Height / relativeUsedSpace.Height) < draftHeight ?
          innerRectangle.Height : draftHeight;
      int top = innerRectangle.Top - (int)(relativeHeight * relativeUsedSpace.Top);

      return new Rectangle(left + wOffset, top + hOffset, draftWidth, draftHeight);
    }
    #endregion

    /// <summary>
    /// Range along the dial.
    /// </summary>
    /// <example> This sample shows how to use the Range property.
    /// <code>
    /// DashboardMeter1.Range = new AxisRange(90, 110);
    /// </code>
    /// </example>
    public AxisRange Range
    {
      get { return range; }
      set
      {
        // Compares with AxisRange's own inequality. A valued range marks the layout dirty, while a
        // range without a value becomes AxisRange.Empty with no repaint or layout refresh.
        if (range != value)
        {
          if (value.HasValue)
          {
            range = value;
            MarkRelativeUsedSpaceDirty();
          }
          else
          {
            range = AxisRange.Empty;
          }
        }
      }
    }

    /// <summary>
    /// Deflection value on dial. Null reference can be assigned to this property, this will result in the dial displaying that no data is available. 
    /// </summary>
    /// <example>
    /// <code>
    /// DashboardMeter1.DeflectionValue = 50;
    /// </code>
    /// </example>
    public double? DeflectionValue
    {
      get { return deflectionValue; }
      set
      {
        // Nullable comparison: null against null counts as equal and skips the repaint, while a
        // change from null to a value or back does repaint.
        if (value != deflectionValue)
        {
          deflectionValue = value;
          Invalidate();
        }
      }
    }

    #region Internal members

    /// <summary>
    /// Replaces both the bands and the qualifier check used by OnPaint, then repaints.
    /// </summary>
    internal void SetGradient(Gradient gradient)
    {
      this.gradient = gradient;
      Invalidate();
    }

    /// <summary>
    /// Clamps only when both a value and a range exist; otherwise it returns deflectionValue
    /// unchanged, including null or NaN.
    /// </summary>
    private double? GetNormalizedDeflectionValue(double minimum, double maximum)
    {
      if (deflectionValue != null && range.HasValue)
      {
        if (deflectionValue <= minimum)
        {
          return minimum;
        }
        else if (deflectionValue >= maximum)
        {
          return maximum;
        }
      }

      return deflectionValue;
    }

    /// <summary>
    /// Theme changed event handler so that instances get notifications
    /// </summary>
    private void ThemeChanged(Object sender, EventArgs e)
    {
      // Repaints so the next paint reads the new ActiveTheme.
      Invalidate();
    }
    #endregion
  }
}
