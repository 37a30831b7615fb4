using System;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// The event argument for the event describing attempts to expand or collapsing a <see cref="ListViewEx"/> group item.
    /// </summary>
    public class ListViewExGroupItemExpandEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Holds whether the group item is attempting to become expanded.
        /// </summary>
        private bool expanding;

        /// <summary>
        /// Holds whether the event has been cancelled.
        /// </summary>
        private bool cancel;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets whether the group item is attempting to become expanded.
        /// </summary>
        public bool Expanding
        {
            // False means the item is attempting to collapse.
            get { return expanding; }
        }

        /// <summary>
        /// Gets or sets whether the event has been cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            // Set to true to stop the group item from expanding or collapsing.
            set { cancel = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItemExpandEventArgs"/> class with the specified settings.
        /// </summary>
        /// <param name="expanding">Whether the group item is attempting to become expanded.</param>
        public ListViewExGroupItemExpandEventArgs(bool expanding)
        {
            // Cancel starts false, so the change goes ahead unless a handler sets it.
            this.expanding = expanding;
        }
    }
}
