namespace EvroRia.FileConversion
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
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
        /// Container for the components
        /// </summary>
        private IContainer components;

        /// <summary>
        /// List of files to export
        /// </summary>
        private ListView fileExportList;

        /// <summary>
        /// Container for the toolbar
        /// </summary>
        private ToolStrip toolStrip1;

        /// <summary>
        /// Column for file names
        /// </summary>
        private ColumnHeader fileNameColumn;

        /// <summary>
        /// Add file button
        /// </summary>
        private ToolStripButton addFile;

        /// <summary>
        /// Add folder button
        /// </summary>
        private ToolStripButton addFolder;

        /// <summary>
        /// Seperator between toolbar buttons
        /// </summary>
        private ToolStripSeparator toolStripSeparator3;

        /// <summary>
        /// Remove file button
        /// </summary>
        private ToolStripButton removeFile;

		/// <summary>
		///  A right click context menu
		/// </summary>
		private ContextMenuStrip addRemoveContextMenu;

        /// <summary>
        /// 'Add new file' menu option
        /// </summary>
        private ToolStripMenuItem addNewFileToolStripMenuItem1;

	    /// <summary>
	    /// 'Add Folder'
	    /// </summary>
	    private ToolStripMenuItem addNewFolderToolStripMenuItem1;

        /// <summary>
        /// Separator in the context menu
        /// </summary>
        private ToolStripSeparator toolStripSeparator2;

        /// <summary>
        /// Delete files
        /// </summary>
        private ToolStripMenuItem deleteFileToolStripMenuItem;
		
        /// <summary>
        /// Dialog to let the user browse for files
        /// </summary>
        private FolderBrowserDialog folderBrowserDialog;

		/// <summary>
		/// Dialog to let the user select multiple files
		/// </summary>
		private OpenFileDialog openFileDialog;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileManager));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.addFile = new System.Windows.Forms.ToolStripButton();
            this.addFolder = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.removeFile = new System.Windows.Forms.ToolStripButton();
            this.fileExportList = new System.Windows.Forms.ListView();
            this.fileNameColumn = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.addRemoveContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addNewFileToolStripMenuItem1 = ((System.Windows.Forms.ToolStripMenuItem)(new System.Windows.Forms.ToolStripMenuItem()));
            this.addNewFolderToolStripMenuItem1 = ((System.Windows.Forms.ToolStripMenuItem)(new System.Windows.Forms.ToolStripMenuItem()));
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteFileToolStripMenuItem = ((System.Windows.Forms.ToolStripMenuItem)(new System.Windows.Forms.ToolStripMenuItem()));
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.toolStrip1.SuspendLayout();
            this.addRemoveContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFile,
            this.addFolder,
            this.toolStripSeparator3,
            this.removeFile});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabStop = true;
            // 
            // addFile
            // 
            this.addFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.addFile, "addFile");
            this.addFile.Name = "addFile";
            this.addFile.Click += new System.EventHandler(this.AddFileClick);
            // 
            // addFolder
            // 
            this.addFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.addFolder, "addFolder");
            this.addFolder.Name = "addFolder";
            this.addFolder.Click += new System.EventHandler(this.AddFolderClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // removeFile
            // 
            this.removeFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.removeFile, "removeFile");
            this.removeFile.Name = "removeFile";
            this.removeFile.Click += new System.EventHandler(this.RemoveFileClick);
            // 
            // fileExportList
            // 
            this.fileExportList.AllowColumnReorder = true;
            this.fileExportList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.fileNameColumn});
            this.fileExportList.ContextMenuStrip = this.addRemoveContextMenu;
            resources.ApplyResources(this.fileExportList, "fileExportList");
            this.fileExportList.FullRowSelect = true;
            this.fileExportList.HideSelection = false;
            this.fileExportList.Name = "fileExportList";
            this.fileExportList.ShowItemToolTips = true;
            this.fileExportList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.fileExportList.UseCompatibleStateImageBehavior = false;
            this.fileExportList.View = System.Windows.Forms.View.Details;
            this.fileExportList.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.FileExportListItemSelectionChanged);
            // 
            // fileNameColumn
            // 
            resources.ApplyResources(this.fileNameColumn, "fileNameColumn");
            // 
            // addRemoveContextMenu
            // 
            this.addRemoveContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addNewFileToolStripMenuItem1,
            this.addNewFolderToolStripMenuItem1,
            this.toolStripSeparator2,
            this.deleteFileToolStripMenuItem});
            this.addRemoveContextMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.addRemoveContextMenu, "addRemoveContextMenu");
            //
            // addNewFileToolStripMenuItem1
            //
            this.addNewFileToolStripMenuItem1.Name = "addNewFileToolStripMenuItem1";
            resources.ApplyResources(this.addNewFileToolStripMenuItem1, "addNewFileToolStripMenuItem1");
            this.addNewFileToolStripMenuItem1.Click += new System.EventHandler(this.AddFileClick);
            //
            // addNewFolderToolStripMenuItem1
            //
            this.addNewFolderToolStripMenuItem1.Name = "addNewFolderToolStripMenuItem1";
            resources.ApplyResources(this.addNewFolderToolStripMenuItem1, "addNewFolderToolStripMenuItem1");
            this.addNewFolderToolStripMenuItem1.Click += new System.EventHandler(this.AddFolderClick);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // deleteFileToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteFileToolStripMenuItem, "deleteFileToolStripMenuItem");
            this.deleteFileToolStripMenuItem.Name = "deleteFileToolStripMenuItem";
            this.deleteFileToolStripMenuItem.Click += new System.EventHandler(this.RemoveFileClick);
            // 
            // folderBrowserDialog
            // 
            resources.ApplyResources(this.folderBrowserDialog, "folderBrowserDialog");
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "DrumrollLog";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            this.openFileDialog.Multiselect = true;
            this.openFileDialog.ShowHelp = true;
            this.openFileDialog.SupportMultiDottedExtensions = true;
            // 
            // FileManager
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fileExportList);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FileManager";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.addRemoveContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
