using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace EvroRia.Windows.Forms
{
  /// <summary>
  /// Name dialog for exporting graph to file.
  /// </summary>
  public class ExportReportDialog : LabelDialog
  {
    #region Destruction
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Windows Forms stuff
    private IContainer components;
    private Button buttonOpenFolder;
    private string obdReportPath;

    /// <summary>
    /// Adds only the open-folder button. The inherited LabelDialog controls already exist, and
    /// SetChildIndex 0 puts the new button in front of them.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportReportDialog));
      this.buttonOpenFolder = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // buttonOpenFolder
      // 
      resources.ApplyResources(this.buttonOpenFolder, "buttonOpenFolder");
      this.buttonOpenFolder.Name = "buttonOpenFolder";
      this.buttonOpenFolder.UseVisualStyleBackColor = true;
      this.buttonOpenFolder.Click += new System.EventHandler(this.buttonOpenFolder_Click);
      // 
      // ExportReportDialog
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.buttonOpenFolder);
      this.Name = "ExportReportDialog";
      this.Controls.SetChildIndex(this.buttonOpenFolder, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// The base constructors have already run LabelDialog's own InitializeComponent before this
    /// body runs.
    /// </summary>
    public ExportReportDialog(string defaultName, string title)
      : base(defaultName, title)
    {
      // Required for Windows Form Designer support.
      InitializeComponent();

      // Initialize the path to the OBD report folder.
      obdReportPath = Path.Combine(Common.Directories.UserData, "OBD Reports");

      // Enable the Open folder button iff the folder exists.
      buttonOpenFolder.Enabled = Directory.Exists(obdReportPath);
    }

    /// <summary>
    /// Enabled was decided once, at construction, so the folder is not checked again here.
    /// </summary>
    private void buttonOpenFolder_Click(object sender, EventArgs e)
    {
      // Open the OBD report folder using a Process to exec explorer.
      Process.Start(obdReportPath);
    }
    #endregion
  }
}
