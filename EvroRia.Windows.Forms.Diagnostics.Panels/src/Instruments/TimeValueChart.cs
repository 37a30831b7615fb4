/*
 * Draws a time-based chart that stacks an optional fault strip above a graph of traces, with an
 * optional info area below, and renders it through a cached back-buffer bitmap. Time is tracked in
 * two ways: as data extents, startOfData to endOfData, and as a view window, startOfView plus
 * spanOfView. The extents are rebuilt lazily from channels, trace histories and fault incidents
 * whenever timeExtentsKnown is false, and zoom, pan and selection calls clamp the view into them.
 * Layout rectangles are rebuilt only when layoutDirty is set, and the bitmap is redrawn only when
 * contentsValid is false; OnPaint runs layout first, redraws if needed, then copies the bitmap to
 * the screen. Mouse handlers share mouseDownPoint and drag flags to move the splitter between
 * fault and graph areas and to classify drags as horizontal or vertical, while screen X and time
 * convert linearly across GraphRectangle and the view window.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Windows.Forms.Themed;
using SapiLayer1;

#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class TimeValueChart : UserControl
    {
        #region Members

        /// <summary>
        /// Smallest view span allowed, in 100 ns DateTime ticks: 100000 ticks is 10 ms.
        /// TimeSpanValid rejects anything shorter, and zooming in stops at this width.
        /// </summary>
        private const long MinimumTimeSpanTicks = 100000;
        /// <summary>
        /// Initial view span: 1200000000 ticks at 100 ns each is 120 seconds. The constructor also
        /// uses it to give endOfData a placeholder distance from startOfData before any data is
        /// known.
        /// </summary>
        private const long DefaultAutoScrollSpanTicks = 1200000000;

        /// <summary>
        /// Used by OnMouseMove as the distance in pixels the pointer must travel from
        /// mouseDownPoint before a drag's direction is decided; exposed through PixelTolerance.
        /// </summary>
        private int pixelTolerance = 9;
        /// <summary>
        /// Set only while showBorder is true; it is one pixel narrower and shorter than the client
        /// area, so the right and bottom edges drawn by DrawRectangle still land inside the
        /// control.
        /// </summary>
        private Rectangle borderRectangle = Rectangle.Empty;
        /// <summary>
        /// The area inside the border, or inside the client edge when there is no border, shrunk by
        /// one pixel per side. OnPaint uses it as the clip region, and RecalculateLayout builds
        /// every sub-area from it.
        /// </summary>
        private Rectangle drawingSpaceRectangle = Rectangle.Empty;
        private bool showBorder = true;
        /// <summary>
        /// Last point handled by OnMouseMove; a move event reported at the same point is ignored.
        /// </summary>
        private Point lastMouseLocation = new Point(0, 0);
        /// <summary>
        /// Height in pixels of the fault strip when faults are shown. The constructor sets it to
        /// 100, and a splitter drag sets it to the mouse's client Y.
        /// </summary>
        private int splitPosition = -1;

        private bool showInfoArea = true;
        /// <summary>
        /// True until CurrentTime first accepts a value; while it is true, the view follows the new
        /// current time even if the old cursor was off screen.
        /// </summary>
        private bool initialView = true;

        /// <summary>
        /// Raised after CurrentTime accepts a new value, before the repaint is requested.
        /// </summary>
        public event EventHandler CurrentTimeChanged;
        /// <summary>
        /// Relayed from timeSelection's own SelectionChanged, keeping its sender.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raised through OnTimeExtentsChanged when SetViewRegion changes the view and when
        /// CalculateTimeExtents rebuilds the data extents.
        /// </summary>
        public event EventHandler TimeExtentsChanged;
        /// <summary>
        /// Relayed from graphArea's TraceSelected, keeping its sender.
        /// </summary>
        public event EventHandler TraceSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the sub-areas after InitializeComponent, handing each of them this chart, with
        /// the utensils created first. The view starts at startOfData, which is still the default
        /// DateTime here, and spans two minutes.
        /// </summary>
        public TimeValueChart()
        {
            // Double buffering and user painting let OnPaint draw everything itself, and
            // ResizeRedraw repaints on every resize.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            InitializeComponent();

            utensils = new ChartUtensils(this);
            timeSelection = new ChartTimeSelection(this);
            // The lambda relays the selection event to this control's subscribers only when any
            // are attached.
            timeSelection.SelectionChanged += (sender, e) => { if (SelectionChanged != null) SelectionChanged(sender, e); };
            graphArea = new ChartGraphArea(this);
            graphArea.TraceSelected += (sender, e) => { if (TraceSelected != null) TraceSelected(sender, e); };
            infoArea = new ChartInfoArea(this);
            faultArea = new ChartFaultArea(this);

            spanOfView = new TimeSpan(DefaultAutoScrollSpanTicks);

            // Initialize to have something other than Time.MinValue and Time.MaxValue as default bounds
            endOfData = startOfData + spanOfView;

            startOfView = startOfData;

            // Subscribes to the process-wide theme provider; Dispose removes the handler, because
            // otherwise the static provider would keep a reference to this control.
            ThemeProvider.GlobalInstance.ThemeChanged += ThemeChanged;

            // Initial fault strip height, used by RecalculateLayout whenever ShowFaults is true.
            splitPosition = 100;

            ShowLabels = true;
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Releases the sub-areas, the back buffer and the designer container only when disposing
        /// from code, and unhooks the theme handler before anything else.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ThemeProvider.GlobalInstance.ThemeChanged -= ThemeChanged;
                graphArea.Dispose();
                utensils.Dispose();
                faultArea.Dispose();
                // The back buffer may be absent if the control was never painted or if a layout
                // change just discarded it.
                if (backBuffer != null)
                    {
                        backBuffer.Dispose();
                        backBuffer = null;
                    }
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        private static ThemeDefinition ActiveTheme
        {
            get { return ThemeProvider.GlobalInstance.ActiveTheme; }
        }

        public ChartFaultArea FaultArea
        {
            get { return faultArea; }
        }

        public ChartInfoArea InfoArea
        {
            get { return infoArea; }
        }

        public ChartGraphArea GraphArea
        {
            get { return graphArea; }
        }

        /// <summary>
        /// Delegates to graphArea; OnMouseMove reads it to cancel a trace drag or resize once a
        /// drag turns out to be horizontal.
        /// </summary>
        public Trace SelectedTrace
        {
            get { return graphArea.SelectedTrace; }
            set { graphArea.SelectedTrace = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChartUtensils Utensils
        {
            get { return utensils; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TraceCollection Traces
        {
            get { return graphArea.Traces; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChartTimeSelection TimeSelection
        {
            get { return timeSelection; }
        }

        /// <summary>
        /// Called from SetViewRegion and CalculateTimeExtents; a derived class can override it to
        /// react to view or extent changes.
        /// </summary>
        protected virtual void OnTimeExtentsChanged(EventArgs e)
        {
            if (TimeExtentsChanged != null)
                TimeExtentsChanged(this, e);
        }
        [DefaultValue(9), Category("Behaviour"), Description("Snap to trace distance")]
        public int PixelTolerance
        {
            get { return pixelTolerance; }
            set { pixelTolerance = value; }
        }

        public ChannelBaseCollection ActiveChannels
        {
            get { return activeChannels; }
        }

        public Rectangle DrawingSpaceRectangle
        {
            get { return drawingSpaceRectangle; }
        }

        /// <summary>
        /// A change marks the layout dirty, because the fault strip's height switches between zero
        /// and splitPosition.
        /// </summary>
        [DefaultValue(false), Category("Appearance"), Description("Show the fault display panel?")]
        public bool ShowFaults
        {
            get { return showFaults; }
            set
            {
                if (showFaults != value)
                {
                    showFaults = value;
                    MarkLayoutDirty();
                }
            }
        }

        [DefaultValue(SamplePointVisibility.None), Category("Appearance"), Description("Defines when to show sample points")]
        public SamplePointVisibility ShowSamplePoints { get; set; }

        [DefaultValue(true), Category("Appearance"), Description("Defines when to show labels")]
        public bool ShowLabels { get; set; }

        [DefaultValue(true), Category("Appearance"), Description("Defines whether to show the information area")]
        public bool ShowInfoArea
        {
            get { return showInfoArea; }
            set
            {
                if (value != showInfoArea)
                {
                    showInfoArea = value;
                    MarkLayoutDirty();
                }
            }
        }

        [DefaultValue(true), Category("Appearance"), Description("Show a border?")]
        public bool ShowBorder
        {
            get { return showBorder; }
            set
            {
                if (showBorder != value)
                {
                    showBorder = value;
                    MarkLayoutDirty();
                }
            }
        }

        /// <summary>
        /// A change only redraws the contents, not the layout; OnPaint consults it in design mode
        /// when the graph has no traces.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool ShowNoDataIndication
        {
            get { return showNoDataIndication; }
            set
            {
                if (showNoDataIndication != value)
                {
                    showNoDataIndication = value;
                    InvalidateContents(false);
                }
            }
        }

        /// <summary>
        /// Each read first recomputes the extents if they were invalidated, so the value reflects
        /// the current channels and traces.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime StartOfData
        {
            get
            {
                CalculateTimeExtents();
                return startOfData;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime EndOfData
        {
            get
            {
                CalculateTimeExtents();
                return endOfData;
            }
        }

        /// <summary>
        /// Also recomputes the extents before subtracting; zoom and pan code compares the view
        /// against this span.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private TimeSpan SpanOfData
        {
            get
            {
                CalculateTimeExtents();
                return endOfData - startOfData;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle GraphRectangle
        {
            get { return graphArea.Footprint; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime StartOfView
        {
            get
            {
                CalculateTimeExtents();
                return startOfView;
            }
        }

        /// <summary>
        /// The setter silently ignores spans shorter than MinimumTimeSpanTicks. A valid span
        /// invalidates the extents, so the next reader recomputes them and re-checks the view start
        /// against the data.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TimeSpan SpanOfView
        {
            get
            {
                CalculateTimeExtents();
                return spanOfView;
            }
            set
            {
                if (TimeSpanValid(value.Ticks))
                {
                    spanOfView = value;
                    InvalidateTimeExtents();
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TimeExtentsKnown
        {
            get { return timeExtentsKnown; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SplitterDragging
        {
            get { return splitterDragging; }
        }

        /// <summary>
        /// A non-null value centers the view on the selected time, then the contents are redrawn so
        /// the selected-time needle appears; null only removes the needle.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime? SelectedTime
        {
            get { return selectedTime; }
            set
            {
                selectedTime = value;

                if (selectedTime.HasValue)
                {
                    // Example: with a 120 s view and a selection 30 s after the data start, start
                    // comes out 30 s before the data, is raised to StartOfData, and MoveViewRegion
                    // then clamps the end.
                    DateTime start = selectedTime.Value - TimeSpan.FromMilliseconds(SpanOfView.TotalMilliseconds / 2.0);

                    if (start < StartOfData)
                    {
                        start = StartOfData;
                    }

                    MoveViewRegion(start);
                }

                InvalidateContents(false);
            }
        }

        /// <summary>
        /// Accepts a new time only when the extents are known, the value differs from the current
        /// one, and it is not before startOfData. It is also refused past endOfData unless
        /// SapiManager reports online. An accepted value may push endOfData forward and scroll the
        /// view.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime CurrentTime
        {
            get { return currentTime; }
            set
            {
                CalculateTimeExtents();

                if (timeExtentsKnown)
                {
                    if (currentTime == value)
                        return;

                    if (value < startOfData)
                        return;

                    // Do not update current time beyond end of data unless viewing live data
                    if (value > endOfData && !SapiManager.GlobalInstance.Online)
                    {
                        return;
                    }

                    DateTime timeEndView = startOfView + spanOfView;

                    // Visibility is judged for the old currentTime before it is overwritten; the
                    // view follows only if the old cursor was on screen or this is the first
                    // update, so a user who scrolled away is not pulled back.
                    bool cursorVisible = StartOfView <= currentTime && currentTime <= timeEndView;

                    currentTime = value;

                    // If data streams in and that cursor jumps past the end of the
                    // existing data force the end of data boundary to extend.
                    if (endOfData < value)
                    {
                        // Extends endOfData directly without a full recalculation, so the
                        // MoveViewRegion below can scroll up to the new time.
                        endOfData = value;
                    }

                    // Scrolls forward so the new time sits at the right edge: with a view from 0 s
                    // to 120 s and a value of 130 s, the new start is 10 s.
                    if (initialView || cursorVisible)
                    {
                        if (value > timeEndView)
                        {
                            MoveViewRegion(value - spanOfView);
                        }
                    }

                    // Scrolls back so the new time sits at the left edge when it falls before the
                    // view start.
                    if (initialView || cursorVisible)
                    {
                        if (value < StartOfView)
                        {
                            MoveViewRegion(value);
                        }
                    }

                    if (CurrentTimeChanged != null)
                    {
                        CurrentTimeChanged(this, new EventArgs());
                    }

                    InvalidateContents(false);
                    // Cleared only after an accepted update, so the first accepted time always
                    // pulls the view along.
                    initialView = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Three quarters of the theme font height in pixels, so a 16 px font gives 12; DrawLabel
        /// sizes its marker triangles with the same proportion.
        /// </summary>
        internal static int LabelWidth(IChartArea area)
        {
            return area.Utensils.ThemeFont.Height * 3 / 4;
        }

        /// <summary>
        /// Draws a vertical marker at x across the area's footprint, with filled triangles pointing
        /// inward from the top and bottom edges. Unless the style is NoLineOrLabelText, it also
        /// draws the line and vertical text between the triangles. Active markers use the active
        /// brush and pen, others the inactive ones.
        /// </summary>
        internal static void DrawLabel(Graphics graphics, int x, string label, bool active, IChartArea area,
                                       StyledChartLabel.DrawStyle style)
        {
            Brush labelBrush = active ? area.Utensils.ActiveMarkerBrush : area.Utensils.InactiveMarkerBrush;
            Pen linePen = active ? area.Utensils.ActiveMarkerPen : area.Utensils.InactiveMarkerPen;

            Rectangle areaFootprint = area.Footprint;

            int triangleHeight = (int)(3 * area.Utensils.ThemeFont.Height / 4.0f);
            // The triangle half-width is two thirds of its height, so a height of 12 gives a
            // radius of 8 and a triangle 16 px wide.
            int triangleRadius = 2 * triangleHeight / 3;

            if (style != StyledChartLabel.DrawStyle.NoLineOrLabelText)
            {
                // Draw Line
                graphics.DrawLine(linePen, x, areaFootprint.Top, x, areaFootprint.Bottom);
            }
            
            // Draw Bottom Triangle
            Point[] triangleBottom = new Point[3];
            triangleBottom[0] = new Point(x, areaFootprint.Bottom - triangleHeight);
            triangleBottom[1] = new Point(x + triangleRadius, areaFootprint.Bottom);
            triangleBottom[2] = new Point(x - triangleRadius, areaFootprint.Bottom);
            graphics.FillPolygon(labelBrush, triangleBottom);

            // Draw Top Triangle
            Point[] triangleTop = new Point[3];
            triangleTop[0] = new Point(x, areaFootprint.Top + triangleHeight);
            triangleTop[1] = new Point(x + triangleRadius, areaFootprint.Top);
            triangleTop[2] = new Point(x - triangleRadius, areaFootprint.Top);
            graphics.FillPolygon(labelBrush, triangleTop);

            if (style != StyledChartLabel.DrawStyle.NoLineOrLabelText)
            {
                // Draw Label Text
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                
                RectangleF labelRect;
                // The text normally fills the strip from the area's left edge up to x;
                // MarkerOnlyLabelFirst places it in the strip from x to the right edge instead,
                // with the opposite line alignment.
                if (style != StyledChartLabel.DrawStyle.MarkerOnlyLabelFirst)
                {
                    labelRect = new RectangleF(areaFootprint.Left, areaFootprint.Top + triangleHeight, x - areaFootprint.Left, areaFootprint.Height - triangleHeight * 2);
                    stringFormat.LineAlignment = StringAlignment.Near;
                }
                else
                {
                    labelRect = new RectangleF(x, areaFootprint.Top + triangleHeight, areaFootprint.Right - x, areaFootprint.Height - triangleHeight * 2);
                    stringFormat.LineAlignment = StringAlignment.Far;
                }

                // The text is laid out vertically, so it runs along the marker line rather than
                // across it.
                stringFormat.FormatFlags = StringFormatFlags.DirectionRightToLeft | StringFormatFlags.DirectionVertical;

                graphics.DrawString(label, area.Utensils.ThemeFont, labelBrush, labelRect, stringFormat);
            }
        }

        #region Event Handlers

        /// <summary>
        /// Rebuilds the drawing utensils from the new theme, then forces a full layout, since the
        /// label heights depend on the theme font.
        /// </summary>
        private void ThemeChanged(object sender, EventArgs e)
        {
            utensils.ConstructUtensils(ActiveTheme);
            MarkLayoutDirty();
        }

        #endregion

        /// <summary>
        /// Replaces the channel collection that CalculateTimeExtents scans, and clears any time
        /// selection made against the old channels before the fault area is told about the change.
        /// </summary>
        public void SetActiveChannels(ChannelBaseCollection activeChannels)
        {
            this.activeChannels = activeChannels;
            TimeSelection.ClearSelection();

            faultArea.UpdateActiveChannels();
        }

        /// <summary>
        /// Layout runs first because it may discard the back buffer and invalidate the contents.
        /// The bitmap is redrawn only when contentsValid is false; otherwise the cached image is
        /// copied as it is. The drawing order is background, border, faults, graph, selection,
        /// needles, info area, graph outline, then the no-data state.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            RecalculateLayout();

            if (!contentsValid)
            {
                CalculateTimeExtents();

                if (backBuffer == null)
                {
                    // A zero-size control gets no bitmap and paints nothing; returning here also
                    // leaves contentsValid false, so the next paint tries again.
                    if (0 >= ClientSize.Width || 0 >= ClientSize.Height)
                        return;
                    backBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
                }

                // backGraphics is disposed at the end of this block, while backBuffer persists
                // across paints until layout or disposal frees it.
                Graphics backGraphics = Graphics.FromImage(backBuffer);

                // erase entire area
                backGraphics.FillRectangle(utensils.ControlBackgroundBrush, ClientRectangle);

                // show outline of control
                if (showBorder)
                    backGraphics.DrawRectangle(utensils.ControlBorderPen, borderRectangle);

                // show fault display
                faultArea.Draw(backGraphics);

                // chart drawable area, set clip region to graph area
                backGraphics.SetClip(drawingSpaceRectangle);

                // draw graph area
                graphArea.Draw(backGraphics);

                // clip region to time selection and fault area
                backGraphics.SetClip(Rectangle.Union(faultArea.Footprint, graphArea.Footprint));

                timeSelection.Draw(backGraphics);

                // reset clip region
                backGraphics.SetClip(drawingSpaceRectangle);

                // The selected-time needle is drawn before the current-time needle, so where both
                // fall at one spot the current-time colors end up on top.
                if (selectedTime.HasValue)
                {
                    DrawNeedle(backGraphics, selectedTime.Value, Utensils.ActiveMarkerPen, Utensils.ActiveMarkerBrush);
                }

                DrawNeedle(backGraphics, currentTime, Utensils.CurrentTimePen, Utensils.CurrentTimeBrush);

                if (showInfoArea)
                    infoArea.Draw(backGraphics);

                backGraphics.SetClip(drawingSpaceRectangle);

                // draw outline around graph
                backGraphics.DrawRectangle(utensils.GraphBorderPen, GraphRectangle);
                // With no traces, the theme's no-data picture is drawn at run time, and in design
                // mode only when ShowNoDataIndication is set.
                if(graphArea.Traces.Count == 0)
                {
                    if (!SapiManager.GlobalInstance.DesignMode || ShowNoDataIndication)
                    {
                        ThemeProvider.GlobalInstance.ActiveTheme.DrawNoDataState(backGraphics, GraphRectangle);
                    }
                }
                
                backGraphics.Dispose();
                contentsValid = true;
            }

            e.Graphics.DrawImageUnscaled(backBuffer, 0, 0);
        }

        /// <summary>
        /// Skips a time of zero ticks, which is the DateTime default, so an unset currentTime draws
        /// nothing. It also skips unknown extents, an empty graph rectangle and positions outside
        /// the clip. Otherwise it draws a line the height of the graph plus a triangle whose tip
        /// touches the graph bottom and which reaches one font height below it.
        /// </summary>
        private void DrawNeedle(Graphics g, DateTime time, Pen pen, Brush brush)
        {
            if (time.Ticks == 0)
                return;

            if (!timeExtentsKnown)
                return;

            if (0 >= GraphRectangle.Width || 0 >= GraphRectangle.Height)
                return;

            int needleX = GetScreenXFromTime(time);

            // Compared against the clip set by OnPaint, so a needle whose time lies outside the
            // visible drawing space is not drawn.
            if (needleX < g.ClipBounds.Left)
                return;

            if (needleX > g.ClipBounds.Right)
                return;

            g.DrawLine(pen, needleX, GraphRectangle.Bottom, needleX, GraphRectangle.Top);

            int triangleHeight = (int)Math.Ceiling(utensils.ThemeFont.GetHeight());
            // Same two-thirds ratio as DrawLabel: a font 15 px high gives a triangle 15 px tall
            // and 20 px wide.
            int triangleRadius = 2 * triangleHeight / 3;

            Point[] points = new Point[3];
            points[0] = new Point(needleX, GraphRectangle.Bottom);
            points[1] = new Point(needleX + triangleRadius, GraphRectangle.Bottom + triangleHeight);
            points[2] = new Point(needleX - triangleRadius, GraphRectangle.Bottom + triangleHeight);

            g.FillPolygon(brush, points);
        }

        /// <summary>
        /// Defers the work: RecalculateLayout reads the flag on the next paint, rebuilds the
        /// rectangles and discards the back buffer.
        /// </summary>
        private void MarkLayoutDirty()
        {
            layoutDirty = true;
            Invalidate();
        }

        /// <summary>
        /// Requests a repaint without clearing contentsValid, so the cached bitmap is reused unless
        /// something else has invalidated it.
        /// </summary>
        public void InvalidateChartDisplay()
        {
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            MarkLayoutDirty();
            base.OnSizeChanged(e);
        }

        // Update all sub rectangles of the chart control, getting the
        // layout dimensions from the current theme
        public void RecalculateLayout()
        {
            // Derives the rectangles from the client area in a fixed order: border, drawing space,
            // fault strip, graph area, info area, then the splitter band. The sub-areas receive
            // their rectangles here, so their Footprint values are current only after this has
            // run.
            if (layoutDirty)
            {
                drawingSpaceRectangle = ClientRectangle;

                if (showBorder)
                {
                    // compute outside border rectangle
                    borderRectangle = new Rectangle(ClientRectangle.Location,
                                            new Size(ClientRectangle.Size.Width - 1,
                                            ClientRectangle.Size.Height - 1));

                    drawingSpaceRectangle = borderRectangle;
                }

                // compute drawing space rectangle
                drawingSpaceRectangle = new Rectangle(new Point(drawingSpaceRectangle.Location.X + 1, drawingSpaceRectangle.Location.Y + 1),
                                        new Size(drawingSpaceRectangle.Width - 2, drawingSpaceRectangle.Height - 2));

                // Height of one line of label text in pixels, rounded up.
                int labelTextHeight = (int)Math.Ceiling(utensils.ThemeFont.GetHeight());

                // The strip takes splitPosition pixels when faults are shown and none otherwise,
                // so without faults the graph starts at the top of the drawing space.
                int faultAreaHeight = showFaults ? splitPosition : 0;

                // Compute the fault display area
                Rectangle faultRectangle = new Rectangle(drawingSpaceRectangle.X,
                                                         drawingSpaceRectangle.Y,
                                                         drawingSpaceRectangle.Width,
                                                         faultAreaHeight);

                // Shrinks the strip by two pixels on every side, leaving a gap against the border
                // and the graph.
                faultRectangle.Inflate(-2, -2);

                faultArea.RecalculateLayout(faultRectangle);

                // Compute the graph drawing area
                Rectangle graphRectangle = new Rectangle(drawingSpaceRectangle.X,
                                                         drawingSpaceRectangle.Y + faultAreaHeight,
                                                         drawingSpaceRectangle.Width,
                                                         drawingSpaceRectangle.Height - faultAreaHeight);

                graphRectangle.Inflate(-2, -2);

                Rectangle graphAreaRectangle = new Rectangle();
                graphAreaRectangle.Location = graphRectangle.Location;

                // graph area has a space for each of the labels at the top and bottom,
                // and about 1/2 a space above the info area (which knows how to size itself),
                // if the information area is visible.

                int linesInBottomArea = showInfoArea ? 3 : 1;

                // Leaves three label lines below the graph when the info area is shown and one
                // otherwise. For example, a graph rectangle 300 px high with 15 px lines gives a
                // graph area 255 px high.
                graphAreaRectangle.Size = new Size(graphRectangle.Width, graphRectangle.Height -
                                          (linesInBottomArea * labelTextHeight));

                graphArea.RecalculateLayout(graphAreaRectangle);
                // The info area receives the whole graph rectangle, including the band reserved
                // below the graph area.
                infoArea.RecalculateLayout(graphRectangle);

                // The splitter band is the gap between the bottom of the fault strip and the top
                // of the graph area; OnMouseMove and OnMouseDown hit-test against it.
                splitRectangle = new Rectangle(drawingSpaceRectangle.X,
                                               faultRectangle.Bottom,
                                               drawingSpaceRectangle.Width,
                                               graphAreaRectangle.Top - faultRectangle.Bottom);
                // Get rid of the contextbitmap to prevent reusing when
                // not applicable
                if (backBuffer != null)
                {
                    // Dropping the bitmap makes the next OnPaint allocate a new one at the current
                    // client size.
                    backBuffer.Dispose();
                    backBuffer = null;
                }

                // Any layout change needs a full redraw of the contents.
                InvalidateContents(false);
                layoutDirty = false;
            }
        }

        /// <summary>
        /// Over the splitter band, or during a splitter drag, shows the split cursor and moves the
        /// split line within limits. Elsewhere it decides, once per press, whether a selection or
        /// trace drag is mostly vertical, which drops the time selection, or horizontal, which
        /// cancels the trace drag or resize. It then sets the cursor by the area under the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point ptClient = new Point(e.X, e.Y);

            // get more mouse events sent to OnMouseMove. Mouse events are
            // not sent when the mouse isn't moved.
            if (lastMouseLocation != ptClient)
            {
                lastMouseLocation = ptClient;

                if (splitRectangle.Contains(ptClient) || splitterDragging)
                {
                    Cursor = Cursors.HSplit;

                    if (splitterDragging)
                    {
                        // The splitter may move only from 10 px below the fault strip's top to 10
                        // px above the graph bottom; points outside that band are ignored and the
                        // split stays where it was.
                        Rectangle allowedSplitterArea = new Rectangle(drawingSpaceRectangle.X,
                                                                      faultArea.Footprint.Y + 10,
                                                                      drawingSpaceRectangle.Width,
                                                                      GraphRectangle.Bottom -
                                                                      faultArea.Footprint.Y - 20);
                        if (allowedSplitterArea.Contains(ptClient))
                        {
                            splitPosition = e.Y;
                            MarkLayoutDirty();
                        }
                    }
                }
                else
                {
                    // determine direction if not already done so
                    if (!mouseDragDirectionDetermined)
                    {
                        if (timeSelection.SelectionInProgress ||
                            (SelectedTrace != null &&
                             (ResizableChartGraphic.ResizingInProgress || SelectedTrace.IsBeingDragging)))
                        {
                            PointF pointDrag = new PointF(ptClient.X - mouseDownPoint.X,
                                                         ptClient.Y - mouseDownPoint.Y);

                            // No decision is made until the pointer is more than PixelTolerance
                            // pixels from the press point, so small jitters cancel nothing.
                            if (Length(pointDrag) > PixelTolerance)
                            {
                                PointF unit = Unitize(pointDrag);
                                PointF vertical = new PointF(0.0f, 1.0f);

                                double dotProduct = DotProduct(unit, vertical);

                                // The dot product of the unit drag with straight down is the
                                // cosine of the angle from vertical, so above 0.80 in absolute
                                // value means within about 37 degrees of vertical. For example, a
                                // drag of (3, 10) has a unit Y of about 0.96 and counts as
                                // vertical.
                                if (Math.Abs(dotProduct) > 0.80)
                                {
                                    // vertical drag
                                    timeSelection.ClearSelection();
                                }
                                else
                                {
                                    // horizontal drag
                                    if (SelectedTrace != null)
                                    {
                                        if (SelectedTrace.IsBeingDragging)
                                            SelectedTrace.CancelTraceDrag();

                                        if (ResizableChartGraphic.ResizingInProgress)
                                            SelectedTrace.CancelTraceResize();
                                    }
                                }
                                // Set only once a decision is made, so the remaining moves of the
                                // same drag skip the test; OnMouseDown re-arms it.
                                mouseDragDirectionDetermined = true;
                            }
                        }
                    }

                    if (GraphRectangle.Contains(ptClient) || faultArea.Footprint.Contains(ptClient))
                    {
                        Cursor = Cursors.Cross;
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                    }
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Ends any splitter drag as the pointer leaves, then redraws the contents.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            splitterDragging = false;
            InvalidateContents(false);
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Records the press point for the drag-direction test. A press inside the splitter band
        /// starts a splitter drag; elsewhere, if the extents are known, it re-arms the direction
        /// test and redraws.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseDownPoint = new Point(e.X, e.Y);

            if (splitRectangle.Contains(mouseDownPoint))
            {
                splitterDragging = true;
            }
            else
            {
                if (timeExtentsKnown)
                {
                    mouseDragDirectionDetermined = false;
                    InvalidateContents(false);
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            splitterDragging = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Sets the view to the current selection and then clears it; an invalid selection changes
        /// nothing. SetViewRegion still crops the range to the data.
        /// </summary>
        public void ViewSelection()
        {
            if (timeSelection.SelectionValid)
            {
                SetViewRegion(timeSelection.SelectionBegin, timeSelection.SelectionEnd);
                timeSelection.ClearSelection();
            }
        }

        /// <summary>
        /// Sets the view to the whole data range, and does nothing while no extents can be
        /// computed.
        /// </summary>
        public void ViewAll()
        {
            CalculateTimeExtents();

            if (timeExtentsKnown)
            {
                SetViewRegion(startOfData, endOfData);
            }
        }

        /// <summary>
        /// Zooming in is possible while the view spans more than 10 ms, and zooming out while the
        /// view is shorter than the data. Both answers are false while the extents are unknown.
        /// </summary>
        public bool CanZoom(ZoomDirection direction)
        {
            bool result = false;

            CalculateTimeExtents();

            if (timeExtentsKnown)
            {
                switch (direction)
                {
                    case ZoomDirection.ZoomIn:
                        if (spanOfView.Ticks > MinimumTimeSpanTicks)
                        {
                            result = true;
                        }
                        break;
                    case ZoomDirection.ZoomOut:
                        if (spanOfView < SpanOfData)
                        {
                            result = true;
                        }
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Scales the view span by the percentage around the middle of the view, then clamps it
        /// into the data. Example: zooming in by 50 on a 120 s view that starts 100 s into the data
        /// gives a middle of 160 s and a width of 60 s, so the view becomes 130 s to 190 s if that
        /// fits. Zooming out to the data span or beyond snaps the view to all the data.
        /// </summary>
        public void Zoom(int percentage, ZoomDirection direction)
        {
            // ignore zero percentages
            if (percentage <= 0)
                return;

            CalculateTimeExtents();

            // Since && binds tighter than ||, zooming in goes ahead whatever the extents state,
            // while zooming out needs known extents and a view that does not already equal the
            // data span.
            if (timeExtentsKnown && direction == ZoomDirection.ZoomOut && SpanOfData != spanOfView ||
                 direction == ZoomDirection.ZoomIn)
            {
                // keep the middle of the view in the same place
                long middle = startOfView.Ticks + spanOfView.Ticks / 2;

                long start = startOfView.Ticks;
                long width = spanOfView.Ticks;

                if (direction == ZoomDirection.ZoomOut)
                {
                    width = width + ((width * percentage) / 100);
                }
                else if (direction == ZoomDirection.ZoomIn)
                {
                    // A percentage of 100 or more would make the width zero or negative; any width
                    // below 10 ms is raised to the minimum.
                    width = width - ((width * percentage) / 100);
                    if (!TimeSpanValid(width))
                    {
                        width = MinimumTimeSpanTicks;
                    }
                }

                if (width >= SpanOfData.Ticks)
                {
                    width = SpanOfData.Ticks;
                    start = startOfData.Ticks;
                }
                else
                {
                    start = middle - width / 2;
                    // Keeps the window inside the data: a start at or before the data start moves
                    // to startOfData, and an end past the data pulls the start back by the
                    // overflow.
                    if (start <= startOfData.Ticks)
                    {
                        start = startOfData.Ticks;
                    }
                    else if (start + width > endOfData.Ticks)
                    {
                        start = endOfData.Ticks - width;
                    }
                }

                SetViewRegion(new DateTime(start), new DateTime(start + width));
            }
        }

        /// <summary>
        /// Pans without changing the span, clamping the end to endOfData here and leaving the start
        /// to SetViewRegion. When the view already covers all the data, nothing moves.
        /// </summary>
        public void MoveViewRegion(DateTime timeStartView)
        {
            // If the data area is wider than the window, then keep the view
            // within the data
            if (spanOfView < SpanOfData)
            {
                if (timeStartView + spanOfView > endOfData)
                {
                    timeStartView = endOfData - spanOfView;
                }
                SetViewRegion(timeStartView, spanOfView);
            }
        }

        /// <summary>
        /// A width under 10 ms is raised to the minimum instead of rejected.
        /// </summary>
        public void SetViewRegion(DateTime timeStartView, TimeSpan width)
        {
            if (!TimeSpanValid(width.Ticks))
            {
                width = new TimeSpan(MinimumTimeSpanTicks);
            }
            SetViewRegion(timeStartView, timeStartView + width);
        }

        /// <summary>
        /// Accepts the two ends in either order and clamps each into the data extents; a range
        /// under 10 ms before clamping is ignored. If clamping collapses the range to a single
        /// instant, the view and event stay untouched.
        /// </summary>
        public void SetViewRegion(DateTime timeStartView, DateTime timeEndView)
        {
            CalculateTimeExtents();

            if (timeExtentsKnown && TimeSpanValid(timeStartView, timeEndView))
            {
                // Crop to data extends
                if (timeStartView > endOfData)
                {
                    timeStartView = endOfData;
                }
                else if (timeStartView < startOfData)
                {
                    timeStartView = startOfData;
                }

                if (timeEndView > endOfData)
                {
                    timeEndView = endOfData;
                }
                else if (timeEndView < startOfData)
                {
                    timeEndView = startOfData;
                }

                if (timeStartView != timeEndView)
                {
                    if (timeStartView < timeEndView)
                    {
                        spanOfView = timeEndView - timeStartView;
                        startOfView = timeStartView;
                    }
                    else
                    {
                        spanOfView = timeStartView - timeEndView;
                        startOfView = timeEndView;
                    }

                    InvalidateContents(false);

                    OnTimeExtentsChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Maps a pixel to a time with ticks = span × (x − left) / width. For example, a 120 s view
        /// across 600 px with x 150 px right of the left edge gives 30 s after startOfView. A
        /// result outside DateTime's range is logged and startOfView is returned instead.
        /// </summary>
        public DateTime GetTimeFromScreenX(int x)
        {
            CalculateTimeExtents();
            long relativeTicks = (spanOfView.Ticks * (x - GraphRectangle.Left)) / GraphRectangle.Width;
            TimeSpan relativeInterval = new TimeSpan(relativeTicks);
            DateTime time = startOfView;
            try
            {
                time = startOfView + relativeInterval;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                StatusLog.Add(new StatusMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error: {0} Vars: relativeTicks {1}, this.spanOfView.Ticks {2}, x {3}, this.GraphRectangle.Left {4}, this.GraphRectangle.Width {5}.", ex.Message, relativeTicks, spanOfView.Ticks, x, GraphRectangle.Left, GraphRectangle.Width), StatusMessageType.Error, this));
            }
            return time;
        }

        /// <summary>
        /// Inverse of GetTimeFromScreenX: 30 s into a 120 s view across 600 px maps to the left
        /// edge plus 150. If the subtraction throws, the offset stays at MinimumTimeSpanTicks after
        /// logging.
        /// </summary>
        public int GetScreenXFromTime(DateTime time)
        {
            CalculateTimeExtents();

            TimeSpan relativeInterval = new TimeSpan(MinimumTimeSpanTicks);
            long totalInterval = spanOfView.Ticks;
            try
            {
                relativeInterval = time - startOfView;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                StatusLog.Add(new StatusMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error: {0} Vars: time {1}, this.startOfView {2}", ex.Message, time, startOfView), StatusMessageType.Error, this), false);
            }
            long relativeTicks = relativeInterval.Ticks;
            return GraphRectangle.Left + (int)((relativeTicks * GraphRectangle.Width) / totalInterval);
        }

        /// <summary>
        /// True for spans of at least 10 ms, the shortest view the chart allows.
        /// </summary>
        public static bool TimeSpanValid(long ticks)
        {
            return ticks >= MinimumTimeSpanTicks;
        }

        /// <summary>
        /// Order-independent: the span is the absolute difference between the two times.
        /// </summary>
        public static bool TimeSpanValid(DateTime timeStartSpan, DateTime timeEndSpan)
        {
            long span = Math.Abs(timeEndSpan.Ticks - timeStartSpan.Ticks);
            return TimeSpanValid(span);
        }

        /// <summary>
        /// Clearing contentsValid makes the next OnPaint redraw the back buffer; updateNow paints
        /// at once instead of waiting for the message loop.
        /// </summary>
        public void InvalidateContents(bool updateNow)
        {
            contentsValid = false;
            Invalidate();
            if (updateNow)
                Update();
        }

        /// <summary>
        /// Acts only when the extents were known, so repeated calls are cheap; the next
        /// CalculateTimeExtents, reached through a property getter or OnPaint, rebuilds them.
        /// </summary>
        public void InvalidateTimeExtents()
        {
            if (timeExtentsKnown)
            {
                timeExtentsKnown = false;
                InvalidateContents(false);
            }
        }

        /// <summary>
        /// Straight-line distance between two points, in their own units.
        /// </summary>
        public static double Distance(PointF pt1, PointF pt2)
        {
            PointF temp = new PointF(pt2.X - pt1.X, pt2.Y - pt1.Y);
            return Math.Sqrt(temp.X * temp.X + temp.Y * temp.Y);
        }

        private static double Length(PointF pt)
        {
            return Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y);
        }

        /// <summary>
        /// Scales a vector to length one; a zero vector returns (0, 0) rather than dividing by
        /// zero.
        /// </summary>
        private static PointF Unitize(PointF pt)
        {
            float length = (float)Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y);

            PointF unitPoint = new PointF(0.0f, 0.0f);

            if (length != 0)
            {
                unitPoint.X = pt.X / length;
                unitPoint.Y = pt.Y / length;
            }
            else
            {
                unitPoint.X = 0.0f;
                unitPoint.Y = 0.0f;
            }

            return unitPoint;
        }

        private static float DotProduct(PointF pt1, PointF pt2)
        {
            return (pt1.X * pt2.X + pt1.Y * pt2.Y);
        }

        /// <summary>
        /// Linear rescale from min..max to scaleMin..scaleMax: value 5 in 0..10 onto 100..200 gives
        /// 150. NaN maps to scaleMin.
        /// </summary>
        public static float Interpolate(float value, float min, float max, float scaleMin, float scaleMax)
        {
            if (float.IsNaN(value))
                return scaleMin;

            return scaleMin + (value - min) * (scaleMax - scaleMin) / (max - min);
        }

        public static double Interpolate(double value, double min, double max, double scaleMin, double scaleMax)
        {
            if (double.IsNaN(value))
                return scaleMin;

            return scaleMin + (value - min) * (scaleMax - scaleMin) / (max - min);
        }

        /// <summary>
        /// Does nothing while the extents are known. Otherwise it takes the earliest start and
        /// latest end over the active channels, each trace's instrument history, and every fault
        /// incident on SapiManager's active channels. If they give no positive range, the old
        /// extents stay, timeExtentsKnown remains false and the next call tries again.
        /// </summary>
        public void CalculateTimeExtents()
        {
            if (!timeExtentsKnown)
            {
                DateTime startAbsolute = DateTime.MaxValue;
                DateTime endAbsolute = DateTime.MinValue;

                if (activeChannels != null)
                {
                    // Channel start and end times count toward the range even before any trace has
                    // history.
                    foreach (Channel c in activeChannels)
                    {
                        startAbsolute = c.StartTime < startAbsolute ? c.StartTime : startAbsolute;
                        endAbsolute = c.EndTime > endAbsolute ? c.EndTime : endAbsolute;
                    }
                }

                foreach (Trace trace in Traces)
                {
                    DateTime? start = FirstTime(trace.Instrument);
                    DateTime? end = LastTime(trace.Instrument);

                    if (start != null && end != null)
                    {
                        startAbsolute = startAbsolute < start.Value ? startAbsolute : start.Value;
                        endAbsolute = endAbsolute > end.Value ? endAbsolute : end.Value;
                    }
                }

                // Loop over any Fault Code markers, as they may be the only data
                // not tied to a Tracebase
                if (SapiManager.GlobalInstance != null && SapiManager.GlobalInstance.ActiveChannels != null)
                {
                    // Fault incidents come from SapiManager's channels, not from the collection
                    // passed to SetActiveChannels.
                    foreach (Channel c in SapiManager.GlobalInstance.ActiveChannels)
                    {
                        foreach (FaultCode faultCode in c.FaultCodes)
                        {
                            foreach (FaultCodeIncident fci in faultCode.FaultCodeIncidents)
                            {
                                startAbsolute = startAbsolute < fci.StartTime ? startAbsolute : fci.StartTime;
                                endAbsolute = endAbsolute > fci.EndTime ? endAbsolute : fci.EndTime;
                            }
                        }
                    }
                }

                // A single instant, or no data at all, leaves timeExtentsKnown false.
                if (endAbsolute > startAbsolute)
                {
                    startOfData = startAbsolute;
                    endOfData = endAbsolute;

                    // Handle situation when extents changed and view is outside of extent
                    if (startOfData >= startOfView || startOfView >= endOfData)
                    {
                        // The view start returns to the data start when the data now begins at or
                        // after the old view start, or when the view begins at or past the data
                        // end; the span is kept.
                        startOfView = startOfData;
                    }

                    timeExtentsKnown = true;

                    // Raised every time the extents are rebuilt, which can happen inside a
                    // property getter.
                    OnTimeExtentsChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the last history index when its first sample is at or before the time. Otherwise
        /// it returns the index one before the entry GetCurrentAtTime finds, not going below 0, or
        /// 0 when no entry is found.
        /// </summary>
        public static int GetIndexAtOrBefore(DateTime time, InstrumentDataItem instrument)
        {
            int result = 0;

            if (instrument.History[instrument.History.Count - 1] != null && instrument.History[instrument.History.Count - 1].FirstSampleTime <= time)
            {
                result = instrument.History.Count - 1;
            }
            else
            {
                InstrumentValue value = instrument.History.GetCurrentAtTime(time);
                if (value != null)
                {
                    result = value.ItemIndex;
                    result = (result > 0) ? --result : result;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when the first history entry's last sample is at or after the time. Otherwise
        /// it returns the index one past the entry GetCurrentAtTime finds, not going beyond the
        /// last index, or the last index when no entry is found.
        /// </summary>
        public static int GetIndexAtOrAfter(DateTime time, InstrumentDataItem instrument)
        {
            int result = instrument.History.Count - 1;

            if (instrument.History[0] != null && instrument.History[0].LastSampleTime >= time)
            {
                result = 0;
            }
            else
            {
                InstrumentValue value = instrument.History.GetCurrentAtTime(time);
                if (value != null)
                {
                    result = value.ItemIndex;
                    result = (result < instrument.History.Count - 1) ? ++result : result;
                }
            }

            return result;
        }

        /// <summary>
        /// Null when the history is missing or empty, which CalculateTimeExtents treats as adding
        /// nothing.
        /// </summary>
        public static DateTime? FirstTime(InstrumentDataItem dataItem)
        {
            if (dataItem.History != null && dataItem.History.Count > 0)
            {
                return dataItem.History[0].FirstSampleTime;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Null under the same conditions as FirstTime; otherwise the last sample time of the
        /// newest history entry.
        /// </summary>
        public static DateTime? LastTime(InstrumentDataItem dataItem)
        {
            if (dataItem.History != null && dataItem.History.Count > 0)
            {
                return dataItem.History[dataItem.History.Count - 1].LastSampleTime;
            }
            else
            {
                return null;
            }
        }
        private ChartUtensils utensils;
        private ChartTimeSelection timeSelection;
        private ChartGraphArea graphArea;
        private ChartInfoArea infoArea;
        private ContextMenuStrip contextMenuFault;
        private IContainer components;
        private ToolStripMenuItem troubleshootFaultToolStripMenuItem;
        private ChartFaultArea faultArea;
        /// <summary>
        /// Cached image of the whole control; OnPaint creates it at client size, and layout changes
        /// and disposal dispose it.
        /// </summary>
        private Bitmap backBuffer;
        /// <summary>
        /// Cleared by InvalidateContents and set after OnPaint finishes redrawing the back buffer.
        /// </summary>
        private bool contentsValid;
        private bool showFaults;       
        private DateTime startOfData;
        private DateTime endOfData;                
        /// <summary>
        /// False until CalculateTimeExtents finds a positive data range; InvalidateTimeExtents
        /// clears it again.
        /// </summary>
        private bool timeExtentsKnown;        
        private DateTime startOfView;       
        private TimeSpan spanOfView;       
        /// <summary>
        /// Zero ticks means no current time has been accepted yet, and DrawNeedle draws nothing for
        /// it.
        /// </summary>
        private DateTime currentTime;
        /// <summary>
        /// Press point from OnMouseDown, the origin for the drag-direction test in OnMouseMove.
        /// </summary>
        private Point mouseDownPoint;
        private bool mouseDragDirectionDetermined;
        private Rectangle splitRectangle;
        private bool splitterDragging;
        private ChannelBaseCollection activeChannels;
        private bool showNoDataIndication;
        private DateTime? selectedTime;
        /// <summary>
        /// Set by MarkLayoutDirty and cleared when RecalculateLayout finishes.
        /// </summary>
        private bool layoutDirty;

        /// <summary>
        /// Builds the fault context menu with a single troubleshoot item whose click goes to
        /// OnClickTroubleshootFault, and applies localized resources to the menu, the item and the
        /// control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeValueChart));
            this.contextMenuFault = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.troubleshootFaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuFault.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuFault
            // 
            this.contextMenuFault.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.troubleshootFaultToolStripMenuItem});
            this.contextMenuFault.Name = "contextMenuFault";
            resources.ApplyResources(this.contextMenuFault, "contextMenuFault");
            // 
            // troubleshootFaultToolStripMenuItem
            // 
            this.troubleshootFaultToolStripMenuItem.Name = "troubleshootFaultToolStripMenuItem";
            resources.ApplyResources(this.troubleshootFaultToolStripMenuItem, "troubleshootFaultToolStripMenuItem");
            this.troubleshootFaultToolStripMenuItem.Click += new System.EventHandler(this.OnClickTroubleshootFault);
            // 
            // TimeValueChart
            // 
            this.Name = "TimeValueChart";
            resources.ApplyResources(this, "$this");
            this.contextMenuFault.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Stores the fault code in the menu item's Tag for the click handler and labels the item
        /// with the code's number and mode. The item is enabled only when the top-level control is
        /// a container application whose troubleshooting service reports Static or Dynamic support
        /// for the code.
        /// </summary>
        internal void ShowFaultGraphicContextMenu(Point point, FaultCode code)
        {
            troubleshootFaultToolStripMenuItem.Tag = code;
            troubleshootFaultToolStripMenuItem.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Format_TroubleshootFaultChartMenuItem, code.Number, code.Mode);
            IContainerApplication containerApplication = this.TopLevelControl as IContainerApplication;
            if ((containerApplication != null) && (containerApplication.Troubleshooting != null))
            {
                switch (containerApplication.Troubleshooting.CanTroubleshootFault(code))
                {
                    case TroubleshootingType.Static:
                    case TroubleshootingType.Dynamic:
                        troubleshootFaultToolStripMenuItem.Enabled = true;
                        break;

                    case TroubleshootingType.None:
                    case TroubleshootingType.Unknown:
                        troubleshootFaultToolStripMenuItem.Enabled = false;
                        break;
                }
            }
            else
            {
                troubleshootFaultToolStripMenuItem.Enabled = false;
            }
            contextMenuFault.Show(this, point);
        }

        /// <summary>
        /// Reads the fault back from the Tag set when the menu opened; a missing tag, or no
        /// troubleshooting service, makes the click do nothing.
        /// </summary>
        private void OnClickTroubleshootFault(object sender, EventArgs e)
        {
            FaultCode tag = troubleshootFaultToolStripMenuItem.Tag as FaultCode;
            if (tag != null)
            {
                IContainerApplication topLevelControl = this.TopLevelControl as IContainerApplication;
                if ((topLevelControl != null) && (topLevelControl.Troubleshooting != null))
                {
                    topLevelControl.Troubleshooting.StartTroubleshootingFault(tag);
                }
            }
        }
    }
}
