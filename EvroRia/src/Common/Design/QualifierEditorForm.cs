/*
 * Modal dialog that lets the user pick one qualifier from a tree shown in an embedded editor
 * control. Each selection change in the control is copied into the qualifier field, and OK is
 * enabled only while a qualifier is held. A close request from the control acts like pressing OK.
 * Closing with OK and nothing selected is cancelled, and any other result clears the selection, so
 * callers read null.
 */
using EvroRia.Collections;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvroRia.Common.Design
{
    /// <summary>
    /// Represents a form to select a qualifier from a list of them.
    /// </summary>
    public class QualifierEditorForm : Form
    {
        Qualifier? qualifier;
        private Button cancelButton;
        private Button okButton;
        private TableLayoutPanel tableLayoutPanel;
        private QualifierEditorControl qualifierEditorCommon;

        /// <summary>
        /// Gets the <see cref="EvroRia.Common.Qualifier"/> that was selected.
        /// </summary>
        public Qualifier? Qualifier
        {
            get { return this.qualifier; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifierEditorForm"/> class
        /// using the specified tree.
        /// </summary>
        /// <param name="baseTree">The <see cref="QualifierTreeItem"/> that is the root of the tree.</param>
        public QualifierEditorForm(QualifierTreeItem baseTree)
        {
            InitializeComponent();

            qualifierEditorCommon.SelectionChanged += new EventHandler(qualifierEditorCommon_SelectionChanged);
            // Setting DialogResult on a modal form closes it, so this path also runs through
            // OnClosing and its empty-selection check.
            qualifierEditorCommon.DialogCloseRequested += (c, d) => { this.DialogResult = DialogResult.OK; };
            qualifierEditorCommon.SetBaseTree(baseTree);

        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(QualifierEditorForm));
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.qualifierEditorCommon = new QualifierEditorControl();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();

            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";

            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";

            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.cancelButton, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.okButton, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.qualifierEditorCommon, 0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";

            resources.ApplyResources(this.qualifierEditorCommon, "qualifierEditorCommon");
            this.qualifierEditorCommon.CheckBoxes = false;
            this.tableLayoutPanel.SetColumnSpan(this.qualifierEditorCommon, 2);
            this.qualifierEditorCommon.Name = "qualifierEditorCommon";

            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QualifierEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                if (!this.qualifier.HasValue)
                {
                    // Keeps the dialog open, so an OK result never comes back with a null
                    // Qualifier.
                    e.Cancel = true;
                }
            }
            else
            {
                this.qualifier = null;
            }

            base.OnClosing(e);
        }

        private void qualifierEditorCommon_SelectionChanged(object sender, EventArgs e)
        {
            this.qualifier = this.qualifierEditorCommon.SelectedItem;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            this.okButton.Enabled = this.qualifier.HasValue;
        }
    }
}
