/*
 * Main window that converts the listed log files one after another on a background thread. Convert
 * disables the controls, sets isConverting and hands the fileManager's list to backgroundWorker.
 * On the worker thread, each file gets a FileConvert loaded with that file's settings, and the
 * file's progress is turned into an overall percentage. That percentage is marshalled back to the
 * UI thread for the status strip. When the run ends, the completion handler restores the controls
 * and reports either the error or completion. The counters are written only on the worker thread,
 * and isConverting is read and written only on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.FileConversion.Properties;
using EvroRia.Interfaces;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms;

namespace EvroRia.FileConversion
{
    /// <summary>
    /// Main window: holds the file list and export settings and runs each batch on
    /// backgroundWorker, one file after another.
    /// </summary>
    public class LogFileConverter : Form
    {
        #region Fields
        /// <summary>
        /// Owns notifyIcon, which is registered into it during InitializeComponent, so disposing
        /// this container also disposes the tray icon.
        /// </summary>
        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem addNewFileToolStripMenuItem;
        private ToolStripMenuItem addNewFolderToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private Splitter splitter1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel;
        private ToolStripProgressBar toolStripProgressBar;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private BackgroundWorker backgroundWorker;
        private NotifyIcon notifyIcon;
        private Panel panel4;
        private Button cancel;
        private Button convert;
        private FileManager fileManager;
        private ExportSettings exportSettings;
        private Splitter splitter2;
        private Panel panel3;
        private ToolStripMenuItem removeToolStripMenuItem;
        /// <summary>
        /// Number of files whose conversion has run in the current batch. It is reset at the start
        /// of each run and supplies the whole-file part of the overall percentage.
        /// </summary>
        private int convertedFilesCount;
        /// <summary>
        /// Set once per run from the list's count and used as the divisor in FileConverterProgress.
        /// An empty list raises no progress, so that division is never reached.
        /// </summary>
        private int totalFilesCount;
        /// <summary>
        /// True from ConvertClick until the completion handler runs. It drives the quit prompt and
        /// blocks Remove.
        /// </summary>
        private bool isConverting;
        #endregion
        #region Method: Dispose(Boolean)
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed;
        /// otherwise, false.
        /// </param>
        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            // The form is being disposed explicitly, so the components container is disposed too;
            // components is null until InitializeComponent has run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The base Form disposes its child controls, including the panels and menus added in
            // InitializeComponent.
            base.Dispose(disposing);
        }
        #endregion
        #region Method: InitializeComponent()
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogFileConverter));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addNewFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addNewFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.panel4 = new System.Windows.Forms.Panel();
            this.cancel = new System.Windows.Forms.Button();
            this.convert = new System.Windows.Forms.Button();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.panel3 = new System.Windows.Forms.Panel();
            this.exportSettings = new ExportSettings();
            this.fileManager = new FileManager();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addNewFileToolStripMenuItem,
            this.addNewFolderToolStripMenuItem,
            this.removeToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // addNewFileToolStripMenuItem
            // 
            this.addNewFileToolStripMenuItem.Name = "addNewFileToolStripMenuItem";
            resources.ApplyResources(this.addNewFileToolStripMenuItem, "addNewFileToolStripMenuItem");
            this.addNewFileToolStripMenuItem.Click += new System.EventHandler(this.AddNewFileToolStripMenuItemClick);
            // 
            // addNewFolderToolStripMenuItem
            // 
            this.addNewFolderToolStripMenuItem.Name = "addNewFolderToolStripMenuItem";
            resources.ApplyResources(this.addNewFolderToolStripMenuItem, "addNewFolderToolStripMenuItem");
            this.addNewFolderToolStripMenuItem.Click += new System.EventHandler(this.AddNewFolderToolStripMenuItemClick);
            // 
            // removeToolStripMenuItem
            // 
            resources.ApplyResources(this.removeToolStripMenuItem, "removeToolStripMenuItem");
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.RemoveToolStripMenuItemClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItemClick);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItemClick);
            // 
            // splitter1
            // 
            this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel,
            this.toolStripProgressBar});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            resources.ApplyResources(this.toolStripStatusLabel, "toolStripStatusLabel");
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.BackColor = System.Drawing.SystemColors.ControlDark;
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            resources.ApplyResources(this.toolStripProgressBar, "toolStripProgressBar");
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerDoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorkerRunWorkerCompleted);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BackgroundWorkerProgressChanged);
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.BalloonTipClosed += new System.EventHandler(this.ClearNotifyIcon);
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.ClearNotifyIcon);
            this.notifyIcon.Click += new System.EventHandler(this.ClearNotifyIcon);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.ClearNotifyIcon);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.cancel);
            this.panel4.Controls.Add(this.convert);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // cancel
            // 
            resources.ApplyResources(this.cancel, "cancel");
            this.cancel.Name = "cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.CancelClick);
            // 
            // convert
            // 
            resources.ApplyResources(this.convert, "convert");
            this.convert.Name = "convert";
            this.convert.UseVisualStyleBackColor = true;
            this.convert.Click += new System.EventHandler(this.ConvertClick);
            // 
            // splitter2
            // 
            resources.ApplyResources(this.splitter2, "splitter2");
            this.splitter2.Name = "splitter2";
            this.splitter2.TabStop = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.exportSettings);
            this.panel3.Controls.Add(this.splitter2);
            this.panel3.Controls.Add(this.fileManager);
            this.panel3.Controls.Add(this.panel4);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // exportSettings
            // 
            this.exportSettings.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.exportSettings, "exportSettings");
            this.exportSettings.Name = "exportSettings";
            // 
            // fileManager
            // 
            resources.ApplyResources(this.fileManager, "fileManager");
            this.fileManager.Name = "fileManager";
            this.fileManager.SelectedFileChange += new System.EventHandler<EvroRia.FileConversion.SelectedFileChangeEventArgs>(this.FileManagerSelectedFileChange);
            this.fileManager.FileCountChanged += new System.EventHandler(this.FileManagerFileCountChanged);
            // 
            // LogFileConverter
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "LogFileConverter";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region constructor
        public LogFileConverter()
        {
            // Builds every control and wires every handler, so no event in this class can fire
            // before this call returns.
            this.InitializeComponent();
        }
        #endregion
        #region Event Handling

        private void ExitToolStripMenuItemClick(object sender, System.EventArgs e)
        {
            // Close goes through OnFormClosing, so exiting during a batch still asks for
            // confirmation.
            this.Close();
        }

        private void AddNewFileToolStripMenuItemClick(object sender, System.EventArgs e)
        {
            fileManager.AddFile();
        }
        /// <summary>
        /// Asks only while a batch is running, with No as the default button. No cancels the close;
        /// Yes lets the form close while the worker is still running.
        /// </summary>
        protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
        {
            // The && short-circuits, so the question is shown only while a batch is running.
            if ((this.isConverting) &&
               (DialogResult.No ==
                MessageBox.Show(FileConversion.Properties.Resources.MessageQuitConfirmation,
                                 FileConversion.Properties.Resources.TitleQuitConfirmation,
                                 MessageBoxButtons.YesNo,
                                 MessageBoxIcon.Exclamation,
                                 MessageBoxDefaultButton.Button2,
                                 ControlHelpers.GetRightToLeftOptions(this))))
            {
                // Cancelling keeps the window open, and the worker carries on converting.
                e.Cancel = true;
            }
        }

        private void AddNewFolderToolStripMenuItemClick(object sender, System.EventArgs e)
        {
            fileManager.AddFolder();
        }

        private void RemoveToolStripMenuItemClick(object sender, System.EventArgs e)
        {
            // UpdateUI never disables this menu item, so this guard is what keeps the list
            // unchanged while the worker enumerates it.
            if (isConverting)
            {
                return;
            }

            fileManager.RemoveSelectedFiles();
        }

        private void FileManagerSelectedFileChange(object sender, SelectedFileChangeEventArgs e)
        {
            // Remove is available only while at least one file is selected.
            removeToolStripMenuItem.Enabled = !(e.SelectedFiles.Count == 0);
            // Shows the settings of the current selection; an empty list is passed through as
            // well.
            exportSettings.DisplayFileSettings(e.SelectedFiles);
        }

        private void ConvertClick(object sender, System.EventArgs e)
        {
            // Controls are disabled before the worker starts, so a second click cannot call
            // RunWorkerAsync while it is busy, which would throw.
            this.UpdateUI(true);
            // Set on the UI thread before the worker starts, so a close request made straight away
            // already sees the batch as running.
            isConverting = true;
            // The worker enumerates this list on its own thread; fileManager stays disabled
            // meanwhile so the user cannot edit it.
            backgroundWorker.RunWorkerAsync(this.fileManager.Files);
        }
        /// <summary>
        /// Runs on the worker thread, so it touches no controls. Any argument other than
        /// IList&lt;ExportFile&gt; converts nothing. A DataException is traced and only that file
        /// is skipped; any other exception ends the whole run.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Reset on each run so that percentages do not include files from the previous batch.
            convertedFilesCount = 0;
            // The as cast yields null for any other argument type, and the run then ends with
            // nothing converted.
            var exportedFiles = e.Argument as IList<ExportFile>;

            if (exportedFiles != null)
            {
                totalFilesCount = exportedFiles.Count;

                foreach (ExportFile exportFile in exportedFiles)
                {
                    try
                    {
                        // Cancellation is checked before each file and again just before
                        // DoConversion; a conversion already under way is not interrupted.
                        if (backgroundWorker.CancellationPending)
                        {
                            break;
                        }

                        // An unsupported format throws NotSupportedException, which is not a
                        // DataException. It ends the run and reaches the completion handler as
                        // e.Error.
                        var fileConversion = new FileConvert(exportFile.SourceFile, exportFile.Format);

                        // Files whose converter declines the source are skipped and not counted as
                        // converted.
                        if (fileConversion.DoFileConversion)
                        {
                            fileConversion.EndTime = exportFile.EndTime;
                            fileConversion.StartTime = exportFile.StartTime;
                            fileConversion.UnitSystem = exportFile.UnitSystem;
                            // SampleRate is static, so each file's value replaces the shared
                            // resolution before that file converts.
                            FileConvert.SampleRate = exportFile.SampleRate;
                            fileConversion.ExportFaults = exportFile.ExportFaults;
                            fileConversion.ExportEcuInfo = exportFile.ExportEcuInfo;
                            fileConversion.ExportLabels = exportFile.ExportLabels;
                            fileConversion.ExportInstruments = exportFile.ExportInstruments;
                            fileConversion.SplitEcusIntoMultipleFiles = exportFile.SplitEcusIntoMultipleFiles;
                            // The file's OnlyShowChangedValue setting becomes the converter's
                            // ValueDeltaOnly.
                            fileConversion.ValueDeltaOnly = exportFile.OnlyShowChangedValue;

                            // Raised from inside DoConversion, on the worker thread.
                            fileConversion.Progress += this.FileConverterProgress;

                            if (backgroundWorker.CancellationPending)
                            {
                                break;
                            }

                            // An IOException is handled inside DoConversion, so the counter below
                            // still advances for that file.
                            fileConversion.DoConversion(exportFile.DestinationFile);
                            // Releases the converter once this file is finished, before the next
                            // one is created.
                            fileConversion.Dispose();
                            // Advanced only after the file completes, so the next file's progress
                            // is added on top of this count.
                            convertedFilesCount++;
                        }
                    }
                    catch (DataException ex)
                    {
                        // Only the message is traced. This file is not counted, and the loop moves
                        // on to the next one.
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Raised by the converter on the worker thread, so it updates no controls directly.
        /// </summary>
        private void FileConverterProgress(object sender, ProgressEventArgs e)
        {
            // Overall percentage: 2 of 4 files done and the current one at 50% gives (2 + 0.5) / 4
            // * 100 = 62.5, which Convert.ToInt32 rounds to 62.
            var percentCompleted = (convertedFilesCount + e.PercentComplete * 0.01) / totalFilesCount * 100;

            // ReportProgress passes the value to BackgroundWorkerProgressChanged on the UI thread.
            this.backgroundWorker.ReportProgress(Convert.ToInt32(percentCompleted));
        }
        /// <summary>
        /// Runs on the UI thread, so setting the controls here is permitted.
        /// </summary>
        private void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Value must stay within the bar's Minimum..Maximum, or the setter throws.
            toolStripProgressBar.Value = e.ProgressPercentage;
            toolStripStatusLabel.Text = String.Format(CultureInfo.CurrentCulture, FileConversion.Properties.Resources.StatusConversionPercentageComplete, e.ProgressPercentage);
        }
        /// <summary>
        /// Runs on the UI thread whether the run finished, was cancelled or ended with an
        /// exception. The balloon appears only when the window lacks focus.
        /// </summary>
        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Puts the controls back into the idle state and sets the progress bar to 0 before the
            // outcome is reported.
            this.UpdateUI(false);
            isConverting = false;

            // Any exception that escaped BackgroundWorkerDoWork arrives here instead of being
            // rethrown.
            if (e.Error != null)
            {
                toolStripStatusLabel.Text = e.Error.Message;
                MessageBox.Show(e.Error.Message,
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1,
                                ControlHelpers.GetRightToLeftOptions(this));
                // A failed run returns here and never shows the completion balloon.
                return;
            }

            // DoWork never sets e.Cancel, so a cancelled run also reaches this point and can show
            // the completion balloon.
            if (!this.ContainsFocus)
            {
                notifyIcon.Visible = true;
                // The balloon is requested for 6000 ms; ClearNotifyIcon hides the icon again when
                // the balloon closes.
                notifyIcon.ShowBalloonTip(6000, FileConversion.Properties.Resources.ToolTipTitleConversionComplete, FileConversion.Properties.Resources.ToolTipTextConversionComplete, ToolTipIcon.Info);
            }
        }
        /// <summary>
        /// CancelAsync only sets CancellationPending; the worker stops at its next check.
        /// </summary>
        private void CancelClick(object sender, EventArgs e)
        {
            // Gives immediate feedback, because the worker may still be inside a conversion when
            // Cancel is clicked.
            this.Cursor = Cursors.WaitCursor;
            backgroundWorker.CancelAsync();
        }
        /// <summary>
        /// Any change in file count clears the settings panel. Convert is enabled only when at
        /// least one file is listed.
        /// </summary>
        private void FileManagerFileCountChanged(object sender, EventArgs e)
        {
            // Convert is enabled again as soon as the list has at least one file.
            convert.Enabled = fileManager.Files.Count > 0;
            exportSettings.ClearSettings();
        }
        /// <summary>
        /// Any click on the icon or balloon, or the balloon closing, hides the tray icon again.
        /// </summary>
        private void ClearNotifyIcon(object sender, EventArgs e)
        {
            if (notifyIcon.Visible)
            {
                notifyIcon.Visible = false;
            }
        }

        private void AboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Shown modally, so the main window is blocked until the dialog closes.
            AboutDialog aboutDialog = new AboutDialog(ComponentInformationGroups.GlobalInstance);
            aboutDialog.ShowDialog();
        }
        #endregion

        #region update UI
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Isnt in this class")]
        public void UpdateUI(bool exporting)
        {
            //update status strip
            toolStripProgressBar.Value = 0;

            // Cursor.Current changes the cursor at once, without waiting for the mouse to move.
            Cursor.Current = exporting ? Cursors.WaitCursor : Cursors.Default;

            toolStripStatusLabel.Text = exporting ? FileConversion.Properties.Resources.StatusConverting : FileConversion.Properties.Resources.StatusReady;

            // The progress bar is visible only while a batch is running.
            toolStripProgressBar.Visible = exporting;
            // Convert and Cancel are always in opposite states, so only one of them can be
            // clicked.
            convert.Enabled = !exporting;
            cancel.Enabled = exporting;

            // Locking the settings panel and the file list stops them from being edited while the
            // worker reads ExportFile objects.
            exportSettings.Enabled = !exporting;
            fileManager.Enabled = !exporting;

            //update menu strip
            addNewFileToolStripMenuItem.Enabled = !exporting;
            // Remove is not disabled here; RemoveToolStripMenuItemClick guards it with
            // isConverting instead.
            addNewFolderToolStripMenuItem.Enabled = !exporting;
        }
        #endregion
    }
}
