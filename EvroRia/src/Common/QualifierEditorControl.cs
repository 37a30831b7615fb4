/*
 * A user control that shows a qualifier tree taken from a base tree, narrowed by the search box
 * text, and keeps the set of checked qualifiers in its own list, separate from the tree nodes.
 * Rebuilds are lazy. MarkListDirty sets a flag, and BuildList is later posted through BeginInvoke
 * from MarkListDirty, OnPaint, OnHandleCreated or SelectItem, so several changes collapse into one
 * rebuild. One qualifier can appear under several nodes, and a map from each qualifier to its
 * nodes keeps their check marks in step. SetBaseTree must be called before the first rebuild runs,
 * or BuildList throws.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using EvroRia.Collections;

namespace EvroRia.Common
{
    public partial class QualifierEditorControl : UserControl
    {
        /// <summary>
        /// Argument-free callback used to post BuildList and selection work onto the control's
        /// message queue.
        /// </summary>
        private delegate void VoidArgsDelegate();
        public event EventHandler SelectionChanged = null;
        public event EventHandler CheckedChanged = null;
        public event EventHandler DialogCloseRequested = null;

        /// <summary>
        /// True while BuildList runs. The check handlers test it, so check marks set during a
        /// rebuild neither change checkedNodes nor raise CheckedChanged.
        /// </summary>
        private bool listBuilding = false;
        /// <summary>
        /// Set when the tree no longer matches the base tree, the search text or checkedNodes, and
        /// cleared as BuildList starts.
        /// </summary>
        private bool listDirty = false;
        /// <summary>
        /// Holds the checked qualifiers. It outlives each rebuild and is applied again to the new
        /// nodes.
        /// </summary>
        private List<Qualifier> checkedNodes = new List<Qualifier>();
        /// <summary>
        /// Rebuilt on every BuildList. It maps each qualifier to every node that shows it, which
        /// lets duplicates be checked together and lets SelectItem find a node.
        /// </summary>
        private Dictionary<Qualifier, List<TreeNode>> qualifierReferences = 
            new Dictionary<Qualifier, List<TreeNode>>();
        private QualifierTreeItem baseTree = null;
        /// <summary>
        /// Guards against re-entry, because setting Checked on the duplicate nodes in
        /// tree_BeforeCheck raises BeforeCheck again for each of them.
        /// </summary>
        private bool checkingDuplicates = false;
        /// <summary>
        /// Hit-test result of the latest MouseDown, read by the click and double-click handlers.
        /// </summary>
        private TreeViewHitTestInfo hitWhere = null;

        public QualifierEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter returns a read-only view. The setter copies the given sequence and schedules
        /// a rebuild so the tree's check marks match it; the designer does not serialize this
        /// property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Qualifier> CheckedNodes
        {
            get { return checkedNodes.AsReadOnly(); }
            set { checkedNodes = new List<Qualifier>(value); MarkListDirty(); }
        }

        public bool CheckBoxes
        {
            get { return tree.CheckBoxes; }
            set { tree.CheckBoxes = value; }
        }

        /// <summary>
        /// Null when nothing is selected or when the selected node is a grouping node, whose Tag is
        /// null.
        /// </summary>
        public Qualifier? SelectedItem
        {
            get
            {
                return (tree.SelectedNode != null && 
                        tree.SelectedNode.Tag is Qualifier) ? 
                    (Qualifier?)tree.SelectedNode.Tag : null;
            }
        }

        /// <summary>
        /// Only the first call after a rebuild does any work, so a burst of changes posts a single
        /// rebuild. Invalidate also leads to OnPaint, which posts BuildList while the flag stays
        /// set.
        /// </summary>
        private void MarkListDirty()
        {
            if (listDirty == false)
            {
                listDirty = true;
                Invalidate();
                // Mono doesn't paint the control under its children: the rebuild is posted too.
                if (IsHandleCreated) BeginInvoke(new VoidArgsDelegate(BuildList));
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Runs the rebuild that was requested before the handle existed.
            if (listDirty) BeginInvoke(new VoidArgsDelegate(BuildList));
        }

        /// <summary>
        /// May be called only once with a non-null tree. It schedules the first build.
        /// </summary>
        public void SetBaseTree(QualifierTreeItem baseTree)
        {
            if (baseTree == null)
            {
                throw new ArgumentNullException("baseTree");
            }
            if (this.baseTree != null)
            {
                throw new InvalidOperationException("Can only call SetBaseTree once");
            }
            this.baseTree = baseTree;
            MarkListDirty();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (listDirty)
            {
                // Every paint while the list is dirty posts another rebuild. The flag check in
                // BuildList turns the extra ones into no-ops.
                BeginInvoke(new VoidArgsDelegate(BuildList));
            }
        }

        private void BuildList()
        {
            if (baseTree == null)
            {
                throw new InvalidOperationException("BaseTree not set");
            }
            // Runs only when the list is dirty and not already being built, so queued duplicate
            // calls do nothing.
            if (listBuilding == false && listDirty)
            {
                listBuilding = true;
                // The flag is cleared before building. A MarkListDirty call made during the build
                // therefore sets it again, and the rebuild it posts runs afterwards.
                listDirty = false;
                Cursor.Current = Cursors.WaitCursor;

                using (var manager = new UpdateManager(tree, pictureBoxTree))
                {
                    tree.BeginUpdate();
                    tree.Nodes.Clear();
                    // The nodes and the reference map are cleared together so the map never points
                    // at nodes that have been thrown away.
                    qualifierReferences.Clear();
                    // At each level, leaf children come before non-leaf children.
                    AddChildNodes(baseTree.LeafChildren, tree.Nodes, searchBox.Text);
                    AddChildNodes(baseTree.NonLeafChildren, tree.Nodes, searchBox.Text);

                    if (searchBox.Text.Length > 0)
                    {
                        qualifierColumn.Text = "Search Results";
                        if (tree.Nodes.Count > 0)
                        {
                            // With a search active, every node that matched is expanded so the
                            // results can be seen.
                            tree.ExpandAll();
                        }
                    }
                    else
                    {
                        qualifierColumn.Text = "Available Devices and Qualifiers";
                    }

                    // Update check state of nodes on tree (does not send event)
                    foreach (Qualifier qualifier in checkedNodes)
                    {
                        List<TreeNode> nodes;
                        // A checked qualifier that the filter hides has no entry here. It stays in
                        // checkedNodes but shows no check mark.
                        if (qualifierReferences.TryGetValue(qualifier, out nodes))
                        {
                            foreach (TreeNode node in nodes)
                            {
                                node.Checked = true;
                            }
                        }
                    }

                    tree.EndUpdate();
                } // using

                Cursor.Current = Cursors.Default;
                listBuilding = false;
            }
        }

        /// <summary>
        /// Returns a node, or null. A grouping item (Qualifier null) is always searched, but it is
        /// kept only if at least one child survived. A qualifier item is kept when the filter is
        /// empty or its name matches the filter by containment. Example: with the filter "Temp", a
        /// group holding "TempA" and "Flow" gives a group node with one child, and a group holding
        /// only "Flow" gives null.
        /// </summary>
        private TreeNode CreateTreeNode(QualifierTreeItem treeItem,
            string filter)
        {
            TreeNode node = null;

            if (treeItem.Qualifier == null ||
                String.IsNullOrEmpty(filter) ||
                StringFilter.Match(treeItem.Name, filter, MatchMode.Contains))
            {
                node = new TreeNode(treeItem.Name);
                node.Tag = treeItem.Qualifier;
                if (treeItem.Qualifier == null)
                {
                    AddChildNodes(treeItem.LeafChildren, node.Nodes, filter);
                    AddChildNodes(treeItem.NonLeafChildren, node.Nodes, filter);
                    node = (node.Nodes.Count == 0) ? null : node;
                }
                else
                {
                    // Records this node so that copies of the same qualifier in other branches can
                    // be found.
                    AddQualifierReference(treeItem.Qualifier.Value, node);
                }
            }
            if (treeItem.Qualifier == null && node != null && node.Nodes.Count <= 0)
                return null;
            return node;
        }

        /// <summary>
        /// Adds the child nodes in the order the items are enumerated and skips any item that
        /// yields null.
        /// </summary>
        private void AddChildNodes(IEnumerable<QualifierTreeItem> itemsToAdd,
            TreeNodeCollection treeNodeDestination, string filter)
        {
            foreach (QualifierTreeItem child in itemsToAdd)
            {
                TreeNode node = CreateTreeNode(child, filter);
                if (node != null)
                {
                    treeNodeDestination.Add(node);
                }
            }
        }

        private void AddQualifierReference(Qualifier qualifier, TreeNode node)
        {
            List<TreeNode> nodes;
            // A qualifier seen for the first time gets a new node list.
            if (qualifierReferences.TryGetValue(qualifier, out nodes) == false)
            {
                nodes = new List<TreeNode>();
                qualifierReferences.Add(qualifier, nodes);
            }
            nodes.Add(node);
        }

        private void searchTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer makes each pause in typing cause one rebuild. Created keeps a
            // control that has not been created yet from scheduling one.
            searchTimer.Stop();
            if (Created)
            {
                MarkListDirty();
            }
        }

        /// <summary>
        /// Restarting the timer on each change delays the rebuild until 1000 ms after the last
        /// keystroke, the interval set in InitializeComponent.
        /// </summary>
        private void searchBox_TextChanged(object sender, EventArgs e)
        {
            if (searchTimer.Enabled)
            {
                searchTimer.Stop();
            }
            searchTimer.Start();
        }

        /// <summary>
        /// Runs before the clicked node's state flips, so clickedNode.Checked still holds the old
        /// value and each duplicate is given the new one. Example: clicking an unchecked node sets
        /// its duplicates to true. Each duplicate's own AfterCheck then updates checkedNodes, and
        /// the Contains tests there keep the list from gaining a qualifier twice.
        /// </summary>
        private void tree_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (checkingDuplicates == false && listBuilding == false)
            {
                checkingDuplicates = true;
                TreeNode clickedNode = e.Node;
                if (clickedNode != null && clickedNode.Tag is Qualifier)
                {
                    Qualifier qualifier = (Qualifier)clickedNode.Tag;
                    List<TreeNode> nodes;
                    if (qualifierReferences.TryGetValue(qualifier, out nodes))
                    {
                        foreach (TreeNode node in nodes)
                        {
                            if (clickedNode != node)
                            {
                                node.Checked = !clickedNode.Checked;
                            }
                        }
                    }
                }
                checkingDuplicates = false;
            }
        }

        /// <summary>
        /// Keeps checkedNodes in step with the node's state. CheckedChanged is raised for every
        /// node whose state changes, grouping nodes included, so one click on a duplicated
        /// qualifier raises it once per copy.
        /// </summary>
        private void tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (listBuilding == false)
            {
                TreeNode node = e.Node;
                if (node != null)
                {
                    if (node.Tag is Qualifier)
                    {
                        Qualifier qualifier = (Qualifier)node.Tag;
                        if (node.Checked)
                        {
                            if (checkedNodes.Contains(qualifier) == false)
                            {
                                checkedNodes.Add(qualifier);
                            }
                        }
                        else
                        {
                            if (checkedNodes.Contains(qualifier))
                            {
                                checkedNodes.Remove(qualifier);
                            }
                        }
                    }
                    if (CheckedChanged != null)
                    {
                        CheckedChanged(this, new EventArgs());
                    }
                }
            }
        }

        private void tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        private void tree_MouseDown(object sender, MouseEventArgs e)
        {
            // The hit test is taken at mouse press because the click handlers need to know where
            // the press landed.
            hitWhere = tree.HitTest(e.Location);
        }

        private void tree_MouseClick(object sender, MouseEventArgs e)
        {
            // Acts only on a qualifier node, and only when checkboxes are shown and the press
            // landed on the state image.
            if (CheckBoxes && hitWhere.Node != null && hitWhere.Node.Tag is Qualifier)
            {
                if ((hitWhere.Location & TreeViewHitTestLocations.StateImage) != 0) // On a checkbox
                {
                    hitWhere.Node.Checked = !hitWhere.Node.Checked;
                }
            }
        }

        private void tree_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click on the icon, label or checkbox of a qualifier node posts
            // SelectAndClose, so it runs after the current mouse handling has returned.
            if (hitWhere.Node != null && (hitWhere.Location &
                (TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label | TreeViewHitTestLocations.StateImage)) != 0)
            {
                if (hitWhere.Node.Tag is Qualifier)
                {
                    BeginInvoke(new VoidArgsDelegate(delegate() { SelectAndClose(hitWhere.Node); }));
                }
            }
        }

        /// <summary>
        /// Clears the checked nodes and adds the selected node's qualifier as the only
        /// checked node.
        /// </summary>
        /// <exception cref="InvalidCastException">Node's tag is not a qualifier</exception>
        private void SelectAndClose(TreeNode node)
        {
            tree.SelectedNode = node;

            // we always clear the list and only add this one to avoid having a selected
            // node that isn't checked in the CheckedNodes list
            checkedNodes.Clear();
            checkedNodes.Add((Qualifier)node.Tag);

            if (CheckedChanged != null)
            {
                CheckedChanged(this, new EventArgs());
            }

            // A rebuild is needed so the check marks on other nodes are cleared to match the
            // single remaining checked qualifier.
            MarkListDirty();

            if (DialogCloseRequested != null)
            {
                DialogCloseRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Selects the given qualifier in the dialog
        /// </summary>
        /// <param name="qualifier">Qualifier to select</param>
        public void SelectItem(Qualifier qualifier)
        {
            // Selects and scrolls to the first node that shows the qualifier. If the qualifier is
            // unknown or hidden by the filter, nothing happens.
            VoidArgsDelegate d = new VoidArgsDelegate(delegate()
            {
                List<TreeNode> nodes;
                if (qualifierReferences.TryGetValue(qualifier, out nodes) && nodes.Count > 0)
                {
                    tree.SelectedNode = nodes[0];
                    nodes[0].EnsureVisible();
                }
            });
            
            // While a build is running, the selection is queued so it runs after the build has
            // filled the reference map.
            if (listBuilding == true)
            {
                BeginInvoke(d);
            }
            else if (listDirty == true)
            {
                // Queue order makes the rebuild run before the selection looks up the new nodes.
                BeginInvoke(new VoidArgsDelegate(BuildList));
                BeginInvoke(d);
            }
            else
            {
                d();
            }
        }
    }
}
