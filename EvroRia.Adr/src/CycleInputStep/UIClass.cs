/*
 * Shows a cycle input step: the instrument name, a status text with a traffic-signal light, and
 * the current value, all redrawn each time the logic raises DataUpdated. FirstDisplay subscribes
 * to that event and draws once, and OnEnd unsubscribes. The first UpdateData call builds the
 * report entry, made of a pulse attribute, an Input instrument element and three empty value
 * nodes. Later calls write the value into the node that matches the logic's state, with a time
 * stamp, so each of the three readings has its own node.
 */
using EvroRia.Adr.IgnitionOnStep;
using System;
using EvroRia.Common;
using EvroRia.Interfaces;
using System.Xml;


namespace EvroRia.Adr.CycleInputStep
{
    partial class UIClass : Base
    {
        /// <summary>
        /// Report nodes for the three readings. While firstValueNode is null, UpdateData treats the
        /// report entry as not yet built.
        /// </summary>
        ReporterNode firstValueNode = null;
        ReporterNode secondValueNode = null;
        ReporterNode thirdValueNode = null;
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
            this.panelCycleInput.BackColor = Colors.ControlBackground;
        }

        public override void PopulateUI()
        {
            if (Properties.Item != null)
            {
                instrumentName.Text = Properties.Item.InstrumentName;
            }
            base.PopulateUI();
        }

        public override void FirstDisplay()
        {
            // OnEnd detaches this handler, and the explicit UpdateData call below draws the
            // current state before any event arrives.
            Logic.DataUpdated += new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            base.FirstDisplay();
            UpdateData();
        }

        /// <summary>
        /// Redraws by calling UpdateData directly, on whatever thread raised the event.
        /// </summary>
        void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Called only from the first UpdateData. It records the pulse setting and the instrument's
        /// data, then creates the three nodes that AddInstrumentValueToReporter fills.
        /// </summary>
        private void AddToReporter()
        {
            this.ReporterNode.AddAttribute("pulse", Properties.CurrentPulse.ToString());
            Reporter.CreateElementForInstrument("Input", this.ReporterNode, this.DataProvider.GetData(Properties.Item.Instrument));

            firstValueNode = this.ReporterNode.AddElement("FirstValue");
            secondValueNode = this.ReporterNode.AddElement("SecondValue");
            thirdValueNode = this.ReporterNode.AddElement("ThirdValue");
        }

        void UpdateData()
        {
            if (firstValueNode == null)
            {
                //First time data update after the display was created...
                AddToReporter();
            }
            

            //Handles State
            string currentState = GetCurrentState();
            // GetCurrentState returns null for any state it has no case for, and that is treated
            // as an error here.
            if (String.IsNullOrEmpty(currentState))
            {
                throw new InvalidOperationException("Invalid State");
            }
            status.Text = currentState;

            //Handles Value
            if (Properties.ItemData != null)
            {
                // The value is shown only when the item has data, and it is then written to a
                // report node if the state selects one.
                this.value.Text = Properties.ItemData.ToString();
                AddInstrumentValueToReporter();
            }
        }

        /// <summary>
        /// The node written is one step behind the state name: WaitForSecondValue writes
        /// FirstValue, WaitForFirstValueAgain writes SecondValue, and Done writes ThirdValue. In
        /// WaitForFirstValue no node is chosen and nothing is recorded.
        /// </summary>
        public void AddInstrumentValueToReporter()
        {
            ReporterNode node = null;
            switch (Logic.State)
            {
                case CurrentState.WaitForSecondValue:
                    node = firstValueNode;
                    break;
                case CurrentState.WaitForFirstValueAgain:
                    node = secondValueNode;
                    break;
                case CurrentState.Done:
                    node = thirdValueNode;
                    break;
            }

            if (node != null)
            {
                // Each update that arrives while the state is unchanged calls AddValue and
                // AddTimeAttribute on the same node again.
                node.AddValue(Properties.ItemData.ToString());
                node.AddTimeAttribute("Time");
            }
        }

        /// <summary>
        /// Maps the logic state to a status text and also sets the light: none while waiting for
        /// the first value, then red, then orange, and green once done.
        /// </summary>
        string GetCurrentState()
        {
            string currentState = null;
            
            switch (Logic.State)
            {
                case CurrentState.WaitForFirstValue:
                    currentState = EvroRia.Adr.Properties.Resources.CycleInputStep_Transition_WaitingForTheInitialState;
                    this.trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.None;
                    break;
                case CurrentState.WaitForSecondValue:
                    // The expected edge depends on the pulse setting. With Pulse.Off the second
                    // value waits for a high-low transition and the return to the first waits for
                    // low-high; for any other setting the two are swapped.
                    if (Properties.CurrentPulse == PropertiesClass.Pulse.Off)
                        currentState = EvroRia.Adr.Properties.Resources.CycleInputStep_Transition_WaitingForHighLowTransition;
                    else
                        currentState = EvroRia.Adr.Properties.Resources.CycleInputStep_Transition_WaitingForLowHighTransition;
                    this.trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Red;
                    break;
                case CurrentState.WaitForFirstValueAgain:
                    if (Properties.CurrentPulse == PropertiesClass.Pulse.Off)
                        currentState = EvroRia.Adr.Properties.Resources.CycleInputStep_Transition_WaitingForLowHighTransition;
                    else
                        currentState = EvroRia.Adr.Properties.Resources.CycleInputStep_Transition_WaitingForHighLowTransition;
                    this.trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Orange;
                    break;
                case CurrentState.Done:
                    currentState = EvroRia.Adr.Properties.Resources.CycleInputStep_Transition_CycleCompleted;
                    this.trafficSignal1.ActiveSignal = TrafficSignal.ActiveLight.Green;
                    break;
            }

            return currentState;
           
        }

        /// <summary>
        /// A new delegate for the same method and target compares equal, so this removes the
        /// handler attached in FirstDisplay.
        /// </summary>
        public override void OnEnd()
        {
            Logic.DataUpdated -= new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            base.OnEnd();
        }
    }
}
