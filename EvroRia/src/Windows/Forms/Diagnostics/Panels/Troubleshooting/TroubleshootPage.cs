using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Interfaces;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting.Properties;
using EvroRia.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Manages the display of the <see cref="TroubleshootingProvider"/> instances.
    /// </summary>
    internal class TroubleshootPage : TroubleshootingWizardPageBase, ISupportEdit, IProvideHtml
    {
        #region Private Members

        /// <summary>
        /// The provider currently shown in panelProvider, or null while labelNoTroubleshooting is
        /// shown. Edit, search and HTML output all follow this provider.
        /// </summary>
        private ITroubleshootingProvider currentProvider;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelNoTroubleshooting;
        private System.Windows.Forms.Panel panelProvider;
        /// <summary>
        /// Edit commands are forwarded to whichever provider DisplayProvider last set as the
        /// target.
        /// </summary>
        private EditSupportHelper editSupport = new EditSupportHelper();

        #endregion

        #region Disposal

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        
        #region Component Initialization 
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TroubleshootPage));
            this.labelNoTroubleshooting = new System.Windows.Forms.Label();
            this.panelProvider = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            //
            // labelNoTroubleshooting
            //
            resources.ApplyResources(this.labelNoTroubleshooting, "labelNoTroubleshooting");
            this.labelNoTroubleshooting.Name = "labelNoTroubleshooting";
            //
            // panelProvider
            //
            resources.ApplyResources(this.panelProvider, "panelProvider");
            this.panelProvider.Name = "panelProvider";
            //
            // TroubleshootPage
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelProvider);
            this.Controls.Add(this.labelNoTroubleshooting);
            this.Name = "TroubleshootPage";
            this.ResumeLayout(false);
        }
        #endregion

        #region Private Constructors

        /// <summary>
        /// Used only by the designer. Without a wizard, the page cannot be activated.
        /// </summary>
        private TroubleshootPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TroubleshootPage"/> class.
        /// </summary>
        /// <param name="wizard">The <see cref="ITroubleshootingWizard"/> that owns this page.</param>
        public TroubleshootPage(ITroubleshootingWizard wizard) : base(wizard)
        {
            InitializeComponent();
        }
        #endregion

        #region Private Event Handlers

        // Handles the back button click event.
        private void OnBack(object sender, System.EventArgs e)
        {
            // Back is a one-shot subscription. It is removed before navigating, and OnSetActive
            // adds it again on the next manual activation.
            Wizard.Controls.Back -= new System.EventHandler(OnBack);
            GoBack();
        }

        // Handles the task finished event.
        private void OnTaskFinish(object sender, TroubleshootingTaskFinishEventArgs e)
        {
            // Finish is a one-shot subscription. OnSetActive subscribes again each time a task is
            // started.
            Wizard.Task.Finish -= new EventHandler<TroubleshootingTaskFinishEventArgs>(OnTaskFinish);

            // set active page based on result of code
            TroubleshootingReturnCode returnCode = e.ReturnCode;
            // Only a Back return code goes to a previous page. Every other code resets the wizard.
            switch (returnCode)
            {
                case TroubleshootingReturnCode.Back:
                    GoBack();
                   break;
                default:
                    Wizard.ResetWizard();
                    break;
            }
        }

        // Goes back to the previous page.
        private void GoBack()
        {
            // go back to the symptom or equipment page
            if (Wizard.Issue == TroubleshootingIssue.Fault)
            {
                // For a fault: if the user chose equipment, go back to the equipment page.
                // Otherwise go to the fault list in manual mode, or reset in automated mode. For a
                // symptom, go to the procedure page. Any other issue stays on this page.
                if (Wizard.UserSelectedEquipment)
                {
                    // page based on automatically selected equipment
                    Wizard.SetActivePage(TroubleshootingStep.ChooseEquipment);
                }
                else if (Wizard.IsManual)
                {
                    // page based on manually selected issue
                    Wizard.SetActivePage(TroubleshootingStep.ChooseFault);
                }
                else
                {
                    Wizard.ResetWizard();
                }
            }
            else if (Wizard.Issue == TroubleshootingIssue.Symptom)
            {
                Wizard.SetActivePage(TroubleshootingStep.ChooseProcedure);
            }
        }
        #endregion

        #region Private Helper Methods

        // Displays the troubleshooting provider.
        private void DisplayProvider(ITroubleshootingProvider provider)
        {
            // Showing the same provider again, including null twice, is a no-op, and the edit
            // target is left unchanged.
            if (provider != currentProvider)
            {
                if (currentProvider != null)
                {
                    ((Control)currentProvider).Hide();
                    // The previous provider control is only hidden. It stays in panelProvider so a
                    // later DisplayProvider call can reuse it.
                    currentProvider = null;
                }

                if (provider == null)
                {
                    panelProvider.Visible = false;
                    labelNoTroubleshooting.Visible = true;
                }
                else
                {
                    labelNoTroubleshooting.Visible = false;
                    Control control = (Control)provider;
                    // Each provider control is added to the panel only once. Later calls just show
                    // it again.
                    if (!panelProvider.Controls.Contains(control))
                    {
                        panelProvider.Controls.Add(control);
                    }
                    currentProvider = provider;
                    control.Show();
                    panelProvider.Visible = true;
                }

                // make sure the currently active table is the one used for editing commands
                editSupport.SetTarget(currentProvider);
            }
        } 
        #endregion

        #region TroubleshootingWizardPageBase Members

        // Template for notification callout when the associated page has been activated.
        protected override void OnSetActive()
        {
            if (Wizard.Task != null)
            { 
                // update title to display name of task
                TroubleshootingControls controls = Wizard.Controls as TroubleshootingControls;
                // The task title is set only when Controls is a TroubleshootingControls instance.
                if (controls != null)
                {
                    controls.TaskName = Wizard.Task.Name;
                }

                // display the troubleshooting provider and start the task
                DisplayProvider(Wizard.Task.Provider);
                Wizard.Task.Finish += new EventHandler<TroubleshootingTaskFinishEventArgs>(OnTaskFinish);
                Wizard.Task.Provider.StartTroubleshooting(Wizard.Task, Wizard.Equipment, Wizard.Controls);
            }
            else
            {
                // With no task, only manual mode gets a Back button. OnBack is its one-shot
                // handler.
                if (Wizard.IsManual)
                {
                    // for manual pages, we want a back button
                    Wizard.Controls.Back += new System.EventHandler(OnBack);
                    Wizard.Controls.SetControls(TroubleshootingControlMode.TaskControls, TroubleshootingButtons.Back);
                }
                else
                {
                    // for automated we don't provide any way to get back at this point
                    Wizard.Controls.SetControls(TroubleshootingControlMode.TaskControls, TroubleshootingButtons.None);
                }

                // clear any task name text, there is no current task
                TroubleshootingControls controls = Wizard.Controls as TroubleshootingControls;
                if (controls != null)
                {
                    controls.TaskName = null;
                }

                // clear the panel containing any previous selected providers
                DisplayProvider(null);
            }
        }

        // Template for notification callout when the associated page has been deactivated.
        protected override void OnSetInactive()
        {
            // Leaving this page while a task runs throws. The task has to end first, and only then
            // can the page change. By this point the base class has already hidden and unhooked
            // the page.
            if (Wizard.Task != null && Wizard.Task.InProgress)
            {
                // need to make sure that getting out of this page is handled
                throw new InvalidOperationException("Should not swap this page out until troubleshooting task has been ended");
            }
        }
        #endregion
        
        #region ISupportEdit Members

        /// <summary>
        /// Gets a value indicating whether a provider can copy.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can copy; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanCopy
        {
            get { return editSupport.CanCopy; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can cut.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can cut; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanCut
        {
            get { return editSupport.CanCut; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can paste.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can paste; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanPaste
        {
            get { return editSupport.CanPaste; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can delete.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can delete; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanDelete
        {
            get { return editSupport.CanDelete; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can select all.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can select all; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanSelectAll
        {
            get { return editSupport.CanSelectAll; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can undo.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can undo; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanUndo
        {
            get { return editSupport.CanUndo; }
        }

        /// <summary>
        /// Copies the selected data to the clipboard.
        /// </summary>
        public void Copy()
        {
            editSupport.Copy();
        }

        /// <summary>
        /// Cuts the selected data to the clipboard.
        /// </summary>
        public void Cut()
        {
            editSupport.Cut();
        }
        /// <summary>
        /// Pastes the data in the clipboard to the control.
        /// </summary>
        public void Paste()
        {
            editSupport.Paste();
        }

        /// <summary>
        /// Deletes the selected data.
        /// </summary>
        public void Delete()
        {
            editSupport.Delete();
        }

        /// <summary>
        /// Selects all of the data.
        /// </summary>
        public void SelectAll()
        {
            editSupport.SelectAll();
        }

        /// <summary>
        /// Undoes related operation last performed.
        /// </summary>
        public void Undo()
        {
            editSupport.Undo();
        }
        #endregion

        #region IProvideHtml Members

        /// <summary>
        /// Gets a value indicating that this provider delivers HTML
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this instance can provide HTML; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanProvideHtml
        {
            // Printing and HTML output follow currentProvider, so they reflect whichever provider
            // is on screen.
            get { return PrintHelper.CanProvideHtml(this.currentProvider); }
        }

        /// <summary>
        /// Converts the underlying data to HTML
        /// </summary>
        /// <returns>
        /// The underlying data Converted to HTML
        /// </returns>
        public string ToHtml()
        {
            return PrintHelper.ToHtml(this.currentProvider);
        }

        /// <summary>
        /// Gets the style sheet.
        /// </summary>
        /// <value>
        /// The style sheet.
        /// </value>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "caller will dispose the string")]
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo",
            Justification = "writing code for internal CSS file")]
        public string StyleSheet
        {
            get { return PrintHelper.StyleSheet(this.currentProvider); }
        }
        #endregion

        #region ISearchable Members

        /// <summary>
        /// Gets a value indicating whether this control can search.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this control can search; otherwise, <c>false</c>.
        /// </value>
        public override bool CanSearch
        {
            get
            {
                ISearchable searchable = this.currentProvider as ISearchable;
                // Search is offered only when the current provider implements ISearchable. With no
                // provider, this is false.
                return searchable != null && searchable.CanSearch;
            }
        }

        /// <summary>
        /// Searches in the direction specified for the text specified
        /// </summary>
        /// <param name="searchText">The text to search for.</param>
        /// <param name="caseSensitive">Case sensitive when <see langword="true"/>; otherwise, <see langword="false"/>.</param>
        /// <param name="direction">The direction to search.</param>
        /// <returns>
        /// <see langword="true"/> if text was found; otherwise, <see langword="false"/>
        /// </returns>
        public override bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            ISearchable searchable = this.currentProvider as ISearchable;
            return searchable != null && searchable.Search(searchText, caseSensitive, direction);
        }
        #endregion
    }
}
