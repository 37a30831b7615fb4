/*
 * Lets the user pick a symptom on a troubleshooting wizard page and passes the chosen symptom
 * groups to the wizard. When the page becomes active it hooks the wizard's Back and Next buttons.
 * It then rebuilds the list by asking every provider for symptom groups on the wizard's equipment,
 * merging groups that share an identifier into one row whose Tag holds them all.
 * UpdatePageContents uses device state, the channelsListChanged flag and the current selection to
 * decide whether to reset the wizard or which buttons to offer. Next stores the selected row's
 * groups in Wizard.Groups and moves to the procedure step; edit and search commands go to the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Interfaces;
using System.ComponentModel;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Wizard page for choosing symptoms for troubleshooting
    /// </summary>
    internal partial class ChooseSymptomPage : TroubleshootingWizardPageBase, ISupportEdit
    {
        // default constructor needed for Designer to work
        private ChooseSymptomPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Private use only
        /// </summary>
        public ChooseSymptomPage(ITroubleshootingWizard wizard)
            : base(wizard)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button handlers are attached here and detached in OnSetInactive, so Back and Next
        /// drive this page only while it is shown.
        /// </summary>
        protected override void OnSetActive()
        {
            Wizard.Controls.Back += new EventHandler(OnBack);
            Wizard.Controls.Next += new EventHandler(OnNext);

            // Makes the single name column fill the list's visible width.
            this.nameColumn.Width = this.listSymptoms.ClientSize.Width;
            UpdateSymptomList();

            // UpdateSymptomList has already ended with UpdatePageContents(false); this second call
            // passes true, so a busy device resets the wizard even if IsActive is not yet true.
            UpdatePageContents(true);
        }

        private void UpdateSymptomList()
        {
            listSymptoms.Items.Clear();

            // With no busy or online devices the list stays empty, so no row can be selected and
            // only Back is offered.
            if (HasBusyDevices || HasOnlineDevices)
            {
                // Keyed by group Identifier. For example, if two providers each return a group
                // with identifier "x", both groups go into one list and produce a single row.
                Dictionary<string, List<ITroubleshootingGroup>> symptomGroups = new Dictionary<string, List<ITroubleshootingGroup>>();

                foreach (ITroubleshootingProvider provider in Wizard.Providers)
                {
                    AddGroups(provider, TroubleshootingTask.Symptom, symptomGroups);
                }

                foreach (List<ITroubleshootingGroup> groups in symptomGroups.Values)
                {
                    // The row shows the first group's name. Every list holds at least one group,
                    // because AddGroups creates a list only when it is about to add a group to it.
                    ListViewExGroupItem item = new ListViewExGroupItem(groups[0].Name);
                    item.Tag = groups;
                    listSymptoms.Items.Add(item);
                }
            }

            UpdatePageContents(false);
        }

        private void AddGroups(ITroubleshootingProvider provider, TroubleshootingTask task,
            Dictionary<string, List<ITroubleshootingGroup>> symptomGroups)
        {
            IEnumerable<ITroubleshootingGroup> groups =
                provider.GetGroups(task, Wizard.Equipment);

            foreach (ITroubleshootingGroup group in groups)
            {
                if (!symptomGroups.ContainsKey(group.Identifier))
                {
                    symptomGroups[group.Identifier] = new List<ITroubleshootingGroup>();
                }
                symptomGroups[group.Identifier].Add(group);
            }
        }

        protected override void OnActiveChannelsChanged()
        {
            this.UpdateSymptomList();
        }

        /// <summary>
        /// Set when the channel list changes. UpdatePageContents resets the wizard and clears the
        /// flag the next time it runs while the page is active.
        /// </summary>
        bool channelsListChanged;
        protected override void OnActiveChannelsListChanged()
        {
            channelsListChanged = true;
            this.UpdateSymptomList();
        }

        protected override void OnSetInactive()
        {
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal.
            Wizard.Controls.Back -= new EventHandler(OnBack);
            Wizard.Controls.Next -= new EventHandler(OnNext);
        }

        /// <summary>
        /// Does nothing when no row carries a group list, so the page stays where it is.
        /// </summary>
        private void OnNext(object sender, EventArgs e)
        {
            IList<ITroubleshootingGroup> groups = GetCurrentGroups();
            if (groups != null)
            {
                Wizard.Groups = groups;
                Wizard.SetActivePage(TroubleshootingStep.ChooseProcedure);
            }
        }

        private void OnBack(object sender, EventArgs e)
        {
            if (Wizard.UserSelectedEquipment)
            {
                Wizard.SetActivePage(TroubleshootingStep.ChooseEquipment);
            }
            else
            {
                Wizard.SetActivePage(TroubleshootingStep.ChooseType);
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePageContents(false);
        }

        private void UpdatePageContents(bool ignoreActiveState)
        {
            // && binds tighter than ||, so this resets when a device is busy and the page is
            // active (or ignoreActiveState is true), or when the page is active and the channel
            // list has changed.
            if ((ignoreActiveState || IsActive) && HasBusyDevices || 
                IsActive && channelsListChanged)
            {
                // happens when troubleshooter running
                //     or when channel list is changed
                if (channelsListChanged)
                {
                    channelsListChanged = false;
                }

                Wizard.ResetWizard();
            }
            else if (GetCurrentGroups() != null)
            {
                Wizard.Controls.SetControls(TroubleshootingControlMode.Wizard,
                    TroubleshootingButtons.Back | TroubleshootingButtons.Next);
            }
            else
            {
                Wizard.Controls.SetControls(TroubleshootingControlMode.Wizard,
                    TroubleshootingButtons.Back);
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when the first selected row's Tag is not a
        /// group list.
        /// </summary>
        private IList<ITroubleshootingGroup> GetCurrentGroups()
        {
            IList<ITroubleshootingGroup> groups = null;
            if (listSymptoms.SelectedItems.Count > 0)
                groups = listSymptoms.SelectedItems[0].Tag as IList<ITroubleshootingGroup>;
            return groups;
        }

        #region ISupportEdit Members

        /// <summary>
        /// The edit and search members all forward to listSymptoms, so their availability follows
        /// that list's own rules.
        /// </summary>
        public bool CanCopy
        {
            get { return listSymptoms.CanCopy; }
        }

        public bool CanCut
        {
            get { return listSymptoms.CanCut; }
        }

        public bool CanPaste
        {
            get { return listSymptoms.CanPaste; }
        }

        public bool CanDelete
        {
            get { return listSymptoms.CanDelete; }
        }

        public bool CanSelectAll
        {
            get { return listSymptoms.CanSelectAll; }
        }

        public bool CanUndo
        {
            get { return listSymptoms.CanUndo; }
        }

        public void Copy()
        {
            listSymptoms.Copy();
        }

        public void Cut()
        {
            listSymptoms.Cut();
        }

        public void Paste()
        {
            listSymptoms.Paste();
        }

        public void Delete()
        {
            listSymptoms.Delete();
        }

        public void SelectAll()
        {
            listSymptoms.SelectAll();
        }

        public void Undo()
        {
            listSymptoms.Undo();
        }

        public override bool CanSearch
        {
            get { return listSymptoms.CanSearch; }
        }

        public override bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return listSymptoms.Search(searchText, caseSensitive, direction);
        }

        #endregion
    }
}
