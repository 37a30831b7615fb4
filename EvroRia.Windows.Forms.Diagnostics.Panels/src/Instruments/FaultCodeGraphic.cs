/*
 * Draws fault incidents as bars on a time chart, one graphic per incident. Each graphic copies the
 * incident's start and end times, and `Footprint` turns them into a screen rectangle through
 * `Container.Chart`, so `Container` must be set before a visible graphic is measured or drawn.
 * `Overlaps` and the `HasSpaceFor` extension compare time intervals, so a graphic can be placed
 * only in a group whose members it does not overlap. `Draw` clips the footprint to the chart's
 * graph area, then fills it, outlines it and writes the fault code inside it.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using EvroRia.Windows.Forms.Themed;
using EvroRia.Common;
using SapiLayer1;


namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    internal static class GroupingFaultCodeGraphicExtensions
    {
        public static bool HasSpaceFor(this IGrouping<int, FaultCodeGraphic> source, FaultCodeGraphic graphic)
        {
            // True when no graphic in the group overlaps the candidate, so an empty group always
            // has space.
            return !source.Where(x => x.Overlaps(graphic)).Any();
        }
    }
    public class FaultCodeGraphic
    {
        FaultCodeIncident incident;
        int yPosition;
        int height;
        bool visible;

        internal FaultCodeGraphic(FaultCodeIncident incident)
        {
            this.incident = incident;
            // `DateTime` is a value type, so these copies can be moved later without changing the
            // incident.
            this.StartTime = incident.StartTime;            
            this.EndTime = incident.EndTime;
        }

        internal DateTime StartTime { get; set; }
        internal DateTime EndTime { get; set; } 
        public int YPosition { get {return yPosition;} set{yPosition = value; } } // Vertical position of the fault
        public int Height { get { return height; } set { height = value; } } // Vertical height of the fault
        public bool Visible { get{return visible;} set{visible = value; } }

        public Rectangle Footprint 
        {
            get
            {
                // Without visibility the footprint is `Rectangle.Empty`, which makes `Draw` skip
                // the graphic.
                Rectangle faultFootPrint;
                if (visible)
                {
                    //Get the actual X position of the start and end date in the graph
                    int iX1 = Container.Chart.GetScreenXFromTime(StartTime);
                    int iX2 = Container.Chart.GetScreenXFromTime(EndTime);

                    // The width is at least 10 pixels, so very short incidents stay visible:
                    // iX1=100 and iX2=103 give width 10, not 3.
                    faultFootPrint = new Rectangle(
                        iX1,
                        yPosition,
                        Math.Max(10, iX2 - iX1),
                        height);
                    // Shrinks the bar by height/10 at top and bottom. A height of 30 becomes y+3
                    // with height 24, while heights under 10 are not shrunk, because of integer
                    // division.
                    faultFootPrint.Inflate(0, -(height / 10));
                }
                else
                {
                    faultFootPrint = Rectangle.Empty;
                }
            
                return faultFootPrint;
            }
        }

        internal IChartArea Container { get; set; }
        internal int Row { get;set;}


        internal bool Overlaps(FaultCodeGraphic source)
        {
            // The comparisons are strict, so intervals that only touch count as overlapping: a
            // source starting exactly at this graphic's EndTime overlaps it.
            return 
                !((source.StartTime > this.EndTime) || 
                (source.EndTime < this.StartTime));
        }

        internal FaultCodeIncident Incident { get { return incident; } }

        /// <summary>
        /// One format is shared by all graphics. It keeps the label on one line, centred
        /// vertically, with an ellipsis when the bar is too narrow.
        /// </summary>
        private static StringFormat stringFormat = new StringFormat()
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            FormatFlags = StringFormatFlags.NoWrap,
            HotkeyPrefix = HotkeyPrefix.None,
            Trimming = StringTrimming.EllipsisCharacter
        };

        internal void Draw(Graphics graphics)
        {
            if (!visible)
                return;

            Rectangle faultFootPrint = Footprint;

            if ((faultFootPrint.Height > 0) && (faultFootPrint.Width > 0) && incident.Functions.HasFlag(ReadFunctions.Display))
            {
                bool warningOrDiagnostic = Common.SapiManager.IsFaultActionable(incident);
                bool isEvent = incident.Functions.HasFlag(ReadFunctions.Event);
                bool bDisplay = incident.Functions.HasFlag(ReadFunctions.Display);

                Pen borderPen = bDisplay ? Pens.Black : Pens.LightGray;

                int minX = Container.Chart.GraphRectangle.Left;
                int maxX = Container.Chart.GraphRectangle.Right;

                // Only bars that reach into the graph area horizontally are drawn, and each side
                // is clipped to it. Left=50 and Right=200 with minX=80 give x=80 and width 120.
                if ((faultFootPrint.Left < maxX) && (faultFootPrint.Right > minX))
                {
                    if (faultFootPrint.Left < minX)
                        faultFootPrint = new Rectangle(minX, faultFootPrint.Y, faultFootPrint.Right - minX, faultFootPrint.Height);

                    if (faultFootPrint.Right > maxX)
                        faultFootPrint = new Rectangle(faultFootPrint.X, faultFootPrint.Y, maxX - faultFootPrint.X, faultFootPrint.Height);

                    // The brush is requested for the clipped rectangle, so it matches the area
                    // actually filled.
                    Brush faultBrush = Container.Utensils.GetFaultBrush(faultFootPrint, warningOrDiagnostic, isEvent);

                    graphics.FillRectangle(faultBrush, faultFootPrint);
                    graphics.DrawRectangle(borderPen, faultFootPrint);
                    // The fault code is drawn inside the clipped rectangle with the shared format,
                    // so it never runs past the bar.
                    graphics.DrawString(incident.FaultCode.FormatDisplayString(FaultCodeDisplayIncludeInfo.None), Container.Chart.Utensils.ThemeFont, new SolidBrush(ThemeProvider.GlobalInstance.ActiveTheme.FaultColor), faultFootPrint, stringFormat);
                }
            }    
        }
        
    }
}
