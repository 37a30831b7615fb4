using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A check mark that shows whether a state holds (a shared procedure's status: it can start, or is running).
    /// </summary>
    public class Checkmark : Control
    {
        private bool isChecked;

        public Checkmark()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(16, 16);
        }

        /// <summary>Whether the check mark is shown.</summary>
        [DefaultValue(false)]
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (isChecked)
            {
                ControlPaint.DrawMenuGlyph(e.Graphics, ClientRectangle, MenuGlyph.Checkmark, ForeColor, Color.Transparent);
            }
        }
    }
}
