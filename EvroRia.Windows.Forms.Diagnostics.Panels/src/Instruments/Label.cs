using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A label whose text can be turned: read left to right, bottom to top (Vertical) or top to bottom
    /// (TopRightToBottomLeft).
    /// </summary>
    public class Label : Control
    {
        public enum TextOrientation
        {
            Horizontal,
            Vertical,
            TopRightToBottomLeft
        }

        private StringAlignment alignment = StringAlignment.Near;
        private TextOrientation orientation = TextOrientation.Horizontal;

        public Label()
        {
            // ResizeRedraw is needed because the rotated layout box depends on both dimensions.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
        }

        [DefaultValue(typeof(StringAlignment), "Near")]
        public StringAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; Invalidate(); }
        }

        [DefaultValue(typeof(TextOrientation), "Horizontal")]
        public TextOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; Invalidate(); }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Alignment applies along the text's own direction; across it the text is always
            // centred.
            using (var format = new StringFormat { Alignment = alignment, LineAlignment = StringAlignment.Center })
            using (var brush = new SolidBrush(ForeColor))
            {
                var state = e.Graphics.Save();
                RectangleF bounds = ClientRectangle;
                if (orientation == TextOrientation.Vertical)
                {
                    // The origin moves to the bottom-left corner, and the 270-degree turn makes
                    // text run bottom to top. Width and height swap: a 20 × 100 control lays text
                    // out in a 100 × 20 box.
                    e.Graphics.TranslateTransform(0, Height);
                    e.Graphics.RotateTransform(270);
                    bounds = new RectangleF(0, 0, Height, Width);
                }
                else if (orientation == TextOrientation.TopRightToBottomLeft)
                {
                    // The origin moves to the top-right corner, and the 90-degree turn makes text
                    // run top to bottom, with the same swapped box.
                    e.Graphics.TranslateTransform(Width, 0);
                    e.Graphics.RotateTransform(90);
                    bounds = new RectangleF(0, 0, Height, Width);
                }
                e.Graphics.DrawString(Text, Font, brush, bounds, format);
                // Restoring the saved state keeps the rotation from reaching later painting on
                // this Graphics.
                e.Graphics.Restore(state);
            }
        }
    }
}
