/*
 * Shows a modal dialog listing the help collections of the given troubleshooting providers and
 * returns a view for the one the user picks. Show creates the form, and OnLoad fills the list with
 * one row per collection, tagged with that collection, then selects the first row. The View button
 * is enabled only while a row tagged with a collection is selected. Activating a row closes the
 * dialog with OK, just as View does. On OK the selected collection's GetView result is returned;
 * otherwise Show returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EvroRia.Help;
using EvroRia.Interfaces;
using System.ComponentModel;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    public sealed partial class SelectCollectionForm : Form
    {
        /// <summary>
        /// Read once, in BuildList, when the form loads.
        /// </summary>
        readonly IList<ITroubleshootingProvider> providers;

        private SelectCollectionForm(IList<ITroubleshootingProvider> providers)
        {
            this.providers = providers;
            // show dialog in System font to match SelectChannelForm
            this.Font = System.Drawing.SystemFonts.MessageBoxFont;

            InitializeComponent();
        }

        #region Use Cases

        /// <summary>
        /// Returns null if the dialog is cancelled or if no collection is selected when it closes.
        /// </summary>
        internal static Form Show(IList<ITroubleshootingProvider> providers)
        {
            Form view = null;
            SelectCollectionForm form = new SelectCollectionForm(providers);
            if (form.ShowDialog() == DialogResult.OK)
            {
                IHelpLibrary selected = form.GetSelectedCollection();
                if (selected != null)
                {
                    view = selected.GetView();
                }
            }
            return view;
        }

        #endregion Use Cases

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            BuildList();
            // The list is filled before base.OnLoad raises the Load event.
            base.OnLoad(e);
        }

        #endregion Overrides

        #region Indications

        /// <summary>
        /// Also requires the Tag to be an IHelpLibrary, so a selected row without one leaves View
        /// disabled.
        /// </summary>
        private bool CanView
        {
            get { return listGuides.SelectedItems.Count > 0 && listGuides.SelectedItems[0].Tag is IHelpLibrary; }
        }

        #endregion

        #region Utility Functions

        private IHelpLibrary GetSelectedCollection()
        {
            IHelpLibrary collection = null;
            if (listGuides.SelectedItems.Count > 0)
            {
                collection = listGuides.SelectedItems[0].Tag as IHelpLibrary;
            }

            return collection;
        }

        #endregion Utility Functions

        #region Helper Functions

        private void BuildList()
        {
            foreach (ITroubleshootingProvider provider in providers)
            {
                IList<IHelpLibrary> collections = provider.GetCollections();
                foreach (IHelpLibrary collection in collections)
                {
                    ListViewExGroupItem item =
                        new ListViewExGroupItem(collection.Name);
                    item.SubItems.Add(collection.Description);
                    // The language column shows the provider's language, so all collections from
                    // one provider show the same language.
                    item.SubItems.Add(provider.Language.DisplayName);
                    item.Tag = collection;
                    listGuides.Items.Add(item);
                }
            }
            // initialize selected item to first item
            if (listGuides.Items.Count > 0)
                listGuides.Items[0].Selected = true;
        }

        #endregion Helper Functions

        #region Controller Code

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            buttonView.Enabled = CanView;
        }

        /// <summary>
        /// Closes with OK directly, without checking CanView; Show then gets null from
        /// GetSelectedCollection if the row has no collection.
        /// </summary>
        private void OnItemActivate(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        #region Help support

        private void OnHelpButtonClicked(object sender, CancelEventArgs e)
        {
            // Cancelling stops the form from entering standard context-help mode; the help link is
            // shown instead.
            e.Cancel = true;
            Link.ShowTarget(Link.AvailableLinks.GetLinkOrEmpty("Form_SelectCollectionForm"));
        }

        #endregion Help support
    }
}
