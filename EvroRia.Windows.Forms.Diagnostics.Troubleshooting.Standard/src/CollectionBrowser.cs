/*
 * A Windows Forms control that browses one help document, with a lazily loaded contents tree on
 * the left and a TopicViewer on the right. The tree starts with the document node and its
 * chapters, and a chapter's topics are only loaded when it is first expanded. The user's clicks in
 * the tree are routed into viewer navigation. The viewer's PageChanged event then syncs the tree
 * selection and the Back, Forward and Print buttons. The identifierToNode map is shared by every
 * step and links each topic Identifier to its tree node.
 */
namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal class CollectionBrowser : UserControl
    {
        /// <summary>
        /// Caps the Back and Forward drop-downs at ten entries each.
        /// </summary>
        private const int MaxHistoryLength = 10;

        /// <summary>
        /// Grows as chapters are expanded, so a topic only has an entry once its chapter has been
        /// loaded.
        /// </summary>
        private Dictionary<string, TreeNode> identifierToNode;
        private IDocument document;
        private ITopic topic;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer;
        private TopicViewer topicViewer;
        private System.Windows.Forms.TreeView treeContents;
        private System.Windows.Forms.ToolStripButton toolStripButtonContents;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonBack;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonForward;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonPrint;

        public void ViewTopic(ITopic topic)
        {
            // Reference comparison: the browser can only show topics from the document it was
            // built for.
            if (topic.Document != this.document)
            {
                throw new ArgumentException("Topic must be part of the same document.", "topic");
            }

            this.topicViewer.NavigateTo(topic);
        }

        public CollectionBrowser(ITopic topic)
        {
            // The starting topic, which is shown on load and sets the document for the browser's
            // lifetime.
            this.topic = topic;
            this.document = topic.Document;
            InitializeComponent();

            // The event is reached through the type rather than an instance, so it holds a
            // reference to this control until Dispose removes the handler.
            PrintHelper.BusyChanged += OnPrintHelperBusyChanged;
        }

        private void OnPrintHelperBusyChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Gives the tree a quarter of the width, for example 200 of 800 pixels.
            this.splitContainer.SplitterDistance = (this.ClientRectangle.Width / 4);
            // The tree must be built before navigating, because OnTopicChanged reads
            // identifierToNode.
            this.BuildContents();
            this.topicViewer.NavigateTo(this.topic);
            base.OnLoad(e);
        }

        private void BuildContents()
        {
            Cursor.Current = Cursors.WaitCursor;
            // The guard stops a second load from rebuilding the tree, which would add duplicate
            // identifiers to the dictionary.
            if (this.treeContents.Nodes.Count == 0)
            {
                this.identifierToNode = new Dictionary<string, TreeNode>();
                TreeNode node = this.AddNode(document, treeContents.Nodes);
                IList<IChapter> chapters = document.GetChapters();

                foreach (IChapter chapter in chapters)
                {
                    TreeNode chapterNode = this.AddNode(chapter, node.Nodes);
                    if (chapter.HasTopics)
                    {
                        // A placeholder with a null Tag makes the chapter expandable without
                        // loading its topics; OnBeforeExpand looks for exactly this shape.
                        TreeNode dummy = new TreeNode("<no children>");
                        dummy.ForeColor = System.Drawing.SystemColors.GrayText;
                        chapterNode.Nodes.Add(dummy);
                    }

                }

                node.Expand();
            }
        }

        private TreeNode AddNode(ITopic topic, TreeNodeCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection", "Cannot add a node to a null collection");
            }

            TreeNode result = new TreeNode(topic.Section);
            result.Tag = topic;
            // Dictionary.Add throws on a duplicate Identifier, so identifiers must be unique
            // across the loaded tree.
            this.identifierToNode.Add(topic.Identifier, result);
            collection.Add(result);
            return result;
        }

        private void OnBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Selections made by the user are cancelled and turned into navigation. The tree is
            // only selected in code from OnTopicChanged, whose Action is Unknown, so it is not
            // cancelled here.
            if (e.Action != TreeViewAction.Unknown)
            {
                e.Cancel = true;
                ITopic topic = null;
                if (e.Node != null)
                {
                    topic = e.Node.Tag as ITopic;
                }
                this.topicViewer.NavigateTo(topic);
            }
        }

        private void OnTopicChanged(object sender, EventArgs e)
        {
            ITopic viewerTopic = topicViewer.Topic;
            if (viewerTopic != null)
            {
                TreeNode node = null;
                // A topic whose chapter has not been expanded yet has no node.
                if (!this.identifierToNode.TryGetValue(viewerTopic.Identifier, out node))
                {
                    // there might not be a title, so we'll use the parent if there is one
                    if ((viewerTopic.Parent != null) && (this.identifierToNode.TryGetValue(viewerTopic.Parent.Identifier, out node)))
                    {
                        // Expanding the parent raises BeforeExpand, which loads the chapter's
                        // topics into identifierToNode, so the lookup on the next line relies on
                        // that load.
                        node.Expand();
                        node = this.identifierToNode[viewerTopic.Identifier];
                    }
                }
                if (node != null)
                {
                    node.EnsureVisible();
                }
                // A null node clears the selection when no matching node exists.
                this.treeContents.SelectedNode = node;
            }
            UpdateButtons();
        }

        private bool CanPrint
        {
            get
            {
                // Printing needs HTML from the viewer and no print job in progress.
                return (!PrintHelper.Busy) && (this.topicViewer.CanProvideHtml);
            }
        }

        private void UpdateButtons()
        {
            this.toolStripSplitButtonBack.Enabled = this.topicViewer.CanGoBack;
            this.toolStripSplitButtonForward.Enabled = this.topicViewer.CanGoForward;
            this.toolStripSplitButtonPrint.Enabled = this.CanPrint;
            this.printPreviewToolStripMenuItem.Enabled = this.CanPrint;
            this.printToolStripMenuItem.Enabled = this.CanPrint;
        }

        private void OnShowContentsCheckedChanged(object sender, EventArgs e)
        {
            this.splitContainer.Panel1Collapsed = !this.toolStripButtonContents.Checked;
        }

        private void OnBackButtonClick(object sender, EventArgs e)
        {
            this.topicViewer.NavigateBack();
        }

        private void OnBackDropDownOpening(object sender, EventArgs e)
        {
            this.toolStripSplitButtonBack.DropDownItems.Clear();
            // Tags are 1-based step counts for NavigateBack(int). The first entry is tagged 1 and
            // count becomes 2; after the tenth entry count reaches 11 and the loop stops.
            int count = 1;
            foreach (ITopic topic in this.topicViewer.BackHistory)
            {
                ToolStripItem item = this.toolStripSplitButtonBack.DropDownItems.Add(topic.Section);
                item.Tag = count++;
                if (count > MaxHistoryLength)
                {
                    break;
                }
            }
        }

        private void OnBackDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The clicked item's Tag is the number of steps to go back.
            this.topicViewer.NavigateBack((int)e.ClickedItem.Tag);
        }

        private void OnForwardButtonClick(object sender, EventArgs e)
        {
            this.topicViewer.NavigateForward();
        }

        private void OnForwardDropDownOpening(object sender, EventArgs e)
        {
            this.toolStripSplitButtonForward.DropDownItems.Clear();
            // Same numbering as the Back list: at most ten entries, tagged 1 to 10.
            int count = 1;
            foreach (ITopic topic in this.topicViewer.ForwardHistory)
            {
                ToolStripItem item = this.toolStripSplitButtonForward.DropDownItems.Add(topic.Section);
                item.Tag = count++;
                if (count > MaxHistoryLength)
                {
                    break;
                }
            }
        }

        private void OnForwardDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.topicViewer.NavigateForward((int)e.ClickedItem.Tag);
        }

        private void OnMenuPrintClicked(object sender, EventArgs e)
        {
            EvroRia.Windows.Forms.PrintHelper.ShowPrintDialog(topicViewer.PageTitle, topicViewer, IncludeInfo.None);
        }

        private void OnMenuPrintPreviewClicked(object sender, EventArgs e)
        {
            EvroRia.Windows.Forms.PrintHelper.ShowPrintPreviewDialog(topicViewer.PageTitle, topicViewer, IncludeInfo.None);
        }

        private void OnPrintSplitButtonClicked(object sender, EventArgs e)
        {
            // The button face prints directly; preview is only available from its drop-down menu.
            EvroRia.Windows.Forms.PrintHelper.ShowPrintDialog(topicViewer.PageTitle, topicViewer, IncludeInfo.None);
        }

        private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Matches only the single null-Tag placeholder. Real nodes always carry a topic in
            // Tag, so an already loaded chapter is not reloaded.
            if ((e.Action == TreeViewAction.Expand) && (e.Node.Nodes.Count == 1) && (e.Node.Nodes[0].Tag == null))
            {
                IChapter chapter = e.Node.Tag as IChapter;
                if (chapter != null)
                {
                    // The placeholder is removed before the real topics are added in place of it.
                    e.Node.Nodes.Clear();

                    IList<ITopic> topics = chapter.GetTopics();

                    foreach (ITopic topic in topics)
                    {
                        this.AddNode(topic, e.Node.Nodes);
                    }
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler stops PrintHelper's event from keeping this disposed
                // control alive.
                PrintHelper.BusyChanged -= OnPrintHelperBusyChanged;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ToolStrip navigationToolStrip;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollectionBrowser));
            this.toolStripSplitButtonBack = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSplitButtonForward = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSplitButtonPrint = new System.Windows.Forms.ToolStripSplitButton();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonContents = new System.Windows.Forms.ToolStripButton();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.treeContents = new System.Windows.Forms.TreeView();
            this.topicViewer = new TopicViewer();
            navigationToolStrip = new System.Windows.Forms.ToolStrip();
            System.Windows.Forms.ToolStripSeparator toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.Panel panelBrowse = new System.Windows.Forms.Panel();
            navigationToolStrip.SuspendLayout();
            panelBrowse.SuspendLayout();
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
            // toolStripSplitButtonBack
            // 
            resources.ApplyResources(this.toolStripSplitButtonBack, "toolStripSplitButtonBack");
            this.toolStripSplitButtonBack.Image = EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Properties.Resources.back;
            this.toolStripSplitButtonBack.Name = "toolStripSplitButtonBack";
            this.toolStripSplitButtonBack.ButtonClick += new System.EventHandler(this.OnBackButtonClick);
            this.toolStripSplitButtonBack.DropDownOpening += new System.EventHandler(this.OnBackDropDownOpening);
            this.toolStripSplitButtonBack.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnBackDropDownItemClicked);
            // 
            // toolStripSplitButtonForward
            // 
            resources.ApplyResources(this.toolStripSplitButtonForward, "toolStripSplitButtonForward");
            this.toolStripSplitButtonForward.Image = EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Properties.Resources.forward;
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
            this.toolStripSplitButtonPrint.Image = EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Properties.Resources.print;
            this.toolStripSplitButtonPrint.Name = "toolStripSplitButtonPrint";
            this.toolStripSplitButtonPrint.ButtonClick += new System.EventHandler(this.OnPrintSplitButtonClicked);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.OnMenuPrintClicked);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.printPreviewToolStripMenuItem, "printPreviewToolStripMenuItem");
            this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.OnMenuPrintPreviewClicked);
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
            this.toolStripButtonContents.Image = EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Properties.Resources.contents;
            resources.ApplyResources(this.toolStripButtonContents, "toolStripButtonContents");
            this.toolStripButtonContents.Name = "toolStripButtonContents";
            this.toolStripButtonContents.CheckedChanged += new System.EventHandler(this.OnShowContentsCheckedChanged);
            // 
            // panelBrowse
            // 
            panelBrowse.Controls.Add(this.splitContainer);
            panelBrowse.Controls.Add(navigationToolStrip);
            resources.ApplyResources(panelBrowse, "panelBrowse");
            panelBrowse.Name = "panelBrowse";
            // 
            // splitContainer
            // 
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.treeContents);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.topicViewer);
            // 
            // treeContents
            // 
            resources.ApplyResources(this.treeContents, "treeContents");
            this.treeContents.HideSelection = false;
            this.treeContents.Name = "treeContents";
            this.treeContents.ShowNodeToolTips = true;
            this.treeContents.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeExpand);
            this.treeContents.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeSelect);
            // 
            // topicViewer
            // 
            resources.ApplyResources(this.topicViewer, "topicViewer");
            this.topicViewer.Name = "topicViewer";
            this.topicViewer.PageChanged += new System.EventHandler(this.OnTopicChanged);
            // 
            // CollectionBrowser
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(panelBrowse);
            this.Name = "CollectionBrowser";
            navigationToolStrip.ResumeLayout(false);
            navigationToolStrip.PerformLayout();
            panelBrowse.ResumeLayout(false);
            panelBrowse.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
