namespace EvroRia.Adr
{
    public partial class StatementUIContainer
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatementUIContainer));
            this.statementPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // statementPanel
            // 
            resources.ApplyResources(this.statementPanel, "statementPanel");
            this.statementPanel.Name = "statementPanel";
            // 
            // StatementUIContainer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statementPanel);
            this.Name = "StatementUIContainer";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel statementPanel;




    }
}
