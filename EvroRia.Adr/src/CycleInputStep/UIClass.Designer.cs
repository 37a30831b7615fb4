using EvroRia.Adr.IgnitionOnStep;
namespace EvroRia.Adr.CycleInputStep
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
            this.trafficSignal1 = new TrafficSignal();
            this.panelCycleInput = new System.Windows.Forms.Panel();
            this.labelInstrumentName = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.status = new System.Windows.Forms.Label();
            this.value = new System.Windows.Forms.Label();
            this.instrumentName = new System.Windows.Forms.Label();
            this.labelValue = new System.Windows.Forms.Label();
            this.labelCycleInput = new System.Windows.Forms.Label();
            this.panelCycleInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // trafficSignal1
            // 
            this.trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Red;
            resources.ApplyResources(this.trafficSignal1, "trafficSignal1");
            this.trafficSignal1.LightSize = TrafficSignal.SizeOfLight.Medium;
            this.trafficSignal1.Name = "trafficSignal1";
            this.trafficSignal1.SignalBackground = TrafficSignal.ControlBackground.Black;
            // 
            // panelCycleInput
            // 
            this.panelCycleInput.Controls.Add(this.trafficSignal1);
            this.panelCycleInput.Controls.Add(this.labelInstrumentName);
            this.panelCycleInput.Controls.Add(this.labelStatus);
            this.panelCycleInput.Controls.Add(this.status);
            this.panelCycleInput.Controls.Add(this.value);
            this.panelCycleInput.Controls.Add(this.instrumentName);
            this.panelCycleInput.Controls.Add(this.labelValue);
            this.panelCycleInput.Controls.Add(this.labelCycleInput);
            resources.ApplyResources(this.panelCycleInput, "panelCycleInput");
            this.panelCycleInput.Name = "panelCycleInput";
            // 
            // labelInstrumentName
            // 
            resources.ApplyResources(this.labelInstrumentName, "labelInstrumentName");
            this.labelInstrumentName.Name = "labelInstrumentName";
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // status
            // 
            resources.ApplyResources(this.status, "status");
            this.status.Name = "status";
            // 
            // value
            // 
            resources.ApplyResources(this.value, "value");
            this.value.Name = "value";
            // 
            // instrumentName
            // 
            this.instrumentName.AutoEllipsis = true;
            resources.ApplyResources(this.instrumentName, "instrumentName");
            this.instrumentName.Name = "instrumentName";
            // 
            // labelValue
            // 
            resources.ApplyResources(this.labelValue, "labelValue");
            this.labelValue.Name = "labelValue";
            // 
            // labelCycleInput
            // 
            resources.ApplyResources(this.labelCycleInput, "labelCycleInput");
            this.labelCycleInput.Name = "labelCycleInput";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panelCycleInput);
            this.Name = "UIClass";
            this.panelCycleInput.ResumeLayout(false);
            this.panelCycleInput.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private TrafficSignal trafficSignal1;
        private System.Windows.Forms.Panel panelCycleInput;
        private System.Windows.Forms.Label labelInstrumentName;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label status;
        private System.Windows.Forms.Label value;
        private System.Windows.Forms.Label instrumentName;
        private System.Windows.Forms.Label labelValue;
        private System.Windows.Forms.Label labelCycleInput;
    }
}
