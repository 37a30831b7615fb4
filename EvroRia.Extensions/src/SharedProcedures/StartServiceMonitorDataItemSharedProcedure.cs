using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;
using passthru = EvroRia.Extensions.Properties.Resources;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Provides a data item monitoring procedure for shared procedures.
    /// </summary>
    public class StartServiceMonitorDataItemSharedProcedure : SharedProcedureBase
    {
        private readonly SingleServiceSharedProcedure startProcedure;
        private readonly Qualifier monitorQualifier;
        private readonly System.Windows.Forms.Timer timeoutTimer;

        private readonly Gradient monitorGradient;

        private DataItem monitorItem;

        private readonly bool reportProgress;

        /// <summary>
        /// Initializes a new <c>StartServiceMonitorDataItemSharedProcedure</c> using the specified parameters.
        /// </summary>
        /// <param name="name">Caption associated with the instance.</param>
        /// <param name="qualifier">User qualifier associated with the instance.</param>
        /// <param name="startCall">Procedure which invokes the start routine.</param>
        /// <param name="monitorQualifier">Qualifier of the data item which is monitored.</param>
        /// <param name="timeoutPeriod">Minimum amount of time that needs to elapse before operation is stopped automatically.</param>
        public StartServiceMonitorDataItemSharedProcedure(
            string name, string qualifier,
            ServiceCall startCall, Qualifier monitorQualifier,
            int timeoutPeriod)
            : this(name, qualifier, startCall, monitorQualifier, timeoutPeriod, null, null, false) { }

        /// <summary>
        /// Initializes a new <c>StartServiceMonitorDataItemSharedProcedure</c> using the specified parameters.
        /// </summary>
        /// <param name="name">Caption associated with the instance.</param>
        /// <param name="qualifier">User qualifier associated with the instance.</param>
        /// <param name="startCall">Procedure which invokes the start routine.</param>
        /// <param name="monitorQualifier">Qualifier of the data item which is monitored.</param>
        /// <param name="timeoutPeriod">Minimum amount of time that needs to elapse before operation is stopped automatically.</param>
        /// <param name="monitorGradient">Optional <see cref="Gradient"/> instance which determines the result of a monitor session.</param>
        /// <param name="preconditions">Sequence of <see cref="DataItemCondition"/> instances which determines the <see cref="SharedProcedureBase.PreconditionsSatisfied"/>.</param>
        /// <param name="reportProgress">Flag that if <c>true</c> causes intermediate activity to be reported to progress channels.</param>
        public StartServiceMonitorDataItemSharedProcedure(
            string name, string qualifier,
            ServiceCall startCall, Qualifier monitorQualifier,
            int timeoutPeriod,
            Gradient monitorGradient,
            IEnumerable<DataItemCondition> preconditions,
            bool reportProgress)
            : base(name, qualifier, preconditions)
        {
            this.reportProgress = reportProgress;

            this.timeoutTimer = new System.Windows.Forms.Timer();
            // The interval is in milliseconds, and values below 1 make Interval throw. The timer
            // is started on each successful start, and its first tick stops the run.
            this.timeoutTimer.Interval = timeoutPeriod;
            this.timeoutTimer.Enabled = false;
            this.timeoutTimer.Tick += new EventHandler(this.timeoutTimer_Tick);

            this.startProcedure = new SingleServiceSharedProcedure("start", "start", startCall, false);
            this.startProcedure.ServiceComplete += new EventHandler<SingleServiceResultEventArgs>(this.startProcedure_ServiceComplete);
            this.startProcedure.StartComplete += new EventHandler<PassFailResultEventArgs>(this.startProcedure_StartComplete);
            this.startProcedure.EnabledChanged += new EventHandler(this.startProcedure_EnabledChanged);

            this.monitorQualifier = monitorQualifier;
            // The item is null when the qualifier is not on the active channels. CanStart stays
            // false until UpdateItem finds it.
            this.monitorItem = DataItem.Create(this.monitorQualifier, SapiManager.GlobalInstance.ActiveChannels);
            if (this.monitorItem != null)
            {
                this.monitorItem.UpdateEvent += new EventHandler<ResultEventArgs>(monitorItem_UpdateEvent);
            }

            this.monitorGradient = monitorGradient;
            if (this.monitorGradient != null)
            {
                if (this.monitorGradient.Qualifier.IsEmpty)
                {
                    // This writes into the caller's Gradient instance, defaulting it to the
                    // monitored data item.
                    this.monitorGradient.Qualifier = this.monitorQualifier;
                }
            }
        }

        /// <summary>
        /// Stops the internal timers and removes event handlers from their associates.
        /// </summary>
        protected void StopTimer()
        {
            // With the Tick handler removed, a later start no longer ends by timeout.
            this.timeoutTimer.Stop();
            this.timeoutTimer.Tick -= this.timeoutTimer_Tick;
        }

        private void startProcedure_EnabledChanged(object sender, EventArgs e)
        {
            // Availability changes are forwarded only while Stopped.
            if (State == State.Stopped) this.OnEnabledChanged(e);
        }

        /// <summary>
        /// Releases all resources used by the instance.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; otherwise, <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.startProcedure.Dispose();
                    this.timeoutTimer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets the devices supported by the start routine.
        /// </summary>
        public override ICollection<string> SupportedDevices
        {
            get { return this.startProcedure.SupportedDevices; }
        }

        /// <summary>
        /// Gets the source which determines the result
        /// property of <see cref="StopComplete"/> events raised by a component.
        /// </summary>
        public override ResultSource ResultSource
        {
            get { return ResultSource.FromStartCompleteThenStopComplete; }
        }

        /// <summary>
        /// Updates internal service and data item instances from the active channels.
        /// </summary>
        protected override void UpdateReferences()
        {
            this.UpdateItem();
        }

        /// <summary>
        /// Updates the <see cref="DataItem"/> instance if it has changed in the active channels.
        /// </summary>
        private void UpdateItem()
        {
            // Create may return the same instance, so handlers are rewired only when the reference
            // changes. The old item is unhooked first so its updates no longer reach this
            // procedure.
            var newItem = DataItem.Create(this.monitorQualifier, SapiManager.GlobalInstance.ActiveChannels);
            if (!Object.ReferenceEquals(newItem, this.monitorItem))
            {
                if (this.monitorItem != null)
                {
                    this.monitorItem.UpdateEvent -= monitorItem_UpdateEvent;
                    this.monitorItem = null;
                    // A running session whose data item disappears is ended with the current
                    // Result.
                    if ((this.State == State.Started) && (newItem == null)) this.StopInternal();
                }

                this.monitorItem = newItem;

                if (this.monitorItem != null)
                {
                    this.monitorItem.UpdateEvent += new EventHandler<ResultEventArgs>(monitorItem_UpdateEvent);
                }

                // CanStart depends on monitorItem, so any change is announced.
                this.OnEnabledChanged(new EventArgs());
            }
        }

        /// <summary>
        /// Gets whether the operation can be started.
        /// </summary>
        public override bool CanStart
        {
            get { return (base.CanStart && this.startProcedure.CanStart && (this.monitorItem != null)); }
        }

        /// <summary>
        /// Gets whether the operation can be stopped.
        /// </summary>
        public override bool CanStop
        {
            get { return (this.State == State.Started); }
        }

        /// <summary>
        /// Executes the asynchronous start protocol using the specified parameters.
        /// </summary>
        protected override void StartInternal()
        {
            try
            {
                // Result starts as Fail, so a run ended by timeout, an error or a lost data item
                // reports Fail unless the gradient reached Ok.
                this.Result = Result.Fail;
                this.State = State.Starting;
                this.startProcedure.Start();
            }
            catch (Exception ex)
            {
                throw new SharedProcedureException("Start service procedure call failed", ex);
            }
        }

        private void startProcedure_ServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            if (this.reportProgress)
            {
                if (e.Succeeded) this.ReportProgress(passthru.SharedProc_Started, true);
                else if (e.Exception != null) this.ReportProgress(e.Exception.Message, true);
            }

            this.OnStartServiceComplete(e);
        }

        /// <summary>Occurs when the service routine has completed.</summary>
        public event EventHandler<SingleServiceResultEventArgs> StartServiceComplete
        {
            add { base.Events.AddHandler(EventStartServiceComplete, value); }
            remove { base.Events.RemoveHandler(EventStartServiceComplete, value); }
        }

        /// <summary>
        /// Raises the <see cref="StartServiceComplete"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnStartServiceComplete(SingleServiceResultEventArgs e)
        {
            var handler = Events[EventStartServiceComplete] as EventHandler<SingleServiceResultEventArgs>;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void startProcedure_StartComplete(object sender, PassFailResultEventArgs e)
        {
            this.OnStartComplete(e);
        }

        /// <summary>
        /// Raises the <see cref="SharedProcedureBase.StartComplete"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnStartComplete(PassFailResultEventArgs e)
        {
            base.OnStartComplete(e);

            if (e.Result == Result.Pass)
            {
                // State must be Started before the synthetic update below, or the handler returns
                // early. The update evaluates the current value immediately, so a value already
                // Ok ends the run without waiting for a change.
                this.State = State.Started;
                this.timeoutTimer.Start();

                var args = new ResultEventArgs((Exception)null);
                this.monitorItem_UpdateEvent(this.monitorItem, args);
            }
            else
            {
                this.State = State.Stopped;
            }
        }

        /// <summary>
        /// A timeout keeps whatever Result is current, which is Fail unless a gradient set Pass.
        /// </summary>
        private void timeoutTimer_Tick(object sender, EventArgs e)
        {
            if (this.State != State.Started)
            {
                this.timeoutTimer.Stop();
                return;
            }

            if (this.reportProgress)
            {
                this.ReportProgress(passthru.SharedProc_Timeout, true);
            }

            this.StopInternal();
        }

        private void monitorItem_UpdateEvent(object sender, ResultEventArgs e)
        {
            if (this.State != State.Started) return;

            var eventArgs = new MonitorDataItemResultEventArgs(sender as DataItem, e.Exception);

            // With no gradient, or when the update carries an error, every update stops the run.
            // In that case the synthetic update at start ends it at once with Result Fail.
            if (e.Succeeded && this.monitorGradient != null)
            {
                var state = this.monitorGradient.GetState(this.monitorItem);
                switch (state)
                {
                    case ValueState.Default:
                        eventArgs.Action = MonitorAction.Continue;
                        break;
                    case ValueState.Ok:
                        eventArgs.Action = MonitorAction.Stop;
                        this.Result = Result.Pass;
                        break;
                    default:
                        eventArgs.Action = MonitorAction.Stop;
                        this.Result = Result.Fail;
                        break;
                }
            }
            else
            {
                eventArgs.Action = MonitorAction.Stop;
            }

            // Handlers may change Action before it is checked. Setting Continue keeps the run
            // going until the next update or the timeout.
            this.OnMonitorDataItemUpdated(eventArgs);

            if (eventArgs.Action == MonitorAction.Stop)
            {
                if (this.reportProgress)
                {
                    // The report reads "{0} (current value: {1})". For example, Pass with 12.5 and
                    // units "V" gives "Pass (current value: 12.5 V)". Units are appended only when
                    // non-empty.
                    var dataValueAsText = this.monitorItem.ValueAsString(this.monitorItem.Value);
                    if (!String.IsNullOrEmpty(this.monitorItem.Units)) dataValueAsText += " " + this.monitorItem.Units;
                    this.ReportProgress(String.Format(CultureInfo.CurrentCulture, passthru.Format_MonitorDataItem_Result, this.Result, dataValueAsText), true);
                }

                this.StopInternal();
            }
        }

        /// <summary>
        /// Raises the <see cref="MonitorDataItemUpdated"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MonitorDataItemResultEventArgs"/> that contains the event data.</param>
        protected virtual void OnMonitorDataItemUpdated(MonitorDataItemResultEventArgs e)
        {
            var handler = Events[EventMonitorDataItemUpdated] as EventHandler<MonitorDataItemResultEventArgs>;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static readonly object EventMonitorDataItemUpdated = new object();

        /// <summary>Occurs when the monitored data item has been updated.</summary>
        public event EventHandler<MonitorDataItemResultEventArgs> MonitorDataItemUpdated
        {
            add { this.Events.AddHandler(EventMonitorDataItemUpdated, value); }
            remove { this.Events.RemoveHandler(EventMonitorDataItemUpdated, value); }
        }

        /// <summary>
        /// Executes the asynchronous stop invocation against the device.
        /// </summary>
        protected override void StopInternal()
        {
            // No stop routine is invoked. Stopping is synchronous, and StopComplete carries
            // this.Result while State is still Stopping. The timer is stopped first so it cannot
            // fire after the stop.
            this.State = State.Stopping;
            this.timeoutTimer.Stop();
            this.OnStopComplete(new PassFailResultEventArgs(this.Result, null));
            this.State = State.Stopped;
        }

        private static readonly object EventStartServiceComplete = new object();
    }
}
