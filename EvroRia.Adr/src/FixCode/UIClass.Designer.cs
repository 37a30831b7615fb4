namespace EvroRia.Adr.FixCode
{
    partial class UIClass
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.faultCodePanel = new System.Windows.Forms.Panel();
            this.Label = new System.Windows.Forms.Label();
            this.faultCodeName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.labelPanel = new System.Windows.Forms.Panel();
            this.faultList = new System.Windows.Forms.ListView();
            this.mode = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.number = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.faultCodePanel.SuspendLayout();
            this.labelPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // faultCodePanel
            // 
            this.faultCodePanel.Controls.Add(this.Label);
            resources.ApplyResources(this.faultCodePanel, "faultCodePanel");
            this.faultCodePanel.Name = "faultCodePanel";
            // 
            // Label
            // 
            resources.ApplyResources(this.Label, "Label");
            this.Label.Name = "Label";
            // 
            // faultCodeName
            // 
            resources.ApplyResources(this.faultCodeName, "faultCodeName");
            // 
            // labelPanel
            // 
            this.labelPanel.Controls.Add(this.faultList);
            resources.ApplyResources(this.labelPanel, "labelPanel");
            this.labelPanel.Name = "labelPanel";
            // 
            // faultList
            // 
            this.faultList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.faultCodeName,
            this.mode,
            this.number});
            resources.ApplyResources(this.faultList, "faultList");
            this.faultList.FullRowSelect = true;
            this.faultList.GridLines = true;
            this.faultList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.faultList.MultiSelect = false;
            this.faultList.Name = "faultList";
            this.faultList.UseCompatibleStateImageBehavior = false;
            this.faultList.View = System.Windows.Forms.View.Details;
            this.faultList.SelectedIndexChanged += new System.EventHandler(this.faultList_SelectedIndexChanged);
            // 
            // mode
            // 
            resources.ApplyResources(this.mode, "mode");
            // 
            // number
            // 
            resources.ApplyResources(this.number, "number");
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.labelPanel);
            this.Controls.Add(this.faultCodePanel);
            this.Name = "UIClass";
            this.faultCodePanel.ResumeLayout(false);
            this.faultCodePanel.PerformLayout();
            this.labelPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.Panel faultCodePanel;
        private System.Windows.Forms.Label Label;
        private System.Windows.Forms.ColumnHeader faultCodeName;
        private System.Windows.Forms.Panel labelPanel;
        private System.Windows.Forms.ListView faultList;
        private System.Windows.Forms.ColumnHeader mode;
        private System.Windows.Forms.ColumnHeader number;
    }
}
