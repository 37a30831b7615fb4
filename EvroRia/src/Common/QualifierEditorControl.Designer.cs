namespace EvroRia.Common
{
    partial class QualifierEditorControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tree = new EvroRia.Windows.Forms.RecursiveTreeView();
            this.searchBox = new System.Windows.Forms.TextBox();
            this.searchTimer = new System.Windows.Forms.Timer(this.components);
            this.searchLabel = new System.Windows.Forms.Label();
            this.pictureBoxTree = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Panel panelTreeHolder;
            this.qualifierColumn = new System.Windows.Forms.ColumnHeader();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QualifierEditorControl));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            panelTreeHolder = new System.Windows.Forms.Panel();
            panelTreeHolder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTree)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTreeHolder
            // 
            this.tableLayoutPanel1.SetColumnSpan(panelTreeHolder, 2);
            panelTreeHolder.Controls.Add(this.tree);
            panelTreeHolder.Controls.Add(this.pictureBoxTree);
            resources.ApplyResources(panelTreeHolder, "panelTreeHolder");
            panelTreeHolder.Name = "panelTreeHolder";
            // 
            // tree
            // 
            resources.ApplyResources(this.tree, "tree");
            this.tree.FullRowSelect = true;
            this.tree.HideSelection = false;
            this.tree.Name = "tree";
            this.tree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterCheck);
            this.tree.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tree_MouseDoubleClick);
            this.tree.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tree_MouseClick);
            this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
            this.tree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tree_MouseDown);
            this.tree.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.tree_BeforeCheck);
            // 
            // pictureBoxTree
            // 
            resources.ApplyResources(this.pictureBoxTree, "pictureBoxTree");
            this.pictureBoxTree.Name = "pictureBoxTree";
            this.pictureBoxTree.TabStop = false;
            // 
            // searchBox
            // 
            resources.ApplyResources(this.searchBox, "searchBox");
            this.searchBox.Name = "searchBox";
            this.searchBox.TextChanged += new System.EventHandler(this.searchBox_TextChanged);
            // 
            // searchTimer
            // 
            this.searchTimer.Interval = 1000;
            this.searchTimer.Tick += new System.EventHandler(this.searchTimer_Tick);
            // 
            // searchLabel
            // 
            resources.ApplyResources(this.searchLabel, "searchLabel");
            this.searchLabel.Name = "searchLabel";
            // 
            // qualifierColumn
            // 
            resources.ApplyResources(this.qualifierColumn, "qualifierColumn");
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.searchLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.searchBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(panelTreeHolder, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // QualifierEditorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "QualifierEditorControl";
            panelTreeHolder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTree)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Windows.Forms.RecursiveTreeView tree;
        private System.Windows.Forms.ColumnHeader qualifierColumn;
        private System.Windows.Forms.TextBox searchBox;
        private System.Windows.Forms.Timer searchTimer;
        private System.Windows.Forms.Label searchLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.PictureBox pictureBoxTree;

    }
}
