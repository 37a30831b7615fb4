using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Something drawn on a chart graph area in its own colour, which can be selected.
    /// </summary>
    public abstract class ChartGraphic : IDisposable
    {
        private ChartGraphArea container;
        private bool selected;

        public virtual ChartGraphArea Container
        {
            get { return container; }
            set { container = value; }
        }

        public virtual bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// The colour the graphic is drawn in under the active theme.
        /// </summary>
        public Color Color
        {
            get { return SelectColor(ThemeProvider.GlobalInstance.ActiveTheme); }
        }

        protected abstract Color SelectColor(ThemeDefinition themeDefinition);

        public virtual void Draw(Graphics graphics)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Container = null;
            }
        }
    }

    /// <summary>
    /// A chart graphic drawn in a band of the graph area, from TopPosition to BottomPosition (fractions of the
    /// area's height, 0 at the top), that maps its working range onto that band. The selected graphic is
    /// dragged up and down with the mouse; graphics of one scale group (above 0) share a range until one is
    /// split from it.
    /// </summary>
    public abstract class MovableChartGraphic : ChartGraphic
    {
        private static MovableChartGraphic graphicBeingDragged;
        private double dragStartY;
        private double dragInitialTopPosition;
        private double dragInitialBottomPosition;

        public double TopPosition { get; set; }

        public double BottomPosition { get; set; } = 1;

        public int ScaleGroup { get; set; }

        /// <summary>
        /// The properties that the chart's qualifier carries for this graphic.
        /// </summary>
        public IDictionary<string, string> AdditionalProperties { get; set; }

        public bool IsBeingDragging
        {
            get { return graphicBeingDragged == this; }
        }

        public virtual string Units
        {
            get { return string.Empty; }
        }

        public virtual double Min
        {
            get { return 0; }
        }

        public virtual double Max
        {
            get { return 1; }
        }

        public virtual double WorkingMin { get; set; }

        public virtual double WorkingMax { get; set; } = 1;

        /// <summary>
        /// The container's edge information where it is about this graphic, else null.
        /// </summary>
        public SelectedTraceInfo SelectedTraceInfo
        {
            get
            {
                var info = Container != null ? Container.SelectedGraphicInfo : null;
                return info != null && info.Trace == this ? info : null;
            }
        }

        public override ChartGraphArea Container
        {
            get { return base.Container; }
            set
            {
                if (base.Container != null)
                {
                    base.Container.MouseDown -= ChartMouseDown;
                    base.Container.MouseMove -= ChartMouseMove;
                    base.Container.MouseUp -= ChartMouseUp;
                }
                base.Container = value;
                if (value != null)
                {
                    value.MouseDown += ChartMouseDown;
                    value.MouseMove += ChartMouseMove;
                    value.MouseUp += ChartMouseUp;
                }
            }
        }

        /// <summary>
        /// Leaves the scale group, keeping the current range.
        /// </summary>
        public void SplitFromGroup()
        {
            ScaleGroup = 0;
        }

        /// <summary>
        /// The screen y of a value: WorkingMin at the bottom of the band, WorkingMax at its top.
        /// </summary>
        public virtual double GetScreenYFromValue(double value)
        {
            double top = TimeValueChart.Interpolate(TopPosition, 0, 1, Container.Footprint.Top, Container.Footprint.Bottom);
            double bottom = TimeValueChart.Interpolate(BottomPosition, 0, 1, Container.Footprint.Top, Container.Footprint.Bottom);
            return TimeValueChart.Interpolate(value, WorkingMin, WorkingMax, bottom, top);
        }

        /// <summary>
        /// Shades the band between the working range's ends in the graphic's colour.
        /// </summary>
        protected void DrawSelectionHighlight(Graphics graphics)
        {
            double top = GetScreenYFromValue(WorkingMax);
            double bottom = GetScreenYFromValue(WorkingMin);
            var color = Color.FromArgb(Container.Utensils.SelectedTraceBackgroundOpaqueness, Color);
            using (var brush = new SolidBrush(color))
            {
                graphics.FillRectangle(brush, Container.Footprint.Left, (float)Math.Min(top, bottom), Container.Footprint.Width, (float)Math.Abs(bottom - top));
            }
        }

        /// <summary>
        /// Puts a graphic being dragged back where the drag began.
        /// </summary>
        public void CancelTraceDrag()
        {
            if (graphicBeingDragged == this)
            {
                TopPosition = dragInitialTopPosition;
                BottomPosition = dragInitialBottomPosition;
                graphicBeingDragged = null;
            }
        }

        private void ChartMouseDown(object sender, MouseEventArgs e)
        {
            var graph = sender as ChartGraphArea;
            // A press inside the selected graphic's band, away from its edges, starts a drag.
            if (e.Button == MouseButtons.Left && graph != null && graph.SelectedTrace == this && !ResizableChartGraphic.ResizingInProgress
                && graph.MouseProximity.SelectedTrace == null && WorkingMin != WorkingMax)
            {
                double top = GetScreenYFromValue(WorkingMax);
                double bottom = GetScreenYFromValue(WorkingMin);
                if (e.Y >= Math.Min(top, bottom) && e.Y <= Math.Max(top, bottom))
                {
                    graphicBeingDragged = this;
                    dragStartY = e.Y;
                    dragInitialTopPosition = TopPosition;
                    dragInitialBottomPosition = BottomPosition;
                }
            }
        }

        private void ChartMouseMove(object sender, MouseEventArgs e)
        {
            if (graphicBeingDragged == this && e.Button == MouseButtons.Left)
            {
                if (ScaleGroup != 0)
                {
                    SplitFromGroup();
                }
                double offset = (e.Y - dragStartY) / Math.Max(Container.Footprint.Height, 1);
                TopPosition = dragInitialTopPosition + offset;
                BottomPosition = dragInitialBottomPosition + offset;
                Container.InvalidateContents(false);
            }
        }

        private void ChartMouseUp(object sender, MouseEventArgs e)
        {
            if (graphicBeingDragged == this)
            {
                graphicBeingDragged = null;
                Container.InvalidateContents(false);
            }
        }
    }
}
