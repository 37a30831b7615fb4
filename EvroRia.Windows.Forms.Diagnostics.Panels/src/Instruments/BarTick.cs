/*
 * Holds the geometry and label data of one tick mark on a bar scale: the two end points of its
 * line and, for labelled major ticks, the value text, the label position and how many sub-ticks
 * follow it. Every value is set through a constructor and exposed read-only, except the sub-tick
 * collection, whose contents can change.
 */
using System.Drawing;
using System.Collections.ObjectModel;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    class BarTick
    {
        #region "Properties"

        public Point StartPoint
        {
            get { return this.startPoint; }
        }

        public Point EndPoint
        {
            get { return this.endPoint; }
        }

        public string ValueText
        {
            get { return this.valueText; }
        }

        /// <summary>
        /// Zero for ticks built with the two-point constructor.
        /// </summary>
        public int NumberSubTicks
        {
            get { return this.numberSubTicks; }
        }

        public Point LabelLocation
        {
            get { return this.labelLocation; }
        }

        public Collection<BarTick> SubTickMarks
        {
            get { return this.subTickMarks; }
        }

        public float TickSizeRatio
        {
            get { return this.tickSizeRatio; }
        }


        #endregion


        #region "Private members"

        private Point startPoint;        

        private Point endPoint;        

        private string valueText;
        
        private int numberSubTicks;        

        private Point labelLocation;

        /// <summary>
        /// Created with every instance, so SubTickMarks never returns null; it starts empty.
        /// </summary>
        private Collection<BarTick> subTickMarks = new Collection<BarTick>();

        // By default each new tick will be 3/4 the size of its parent
        private float tickSizeRatio = .75f;
        #endregion

        #region "Public enums"

        public enum TickType
        {
            Major,
            Minor
        }

        #endregion
                

        #region "Constructors"

        // Constructor for tick marks without labels
        public BarTick(Point startPoint, Point endPoint)
        {
            // Leaves ValueText null, NumberSubTicks zero and LabelLocation at Point.Empty, so
            // these ticks carry no label.
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        // Constructor for major tick marks with labels
        public BarTick(Point startPoint, Point endPoint, string valueText, int numberSubTicks, Point labelLocation)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            this.valueText = valueText;
            this.numberSubTicks = numberSubTicks;
            this.labelLocation = labelLocation;
        }

        #endregion

    }
}
