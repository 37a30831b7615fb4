/*
 * Shows a library of help topics in a window, with a lazily built contents tree beside a topic
 * viewer, back and forward buttons whose drop-downs list recent pages, and print and print-preview
 * commands. A static dictionary keeps one form per library identifier: GetView returns the
 * registered form or builds a new one, the constructor registers it and OnFormClosed unregisters
 * it. Tree nodes are cached by formatted entry path, and each parent's children are added on its
 * first expand. User selections in the tree are cancelled and sent to the viewer as navigation,
 * and the viewer's PageChanged event then selects the matching node and refreshes which buttons
 * are enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using EvroRia.Interfaces;
using System.Linq;
using EvroRia.Collections;
using EvroRia.Help;
using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita {
    internal class DitaLibraryForm : Form {
        public DitaLibraryForm(DitaLibrary library) {
            // The check runs before anything is registered, so a null library leaves no entry in
            // the shared dictionary.
            if (library == null) {
                throw new ArgumentNullException("library", "library must be non-null");
            }
            
            InitializeComponent();
            Icon = Resources.HelpIcon;
            // The library name and description are passed as the format arguments of the title
            // resource, formatted with the current culture.
            Text = string.Format(CultureInfo.CurrentCulture, Resources.LibraryFormTitleFormat, library.Name, library.Description);
            this.library = library;
            // Registering here throws if a form for this library identifier already exists, so
            // open libraries through GetView, which checks first.
            viewers.Add(this.library.Identifier, this);
            // Default to the language for the library
            topicViewer.Language = this.library.Language;
            // A static event keeps a reference to this form until OnFormClosed removes the
            // handler, so the two calls must stay paired.
            PrintHelper.BusyChanged += OnPrintHelperBusyChanged;
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            // Unregister so the next GetView builds a fresh form instead of returning a closed
            // one.
            viewers.Remove(library.Identifier);
            PrintHelper.BusyChanged -= OnPrintHelperBusyChanged;
            base.OnFormClosed(e);
        }

        protected override void OnLoad(EventArgs e) {
            // The designer starts the form Maximized, so Restore falls back to that until the user
            // picks Normal.
            lastWindowState = WindowState;
            BringToFront();
            // Gives the contents tree a quarter of the width, e.g. 300 px of a 1200 px client
            // area.
            splitContainer.SplitterDistance = ClientRectangle.Width / 4;
            // Runs before base.OnLoad, so the tree already holds the root and its first level when
            // Load event handlers run.
            BuildContents();
            base.OnLoad(e);
        }

        protected override void OnLayout(LayoutEventArgs levent) {
            // Remembers only Normal or Maximized, so a minimized window can be restored to its
            // previous state.
            if (lastWindowState != WindowState) {
                switch (WindowState) {
                    case FormWindowState.Normal:
                    case FormWindowState.Maximized:
                        lastWindowState = WindowState;
                        break;
                }
            }

            base.OnLayout(levent);
        }

        /// <summary>
        /// A minimized form goes back to its remembered Normal or Maximized state, and a maximized
        /// one drops to Normal; a Normal form is left unchanged.
        /// </summary>
        private void Restore() {
            if (WindowState == FormWindowState.Minimized) {
                WindowState = lastWindowState;
            } else if (WindowState == FormWindowState.Maximized) {
                WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Returns the existing window for this library, restored if minimized, or a new unshown
        /// one; showing it is left to the caller.
        /// </summary>
        public static Form GetView(DitaLibrary library) {
            // Only a minimized form is restored; a visible form is returned as it is, and a new
            // one is only constructed, which also registers it.
            DitaLibraryForm form = null;

            if (viewers.TryGetValue(library.Identifier, out form)) {
                if (form.WindowState == FormWindowState.Minimized) {
                    form.Restore();
                }
            } else {
                form = new DitaLibraryForm(library);
            }

            return form;
        }

        private void OnPrintHelperBusyChanged(object sender, EventArgs e) {
            UpdateButtons();
        }

        #region Browser window handlers

        /// <summary>
        /// Unchecking the button collapses the tree panel so the viewer takes the full width, and
        /// checking it shows the tree again.
        /// </summary>
        private void OnShowContentsCheckedChanged(object sender, EventArgs e) {
            splitContainer.Panel1Collapsed = !toolStripButtonContents.Checked;
        }

        private void OnBackButtonClick(object sender, EventArgs e) {
            topicViewer.NavigateBack();
        }

        private void OnBackDropDownOpening(object sender, EventArgs e) {
            // Cleared on every opening so the list reflects the current history and items from
            // earlier openings do not pile up.
            toolStripSplitButtonBack.DropDownItems.Clear();
            // Tag is the 1-based position in BackHistory and is used as the step count. The break
            // after the tenth item caps the list at MaxHistoryLength.
            var index = 1;
            
            foreach (var page in topicViewer.BackHistory) {
                var toolItem = toolStripSplitButtonBack.DropDownItems.Add(page.Title);
                toolItem.Tag = index++;

                // With 12 back pages the items are tagged 1 to 10; after the tenth, index becomes
                // 11 and the loop stops.
                if (index > MaxHistoryLength) {
                    break;
                }
            }
        }

        private void OnBackDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // Navigate back by the selected amount
            topicViewer.NavigateBack((int)e.ClickedItem.Tag);
        }

        private void OnForwardButtonClick(object sender, EventArgs e) {
            topicViewer.NavigateForward();
        }

        private void OnForwardDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            topicViewer.NavigateForward((int)e.ClickedItem.Tag);
        }

        private void OnForwardDropDownOpening(object sender, EventArgs e) {
            // Mirrors the back list: cleared on each opening, tagged 1 to MaxHistoryLength, and
            // each tag is the number of steps passed to NavigateForward.
            toolStripSplitButtonForward.DropDownItems.Clear();
            var index = 1;
            foreach (var page in topicViewer.ForwardHistory) {
                var toolItem = toolStripSplitButtonForward.DropDownItems.Add(page.Title);
                toolItem.Tag = index++;

                if (index > MaxHistoryLength) {
                    break;
                }
            }
        }

        private void OnPrintButtonClick(object sender, EventArgs e) {
            // The print button and the Print menu item open the same dialog for the current page.
            PrintHelper.ShowPrintDialog(topicViewer.PageTitle, topicViewer, IncludeInfo.None);
        }

        private void OnPrintTopicClick(object sender, EventArgs e) {
            PrintHelper.ShowPrintDialog(topicViewer.PageTitle, topicViewer, IncludeInfo.None);
        }

        private void OnPrintPreviewTopicClick(object sender, EventArgs e) {
            PrintHelper.ShowPrintPreviewDialog(topicViewer.PageTitle, topicViewer, IncludeInfo.None);
        }

        private void OnViewerPageChanged(object sender, EventArgs e) {
            // Closing under Mono, the form's handle is gone before the viewer's, whose going navigates to blank:
            // a closed form has nothing to update.
            if (!IsHandleCreated) {
                return;
            }

            // Posts the update to run on the UI thread after this handler returns.
            BeginInvoke(new Action(() => {
                var page = topicViewer.CurrentPage;

                if (page != null) {
                    TreeNode node = null;
                    
                    // Only top-level entries can lack a cached node, because nested nodes are
                    // cached when their parent expands.
                    if (!identifierToNode.TryGetValue(page.Identifier, out node)) {
                        // A top-level identifier has no '/' separators, so splitting it gives a
                        // single item.
                        var identifierItems = page.Identifier.Split('/');
                        
                        if (identifierItems.AtLeast(2)) {
                            throw new InvalidOperationException("Hierarchical identifier found for an uncached node. This should not be possible as hierachical identifiers are built when the node is built.");
                        }

                        var hierarchy = library.HierarchyOf(page.Identifier).ToList();
                        if (hierarchy.AtLeast(2)) {
                            // Order matters: expanding each ancestor lets OnTreeViewBeforeExpand
                            // add the child nodes that the next lookup needs. A missing key throws
                            // KeyNotFoundException.
                            foreach (var item in hierarchy) {
                                node = identifierToNode[DitaLibraryEntry.FormatPathAsString(item.Path)];
                                node.Expand();
                            }
                        }
                    }

                    // The node stays null when the lookup missed and the hierarchy had fewer than
                    // two items.
                    if (node != null) {
                        node.EnsureVisible();
                    }
                    
                    // A null node clears the selection. This assignment has Action Unknown, so
                    // OnTreeViewBeforeSelect does not navigate again.
                    treeView.SelectedNode = node;
                }

                // Runs even when the viewer has no current page, so Back, Forward and the print
                // controls still follow the viewer's state.
                UpdateButtons();
            }));
        }

        private void OnTreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e) {
            // A single child with a null Tag is the placeholder from AddNode. It is replaced by
            // real entries on the first expand only.
            if (e.Action == TreeViewAction.Expand && e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null) {
                var entry = e.Node.Tag as ITableOfContentsEntry;

                if (entry != null) {
                    // The wait cursor set through Cursor.Current lasts only until the application
                    // next processes messages.
                    Cursor.Current = Cursors.WaitCursor;
                    // Clearing before adding removes the placeholder; an entry with no child
                    // entries is left with no child nodes.
                    e.Node.Nodes.Clear();
                    foreach (var subEntry in entry.ChildEntries) {
                        AddNode(subEntry, e.Node.Nodes);
                    }
                }
            }
        }

        private void OnTreeViewBeforeSelect(object sender, TreeViewCancelEventArgs e) {
            // User selections are cancelled and turned into navigation. The tree then selects the
            // node from OnViewerPageChanged, keeping it in step with the viewer.
            if (e.Action != TreeViewAction.Unknown) {
                e.Cancel = true;
                // A click on the placeholder node, whose Tag is null, passes null to NavigateTo.
                Cursor.Current = Cursors.WaitCursor;

                var entry = e.Node != null ? e.Node.Tag as ITableOfContentsEntry : null;
                topicViewer.NavigateTo(entry == null ? null : entry.Page);
            }
        }

        #endregion

        #region Treeview help methods
        private void BuildContents() {
            Cursor.Current = Cursors.WaitCursor;
            
            // Runs once; a second root would also throw on duplicate keys in identifierToNode.
            if (treeView.Nodes.Count == 0) {
                // The library itself is the root entry, and expanding it fills the first level
                // through OnTreeViewBeforeExpand.
                var root = AddNode(library, treeView.Nodes);
                root.Expand();
            }
        }

        /// <summary>
        /// Adds one node and, for an entry with children, a single placeholder; deeper levels are
        /// added only when their parent expands.
        /// </summary>
        private TreeNode AddNode(ITableOfContentsEntry entry, TreeNodeCollection targetCollection) {
            if (targetCollection == null) {
                throw new ArgumentNullException("targetCollection", "Cannot add a node to a null collection");
            }
            
            // The entry is kept in Tag so the expand and select handlers can read it back from the
            // node.
            var tocNode = new TreeNode(entry.Title) { Tag = entry };
            // Throws if two entries format to the same path string, so paths must be unique within
            // a library.
            identifierToNode.Add(DitaLibraryEntry.FormatPathAsString(entry.Path), tocNode);
            targetCollection.Add(tocNode);
            
            if (entry.HasChildren) {
                // The null Tag marks this as the lazy-load placeholder that OnTreeViewBeforeExpand
                // looks for.
                var subitem = new TreeNode("<no children>") { ForeColor = System.Drawing.SystemColors.GrayText };
                tocNode.Nodes.Add(subitem);
            }

            return tocNode;
        }
        #endregion

        #region Button enablement
        /// <summary>
        /// Printing needs both an idle print helper and a viewer that can provide HTML for the
        /// current page.
        /// </summary>
        private bool CanPrint { get { return !PrintHelper.Busy && topicViewer.CanProvideHtml; } }
        	
        /// <summary>
        /// Called on every page change and whenever PrintHelper's busy state changes.
        /// </summary>
        private void UpdateButtons() {
            // Back and Forward follow the viewer's history, and the print button and both print
            // menu items share CanPrint.
            toolStripSplitButtonBack.Enabled = topicViewer.CanGoBack;
            toolStripSplitButtonForward.Enabled = topicViewer.CanGoForward;
            toolStripSplitButtonPrint.Enabled = CanPrint;
            printPreviewToolStripMenuItem.Enabled = CanPrint;
            printToolStripMenuItem.Enabled = CanPrint;
        }
        #endregion

        protected override void Dispose(bool disposing) {
            // base.Dispose also disposes the child controls, including the tree and the topic
            // viewer.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Layout is suspended while controls are configured, and sizes, text and docking are
        /// applied from the form's resources. The toolstrip and its separators are locals because
        /// no other code refers to them. Maximized is set here, and OnLoad reads it as the first
        /// remembered window state.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DitaLibraryForm));
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.topicViewer = new EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.DitaTopicViewer();
            System.Windows.Forms.ToolStrip navigationToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButtonBack = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSplitButtonForward = new System.Windows.Forms.ToolStripSplitButton();
            System.Windows.Forms.ToolStripSeparator toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSplitButtonPrint = new System.Windows.Forms.ToolStripSplitButton();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonContents = new System.Windows.Forms.ToolStripButton();
            navigationToolStrip.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // navigationToolStrip
            // 
            navigationToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            navigationToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButtonBack,
            this.toolStripSplitButtonForward,
            toolStripSeparator2,
            this.toolStripSplitButtonPrint,
            toolStripSeparator1,
            this.toolStripButtonContents});
            resources.ApplyResources(navigationToolStrip, "navigationToolStrip");
            navigationToolStrip.Name = "navigationToolStrip";
            navigationToolStrip.Stretch = true;
            // 
            // splitContainer
            // 
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.topicViewer);
            // 
            // treeView
            // 
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.ShowNodeToolTips = true;
            this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnTreeViewBeforeExpand);
            this.treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnTreeViewBeforeSelect);
            // 
            // topicViewer
            // 
            resources.ApplyResources(this.topicViewer, "topicViewer");
            this.topicViewer.Name = "topicViewer";
            this.topicViewer.PageChanged += new System.EventHandler(this.OnViewerPageChanged);
            // 
            // toolStripSplitButtonBack
            // 
            resources.ApplyResources(this.toolStripSplitButtonBack, "toolStripSplitButtonBack");
            this.toolStripSplitButtonBack.Image = global::EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties.Resources.BackImage;
            this.toolStripSplitButtonBack.Name = "toolStripSplitButtonBack";
            this.toolStripSplitButtonBack.ButtonClick += new System.EventHandler(this.OnBackButtonClick);
            this.toolStripSplitButtonBack.DropDownOpening += new System.EventHandler(this.OnBackDropDownOpening);
            this.toolStripSplitButtonBack.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnBackDropDownItemClicked);
            // 
            // toolStripSplitButtonForward
            // 
            resources.ApplyResources(this.toolStripSplitButtonForward, "toolStripSplitButtonForward");
            this.toolStripSplitButtonForward.Image = global::EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties.Resources.ForwardImage;
            this.toolStripSplitButtonForward.Name = "toolStripSplitButtonForward";
            this.toolStripSplitButtonForward.ButtonClick += new System.EventHandler(this.OnForwardButtonClick);
            this.toolStripSplitButtonForward.DropDownOpening += new System.EventHandler(this.OnForwardDropDownOpening);
            this.toolStripSplitButtonForward.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnForwardDropDownItemClicked);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripSplitButtonPrint
            // 
            this.toolStripSplitButtonPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButtonPrint.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripMenuItem,
            this.printPreviewToolStripMenuItem});
            resources.ApplyResources(this.toolStripSplitButtonPrint, "toolStripSplitButtonPrint");
            this.toolStripSplitButtonPrint.Image = global::EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties.Resources.PrintImage;
            this.toolStripSplitButtonPrint.Name = "toolStripSplitButtonPrint";
            this.toolStripSplitButtonPrint.ButtonClick += new System.EventHandler(this.OnPrintButtonClick);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.OnPrintTopicClick);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.printPreviewToolStripMenuItem, "printPreviewToolStripMenuItem");
            this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.OnPrintPreviewTopicClick);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripButtonContents
            // 
            this.toolStripButtonContents.Checked = true;
            this.toolStripButtonContents.CheckOnClick = true;
            this.toolStripButtonContents.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonContents.Image = global::EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties.Resources.ContentsImage;
            resources.ApplyResources(this.toolStripButtonContents, "toolStripButtonContents");
            this.toolStripButtonContents.Name = "toolStripButtonContents";
            this.toolStripButtonContents.CheckedChanged += new System.EventHandler(this.OnShowContentsCheckedChanged);
            // 
            // DitaLibraryForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(navigationToolStrip);
            this.Name = "DitaLibraryForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            navigationToolStrip.ResumeLayout(false);
            navigationToolStrip.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        
        /// <summary>
        /// Limits both history drop-downs to ten items each.
        /// </summary>
        private const int MaxHistoryLength = 10;
        /// <summary>
        /// One open form per library identifier, shared across all forms.
        /// </summary>
        private static readonly Dictionary<string, DitaLibraryForm> viewers = new Dictionary<string,DitaLibraryForm>();

        /// <summary>
        /// Keyed by the formatted entry path; OnViewerPageChanged looks pages up by their
        /// identifier, so page identifiers have to match these keys.
        /// </summary>
        private Dictionary<string, TreeNode> identifierToNode = new Dictionary<string, TreeNode>();
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonBack;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonForward;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonPrint;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonContents;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.TreeView treeView;
        private DitaTopicViewer topicViewer;
        /// <summary>
        /// Set once in the constructor; its Identifier is the key under which this form is
        /// registered.
        /// </summary>
        private readonly DitaLibrary library;
        /// <summary>
        /// Only Normal or Maximized is stored, so Restore never sets the form back to Minimized.
        /// </summary>
        private FormWindowState lastWindowState;
    }
}
