#region

using System.Windows.Forms;
using EvroRia.Common.Properties;
using EvroRia.Windows.Forms;

#endregion

namespace EvroRia.Common.Design
{
    partial class QualifierCollectionEditorForm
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QualifierCollectionEditorForm));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.qualifierEditorCommon = new EvroRia.Common.QualifierEditorControl();
            this.listViewExSelection = new EvroRia.Windows.Forms.ListViewEx();
            this.columnHeaderQualifier = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderEcu = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.uncheckAllButton = new System.Windows.Forms.ToolStripButton();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewExSelection)).BeginInit();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.cancelButton, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.okButton, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.qualifierEditorCommon, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.listViewExSelection, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.toolStrip, 0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            // 
            // qualifierEditorCommon
            // 
            resources.ApplyResources(this.qualifierEditorCommon, "qualifierEditorCommon");
            this.qualifierEditorCommon.CheckBoxes = true;
            this.tableLayoutPanel.SetColumnSpan(this.qualifierEditorCommon, 2);
            this.qualifierEditorCommon.Name = "qualifierEditorCommon";
            // 
            // listViewExSelection
            // 
            this.listViewExSelection.CanDelete = true;
            this.listViewExSelection.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderQualifier,
            this.columnHeaderEcu,
            this.columnHeaderType});
            this.tableLayoutPanel.SetColumnSpan(this.listViewExSelection, 2);
            resources.ApplyResources(this.listViewExSelection, "listViewExSelection");
            this.listViewExSelection.EditableColumn = -1;
            this.listViewExSelection.GridLines = true;
            this.listViewExSelection.Name = "listViewExSelection";
            this.listViewExSelection.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeaderQualifier
            // 
            resources.ApplyResources(this.columnHeaderQualifier, "columnHeaderQualifier");
            // 
            // columnHeaderEcu
            // 
            resources.ApplyResources(this.columnHeaderEcu, "columnHeaderEcu");
            // 
            // columnHeaderType
            // 
            resources.ApplyResources(this.columnHeaderType, "columnHeaderType");
            // 
            // toolStrip
            // 
            this.tableLayoutPanel.SetColumnSpan(this.toolStrip, 2);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.uncheckAllButton});
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Name = "toolStrip";
            // 
            // uncheckAllButton
            // 
            this.uncheckAllButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.uncheckAllButton.Image = Resources.uncheckall;
            resources.ApplyResources(this.uncheckAllButton, "uncheckAllButton");
            this.uncheckAllButton.Name = "uncheckAllButton";
            this.uncheckAllButton.Click += new System.EventHandler(this.uncheckAllButton_Click);
            // 
            // QualifierCollectionEditorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QualifierCollectionEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewExSelection)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private TableLayoutPanel tableLayoutPanel;
        private Button cancelButton;
        private Button okButton;
        private QualifierEditorControl qualifierEditorCommon;
        private ListViewEx listViewExSelection;
        private ColumnHeader columnHeaderQualifier;
        private ColumnHeader columnHeaderEcu;
        private ColumnHeader columnHeaderType;
        private ToolStrip toolStrip;
        private ToolStripButton uncheckAllButton;
    }
}
