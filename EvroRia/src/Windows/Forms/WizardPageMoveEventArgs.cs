using System.ComponentModel;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Provides arguements for the <see cref="WizardPage.WizardNext"/> and <see cref="WizardPage.WizardBack"/> events
    /// of a <see cref="WizardPage"/>.
    /// </summary>
    public class WizardPageMoveEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Null unless a handler sets it. Cancel is inherited from CancelEventArgs, so one argument
        /// carries both the target page and the veto.
        /// </summary>
        private WizardPage newPage;

        /// <summary>
        /// Gets or sets the new page to advance to.
        /// </summary>
        /// <value>The new page to advance to.</value>
        public WizardPage NewPage
        {
            get { return newPage; }
            set { newPage = value; }
        }
    }
}
