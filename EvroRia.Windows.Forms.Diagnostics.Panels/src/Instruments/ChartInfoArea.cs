/*
 * Draws a two-line text band along the bottom of a TimeValueChart and re-raises the chart's mouse
 * events with this area as the sender. RecalculateLayout must run before Draw, because Draw relies
 * on the footprint and the two line rectangles that RecalculateLayout sets. The first line shows
 * the view's start time on the left, the trace units in the centre and the view span on the right.
 * The second line shows the displayed trace's name and, while a trace is hot, its value and time
 * on the right.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public sealed class ChartInfoArea : IChartArea
    {
        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseDown;

        private TimeValueChart chart;

        private Rectangle footPrint;

        public Rectangle Footprint
        {
            get { return footPrint; }
        }

        public TimeValueChart Chart
        {
            get { return chart; }
        }

        public bool TimeExtentsKnown
        {
            get { return chart.TimeExtentsKnown; }
        }

        public void InvalidateContents(bool updateNow)
        {
            chart.InvalidateContents(updateNow);
        }

        private Rectangle line1Rectangle = Rectangle.Empty;
        private Rectangle line2Rectangle = Rectangle.Empty;

        public ChartInfoArea(TimeValueChart chart)
        {
            this.chart = chart;
            // The chart's MouseEventArgs are passed on unchanged, so their coordinates stay in the
            // chart's space even though this area is the sender.
            this.chart.MouseMove += OnMouseMove;
            this.chart.MouseDown += OnMouseDown;
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (MouseDown != null) MouseDown(this, e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MouseMove != null) MouseMove(this, e);
        }

        public void Draw(Graphics graphics)
        {
            Rectangle footprint = Footprint;
            // Until RecalculateLayout has run, footPrint is the default empty rectangle, so
            // nothing is drawn.
            if (footprint.Width > 0 && Footprint.Height > 0)
            {
                DrawInformation(graphics);
            }
        }

        public ChartUtensils Utensils
        {
            get { return chart.Utensils; }
        }

        public Trace HotTrace
        {
            get { return chart.GraphArea.HotTrace; }
        }

        public TraceCollection Traces
        {
            get { return chart.Traces; }
        }

        public Trace SelectedTrace
        {
            get { return chart.SelectedTrace; }
        }

        private void DrawInformation(Graphics graphics)
        {
            // The start time and span are drawn only when the chart knows its time extents; the
            // trace text below is drawn either way.
            if (chart.TimeExtentsKnown)
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Near;
                graphics.DrawString(string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartTimeFormat, chart.StartOfView), Utensils.ThemeFont, Utensils.AxisTextBrush, line1Rectangle, format);
                format.Alignment = StringAlignment.Far;
                graphics.DrawString(string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartTimeWidthFormat, TimeSpanToString(chart.SpanOfView)), Utensils.ThemeFont, Utensils.AxisTextBrush, line1Rectangle, format);
            }

            // The hovered trace takes priority over the selected one, and neither is used when the
            // chart has no traces.
            Trace traceDisplayed = null;
            if (HotTrace != null && Traces.Count > 0)
            {
                traceDisplayed = HotTrace;
            }
            else if (SelectedTrace != null && Traces.Count > 0)
            {
                traceDisplayed = SelectedTrace;
            }

            if (Traces.Count > 0 && traceDisplayed != null)
            {
                // The shared TraceInfoBrush is recoloured in place, so anything else drawing with
                // it afterwards also gets this trace's colour.
                Utensils.TraceInfoBrush.Color = traceDisplayed.Color;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;
                graphics.DrawString(traceDisplayed.Name, Utensils.ThemeFont, Utensils.TraceInfoBrush, line2Rectangle, format);
                format.Alignment = StringAlignment.Center;
                graphics.DrawString(traceDisplayed.Units, Utensils.ThemeFont, Utensils.TraceInfoBrush, line1Rectangle, format);

                // Only the hot trace gets a value readout; a trace that is merely selected shows
                // just its name and units.
                if (HotTrace != null)
                {
                    if (HotTrace.HotTraceInfo != null)
                    {
                        format.Alignment = StringAlignment.Far;
                        string text;
                        // A trace counts as digital when its instrument has at least one choice;
                        // otherwise it is formatted as an analog value with units.
                        if (HotTrace.Instrument.Choices != null && HotTrace.Instrument.Choices.Count > 0)
                        {
                            //Digital trace
                            if (HotTrace.HotTraceInfo.Transition)
                            {
                                // At a transition point the label shows the time and trace name
                                // instead of a value.
                                text = string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartTransitionLabelFormat, string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartTimeFormat, HotTrace.HotTraceInfo.Time), HotTrace.Name);
                            }
                            else
                            {
                                // The sample is rounded to the nearest integer to look up a
                                // choice; for example, 2.6 becomes 3, and with Math.Round's
                                // default to-even rounding 2.5 becomes 2. If no choice matches,
                                // the raw value text is shown.
                                SapiLayer1.Choice choice = HotTrace.Instrument.Choices.GetItemFromRawValue(Convert.ToInt32(Math.Round(HotTrace.HotTraceInfo.Value)));
                                text = string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartDigitalValueFormat,
                                    choice != null ? choice.Name : HotTrace.HotTraceInfo.Value.ToString(CultureInfo.CurrentCulture),
                                    string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartTimeFormat, HotTrace.HotTraceInfo.Time));
                            }
                        }
                        else
                        {
                            string formattedValue = HotTrace.Instrument.FormattedString(HotTrace.HotTraceInfo.Value);

                            //Analog trace
                            text = string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartAnalogValueFormat,
                               formattedValue, HotTrace.Units, string.Format(CultureInfo.CurrentCulture, Instruments.Properties.Resources.ChartTimeFormat, HotTrace.HotTraceInfo.Time));
                        }
                        graphics.DrawString(text, Utensils.ThemeFont, Utensils.TraceInfoBrush, line2Rectangle, format);
                    }
                }
            }
        }

        public void RecalculateLayout(Rectangle footprint)
        {
            // One line's height is the theme font height rounded up; for example, 13.6 becomes 14.
            int height = (int)Math.Ceiling(Utensils.ThemeFont.GetHeight());

            int y = footprint.Bottom - height;
            line2Rectangle.Location = new Point(footprint.Left, y);
            line2Rectangle.Size = new Size(footprint.Width, height);
            int line1Y = y - height;
            line1Rectangle.Location = new Point(footprint.Left, line1Y);
            line1Rectangle.Size = line2Rectangle.Size;

            // The stored footprint becomes just the two-line band (172 to 200 in the example
            // above), not the rectangle passed in.
            footPrint = new Rectangle(line1Rectangle.X, line1Rectangle.Y, line1Rectangle.Width, line1Rectangle.Height + line2Rectangle.Height);
        }

        private static string TimeSpanToString(TimeSpan timeSpan)
        {
            // Only TimeSpan's Hours, Minutes, Seconds and Milliseconds are used, so whole days
            // drop out; a span of 1 day 2 hours prints as 02:00:00.000.
            return string.Format(CultureInfo.CurrentCulture, "{0:00}:{1:00}:{2:00}.{3:000}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);

        }

    }
}
