/*
 * Drives a monitor step. Each configured instrument is bound to its live data item, a countdown of
 * the WaitFor seconds is shown, and Next is enabled only after the countdown ends and every
 * instrument holds a valid value. Timer ticks and value events both update the timeElapsed and
 * isDataRead flags, so whichever finishes last calls OnEnableNext. ReadInstrumentDescriptors must
 * run after Initialize. After that, the latch timer or OnEnd stops reading once: it releases the
 * connection, drops the subscriptions and raises ReadingStopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;

using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr.MonitorStep
{
	internal sealed class LogicClass : StatementLogic<PropertiesClass>, IDisposable
	{	
        /// <summary>
        /// Maps each subscribed DataItem back to its instrument key, so an update event can find
        /// which instrument changed.
        /// </summary>
        private Dictionary<DataItem, string> dataItems = new Dictionary<DataItem, string>();
        private Timer timer;
        private DateTime startTime;
        private bool timeElapsed;
        private bool isDataRead;
        private ISynchronizeInvoke invokeProvider;
        private bool alreadyStopped;

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            // The connection is held until the statement completes; StopReading releases it by
            // calling CanDisconnect with the same value.
            Executive.RequireConnection(NeedConnection.StatementComplete);
            
            foreach (string key in Properties.MonitorData.Instruments.Keys)
            {
                DataItem item = DataProvider.GetData(Properties.MonitorData.Instruments[key].Instrument);
                Properties.MonitorData.Instruments[key].SetInstrumentInfo(item);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a DataItem that is already present, so this runs once per
        /// instance, and two keys must not resolve to the same DataItem.
        /// </summary>
        public void ReadInstrumentDescriptors(ISynchronizeInvoke invokeProvider)
        {
            this.invokeProvider = invokeProvider;
            if (Properties.WaitFor > 0)
            {
                timer = new Timer();
                // The timer ticks every second and keeps repeating until StopTimer.
                // SynchronizingObject raises Elapsed on the invoke provider's thread.
                timer.Interval = 1000;
                timer.SynchronizingObject = invokeProvider;
                timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                timer.Enabled = true;
                startTime = DateTime.Now;
                OnTimeChanged(Properties.WaitFor);            
            }
            else
            {
                // With no wait configured, the time condition counts as met at once.
                timeElapsed = true;
            }

            // Without a Sapi instance nothing is subscribed and isDataRead stays false, so neither
            // this method nor the timer enables Next.
            if (SapiManager.GlobalInstance.Sapi != null)
            {
                isDataRead = true;

                foreach (string key in Properties.MonitorData.Instruments.Keys)
                {                    
                    DataItem dataItem = DataProvider.GetData(Properties.MonitorData.Instruments[key].Instrument);

                    if (dataItem.Value != null)
                    {
                        UpdateValues(key, dataItem);
                    }
                    else
                    {
                        isDataRead = false;
                    }
                    
                    dataItem.UpdateEvent += OnDataChanged;
                    dataItems.Add(dataItem, key);
                }
         
                if (isDataRead && timeElapsed)
                {
                    OnEnableNext(StatementResult.Next);
                }                
            }
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Remaining time is measured from the tick's signal time. For example, WaitFor 5 with
            // 5.3 s elapsed gives -0.3, which is clamped to 0 below.
            TimeSpan elapsedTime = e.SignalTime.Subtract(startTime);
            double secRemaining = Properties.WaitFor - elapsedTime.TotalSeconds;
            if (secRemaining < 0)
            {
                secRemaining = 0;
            }
            OnTimeChanged(secRemaining);
            if (elapsedTime.TotalSeconds >= Properties.WaitFor)
            {
                StopTimer();
                
                timeElapsed = true;
                if (isDataRead)
                {
                    OnEnableNext(StatementResult.Next);
                }                
            }
        }

        private void StopTimer()
        {
            timer.Stop();
            timer.Elapsed -= OnTimedEvent;
            timer = null;
        }

        private void OnTimeChanged(double secRemaining)
        {
            // Math.Round uses banker's rounding here, so 2.6 shows as 3 and 2.5 shows as 2.
            double seconds = System.Math.Round(secRemaining, 0);

            UpdateEventArgs handlerEventArgs = new UpdateEventArgs(seconds);
            OnTimeDataUpdated(this, handlerEventArgs);
        }
        
        private void UpdateValues(string key, DataItem dataItem)
        {
            Properties.MonitorData.Instruments[key].SetValue(dataItem);

            MonitorUpdateData data = new MonitorUpdateData(key, dataItem);
            OnDataUpdated(this, new UpdateEventArgs(data));
        }
        
        private void OnDataChanged(object sender, ResultEventArgs e)
        {
            DataItem dataItem = sender as DataItem;

            // The flag first follows this item, then is cleared if any instrument still lacks a
            // valid value.
            isDataRead = dataItem.Value != null;
            if (dataItem.Value != null)
            {
                UpdateValues(dataItems[dataItem], dataItem);

                foreach (string key in Properties.MonitorData.Instruments.Keys)
                {
                    if (!Properties.MonitorData.Instruments[key].CurrentValueValid)
                    {
                        isDataRead = false;
                    }
                }

                // Next is enabled here only if the countdown is also over; otherwise the final
                // timer tick enables it later.
                if (isDataRead && timeElapsed)
                {
                    OnEnableNext(StatementResult.Next);
                }
            }
        }

        protected override void OnEnableNext(StatementResult result)
        {
            // Each call that reaches this point starts its own latch timer. Only the first one to
            // fire stops reading, because StopReading is guarded by alreadyStopped.
            if (Properties.LatchAfter > 0)
            {
                // Stop reading after the sampling time.
                // Create a one-shot timer that fires after the latch time.
                Timer latchTimer = new Timer();
                // LatchAfter is in seconds, so 3 becomes 3000 ms. AutoReset false makes the timer
                // fire only once.
                latchTimer.Interval = Properties.LatchAfter * 1000;
                latchTimer.SynchronizingObject = invokeProvider;
                latchTimer.Elapsed += new ElapsedEventHandler(latchTimer_Elapsed);
                latchTimer.AutoReset = false;            

                // Start the timer
                latchTimer.Enabled = true;
            }

            base.OnEnableNext(result);
        }

        /// <summary>
        /// This method is called when the timer event is raised
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        
        private void latchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stop reading values.
           
            StopReading();
        }

        private void StopReading()
        {
            // Keeps the latch timer and OnEnd from both stopping reading.
            if (!alreadyStopped)
            {
                alreadyStopped = true;

                Executive.CanDisconnect(NeedConnection.StatementComplete);
                Unsubscribe();

                if (ReadingStopped != null)
                {
                    ReadingStopped(this, null);
                }
            }
        }

        public event EventHandler ReadingStopped;

        public override void OnEnd()
        {
            StopReading();
            base.OnEnd();
        }
        
        public override void Unsubscribe()
        {            
            // Removes the update handlers from every DataItem subscribed in
            // ReadInstrumentDescriptors; the dictionary itself is kept.
            foreach (DataItem item in dataItems.Keys)
            {
                item.UpdateEvent -= OnDataChanged;
            }

            // StopTimer dereferences the timer, so it is skipped once the countdown has already
            // stopped and set the timer to null.
            if (timer != null)
            {
                StopTimer();
            }
            
            base.Unsubscribe();
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            GC.SuppressFinalize(this);
        }
	}
}
