namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    partial class TroubleshootingView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TroubleshootingView));
            this.troubleshootingControls = new TroubleshootingControls();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.iconType = new System.Windows.Forms.PictureBox();
            this.panelContent = new System.Windows.Forms.Panel();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iconType)).BeginInit();
            this.SuspendLayout();
            // 
            // troubleshootingControls
            // 
            resources.ApplyResources(this.troubleshootingControls, "troubleshootingControls");
            this.troubleshootingControls.Name = "troubleshootingControls";
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelHeader.Controls.Add(this.labelStatus);
            this.panelHeader.Controls.Add(this.iconType);
            resources.ApplyResources(this.panelHeader, "panelHeader");
            this.panelHeader.Name = "panelHeader";
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // iconType
            // 
            resources.ApplyResources(this.iconType, "iconType");
            this.iconType.Name = "iconType";
            this.iconType.TabStop = false;
            // 
            // panelContent
            // 
            resources.ApplyResources(this.panelContent, "panelContent");
            this.panelContent.Name = "panelContent";
            // 
            // TroubleshootingView
            // 
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.troubleshootingControls);
            this.Name = "TroubleshootingView";
            resources.ApplyResources(this, "$this");
            this.panelHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.iconType)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private TroubleshootingControls troubleshootingControls;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Panel panelContent;
        private System.Windows.Forms.PictureBox iconType;
        private System.Windows.Forms.Label labelStatus;

    }
}
