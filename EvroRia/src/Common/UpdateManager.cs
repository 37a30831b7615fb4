using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Common
{
    /// <summary>
    /// While a control is rebuilt, shows a still picture of it in its place and hides it, so the
    /// rebuild doesn't flicker; Dispose shows the control again.
    /// </summary>
    public sealed class UpdateManager : IDisposable
    {
        private readonly Control control;
        private readonly PictureBox cover;

        public UpdateManager(Control control, PictureBox cover)
        {
            this.control = control;
            this.cover = cover;

            Bitmap snapshot = new Bitmap(Math.Max(1, control.Width), Math.Max(1, control.Height));
            control.DrawToBitmap(snapshot, new Rectangle(Point.Empty, snapshot.Size));
            cover.Image = snapshot;
            cover.Bounds = control.Bounds;
            cover.Visible = true;
            cover.BringToFront();
            control.Visible = false;
        }

        public void Dispose()
        {
            control.Visible = true;
            cover.Visible = false;
            Image snapshot = cover.Image;
            cover.Image = null;
            if (snapshot != null)
            {
                snapshot.Dispose();
            }
        }
    }
}
