namespace EvroRia.Adr.MonitorStep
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
            this.dialSpeed = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialInstrument();
            this.instrumentList = new System.Windows.Forms.ListView();
            this.InstrumentName = new System.Windows.Forms.ColumnHeader();
            this.Value = new System.Windows.Forms.ColumnHeader();
            this.Unit = new System.Windows.Forms.ColumnHeader();
            this.monitorLabel = new System.Windows.Forms.Label();
            this.splitContainerMonitor = new System.Windows.Forms.SplitContainer();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.scratchPad = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Scratchpad();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.waitingTime = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel();
            this.displayText = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMonitor)).BeginInit();
            this.splitContainerMonitor.Panel1.SuspendLayout();
            this.splitContainerMonitor.Panel2.SuspendLayout();
            this.splitContainerMonitor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dialSpeed
            // 
            resources.ApplyResources(this.dialSpeed, "dialSpeed");
            this.dialSpeed.FontGroup = null;
            this.dialSpeed.FreezeValue = false;
            this.dialSpeed.Instrument = new EvroRia.Common.Qualifier(EvroRia.Common.QualifierTypes.Instrument, null, null);
            this.dialSpeed.Name = "dialSpeed";
            this.dialSpeed.UnitAlignment = System.Drawing.StringAlignment.Near;
            // 
            // instrumentList
            // 
            this.instrumentList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.InstrumentName,
            this.Value,
            this.Unit});
            resources.ApplyResources(this.instrumentList, "instrumentList");
            this.instrumentList.GridLines = true;
            this.instrumentList.Name = "instrumentList";
            this.instrumentList.UseCompatibleStateImageBehavior = false;
            this.instrumentList.View = System.Windows.Forms.View.Details;
            // 
            // InstrumentName
            // 
            resources.ApplyResources(this.InstrumentName, "InstrumentName");
            // 
            // Value
            // 
            resources.ApplyResources(this.Value, "Value");
            // 
            // Unit
            // 
            resources.ApplyResources(this.Unit, "Unit");
            // 
            // monitorLabel
            // 
            resources.ApplyResources(this.monitorLabel, "monitorLabel");
            this.monitorLabel.BackColor = System.Drawing.SystemColors.Window;
            this.monitorLabel.Name = "monitorLabel";
            // 
            // splitContainerMonitor
            // 
            resources.ApplyResources(this.splitContainerMonitor, "splitContainerMonitor");
            this.splitContainerMonitor.Name = "splitContainerMonitor";
            // 
            // splitContainerMonitor.Panel1
            // 
            this.splitContainerMonitor.Panel1.Controls.Add(this.instrumentList);
            // 
            // splitContainerMonitor.Panel2
            // 
            this.splitContainerMonitor.Panel2.Controls.Add(this.dialSpeed);
            // 
            // splitContainerMain
            // 
            this.tableLayoutPanel.SetColumnSpan(this.splitContainerMain, 3);
            resources.ApplyResources(this.splitContainerMain, "splitContainerMain");
            this.splitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerMain.Name = "splitContainerMain";
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.scratchPad);
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.splitContainerMonitor);
            // 
            // scratchPad
            // 
            resources.ApplyResources(this.scratchPad, "scratchPad");
            this.scratchPad.Name = "scratchPad";
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.splitContainerMain, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.monitorLabel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.waitingTime, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.displayText, 0, 1);
            this.tableLayoutPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // waitingTime
            // 
            this.waitingTime.Alignment = System.Drawing.StringAlignment.Far;
            resources.ApplyResources(this.waitingTime, "waitingTime");
            this.waitingTime.FontGroup = "";
            this.waitingTime.LineAlignment = System.Drawing.StringAlignment.Center;
            this.waitingTime.Name = "waitingTime";
            this.waitingTime.ShowBorder = false;
            // 
            // displayText
            // 
            this.displayText.Alignment = System.Drawing.StringAlignment.Near;
            this.tableLayoutPanel.SetColumnSpan(this.displayText, 3);
            resources.ApplyResources(this.displayText, "displayText");
            this.displayText.FontGroup = "";
            this.displayText.LineAlignment = System.Drawing.StringAlignment.Center;
            this.displayText.Name = "displayText";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "UIClass";
            this.splitContainerMonitor.Panel1.ResumeLayout(false);
            this.splitContainerMonitor.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMonitor)).EndInit();
            this.splitContainerMonitor.ResumeLayout(false);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView instrumentList;
        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.DialInstrument dialSpeed;
        private System.Windows.Forms.ColumnHeader InstrumentName;
        private System.Windows.Forms.ColumnHeader Value;
        private System.Windows.Forms.ColumnHeader Unit;
        private System.Windows.Forms.Label monitorLabel;
        private System.Windows.Forms.SplitContainer splitContainerMonitor;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Scratchpad scratchPad;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel waitingTime;
        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ScalingLabel displayText;
    }
}
