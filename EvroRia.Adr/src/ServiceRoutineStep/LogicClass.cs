/*
 * Runs a configured service routine over a required connection and stores its outputs as
 * troubleshooting data. Initialize looks up the routine, copies the configured inputs onto it by
 * position, subscribes to its completion event and starts it. The completion handler unsubscribes,
 * then either saves the outputs and enables Next, or stops troubleshooting with the exception
 * text. OnEnd also unsubscribes, so a step that ends early gets no late callback.
 */
using System;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr.ServiceRoutineStep
{
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        Service serviceRoutine = null;
        public Service ServiceRoutine { get { return serviceRoutine; } }

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            Executive.RequireConnection(NeedConnection.EnableNext);

            serviceRoutine = DataProvider.GetService(Properties.Item);

            // Set the configured service routine inputs.
            for (int i = 0; i < Properties.ServiceRoutineInputs.Count; i++)
            {
                // Inputs are paired by index, so the configured input list must not be longer than
                // the routine's own input list.
                ServiceInputValue serviceRoutineInput = serviceRoutine.InputValues[i];
                ServiceRoutineInput companaionInput = Properties.ServiceRoutineInputs[i];

                if (serviceRoutineInput.Choices != null && serviceRoutineInput.Choices.Count > 0)
                {
                    // For an input with choices, a stored raw value is mapped to the matching
                    // choice item. Without a raw value, or without choices, the configured value
                    // is assigned as it is.
                    if (companaionInput.RawValue != null)
                    {
                        serviceRoutineInput.Value = serviceRoutineInput.Choices.GetItemFromRawValue(companaionInput.RawValue);
                    }
                    else
                    {
                        serviceRoutineInput.Value = companaionInput.Value;
                    }
                }
                else
                {
                    serviceRoutineInput.Value = companaionInput.Value;
                }
            }

            serviceRoutine.ServiceCompleteEvent += new ServiceCompleteEventHandler(RunServiceRoutine_ServiceCompleteEvent);
            // The handler is attached before Execute, so a completion raised during or right after
            // the call is not missed.
            serviceRoutine.Execute(false);
        }

        void RunServiceRoutine_ServiceCompleteEvent(object sender, ResultEventArgs e)
        {
            // The handler detaches itself so it runs once per execution. Removing a new delegate
            // instance works because delegates compare equal by target and method.
            serviceRoutine.ServiceCompleteEvent -= new ServiceCompleteEventHandler(RunServiceRoutine_ServiceCompleteEvent);
            if (e.Succeeded)
            {
                UpdateTroubleshootingData();
                OnEnableNext(StatementResult.Next);
            }
            else
            {
                ExecutiveProvider.StopTroubleshooting(e.Exception.ToString());
            }
        }

        void UpdateTroubleshootingData()
        {
            // Store the service routine outputs.
            for (int i = 0; i < Properties.OutputRefs.Count; i++)
            {
                // Outputs are paired by index with OutputRefs. Each output is wrapped in
                // InstrumentData and added under its reference key.
                ServiceOutputValue outputValue = serviceRoutine.OutputValues[i];
                InstrumentData data = new InstrumentData(outputValue);
                Executive.CurrentTroubleshootingData.Add(Properties.OutputRefs[i], data);
            }
        }

        public override void OnEnd()
        {
            if (serviceRoutine != null)
            {
                // serviceRoutine stays null if Initialize never ran, hence the check before
                // unsubscribing.
                serviceRoutine.ServiceCompleteEvent -= new ServiceCompleteEventHandler(RunServiceRoutine_ServiceCompleteEvent);
            }
            base.OnEnd();
        }
    }
}
