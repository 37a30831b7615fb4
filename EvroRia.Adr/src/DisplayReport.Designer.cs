namespace EvroRia.Adr
{
    partial class DisplayReport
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayReport));
            this.browserDisplayReport = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // browserDisplayReport
            // 
            resources.ApplyResources(this.browserDisplayReport, "browserDisplayReport");
            this.browserDisplayReport.IsWebBrowserContextMenuEnabled = false;
            this.browserDisplayReport.MinimumSize = new System.Drawing.Size(30, 31);
            this.browserDisplayReport.Name = "browserDisplayReport";
            // 
            // DisplayReport
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browserDisplayReport);
            this.Name = "DisplayReport";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.WebBrowser browserDisplayReport;
    }
}
