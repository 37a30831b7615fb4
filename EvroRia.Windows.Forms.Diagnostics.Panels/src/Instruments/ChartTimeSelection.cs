/*
 * Tracks a time range selected on a TimeValueChart, driven by the chart's mouse events or by
 * Select. The anchor where a drag began is kept apart from the ordered pair
 * selectionBegin/selectionEnd, so Begin never lies after End as the mouse crosses either side of
 * the anchor. A selection goes through BeginSelection, any number of UpdateSelection calls, then
 * EndSelection, which clamps it to the chart's data range and clears it if the result is not
 * valid. Every change invalidates the chart and raises SelectionChanged, and Draw paints the
 * shaded band with both boundary times onto a supplied Graphics.
 */
#region using
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

using EvroRia.Common;

using System.Drawing;
using System.Drawing.Imaging;


using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A utility for selecting a region of time in a TimeValueChart
    /// </summary>
    public class ChartTimeSelection
    {
        /// <summary>
        /// Construct helper and hook that shiznit up
        /// </summary>
        /// <param name="chart"></param>
        public ChartTimeSelection(TimeValueChart chart)
        {
            // The chart is kept for coordinate conversion, data range checks and invalidation in
            // every other method.
            this.chart = chart;
            //
            // mouse append
            //
            chart.MouseDown += new MouseEventHandler(chart_MouseDown);
            // Moves extend the selection only while the left button is held, whereas any button
            // starts one.
            chart.MouseMove += new MouseEventHandler(chart_MouseMove);
            // Mouse up always ends the selection; EndSelection does nothing when no selection is
            // in progress.
            chart.MouseUp   += new MouseEventHandler(chart_MouseUp);
        }

        /// <summary>
        /// Raised whenever the selection changes; including while the mouse is dragging
        /// </summary>
        public event EventHandler SelectionChanged;

        #region Properties

        /// <summary>
        /// True if the mouse has initiated and is currently performing a selection
        /// </summary>
        public bool SelectionInProgress
        {
            get
            {
                // True from BeginSelection until EndSelection or ClearSelection.
                return selectionInProgress;
            }
        }

        /// <summary>
        /// The beginning of the currently selected time
        /// </summary>
        public DateTime SelectionBegin
        {
            get
            {
                return selectionBegin;
            }
        }

        /// <summary>
        /// The end of the currently selected time
        /// </summary>
        public DateTime SelectionEnd
        {
            get
            {
                return selectionEnd;
            }
        }

        /// <summary>
        /// Test to see if the current selection is valid
        /// </summary>
        public bool SelectionValid
        {
            get
            {
                // After ClearSelection both ends are DateTime.MinValue, and validity is decided by
                // TimeValueChart.TimeSpanValid.
                return TimeValueChart.TimeSpanValid(selectionBegin, selectionEnd);
            }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Clears any selection, regardless of state
        /// </summary>
        public void ClearSelection()
        {
            // DateTime.MinValue in all three fields is the "no selection" state; since begin
            // equals end, Draw paints nothing.
            selectionInit = DateTime.MinValue;
            selectionBegin = DateTime.MinValue;
            selectionEnd = DateTime.MinValue;
            selectionInProgress = false;
            chart.InvalidateContents(false);
            OnSelectionChanged(new EventArgs());
        }

        /// <summary>
        /// Set the selection to a known region.  If presented in reverse order (e.g. start is later
        /// than end), the times will be internally swapped.
        /// </summary>
        /// <param name="start">The beginning of the region</param>
        /// <param name="end">The end of the region</param>
        public void Select(DateTime start, DateTime end)
        {
            // Runs the same three steps as a mouse drag. Example: Select(10:05, 10:00) anchors at
            // 10:05, the update sees 10:00 is not later than the anchor, so Begin becomes 10:00
            // and End 10:05. EndSelection then clamps to the data range, or clears the selection
            // when the chart's time extents are unknown. SelectionChanged is raised at least
            // twice.
            BeginSelection(start);
            UpdateSelection(end);
            EndSelection();
        }

        #endregion Public Methods

        #region Private Methods

        private void chart_MouseDown(object sender, MouseEventArgs e)
        {
            // Presses are ignored while the chart has no time extents or while its splitter is
            // being dragged, so resizing does not start a selection.
            if (chart.TimeExtentsKnown && !chart.SplitterDragging)
            {
                BeginSelection(chart.GetTimeFromScreenX(e.X));
            }
        }

        private void chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && chart.TimeExtentsKnown && selectionInProgress)
            {
                UpdateSelection(chart.GetTimeFromScreenX(e.X));
            }
        }

        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            EndSelection();
        }

        private void BeginSelection(DateTime start)
        {
            // Starts as a zero-width selection at the anchor; Draw shows nothing until the mouse
            // moves.
            selectionInit = start;
            selectionBegin = start;
            selectionEnd = start;
            selectionInProgress = true;
            chart.InvalidateContents(false);
            OnSelectionChanged(new EventArgs());
        }

        private void UpdateSelection(DateTime newEnd)
        {
            if (selectionInProgress)
            {
                // Keeps Begin before End. Example: anchor 10:00 and newEnd 09:58 gives Begin 09:58
                // and End 10:00; a newEnd equal to the anchor takes the else branch and leaves
                // both ends at the anchor.
                if (selectionInit < newEnd)
                {
                    selectionBegin = selectionInit;
                    selectionEnd = newEnd;
                }
                else
                {
                    selectionBegin = newEnd;
                    selectionEnd = selectionInit;
                }
                chart.InvalidateContents(false);
                OnSelectionChanged(new EventArgs());
            }
        }

        private void EndSelection()
        {
            if (selectionInProgress)
            {
                //
                // Snap to valid region
                //
                bool cleanupNeeded = false;
                // Clamps each end into the range StartOfData..EndOfData. Example: data from 10:00
                // to 10:30 and a selection from 10:20 to 10:40 ends as 10:20 to 10:30; a selection
                // entirely past the end collapses to zero width at 10:30.
                if (chart.TimeExtentsKnown)
                {
                    if (selectionBegin > chart.EndOfData)
                    {
                        selectionBegin = chart.EndOfData;
                        cleanupNeeded = true;
                    }
                    if (selectionEnd > chart.EndOfData)
                    {
                        selectionEnd = chart.EndOfData;
                        cleanupNeeded = true;
                    }
                    if (selectionBegin < chart.StartOfData)
                    {
                        selectionBegin = chart.StartOfData;
                        cleanupNeeded = true;
                    }
                    if (selectionEnd < chart.StartOfData)
                    {
                        selectionEnd = chart.StartOfData;
                        cleanupNeeded = true;
                    }
                }
                // Unknown extents or a selection still invalid after clamping, such as a collapsed
                // one, is cleared. ClearSelection already invalidates and raises the event, so the
                // block below raises it a second time.
                if (!chart.TimeExtentsKnown || !SelectionValid)
                {
                    ClearSelection();
                    cleanupNeeded = true;
                }
                if (cleanupNeeded)
                {
                    chart.InvalidateContents(false);
                    OnSelectionChanged(new EventArgs());
                }
                // Cleared last, so this flag stays true while the clamping and the events above
                // run.
                selectionInProgress = false;
            }
        }

        /// <summary>
        /// Did someone say doodle?
        /// </summary>
        /// <param name="graphics"></param>
        public void Draw(Graphics graphics)
        {
            // Nothing is drawn when the extents are unknown or the selection has zero width.
            if (chart.TimeExtentsKnown && selectionBegin != selectionEnd)
            {
                int screenXBegin = chart.GetScreenXFromTime(selectionBegin);
                int screenXEnd = chart.GetScreenXFromTime(selectionEnd);
                Brush brush = chart.Utensils.SelectionBrush;
                int xPixels = screenXEnd - screenXBegin;
                // The band covers the full height of the chart's drawing space between the two
                // screen positions.
                graphics.FillRectangle(brush, screenXBegin, chart.DrawingSpaceRectangle.Top, xPixels, chart.DrawingSpaceRectangle.Height);
                // The begin time goes into the area left of the band, right-aligned (Far) so the
                // text sits against the band's left edge.
                RectangleF rect = new RectangleF(chart.GraphRectangle.Left, chart.GraphRectangle.Top, screenXBegin - chart.GraphRectangle.Left, chart.GraphRectangle.Bottom);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                format.LineAlignment = StringAlignment.Center;
                graphics.DrawString(string.Format(CultureInfo.CurrentCulture, Resources.ChartTimeFormat, selectionBegin), chart.Utensils.ThemeFont, chart.Utensils.AxisTextBrush, rect, format);
                // The end time goes into the area right of the band, left-aligned (Near) so it
                // sits against the band's right edge; the same StringFormat is reused with only
                // its alignment changed.
                rect = new RectangleF(screenXEnd, chart.GraphRectangle.Top, chart.GraphRectangle.Right - screenXEnd, chart.GraphRectangle.Bottom);
                format.Alignment = StringAlignment.Near;
                graphics.DrawString(string.Format(CultureInfo.CurrentCulture, Resources.ChartTimeFormat, selectionEnd), chart.Utensils.ThemeFont, chart.Utensils.AxisTextBrush, rect, format);
            }
        }

        /// <summary>
        /// See SelectionChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            // Raising is skipped when no handler is attached.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }
        #endregion Private Methods

        #region Private Data

        private TimeValueChart chart;
        private bool selectionInProgress;
        /// <summary>
        /// Anchor where the current selection started; UpdateSelection orders the pair relative to
        /// it.
        /// </summary>
        private DateTime selectionInit;
        /// <summary>
        /// Always the earlier end once UpdateSelection has run.
        /// </summary>
        private DateTime selectionBegin;
        private DateTime selectionEnd;

        #endregion Private Data
    }
}
