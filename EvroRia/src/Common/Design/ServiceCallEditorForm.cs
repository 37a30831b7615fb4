using EvroRia.Collections;
using EvroRia.Common.Properties;
using SapiLayer1;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace EvroRia.Common.Design
{
    /// <summary>
    /// Represents a form to select a service routine from a tree of them and give its inputs.
    /// </summary>
    public class ServiceCallEditorForm : Form
    {
        private readonly ServiceCall serviceCall;
        private Service service;
        private ServiceCall? serviceMember;
        private Button cancelButton;
        private Button okButton;
        private TableLayoutPanel tableLayoutPanel;
        private QualifierEditorControl qualifierEditorCommon;
        private DataGridView inputGrid;

        /// <summary>
        /// Gets the <see cref="ServiceCall"/> that was chosen: the selected service with the
        /// inputs given; null unless the form closed with OK.
        /// </summary>
        public ServiceCall? ServiceMember
        {
            get { return this.serviceMember; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCallEditorForm"/> class using the
        /// specified tree, showing the specified call.
        /// </summary>
        /// <param name="baseTree">The <see cref="QualifierTreeItem"/> that is the root of the tree.</param>
        /// <param name="serviceCall">The call shown first; Empty selects nothing.</param>
        public ServiceCallEditorForm(QualifierTreeItem baseTree, ServiceCall serviceCall)
        {
            InitializeComponent();

            this.serviceCall = serviceCall;
            qualifierEditorCommon.SelectionChanged += new EventHandler(qualifierEditorCommon_SelectionChanged);
            // As in QualifierEditorForm: a double click on a service closes with OK.
            qualifierEditorCommon.DialogCloseRequested += (c, d) => { this.DialogResult = DialogResult.OK; };
            qualifierEditorCommon.SetBaseTree(baseTree);
            UpdateButtons();
        }

        private void InitializeComponent()
        {
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.qualifierEditorCommon = new QualifierEditorControl();
            this.inputGrid = new DataGridView();
            this.tableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)(this.inputGrid)).BeginInit();
            this.SuspendLayout();

            this.cancelButton.Anchor = AnchorStyles.Left;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Text = "Cancel";

            this.okButton.Anchor = AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.Text = "OK";

            this.inputGrid.AllowUserToAddRows = false;
            this.inputGrid.AllowUserToDeleteRows = false;
            this.inputGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.inputGrid.Columns.Add("inputColumn", "Input");
            this.inputGrid.Columns.Add("valueColumn", "Value");
            this.inputGrid.Columns[0].ReadOnly = true;
            this.inputGrid.Dock = DockStyle.Fill;
            this.inputGrid.Name = "inputGrid";
            this.inputGrid.RowHeadersVisible = false;
            this.tableLayoutPanel.SetColumnSpan(this.inputGrid, 2);

            this.qualifierEditorCommon.CheckBoxes = false;
            this.qualifierEditorCommon.Dock = DockStyle.Fill;
            this.qualifierEditorCommon.Name = "qualifierEditorCommon";
            this.tableLayoutPanel.SetColumnSpan(this.qualifierEditorCommon, 2);

            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.RowCount = 3;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 65F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 35F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel.Controls.Add(this.qualifierEditorCommon, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.inputGrid, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.okButton, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.cancelButton, 1, 2);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Name = "tableLayoutPanel";

            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(400, 500);
            this.Controls.Add(this.tableLayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceCallEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Service Call";
            ((ISupportInitialize)(this.inputGrid)).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The tree is built once the form has a window, so the call shown first is selected
            // only then.
            if (!this.serviceCall.IsEmpty)
            {
                qualifierEditorCommon.SelectItem(new Qualifier(QualifierTypes.ServiceRoutine, this.serviceCall.Ecu, this.serviceCall.Qualifier));
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // OK takes the inputs given into the service; a value the service's input does not take
            // keeps the form open. Any other result leaves ServiceMember null.
            this.serviceMember = null;
            if (this.DialogResult == DialogResult.OK)
            {
                if (this.service == null)
                {
                    e.Cancel = true;
                }
                else
                {
                    this.inputGrid.EndEdit();
                    foreach (DataGridViewRow row in this.inputGrid.Rows)
                    {
                        ServiceInputValue input = (ServiceInputValue)row.Tag;
                        string text = Convert.ToString(row.Cells[1].Value, CultureInfo.CurrentCulture);
                        try
                        {
                            input.Value = text.Length > 0 ? text : null;
                        }
                        catch (FormatException)
                        {
                            ControlHelpers.ShowMessageBox(this,
                                string.Format(CultureInfo.CurrentCulture, Resources.ServiceCallEditorForm_InvalidValueMessageFormat, text, input.ParameterQualifier),
                                MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            e.Cancel = true;
                            break;
                        }
                    }

                    if (!e.Cancel)
                    {
                        this.serviceMember = new ServiceCall(this.service);
                    }
                }
            }

            base.OnClosing(e);
        }

        private void qualifierEditorCommon_SelectionChanged(object sender, EventArgs e)
        {
            this.service = null;
            Qualifier? qualifier = this.qualifierEditorCommon.SelectedItem;
            if (qualifier.HasValue)
            {
                // The call shown first keeps its inputs; another service shows the inputs it has.
                ServiceCall call = (qualifier.Value.Ecu == this.serviceCall.Ecu && qualifier.Value.Name == this.serviceCall.Qualifier)
                    ? this.serviceCall
                    : new ServiceCall(qualifier.Value.Ecu, qualifier.Value.Name);
                this.service = call.GetService();
            }

            this.inputGrid.Rows.Clear();
            if (this.service != null)
            {
                foreach (ServiceInputValue input in this.service.InputValues)
                {
                    int index = this.inputGrid.Rows.Add(input.ParameterQualifier, Convert.ToString(input.Value, CultureInfo.CurrentCulture));
                    this.inputGrid.Rows[index].Tag = input;
                }
            }

            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // OK is enabled only while a service is selected.
            this.okButton.Enabled = this.service != null;
        }
    }
}
