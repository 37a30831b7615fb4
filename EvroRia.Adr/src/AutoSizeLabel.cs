using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Adr
{
    /// <summary>
    /// Provides a label in a GT (theme) color and with text that automatically
    /// adjusts this label's height.  The width is unchanged.
    /// </summary>
    /// <remarks>
    /// The AutoSize property is unused or inoperable for this class.
    /// </remarks>
    public class AutoSizeLabel : Label
    {
        /// <summary>
        /// -1 never equals a real width, so the first size change always measures.
        /// </summary>
        int currentWidth = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoSizeLabel()
        {
            Font = new Font("Arial", 15);
            BackColor = Colors.ControlBackground;
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Performs the work of setting the control's height to match its requirements.
        /// </summary>
        private void SetHeight()
        {
            using (Graphics g = CreateGraphics())
            {
                // Measuring with Width as the wrap limit gives the height of the text wrapped to
                // the current width.
                SizeF size = g.MeasureString(Text, Font, Width);
                // Rounding up, for example 37.2 to 38, keeps the last wrapped line from being
                // clipped.
                Height = (int)Math.Ceiling(size.Height);
            }
        }

        /// <summary>
        /// Handles the control's OnSizeChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Only a width change remeasures. Setting Height inside SetHeight raises this again
            // with the same width, so it does not loop.
            if (Width != currentWidth)
            {
                currentWidth = Width;
                SetHeight();
            }
        }

        /// <summary>
        /// Handles the control's OnParentChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnParentChanged(EventArgs e)
        {
             base.OnParentChanged(e);
             SetHeight();
        }

        /// <summary>
        /// Handles the control's OnTextChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            SetHeight();
        }
    }
}
