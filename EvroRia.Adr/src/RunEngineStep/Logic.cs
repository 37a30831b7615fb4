using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;

using EvroRia.Common;

using SapiLayer1;

namespace EvroRia.Adr.RunEngineStep
{
    /// <summary>
    /// Contains the behavior logic for the statement RunEngineStep
    /// </summary>
    /// <remarks>
    /// RunEngineStep instructs the Service Tool to prompt the user to operate the engine at a specified
    /// engine speed or until it runs. Before prompting the user, the Service Tool executes the service
    /// routine, 'Set Engine Speed.' When in a Range step, onEnter is supported for this statement.
    /// </remarks>
    sealed class LogicClass : StatementLogic<PropertiesClass>, IDisposable
    {
        DataItem dataItem;
        Double currentSpeed;
        ServiceCollection serviceCollection;
        bool timerRequired;
        System.Timers.Timer timer;
        DateTime startTime;

        /// <summary>
        /// This method is overridden and used to initialize the RunEngineStep statement.
        /// </summary>
        /// <param name="properties">Component that holds Properties for the RunEngineStep statement</param>
        /// <param name="container">Base class used to hold other statements contained within this statement</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            Executive.RequireConnection(NeedConnection.EnableNext);

            // A positive Speed means the Set Engine Speed routine runs first, and the hold timer
            // is armed only after that routine reports success. Zero or below skips the routine,
            // so the timer is armed at once and starts as soon as any positive speed is read.
            if (Properties.Speed > 0)
            {
                ServiceList list = Settings.GetSetEngineSpeedServiceList(Properties.EcusRequired);
                if (list != null)
                {
                    Channel server = DataProvider.GetChannelOfEcu(list.Ecu);

                    // Setting the speed
                    this.serviceCollection = server.Services;
                    // The speed is put into the {0} placeholder of the service list's format
                    // string. InvariantCulture makes the command text the same on every user
                    // locale.
                    string speedCommand = string.Format(CultureInfo.InvariantCulture, list.List, Properties.Speed);

                    serviceCollection.Execute(speedCommand, false);
                    // The handler removes itself on its first call, so one Initialize handles at
                    // most one completion.
                    serviceCollection.ServiceCompleteEvent += new ServiceCompleteEventHandler(Services_ServiceCompleteEvent);
                }
                // The full hold time is reported before any countdown, so the display shows it
                // straight away.
                OnTimeChanged(Properties.Time);
            }
            else
            {
                this.timerRequired = true;
            }

            // The speed reading is always watched, even when no speed routine runs, because both
            // modes depend on it.
            dataItem = DataProvider.GetData(Settings.GetEngineSpeedQualifier(Connections.ActiveChannels));
            dataItem.UpdateEvent += new EventHandler<ResultEventArgs>(OnEngineSpeed_DataChanged);
            // The handler never reads its arguments, so calling it directly with null evaluates
            // the value the item already holds.
            this.OnEngineSpeed_DataChanged(this, null);
        }

        /// <summary>
        /// With Speed zero or below, any positive reading counts as running. Otherwise the rounded
        /// reading must be within AcceptableError of the target, inclusive: a target of 1000 with
        /// an error of 50 passes from 950 to 1050. NaN fails both tests because comparisons with
        /// NaN are false.
        /// </summary>
        bool SpeedInRange()
        {
            if (Properties.Speed <= 0)
            {
                //  return true if the speed is greater than 0
                return currentSpeed > 0;
            }
            else
            {
                return Math.Abs(currentSpeed - Properties.Speed) <= Settings.AcceptableError;
            }
        }

        /// <summary>
        /// Called from the CCP thread when new data has arrived for the qualifier.
        /// </summary>
        void OnEngineSpeed_DataChanged(object sender, ResultEventArgs e)
        {
            if (dataItem.Value == null)
            {
                // NaN keeps SpeedInRange false, so no timer starts until a real reading arrives.
                currentSpeed = Double.NaN;
                return;
            }

            // Rounding to whole units means a reading such as 0.4 counts as exactly zero in the
            // stop check below.
            currentSpeed = Math.Round(dataItem.ValueAsDouble(dataItem.Value), 0);

            // If engine speed is 0 (within tolerance), cancel the timer.
            if ((currentSpeed == 0) && (this.timer != null))
            {
                // A stop during the hold restarts it. The flag is raised again and the full time
                // is reported, so the countdown begins again once the speed is back in range.
                this.StopTimer();
                this.timerRequired = true;
                this.OnTimeChanged(this.Properties.Time);
                return;
            }

            if (this.timerRequired)
            {
                if (SpeedInRange())
                {
                    // Clearing the flag first keeps later updates from starting a second timer
                    // while this one runs.
                    this.timerRequired = false;

                    // A Time of zero or less means no hold, so the step completes on the first
                    // in-range reading.
                    if (Properties.Time <= 0)
                    {
                        OnEnableNext(StatementResult.Next);
                    }
                    else
                    {
                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                        // OnTimedEvent runs off the data thread. It ticks once per second.
                        this.timer = new System.Timers.Timer();
                        this.timer.Elapsed += new ElapsedEventHandler(this.OnTimedEvent);
                        this.timer.Interval = 1000;
                        this.timer.Enabled = true;
                        // Each tick measures its SignalTime against this start, so the countdown
                        // follows the clock and not the number of ticks.
                        this.startTime = DateTime.Now;
                    }
                    this.OnTimeChanged((int)this.Properties.Time);
                }
            }
        }

        void Services_ServiceCompleteEvent(object sender, ResultEventArgs e)
        {
            serviceCollection.ServiceCompleteEvent -= new ServiceCompleteEventHandler(Services_ServiceCompleteEvent);

            // Only a successful routine arms the timer. The direct call checks the current reading
            // at once, in case the engine is already at speed.
            if (e.Succeeded == true) 
            {
                timerRequired = true;
                this.OnEngineSpeed_DataChanged(this, null);
                Executive.EngineRunningHigh = true;
            }
            else
            {
                ExecutiveProvider.StopTroubleshooting(e.Exception.ToString());
            }
        }

        // Every second the remaining time is reported, and once the required time
        // has elapsed the statement moves on to the next step.
        void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            //  Check to see if time has elapsed
            DateTime currentTime = e.SignalTime;

            TimeSpan ts = currentTime.Subtract(this.startTime);

            double lenTime = this.Properties.Time;
            // Remaining time is clamped at zero. With Time 30 and 12.4 s elapsed, 17.6 is reported
            // and then rounded to 18.
            double diffSeconds = lenTime - ts.TotalSeconds;
            if( diffSeconds < 0 )
                diffSeconds = 0;

            this.OnTimeChanged(diffSeconds);

            // The step completes on the first tick at or past the hold time, which with one-second
            // ticks can be up to about a second late.
            if (ts.TotalSeconds >= lenTime)
            {                
                this.StopTimer();                
                OnEnableNext(StatementResult.Next);                
            }
        }

        /// <summary>
        /// Stop the timer and release it.
        /// </summary>
        void StopTimer()
        {
            this.timer.Stop();
            this.timer.Elapsed -= new ElapsedEventHandler(this.OnTimedEvent);
            // A null timer is how the zero-speed check and Dispose tell that no hold is running.
            this.timer = null;
        }
        
        /// <summary>
        /// Raise the needed events for when the time changes
        /// </summary>
        /// <param name="secRemaining">number of seconds to record for this time change</param>
        void OnTimeChanged(double secRemaining)
        {
            // Math.Round rounds to even by default: 17.6 becomes 18, and 2.5 becomes 2.
            double dVal = Math.Round(secRemaining, 0);
            UpdateEventArgs args = new UpdateEventArgs(dVal);
            
            this.OnDataUpdated(this, args);                        
        }

        /// <summary>
        /// This procedure is overridden and used to end a Run Engine Step statement
        /// </summary>
        public override void OnEnd()
        {
            // Handlers are detached so late events from the routine, the speed item or the timer
            // do not reach a step that has ended.
            if (serviceCollection != null)
            {
                serviceCollection.ServiceCompleteEvent -= new ServiceCompleteEventHandler(Services_ServiceCompleteEvent);
            }

            if (dataItem != null)
            {
                dataItem.UpdateEvent -= new EventHandler<ResultEventArgs>(OnEngineSpeed_DataChanged);
            }

            if (this.timer != null)
            {
                this.timer.Elapsed -= new ElapsedEventHandler(this.OnTimedEvent);
            }

            base.OnEnd();
        }

        /// <summary>
        /// This procedure is used to dispose the timer if it exists
        /// </summary>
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

    /// <summary>
    /// Contains the class for seconds remaining on the timer.
    /// </summary>
    /// <remarks>
    /// This class provides the seconds remaining as a readonly property.
    /// </remarks>
    public class TimerEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the number of seconds remaining on the timer.
        /// </summary>
        int secondsRemaining;

        /// <summary>
        /// Returns a value that contains the amount of seconds remaining on the timer.
        /// </summary>
        public int SecondsRemaining
        {
            get
            {
                return secondsRemaining;
            }
        }

        /// <summary>
        /// Sets the value of the variable secondsRemaining.
        /// </summary>
        /// <param name="secRemaining">secRemaining contains the amount of seconds remaining on the timer.</param>
        public TimerEventArgs(Int32 secRemaining)
        {
            secondsRemaining = secRemaining;
        }
    }
}
