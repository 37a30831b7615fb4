/*
 * Shows the ignition-on step as a traffic signal and a label that follow the ignition status
 * reported by the logic. FirstDisplay subscribes to the logic's DataUpdated event and then asks
 * for a status check. OnEnd removes the subscription. Each update turns the signal green with an
 * "ignition on" message, or red with a prompt, a reconnect attempt and a disabled Next.
 */
namespace EvroRia.Adr.IgnitionOnStep
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml;
    using EvroRia.Adr.Properties;
    using EvroRia.Common;


    /// <summary>
    /// This binds the generic statement UI to this step's properties and logic classes.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        #region Init

        public Base(StatementContainer container, XmlNode node) : base(container, node)
        {
        }

        #endregion
    }

    internal class UIClass : Base
    {
        private IContainer components = null;
        private TrafficSignal trafficSignal1;
        private Label IgnitionOn;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.trafficSignal1 = new EvroRia.Adr.IgnitionOnStep.TrafficSignal();
            this.IgnitionOn = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // trafficSignal1
            // 
            this.trafficSignal1.ActiveSignal = EvroRia.Adr.IgnitionOnStep.TrafficSignal.ActiveLight.Red;
            resources.ApplyResources(this.trafficSignal1, "trafficSignal1");
            this.trafficSignal1.LightSize = EvroRia.Adr.IgnitionOnStep.TrafficSignal.SizeOfLight.Medium;
            this.trafficSignal1.Name = "trafficSignal1";
            this.trafficSignal1.PositionFactor = 0.3;
            this.trafficSignal1.ShowOrangeLight = false;
            this.trafficSignal1.SignalBackground = EvroRia.Adr.IgnitionOnStep.TrafficSignal.ControlBackground.Black;
            // 
            // IgnitionOn
            // 
            resources.ApplyResources(this.IgnitionOn, "IgnitionOn");
            this.IgnitionOn.Name = "IgnitionOn";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.IgnitionOn);
            this.Controls.Add(this.trafficSignal1);
            this.Name = "UIClass";
            this.ResumeLayout(false);
        }

        #region Init

        public UIClass(StatementContainer container, XmlNode node) : base(container, node)
        {
            InitializeComponent();
            // This is set after InitializeComponent so it replaces any background the resources
            // applied.
            base.BackColor = Colors.ControlBackground;
        }

        #endregion

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            
            // The handler is attached before CheckStatus so that a status reported by that check
            // reaches it.
            Logic.DataUpdated += new System.EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            Logic.CheckStatus();
        }

        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            // Argument must be an IgnitionStatus. Any value other than On is handled as ignition
            // off.
            IgnitionStatus statusOfIgnition = (IgnitionStatus)e.Argument;

            if (statusOfIgnition == IgnitionStatus.On)
            {
                IgnitionOn.Text = EvroRia.Adr.Properties.Resources.MessageIgnitionIsON;
                trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Green;
            }
            else
            {
                // A reconnect is requested on every update that is not On.
                Executive.AutoConnect(this); // If the ignition is off, then re-connect to the ECU. 

                IgnitionOn.Text = EvroRia.Adr.Properties.Resources.MessagePleaseTurnTheIgnitionON;
                trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Red;
                // Only the off case changes Next here: it is disabled on the parent container.
                TControls.SetNext(false, ParentContainer);
            }
        }

        public override void OnEnd()
        {
            // A new delegate still removes the handler, because delegates are equal when their
            // target and method match.
            Logic.DataUpdated -= new System.EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            base.OnEnd();
        }
    }

}
