/*
 * Renders an analog instrument's trace. Draw does nothing while the instrument has no history;
 * otherwise it runs the base drawing and then draws the trace. The DrawGrid override picks a
 * power-of-ten value step for the working range and widens it until labels fit. It then divides
 * that step into minor steps and draws labelled major lines and plain minor lines across the
 * footprint.
 */
using System;
using System.Drawing;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// analog instrument trace view renderer
    /// </summary>
    public class TraceAnalog : Trace
    {
        /// <summary>
        /// Create an instance of the TraceAnalog class
        /// </summary>
        /// <param name="instrument">input instrument</param>
        public TraceAnalog(InstrumentDataItem instrument)
            : base(instrument)
        {
        }

        // Draws the container to the control
        public override void Draw(Graphics graphics)
        {
            // With no history there is nothing to plot, so neither the base drawing nor the trace
            // runs.
            if (Instrument.History.Count == 0)
                return;

            // The base drawing runs first, so the trace drawn next lands on top of it.
            base.Draw(graphics);

            DrawTrace(graphics, false);
        }

        // draws graph grid lines
        protected override void DrawGrid(Graphics graphics)
        {
            #region minor line

            // Horizontal lines
            double minorLines = Container.Footprint.Height / 38;

            #endregion

            #region major line

            // Horizontal lines
            double delta = WorkingMax - WorkingMin;
            // Example: delta 15 gives log10 ≈ 1.18, floor 1, so majorIndex is 10.
            double exponent = Math.Log10(delta);
            double index = Math.Floor(exponent);
            // majorIndex is the largest power of ten not exceeding the working range.
            double majorIndex = Math.Pow(10, index);

            // Counts roughly how many majorIndex steps span the range; delta 15 gives 15/10 + 1 =
            // 2.5.
            double units = delta / majorIndex + 1;
            // Vertical pixel distance covered by one majorIndex step of value.
            double pixels = GetScreenYFromValue(0) - GetScreenYFromValue(majorIndex);

            // alter the index and pixels to get the optimal line scale
            if (units < 2.9)
            {
                // Fewer than 2.9 units means too few major lines, so the step drops tenfold (10 to
                // 1 in the example), and its pixel height shrinks to match.
                majorIndex /= 10;
                pixels /= 10;
            }

            // determine the screen space between labels required
            double minSpaceBetweenLabels = 0;
            // A major step should be at least three label-font heights tall, so labels do not
            // crowd.
            int labelSpacing = Container.Utensils.LabelFont.Height * 3;

            if (pixels < labelSpacing)
            {
                // Example: labelSpacing 42 and pixels 8 give 5 spaces, so the step grows fivefold
                // to 40 pixels.
                int spaces = (int)(labelSpacing / pixels);

                if (spaces >= 10)
                {
                    majorIndex *= 10;
                    pixels *= 10;
                }
                else if (spaces >= 3)
                {
                    majorIndex *= 5;
                    pixels *= 5;
                }
                else if (spaces >= 1)
                {
                    majorIndex *= 2;
                    pixels *= 2;
                }
            }

            // determine major grid lines
            if (minSpaceBetweenLabels == 0)
            {
                // Picks the finest split of the major step (tenths, fifths, quarters, halves)
                // whose pixel spacing exceeds minorLines. Example: 40 pixels with minorLines 10
                // fails at tenths, fifths and quarters, so halves are used.
                if (pixels / 10 > minorLines)
                {
                    minSpaceBetweenLabels = majorIndex / 10;
                }
                else if (pixels / 5 > minorLines)
                {
                    minSpaceBetweenLabels = majorIndex / 5;
                }
                else if (pixels / 4 > minorLines)
                {
                    minSpaceBetweenLabels = majorIndex / 4;
                }
                else if (pixels / 2 > minorLines)
                {
                    minSpaceBetweenLabels = majorIndex / 2;
                }
                else
                {
                    // No split leaves enough room, so only major lines are drawn.
                    minSpaceBetweenLabels = majorIndex;
                }
            }

            // start at the major line (first one above data range)
            double top = Math.Ceiling(WorkingMin / minSpaceBetweenLabels) * minSpaceBetweenLabels;
            // Labels are centred horizontally in the footprint.
            double x = (Container.Footprint.Left + Container.Footprint.Right) / 2;

            // Starts at the first multiple of the minor step at or above WorkingMin and steps up
            // to WorkingMax.
            for (double p = top; p <= WorkingMax; p += minSpaceBetweenLabels)
            {
                // draw all horizontal (x axis) lines
                int yCoordinate = (int)GetScreenYFromValue(p);

                // A line is major when its value is a multiple of majorIndex. The tolerance
                // absorbs floating drift from repeatedly adding the minor step.
                if (Math.Abs(Math.IEEERemainder(p, majorIndex)) < 1e-9f)
                {
                    string label = Resources.TraceAnalogMajorLabelSpacing + p;

                    // The measured label width sets the gap left in the major line, so the text is
                    // not struck through.
                    SizeF size = graphics.MeasureString(label, Container.Utensils.LabelFont);

                    // DRAW MAJOR LINES
                    graphics.DrawLine(Container.Utensils.ValueAxisMajorPen, Container.Footprint.Left, yCoordinate, (float)(x - size.Width / 2), yCoordinate); //left portion
                    graphics.DrawLine(Container.Utensils.ValueAxisMajorPen, (float)(x + size.Width / 2), yCoordinate, Container.Footprint.Right, yCoordinate); //right portion
                    // The label is centred vertically on the line's Y coordinate.
                    graphics.DrawString(label, Container.Utensils.LabelFont, Container.Utensils.ValueAxisTextBrush, (float)(x - size.Width / 2), yCoordinate - size.Height / 2);
                }
                else
                {
                    // DRAW MINOR LINES
                    graphics.DrawLine(Container.Utensils.ValueAxisMinorPen, Container.Footprint.Left, yCoordinate, Container.Footprint.Right, yCoordinate);
                }
            }

            #endregion
        }
    }
}
