using System.ComponentModel;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Provides arguements for the <see cref="WizardPage.SetActive"/> event.
    /// </summary>
    public class WizardPageActivateEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Defaults to false and is kept apart from the inherited Cancel flag, so handlers can set
        /// either one independently.
        /// </summary>
        private bool skip;

        /// <summary>
        /// Gets or sets a value indicating whether to skip this page.
        /// </summary>
        /// <value><c>true</c> if this page should be skipped; otherwise, <c>false</c>.</value>
        public bool Skip
        {
            get { return skip; }
            set { skip = value; }
        }
    }
}
