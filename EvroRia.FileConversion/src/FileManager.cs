namespace EvroRia.FileConversion
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;
    using EvroRia.Common;
    using SapiLayer1;
    
    /// <summary>
    /// This control allows the user to add and remove files to convert and displays a list of
    /// those files.
    /// </summary>
    public partial class FileManager : UserControl
    {
        /// <summary>
        /// Raised when a user changes the file selection.
        /// </summary>
        public event EventHandler<SelectedFileChangeEventArgs> SelectedFileChange;

        /// <summary>
        /// Raised whenever any files are added or removed from this control
        /// </summary>
        public event EventHandler FileCountChanged;

        /// <summary>
        /// Initializes a new instance of the FileManager class.
        /// </summary>
        public FileManager()
        {
            // Must run first, since every following line uses controls created here.
            this.InitializeComponent();

            // Set the file extensions to show in the openFileDialog
            this.openFileDialog.Filter = string.Format(CultureInfo.InvariantCulture, "Drumroll Logs | *{0}", Directories.LogExtension);

            // Set the width of the file name column
            this.fileNameColumn.Width = this.fileExportList.Width - 3;

            // Set the default locations for opening files
            this.folderBrowserDialog.SelectedPath = Directories.LogFiles;
            // Both the file picker and the folder picker open in the log folder.
            this.openFileDialog.InitialDirectory = Directories.LogFiles;
        }

        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Keeps the only column 3 pixels narrower than the list so it follows every resize.
            this.fileNameColumn.Width = this.fileExportList.Width - 3;
        }

        /// <summary>
        /// Readonly collection of the selected files to be converted.
        /// </summary>
        public IList<ExportFile> SelectedFiles
        {
            get
            {
                // A new list is built on each call, so the result is a snapshot that later list
                // changes do not affect.
                List<ExportFile> selectedFiles = new List<ExportFile>();
                foreach (ListViewItem listViewItem in this.fileExportList.SelectedItems)
                {
                    // Tag holds the ExportFile set in AddFiles. The as cast yields null for any
                    // item tagged otherwise.
                    selectedFiles.Add(listViewItem.Tag as ExportFile);
                }

                return selectedFiles.AsReadOnly();
            }
        }

        /// <summary>
        /// Readonly collection of all files to be converted.
        /// </summary>
        public IList<ExportFile> Files
        {
            get
            {
                List<ExportFile> allFiles = new List<ExportFile>();
                foreach (ListViewItem listViewItem in this.fileExportList.Items)
                {
                    allFiles.Add(listViewItem.Tag as ExportFile);
                }

                return allFiles.AsReadOnly();
            }
        }

        #region Buttons

        /// <summary>
        /// Show a dialog and allow the user to browse for a specific file.
        /// </summary>
        /// <param name="sender">The object that allows the user to select a file to add</param>
        /// <param name="e">Arguments to help with button click</param>
        private void AddFileClick(object sender, EventArgs e)
        {
            this.AddFile();
        }

        /// <summary>
        /// Add a folder.
        /// </summary>
        /// <param name="sender">The object that allows the user to select a folder to add.</param>
        /// <param name="e">Arguments to help with button click</param>
        private void AddFolderClick(object sender, EventArgs e)
        {
            this.AddFolder();
        }

        /// <summary>
        /// Remove the selected file from the list.
        /// </summary>
        /// <param name="sender">The object that allows the user to select a file to remove.</param>
        /// <param name="e">Arguments to help with button click.</param>
        private void RemoveFileClick(object sender, EventArgs e)
        {
            this.RemoveSelectedFiles();
        }

        /// <summary>
        /// Begins deleting the selected files.
        /// </summary>
        public void RemoveSelectedFiles()
        {
            // With no selection there is nothing to remove, and no count change is raised.
            if (!this.CanDelete)
            {
                return;
            }

            this.SuspendLayout();
            // SelectedFiles is a copy, so removing items inside this loop does not alter the
            // collection being enumerated.
            foreach (ExportFile export in this.SelectedFiles)
            {
                // Relies on ExportFile keeping the same ListViewItem it was given in AddFiles.
                this.fileExportList.Items.Remove(export.ListViewItem);
            }

            this.ResumeLayout();

            this.OnFileCountChange();
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Gets whether a delete operation is permissible.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return this.fileExportList.SelectedItems.Count > 0;
            }
        }

        #endregion Context Menu

        #region File Export List

        /// <summary>
        /// Raised after one or more items has changed selection state.
        /// </summary>
        /// <param name="sender">The object that calls this method.</param>
        /// <param name="e">The <see cref="ListViewItemSelectionChangedEventHandler" /> that contains information
        /// about which items changed and whether or not it was selected.</param>
        private void FileExportListItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Enable or disable the delete buttons as necessary
            this.deleteFileToolStripMenuItem.Enabled = this.CanDelete;
            // ItemSelectionChanged fires once per affected item, so selecting several rows runs
            // this several times.
            this.removeFile.Enabled = this.CanDelete;

            // If the event exists, pass the selected files
            if (this.SelectedFileChange != null)
            {
                // Subscribers get a read-only snapshot of the selection at this moment.
                this.SelectedFileChange(this, new SelectedFileChangeEventArgs(this.SelectedFiles));
            }
        }

        #endregion File ExportList

        #region Add/Remove

        /// <summary>
        /// Show a dialog and allow the user to browse for a specific file.
        /// </summary>
        public void AddFile()
        {
            // Open the dialog
            DialogResult result = this.openFileDialog.ShowDialog();

            // Add the selected files
            if (result == DialogResult.OK)
            {
                // FileNames holds every picked file because the dialog allows multiple selection.
                this.AddFiles(this.openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// Show a dialog and allow the user to browse for a specific folder.
        /// </summary>
        public void AddFolder()
        {
            // Open the dialog
            DialogResult result = this.folderBrowserDialog.ShowDialog();

            // Add the selected files
            if (result == DialogResult.OK)
            {
                // Only files directly in the folder are listed; subfolders are not searched.
                // Non-log files are dropped by AddFiles.
                this.AddFiles(Directory.GetFiles(this.folderBrowserDialog.SelectedPath));
            }
        }

        /// <summary>
        /// Adds the array of files as convertable files to the list of files.
        /// </summary>
        /// <param name="files">File to convert.</param>
        private void AddFiles(string[] files)
        {
            // Process each file
            foreach (string file in files)
            {
                // Make sure it is a drumroll file
                if (string.Equals(Path.GetExtension(file), Directories.LogExtension, StringComparison.OrdinalIgnoreCase))
                {
                    // Create a ExportFile
                    ListViewItem item = new ListViewItem();
                    // The item is passed in so the file can later be removed from the list by
                    // reference.
                    ExportFile export = new ExportFile(file, item);

                    // Set the file in the list view
                    item.Text = export.ToString();
                    item.Tag = export;
                    // There is no duplicate check, so adding the same path again lists it twice.
                    this.fileExportList.Items.Add(item);

                    // Find or create the group for the file
                    ListViewGroup group = this.fileExportList.Groups[export.GroupName];
                    // The Groups indexer returns null for an unknown key. GroupName serves as both
                    // key and header.
                    if (group == null)
                    {
                        group = new ListViewGroup(export.GroupName, export.GroupName);
                        this.fileExportList.Groups.Add(group);
                    }

                    // Set the group
                    item.Group = group;
                }
            }

            // Raised even when no file matched, for example for a folder with no logs.
            this.OnFileCountChange();
        }

        #endregion Add/Remove

        #region Event Invocators

        /// <summary>
        /// Triggers the file count change event
        /// </summary>
        private void OnFileCountChange()
        {
            // Null when nothing is subscribed.
            if (this.FileCountChanged != null)
            {
                this.FileCountChanged(this, new EventArgs());
            }
        }

        #endregion
    }
}
