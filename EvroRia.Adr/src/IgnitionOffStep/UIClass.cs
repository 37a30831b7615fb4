using EvroRia.Adr.IgnitionOnStep;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Adr.Properties;

namespace EvroRia.Adr.IgnitionOffStep
{
    /// <summary>
    /// The UI class for the Ignition Off Statement
    /// </summary>
    internal partial class UIClass : Base
    {
        public UIClass(StatementContainer container, XmlNode node) :
            base(container, node)
        {
            InitializeComponent();
            BackColor = Colors.ControlBackground;
        }

        /// <summary>
        /// Registers the event handler and checks the ignition status
        /// </summary>
        public override void FirstDisplay()
        {
            base.FirstDisplay();

            // The handler is attached before CheckStatus so any update raised by that check is
            // received.
            Logic.DataUpdated += Logic_DataUpdated;
            Logic.CheckStatus();
        }

        /// <summary>
        /// Updates the UI based on the event arguments
        /// </summary>
        /// <param name="e">the object containing the argument data</param>
        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            // The argument must be an IgnitionStatus; any other type throws InvalidCastException.
            IgnitionStatus status = (IgnitionStatus)e.Argument;

            // Any status other than Off shows the turn-off prompt and disables NEXT. The Off
            // branch does not enable NEXT here.
            if (status == IgnitionStatus.Off)
            {
                IgnitionOff.Text = EvroRia.Adr.Properties.Resources.MessageIgnitionIsOFF;
                trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Green;
            }
            else
            {
                IgnitionOff.Text = EvroRia.Adr.Properties.Resources.MessagePleaseTurnOFFTheIgnition;
                trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Red;
                TControls.SetNext(false, this.ParentContainer);
            }
        }

        /// <summary>
        /// Unregister the event handler
        /// </summary>
        public override void OnEnd()
        {
            // Detached at the end so a finished step no longer reacts to updates.
            Logic.DataUpdated -= Logic_DataUpdated;

            base.OnEnd();
        }
    }
}
