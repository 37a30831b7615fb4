namespace EvroRia.Adr.FaultCodeCondition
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
            this.instrumentList = new System.Windows.Forms.ListView();
            this.labelCheckCode = new System.Windows.Forms.Label();
            System.Windows.Forms.Panel faultcodePanel;
            faultcodePanel = new System.Windows.Forms.Panel();
            System.Windows.Forms.ColumnHeader FaultCodeName;
            FaultCodeName = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader Spn;
            Spn = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader Fmi;
            Fmi = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.Panel Panel;
            Panel = new System.Windows.Forms.Panel();
            faultcodePanel.SuspendLayout();
            Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // faultcodePanel
            // 
            faultcodePanel.Controls.Add(this.instrumentList);
            resources.ApplyResources(faultcodePanel, "faultcodePanel");
            faultcodePanel.Name = "faultcodePanel";
            // 
            // instrumentList
            // 
            this.instrumentList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            FaultCodeName,
            Spn,
            Fmi});
            resources.ApplyResources(this.instrumentList, "instrumentList");
            this.instrumentList.GridLines = true;
            this.instrumentList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.instrumentList.Name = "instrumentList";
            this.instrumentList.UseCompatibleStateImageBehavior = false;
            this.instrumentList.View = System.Windows.Forms.View.Details;
            // 
            // FaultCodeName
            // 
            resources.ApplyResources(FaultCodeName, "FaultCodeName");
            // 
            // Spn
            // 
            resources.ApplyResources(Spn, "Spn");
            // 
            // Fmi
            // 
            resources.ApplyResources(Fmi, "Fmi");
            // 
            // Panel
            // 
            Panel.Controls.Add(this.labelCheckCode);
            resources.ApplyResources(Panel, "Panel");
            Panel.Name = "Panel";
            // 
            // labelCheckCode
            // 
            resources.ApplyResources(this.labelCheckCode, "labelCheckCode");
            this.labelCheckCode.Name = "labelCheckCode";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(faultcodePanel);
            this.Controls.Add(Panel);
            this.Name = "UIClass";
            faultcodePanel.ResumeLayout(false);
            Panel.ResumeLayout(false);
            Panel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ListView instrumentList;
        private System.Windows.Forms.Label labelCheckCode;
    }
}
