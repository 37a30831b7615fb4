namespace EvroRia.Adr.ServiceRoutineStep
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.statusDisplay = new FormattedDisplay();
            this.panelOutput = new System.Windows.Forms.Panel();
            this.listViewOutputs = new System.Windows.Forms.ListView();
            this.OutputName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.Value = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.Unit = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panelOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.statusDisplay);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // statusDisplay
            // 
            resources.ApplyResources(this.statusDisplay, "statusDisplay");
            this.statusDisplay.Name = "statusDisplay";
            // 
            // panelOutput
            // 
            this.panelOutput.Controls.Add(this.listViewOutputs);
            this.panelOutput.Controls.Add(this.label1);
            resources.ApplyResources(this.panelOutput, "panelOutput");
            this.panelOutput.Name = "panelOutput";
            // 
            // listViewOutputs
            // 
            this.listViewOutputs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.OutputName,
            this.Value,
            this.Unit});
            resources.ApplyResources(this.listViewOutputs, "listViewOutputs");
            this.listViewOutputs.GridLines = true;
            this.listViewOutputs.Name = "listViewOutputs";
            this.listViewOutputs.UseCompatibleStateImageBehavior = false;
            this.listViewOutputs.View = System.Windows.Forms.View.Details;
            // 
            // OutputName
            // 
            resources.ApplyResources(this.OutputName, "OutputName");
            // 
            // Value
            // 
            resources.ApplyResources(this.Value, "Value");
            // 
            // Unit
            // 
            resources.ApplyResources(this.Unit, "Unit");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panelOutput);
            this.Controls.Add(this.panel1);
            this.Name = "UIClass";
            this.panel1.ResumeLayout(false);
            this.panelOutput.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelOutput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listViewOutputs;
        private System.Windows.Forms.ColumnHeader OutputName;
        private System.Windows.Forms.ColumnHeader Value;
        private System.Windows.Forms.ColumnHeader Unit;
        private FormattedDisplay statusDisplay;

    }
}
