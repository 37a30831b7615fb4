using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /**
     * \class ChooseFaultPage
     * \ingroup CommonUserControlsTS
     * \brief Class of Choose Fault Page.
     */
    internal class ChooseFaultPage : TroubleshootingWizardPageBase, ISupportEdit
    {
        #region Instance Variables

        /// <summary>
        /// Stays null unless designer components are added; Dispose checks for that.
        /// </summary>
        private IContainer     components   = null;
        private FaultList      faultDisplay;
        private Panel          panelFaults;

        #endregion // Instance Variables 

        #region Construction
        /**
         * \fn ChooseFaultPage
         * \brief Default constructor.
         * \note Should not be called.
         */
        private ChooseFaultPage()
        {
            // Only the designer layout runs here; no wizard is passed to the base, so this page
            // has no wizard to raise Back or Next.
            InitializeComponent();
        }

        /**
         * \fn ChooseFaultPage
         * \brief Constructor which creates the ChooseFaultPage.
         * \param wizard Reference to the troubleshooting view.
         */
        public ChooseFaultPage(ITroubleshootingWizard wizard) : base(wizard)
        {
            InitializeComponent();
        }
        #endregion Construction

        #region Methods

        /**
         * \fn OnSetActive
         * \brief Called when the page becomes active.
         * Registers for the events.
         * Refreshes the data.
         * Updates the page and resets the controls.
         * \note none
         * \return void.
         */
        protected override void OnSetActive()
        {
            // Handlers are attached on each activation and detached in OnSetInactive, so Back and
            // Next on the shared wizard controls reach this page only while it is active.
            // Activating again without the matching deactivation would attach them twice and run
            // each action twice.
            Wizard.Controls.Back += new EventHandler(OnBack);
            Wizard.Controls.Next += new EventHandler(OnNext);
            // The list is refreshed before UpdatePageContents so the button choice reads the
            // selected troubleshooting type from current data.
            faultDisplay.RefreshTroubleshootingInformation();
            // True forces the device check whatever IsActive reports at this point.
            UpdatePageContents(true);
        }

        /**
         * \fn OnSetInactive
         * \brief Called when the page is no longer active.
         * Unregisters for the events.
         * \return void.
         * \note none
         */
        protected override void OnSetInactive()
        {
            Wizard.Controls.Back -= OnBack;
            Wizard.Controls.Next -= OnNext;
        }

        /**
         * \fn OnNext
         * \brief Handles the Next event.
         * Passes the selected fault code to the troubleshooting view and moves to the first choice.
         * \param sender Object which called the event.
         * \param e Associated event arguments.
         * \return void.
         * \note none.
         */
        private void OnNext (object sender, EventArgs e)
        {
            // A null selection throws InvalidOperationException before anything is stored, so the
            // wizard never goes on with no code.
            if (faultDisplay.SelectedFaultCode == null)
            {
                throw new InvalidOperationException("Should never get here with an invalid selection");
            }

            ((TroubleshootingView)Wizard).CodeToTroubleshoot = faultDisplay.SelectedFaultCode;
            // Runs only after CodeToTroubleshoot is set; swapping the two lines would activate the
            // first choice before the wizard holds the newly selected code.
            TroubleshootingView.SetFirstChoiceActive(Wizard);
        }

        /**
         * \fn OnBack
         * \brief Handles the Back event.
         * Resets the wizard.
         * \param sender The sender.
         * \param e Associated event arguments.
         * \return void.
         * \note none.
         */
        private void OnBack(object sender, EventArgs e)
        {
            // Back restarts the whole wizard rather than stepping to a previous page.
            Wizard.ResetWizard();
        }

        /**
         * \fn OnSelectedIndexChanged
         * \brief Handles the SelectedIndexChanged event.
         * \param sender Object which called the event.
         * \param e Associated event arguments.
         * \return void.
         * \note none.
         */
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // False skips the device check while the page is inactive, but the buttons are still
            // set from the new selection.
            UpdatePageContents(false);
        }

        /**
         * \fn UpdatePageContents
         * \brief Update the state of the page contents.
         * \param ignoreActiveState Determines if the content should be checked even if the page
         * is not currently active.
         * \return void.
         * \note none.
         */
        private void UpdatePageContents(bool ignoreActiveState)
        {
            // If not active then do not need to take any action;
            if ((ignoreActiveState == true) || (IsActive == true))
            {
                // The wizard resets only when there are neither online nor busy devices; a busy
                // device alone keeps the page.
                if ((HasOnlineDevices == false) && (HasBusyDevices == false))
                {
                    // Should never get here but if the user has removed devices
                    // during the troubleshooting session just move back to the start page.
                    Wizard.ResetWizard();
                    // Returning here leaves the button state as ResetWizard set it, instead of
                    // setting buttons for a page that has just been left.
                    return;
                }
            }
            // With no fault selected only the Back button is offered.
            if (faultDisplay.SelectedFaultCode == null)
            {
                Wizard.Controls.SetControls(TroubleshootingControlMode.NextReset, TroubleshootingButtons.Both & ~TroubleshootingButtons.Next);
                return;
            }
            // For computed statistics only the Next button is offered.
            if (faultDisplay.SelectedTroubleshootingType == TroubleshootingType.ComputedStats)
            {
                // For ComputedStats only Next is offered.
                Wizard.Controls.SetControls(TroubleshootingControlMode.NextReset, TroubleshootingButtons.Next);
                return;
            }
            
            // Every other type gets both buttons.
            Wizard.Controls.SetControls(TroubleshootingControlMode.NextReset, TroubleshootingButtons.Both);
        }

        #endregion // Methods

        #region Properties
        #region Edit
        /** 
         * \fn CanCopy
         * \brief Determines whether copy can be performed.
         * \note none.
         * \return True if copy can occur, else false.
         */
        public Boolean CanCopy
        {
            // Each edit member forwards to the fault list, so what is allowed always follows the
            // list's own state.
            get { return faultDisplay.CanCopy; }
        }

        /**
         * \fn CanCut
         * \brief Determines whether cut can be performed.
         * \note none.
         * \return True if cut can occur, else false.
         */
        public Boolean CanCut
        {
            get { return faultDisplay.CanCut; }
        }

        /**
         * \fn CanPaste
         * \brief Determines whether paste can be performed.
         * \note none.
         * \return True if paste can occur, else false.
         */
        public Boolean CanPaste
        {
            get { return faultDisplay.CanPaste; }
        }

        /**
         * \fn CanDelete
         * \brief Determines whether delete can be performed.
         * \note none.
         * \return True if delete can occur, else false.
         */
        public Boolean CanDelete
        {
            get { return faultDisplay.CanDelete; }
        }

        /**
         * \fn CanSelectAll
         * \brief Determines whether select all can be performed.
         * \note none.
         * \return True if select all can occur, else false.
         */
        public Boolean CanSelectAll
        {
            get { return faultDisplay.CanSelectAll; }
        }

        /**
         * \fn CanUndo
         * \brief Determines whether undo can be performed.
         * \note none.
         * \return True if undo can occur, else false.
         */
        public Boolean CanUndo
        {
            get { return faultDisplay.CanUndo; }
        }

        /**
         * \fn Copy
         * \brief Perform copy.
         * \return void.
         * \note none.
         */
        public void Copy()
        {
            faultDisplay.Copy ();
        }

        /**
         * \fn Cut
         * \brief Perform cut.
         * \return void.
         * \note none.
         */
        public void Cut()
        {
            faultDisplay.Cut ();
        }

        /**
         * \fn Paste
         * \brief Perform paste.
         * \return void.
         * \note none.
         */
        public void Paste()
        {
            faultDisplay.Paste ();
        }

        /**
         * \fn Delete
         * \brief Perform delete.
         * \return void.
         * \note none.
         */
        public void Delete() 
        {
            faultDisplay.Delete ();
        }

        /**
         * \fn SelectAll
         * \brief Perform select all.
         * \return void.
         * \note none.
         */
        public void SelectAll() 
        {
            faultDisplay.SelectAll ();
        }

        /**
         * \fn Undo
         * \brief Perform undo.
         * \return void.
         * \note none.
         */
        public void Undo() 
        {
            faultDisplay.Undo ();
        }
        #endregion Edit

        #region Search
        /** 
         * \Property CanSearch
         * \brief Determines whether a search can be performed.
         * \return True if CanSearch can be performed, else false.
         * \note none.
         */
        public override Boolean CanSearch
        {
            get { return faultDisplay.CanSearch; }
        }
        #endregion Search
        #endregion Properties 

        #region Overrides
        /**
         * \fn Search 
         * \brief Performs a search.
         * \param searchText Search text.
         * \param caseSensitive Determines if the case should be matched.
         * \param direction Direction of the search.
         * \return True if found; else, false.
         * \note none.
         */
        public override Boolean Search(String searchText, Boolean caseSensitive, FindMode direction)
        {
            // The fault list's result is returned unchanged.
            return faultDisplay.Search (searchText, caseSensitive, direction);
        }

            
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose, not from a finalizer; the base
            // call still runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Overrides 

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label labelSelect = new System.Windows.Forms.Label();  
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseFaultPage));
            panelFaults = new System.Windows.Forms.Panel();
            faultDisplay = new EvroRia.Common.FaultList();
            panelFaults.SuspendLayout();
            SuspendLayout();
            // 
            // labelSelect
            // 
            resources.ApplyResources(labelSelect, "labelSelect");
            labelSelect.Name = "labelSelect";
            // 
            // panelFaults
            // 
            panelFaults.Controls.Add(faultDisplay);
            panelFaults.Controls.Add(labelSelect);
            resources.ApplyResources(panelFaults, "panelFaults");
            panelFaults.Name = "panelFaults";
            // 
            // faultDisplay
            //
            resources.ApplyResources(faultDisplay, "faultDisplay");
            faultDisplay.Name = "faultDisplay";
            faultDisplay.SelectionChanged += new System.EventHandler(OnSelectedIndexChanged);
            // 
            // ChooseFaultPage
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panelFaults);
            Name = "ChooseFaultPage";
            panelFaults.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion Component Designer generated code 

    }
}
