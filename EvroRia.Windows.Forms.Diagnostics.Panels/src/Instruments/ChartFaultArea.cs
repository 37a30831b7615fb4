using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using EvroRia.Common;
using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public sealed class ChartFaultArea : IChartArea, IDisposable
    {
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseDown;

        #region Members

        List<FaultCodeGraphic> faults = new List<FaultCodeGraphic>();
        private TimeValueChart chart;
        private Rectangle footPrint;
        private VScrollBar scrollBar = new VScrollBar();
        private FaultCodeGraphic selectedFault;
        private int faultHeight;
        private int maxDisplayedFaults = 5;
        private int currentRowCount;
        private float topMargin;
        private float bottomMargin;
        private int firstVisibleRow;

        //  This class is used to track the position and text of the label that is displayed 
        // where the cleared fault lines appear.
        internal class ClearingPoint
        {
            internal int x;             // Location along the X axis where the line occurs
            internal string text;       // Description to be displayed to the user.
            /// <summary>
            /// False when the label was suppressed as too close to one already drawn. The point is
            /// still used for tooltips.
            /// </summary>
            internal bool visible;      // Determines if the line will ever be drawn.
            internal ClearingPoint(int x, string text, bool visible)
            {
                this.x = x;
                this.text = text;
                this.visible = visible;
            }
        }
        private ClearingPoint hoverLabel;
        private ToolTip tip = new ToolTip();
        private string currentToolText = String.Empty;
        private List<ClearingPoint> inRangeClearingPoints = new List<ClearingPoint>(); // This list is created each draw cycle.
        #endregion

        public Rectangle Footprint
        {
            get { return footPrint; }
        }

        public TimeValueChart Chart
        {
            get
            {
                return chart;
            }
        }

        /// <summary>
        /// Returns the live list, which each rebuild clears and refills.
        /// </summary>
        public IList Faults
        {
            get
            {
                return faults;
            }
        }

        private bool TooManyFaultsToDisplay
        {
            get
            {
                // Strictly more rows than fit: an exact fit shows no scroll bar.
                return currentRowCount > maxDisplayedFaults;
            }
        }

        public FaultCodeGraphic SelectedFault
        {
            get
            {
                return selectedFault;
            }
            set
            {
                selectedFault = value;
            }
        }

        DateTime lastUpdateTime;
        public ChartFaultArea(TimeValueChart chart)
        {
            this.chart = chart;
            //Hook up to events
            this.chart.MouseMove += this.OnMouseMove;  
            this.chart.MouseDown += this.OnMouseDown;
            this.chart.MouseLeave += this.OnMouseLeave;
            this.chart.Controls.Add(scrollBar);
            this.chart.CurrentTimeChanged += chart_CurrentTimeChanged;
            SapiManager.GlobalInstance.ActiveChannelsListChanged += this.GlobalInstance_ActiveChannelsListChanged;
            
            
            scrollBar.Visible = false;
            scrollBar.Scroll += scrollBarScroll;
            scrollBar.MouseEnter += scrollBar_MouseEnter;

            tip.InitialDelay = 0;

            // Builds the layout at once only when a log file is open. Online data arrives through
            // CurrentTimeChanged instead.
            UpdateActiveChannels();
        }

        void GlobalInstance_ActiveChannelsListChanged(object sender, EventArgs e)
        {
            UpdateFaults();
        }

        void chart_CurrentTimeChanged(object sender, EventArgs e)
        {
            if (SapiManager.GlobalInstance.Online)
            {
                // Rebuilds only when online and when the chart time has actually moved.
                // lastUpdateTime is updated after the rebuild.
                if (Chart.CurrentTime != lastUpdateTime)
                {
                    UpdateFaults();
                    lastUpdateTime = Chart.CurrentTime;
                }
            }
        }

        void scrollBar_MouseEnter(object sender, EventArgs e)
        {
            // The tooltip code may have left the hand cursor on the chart, and the scroll bar
            // should not show it.
            chart.Cursor = Cursors.Default;
        }

        void scrollBarScroll(object sender, ScrollEventArgs e)
        {
            firstVisibleRow = e.NewValue;
            chart.InvalidateContents(true);

        }

        public void UpdateActiveChannels()
        {
            if (EvroRia.Common.SapiManager.GlobalInstance.LogFileIsOpen)
            {
                UpdateFaults();
            }
        }

        static IEnumerable<FaultCodeGraphic> GetAllVisibleGraphics(Channel channel)
        {
            // Get all fault incidents that carry activity.
            return (from fault in channel.FaultCodes from incident in fault.FaultCodeIncidents select new { fault, incident }).Where(c => (c.incident.Functions & ReadFunctions.Activity) != ReadFunctions.None).Select(c => new FaultCodeGraphic(c.incident)).ToList();
        }

        /// <summary>
        /// Splits a roll-call graphic around the related graphics that overlap it and yields only
        /// the uncovered pieces. It moves rollCallGraphic.StartTime forward as it goes, so the
        /// passed graphic is changed. Example: roll-call 0–100 s with a related fault at 20–30 s
        /// yields 0–19.99 s and 30.01–100 s.
        /// </summary>
        private IEnumerable<FaultCodeGraphic> GenerateVisibleGraphicPortions(FaultCodeGraphic rollCallGraphic, IEnumerable<FaultCodeGraphic> cbfGraphics)
        {
            var overlappingGraphics = cbfGraphics.Where(cbfGraphic => cbfGraphic.Overlaps(rollCallGraphic)).OrderBy(cbfGraphic => cbfGraphic.StartTime);

            // Nothing obscures this graphic - display it whole.
            if (!overlappingGraphics.Any())
            {
                yield return rollCallGraphic;
                yield break;
            }

            foreach (var cbfGraphic in overlappingGraphics)
            {
                // Add a piece to display before this one?
                if (cbfGraphic.StartTime > rollCallGraphic.StartTime)
                {
                    // Yes - create the tiny section and display it.
                    yield return new FaultCodeGraphic(rollCallGraphic.Incident)
                        {
                            StartTime = rollCallGraphic.StartTime,
                            EndTime = cbfGraphic.StartTime - TimeSpan.FromMilliseconds(10)
                        };
                }

                // Pull the starting edge of the graphic to the ending edge that was just displayed and loop around.
                // Increment the start time by 10 ms to avoid artifacts.
                rollCallGraphic.StartTime = cbfGraphic.EndTime + TimeSpan.FromMilliseconds(10);
            }

            // See if there is any trailing portion.
            if (rollCallGraphic.StartTime < rollCallGraphic.EndTime)
                yield return rollCallGraphic;
        }

        /// <summary>
        /// A roll-call channel sorts with the ECU of its first related channel, so its pieces group
        /// with the faults that cover them. It falls back to its own ECU when there are no related
        /// channels.
        /// </summary>
        private static int GetOwnerPriority(Channel channel)
        {
            if (channel.IsRollCall)
            {
                var childChannel = channel.RelatedChannels.FirstOrDefault();
                return childChannel == null ? channel.Ecu.Priority : childChannel.Ecu.Priority;
            }
            return channel.Ecu.Priority;
        }

        void UpdateFaults()
        {
            faults.Clear();

            // Clean the array - dump the Channel/FaultCodeGraphics combination into a simple key/value pair.
            int newRowCount = 0;

            var graphicsDictionary = (EvroRia.Common.SapiManager.GlobalInstance.AllActiveChannels
                .Select(channel => new { channel, graphics = GetAllVisibleGraphics(channel) })
                .Select(c => new KeyValuePair<Channel, IEnumerable<FaultCodeGraphic>>(c.channel, c.graphics))).ToDictionary(k => k.Key, v => v.Value);

            // All faults should exist in the scratch list, now iterate it, per channel and extract any pieces which are obscured by
            // rollcall fault incidents.
            foreach (var f in graphicsDictionary.Keys.Where(c => c.IsRollCall).ToList())
            {
                // Every related channel must be a key in graphicsDictionary, or the lookup throws.
                // The query is lazy and is evaluated in the prioritizing loop below.
                var allRelatedChanneIncidents = f.RelatedChannels.SelectMany(rc => graphicsDictionary[rc]);
                graphicsDictionary[f] = graphicsDictionary[f].SelectMany(rcg => GenerateVisibleGraphicPortions(rcg, allRelatedChanneIncidents.Where(rci => rcg.Incident.FaultCode.IsRelated(rci.Incident.FaultCode))));
            }

            // Prioritize.
            foreach(var f in  
            // Separate the lists out from the channel.  Use the order of the incident to
                // ensure proper chronological display order.
                (from channelGraphics in graphicsDictionary
                let channelPriority = GetOwnerPriority(channelGraphics.Key)
                from graphic in channelGraphics.Value
                orderby channelPriority, graphic.Incident.FaultCode.Code
                select graphic))
                {
                    // Set the owning container of this fault code graphic
                    f.Container = this;

                    // Each fault must find the next free row, which is flagged by the absence of any overlaps against a prioritized row.
                    var rowGroup = faults.GroupBy(x => x.Row).Where(y => y.HasSpaceFor(f)).FirstOrDefault();
                    if (rowGroup != null)
                    {
                        f.Row = rowGroup.Key;
                    }
                    else
                    {
                        f.Row = newRowCount++;
                    }

                    faults.Add(f);
                }

            // Scroll position is kept while the row count stays the same. Any change in the count
            // scrolls back to the top and resizes the scroll bar.
            if (currentRowCount != newRowCount)
            {
                currentRowCount = newRowCount;
                firstVisibleRow = 0;
                UpdateScrollBar();
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (footPrint.Contains(e.Location))
            {
                // Left click selects a fault.
                if (e.Button == MouseButtons.Left)
                {
                    SelectGraphic(e.Location);
                    // A double click selects first, so ViewSelection acts on the time range just
                    // selected.
                    if (e.Clicks >= 2)
                    {
                        this.Chart.ViewSelection();
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    var g = faults.FirstOrDefault(g2 => g2.Footprint.Contains(e.Location));
                    if (g != null)
                    {
                        this.Chart.ShowFaultGraphicContextMenu(e.Location, g.Incident.FaultCode);
                    }
                }

                if (MouseDown != null)
                {
                    MouseDown(this, e);
                }
            }
            // Repaints on every click, even outside the footprint.
            chart.InvalidateContents(true);
        }

        static string GetClearingText(CommunicationsStateValue csv)
        {
            // For FaultCodesCleared, Additional is the key of the cleared code, and it is shown as
            // is when the channel does not know that code. Clear activity shows the ECU name
            // instead.
            if (csv.Value == CommunicationsState.FaultCodesCleared)
            {
                string displayText = csv.Additional;
                FaultCode fc = csv.Channel.FaultCodes[displayText];
                if (fc != null)
                    displayText = fc.FormatDisplayString();  // Be sure we can get the real name if it is known.

                return displayText;
            }
            else
            {
                return csv.Channel.Ecu.Name; // Return the device name clearing faults.
            }
        }

        void SetCurrentToolTipText(string value)
        {
            // The tooltip is only touched when the text changes, so repeated mouse moves over the
            // same item do not restart it.
            if (String.Equals(value, currentToolText) == false)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    tip.SetToolTip(chart, value);
                }
                else
                {
                    tip.RemoveAll();         // hide the tool tip when no longer valid
                }
                currentToolText = value;
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            hoverLabel = null;
            SetCurrentToolTipText(String.Empty);

        }

        /// <summary>
        /// Used for displaying tool tips about the data under the mouse.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            string newToolTip = String.Empty;
            if (footPrint.Contains(e.Location))
            {
                if (MouseMove != null)
                {
                    MouseMove(this, e);
                }

                // Is this mouse position near a cleared activity label?  Past the clearing label creation, so in range,
                // hover area is the same as the label width - that way if it is visible, we should be able to hit it.
                ClearingPoint cp = NearFaultClearingPoint(TimeValueChart.LabelWidth(this), e.X);
                if (cp != null)
                {
                    // Repaints only when the hovered label changes, so the highlight follows the
                    // mouse without redrawing on every move.
                    if (hoverLabel != cp)
                    {
                        hoverLabel = cp;
                        InvalidateContents(false);
                    }

                    //  A cleared fault label is visible and near the current mouse position, so add it to the tool tip
                    // and create it - it may be a related group.
                    newToolTip = CreateClearedFaultTooltip(e);
                }
                else
                {
                    hoverLabel = null;
                    newToolTip = CreateFaultTooltip(e, newToolTip);      // Try to create a fault based tooltip.
                }// Cleared activity
            }// in footprint
            else
            {
                hoverLabel = null;
            }
            SetCurrentToolTipText(newToolTip);  // Only needed if changes are present.
        }

        private string CreateFaultTooltip(MouseEventArgs e, string toolTipText)
        {
            // If the user mouses over a fault this will create a tooltip for it
            foreach (FaultCodeGraphic fg in faults)
            {
                // Takes the first visible graphic under the mouse. If none is found, the passed
                // text is returned unchanged.
                if (fg.Visible)
                {
                    if (fg.Footprint.Contains(new Point(e.X, e.Y)))
                    {
                        //modify the cursor to indicate there is tool tip
                        toolTipText = String.Format(CultureInfo.CurrentCulture,
                                        Resources.MessageFormatFaultToolTip,
                                        fg.Incident.FaultCode.FormatDisplayString(FaultCodeDisplayIncludeInfo.EcuName),
                                        fg.Incident.ToStatusString(),
                                        fg.StartTime,
                                        fg.EndTime);

                        this.chart.Cursor = Cursors.Hand;
                        break;
                    }
                }
            }
            return toolTipText;
        }

        private string CreateClearedFaultTooltip(MouseEventArgs e)
        {
            // Set up a quick tool tip if the mouse is over a cleared fault message area.
            int labelWidth = TimeValueChart.LabelWidth(this);
            StringBuilder sb = new StringBuilder();
            foreach (ClearingPoint cp2 in this.inRangeClearingPoints)
            {
                if (Math.Abs(cp2.x - e.X) < labelWidth)
                {
                    // Duplicate texts are merged by substring test. A text contained in one
                    // already listed is also skipped.
                    if (!sb.ToString().Contains(cp2.text))
                    {
                        if (sb.Length > 0)
                            sb.Append(", ");
                        sb.Append(cp2.text);
                    }
                }
            }
            if (sb.Length > 0)
            {
                // Format and show the result.
                this.chart.Cursor = Cursors.Hand;
                return String.Format(CultureInfo.CurrentCulture, Resources.MessageFormatClearingPoint, sb.ToString(), this.inRangeClearingPoints.Count);
            }
            return string.Empty;
        }

        public void Draw(Graphics graphics)
        {
            graphics.FillRectangle(Utensils.FaultBackgroundGradientBrush, footPrint);
            graphics.DrawRectangle(Pens.Black, footPrint);
            // The clip is inset by one pixel so fault graphics cannot paint over the black border.
            graphics.SetClip(new Rectangle(footPrint.X + 1, Footprint.Y + 1, Footprint.Width - 1, Footprint.Height - 1));

            DrawFaults(graphics);

            graphics.SetClip(footPrint); // Revert to the footprint size for remaining draw operations.

            DrawClearingPoints(graphics); // Need the labels turned on to see this.
        }

        private void DrawClearingPoints(Graphics graphics)
        {
            if ((chart.ActiveChannels != null) && TimeExtentsKnown)
            {
                // Hit-testing in the mouse handlers uses the points from the most recent draw, so
                // hover results lag until the next repaint.
                inRangeClearingPoints.Clear();

                int screenX;
                bool allowLabelDrawing;
                int labelWidth = TimeValueChart.LabelWidth(this);
                foreach (Channel channel in chart.ActiveChannels)
                {
                    foreach (CommunicationsStateValue csv in channel.CommunicationsStateValues)
                    {
                        if ((csv.Value == CommunicationsState.FaultCodesCleared) ||
                        // Clear activity is somewhat edge triggered.
                            (csv.Value == CommunicationsState.ClearActivity))
                        {
                            screenX = chart.GetScreenXFromTime(csv.Time);
                            // Strict bounds leave out points that fall exactly on the footprint
                            // edges.
                            if (screenX > Footprint.Left && screenX < Footprint.Right)
                            {
                                // Drop this if another fault message is already present.
                                allowLabelDrawing = (NearFaultClearingPoint(labelWidth, screenX) == null);
                                if (allowLabelDrawing)
                                {
                                    TimeValueChart.DrawLabel(graphics,
                                        screenX,                                                    // Position
                                        Resources.ChartFaultsClearedLabel,                          // Common label for all messages.
                                        ((hoverLabel != null) && (screenX == hoverLabel.x)),        // Determine if this label is the one over which the mouse is located.
                                        this,                                                       // ChartFaultArea provides required footprint.
                                        StyledChartLabel.DrawStyle.ToRight);                        // Draw it facing the right.
                                }
                                // Suppressed points are still recorded, with visible false, so
                                // their text still shows in the tooltip of the nearby drawn label.
                                ClearingPoint cp2 = new ClearingPoint(screenX, GetClearingText(csv), allowLabelDrawing);
                                inRangeClearingPoints.Add(cp2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the drawing backlog for a cleared fault marker within the labelWidth (+/-) of the screen x position given.
        /// </summary>
        /// <param name="x">Value to compare against list against.</param>
        /// <returns>A point found on the backlog or null if none matches.</returns>
        private ClearingPoint NearFaultClearingPoint(int labelWidth, int x)
        {
            int distance = 0;
            foreach (ClearingPoint cp in this.inRangeClearingPoints)
            {
                if (cp.visible)
                {
                    distance = Math.Abs(cp.x - x);
                    // Strict comparison: a point exactly labelWidth away does not match. Points
                    // that were not drawn are never returned.
                    if (distance < labelWidth)
                    {
                        return cp;
                    }
                }
            }
            return null;
        }

        private void DrawFaults(Graphics graphics)
        {
            // No time data that has been loaded yet. (empty start to end).  if 0, Row(column) calculation throws exception.
            if (TimeExtentsKnown)
            {
                foreach (FaultCodeGraphic f in faults)
                {
                    // Rows above the scroll position are hidden and skipped by tooltips. Rows past
                    // the bottom are still positioned and drawn, and the clip region cuts them
                    // off.
                    if (f.Row >= firstVisibleRow)
                    {
                        f.Visible = true;
                        f.YPosition = (int)((f.Row - firstVisibleRow) * faultHeight + topMargin);
                        f.Height = this.faultHeight;
                        f.Draw(graphics);
                    }
                    else
                    {
                        f.Visible = false;
                    }
                }
            }
        }

        private void UpdateScrollBar()
        {
            if (TooManyFaultsToDisplay)
            {
                scrollBar.Visible = true;
                scrollBar.Location = new Point(footPrint.Right - scrollBar.Width, footPrint.Y + 1);
                scrollBar.Height = footPrint.Height - 1;
                scrollBar.Minimum = 0;
                // With LargeChange 1 the bar can reach Maximum itself. Example: 8 rows with 5
                // shown gives Maximum 3, and values 0–3 let the last view show rows 3–7.
                scrollBar.Maximum = currentRowCount - maxDisplayedFaults;
                scrollBar.LargeChange = 1;
            }
            else
            {
                scrollBar.Visible = false;
                firstVisibleRow = 0;
            }
        }

        public void RecalculateLayout(Rectangle footprint)
        {
            this.footPrint = footprint;
            Utensils.RecalculateFaultBackgroundBrush();
            topMargin = footPrint.Top + 2;
            bottomMargin = footPrint.Bottom - 2;
            float availableFaultSpaceHeight = bottomMargin - topMargin;
            // Integer math: a font height of 13 gives 39 / 2 = 19 pixels per row. A footprint 100
            // high leaves 96 pixels and 96 / 19 = 5 rows.
            faultHeight = Utensils.ThemeFont.Height * 3 / 2;
            // The result is truncated, so a partly fitting row does not count toward the rows
            // shown.
            maxDisplayedFaults = (int)(availableFaultSpaceHeight / faultHeight);
            UpdateScrollBar();
        }

        //Check if clicked on a fault, then update selection indicators on the track
        private void SelectGraphic(Point mouseDown)
        {
            foreach (FaultCodeGraphic fg in this.Faults)
            {
                if (fg.Footprint.Contains(mouseDown))
                {
                    SelectedFault = fg;
                    Chart.TimeSelection.Select(fg.StartTime, fg.EndTime);
                    return;
                }
            }
            // A click on empty space clears the selection but leaves the chart's time selection as
            // it was.
            SelectedFault = null;
        }

        #region IDisposable Members

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        public void Dispose()
        {
            // Unhooks from the global SapiManager, whose event would otherwise keep this object
            // alive and keep rebuilding its faults.
            chart.CurrentTimeChanged -= chart_CurrentTimeChanged;
            EvroRia.Common.SapiManager.GlobalInstance.ActiveChannelsListChanged -= this.GlobalInstance_ActiveChannelsListChanged;
            faults.Clear();
            scrollBar.Dispose();
            tip.Dispose();

            GC.SuppressFinalize(this);
        }

        #endregion

        #region IChartArea Members


        public void InvalidateContents(bool updateNow)
        {
            chart.InvalidateContents(updateNow);
        }

        public ChartUtensils Utensils
        {
            get { return chart.Utensils; }
        }

        public bool TimeExtentsKnown
        {
            get { return chart.TimeExtentsKnown; }
        }
        #endregion
    }
}
