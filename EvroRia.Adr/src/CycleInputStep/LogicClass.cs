using System;
using System.Globalization;

using SapiLayer1;
using EvroRia.Common;

namespace EvroRia.Adr.CycleInputStep
{
    /// <summary>
    /// Represents the logic class for CycleInputStep statement
    /// </summary>
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// This is an enumeration from which the state variable gets a value
        /// </summary>
        private enum Status
        {
            /// <summary>
            /// This is the First state
            /// </summary>
            First,
            /// <summary>
            /// This is the second state
            /// </summary>
            Second,
        }

        /// <summary>
        /// This variable holds a dataitem from which instrument is read
        /// </summary>
        DataItem dataItem;

        /// <summary>
        /// This variable contains the current state
        /// </summary>
        CurrentState state = new CurrentState();

        /// <summary>
        /// At the time of initalization, currentstate is set as WaitForFirstValue.
        /// </summary>
        internal CurrentState State
        {
            // The cycle goes from WaitForFirstValue to WaitForSecondValue, then
            // WaitForFirstValueAgain, then Done. Done is terminal.
            get
            {
                return state;
            }
        }

        /// <summary>
        /// This function is used to set up the data necessary in the LogicClass. The connection is done here.
        /// </summary>
        /// <param name="properties">Stores properties for the current logic class</param>
        /// <param name="container">base class for al the containers contained in this step</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            Executive.RequireConnection(NeedConnection.EnableNext);

            dataItem = DataProvider.GetData(this.Properties.Item.Instrument);
            this.Properties.Item.SetInstrumentInfo(dataItem);
            dataItem.UpdateEvent += new EventHandler<ResultEventArgs>(OnDataChanged);

            // Only choice-based instruments are accepted. Anything else is reported as an invalid
            // file.
            if (!(dataItem is InstrumentDataItem) || (dataItem.Choices == null))
            {
                throw new InvalidAdfException("CycleInputStep qualifier is not a choice-based instrument");
            }
            // A value already present is processed at once, so an input that is already in the
            // first state counts without waiting for an update.
            if (dataItem.Value != null)
            {
                OnDataChanged(this, null);
            }
        }

        /// <summary>
        /// This function is used to calculate the current status which can have only 2 possible values
        /// </summary>
        /// <param name="item">Data Item used to read data fromt he instrument</param>
        /// <param name="itemValue">Value read in the data item</param>
        /// <returns>The enumeration value - Status</returns>
        Status GetCurrentStatus(DataItem item, InstrumentValue itemValue)
        {
            double convertedValue;
            // A choice is compared by its raw value, which must parse as a number in the invariant
            // culture. Other values use the unscaled reading.
            if (itemValue.Value is Choice)
            {

                convertedValue = Convert.ToDouble(((Choice)itemValue.Value).RawValue, CultureInfo.InvariantCulture);
            }
            else
            {
                convertedValue = item.UnscaledValueAsDouble(itemValue.Value);
            }

            // With an Active pulse, a raw 0 is First and anything nonzero is Second. Otherwise
            // this is reversed. With Active, the readings 0, 1, 0 complete the cycle. Starting at
            // 1, the step waits until the first 0.
            if ((convertedValue == 0 && Properties.CurrentPulse == PropertiesClass.Pulse.On)
                || (convertedValue != 0 && Properties.CurrentPulse != PropertiesClass.Pulse.On))
            {
                return Status.First;
            }
            else
            {
                return Status.Second;
            }
        }

        /// <summary>
        /// This function is used to read the value of the instrument
        /// </summary>
        void ReadInstrumentValue()
        {
            if (dataItem.Value != null)
            {
                InstrumentValue itemValue = (InstrumentValue)dataItem.Value;
                Status currentStatus = GetCurrentStatus(dataItem, itemValue);

                Status state;

                // Each wait state needs one status. A reading that does not match is ignored, so
                // repeated values never advance the cycle.
                switch (State)
                {
                    case CurrentState.WaitForFirstValue:
                        state = Status.First;
                        break;
                    case CurrentState.WaitForSecondValue:
                        state = Status.Second;
                        break;
                    case CurrentState.WaitForFirstValueAgain:
                        state = Status.First;
                        break;
                    default:
                        throw new InvalidOperationException("Invalid state for the cycle input");
                }
                if (currentStatus == state)
                {
                    // The reading that advanced the cycle is kept so it can be displayed.
                    Properties.ItemData = itemValue.Value;
                    UpdateCurrentState(State);
                }
            }
        }
        
        /// <summary>
        /// This procedure is used to update the current status enumeration class based on the status value
        /// </summary>
        /// <param name="state">This is the status having two possuble values First and Second</param>
        void UpdateCurrentState(CurrentState state)
        {
            // Each matching reading advances exactly one state.
            switch (state)
            {
                case CurrentState.WaitForFirstValue:
                    this.state = CurrentState.WaitForSecondValue;
                    break;
                case CurrentState.WaitForSecondValue:
                    this.state = CurrentState.WaitForFirstValueAgain;
                    break;
                case CurrentState.WaitForFirstValueAgain:
                    this.state = CurrentState.Done;
                    break;
                default:
                    //this case will never be hit, but we'll return it to the
                    //same case anyway just in case.
                    this.state = CurrentState.Done;
                    break;
            }
        }

        /// <summary>
        /// This event is raised when there is change in data of the instrument
        /// </summary>
        /// <param name="sender">the object of teh class that called this function</param>
        /// <param name="e">The event data for the statement instrument used</param>
        void OnDataChanged(object sender, ResultEventArgs e)
        {
            ReadInstrumentValue();
            // The display refreshes on every update, whether or not the cycle advanced.
            OnDataUpdated(this, null);
            //  Move to complete once the full cycle has been seen
            if (State == CurrentState.Done)
            {
                //---Return
                OnEnableNext(StatementResult.Next);
                //---remove the event handler
                dataItem.UpdateEvent -= new EventHandler<ResultEventArgs>(OnDataChanged);
            }
        }

        /// <summary>
        /// This function is used to unsubscribe the dataitem for the event when the data updates
        /// </summary>
        public override void Unsubscribe()
        {
            dataItem.UpdateEvent -= new EventHandler<ResultEventArgs>(OnDataChanged);
            base.Unsubscribe();
        }
    }
}
