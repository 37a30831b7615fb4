using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Defines an axis with tick marks for the BarControl
    /// </summary>
    /// <remarks>BarAxisControl utilizes two regions for drawing, the bounding rect and the tick mark rect.
    /// BarAxisControl will only draw those ticks that fall completely inside the bounding rect.</remarks>
    public class BarAxisControl
    {
        /// <summary>
        /// The number of minor ticks we draw between two major tick marks.
        /// </summary>
        /// <remarks>
        /// For example, 
        ///	0.1    0.2    0.3     <-- Major ticks;major tick resolution is 0.1
        ///	0.11 0.12 0.13 0.14    <-- numberMinorTicks = 4;minor tick resolution is 0.01
        /// </remarks>
        private const int numberMinorTicks = 4;

        /// <summary>
        /// If bulb is drawn, we make it 10% bigger in Length
        /// </summary>
        private const float bulbRatio = 0.1f;

        /// <summary>
        /// offset of the tick marks from the top so that they all leave a nice space for labels.
        /// </summary>
        private Rectangle tickMarkRect;

        /// <summary>
        /// A rectangle where labels should be drawn
        /// </summary>
        private Rectangle axisLabelRect;

        /// <summary>
        /// A bulb that should probably be drawn
        /// </summary>
        /// <remarks>The bulb rect will be inside the TickMarkRect rectangle. The TickMarkRect rectangle is 
        /// not fundamentally changed in dimension by adding a bulb. Only cosmetic changes are made to accommodate
        /// the optically pleasing bulb. 
        /// </remarks>
        private Rectangle bulbRect;

        /// <summary>
        /// Individual tick marks for this axis.
        /// </summary>
        private Collection<BarTick> tickMarks = new Collection<BarTick>();

        /// <summary>
        /// What should the minimum value of this axis be
        /// </summary>
        /// <remarks>It is possible for the axis minimum to be less than
        /// the instruments minimum. For instance, if the range is from
        /// 0 to 134 and we draw ticks at 0.10 resolution, then no place
        /// in the instrument display will correspond to a value of 0.0.
        /// Instead, we will expand the bounds of the scale to 0.0 to 135.
        /// </remarks>
        private double minimum;

        /// <summary>
        /// Returns the axis minimum. If this exceeds the bounds of the instrument's
        /// minimum and maximum, then so be it.
        /// </summary>
        public double Minimum
        {
            get { return minimum; }
        }

        /// <summary>
        /// What should the maximum value of this axis be
        /// </summary>
        /// <remarks>It is possible for the axis maximum to be greater than
        /// the instruments maximum. For instance, if the range is from
        /// 0 to 134 and we draw ticks at 0.10 resolution, then no place
        /// in the instrument display will correspond to a value of 134.0.
        /// Instead, we will expand the bounds of the scale from 0.0 to 135.
        /// </remarks>
        private double maximum;

        /// <summary>
        /// Returns the axis maximum. If this exceeds the bounds of the instrument's
        /// minimum and maximum, then so be it.
        /// </summary>
        public double Maximum
        {
            get { return maximum; }
        }

        /// <summary>
        /// Returns the axis range, after ticks have been calculated.
        /// </summary>
        private double range;

        /// <summary>
        /// Returns the axis range, after ticks have been calculated.
        /// </summary>
        public double Range
        {
            get { return range; }
        }

        //.......................................................//

        /// <summary>
        /// Is this axis visible?
        /// </summary>
        private bool visible = true;

        /// <summary>
        /// Is this axis visible?
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        //.......................................................//

        /// <summary>
        /// The bounding rectangle of this axis
        /// </summary>
        /// <remarks>We may draw the labels on the LHS or the RHS (depending upon orientation).
        /// The bounding rectangle defines the entire area for the axis. We will draw the 
        /// labels and ticks inside this region.</remarks>
        private Rectangle boundingRect;

        /// <summary>
        /// The bounding rectangle of this axis
        /// </summary>
        /// <remarks>We may draw the labels on the LHS or the RHS (depending upon orientation).
        /// The bounding rectangle defines the entire area for the axis. We will draw the 
        /// labels and ticks inside this region.</remarks>
        public Rectangle BoundingRect
        {
            get { return boundingRect; }
            set { boundingRect = value; }
        }

        /// <summary>
        /// The rectangle in which the ticks are drawn.
        /// </summary>
        /// <remarks>The tick rect is contained within the bounding rectangle. Labels are drawn
        /// either left or right (depending upon orientation) of the tick rect.</remarks>
        public Rectangle TickMarkRect
        {
            get { return tickMarkRect; }
        }

        //-------------------------------------------------------//

        /// <summary>
        /// A constructor that sets some values.
        /// </summary>
        public BarAxisControl()
        {
            axisLabelRect = new Rectangle();
            boundingRect = new Rectangle();
            tickMarkRect = new Rectangle();
            bulbRect = new Rectangle();
        }

        /// <summary>
        /// Remaps and recalculates the layout and tick marks of the axis with respect to the new bounding rectangle.
        /// </summary>
        /// <param name="instrumentMinimum">The minimum value of the instrument.</param>
        /// <param name="instrumentMaximum">The maximum value of the instrument.</param>
        /// <param name="defaultPrecision">the default precision for rounding of decimals.</param>
        /// <param name="orientation">The anchor orientation of the axis.</param>
        /// <param name="graphics">The graphics to use for measuring text sizes</param>
        /// <param name="boundingRect">The full rectangle within which this axis belongs.</param>
        /// <param name="themeDefinition">The theme definition to use for measuring canvas sizes.</param>
        /// <param name="style">Bar or Thermometer option.</param>
        /// <returns></returns>
        public bool RecalculateLayout(double instrumentMinimum, double instrumentMaximum,
            int defaultPrecision, ThemeDefinition themeDefinition, Graphics graphics,
            Rectangle boundingRect, BarControl.ControlOrientation orientation, BarControl.ControlStyle style)
        {
            // The parameter hides the field, so the field is set explicitly and then shrunk by one
            // pixel on every side, so width and height each drop by 2.
            this.boundingRect = boundingRect;
            this.boundingRect.Inflate(-1, -1);

            // Kept so the return value can report whether the tick area moved or changed size.
            Rectangle oldTickMarkRect = tickMarkRect;

            axisLabelRect = this.boundingRect;
            // The tick rect must equal the full bounds before EstimateMaxLabelSize runs, because
            // that method reads the drawable length from tickMarkRect.
            tickMarkRect = this.boundingRect;

            // width of longest string that will fit
            SizeF maximumLabelSize = EstimateMaxLabelSize(graphics, instrumentMinimum, instrumentMaximum, defaultPrecision, themeDefinition, orientation);
            
            SizeF interLabelSpacingStringSize = graphics.MeasureString(Resources.InterLabelSpacingString, themeDefinition.Font);

            // For a horizontal bar the tick lines are vertical and step left to right, with
            // labels in a strip along the bottom of the bounds.
            if (orientation == BarControl.ControlOrientation.Horizontal)
            {
                axisLabelRect.Height = (int)maximumLabelSize.Height + 1;
                axisLabelRect.Y = this.boundingRect.Bottom - (axisLabelRect.Height);
                // Tick height matches the label strip but never exceeds the space left above it.
                // Example: bounds 40 high and labels 15 high give a 16 px strip, so the tick
                // height is min(16, 24) = 16.
                tickMarkRect.Height = Math.Min(axisLabelRect.Height, this.boundingRect.Height - axisLabelRect.Height);
                // Even a cramped axis keeps ticks at least 6 px long.
                tickMarkRect.Height = Math.Max(tickMarkRect.Height, 6);
                int totalHeight = tickMarkRect.Height + axisLabelRect.Height;
                // Continuing the example, the total is 32, so the tick rect moves down (40 - 32) /
                // 2 = 4 px. When ticks and labels do not fit, a 1 px offset is used instead of
                // centring.
                int offsetPixels = this.boundingRect.Height > totalHeight ? (this.boundingRect.Height - totalHeight) / 2 : 1;
                tickMarkRect.Offset(0, offsetPixels);
                // One full label width is trimmed from both the left and the right, so labels
                // centred on the first and last ticks stay inside the bounds.
                tickMarkRect.Inflate((-(int)maximumLabelSize.Width), 0);

                if (style == BarControl.ControlStyle.Thermometer)
                {
                    // Make a bulb that is 10% longer than the axis
                    int bulbSize = Math.Max(1,Math.Min((tickMarkRect.Height + offsetPixels) , ((int)(tickMarkRect.Width * bulbRatio)))); 
                    // The tick rect starts after the bulb plus half the vertical offset. Narrowing
                    // it by the same amount keeps its right edge fixed.
                    int offsetThermometerPixels = bulbSize + offsetPixels/2;
                    tickMarkRect.X = tickMarkRect.X + offsetThermometerPixels;
                    tickMarkRect.Width = tickMarkRect.Width - offsetThermometerPixels;
                    // The bulb sits directly left of the tick rect, centred on its height.
                    Point bTextLoc = new Point((tickMarkRect.Left) - bulbSize, tickMarkRect.Top + tickMarkRect.Height / 2 - bulbSize / 2);
                    Size bTextSize = new Size(bulbSize, bulbSize); 
                    bulbRect = new Rectangle(bTextLoc, bTextSize);
                }

                // This is the smallest pixel gap allowed between major ticks: one widest label
                // plus the inter-label spacing, truncated to whole pixels.
                int tickResolution = (int)(maximumLabelSize.Width + interLabelSpacingStringSize.Width);
                CalculateTickMarks(maximumLabelSize, tickResolution, instrumentMinimum, instrumentMaximum, defaultPrecision, orientation);
            }
            else
            {
                // For a vertical bar the tick lines are horizontal and climb from bottom to
                // top. axisLabelRect keeps the left edge of the bounds.
                axisLabelRect.Width = (int)maximumLabelSize.Width + 1;
                // The tick width is the smaller of the label width and the spacing-string width,
                // but at least 6 px. The pair is then centred with an offset of at least 1 px.
                tickMarkRect.Width = Math.Min(axisLabelRect.Width, (int)interLabelSpacingStringSize.Width);
                tickMarkRect.Width = Math.Max(tickMarkRect.Width, 6);
                int totalWidth = tickMarkRect.Width + axisLabelRect.Width;
                int offsetPixels = (this.boundingRect.Width - totalWidth) / 2;
                offsetPixels = offsetPixels > 1 ? offsetPixels : 1;
                tickMarkRect.Offset(offsetPixels, 0);
                // One label height is trimmed from the top and from the bottom, leaving room for
                // labels centred on the end ticks.
                tickMarkRect.Inflate(0, (int)(-(maximumLabelSize.Height)));

                if (style == BarControl.ControlStyle.Thermometer)
                {
                    // Make a bulb that is 10% longer than the axis
                    int bulbSize = Math.Max(1,Math.Min(totalWidth , ((int)(tickMarkRect.Height * bulbRatio)))); 
                    // The bulb's side plus a one-pixel gap is taken off the bottom of the tick
                    // rect. The bulb is placed in that space, centred on the tick width.
                    tickMarkRect.Height = tickMarkRect.Height - (bulbSize + 1);
                    Point bTextLoc = new Point((tickMarkRect.Left + tickMarkRect.Width / 2) - bulbSize / 2, tickMarkRect.Bottom);
                    Size bTextSize = new Size(bulbSize, bulbSize); 
                    bulbRect = new Rectangle(bTextLoc, bTextSize);
                }

                // In this orientation the smallest gap between major ticks is two label heights.
                float tickResolution = maximumLabelSize.Height * 2;
                CalculateTickMarks(maximumLabelSize, tickResolution, instrumentMinimum, instrumentMaximum, defaultPrecision, orientation);
            }
            // Only the tick rect is compared, so a change to the label strip or the bulb alone
            // returns false. bulbRect is replaced only in Thermometer style, so otherwise it keeps
            // the last bulb.
            return tickMarkRect != oldTickMarkRect;
        }

        //-------------------------------------------------------//

        /// <summary>
        /// Calculates the proper placement of tick marks and labels (bottom/left or top/right)
        /// on the axis based upon the given resolution. So 'only about this many' ticks may
        /// be shown. The actual resolution, or space between ticks is calculated herein.
        /// </summary>
        /// <param name="maximumLabelSize">The maximum size of the labels. All must fit in the width or height.</param>
        /// <param name="minDistanceResolution">The minimum distance between ticks; only about as many ticks as fit
        /// will be generated, based upon the valueRange and distance available</param>
        /// <param name="valueRangeStart">The minimum value in range</param>
        /// <param name="valueRangeEnd">The maximum value in range</param>
        /// <param name="defaultPrecision">The default precision.</param>
        /// <param name="orientation">The orientation.</param>
        /// <remarks>
        /// Say the gap between a pair of ticks is 50 pixels, and the minimum tick number that can fit is 12 pixels,
        ///  and we need to cover a valueRange of 345 to 455
        /// We will need to draw the first tick at 345 and the last tick at 455.
        /// The actual valueRange would be 455-345 = 110.
        /// Since we can fit only labels 12 pixels apart anyway, since we rounded up, this is fine.
        /// </remarks>
        private void CalculateTickMarks(SizeF maximumLabelSize, double minDistanceResolution, double valueRangeStart, double valueRangeEnd, int defaultPrecision, BarControl.ControlOrientation orientation)
        {
            // Zero or negative spacing is rejected. The Vertical caller truncates to int, so a
            // label-plus-spacing width under 1 px ends up here.
            if (minDistanceResolution <= 0)
            {
                throw new ArgumentException("minDistanceResolution should be greater than 0", "minDistanceResolution");
            }

            // The order of the two ends does not affect the span, but minimum and maximum below
            // are taken as given.
            double valueRange = Math.Abs(valueRangeEnd - valueRangeStart);
            double distance = 0;

            if (orientation == BarControl.ControlOrientation.Horizontal)
            {
                // These are the pixels available for stepping: the label strip length less one
                // label, which is the room the end labels need.
                distance = axisLabelRect.Width - maximumLabelSize.Width;
            }
            else
            {
                distance = axisLabelRect.Height - maximumLabelSize.Height;
            }
            // First delete all the old ticks 
            tickMarks.Clear();

            // The cleared list stays empty when not even one gap fits. Paint then draws no ticks,
            // labels or bar, and Minimum, Maximum and Range keep their earlier values.
            if (minDistanceResolution < distance)
            {
                // unit value
                int numberOfTicks = 0;

                // This is the value covered by one minimal pixel gap. Example: 345 to 455 (a span
                // of 110) with a 50 px gap and 300 px available gives 18.33. FindRangeResolution
                // turns that into a step of 20 with no decimals.
                double finalResolution = (valueRange * minDistanceResolution) / distance;
                RangeResolution rangeResolution = FindRangeResolution(finalResolution, defaultPrecision);

                minimum = valueRangeStart;
                maximum = valueRangeEnd;

                if (rangeResolution.resolution > 0)
                {
                    // The C# remainder takes the sign of the dividend, so for negative values
                    // subtracting it moves up, not down. The checks below step back out to cover
                    // the input. Example with step 50: -343.32 % 50 = -43.32 gives -300, which is
                    // above -343.32, so minimum becomes -350.
                    minimum = valueRangeStart - valueRangeStart % rangeResolution.resolution;
                    maximum = valueRangeEnd - valueRangeEnd % rangeResolution.resolution;
                    if (minimum > valueRangeStart)
                    {
                        minimum -= rangeResolution.resolution;
                    }
                    // Example with step 20: 455 % 20 = 15 gives 440, which is below 455, so
                    // maximum becomes 460. Likewise 345 becomes 340, giving a range of 120 and 6
                    // steps.
                    if (maximum < valueRangeEnd)
                    {
                        maximum += rangeResolution.resolution;
                    }
                    range = maximum - minimum;
                    // Rounded, so a range that floating-point error leaves just under a whole number of steps
                    // (0.3 / 0.1 = 2.9999...) still counts every step.
                    numberOfTicks = (int)Math.Round(range / rangeResolution.resolution);

                }


                // Calculate the location of the ticks

                if (orientation == BarControl.ControlOrientation.Horizontal)
                {
                    // The first tick sits on the left edge with no minor ticks. Its label anchor
                    // is one pixel right of the line's bottom end.
                    int lastTickPosition = tickMarkRect.Left;

                    Point barStart = new Point(tickMarkRect.Left, tickMarkRect.Top);
                    Point barEnd = new Point(tickMarkRect.Left, tickMarkRect.Bottom);

                    BarTick firstTickMark = new BarTick(barStart, barEnd,
                        GetString(minimum, rangeResolution.precision),
                        0, new Point(barEnd.X + 1, barEnd.Y));
                    tickMarks.Add(firstTickMark);

                    if (rangeResolution.resolution > 0 && numberOfTicks > 0)
                    {
                        // Minor ticks hang from the top edge down to the fraction of the height
                        // given by the first tick's TickSizeRatio.
                        int marginPosition = (int)System.Math.Round((double)(tickMarkRect.Top + tickMarkRect.Height * firstTickMark.TickSizeRatio), MidpointRounding.AwayFromZero);
                        for (int t = 1; t <= numberOfTicks; t++)
                        {
                            // Multiplying before the integer division keeps the last tick exactly
                            // on the right edge. Example: width 200 with 6 steps gives 33, 66,
                            // 100, 133, 166 and 200.
                            int tickPosition = tickMarkRect.Left + (tickMarkRect.Width * t) / numberOfTicks;
                            // Label values step up from minimum, so the last one is maximum up to
                            // floating-point rounding.
                            double rangeStart = minimum + (rangeResolution.resolution * t);
                            barStart = new Point(tickPosition, tickMarkRect.Top);
                            barEnd = new Point(tickPosition, tickMarkRect.Bottom);
                            BarTick tickMark = new BarTick(barStart, barEnd,
                                GetString(rangeStart, rangeResolution.precision),
                                numberMinorTicks, new Point(barEnd.X + 1, barEnd.Y));
                            for (int m = 1; m <= tickMark.NumberSubTicks; m++)
                            {
                                // Minor ticks split the gap from the previous major tick into
                                // NumberSubTicks + 1 parts, so each major tick owns the minor
                                // ticks to its left. Example: a gap from 0 to 33 with 4 minor
                                // ticks gives 6, 13, 19 and 26.
                                int subTickMarkPosition = lastTickPosition + ((tickPosition - lastTickPosition) * m) / (tickMark.NumberSubTicks + 1);
                                BarTick subTickMark = new BarTick(
                                    new Point(subTickMarkPosition, tickMarkRect.Top),
                                    new Point(subTickMarkPosition, marginPosition));
                                tickMark.SubTickMarks.Add(subTickMark);
                            }
                            tickMarks.Add(tickMark);

                            lastTickPosition = tickPosition;
                        }
                    }
                    else
                    {
                        // With no steps, a single end tick labelled with maximum is added at the
                        // right edge, so Paint still has two end caps.
                        barEnd = new Point(tickMarkRect.Right, tickMarkRect.Bottom);
                        barStart = new Point(tickMarkRect.Right, tickMarkRect.Top);
                        BarTick lastTickMark = new BarTick(barStart, barEnd,
                            GetString(maximum, rangeResolution.precision),
                            0, new Point(barEnd.X + 1, barEnd.Y));
                        tickMarks.Add(lastTickMark);
                    }

                }

                else
                {
                    // Horizontal
                    int lastTickPosition = tickMarkRect.Bottom;

                    // The first tick is the bottom edge. Its label is raised by half the label
                    // height so it is centred on the line.
                    Point barStart = new Point(tickMarkRect.Left, tickMarkRect.Bottom);
                    Point barEnd = new Point(tickMarkRect.Right, tickMarkRect.Bottom);
                    Point textEnd = new Point(barEnd.X + 1, barEnd.Y - (int)System.Math.Round((double)(maximumLabelSize.Height / 2), MidpointRounding.AwayFromZero));
                    BarTick firstTickMark = new BarTick(barStart, barEnd,
                        GetString(minimum, rangeResolution.precision),
                        0, textEnd);

                    tickMarks.Add(firstTickMark);

                    if (rangeResolution.resolution > 0 && numberOfTicks > 0)
                    {
                        // Minor ticks run from the left edge to the fraction of the width given by
                        // the first tick's TickSizeRatio.
                        int marginPosition = (int)System.Math.Round((double)(tickMarkRect.Left + tickMarkRect.Width * (firstTickMark.TickSizeRatio)), MidpointRounding.AwayFromZero);

                        for (int t = 1; t <= numberOfTicks; t++)
                        {
                            // Ticks climb from Bottom, and for the last step Bottom - Height
                            // equals Top.
                            int tickPosition = tickMarkRect.Bottom - tickMarkRect.Height * t / numberOfTicks;
                            double rangeStart = minimum + (rangeResolution.resolution * t);
                            barStart = new Point(tickMarkRect.Left, tickPosition);
                            barEnd = new Point(tickMarkRect.Right, tickPosition);
                            textEnd = new Point(barEnd.X, barEnd.Y - (int)System.Math.Round((double)(maximumLabelSize.Height / 2), MidpointRounding.AwayFromZero));
                            BarTick tickMark = new BarTick(barStart, barEnd,
                                GetString(rangeStart, rangeResolution.precision), numberMinorTicks, textEnd);

                            for (int m = 1; m <= tickMark.NumberSubTicks; m++)
                            {
                                // This mirrors the Vertical case, counting upward from the
                                // previous major tick.
                                int subTickMarkPosition = lastTickPosition - ((lastTickPosition - tickPosition) * m) / (tickMark.NumberSubTicks + 1);
                                BarTick subTickMark = new BarTick(
                                    new Point(tickMarkRect.Left, subTickMarkPosition),
                                    new Point(marginPosition, subTickMarkPosition));
                                tickMark.SubTickMarks.Add(subTickMark);
                            }
                            tickMarks.Add(tickMark);
                            lastTickPosition = tickPosition;

                        }
                    }
                    else
                    {
                        // This is the same lone end tick as in Vertical, placed on the top edge.
                        barStart = new Point(tickMarkRect.Left, tickMarkRect.Top);
                        barEnd = new Point(tickMarkRect.Right, tickMarkRect.Top);
                        textEnd = new Point(barEnd.X + 1, barEnd.Y - (int)System.Math.Round((double)(maximumLabelSize.Height / 2), MidpointRounding.AwayFromZero));
                        BarTick lastTickMark = new BarTick(barStart, barEnd,
                            GetString(maximum, rangeResolution.precision),
                            0, textEnd);
                        tickMarks.Add(lastTickMark);
                    }


                }
            }
        }
        //-------------------------------------------------------//


        /// <summary>
        /// Returns a string corresponding to an input value to at least the given precision.
        /// </summary>
        /// <param name="value">The value to be converted to a string</param>
        /// <param name="precision">The precision required, say 0 for a whole number, 3 for an answer as 2.001 etc.</param>
        /// <returns></returns>
        private static string GetString(double value, int precision)
        {
            // The mask is built with the invariant culture, so it is always "{0:fN}" with N equal
            // to precision. Only the value follows the current culture. Example: precision 2 turns
            // 3.14159 into 3.14, with the local decimal separator.
            string mask = string.Format(CultureInfo.InvariantCulture, "{{0:f{0}}}", precision);
            return string.Format(CultureInfo.CurrentCulture, mask, value);
        }

        //-------------------------------------------------------//

        /// <summary>
        /// Returns a suitable range resolution greater than the minimum required resolution
        /// </summary>
        /// <param name="minRangeResolution">The minimum required resolution </param>
        /// <param name="defaultPrecision">The default precision to use for showing stuff</param>
        /// <returns>A number that details the .precision required and the .resolution for display purposes</returns>
        /// <remarks>Allowable resolutions are X * 10 ^ -p where p is an non negative integer called the resolution.
        /// And x is one of 1 2 2.5 5 
        /// </remarks>
        private static RangeResolution FindRangeResolution(double minRangeResolution, int defaultPrecision)
        {
            RangeResolution rangeResolution;
            // Non-positive input, such as a zero value range produces, keeps 10^-defaultPrecision
            // and defaultPrecision decimals.
            rangeResolution.precision = defaultPrecision;
            rangeResolution.resolution = Math.Pow(10, -rangeResolution.precision);
            
            if (minRangeResolution > 0)
            {
                // This is the smallest power of ten at or above the input. Precision is minus its
                // exponent, so it goes negative for steps of 10 and more.
                rangeResolution.precision = -(int)Math.Ceiling(Math.Log10(minRangeResolution));
                rangeResolution.resolution = Math.Pow(10, -rangeResolution.precision);
                int extraPrecision = 0;


                // Given a required minimum resolution desired and a thus calculated a provisional minimum resolution.
                // If we can safely divide the provisional minimum resolution 10->5, 10->2, 5->2, 10->4 or even 4->2 (!) safely, we do that.
                
                if (rangeResolution.resolution / 5.0 > minRangeResolution)
                {
                    // The first divisor that still leaves the step above the input wins, giving a
                    // step of 1, 2, 2.5 or 5 times a power of ten. Because the test is strict, an
                    // input exactly equal to a fifth gets the quarter step.
                    rangeResolution.resolution = rangeResolution.resolution / 5;
                    extraPrecision = 1;
                }
                else if (rangeResolution.resolution / 4.0 > minRangeResolution)
                {
                    rangeResolution.resolution = rangeResolution.resolution / 4;
                    // A quarter of a power of ten ends in 25 and needs two more decimals, while
                    // halves and fifths need one.
                    extraPrecision = 2;
                }
                else if (rangeResolution.resolution / 2.0 > minRangeResolution)
                {
                    rangeResolution.resolution = rangeResolution.resolution / 2;
                    extraPrecision = 1;
                }

                // The extra decimals are added to the power's precision, and the sum is at least 0. Examples:
                // 0.468 starts at 1 and becomes 0.5 with precision 1; 23 starts at 100 and becomes
                // 25 with precision 0; 2.3 starts at 10 and becomes 2.5 with precision 1.
                rangeResolution.precision = Math.Max(rangeResolution.precision + extraPrecision, 0); // Extra precision if we have divided by 4 instead of 10
            }

            return rangeResolution;
        }

        /// <summary>
        /// This struct contains values for three values of a range, a precision and
        /// a resolution. The closest, higher value that corresponds to a .precision 
        /// to make it easier to read with at least a required number of digits
        /// in .resolution. And .resolution would determine the range.
        /// Allowable resolutions are X * 10 ^ - .precision  where .precision is an non negative integer equal to .precision.
        /// And x is one of 1 2 2.5 5 
        /// An example:
        /// <code>
        /// RangeResolution rr = RangeResolution(0.468123, 2);
        /// rr.resolution = 0.05;
        /// rr.precision = 2;
        /// </code>
        /// </summary>
        private struct RangeResolution
        {
            /// <summary>
            /// The resolution sought, at least 
            /// </summary>
            public double resolution;
            /// <summary>
            /// The precision of the final discovered value.
            /// </summary>
            public int precision;
        }

        /// <summary>
        /// Take a number and return the number of digits to the right of the decimal 
        /// point that should be presented to give "some" information
        /// about the number, without giving too much meaningless accuracy.
        /// </summary>
        /// <param name="number">The number to estimate the magnitude of</param>
        /// <returns>The position of the decimal point in the number presented to the right of the decimal point</returns>
        public static int EstimateOrderOfMagnitude(double number)
        {
            if (number == 0)
            {
                return 0;
            }

            double absNumber = System.Math.Abs(number);
            // Let if 42.65, then floor(log10(42.65)) = floor(1.6297973139301003315,....) = 1
            // 1 <= x < 10 gives 0, 10 <=x < 100 gives 1, 100 <=x < 1000 gives 2
            // and if x = 0 then returns 0. Yes, it is negative for number < 1.
            int oom = (int)System.Math.Floor(System.Math.Log10(absNumber));
            // The result is never negative. 42.65 and 5 give 0, while 0.05 gives floor(-1.30) = -2
            // and so 2.
            if (oom > 0) // x >= 10
            {
                return 0;
            }
            else  // 0 < x < 10
            {
                return -oom;
            }
        }

        /// <summary>
        /// Calculates the maximum size that might be dealt with, so that we can allocate space for drawing on the input graphics.
        /// </summary>
        /// <param name="graphics">The graphic element on which the size will be measured for widest possible string given the range.</param>
        /// <param name="rangeStart">The minimum possible value.</param>
        /// <param name="rangeEnd">The maximum possible value.</param>
        /// <param name="defaultPrecision">The default precision pf floats.</param>
        /// <param name="themeDefinition">The theme definition to use in order to measure the size of the input text.</param>
        /// <param name="orientation">The anchor orientation of the axis.</param>
        /// <returns>The size required to perform draw operations without clipping the width and height.</returns>
        private SizeF EstimateMaxLabelSize(Graphics graphics, double rangeStart, double rangeEnd, int defaultPrecision, ThemeDefinition themeDefinition, BarControl.ControlOrientation orientation)
        {
            // How do we calculate this size? What is the maximum possible value and what will it look like?

            // Let us say the rangeStart and rangeEnd are -343.32 and 422.7 
            // and we can draw from 0 to 122 on some scale.
            double maxValue = System.Math.Max(System.Math.Abs(rangeStart), System.Math.Abs(rangeEnd));
            // This runs before any ticks exist. RecalculateLayout has just set tickMarkRect to the
            // full bounds, so this is the whole axis length.
            double range = System.Math.Abs(rangeEnd - rangeStart);
            double drawableWidth = ((orientation == BarControl.ControlOrientation.Horizontal)) ? tickMarkRect.Width : tickMarkRect.Height;

            // With no length or no span, only the largest magnitude is measured, with no decimals.
            if ((drawableWidth == 0) || (range == 0))
            {
                return graphics.MeasureString(GetString(maxValue, 0), themeDefinition.Font);
            }

            // If our range is -343.32 to 422.7 we have, so maxValue is 422.7 
            int oom = EstimateOrderOfMagnitude(range);
            // Rounding to the range's decimal count gives a provisional label. Example: -343.32 to
            // 422.7 gives a range of 766.02 and 0 decimals, so "423" is measured.
            SizeF measuredSize = graphics.MeasureString(System.Math.Round(maxValue, oom).ToString(CultureInfo.CurrentCulture), themeDefinition.Font);
            float numberWidth = ((orientation == BarControl.ControlOrientation.Horizontal)) ? measuredSize.Width : measuredSize.Height;
            // Example: if "423" is 20 px on a 200 px axis, the step sought is 766.02 * 20 / 200 =
            // 76.6, which FindRangeResolution turns into 100.
            double resolutionSought = range * numberWidth / drawableWidth;

            RangeResolution rangeResolution = FindRangeResolution(resolutionSought, defaultPrecision);

            // What is the maximum string we might get?
            double maxNumber = System.Math.Floor(maxValue) + rangeResolution.resolution;

            // One step is added because CalculateTickMarks may round the axis ends out by one
            // step. Continuing the example, floor(422.7) + 100 = 522.
            string measureMentString = string.Empty;
            // A minus sign is prepended when either end is negative, even if the largest magnitude
            // is positive, so the example measures "-522".
            if ((rangeStart < 0 || rangeEnd < 0))
            {
                measureMentString = "-" + maxNumber.ToString(CultureInfo.CurrentCulture);
            }
            else
            {
                measureMentString = maxNumber.ToString(CultureInfo.CurrentCulture);
            }
            // Digits are replaced by Resources.WidestNumeral, so the measured width follows the
            // digit count rather than which digits happen to appear.
            measureMentString = measureMentString.Replace("0", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("1", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("2", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("3", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("4", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("5", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("6", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("7", Resources.WidestNumeral);
            measureMentString = measureMentString.Replace("9", Resources.WidestNumeral);
            return graphics.MeasureString(measureMentString, themeDefinition.Font);
        }

        /// <summary>
        /// Draws a bulb in the thermometer.
        /// </summary>
        /// <param name="g">The graphics element on which we draw</param>
        /// <param name="themeDefinition">Theme to use for area dimensions</param>
        /// <param name="orientation">Orientation of the bulb.</param>
        private void DrawBulb(Graphics g, ThemeDefinition themeDefinition, BarControl.ControlOrientation orientation)
        {
            // A bulb is drawn at the end of the thermometer. It connects to the side of the tick mark
            // rectangle and is roughly 10% wider than said region.
            using (GraphicsPath bulbPath = new GraphicsPath())
            {
                using (Pen myBorderPen = new Pen(themeDefinition.AxisColor, 1))
                {
                    Point[] p;
                    LinearGradientMode lgm;

                    if (orientation == BarControl.ControlOrientation.Horizontal)
                    {
                        p = new Point[]{
                            new Point(tickMarkRect.Left, tickMarkRect.Top),
                            new Point(bulbRect.Left, bulbRect.Top),
                            new Point(bulbRect.Left, bulbRect.Bottom),
                            new Point(tickMarkRect.Left, tickMarkRect.Bottom)
                        };
                        lgm = LinearGradientMode.ForwardDiagonal;
                    }
                    else
                    {
                        p = new Point[]{
                            new Point(tickMarkRect.Left, tickMarkRect.Bottom),
                            new Point(bulbRect.Left, bulbRect.Bottom),
                            new Point(bulbRect.Right, bulbRect.Bottom),
                            new Point(tickMarkRect.Right, tickMarkRect.Bottom)
                        };
                        lgm = LinearGradientMode.BackwardDiagonal;
                    }
                    // Two corners of the tick rect and two of the bulb rect become one closed
                    // rounded shape through the tension-1 curve and CloseAllFigures.
                    bulbPath.AddCurve(p, 1f);
                    bulbPath.CloseAllFigures();
                    using (SolidBrush whiteBackground = new SolidBrush(themeDefinition.NeedleColor))
                    {
                        using (LinearGradientBrush lgb = ThemeDefinition.CreateLinearGradientBrush(bulbRect, lgm))
                        {
                            // The solid fill goes first so the gradient is painted over it. The
                            // border is drawn last, on top of both.
                            g.FillPath(whiteBackground, bulbPath);
                            g.FillPath(lgb, bulbPath);
                        }
                    }
                    g.DrawPath(myBorderPen, bulbPath);
                }
            }
        }

        //-------------------------------------------------------//

        /// <summary>
        /// Paints the axis
        /// </summary>
        /// <param name="graphics">Graphics object</param>
        /// <param name="themeDefinition">Theme used to define colors.</param>
        /// <param name="orientation">Anchor position of axis.</param>
        /// <param name="style">Style of instrument.</param>
        /// <param name="showMajorTicks">should we show major tiks?</param>
        /// <param name="showMinorTicks">Should we show minor ticks?</param>
        /// <param name="showTickLabels">Should we show labels?</param>
        /// <remarks>The labels are drawn centered on vertical axes and near-aligned on horizontal axes.</remarks>
        public void Paint(Graphics graphics, ThemeDefinition themeDefinition, BarControl.ControlOrientation orientation, BarControl.ControlStyle style, bool showMajorTicks, bool showMinorTicks, bool showTickLabels)
        {

            // Without a theme nothing is drawn, not even the bulb.
            if (themeDefinition != null)
            {

                if (style == BarControl.ControlStyle.Thermometer)
                {
                    // The bulb is drawn first so ticks and labels land on top of it.
                    DrawBulb(graphics, themeDefinition, orientation);
                }

               
                using (Brush fontBrush = new SolidBrush(themeDefinition.AxisColor))
                {
                    using (Pen myBorderPen = new Pen(themeDefinition.AxisColor, themeDefinition.AxisMinorPenWidth))
                    {
                        using (Pen myBorderMinorPen = new Pen(themeDefinition.AxisColor, themeDefinition.AxisMinorPenWidth))
                        {
                            for (int i = 0; i < tickMarks.Count; i++)
                            {
                                // Minor ticks are nested in this check, so they appear only when
                                // major ticks are shown too.
                                if (showMajorTicks)
                                {
                                    // Paint the main ticks except for the first and last, which are the end caps of the
                                    // bar.
                                    if (i != 0 && i != tickMarks.Count - 1)
                                    {
                                        graphics.DrawLine(myBorderPen, tickMarks[i].StartPoint, tickMarks[i].EndPoint);
                                    }

                                    if (showMinorTicks)
                                    {
                                        // Contains the fraction of the lines we want to draw between two main tick marks
                                        foreach (BarTick currentBarTickMark in tickMarks[i].SubTickMarks)
                                        {
                                            graphics.DrawLine(myBorderMinorPen, currentBarTickMark.StartPoint, currentBarTickMark.EndPoint);
                                        }
                                    }
                                }

                                // Labels are drawn for every tick, including both end ticks.
                                if (showTickLabels)
                                {
                                    StringFormat stringFormat = new StringFormat();
                                    stringFormat.Alignment = (orientation == BarControl.ControlOrientation.Vertical) ? StringAlignment.Center : StringAlignment.Near;

                                    // Our text is not centered for a horizontal scale, which works out because even though the ends of the bar are off, they are generally the same value
                                    // and the extra 1 mark pixels is an attractive increase in the size of the text with respect to the whole bar.
                                    graphics.DrawString(tickMarks[i].ValueText,
                                        themeDefinition.Font,
                                        fontBrush, tickMarks[i].LabelLocation.X,
                                        tickMarks[i].LabelLocation.Y,
                                        stringFormat);
                                }
                            }
                        }
                    }

                    using (Brush myBlackBrush = new SolidBrush(themeDefinition.AxisColor))
                    // Just a generic pen for drawing the bar
                    {
                        using (Pen myBorderPen = new Pen(myBlackBrush, themeDefinition.AxisMinorPenWidth))
                        {
                            // With fewer than two ticks, because no layout has run or nothing
                            // fitted, no bar is drawn.
                            if (tickMarks.Count >= 2)
                            {
                                // For a horizontal bar this joins the two start points along
                                // the top edge; for a vertical bar, up the left edge. These
                                // end caps are drawn even when showMajorTicks is false.
                                graphics.DrawLine(myBorderPen, tickMarks[0].StartPoint, tickMarks[tickMarks.Count - 1].StartPoint);
                                graphics.DrawLine(myBorderPen, tickMarks[0].StartPoint, tickMarks[0].EndPoint);
                                graphics.DrawLine(myBorderPen, tickMarks[tickMarks.Count - 1].StartPoint, tickMarks[tickMarks.Count - 1].EndPoint);
                            }
                        }
                    }
                }

            }
        }
    }
}
