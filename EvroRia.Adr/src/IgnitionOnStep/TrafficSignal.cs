using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Adr.IgnitionOnStep
{
    /// <summary>
    /// A signal of red, orange and green lights stacked in a housing; the active light is lit. The
    /// ignition, ignition-off and cycle-input steps show their state with it.
    /// </summary>
    internal class TrafficSignal : Control
    {
        /// <summary>The light that is lit.</summary>
        public enum ActiveLight { None, Red, Orange, Green }

        /// <summary>The diameter of the lights.</summary>
        public enum SizeOfLight { Medium }

        /// <summary>The colour of the housing.</summary>
        public enum ControlBackground { Black }

        private ActiveLight activeSignal;
        private SizeOfLight lightSize = SizeOfLight.Medium;
        private double positionFactor = 0.5;
        private bool showOrangeLight = true;
        private ControlBackground signalBackground = ControlBackground.Black;

        public TrafficSignal()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public ActiveLight ActiveSignal
        {
            get { return activeSignal; }
            set { activeSignal = value; Invalidate(); }
        }

        public SizeOfLight LightSize
        {
            get { return lightSize; }
            set { lightSize = value; Invalidate(); }
        }

        /// <summary>
        /// Where the signal stands across the control: 0 at the left edge, 1 at the right, 0.5 in the middle.
        /// </summary>
        public double PositionFactor
        {
            get { return positionFactor; }
            set { positionFactor = value; Invalidate(); }
        }

        /// <summary>Whether the middle (orange) light is part of the signal.</summary>
        public bool ShowOrangeLight
        {
            get { return showOrangeLight; }
            set { showOrangeLight = value; Invalidate(); }
        }

        public ControlBackground SignalBackground
        {
            get { return signalBackground; }
            set { signalBackground = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int diameter = 24;
            int margin = diameter / 4;
            ActiveLight[] lights = showOrangeLight
                ? new[] { ActiveLight.Red, ActiveLight.Orange, ActiveLight.Green }
                : new[] { ActiveLight.Red, ActiveLight.Green };

            int width = diameter + 2 * margin;
            int height = lights.Length * (diameter + margin) + margin;
            int left = (int)((ClientSize.Width - width) * positionFactor);
            int top = (ClientSize.Height - height) / 2;

            using (Brush housing = new SolidBrush(Color.Black))
            {
                e.Graphics.FillRectangle(housing, left, top, width, height);
            }

            for (int i = 0; i < lights.Length; i++)
            {
                Color color = lights[i] == ActiveLight.Red ? Color.Red : lights[i] == ActiveLight.Orange ? Color.Orange : Color.LimeGreen;
                using (Brush light = new SolidBrush(lights[i] == activeSignal ? color : Color.DimGray))
                {
                    e.Graphics.FillEllipse(light, left + margin, top + margin + i * (diameter + margin), diameter, diameter);
                }
            }
        }
    }
}
