using EvroRia.Adr.IgnitionOnStep;
namespace EvroRia.Adr.IgnitionOffStep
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
            this.IgnitionOff = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // trafficSignal1
            // 
            this.trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Red;
            resources.ApplyResources(this.trafficSignal1, "trafficSignal1");
            this.trafficSignal1.LightSize = TrafficSignal.SizeOfLight.Medium;
            this.trafficSignal1.Name = "trafficSignal1";
            this.trafficSignal1.PositionFactor = 0.3;
            this.trafficSignal1.ShowOrangeLight = false;
            this.trafficSignal1.SignalBackground = TrafficSignal.ControlBackground.Black;
            // 
            // IgnitionOff
            // 
            resources.ApplyResources(this.IgnitionOff, "IgnitionOff");
            this.IgnitionOff.Name = "IgnitionOff";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.IgnitionOff);
            this.Controls.Add(this.trafficSignal1);
            this.Name = "UIClass";
            this.ResumeLayout(false);

        }

        #endregion

        private TrafficSignal trafficSignal1;
        private System.Windows.Forms.Label IgnitionOff;
    }
}
