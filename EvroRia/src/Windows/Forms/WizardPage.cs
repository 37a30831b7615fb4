using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Provides a base class for wizard pages.
    /// </summary>
    public partial class WizardPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPage"/> class.
        /// </summary>
        public WizardPage()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Occurs when wizard page is advancing to the next page.
        /// </summary>
        [Category("Wizard")]
        public event System.EventHandler<WizardPageMoveEventArgs> WizardNext;
        /// <summary>
        /// Raises the <see cref="E:WizardNext"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EvroRia.Windows.Forms.WizardPageMoveEventArgs"/> instance containing the event data.</param>
        public virtual void OnWizardNext(WizardPageMoveEventArgs e)
        {
            // Handlers answer through e (Cancel, NewPage), so whoever raises this should read e
            // after the call returns.
            if (this.WizardNext != null)
            {
                this.WizardNext(this, e);
            }
        }

        /// <summary>
        /// Occurs when wizard page is regressing to the previous page.
        /// </summary>
        [Category("Wizard")]
        public event System.EventHandler<WizardPageMoveEventArgs> WizardBack;
        /// <summary>
        /// Raises the <see cref="E:Back"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EvroRia.Windows.Forms.WizardPageMoveEventArgs"/> instance containing the event data.</param>
        public virtual void OnWizardBack(WizardPageMoveEventArgs e)
        {
            if (this.WizardBack != null)
            {
                this.WizardBack(this, e);
            }
        }

        /// <summary>
        /// Occurs when page has been advanced to.
        /// </summary>
        [Category("Wizard")]
        public event System.EventHandler<WizardPageActivateEventArgs> SetActive;
        /// <summary>
        /// Raises the <see cref="E:SetActive"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public virtual void OnSetActive(WizardPageActivateEventArgs e)
        {
            // Handlers can set Skip or Cancel on e to answer this activation.
            if (this.SetActive != null)
            {
                this.SetActive(this, e);
            }
        }

        /// <summary>
        /// Occurs when wizard is advancing to the next page or retreating to the previous page.
        /// </summary>
        [Category("Wizard")]
        public event System.ComponentModel.CancelEventHandler SetInactive;
        /// <summary>
        /// Raises the <see cref="E:SetInactive"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        public virtual void OnSetInactive(System.ComponentModel.CancelEventArgs e)
        {
            // Handlers answer through e.Cancel; the value is read by whoever raised the event.
            if (this.SetInactive != null)
            {
                this.SetInactive(this, e);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the wizard which is hosting this page.
        /// </summary>
        /// <value>The the wizard which is hosting this page.</value>
        protected WizardControl Wizard
        {
            // Null unless this page sits directly in a Placeholder whose own parent is a
            // WizardControl; no other nesting is recognized.
            get
            {
                WizardControl wizard = null;
                Placeholder placeholder = this.Parent as Placeholder;
                if (placeholder != null)
                {
                    wizard = placeholder.Parent as WizardControl;
                }
                return wizard;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the wizard buttons.
        /// </summary>
        /// <param name="buttons">The button flags to display.</param>
        protected void SetWizardButtons(WizardControl.WizardButtons buttons)
        {
            // Only valid while hosted; Wizard is null otherwise, and this call then throws
            // NullReferenceException.
            Wizard.SetWizardButtons(buttons);
        } 

        #endregion
    }
}
