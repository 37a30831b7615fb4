/*
 * Supplies the GDI+ fonts, pens and brushes that a TimeValueChart draws with, all built from one
 * ThemeDefinition and owned by this object until Dispose. ConstructUtensils creates the
 * theme-based set, disposing any earlier instance of each before replacing it, so calling it again
 * swaps the theme without leaking handles. The two background gradient brushes depend on chart
 * geometry rather than on the theme alone, so they are built lazily on first read and rebuilt by
 * the Recalculate methods. GetFaultBrush is different: each call creates a new brush that the
 * caller owns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public sealed class ChartUtensils : IDisposable
    {
        #region private fields

        /// <summary>
        /// This initializer runs before the constructor body, so the constructor can pass the
        /// global active theme to ConstructUtensils, which then assigns the field again.
        /// </summary>
        private ThemeDefinition themeDefinition = ThemeProvider.GlobalInstance.ActiveTheme;

        /// <summary>
        /// Theme-based utensils, created or replaced only in ConstructUtensils and released in
        /// Dispose; the getters below hand out these shared instances, so callers must not dispose
        /// them.
        /// </summary>
        private Font labelFont;
        private Brush selectionBrush;
        private Brush axisTextBrush;
        private Brush valueAxisTextBrush;
        private Brush timeTickBrush;
        private Pen timeAxisMinorPen;
        private Pen timeAxisMajorPen;
        private Pen valueAxisMinorPen;
        private Pen valueAxisMajorPen;

        /// <summary>
        /// These two brushes are sized to chart rectangles. They stay null until first read or
        /// until a Recalculate call, and the Clear methods set them back to null after disposing
        /// them.
        /// </summary>
        private Brush backgroundGradientBrush;
        private Brush faultBackgroundGradientBrush;
        private Brush controlBackgroundBrush;

        private Pen controlBorderPen;
        private Pen graphBorderPen;

        private Pen inactiveMarkerPen;
        private Brush inactiveMarkerBrush;
        private Pen activeMarkerPen;
        private Brush activeMarkerBrush;

        private SolidBrush currentTimeBrush;
        private Pen currentTimePen;

        private Pen padOutlinePen;
        private SolidBrush padBrush;

        private SolidBrush traceMinMaxBrush;
        private Pen tracePen;
        private SolidBrush traceInfoBrush;

        /// <summary>
        /// Source of GraphRectangle and FaultArea.Footprint, which bound the two gradient brushes;
        /// it is read only when those brushes are rebuilt.
        /// </summary>
        private TimeValueChart chart;

        #endregion private fields

        #region public props

        public Font LabelFont
        {
            get { return labelFont; }
        }

        public Font ThemeFont
        {
            get { return themeDefinition.Font; }
        }

        public Brush SelectionBrush
        {
            get { return selectionBrush; }
        }

        public Brush AxisTextBrush
        {
            get { return axisTextBrush; }
        }

        public Brush ValueAxisTextBrush
        {
            get { return valueAxisTextBrush; }
        }

        public Pen TimeAxisMinorPen
        {
            get { return timeAxisMinorPen; }
        }

        public Pen TimeAxisMajorPen
        {
            get { return timeAxisMajorPen; }
        }

        public Pen ValueAxisMinorPen
        {
            get { return valueAxisMinorPen; }
        }

        public Pen ValueAxisMajorPen
        {
            get { return valueAxisMajorPen; }
        }

        /// <summary>
        /// Lazy getter: the first read builds the brush from the chart's current GraphRectangle.
        /// Later reads return the same instance until RecalculateBackgroundGradientBrush replaces
        /// it.
        /// </summary>
        public Brush BackgroundGradientBrush
        {
            get
            {
                if (null == backgroundGradientBrush) RecalculateBackgroundGradientBrush();
                return backgroundGradientBrush;
            }
        }

        /// <summary>
        /// Lazy getter like BackgroundGradientBrush, but it is sized to the chart's fault area
        /// footprint.
        /// </summary>
        public Brush FaultBackgroundGradientBrush
        {
            get
            {
                if (null == faultBackgroundGradientBrush) RecalculateFaultBackgroundBrush();
                return faultBackgroundGradientBrush;
            }
        }

        public Brush ControlBackgroundBrush
        {
            get { return controlBackgroundBrush; }
        }

        public Pen ControlBorderPen
        {
            get { return controlBorderPen; }
        }

        public Pen GraphBorderPen
        {
            get { return graphBorderPen; }
        }

        public Pen InactiveMarkerPen
        {
            get { return inactiveMarkerPen; }
        }

        public Brush InactiveMarkerBrush
        {
            get { return inactiveMarkerBrush; }
        }

        public Pen ActiveMarkerPen
        {
            get { return activeMarkerPen; }
        }

        public Brush ActiveMarkerBrush
        {
            get { return activeMarkerBrush; }
        }

        public SolidBrush CurrentTimeBrush
        {
            get { return currentTimeBrush; }
        }

        public Pen CurrentTimePen
        {
            get { return currentTimePen; }
        }

        public Pen PadOutlinePen
        {
            get { return padOutlinePen; }
        }

        public SolidBrush PadBrush
        {
            get { return padBrush; }
        }

        public SolidBrush TraceMinMaxBrush
        {
            get { return traceMinMaxBrush; }
        }

        public Pen TracePen
        {
            get { return tracePen; }
        }

        public SolidBrush TraceInfoBrush
        {
            get { return traceInfoBrush; }
        }

        /// <summary>
        /// Passed straight through from the current theme, so it follows any theme given to
        /// ConstructUtensils.
        /// </summary>
        public byte SelectedTraceBackgroundOpaqueness
        {
            get { return themeDefinition.SelectedTraceBackgroundOpaqueness; }
        }

        #endregion public props

        #region public methods

        /// <summary>
        /// Returns a new brush on every call, and the caller must dispose it. Permanent faults
        /// start from PermanentFaultDisplayColor at the top, while other faults use the active or
        /// inactive top colour. The bottom colour follows the active flag in both cases. For
        /// example, permanent with active set to false gives a vertical gradient from
        /// PermanentFaultDisplayColor down to InactiveFaultBottomColor.
        /// </summary>
        public Brush GetFaultBrush(Rectangle rectangle, bool active, bool permanent)
        {
            // LinearGradientBrush rejects a rectangle of zero width or height, so degenerate
            // rectangles skip the gradient entirely.
            if (rectangle.Height > 0 && rectangle.Width > 0)
            {
                if (permanent)
                {
                    if (active) return new LinearGradientBrush(rectangle, themeDefinition.PermanentFaultDisplayColor, themeDefinition.ActiveFaultBottomColor, LinearGradientMode.Vertical);
                    return new LinearGradientBrush(rectangle, themeDefinition.PermanentFaultDisplayColor, themeDefinition.InactiveFaultBottomColor, LinearGradientMode.Vertical);
                }

                if (active) return new LinearGradientBrush(rectangle, themeDefinition.ActiveFaultTopColor, themeDefinition.ActiveFaultBottomColor, LinearGradientMode.Vertical);
                return new LinearGradientBrush(rectangle, themeDefinition.InactiveFaultTopColor, themeDefinition.InactiveFaultBottomColor, LinearGradientMode.Vertical);
            }
            // For an empty rectangle such as 40x0, the result is a solid ActiveFaultTopColor
            // whatever the active and permanent flags are.
            return new SolidBrush(themeDefinition.ActiveFaultTopColor);
        }

        #endregion public methods

        #region ctor

        /// <summary>
        /// The chart is stored before ConstructUtensils runs. Only the lazy gradient brushes read
        /// it, and they do so later, on demand.
        /// </summary>
        public ChartUtensils(TimeValueChart chart)
        {
            this.chart = chart;

            ConstructUtensils(themeDefinition);
        }

        /// <summary>
        /// Can be called again with another theme. Each utensil is disposed only if it already
        /// exists, then recreated, so the first call from the constructor and later calls share one
        /// path. The two gradient brushes are left as they are here.
        /// </summary>
        public void ConstructUtensils(ThemeDefinition themeDefinition)
        {
            this.themeDefinition = themeDefinition;

            if (labelFont != null) labelFont.Dispose();
            // The label font is fixed at 9 pixels, Arial Bold, and does not follow the theme;
            // ThemeFont exposes the theme's own font instead.
            labelFont = new Font("Arial", 9f, FontStyle.Bold, GraphicsUnit.Pixel, 0);

            if (null != selectionBrush) selectionBrush.Dispose();
            selectionBrush = new SolidBrush(this.themeDefinition.SelectionColor);

            if (null != axisTextBrush) axisTextBrush.Dispose();
            axisTextBrush = new SolidBrush(this.themeDefinition.AxisTextColor);

            if (null != valueAxisTextBrush) valueAxisTextBrush.Dispose();
            valueAxisTextBrush = new SolidBrush(this.themeDefinition.GridColor);

            if (null != timeTickBrush) timeTickBrush.Dispose();
            timeTickBrush = new SolidBrush(this.themeDefinition.GridColor);

            if (null != timeAxisMinorPen) timeAxisMinorPen.Dispose();
            // Both time-axis pens are built from timeTickBrush rather than from a colour, so they
            // take the grid colour through that brush, with widths from the theme.
            timeAxisMinorPen = new Pen(timeTickBrush, this.themeDefinition.AxisMinorPenWidth);

            if (null != timeAxisMajorPen) timeAxisMajorPen.Dispose();
            timeAxisMajorPen = new Pen(timeTickBrush, this.themeDefinition.AxisMajorPenWidth);

            if (null != valueAxisMinorPen) valueAxisMinorPen.Dispose();
            valueAxisMinorPen = new Pen(this.themeDefinition.GridColor, this.themeDefinition.GridMinorPenWidth);

            if (null != valueAxisMajorPen) valueAxisMajorPen.Dispose();
            valueAxisMajorPen = new Pen(this.themeDefinition.GridColor, this.themeDefinition.GridMajorPenWidth);

            if (null != controlBackgroundBrush) controlBackgroundBrush.Dispose();
            controlBackgroundBrush = new SolidBrush(this.themeDefinition.BackgroundColor);

            if (null != controlBorderPen) controlBorderPen.Dispose();
            controlBorderPen = new Pen(this.themeDefinition.ControlBorderColor, 1);

            if (null != graphBorderPen) graphBorderPen.Dispose();
            graphBorderPen = new Pen(this.themeDefinition.AxisColor, 1);

            if (null != inactiveMarkerPen) inactiveMarkerPen.Dispose();
            inactiveMarkerPen = new Pen(this.themeDefinition.MarkerInactiveColor, this.themeDefinition.MarkerPenWidth);

            if (null != inactiveMarkerBrush) inactiveMarkerBrush.Dispose();
            inactiveMarkerBrush = new SolidBrush(this.themeDefinition.MarkerInactiveColor);

            if (null != activeMarkerPen) activeMarkerPen.Dispose();
            activeMarkerPen = new Pen(this.themeDefinition.MarkerActiveColor, this.themeDefinition.MarkerPenWidth);

            if (null != activeMarkerBrush) activeMarkerBrush.Dispose();
            activeMarkerBrush = new SolidBrush(this.themeDefinition.MarkerActiveColor);

            if (null != currentTimeBrush) currentTimeBrush.Dispose();
            // An alpha of 128 out of 255 makes the current-time fill the needle colour at about
            // half opacity, while the pen below draws the needle at full opacity.
            currentTimeBrush = new SolidBrush(Color.FromArgb(128, this.themeDefinition.NeedleColor));

            if (null != currentTimePen) currentTimePen.Dispose();
            currentTimePen = new Pen(this.themeDefinition.NeedleColor, this.themeDefinition.NeedlePenWidth);

            if (null != padOutlinePen) padOutlinePen.Dispose();
            // The pad and trace utensils from here on use fixed colours that ignore the theme;
            // only the trace pen takes its width from the theme.
            padOutlinePen = new Pen(Color.DarkSlateGray);

            if (null != padBrush) padBrush.Dispose();
            padBrush = new SolidBrush(Color.White);

            if (null != traceMinMaxBrush) traceMinMaxBrush.Dispose();
            traceMinMaxBrush = new SolidBrush(Color.White);

            if (null != tracePen) tracePen.Dispose();
            tracePen = new Pen(Color.White, this.themeDefinition.TracePenWidth);

            if (null != traceInfoBrush) traceInfoBrush.Dispose();
            traceInfoBrush = new SolidBrush(Color.White);

        }

        #endregion ctor

        #region private methods

        /// <summary>
        /// Disposes the brush and sets the field back to null, so the BackgroundGradientBrush
        /// getter knows to rebuild it on the next read.
        /// </summary>
        private void ClearBackgroundGradientBrush()
        {
            if (null != backgroundGradientBrush)
            {
                backgroundGradientBrush.Dispose();
                backgroundGradientBrush = null;
            }
        }

        /// <summary>
        /// Call this after GraphRectangle changes so the gradient spans the new area. The gradient
        /// runs vertically from GraphGradientTop to GraphGradientBottom. A rectangle with zero
        /// width or height falls back to a solid GraphGradientTop brush, because a gradient cannot
        /// be built on it.
        /// </summary>
        public void RecalculateBackgroundGradientBrush()
        {
            ClearBackgroundGradientBrush();
            if (chart.GraphRectangle.Height > 0 && chart.GraphRectangle.Width > 0)
                backgroundGradientBrush = new LinearGradientBrush(chart.GraphRectangle, themeDefinition.GraphGradientTop, themeDefinition.GraphGradientBottom, LinearGradientMode.Vertical);
            else backgroundGradientBrush = new SolidBrush(this.themeDefinition.GraphGradientTop);
        }

        /// <summary>
        /// Disposes the fault background brush and sets the field back to null, which makes the
        /// FaultBackgroundGradientBrush getter rebuild it on the next read.
        /// </summary>
        private void ClearFaultBackgroundBrush()
        {
            if (null != faultBackgroundGradientBrush)
            {
                faultBackgroundGradientBrush.Dispose();
                faultBackgroundGradientBrush = null;
            }
        }

        /// <summary>
        /// Uses the same two theme colours as the graph background but in reverse order,
        /// GraphGradientBottom at the top and GraphGradientTop at the bottom, over
        /// FaultArea.Footprint. An empty footprint falls back to a solid GraphGradientBottom brush.
        /// </summary>
        public void RecalculateFaultBackgroundBrush()
        {
            ClearFaultBackgroundBrush();
            if (chart.FaultArea.Footprint.Height > 0 && chart.FaultArea.Footprint.Width > 0)
                faultBackgroundGradientBrush = new LinearGradientBrush(chart.FaultArea.Footprint, themeDefinition.GraphGradientBottom, themeDefinition.GraphGradientTop, LinearGradientMode.Vertical);
            else faultBackgroundGradientBrush = new SolidBrush(themeDefinition.GraphGradientBottom);
        }

        #endregion private methods

        #region IDisposable Members

        /// <summary>
        /// Releases every utensil this object created. Brushes handed out by GetFaultBrush belong
        /// to their callers and are not touched here. The gradient brushes go through the Clear
        /// methods, which also set their fields back to null.
        /// </summary>
        public void Dispose()
        {
            // LabelFont
            if (labelFont != null) labelFont.Dispose();

            // SelectionBrush
            if (null != selectionBrush)
                selectionBrush.Dispose();

            // AxisTextBrush
            if (null != axisTextBrush)
                axisTextBrush.Dispose();

            // ValueAxisTextBrush
            if (null != valueAxisTextBrush)
                valueAxisTextBrush.Dispose();

            // TimeTickBrush
            if (null != timeTickBrush)
                timeTickBrush.Dispose();

            // TimeAxisMinorPen
            if (null != timeAxisMinorPen)
                timeAxisMinorPen.Dispose();

            // TimeAxisMajorPen
            if (null != timeAxisMajorPen)
                timeAxisMajorPen.Dispose();

            // ValueAxisMinorPen
            if (null != valueAxisMinorPen)
                valueAxisMinorPen.Dispose();

            // ValueAxisMajorPen
            if (null != valueAxisMajorPen)
                valueAxisMajorPen.Dispose();

            // BackgroundGradientBrush
            ClearBackgroundGradientBrush();

            // FaultBackgroundGradientBrush
            ClearFaultBackgroundBrush();

            // The control border, marker, current-time, pad and trace utensils, all created in
            // ConstructUtensils, are released here in the same null-checked way.
            if (null != controlBackgroundBrush)
                controlBackgroundBrush.Dispose();

            if (null != controlBorderPen)
                controlBorderPen.Dispose();

            if (null != graphBorderPen)
                graphBorderPen.Dispose();

            if (null != inactiveMarkerPen)
                inactiveMarkerPen.Dispose();

            if (null != inactiveMarkerBrush)
                inactiveMarkerBrush.Dispose();

            if (null != activeMarkerPen)
                activeMarkerPen.Dispose();

            if (null != activeMarkerBrush)
                activeMarkerBrush.Dispose();

            if (null != currentTimeBrush)
                currentTimeBrush.Dispose();

            if (null != currentTimePen)
                currentTimePen.Dispose();

            if (null != padOutlinePen)
                padOutlinePen.Dispose();

            if (null != padBrush)
                padBrush.Dispose();

            if (null != traceMinMaxBrush)
                traceMinMaxBrush.Dispose();

            if (null != tracePen)
                tracePen.Dispose();

            if (null != traceInfoBrush)
                traceInfoBrush.Dispose();

            // Tells the runtime that finalization is not needed for this object, since its
            // resources have already been released.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
