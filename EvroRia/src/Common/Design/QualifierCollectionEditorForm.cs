/*
 * The form edits a working QualifierCollection built from the one passed in. The constructor seeds
 * a tree editor's checked nodes from it and fills a list view with one row per qualifier. Checking
 * in the tree, deleting a list row and uncheck-all each rebuild the working collection, and all
 * but the row delete also rebuild the list. The caller reads the result through
 * QualifierCollection once the dialog closes.
 */
#region Using Directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Collections;
using EvroRia.Windows.Forms;

#endregion

namespace EvroRia.Common.Design
{
    public partial class QualifierCollectionEditorForm : Form
    {
        /// <summary>
        /// Mirrors the tree editor's checked nodes; the list view is drawn from it.
        /// </summary>
        private readonly QualifierCollection qualifierCollection;

        public QualifierCollection QualifierCollection
        {
            get { return qualifierCollection; }
        }

        public QualifierCollectionEditorForm(QualifierTreeItem baseTree,
            QualifierCollection qualifierCollection)
        {
            Font = System.Drawing.SystemFonts.MessageBoxFont;

            // Edits go into this new collection, never through the caller's reference.
            this.qualifierCollection = new QualifierCollection(qualifierCollection);

            InitializeComponent();

            this.qualifierEditorCommon.SetBaseTree(baseTree);
            // The tree gets a new Collection over an array snapshot, so later edits to the working
            // collection don't reach the tree on their own.
            this.qualifierEditorCommon.CheckedNodes = new Collection<Qualifier>(this.qualifierCollection.ToArray());
            this.qualifierEditorCommon.CheckedChanged += OnCheckedChanged;
            // A close request from the editor ends the dialog as OK, like the OK button.
            this.qualifierEditorCommon.DialogCloseRequested +=
                (c, d) => { DialogResult = DialogResult.OK; };

            this.listViewExSelection.AfterItemDelete += listViewExSelection_AfterItemDelete;

            // CheckedChanged is subscribed only after CheckedNodes is seeded, so the first fill of
            // the list is done here.
            UpdateSelections();
        }

        private void listViewExSelection_AfterItemDelete(object sender, ListViewExEditEventArgs e)
        {
            IList<Qualifier> modified = new List<Qualifier>(this.qualifierEditorCommon.CheckedNodes);
            // The deleted row's text is matched to a qualifier by name and the first match is
            // dropped; if none matches, Remove(null) leaves the list unchanged.
            modified.Remove(modified.FirstOrDefault(q => q.Name == e.ValueAsText));
            this.qualifierEditorCommon.CheckedNodes = modified;

            SetQualifierCollectionToCheckedNodes();
        }

        private void SetQualifierCollectionToCheckedNodes()
        {
            // Cleared and refilled so its order follows the tree's checked nodes.
            qualifierCollection.Clear();
            qualifierCollection.AddRange(qualifierEditorCommon.CheckedNodes);
        }

        private void OnCheckedChanged(object sender, System.EventArgs e)
        {
            SetQualifierCollectionToCheckedNodes();
            UpdateSelections();
        }

        private void UpdateSelections()
        {
            // Sorting and redraw are held while rows are cleared and re-added, then released in
            // reverse order.
            this.listViewExSelection.LockSorting();
            this.listViewExSelection.BeginUpdate();
            this.listViewExSelection.Items.Clear();

            foreach (Qualifier qualifier in qualifierCollection)
            {
                // Row columns are name, Ecu and Type, in the order of the three column headers.
                ListViewExGroupItem item = new ListViewExGroupItem(qualifier.Name);
                item.SubItems.Add(qualifier.Ecu);
                item.SubItems.Add(qualifier.Type.ToString());

                this.listViewExSelection.Items.Add(item);
            }

            this.listViewExSelection.EndUpdate();
            this.listViewExSelection.UnlockSorting();
        }

        private void uncheckAllButton_Click(object sender, System.EventArgs e)
        {
            // Cleared first so the tree receives an empty snapshot and every node is unchecked.
            this.qualifierCollection.Clear();
            this.qualifierEditorCommon.CheckedNodes =
                new Collection<Qualifier>(this.qualifierCollection.ToArray());

            UpdateSelections();
        }
    }
}
