/*
 * Draws one instrument's sample history as a trace on a ChartGraphArea, and keeps that trace's row
 * in a legend list view up to date. The constructor subscribes to the instrument's updates, the
 * global unit-system change and the history's observed min/max change, and each of these refreshes
 * some legend columns; Dispose removes those subscriptions. The vertical range comes from
 * WorkingMin and WorkingMax, and GetScreenYFromValue maps values to pixels with it. DrawTrace
 * turns the visible samples into polylines that are split at gaps and at invalid values, and
 * PickPointOnTrace walks the same geometry to find the segment nearest the mouse. A static mouse
 * handler on the container marks the nearest trace as the chart's HotTrace. Trace colours come
 * from the theme and are booked in a static list shared by every trace.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SapiLayer1;

using EvroRia.Common;
using EvroRia.Windows.Forms.Themed;
using EvroRia.UnitConversion;
using System.Diagnostics;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public abstract class Trace : ResizableChartGraphic
    {
        /// <summary>
        /// Shared by every Trace: SelectColor adds each chosen colour and ReleaseColor removes one
        /// matching entry, and the list is passed to the theme so that it can steer away from
        /// colours already in use.
        /// </summary>
        static List<Color> inUseColors = new List<Color>();

        /// <summary>
        /// Fraction used to widen a range around the first sample when nothing better is known. For
        /// example, a first value of 50 gives 40..60, and a first value of -50 gives -60..-40.
        /// </summary>
        private const double ExtendFromValueFactor = 0.2f;
        private const float DefaultMinimum = 0;
        private const double DefaultMaximum = 1;

        private InstrumentDataItem instrument;
        //HotTrace related
        private ListViewExGroupItem listViewItem;

        /// <summary>
        /// Set by chart_MouseMove only while this trace is the chart's HotTrace, and cleared when
        /// the mouse moves again; DrawHotTraceMarker needs it to place the marker.
        /// </summary>
        private HotTraceInfo hotTraceInfo;
        
        private bool isDisposed = false;

        /// <summary>
        /// NaN means that no override is set. An override is only used when the two values differ,
        /// so setting both bounds to the same number turns both overrides off.
        /// </summary>
        private double workingMin = double.NaN;
        private double workingMax = double.NaN;

        /// <summary>
        /// Called from Draw when this trace is hot or selected.
        /// </summary>
        protected abstract void DrawGrid(Graphics graphics);

        public override ChartGraphArea Container
        {
            get
            {
                return base.Container;
            }
            // Moves the MouseMove subscription from the old container to the new one, so the
            // static handler is not left attached to a chart the trace no longer belongs to.
            set
            {
                if (base.Container != null)
                {
                    base.Container.MouseMove -= new System.Windows.Forms.MouseEventHandler(chart_MouseMove);
                }
                base.Container = value;
                if (base.Container != null)
                {
                    base.Container.MouseMove += new System.Windows.Forms.MouseEventHandler(chart_MouseMove);
                }
            }
        }

        public HotTraceInfo HotTraceInfo
        {
            get
            {
                return hotTraceInfo;
            }
        }

        /// <summary>
        /// Clears the previous hot trace and its info, then promotes the trace found by
        /// chart.MouseProximity, if there is one, and invalidates the chart so that markers and
        /// grids are redrawn. The cursor is set to a hand here but is not reset when no trace is
        /// near.
        /// </summary>
        private static void chart_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ChartGraphArea chart = sender as ChartGraphArea;
            if (chart == null)
            {
                return;
            }
            if (chart.HotTrace != null)
            {
                chart.HotTrace.hotTraceInfo = null;
                chart.HotTrace = null;
            }

            if (chart.MouseProximity.HotTrace != null && chart.MouseProximity.HotTrace.Trace != null)
            {
                chart.HotTrace = chart.MouseProximity.HotTrace.Trace;
                chart.HotTrace.hotTraceInfo = chart.MouseProximity.HotTrace;
                chart.Cursor = Cursors.Hand;
            }

            chart.InvalidateContents(false);
        }

        /// <summary>
        /// Color.Empty means no colour has been picked yet for the current theme; SelectColor fills
        /// it in and caches it.
        /// </summary>
        private Color color = Color.Empty;

        protected Trace(InstrumentDataItem instrument)
        {
            this.instrument = instrument;
			
            // These subscriptions, above all the one on the global Converter, keep this trace
            // referenced until Dispose removes them.
            this.instrument.UpdateEvent += new EventHandler<ResultEventArgs>(OnDataChangedEvent);
            Converter.GlobalInstance.UnitsSelectionChanged += new EventHandler(OnUnitsSystemChangedEvent);
            
            this.instrument.History.ObservedMinMaxUpdateEvent += new EventHandler<EventArgs>(History_ObservedMinMaxUpdateEvent);
        }

        /// <summary>
        /// ReleaseColor runs on every call, before the isDisposed guard, but the event
        /// subscriptions are removed only once and only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ReleaseColor();

            base.Dispose(disposing);

            if (!isDisposed)
            {
                if (disposing)
                {
                    instrument.UpdateEvent -= new EventHandler<ResultEventArgs>(OnDataChangedEvent);
                    Converter.GlobalInstance.UnitsSelectionChanged -= new EventHandler(OnUnitsSystemChangedEvent);
                    instrument.History.ObservedMinMaxUpdateEvent -= new EventHandler<EventArgs>(History_ObservedMinMaxUpdateEvent);

                    listViewItem = null;
                }

                isDisposed = true;
            }
        }

        public string Name
        {
            get { return instrument.Name; }
        }

        public override string Units
        {
            get { return instrument.Units; }
        }

        public override double Min
        {
            get { return instrument.AxisMinimum;}
        }

        public override double Max
        {
            get { return instrument.AxisMaximum;}
        }

        private double ObservedMin { get { return instrument.ValueAsDouble(instrument.History.ObservedMin); } }

        private double ObservedMax { get { return instrument.ValueAsDouble(instrument.History.ObservedMax); } }

        /// <summary>
        /// Tries each source in order: the working override, then the observed history range if it
        /// is not empty, then the instrument's defined axis range if Min is less than Max. NaN
        /// means none of these is usable. For example, if observed min and max are equal and the
        /// axis has Min equal to Max, the result is NaN.
        /// </summary>
        protected double KnownMinimum
        {
            get
            {
                // Override minimum
                if (workingMin != workingMax && !double.IsNaN(workingMin))  // Check for NaN
                {
                    return workingMin;
                }

                // Observed minimum
                else if (ObservedMin != ObservedMax)
                {
                    return ObservedMin;
                }

                // Define minimum
                else if (Min != Max && Min < Max)
                {
                    return Min;
                }

                // Unknown
                return double.NaN;
            }
        }

        /// <summary>
        /// Follows the same order as KnownMinimum, but returns the upper bound. Because the two are
        /// worked out separately, one bound can come from an override while the other comes from
        /// the observed or axis range.
        /// </summary>
        protected double KnownMaximum
        {
            get
            {
                // Override maximum
                if (workingMin != workingMax && !double.IsNaN(workingMax))  // Check for NaN
                {
                    return workingMax;
                }

                // Observed maximum
                else if (ObservedMin != ObservedMax)
                {
                    return ObservedMax;
                }

                // Define maximum
                else if (Min != Max && Min < Max)
                {
                    return Max;
                }


                // Unknown
                return double.NaN;
            }
        }

        /// <summary>
        /// Falls back to the first history sample minus 20% of its magnitude when KnownMinimum is
        /// NaN. A first sample of 0 stays 0, and an empty history gives 0.
        /// </summary>
        public override double WorkingMin
        {
            get
            {
                var min = KnownMinimum;
                if (!double.IsNaN(min))
                {
                    return min;
                }
                else if (instrument.History.Count > 0)
                {
                    // Extend minimum from first value
                    double working = instrument.ValueAsDouble(instrument.History[0]);
                    // This skips the scaling step for zero, which would leave the value unchanged
                    // anyway.
                    if (working != 0)
                    {
                        working -= Math.Abs(working * ExtendFromValueFactor);
                    }
                    return working;
                }

                // Default minimum
                return 0;

            }
            set { workingMin = value; }
        }

        /// <summary>
        /// Works like WorkingMin, but a first sample of 0 gives 1 instead of 0, so the fallback
        /// range is never 0..0.
        /// </summary>
        public override double WorkingMax
        {
            get
            {
                var max = KnownMaximum;
                if (!double.IsNaN(max))
                {
                    return max;
                }
                else if (instrument.History.Count > 0)
                {
                    // Extend maximum from first value
                    double working = instrument.ValueAsDouble(instrument.History[0]);
                    if (working != 0)
                    {
                        working += Math.Abs(working * ExtendFromValueFactor);
                    }
                    else
                    {
                        // Default to 1 if maximum is 0
                        return 1;
                    }
                    return working;
                }

                // Default maximum
                return 1;
            }
            set
            {
                workingMax = value;
            }
        }

        public InstrumentDataItem Instrument
        {
            get
            {
                return instrument;
            }
        }

        /// <summary>
        /// A new contiguous segment that starts more than this many average cycle times after the
        /// previous valid sample breaks the line. For example, with a 100 ms average cycle, a gap
        /// longer than 200 ms breaks it.
        /// </summary>
        const double contiguousAverageMutiplier = 2;

        static bool IsValueValid(bool digital, object value)
        {
            bool validValue;
            double convertErrorCheck; // Not used except to test if conversion works       
            var stringValue = value as string;

            if (value == null)
            {
                validValue = false;
            }
            else if (value is SapiLayer1.Choice)
            {
                validValue = true;
            }
            else if (digital)
            {
                return false;
            }
            else if (stringValue != null)
            {
                validValue = double.TryParse(stringValue, out convertErrorCheck);
            }
            else
            {
                validValue = true;
                try
                {
                    convertErrorCheck = Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (InvalidCastException)
                {
                    validValue = false;
                }

            }
            return validValue;

        }

        public bool IsDisposed
        {
            get { return isDisposed; }
            set { isDisposed = value; }
        }

        /// <summary>
        /// Only successful updates refresh the value and axis columns.
        /// </summary>
        private void OnDataChangedEvent(object sender, ResultEventArgs e)
        {
            if (e.Succeeded)
            {
                UpdateListLegendRowValue();
            }
        }

        private void OnUnitsSystemChangedEvent(object sender, EventArgs e)
        {
            UpdateListLegendRowUnits();
        }

        void History_ObservedMinMaxUpdateEvent(object sender, EventArgs e)
        {
            UpdateListLegendRowObservedMinMax();
        }

        public ListViewExGroupItem ListViewItem
        {
            get { return listViewItem; }
            set { listViewItem = value; }
        }

        /// <summary>
        /// The hot trace draws its marker and grid. A selected trace with a non-empty working range
        /// draws its highlight, and draws the grid as well unless another trace is hot. When this
        /// trace is both hot and selected, DrawGrid runs twice.
        /// </summary>
        public override void Draw(Graphics graphics)
        {
            base.Draw(graphics);

            if (Container.HotTrace == this)
            {
                DrawHotTraceMarker(graphics);
                DrawGrid(graphics);
            }

            if (Selected && WorkingMin != WorkingMax)
            {
                DrawSelectionHighlight(graphics);
                if (Container.HotTrace == null || Container.HotTrace == this)
                {
                    DrawGrid(graphics);
                }

            }
        }

        private void DrawHotTraceMarker(Graphics graphics)
        {
            // All three checks are needed: the trace must be hot, it must have the hover info, and
            // the time extents must be known so that GetScreenXFromTime can place the marker.
            if (Container.HotTrace == this && hotTraceInfo != null && Container.TimeExtentsKnown)
            {
                using (Brush markerBrush = new SolidBrush(Color))
                {
                    int x = Container.Chart.GetScreenXFromTime(hotTraceInfo.Time);
                    int y = (int)GetScreenYFromValue(hotTraceInfo.Value);
                    // Uses integer division. A footprint 320 pixels high gives 4, so the 8-by-8
                    // circle is centred on the point; other heights move it off centre.
                    int markerSize = Container.Footprint.Height / 80;
                    graphics.FillEllipse(
                        markerBrush,
                        x - markerSize, y - markerSize,
                        8, 8);
                }
            }
        }

        /// <summary>
        /// Writes the text only when it differs, so unchanged columns cause no redraw. A null value
        /// is shown as an empty string. Columns are 1 ECU name, 2 value, 3 units, 4 and 5 observed
        /// min and max, and 6 and 7 axis min and max.
        /// </summary>
        private void UpdateSubItem(int index, object newValueObject)
        {
            ListViewItem.ListViewSubItem subItem = listViewItem.SubItems[index];
            if (subItem != null)
            {
                string newValueString = "";
                if (newValueObject != null)
                {
                    newValueString = newValueObject.ToString();
                }
                if (newValueString != subItem.Text)
                {
                    subItem.Text = newValueString;
                }
            }
        }

        /// <summary>
        /// ListViewItem must be set before calling this, because UpdateEcuName reaches listViewItem
        /// without the null and disposed checks that the other update methods make.
        /// </summary>
        public void UpdateListLegendRowAll()
        {
            UpdateEcuName();
            UpdateListLegendRowValue();
            UpdateListLegendRowObservedMinMax();
            UpdateListLegendRowUnits();
        }

        private void UpdateEcuName()
        {
            UpdateSubItem(1, instrument.Channel.Ecu.Name);
        }

        /// <summary>
        /// The value column is left as it was while Value is null, but the axis min and max columns
        /// are refreshed on every call.
        /// </summary>
        private void UpdateListLegendRowValue()
        {
            if (null != listViewItem && listViewItem.ListView != null && !listViewItem.ListView.IsDisposed)
            {
                string newValueString;
                if (Instrument.Value != null)
                {
                    newValueString = Instrument.ValueAsString(Instrument.Value);
                    UpdateSubItem(2, newValueString);
                }

                newValueString = Instrument.FormattedString(Min);
                UpdateSubItem(6, newValueString);

                newValueString = Instrument.FormattedString(Max);
                UpdateSubItem(7, newValueString);
            }
        }

        private void UpdateListLegendRowObservedMinMax()
        {
            if (null != listViewItem && listViewItem.ListView != null && !listViewItem.ListView.IsDisposed)
            {
                string newValueString = instrument.FormattedString(ObservedMin);
                UpdateSubItem(4, newValueString);

                newValueString = instrument.FormattedString(ObservedMax);
                UpdateSubItem(5, newValueString);
            }
        }

        private void UpdateListLegendRowUnits()
        {
            if (null != listViewItem && listViewItem.ListView != null && !listViewItem.ListView.IsDisposed)
            {
                if (Instrument.Units != null)
                {
                    UpdateSubItem(3, Instrument.Units);
                }
            }
        }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            // Keeps the legend row in step with the chart selection, and focuses and scrolls the
            // list view so that the selected row can be seen.
            set
            {
                base.Selected = value;

                if (listViewItem != null)
                {
                    listViewItem.Selected = value;
                    if (listViewItem.ListView != null)
                    {
                        listViewItem.ListView.Focus();
                        listViewItem.EnsureVisible();
                    }
                }
            }
        }

        // Remember the theme definition to know if we need to redo the colors
        private ThemeDefinition currentThemeDefinition = null;

        /// <summary>
        /// A different theme definition releases the old colour and forces a new pick. Otherwise
        /// the cached colour is reused, so the shared inUseColors list gains an entry only once for
        /// each theme change.
        /// </summary>
        protected override Color SelectColor(ThemeDefinition themeDefinition)
        {
            if (currentThemeDefinition != themeDefinition)
            {
                ReleaseColor();
                color = Color.Empty;
                currentThemeDefinition = themeDefinition;
            }

            if (color == Color.Empty)
            {
                color = themeDefinition.GetColorForTrace(instrument.Name, inUseColors);
                inUseColors.Add(color);
            }

            return color;
        }

        /// <summary>
        /// Reading this property can book a colour in inUseColors if none has been picked yet for
        /// the active theme.
        /// </summary>
        public Color Color
        {
            get
            {
                return SelectColor(ThemeProvider.GlobalInstance.ActiveTheme);
            }
        }

        /// <summary>
        /// Removes one matching entry from the shared list, so other traces can be given this
        /// colour again.
        /// </summary>
        private void ReleaseColor()
        {
            inUseColors.Remove(color);
        }

        /// <summary>
        /// Uses the current size of the instrument container and the value and current min max for the trace to return
        /// the y position of the value on the container
        /// </summary>
        public override double GetScreenYFromValue(double input)
        {
            // TopPosition and BottomPosition are placed from the 0..1 range onto the footprint's
            // top and bottom pixels. The value is then mapped from WorkingMin..WorkingMax onto
            // bottom..top, so larger values are drawn higher up.
            double workingScreenTop = TimeValueChart.Interpolate(
                this.TopPosition,
                0, 1,
                Container.Footprint.Top, Container.Footprint.Bottom);

            double workingScreenBottom = TimeValueChart.Interpolate(
                BottomPosition,
                0, 1,
                Container.Footprint.Top, Container.Footprint.Bottom);

            return TimeValueChart.Interpolate(input, WorkingMin, WorkingMax, workingScreenBottom, workingScreenTop);
        }

        /// <summary>
        /// Reverses GetScreenYFromValue using the same band: the pixel range from bottom to top is
        /// mapped back onto WorkingMin..WorkingMax.
        /// </summary>
        public double GetValueFromScreenY(double input)
        {
            double workingScreenTop = TimeValueChart.Interpolate(
                this.TopPosition,
                0, 1,
                Container.Footprint.Top, Container.Footprint.Bottom);

            double workingScreenBottom = TimeValueChart.Interpolate(
                BottomPosition,
                0, 1,
                Container.Footprint.Top, Container.Footprint.Bottom);

            return TimeValueChart.Interpolate(input, workingScreenBottom, workingScreenTop, WorkingMin, WorkingMax);
        }

        /// <summary>
        /// The gap check is made only at the start of a contiguous segment and only when
        /// AverageCycleTime is known. An invalid value always breaks the trace.
        /// </summary>
        private bool IsBrokenTrace(InstrumentValue dataValue, bool digital, DateTime lastSampleTime)
        {
            if (dataValue.ContiguousSegmentStart)
            {
                if (null != Instrument.AverageCycleTime
                    && dataValue.FirstSampleTime - lastSampleTime > TimeSpan.FromMilliseconds(Instrument.AverageCycleTime.Value * contiguousAverageMutiplier))
                {
                    return true;
                }
            }

            if (!IsValueValid(digital, dataValue.Value))
            {
                return true;
            }
            return false;
        }

        public void DrawTrace(Graphics graphics, bool digital)
        {
            Container.Utensils.TracePen.Color = SelectColor(ThemeProvider.GlobalInstance.ActiveTheme);

            // Taking the index at or before the start and at or after the end includes the samples
            // just outside the view, so lines that cross the view edges are still drawn.
            int startIndex = TimeValueChart.GetIndexAtOrBefore(Container.Chart.StartOfView, instrument);
            int endIndex = TimeValueChart.GetIndexAtOrAfter(Container.Chart.StartOfView + Container.Chart.SpanOfView, instrument);

            // Finds the screen Y of 0 and the change in Y for one unit, so that each sample's Y is
            // computed as value times scaleRange plus scaleY instead of calling
            // GetScreenYFromValue for every sample.
            double scaleY = GetScreenYFromValue(0);
            double scaleRange = (GetScreenYFromValue(1) - scaleY);

            double footprintWidth = (double)Container.Footprint.Width;
            double spanTicks = (double)Container.Chart.SpanOfView.Ticks;
            double pixelsPerTick = footprintWidth / spanTicks;

            List<PointF> points = new List<PointF>();

            // The sample dot radius is 7/6 of the pen width; for example, a 3-pixel pen gives 3.5.
            float dsize = Container.Utensils.TracePen.Width * 7.0f / 6.0f;

            DateTime lastSampleTime = DateTime.MinValue;

            using (Brush drawSampleBrush = new SolidBrush(Color))
                for (int index = startIndex; index <= endIndex; index++)
                {
                    PointF previousPoint;
                    PointF currentPoint;

                    var dataValue = Instrument.History[index];
                    // When a break is found, the line built so far is drawn and a new one is
                    // started. The points.Count check means a break before any point has been
                    // added does nothing.
                    if (points.Count > 0 && IsBrokenTrace(dataValue, digital, lastSampleTime))
                    {

                        graphics.DrawLines(Container.Utensils.TracePen, points.ToArray());
                        points.Clear();
                    }

                    // Invalid samples add no points and do not move lastSampleTime, so the next
                    // gap check measures from the last valid sample.
                    if (IsValueValid(digital, dataValue.Value))
                    {
                        lastSampleTime = dataValue.LastSampleTime;

                        float value;
                        float startX;
                        float endX;

                        value = (float)(Instrument.ValueAsDouble(dataValue) * scaleRange + scaleY);

                        startX = (float)((dataValue.FirstSampleTime - Container.Chart.StartOfView).Ticks * pixelsPerTick) + Container.Footprint.Left;
                        endX = (float)((dataValue.LastSampleTime - Container.Chart.StartOfView).Ticks * pixelsPerTick) + Container.Footprint.Left;

                        // On digital traces, a point at the new start time with the previous Y
                        // makes each change a vertical step instead of a slope.
                        if (digital && points.Count > 0)
                        {
                            points.Add(new PointF(startX, points[points.Count - 1].Y));
                        }

                        // Each sample becomes a horizontal run from its first sample time to its
                        // last at its value.
                        points.Add(previousPoint = new PointF(startX, value));

                        points.Add(currentPoint = new PointF(endX, value));

                        // Dots are drawn if visibility is Always, or if this is the hot trace and
                        // visibility is not None.
                        if (Container.Chart.ShowSamplePoints != SamplePointVisibility.None
                            && (Container.Chart.ShowSamplePoints == SamplePointVisibility.Always
                                || Container.HotTrace == this))
                        {
                            // We need to draw the points
                            graphics.FillEllipse(
                                drawSampleBrush,
                                previousPoint.X - dsize, previousPoint.Y - dsize, dsize * 2, dsize * 2);

                            // A sample whose first and last times fall on the same X gets a single
                            // dot instead of two that overlap.
                            if (startX != endX)
                            {
                                graphics.FillEllipse(
                                    drawSampleBrush,
                                    currentPoint.X - dsize, currentPoint.Y - dsize, dsize * 2, dsize * 2);
                            }
                        }
                    }
                }
            // Draws the last unbroken run, which the loop never drew.
            if (points.Count > 0)
            {
                graphics.DrawLines(Container.Utensils.TracePen, points.ToArray());
            }
        }

        /// <summary>
        /// Rebuilds the same segments as DrawTrace: the digital step join, the link from the
        /// previous run to this sample, and this sample's horizontal run. It keeps the nearest
        /// projection found. The trace counts as digital when the instrument has any Choices. If no
        /// segment gives a projection, the default DistancePointInfo is returned.
        /// </summary>
        internal DistancePointInfo PickPointOnTrace(Point mousePoint, int startIndex, int endIndex)
        {
            DistancePointInfo min = new DistancePointInfo();

            bool digital = instrument.Choices != null && instrument.Choices.Count > 0;

            double scaleY = GetScreenYFromValue(0);
            double scaleRange = (GetScreenYFromValue(1) - scaleY);

            double footprintWidth = (double)Container.Footprint.Width;
            double spanTicks = (double)Container.Chart.SpanOfView.Ticks;
            double pixelsPerTick = footprintWidth / spanTicks;

            PointF? previousPoint = null;
            DateTime lastSampleTime = DateTime.MinValue;

            for (int index = startIndex; index <= endIndex; index++)
            {
                PointF previousVertex;
                PointF currentVertex;

                var dataValue = Instrument.History[index];
                if (previousPoint != null && IsBrokenTrace(dataValue, digital, lastSampleTime))
                {
                    // A break clears previousPoint, so no link is measured across a gap or an
                    // invalid sample.
                    previousPoint = null;
                }

                if (IsValueValid(digital, dataValue.Value))
                {
                    lastSampleTime = dataValue.LastSampleTime;

                    float value;
                    float startX;
                    float endX;

                    value = (float)(instrument.ValueAsDouble(dataValue) * scaleRange + scaleY);

                    startX = (float)((dataValue.FirstSampleTime - Container.Chart.StartOfView).Ticks * pixelsPerTick) + Container.Footprint.Left;
                    endX = (float)((dataValue.LastSampleTime - Container.Chart.StartOfView).Ticks * pixelsPerTick) + Container.Footprint.Left;

                    if (digital && previousPoint != null)
                    {
                        PointF transitionJoinPoint = new PointF(startX, previousPoint.Value.Y);
                        DistancePointInfo near = DistancePointLine(mousePoint, previousPoint.Value, transitionJoinPoint, false);
                        if (near != null && near.Distance < min.Distance)
                        {
                            min = near;
                        }
                        previousPoint = transitionJoinPoint;
                    }

                    previousVertex = new PointF(startX, value);
                    if (previousPoint != null)
                    {
                        // Only the link between the previous run and this sample is marked as a
                        // transition; step joins and horizontal runs are not.
                        DistancePointInfo near = DistancePointLine(mousePoint, previousPoint.Value, previousVertex, true);
                        if (near != null && near.Distance < min.Distance)
                        {
                            min = near;
                        }
                    }

                    currentVertex = new PointF(endX, value);
                    DistancePointInfo nextNear = DistancePointLine(mousePoint, previousVertex, currentVertex, false);
                    if (nextNear != null && nextNear.Distance < min.Distance)
                    {
                        min = nextNear;
                    }
                    previousPoint = currentVertex;
                }
            }
            return min;
        }

        /// <summary>
        /// Projects pt onto the segment; u is where the foot of the projection falls along it, from
        /// 0 at pt1 to 1 at pt2. For example, for the segment (0,0)-(10,0) with lineLength 10 and
        /// pt (4,3), u is 0.4 and the foot is (4,0). Feet that fall outside the segment give null.
        /// A zero-length segment makes u NaN, which fails both checks and so also gives null.
        /// </summary>
        private DistancePointInfo DistancePointLine(PointF pt, PointF pt1, PointF pt2, bool transition)
        {
            double u;
            double distance = -1;
            var lineLength = TimeValueChart.Distance(pt1, pt2);

            u = ((pt.X - pt1.X) * (pt2.X - pt1.X)
                + (pt.Y - pt1.Y) * (pt2.Y - pt1.Y))
                / (lineLength * lineLength);

            if (u >= 0 && u <= 1)
            {
                double x = pt1.X + u * (pt2.X - pt1.X);
                double y = pt1.Y + u * (pt2.Y - pt1.Y);
                PointF intersection = new PointF((float)x, (float)y);
                distance = TimeValueChart.Distance(pt, intersection);
                return new DistancePointInfo(distance, intersection, this, transition);
            }
            return null;
        }
    }
}
