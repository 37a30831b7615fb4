/*
 * Shows the progress of a send and receive with the configured server and implements IProgressBar
 * so the exchange can report through it. Each new overall status appends a row to the task list
 * and marks the previous row Completed, while the component status fills the current row's
 * progress column. Setters call Application.DoEvents so pending messages, such as repaints and the
 * Cancel click, are handled during the exchange. AllDone either closes the window or shows the
 * error on the errors tab. Closing while ServerClient is in use stops the client and keeps the
 * window open.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Settings;
using EvroRia.Windows.Forms;

namespace EvroRia.Net
{
    internal class UpdateDialog : Form, IProgressBar
    {
        /// <summary>
        /// Owns the context menu strip, which is created with it and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBoxServer;
        private System.Windows.Forms.Label labelUpdate;
        private System.Windows.Forms.ProgressBar progressBarUpdate;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Holds one row per overall task: column 0 is the task text and column 1 its component
        /// status.
        /// </summary>
        private EvroRia.Windows.Forms.ListViewEx listViewTasks;
        private System.Windows.Forms.ColumnHeader columnHeaderTask;
        private System.Windows.Forms.ColumnHeader columnHeaderProgress;
        private TabControl tabControlUpdate;
        private TabPage tabPageTasks;
        private TabPage tabPageErrors;
        /// <summary>
        /// Filled only by AllDone on failure and copied to the clipboard by its context menu.
        /// </summary>
        private Label labelErrors;
        private ContextMenuStrip contextMenuStripLabelError;
        private ToolStripMenuItem copyErrorTextToolStripMenuItem;

        /// <summary>
        /// Releases unmanaged, and if disposing, releases managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resources;
        /// <b>false</b> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateDialog));
            this.pictureBoxServer = new System.Windows.Forms.PictureBox();
            this.labelUpdate = new System.Windows.Forms.Label();
            this.progressBarUpdate = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.listViewTasks = new EvroRia.Windows.Forms.ListViewEx();
            this.columnHeaderTask = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderProgress = new System.Windows.Forms.ColumnHeader();
            this.tabControlUpdate = new System.Windows.Forms.TabControl();
            this.tabPageTasks = new System.Windows.Forms.TabPage();
            this.tabPageErrors = new System.Windows.Forms.TabPage();
            this.labelErrors = new System.Windows.Forms.Label();
            this.contextMenuStripLabelError = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyErrorTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listViewTasks)).BeginInit();
            this.tabControlUpdate.SuspendLayout();
            this.tabPageTasks.SuspendLayout();
            this.tabPageErrors.SuspendLayout();
            this.contextMenuStripLabelError.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBoxServer
            // 
            this.pictureBoxServer.Image = global::EvroRia.Net.Properties.Resources.option_server;
            resources.ApplyResources(this.pictureBoxServer, "pictureBoxServer");
            this.pictureBoxServer.Name = "pictureBoxServer";
            this.pictureBoxServer.TabStop = false;
            // 
            // labelUpdate
            // 
            resources.ApplyResources(this.labelUpdate, "labelUpdate");
            this.labelUpdate.Name = "labelUpdate";
            // 
            // progressBarUpdate
            // 
            resources.ApplyResources(this.progressBarUpdate, "progressBarUpdate");
            this.progressBarUpdate.Name = "progressBarUpdate";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // listViewTasks
            // 
            this.listViewTasks.CanDelete = false;
            this.listViewTasks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTask,
            this.columnHeaderProgress});
            resources.ApplyResources(this.listViewTasks, "listViewTasks");
            this.listViewTasks.EditableColumn = -1;
            this.listViewTasks.Name = "listViewTasks";
            this.listViewTasks.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeaderTask
            // 
            resources.ApplyResources(this.columnHeaderTask, "columnHeaderTask");
            // 
            // columnHeaderProgress
            // 
            resources.ApplyResources(this.columnHeaderProgress, "columnHeaderProgress");
            // 
            // tabControlUpdate
            // 
            resources.ApplyResources(this.tabControlUpdate, "tabControlUpdate");
            this.tabControlUpdate.Controls.Add(this.tabPageTasks);
            this.tabControlUpdate.Controls.Add(this.tabPageErrors);
            this.tabControlUpdate.Name = "tabControlUpdate";
            this.tabControlUpdate.SelectedIndex = 0;
            // 
            // tabPageTasks
            // 
            this.tabPageTasks.Controls.Add(this.listViewTasks);
            resources.ApplyResources(this.tabPageTasks, "tabPageTasks");
            this.tabPageTasks.Name = "tabPageTasks";
            this.tabPageTasks.UseVisualStyleBackColor = true;
            // 
            // tabPageErrors
            // 
            this.tabPageErrors.Controls.Add(this.labelErrors);
            resources.ApplyResources(this.tabPageErrors, "tabPageErrors");
            this.tabPageErrors.Name = "tabPageErrors";
            this.tabPageErrors.UseVisualStyleBackColor = true;
            // 
            // labelErrors
            // 
            this.labelErrors.ContextMenuStrip = this.contextMenuStripLabelError;
            resources.ApplyResources(this.labelErrors, "labelErrors");
            this.labelErrors.Name = "labelErrors";
            // 
            // contextMenuStripLabelError
            // 
            this.contextMenuStripLabelError.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyErrorTextToolStripMenuItem});
            this.contextMenuStripLabelError.Name = "contextMenuStripLabelError";
            resources.ApplyResources(this.contextMenuStripLabelError, "contextMenuStripLabelError");
            // 
            // copyErrorTextToolStripMenuItem
            // 
            this.copyErrorTextToolStripMenuItem.Name = "copyErrorTextToolStripMenuItem";
            resources.ApplyResources(this.copyErrorTextToolStripMenuItem, "copyErrorTextToolStripMenuItem");
            this.copyErrorTextToolStripMenuItem.Click += new System.EventHandler(this.copyErrorTextToolStripMenuItem_Click);
            // 
            // UpdateDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.tabControlUpdate);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBarUpdate);
            this.Controls.Add(this.labelUpdate);
            this.Controls.Add(this.pictureBoxServer);
            this.MaximizeBox = false;
            this.Name = "UpdateDialog";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listViewTasks)).EndInit();
            this.tabControlUpdate.ResumeLayout(false);
            this.tabPageTasks.ResumeLayout(false);
            this.tabPageErrors.ResumeLayout(false);
            this.contextMenuStripLabelError.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Initializes the controls on the form.
        /// </summary>
        internal UpdateDialog()
        {
            // Set before InitializeComponent, which uses font-based auto-scaling.
            this.Font = SystemFonts.MessageBoxFont;

            InitializeComponent();
            this.labelUpdate.Text = String.Format(CultureInfo.CurrentCulture, Properties.Resources.FormatStatusSendingAndReceiving,
                NetworkSettings.GlobalInstance.Server);

            this.Text = String.Format(CultureInfo.CurrentCulture, Properties.Resources.FormatTitleApplicationSendReceiveProgress,
                ApplicationInformation.ProductName);
        }

        private void UpdateDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close request while the client is busy only asks it to stop and cancels the close;
            // a close after it is no longer in use goes through.
            if (ServerClient.GlobalInstance.InUse)
            {
                ServerClient.GlobalInstance.Stop();
                e.Cancel = true;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void copyErrorTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetData(DataFormats.Text, this.labelErrors.Text);
        }

        #region IProgressBar Members

        public int Maximum
        {
            get
            {
                return this.progressBarUpdate.Maximum;
            }
            set
            {
                // -1 gives Maximum 0; 0 switches to marquee with Maximum 1; any other value uses
                // block style with that maximum.
                if (value != -1)
                {
                    if (value == 0)
                    {
                        this.progressBarUpdate.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                        this.progressBarUpdate.Maximum = 0x1;
                    }
                    else
                    {
                        this.progressBarUpdate.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
                        this.progressBarUpdate.Maximum = value;
                    }
                }
                else
                {
                    this.progressBarUpdate.Maximum = 0;
                }
                Application.DoEvents();
            }
        }


        public int Value
        {
            get
            {
                return this.progressBarUpdate.Value;
            }
            set
            {
                // Values above Maximum are ignored, since ProgressBar.Value throws
                // ArgumentOutOfRangeException outside Minimum to Maximum.
                if (value <= this.progressBarUpdate.Maximum)
                {
                    this.progressBarUpdate.Value = value;
                }
                Application.DoEvents();
            }
        }

        int CurrentIndex
        {
            get
            {
                // The index of the last row, which is the current task, or -1 when the list is
                // empty.
                return listViewTasks.Items.Count - 1;
            }
        }

        public string OverallStatusText
        {
            get
            {
                string returnValue = String.Empty;

                if (CurrentIndex > -1)
                {
                    returnValue = listViewTasks.Items[CurrentIndex].Text;
                }
                return returnValue;
            }
            set
            {
                // Setting the text already shown adds no row; for example, setting an empty string
                // on an empty list does nothing.
                string currentStatus = this.OverallStatusText;
                if (currentStatus != value)
                {
                    // Marks the previous row Completed; with no rows, the ComponentStatusText
                    // setter ignores this.
                    if (CurrentIndex >= -1)
                    {
                        this.ComponentStatusText = Properties.Resources.LabelCompleted;
                    }

                    EvroRia.Windows.Forms.ListViewExGroupItem newGroup = new EvroRia.Windows.Forms.ListViewExGroupItem(value);
                    // Adds the progress-column sub-item that ComponentStatusText reads and writes
                    // at index 1.
                    newGroup.SubItems.Add(String.Empty);

                    listViewTasks.Items.Add(newGroup);
                    Application.DoEvents();
                }
            }
        }

        public string ComponentStatusText
        {
            get
            {
                string returnValue = String.Empty;

                if (CurrentIndex > -1)
                {
                    returnValue = listViewTasks.Items[CurrentIndex].SubItems[1].Text;
                }
                return returnValue;
            }
            set
            {
                // Does nothing before the first task row exists; the text passes through
                // Utility.FilterStatus first.
                if (CurrentIndex > -1)
                {
                    listViewTasks.Items[CurrentIndex].SubItems[1].Text = Utility.FilterStatus(value);
                    Application.DoEvents();
                }
            }
        }

        public Control MarshalControl
        {
            get
            {
                return this.progressBarUpdate;
            }
        }

        /// <summary>
        /// Turning marquee off selects Continuous, not the Blocks style that a nonzero Maximum
        /// sets.
        /// </summary>
        public void MarqueeProgressBar(bool enableMarquee)
        {
            if (enableMarquee)
            {
                progressBarUpdate.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                progressBarUpdate.Style = ProgressBarStyle.Continuous;
            }
        }

        #endregion

        public void AllDone(bool success, bool canceled, string message)
        {
            // Close still goes through UpdateDialog_FormClosing, so it is cancelled while the
            // client is in use.
            if (success || canceled)
            {
                this.Close();
            }
            else
            {
                this.buttonCancel.Text = Properties.Resources.CommandClose;
                this.labelUpdate.Text = Properties.Resources.LabelFailed;
                // Combines the last task's text with the message, so the error names the step that
                // was running.
                this.labelErrors.Text = String.Format(CultureInfo.CurrentCulture, Properties.Resources.FormatErrors,
                    this.OverallStatusText, message);
                this.tabControlUpdate.SelectTab(this.tabPageErrors);
                this.buttonCancel.Select();
            }
        }
    }
}
