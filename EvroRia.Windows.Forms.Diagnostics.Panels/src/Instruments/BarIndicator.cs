/*
 * Computes and draws a bar that shows a value against an axis. RecalculateLayout copies the axis
 * tick-mark rectangle as the outer bounds and sizes a fill rectangle in proportion to (value −
 * Minimum) / Range along the chosen orientation. Paint draws that fill as a gradient and outlines
 * the bounds, using whatever the last RecalculateLayout call stored, so layout has to run first.
 */
using System;
using System.Drawing;

using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    class BarIndicator
    {
        private Rectangle boundingRect;
        private Rectangle valueRect;
        private BarControl.ControlOrientation orientation;
        private bool showBorder = true;

        public BarIndicator()
        {
        }

        public void RecalculateLayout(
            double? currentValue,
            BarAxisControl axis,
            BarControl.ControlOrientation orientation)
        {
            this.orientation = orientation;

            // Both rectangles start as the full tick-mark area, and only the length along the
            // orientation is changed below.
            this.valueRect = this.boundingRect = axis.TickMarkRect;

            double barMaxSize = 0.0;
            switch ( orientation )
            {
                case BarControl.ControlOrientation.Horizontal:
                    barMaxSize = this.boundingRect.Width;
                    break;
                case BarControl.ControlOrientation.Vertical:
                    barMaxSize = this.boundingRect.Height;
                    break;
                default:
                    break;
            }

            double barPix = 0.0;
            // With no value, or a Range of zero or less, barPix stays 0 and nothing is filled.
            // Overshoot is capped at barMaxSize. Example: Minimum 0, Range 100, value 25, width
            // 200 gives 50 pixels.
            if ( axis.Range > 0.0 && currentValue.HasValue )
            {
                barPix = Math.Min(
                    ((currentValue.Value - axis.Minimum) * barMaxSize) / axis.Range,
                    barMaxSize);
            }

            switch ( orientation )
            {
                case BarControl.ControlOrientation.Horizontal:
                    this.valueRect.Width = (int)Math.Round(
                        barPix,
                        MidpointRounding.AwayFromZero);
                    break;
                case BarControl.ControlOrientation.Vertical:
                    this.valueRect.Height = (int)Math.Round(
                        barPix,
                        MidpointRounding.AwayFromZero);

                    // Moves the top so a vertical bar grows upward from the bottom of the bounds.
                    // For example, Bottom 110 and height 30 give Y 81.
                    this.valueRect.Y = this.boundingRect.Bottom - (this.valueRect.Height - 1);
                    break;
                default:
                    break;
            }
        }

        public void Paint(
            Graphics graphics,
            ThemeDefinition themeDefinition)
        {
            if ( themeDefinition == null )
            {
                return;
            }

            // A zero or negative size skips the fill, but the border is still drawn.
            if ( this.valueRect.Width > 0 && this.valueRect.Height > 0 )
            {
                ThemeDefinition.DrawLinearGradient(
                    graphics,
                    this.valueRect,
                    themeDefinition.NeedleColor,
                    this.orientation == BarControl.ControlOrientation.Horizontal);
            }

            if ( this.showBorder )
            {
                using (Pen pen = new Pen(themeDefinition.ControlBorderColor, 1.0f))
                {
                    graphics.DrawRectangle(pen, this.boundingRect);
                }
            }
        }
    }
}
