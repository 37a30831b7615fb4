/*
 * Draws a trace for an instrument whose samples are Choice values, placing each choice at the
 * screen height of its raw value. Draw paints the trace on top of the base class drawing, and
 * returns early without drawing anything when the history is empty. DrawGrid writes a labelled
 * horizontal line for each choice sample in the visible time span. WorkingMin and WorkingMax take
 * the value range from the instrument's choice list when no known limit is set.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class TraceDigital : Trace
    {
        public TraceDigital(InstrumentDataItem instrument)
            : base(instrument)
        {
        }

        #region OVERRIDES

        public override void Draw(Graphics graphics)
        {
            // Make sure there's enough to draw first...
            if (Instrument.History.Count <= 0)
            {
                return;
            }

            // Base class....
            base.Draw(graphics);

            // ...lastly, the trace...
            DrawTrace(graphics, true);
        }

        protected override void DrawGrid(Graphics graphics)
        {
            // Calculate the first and last indexes we should go thru....
            int start = TimeValueChart.GetIndexAtOrBefore(this.Container.Chart.StartOfView, this.Instrument);
            // The at-or-before and at-or-after lookups widen the range, so samples that straddle
            // either edge of the view are still drawn.
            int end = TimeValueChart.GetIndexAtOrAfter(this.Container.Chart.StartOfView + this.Container.Chart.SpanOfView, this.Instrument);

            // Calculate horizontal center...
            double centerX = (this.Container.Footprint.Left + this.Container.Footprint.Right) / 2;

            // centerX comes from integer division, so a Left of 0 and a Right of 101 give 50.
            // Every sample in range draws its label, so a choice that appears several times is
            // drawn again at the same height.
            for (int i = start; i <= end; i++)
            {
                if (this.Instrument.History[i] != null)
                {
                    Choice choice = this.Instrument.History[i].Value as Choice;
                    if (choice != null)
                    {
                        try
                        {
                            // A raw value that cannot be cast throws InvalidCastException, and
                            // that sample is skipped.
                            int y = (int)GetScreenYFromValue(Convert.ToDouble(choice.RawValue, CultureInfo.InvariantCulture));

                            // The label width leaves a gap in the grid line, so the name, centred
                            // on the view and on y, is not crossed by the line.
                            SizeF labelSize = graphics.MeasureString(choice.Name, Container.Utensils.LabelFont);

                            // Draw grid line to the left....
                            graphics.DrawLine(Container.Utensils.ValueAxisMajorPen,
                                Container.Footprint.Left, y,
                                (float)(centerX - labelSize.Width / 2.0), y);

                            // ...and to the right....
                            graphics.DrawLine(Container.Utensils.ValueAxisMajorPen,
                                (float)(centerX + labelSize.Width / 2.0), y,
                                Container.Footprint.Right, y);

                            // Draw names centered....
                            graphics.DrawString(choice.Name, Container.Utensils.LabelFont,
                                Container.Utensils.ValueAxisTextBrush, new PointF(
                                    (float)(centerX - labelSize.Width / 2.0),
                                    (float)(y - labelSize.Height / 2.0)));
                        }
                        catch (InvalidCastException)
                        {
                            // Do nothing; move on....
                        }
                    }
                }
            }
        }

        public override double WorkingMin
        {
            get
            {
                // if we dont know the minimum, and there is more than one choice
                if (double.IsNaN(this.KnownMinimum) && this.Instrument.Choices.Count > 1)
                {
                    // Each choice gives its Min, or its raw value as an int when Min is null. Min
                    // over int? ignores nulls and is null only when every entry is null. Choices
                    // with raw values 0, 1 and 2 and no Min give 0.
                    int? result = this.Instrument.Choices.Select(c => (c.Min == null) ? GetRawValueAsInt(c) : c.Min).Min();

                    // if we have a minimum, then use that.
                    if (result != null)
                    {
                        return Convert.ToDouble(result, CultureInfo.InvariantCulture);
                    }
                }
                return base.WorkingMin;
            }
        }

        public override double WorkingMax
        {
            get
            {
                // if we dont know the maximum, and there is more than one choice
                if (double.IsNaN(this.KnownMaximum) && this.Instrument.Choices.Count > 1)
                {
                    // Same as WorkingMin but with Max, so raw values 0, 1 and 2 with no Max give
                    // 2.
                    int? result = this.Instrument.Choices.Select(c => (c.Max == null) ? GetRawValueAsInt(c) : c.Max).Max();

                    // if we have a maximum, then use that.
                    if (result != null)
                    {
                        return Convert.ToDouble(result, CultureInfo.InvariantCulture);
                    }
                }
                return base.WorkingMax;
            }
        }
        
        #endregion


        /// <summary>
        /// Returns null when the raw value cannot be cast, so that choice adds nothing to the
        /// range.
        /// </summary>
        private static int? GetRawValueAsInt(Choice choice)
        {
            try
            {
                return Convert.ToInt32(choice.RawValue, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }
        
    }
}
