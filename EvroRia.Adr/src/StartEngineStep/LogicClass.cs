/*
 * Waits for the engine to reach the requested state, started or stopped, by watching engine speed.
 * CheckEngineStatus subscribes to speed updates and then judges the current reading at once. That
 * first check and every later update go through SetNext. SetNext enables Next when the target
 * state is met; otherwise it disables Next and publishes the speed. OnEnd unsubscribes from the
 * updates.
 */
using System;
using SapiLayer1;
using EvroRia.Common;

namespace EvroRia.Adr.StartEngineStep
{
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        DataItem dataItem;

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            Executive.RequireConnection(NeedConnection.EnableNext);
        }

        public void CheckEngineStatus()
        {
            // START Check EngineSpeed
            dataItem = DataProvider.GetData(Settings.GetEngineSpeedQualifier(Connections.ActiveChannels));
            dataItem.UpdateEvent += new EventHandler<ResultEventArgs>(OnEngineSpeedChanged);
            // The first reading is judged unrounded, while later updates are rounded to whole
            // numbers before the check.
            SetNext(dataItem.ValueAsDouble(dataItem.Value));
        }

        void OnEngineSpeedChanged(object sender, ResultEventArgs e)
        {
            var enginespeed = Math.Round(dataItem.ValueAsDouble(dataItem.Value), 0);
            SetNext(enginespeed);
        }

        public override void OnEnd()
        {
            dataItem.UpdateEvent -= new EventHandler<ResultEventArgs>(OnEngineSpeedChanged);
            base.OnEnd();
        }

        /// <summary>
        /// Example: if StartSpeed were 600, a Start step enables Next at 650 but not at 590. A Stop
        /// step treats a speed of 0 or below, or NaN, as stopped.
        /// </summary>
        void SetNext(double speed)
        {
            // Ready to sure that the engine is running if engine is started
            // OR 
            // Ready to sure that the engine is stoped if engine is stoped
            if ((Properties.StatementType == EngineStatus.Start && speed >= Settings.StartSpeed) ||
                (Properties.StatementType == EngineStatus.Stop && (speed <= 0 || double.IsNaN(speed))))
            {
                OnUpdateEngineSpeed(-1);
                OnEnableNext(StatementResult.Next);
                return;
            }
            // Else disable next button
            else
            {
                // While the target is not met, Next stays disabled and the current speed is pushed
                // to listeners through OnDataUpdated.
                Container.TControls.SetNext(false);
                OnUpdateEngineSpeed(speed);
            }
        }

        private void OnUpdateEngineSpeed(double speed)
        {
            UpdateEventArgs arg = new UpdateEventArgs((object)speed);
            OnDataUpdated(this, arg);
        }
        // END Check EngineSpeed
    }
}
