using System;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Borders an instrument in chart mode. Lets the user know they have something to drag around.
    /// </summary>
    public class BorderRectangle : UserControl
    {

        /// <summary>
        /// Border width.
        /// </summary>
        public const int BorderWidth = 2;

        /// <summary>
        /// Initializes a new instance of the  <see cref="BorderRectangle"/> class.
        /// </summary>
        /// <param name="control">The control to border.</param>
        /// <param name="parent">Parent of the control.</param>
        public BorderRectangle(Control control, Control parent)
            : base()
        {
            // Double buffering with painting confined to WM_PAINT keeps the frame from flickering
            // while it follows a dragged instrument.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            // Not selectable and disabled below, so the frame never takes focus or user input away
            // from the instrument it outlines.
            SetStyle(ControlStyles.Selectable, false);

            parent.Controls.Add(this);
            // The frame lives in parent while the control sits in its own parent, so the position
            // is mapped through screen coordinates between the two client spaces.
            this.Location = parent.PointToClient(control.Parent.PointToScreen(control.Location));

            this.Size = control.Size;
            LinkedControl = control;
            LinkedControl.LocationChanged += new EventHandler(control_LocationChanged);
            LinkedControl.SizeChanged += new EventHandler(control_SizeChanged);

            // ISearchable controls still get a frame that tracks them, but it starts hidden.
            this.Visible = !(control is ISearchable);
            this.Enabled = false;
            this.BringToFront();
        }

        /// <summary>
        /// Gets the linked control.
        /// </summary>
        /// <value>The linked control.</value>
        public Control LinkedControl { get; private set; }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.UserControl"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A fresh delegate removes the earlier subscription because delegates compare
                // equal by target and method.
                LinkedControl.LocationChanged -= new EventHandler(control_LocationChanged);
                LinkedControl.SizeChanged -= new EventHandler(control_SizeChanged);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handle the Control SizeChanged event.
        /// </summary>
        /// <param name="sender">This object should be a Control.</param>        
        private void control_SizeChanged(object sender, EventArgs e)
        {
            this.Size = (sender as Control).Size;
        }

        /// <summary>
        /// Handle the Control LocationChanged event.
        /// </summary>
        /// <param name="sender">This object should be a Control.</param>        
        private void control_LocationChanged(object sender, EventArgs e)
        {
            Control c = sender as Control;
            // Once the frame is removed from its parent there is no client space to map into, so
            // the move is ignored.
            if (null != c && null != this.Parent)
            {
                this.Location = this.Parent.PointToClient(c.Parent.PointToScreen(c.Location));
            }
        }

        #region Painting and collision

        /// <summary>
        /// Handles OnPaint and draws the raised rectangle. This method is called by the .NET Framework when the control should paint itself.
        /// </summary>
        /// <param name="e">Information about the event.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The 2 px pen is centred on the rectangle edge, so the rectangle is inset by 1 px to
            // keep the stroke inside the client area; a 100x50 frame draws at (1,1) with size
            // 98x48.
            Rectangle fill = new Rectangle(
                new Point(
                    this.ClientRectangle.Location.X + 1,
                    this.ClientRectangle.Location.Y + 1),
                    this.ClientRectangle.Size - new Size(2, 2));
            using (Pen framePen = new Pen(ThemeProvider.GlobalInstance.ActiveTheme.NeedleColor, BorderWidth))
                e.Graphics.DrawRectangle(framePen, fill);
            base.OnPaint(e);
        }

        /// <summary>
        /// Handles the SizeChanged event and sets the new region. This method is called by the .NET Framework when the Size property is changed.
        /// </summary>
        /// <param name="e">Empty EventArgs.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            Rectangle outerRec = new Rectangle(
                this.ClientRectangle.Location,
                this.ClientRectangle.Size);
            using (System.Drawing.Drawing2D.GraphicsPath outer = new System.Drawing.Drawing2D.GraphicsPath())
            using (System.Drawing.Drawing2D.GraphicsPath inner = new System.Drawing.Drawing2D.GraphicsPath())
            {
                outer.AddRectangle(outerRec);
                // Inflate by -3 shrinks each side by 3 px, so 100x50 becomes 94x44 at (3,3),
                // leaving a 3 px ring that holds the whole 2 px stroke.
                outerRec.Inflate(new Size(-3, -3));
                inner.AddRectangle(outerRec);
                Region donut = new Region(outer);
                // Only the ring is painted and hit-tested, so the instrument stays visible through
                // the middle.
                donut.Exclude(inner);
                this.Region = donut;
            }

            base.OnSizeChanged(e);
        }
        #endregion
    }
}
