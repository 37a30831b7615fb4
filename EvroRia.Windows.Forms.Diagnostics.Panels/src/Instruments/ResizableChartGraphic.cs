using System.Drawing;
using System.Windows.Forms;
using System;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Represents a chart layout object that can be sized to compress and scale a given 
    /// chart graphic on a certain edge.
    /// </summary>
    public abstract class ResizableChartGraphic : MovableChartGraphic
    {
        #region TraceEdge Enum

        /// <summary>
        /// Indicates an edge to be resized for a trace.
        /// </summary>
        public enum TraceEdge
        {
            /// <summary>
            /// Bottom edge.
            /// </summary>
            Bottom,
            /// <summary>
            /// Top edge.
            /// </summary>
            Top
        }

        #endregion

        #region ResizePad Enum

        /// <summary>
        /// Used to determine the location and behavior of a Resize pad, either left, center, or right.
        /// </summary>
        public enum ResizePad
        {
            /// <summary>
            /// Determines a chart resize pad as being located on the left edge of
            /// the chart.
            /// </summary>
            Left,
            /// <summary>
            /// Determines a chart resize pad as being located in the center of
            /// the chart.
            /// </summary>
            Center,
            /// <summary>
            /// Determines a chart resize pad as being located on the right edge of
            /// the chart.
            /// </summary>
            Right,
        }

        #endregion

        #region Class Data

        /// <summary>
        /// Static, so at most one trace across all charts can be resized at a time.
        /// </summary>
        private static bool resizingInProgress;

        /// <summary>
        /// These start values are written on the instance BeginTraceResize is called on, and
        /// UpdateTraceResize reads them from traceBeingSized. ChartMouseDown calls
        /// trace.BeginTraceResize(trace, ...) so both are the same object.
        /// </summary>
        private double traceSizeingStartYValue;
        private double traceSizeingInitialTopPosition;
        private double traceSizeingInitialBottomPosition;
        private int traceSizeingEdgeType;
        private static ResizableChartGraphic traceBeingSized;

        /// <summary>
        /// The last wheel event handled, so a notch is applied once however many traces share
        /// the chart area.
        /// </summary>
        private static MouseEventArgs lastWheelEvent;
        
        #endregion

        #region Constructor and Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizableChartGraphic"/> class.
        /// </summary>
        protected ResizableChartGraphic()
        { }
        
        #endregion

        #region Static Event Registration

        /// <summary>
        /// Represents whether the graphics object is currently being resized or not.
        /// </summary>
        /// <value>The current resizing <see cref="bool"/> state.</value>
        public static bool ResizingInProgress
        {
            get { return resizingInProgress; }
        }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>The container chart graph area that the graphic is to be 
        /// placed in.</value>
        public override ChartGraphArea Container
        {
            // The static handlers are detached from the old container before base.Container
            // changes, so the old chart no longer drives this graphic.
            set
            {
                // remove events from the old container
                if (Container != null)
                {
                    Container.MouseMove -= ChartMouseMove;
                    Container.MouseDown -= ChartMouseDown;
                    Container.MouseUp -= ChartMouseUp;
                    Container.MouseWheel -= ChartMouseWheel;
                }

                // set the container using the base class
                base.Container = value;

                // add events to the new container
                if (Container != null)
                {
                    Container.MouseMove += ChartMouseMove;
                    Container.MouseDown += ChartMouseDown;
                    Container.MouseUp += ChartMouseUp;
                    Container.MouseWheel += ChartMouseWheel;
                }
            }
            // The parent also has a getter that we are inheriting.
            get { return base.Container; }
        }

        /// <summary>
        /// Called when the <see cref="E:System.Windows.Forms.Control.MouseWheel"/> event.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> instance 
        /// that contains the event data.</param>
        private static void ChartMouseWheel(object sender, MouseEventArgs e)
        {
            if (ReferenceEquals(e, lastWheelEvent))
            {
                return;
            }
            lastWheelEvent = e;
            ChartGraphArea graph = sender as ChartGraphArea;
            if (graph != null && graph.SelectedTrace != null)
            {
                // The wheel zooms a trace only while Shift is held.
                bool shift = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                if (shift)
                {
                    // One wheel notch reports Delta = 120, giving 0.03; each edge moves by that
                    // amount, so the span grows by 0.06 per notch forward and shrinks on a
                    // backward notch.
                    double zoomFactor = e.Delta / 120.0 * 0.03F;
                    graph.SelectedTrace.TopPosition -= zoomFactor;
                    graph.SelectedTrace.BottomPosition += zoomFactor;
                    graph.SelectedTrace.SplitFromGroup();
                    graph.InvalidateContents(false);
                }
            }
        }

        /// <summary>
        /// Called when chart the user releases (<see cref="E:MouseUp"/> event).
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> instance 
        /// that contains the event data.</param>
        private static void ChartMouseUp(object sender, MouseEventArgs e)
        {
            //If this is a resizable trace and if there is a current trace selected,
            //check to see if this graphic is being resized.
            ChartGraphArea graph = (sender as ChartGraphArea);
            if (graph != null && graph.SelectedTrace != null)
            {
                // EndTraceResize acts on the static traceBeingSized, whichever trace it is called
                // on.
                ResizableChartGraphic trace = graph.SelectedTrace;
                trace.EndTraceResize();
            }
        }

        /// <summary>
        /// Called when chart area is clicked.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> instance 
        /// that contains the event data.</param>
        static void ChartMouseDown(object sender, MouseEventArgs e)
        {
            Point point = new Point(e.X, e.Y);
            ChartGraphArea graph = (sender as ChartGraphArea);
            if (graph != null && graph.SelectedTrace != null)
            {
                MouseProximity hitInfo = graph.MouseProximity;
                // A resize starts only when the pointer is not over another hot trace and is on
                // the selected trace's edge.
                if (hitInfo.HotTrace == null && hitInfo.SelectedTrace != null && 
                    hitInfo.SelectedTrace.MouseOnTraceEdge)
                {
                    hitInfo.SelectedTrace.Trace.BeginTraceResize(
                        hitInfo.SelectedTrace.Trace, point,
                        hitInfo.SelectedTrace.TraceEdge);
                }
            }
        }

        /// <summary>
        /// Called when mouse moves over chart area.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> instance
        /// that contains the event data.</param>
        static void ChartMouseMove(object sender, MouseEventArgs e)
        {
            Point point = new Point(e.X, e.Y);
            ChartGraphArea graph = (sender as ChartGraphArea);

            if (graph != null)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // The drag updates only while the left button is held and the chart's time
                    // extents are known.
                    if (graph.TimeExtentsKnown)
                    {
                        if (resizingInProgress)
                        {
                            // If a resizable trace is being resized then update its size.
                            traceBeingSized.UpdateTraceResize(point);
                        }
                    }
                }

                // If Cursor is super-close to a trace's edge the display an icon asking to resize it.
                if (graph.MouseProximity.SelectedTrace != null && 
                    graph.MouseProximity.SelectedTrace.Trace != null && 
                    graph.MouseProximity.SelectedTrace.Trace .SelectedTraceInfo != null &&
                    graph.MouseProximity.SelectedTrace.Trace.SelectedTraceInfo.MouseOnTraceEdge)
                {
                    // The cursor is only set to HSplit here and is not reset in this handler.
                    graph.Cursor = Cursors.HSplit;
                }
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Draws a chart graphic.
        /// </summary>
        /// <param name="graphics">The graphics object to draw onto.</param>
        public override void Draw(Graphics graphics)
        {
            base.Draw(graphics);

            // Pads are drawn only when the working range is nonzero.
            if (Selected && WorkingMin != WorkingMax)
            {
                //If this is a resizable trace and if it is selected,
                DrawTraceEdgePads(graphics);
            }
        }

        /// <summary>
        /// Draws touchable 'handles' used to resize (graphically)
        /// the chart via touch.
        /// </summary>
        /// <param name="graphics">The graphics object to draw onto.</param>
        private void DrawTraceEdgePads(Graphics graphics)
        {
            if (Container.TimeExtentsKnown && Selected && SelectedTraceInfo != null)

            {
                // Opacity fades with distance. At 4 * PixelTolerance pixels from the edge it is 0,
                // and on the edge it is five times the selected-trace opaqueness.
                double opacity = TimeValueChart.Interpolate(SelectedTraceInfo.MouseDistanceToTraceEdge,
                    (double)(4 * Container.PixelTolerance), 0.0, 0.0, (double)(Container.Utensils.SelectedTraceBackgroundOpaqueness * 5));
                // Clamped to 0 to 255 because the byte cast would wrap: 300 would become 44.
                opacity = Math.Max(opacity, 0.0);
                opacity = Math.Min(opacity, 255);
                Color color = Color.FromArgb((byte)opacity, this.Color.R, this.Color.G, this.Color.B);
                Color outlineColor = Color.FromArgb((byte)opacity, 16, 16, 16);

                // The shared pen and brush keep these colors after this draw.
                Container.Utensils.PadOutlinePen.Color = outlineColor;
                Container.Utensils.PadBrush.Color = color;

                Rectangle rectangle;
                Region savedClip;

                rectangle = GetPadRectangle(SelectedTraceInfo.TraceEdge, ResizePad.Left);
                // Clipped to the chart footprint so pads near its border do not spill over; the
                // previous clip is restored after the third pad.
                savedClip = graphics.Clip;
                graphics.Clip = new Region(Container.Footprint);
                graphics.FillRectangle(Container.Utensils.PadBrush, rectangle);
                graphics.DrawRectangle(Container.Utensils.PadOutlinePen, rectangle);

                rectangle = GetPadRectangle(SelectedTraceInfo.TraceEdge, ResizePad.Center);
                graphics.FillRectangle(Container.Utensils.PadBrush, rectangle);
                graphics.DrawRectangle(Container.Utensils.PadOutlinePen, rectangle);

                rectangle = GetPadRectangle(SelectedTraceInfo.TraceEdge, ResizePad.Right);
                graphics.FillRectangle(Container.Utensils.PadBrush, rectangle);
                graphics.DrawRectangle(Container.Utensils.PadOutlinePen, rectangle);
                graphics.Clip = savedClip;
            }
        }

        /// <summary>
        /// Gets the pad rectangle.
        /// </summary>
        /// <param name="edge">The edge.</param>
        /// <param name="whichPad">The type of pad to get the rectangle to.</param>
        /// <returns>A <see cref="Rectangle"/> that represents the type and location
        /// of the given resize pad.</returns>
        public Rectangle GetPadRectangle(TraceEdge edge, ResizePad whichPad)
        {
            // Pad size scales with the footprint: a height of 440 gives a 4-pixel offset and an
            // 8.8-pixel pad, truncated to 8.
            double padDistanceFromEdge = Container.Footprint.Height / 110.0;
            double padHeight = Container.Footprint.Height / 50.0;
            double top;
            double bottom;
            if (edge == TraceEdge.Top)
            {
                // Despite its name, bottom holds the pad's Y. Top-edge pads start
                // padDistanceFromEdge below WorkingMin's screen Y. Bottom-edge pads end that
                // distance above WorkingMax's screen Y.
                top = GetScreenYFromValue(WorkingMin);
                bottom = top + padDistanceFromEdge;
            }
            else
            {
                top = GetScreenYFromValue(WorkingMax);
                bottom = top - padDistanceFromEdge - padHeight;
            }
            switch (whichPad)
            {
                case ResizePad.Left:
                    return new Rectangle(
                    Container.Footprint.Left + (int)(padDistanceFromEdge),
                        (int)bottom, (int)padHeight, (int)padHeight);
                case ResizePad.Center:
                    return new Rectangle(
                        (int)((Container.Footprint.Left + Container.Footprint.Right) / 2 - padHeight / 2.0), (int)bottom,
                        (int)padHeight, (int)padHeight);
                case ResizePad.Right:
                    return new Rectangle(
                        (int)(Container.Footprint.Right - padHeight - padDistanceFromEdge),
                        (int)bottom, (int)padHeight, (int)padHeight);
                default:
                    // Reached only by an integer cast to ResizePad outside the defined values.
                    throw new InvalidOperationException("No such Graph Resize Pad Exists.");
            }
        }

        #endregion

        #region Resizable Trace Support Methods

        /// <summary>
        /// Signals the beginning of a trace resize event.
        /// </summary>
        /// <param name="trace">The trace to be resized.</param>
        /// <param name="nowMouseLocation">The current location of <paramref name="trace"/>.</param>
        /// <param name="traceEdge">The <see cref="TraceEdge"/> that indicates
        /// which edge the trace is to be resized from.</param>
        public void BeginTraceResize(ResizableChartGraphic trace, Point nowMouseLocation, TraceEdge traceEdge)
        {
            resizingInProgress = true;
            traceBeingSized = trace;
            // The raw pixel Y is stored and converted to a fraction on each update.
            traceSizeingStartYValue = nowMouseLocation.Y;
            traceSizeingInitialTopPosition = trace.TopPosition;
            traceSizeingInitialBottomPosition = trace.BottomPosition;
            traceSizeingEdgeType = (int)traceEdge;
        }

        /// <summary>
        /// Commits the resizing of a ResizableChartGraphic trace.
        /// </summary>
        /// <param name="nowMouseLocation">The mouse location now.</param>
        public void UpdateTraceResize(Point nowMouseLocation)
        {
            if (resizingInProgress)
            {
                // A grouped trace leaves its group as soon as it is dragged.
                if (ScaleGroup != 0) { SplitFromGroup(); }
                // Maps pixel Y to 0..1 across the footprint. With Top = 100 and Bottom = 500, Y =
                // 300 gives 0.5, so a drag from 200 to 300 gives an offset of 0.25.
                double yValueNow = TimeValueChart.Interpolate(
                    nowMouseLocation.Y, Container.Footprint.Top, Container.Footprint.Bottom,
                    0.0F, 1);
                double yValueWas = TimeValueChart.Interpolate(
                    traceSizeingStartYValue, Container.Footprint.Top, Container.Footprint.Bottom,
                    0.0F, 1);
                double offset = yValueNow - yValueWas;
                // A Bottom-edge drag moves TopPosition and a Top-edge drag moves BottomPosition;
                // keep this pairing consistent with GetPadRectangle.
                if (traceSizeingEdgeType == (int)TraceEdge.Bottom)
                {
                    // Not clamped, so an edge can pass the other one during the drag;
                    // EndTraceResize puts them back in order.
                    TopPosition = traceSizeingInitialTopPosition + offset;
                }
                else
                {
                    BottomPosition = traceSizeingInitialBottomPosition + offset;
                }
                Container.InvalidateContents(false);
            }
        }

        /// <summary>
        /// Commits the resizing of a ResizableChartGraphic trace.
        /// </summary>
        public void EndTraceResize()
        {
            if (resizingInProgress)
            {
                resizingInProgress = false;
                if (traceBeingSized != null )
                {
                    // Keeps TopPosition at or below BottomPosition; 0.7 and 0.4 become 0.4 and
                    // 0.7.
                    if (traceBeingSized.TopPosition > traceBeingSized.BottomPosition)
                    {
                        double temp = traceBeingSized.TopPosition;
                        traceBeingSized.TopPosition = traceBeingSized.BottomPosition;
                        traceBeingSized.BottomPosition = temp;
                    }
                }
                // Invalidates this instance's container, not necessarily traceBeingSized's.
                Container.InvalidateContents(false);
            }
        }

        /// <summary>
        /// Cancels the resizing of a ResizableChartGraphic trace.
        /// </summary>
        public void CancelTraceResize()
        {
            if (resizingInProgress)
            {
                if (traceBeingSized != null )
                {
                    // Restores from this instance's saved values, which match only when it is
                    // called on the trace that began the resize; this method does not repaint.
                    traceBeingSized.TopPosition = traceSizeingInitialTopPosition;
                    traceBeingSized.BottomPosition = traceSizeingInitialBottomPosition;
                }
                resizingInProgress = false;
            }
        }

        #endregion
    }
}
