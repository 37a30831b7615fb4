/*
 * Draws a two-pixel horizontal separator, a dark system-colour line above a light one, with its
 * height locked to 2. It repaints when resized or when system colours change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    public class EtchedLine : UserControl
    {
        #region Constructors
        public EtchedLine()
            : base()
        {
            // Not selectable, so it never takes focus; ResizeRedraw repaints on width changes, and
            // the buffering and user-paint styles let OnPaint draw the whole control itself.
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            InitializeComponent();
        }


        #endregion

        #region Member Variables
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static Color DarkColor
        {
            get { return SystemColors.ControlDark; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static Color LightColor
        {
            get { return SystemColors.ControlLightLight; }
        }
        #endregion

        #region Control Methods
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen lightPen = new Pen(LightColor, 1.0f))
            using (Pen darkPen = new Pen(DarkColor, 1.0f))
            {
                // Row 0 dark and row 1 light give the etched look; the colours are read from
                // SystemColors on every paint, so the refresh in OnSystemColorsChanged picks up
                // new colours.
                e.Graphics.DrawLine(darkPen, 0, 0, this.Width, 0);
                e.Graphics.DrawLine(lightPen, 0, 1, this.Width, 1);
            }
        }

        protected override void OnSystemColorsChanged(EventArgs e)
        {
            base.OnSystemColorsChanged(e);
            this.Refresh();
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Any requested height becomes 2, the two rows OnPaint draws, while position and width
            // pass through unchanged.
            height = 2;
            base.SetBoundsCore(x, y, width, height, specified);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // EtchedLine
            // 
            this.Name = "EtchedLine";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
