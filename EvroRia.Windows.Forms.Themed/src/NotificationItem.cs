/*
 * A badge that draws a count as centred white text on a red rectangle. The Count and Font setters
 * re-measure the count text into Size and raise ContentChanged, and they do this only when the
 * value really changes. A listener can therefore re-lay itself out on that event by reading Size.
 * Draw fills whatever rectangle the caller passes in and does not use Size.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    public class NotificationItem
    {
        #region Member Variables
        /// <summary>
        /// The count starts at 0, and size stays Size.Empty until Count or Font first changes;
        /// assigning Count = 0 to a new badge changes nothing.
        /// </summary>
        private int count;

        private Font font;

        private Size size;
        #endregion

        #region Events
        public event EventHandler ContentChanged;
        #endregion

        #region Public Properties
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                if (this.count != value)
                {
                    this.count = value;
                    // The size is recomputed before the event fires, so handlers read the new
                    // size. For example, going from 9 to 10 measures a two-digit string.
                    this.RecalculateSize();
                    if (this.ContentChanged != null)
                    {
                        this.ContentChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public Font Font
        {
            get
            {
                return this.font;
            }
            set
            {
                // The comparison is by reference, so an equal but separate Font instance still
                // re-measures the text and raises ContentChanged.
                if (!Object.ReferenceEquals(font, value))
                {
                    this.font = value;
                    this.RecalculateSize();
                    if (this.ContentChanged != null)
                    {
                        this.ContentChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public Size Size
        {
            get
            {
                return this.size;
            }
        }
        #endregion

        #region Public Methods
        public void Draw(Graphics graphics, Rectangle rectangle)
        {
            graphics.FillRectangle(Brushes.Red, rectangle);

            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;

            // The count is formatted with the current culture, just as in RecalculateSize, so the
            // drawn text is the same string that was measured.
            TextRenderer.DrawText(graphics, this.Count.ToString(CultureInfo.CurrentCulture), this.Font, rectangle, Color.White, flags);
        }
        #endregion

        #region Private Methods
        private void RecalculateSize()
        {
            this.size = TextRenderer.MeasureText(Count.ToString(CultureInfo.CurrentCulture), this.Font);
        }
        #endregion
    }
}
