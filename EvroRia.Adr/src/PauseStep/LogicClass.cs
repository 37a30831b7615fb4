namespace EvroRia.Adr.PauseStep
{
    using System;
    using System.Timers;

    /// <summary>
    /// Waits Properties.Time seconds, reporting the whole seconds left once a second, then enables
    /// Next.
    /// </summary>
    internal sealed class LogicClass : StatementLogic<PropertiesClass>, IDisposable
    {
        private Timer timer = null;
        private DateTime startTime;

        #region Init

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            // If there's no time requirement, then we're done
            if (Properties.Time > 0)
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so OnTimedEvent,
                // OnTimeChanged and the Next call run off the UI thread.
                timer = new Timer();
                timer.Elapsed += OnTimedEvent;
                timer.Interval = 1000; // Every second
                timer.Enabled = true;

                // Save current time
                startTime = DateTime.Now;
            }
            else
            {
                // A time of zero or less counts as no requirement: Next is enabled at once and no
                // timer is created.
                OnEnableNext(StatementResult.Next);
            }

            // Reports the full time at once so the display starts at the total before the first
            // tick a second later.
            OnTimeChanged(Properties.Time);
        }

        /// <summary>
        /// This routine is called every tick (every second) and calculates the current time remaining.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Calculate time used
            DateTime currentTime = e.SignalTime;
            // Elapsed time is taken from the tick's SignalTime against the start, so late ticks do
            // not make the countdown drift. Example: Time 10 and a tick at 10.02 s gives -0.02,
            // which shows as 0.
            TimeSpan timeUsed = currentTime.Subtract(startTime);
            double timeRequired = Properties.Time;
            double timeLeft = timeRequired - timeUsed.TotalSeconds;

            // The remaining time is calculated in floating point (double) since this is the format
            // returned in the segment, hence it may be negative since it may actually return some small 
            // fraction. We don't want that to display negative times, so we set it to zero.
            if (timeLeft < 0)
            {
                timeLeft = 0;
            }

            OnTimeChanged(timeLeft);
            // Tested on the unclamped elapsed time, so the step ends on the first tick at or after
            // Time seconds.
            if (timeUsed.TotalSeconds >= timeRequired)
            {
                // The timer is stopped before Next is enabled.
                StopTimer();
                OnEnableNext(StatementResult.Next);
            }
        }

        /// <summary>
        /// This routine must be called to stop the timer.
        /// </summary>
        private void StopTimer()
        {
            timer.Stop();
            timer.Elapsed -= OnTimedEvent;
            timer = null;
        }

        #endregion

        /// <summary>
        /// This function is called whenever the time remaining is changed.
        /// </summary>
        private void OnTimeChanged(double secRemaining)
        {
            // We only report to a whole number of seconds 
            double secondsLeft = Math.Round(secRemaining, 0);

            // Math.Round rounds halves to even by default, so 2.5 s shows as 2 and 3.5 s as 4.
            UpdateEventArgs args = new UpdateEventArgs(secondsLeft);
            OnDataUpdated(this, args);
        }

        #region IDisposable Members

        /// <summary>
        /// We need to remove the eventhandler from the timer
        /// so that it can get collected.
        /// </summary>
        public override void OnEnd()
        {
            // Only detaches the handler; the timer itself is disposed in Dispose.
            if (timer != null)
            {
                timer.Elapsed -= OnTimedEvent;
            }

            base.OnEnd();
        }

        public void Dispose()
        {
            // Dispose of the timer
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
