using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A button representing a file attachment in an operator manual panel.
    /// </summary>
    public class AttachmentButton : Button
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Gets or sets the file name of the attachment.
        /// </summary>
        [Description("The attachment to show when the button is pressed")]
        [Category("Behavior")]
        [DefaultValue(null)]
        [Localizable(true)]
        public string FileName { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttachmentButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The path is first tried as given, which resolves relative paths against the current
        /// working directory. After that, only the folder of the nearest enclosing CustomPanel's
        /// file is tried. If the file is not there, the search stops rather than climbing further.
        /// On failure, path is empty.
        /// </summary>
        private bool TryResolvePath(string file, out string path)
        {
            if (File.Exists(file))
            {
                path = file;
                return true;
            }

            Control parent = this.Parent;
            while (parent != null)
            {
                
                if (parent is CustomPanel p)              
                {
                    var relPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(p.PanelFile.FilePath), FileName);
                    if (!File.Exists(relPath))
                    {
                        break;
                    }
                    path = relPath;
                    return true;
                }
                parent = parent.Parent;
            }
            path = string.Empty;
            return false;
        }

        /// <summary>
        /// Handles button clicks.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnClick(EventArgs e)
        {
            // A null FileName shows the "no content" message instead of attempting resolution.
            if (FileName != null)
            {
                if (TryResolvePath(FileName, out string resolvedPath))
                {
                    // Process.Start opens the file with the application the shell associates with
                    // it.
                    Process.Start(resolvedPath);
                }
                else
                {
                    ControlHelpers.ShowMessageBox(this, 
                        String.Format(CultureInfo.CurrentCulture, Resources.Format_UnableToLocateFile, Environment.NewLine, FileName),
                         MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
                }
            }
            else
            {
                ControlHelpers.ShowMessageBox(this, 
                    Resources.Message_NoContentConfigured,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
            }
            // Click handlers run after the file is opened or the error is shown, whichever
            // happened.
            base.OnClick(e);
        }

        /// <summary>
        /// Clean  up the resources used.
        /// </summary>
        /// <param name="disposing">Dispose managed resources.</param>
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
        }

        #endregion
    }
}
