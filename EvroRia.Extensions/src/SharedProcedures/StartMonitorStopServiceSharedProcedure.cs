using System;
using System.Collections.Generic;
using System.Linq;

using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using passthru = EvroRia.Extensions.Properties.Resources;
using System.Windows.Forms;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Provides service invocation specialization for the start-monitor-stop protocol.
    /// </summary>
    public class StartMonitorStopServiceSharedProcedure : SharedProcedureBase
    {
        private readonly SingleServiceSharedProcedure startProcedure;
        private readonly SingleServiceSharedProcedure monitorProcedure;
        private readonly SingleServiceSharedProcedure stopProcedure;

        private readonly System.Windows.Forms.Timer monitorTimer;

        private readonly bool allowStopAlways;
        private readonly Gradient monitorGradient;

        private ServiceOutputDataItem monitorDataItem;
        private string lastMonitorResult;

        private readonly bool reportProgress;
        private readonly ICollection<string> supportedDevices;

        /// <summary>
        /// Initializes a new <c>StartMonitorStopServiceSharedProcedure</c> using the specified parameters.
        /// </summary>
        /// <param name="name">Caption associated with the instance.</param>
        /// <param name="qualifier">User qualifier associated with the instance.</param>
        /// <param name="startCall">Procedure which invokes the start routine.</param>
        /// <param name="monitorCall">Procedure which invokes the monitor routine.</param>
        /// <param name="stopCall">Procedure which invokes the stop routine.</param>
        /// <param name="monitorInterval">Interval, in milliseconds, that the monitor procedure is invoked.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="monitorInterval"/> is less than or equal to zero.</exception>
        public StartMonitorStopServiceSharedProcedure(
            string name, string qualifier,
            ServiceCall startCall, ServiceCall monitorCall, ServiceCall stopCall,
            int monitorInterval)
            : this(name, qualifier, startCall, monitorCall, stopCall, monitorInterval, null, true, null, false) { }

        /// <summary>
        /// Initializes a new <c>StartMonitorStopServiceSharedProcedure</c> using the specified parameters.
        /// </summary>
        /// <param name="name">Caption associated with the instance.</param>
        /// <param name="qualifier">User qualifier associated with the instance.</param>
        /// <param name="startCall">Procedure which invokes the start routine.</param>
        /// <param name="monitorCall">Procedure which invokes the monitor routine.</param>
        /// <param name="stopCall">Procedure which invokes the stop routine.</param>
        /// <param name="monitorInterval">Interval, in milliseconds, that the monitor procedure is invoked.</param>
        /// <param name="monitorGradient">Optional <see cref="Gradient"/> instance which determines the result of a call to monitor.</param>
        /// <param name="allowStopAlways">Flag that if <c>true</c> allows a user to invoke the stop routine prior to the monitor routine succeeding.</param>
        /// <param name="preconditions">Sequence of <see cref="DataItemCondition"/> instances which determines the <see cref="SharedProcedureBase.PreconditionsSatisfied"/>.</param>
        /// <param name="reportProgress">Flag that if <c>true</c> causes intermediate activity to be reported to progress channels.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="monitorInterval"/> is less than or equal to zero.</exception>
        public StartMonitorStopServiceSharedProcedure(
            string name, string qualifier,
            ServiceCall startCall, ServiceCall monitorCall, ServiceCall stopCall,
            int monitorInterval,
            Gradient monitorGradient,
            bool allowStopAlways,
            IEnumerable<DataItemCondition> preconditions,
            bool reportProgress)
            : base(name, qualifier, preconditions)
        {
            this.allowStopAlways = allowStopAlways;

            this.monitorGradient = monitorGradient;
            if (this.monitorGradient != null)
            {
                if (this.monitorGradient.Qualifier.IsEmpty)
                {
                    // This writes into the caller's Gradient instance, defaulting it to the
                    // monitor service's output. It requires monitorCall to be non-null in this
                    // case.
                    this.monitorGradient.Qualifier = new Qualifier(QualifierTypes.ServiceRoutineOutput, monitorCall.Ecu, monitorCall.Qualifier);
                }

                // The result is null when the created item is not a ServiceOutputDataItem.
                // UpdateReferences rebuilds it when channels change.
                this.monitorDataItem = DataItem.Create(this.monitorGradient.Qualifier, SapiManager.GlobalInstance.ActiveChannels) as ServiceOutputDataItem;
            }

            this.reportProgress = reportProgress;

            /* Evaluate the monitor routine against a periodic technique. */

            this.monitorTimer = new System.Windows.Forms.Timer();
            // Timer.Interval throws ArgumentOutOfRangeException for values below 1, which is the
            // exception documented on the constructors.
            this.monitorTimer.Interval = monitorInterval;
            this.monitorTimer.Enabled = false;
            this.monitorTimer.Tick += new EventHandler(this.monitorTimer_Tick);

            this.startProcedure = new SingleServiceSharedProcedure("start", "start", startCall, false);
            this.startProcedure.ServiceComplete += new EventHandler<SingleServiceResultEventArgs>(startProcedure_ServiceComplete);
            this.startProcedure.StartComplete += new EventHandler<PassFailResultEventArgs>(this.startProcedure_StartComplete);
            this.startProcedure.EnabledChanged += new EventHandler(this.startProcedure_EnabledChanged);

            this.monitorProcedure = new SingleServiceSharedProcedure("monitor", "monitor", monitorCall, false);
            this.monitorProcedure.ServiceComplete += new EventHandler<SingleServiceResultEventArgs>(monitorProcedure_ServiceComplete);
            this.monitorProcedure.StartComplete += new EventHandler<PassFailResultEventArgs>(this.monitorProcedure_StartComplete);

            this.stopProcedure = new SingleServiceSharedProcedure("stop", "stop", stopCall, false);
            this.stopProcedure.ServiceComplete += new EventHandler<SingleServiceResultEventArgs>(stopProcedure_ServiceComplete);
            this.stopProcedure.StartComplete += new EventHandler<PassFailResultEventArgs>(this.stopProcedure_StartComplete);
            this.stopProcedure.EnabledChanged += new EventHandler(this.stopProcedure_EnabledChanged);

            // This is computed once at construction as a de-duplicated, read-only union. Later
            // changes to the sub-procedures' lists are not reflected.
            this.supportedDevices = this.startProcedure.SupportedDevices.Union(this.monitorProcedure.SupportedDevices).Union(this.stopProcedure.SupportedDevices).ToList().AsReadOnly();
        }

        /// <summary>
        /// CanStop depends on stopProcedure only while Stopped or Started, so changes are forwarded
        /// only in those states. Any state value outside the four listed throws.
        /// </summary>
        private void stopProcedure_EnabledChanged(object sender, EventArgs e)
        {
            switch (this.State)
            {
                case State.Stopped:
                case State.Started:
                    this.OnEnabledChanged(e);
                    break;
                case State.Starting:
                case State.Stopping:
                    break;
                default:
                    throw new InvalidOperationException("Unknown state.");
            }
        }

        /// <summary>
        /// Start-routine availability is forwarded only while Stopped. Changes during a run are
        /// ignored.
        /// </summary>
        private void startProcedure_EnabledChanged(object sender, EventArgs e)
        {
            switch (this.State)
            {
                case State.Stopped:
                    this.OnEnabledChanged(e);
                    break;
                case State.Started:
                case State.Starting:
                case State.Stopping:
                    break;
                default:
                    throw new InvalidOperationException("Unknown state.");
            }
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
                    this.monitorProcedure.Dispose();
                    this.stopProcedure.Dispose();
                    this.monitorTimer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets the devices supported by the start, monitor and stop routines.
        /// </summary>
        public override ICollection<string> SupportedDevices
        {
            get { return this.supportedDevices; }
        }

        /// <summary>
        /// Updates service call and data item links with service call channels and define monitor sensor.
        /// </summary>
        protected override void UpdateReferences()
        {
            if (this.monitorGradient != null)
            {
                this.monitorDataItem = DataItem.Create(this.monitorGradient.Qualifier, SapiManager.GlobalInstance.ActiveChannels) as ServiceOutputDataItem;
            }
        }

        /// <summary>
        /// Gets whether the operation can be started.
        /// </summary>
        public override bool CanStart
        {
            // A run is only allowed to begin when the stop routine can also be run.
            get { return base.CanStart && this.startProcedure.CanStart && this.stopProcedure.CanStart; }
        }

        /// <summary>
        /// Gets whether the operation can be stopped.
        /// </summary>
        public override bool CanStop
        {
            get
            {
                // Started allows stop whenever the stop routine can run. Stopped allows it only with
                // allowStopAlways. Starting and Stopping never allow it.
                switch (this.State)
                {
                    case State.Started:
                        return (this.stopProcedure.CanStart);
                    case State.Stopped:
                        return (this.allowStopAlways && this.stopProcedure.CanStart);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Executes the asynchronous start protocol.
        /// </summary>
        protected override void StartInternal()
        {
            try
            {
                // State must be Starting before the start routine runs, so that EnabledChanged
                // from the sub-procedures is suppressed during the transition.
                this.State = State.Starting;
                this.startProcedure.Start();
                // This is cleared per run, so the first monitor value of a new run is reported
                // even if it equals the last value of the previous run.
                this.lastMonitorResult = null;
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
            // StartComplete handlers see State still Starting. On Pass the first monitor call
            // happens one interval later, not immediately.
            base.OnStartComplete(e);

            if (e.Result == Result.Pass)
            {
                this.State = State.Started;
                this.monitorTimer.Start();
            }
            else
            {
                this.State = State.Stopped;
            }
        }

        private void monitorTimer_Tick(object sender, EventArgs e)
        {
            if (this.State != State.Started)
            {
                this.monitorTimer.Stop();
                return;
            }

            if (this.monitorProcedure.CanStart)
            {
                // The timer is stopped before the call so that only one monitor call is
                // outstanding. It restarts only in monitorProcedure_StartComplete on Continue.
                // If the monitor cannot start yet, the timer keeps running and the next tick tries
                // again.
                this.monitorTimer.Stop();

                try
                {
                    this.monitorProcedure.Start();
                }
                catch (Exception ex)
                {
                    // This is thrown from a UI timer tick with the timer already stopped, so
                    // polling does not resume.
                    throw new SharedProcedureException("Monitor service procedure call failed", ex);
                }
            }
        }

        private void monitorProcedure_ServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            if (this.State != State.Started) return;

            if (this.reportProgress)
            {
                // Only the first output value is reported, and only when its text changes. For
                // example, successive values "12", "12", "15" report "12" then "15".
                if (e.Succeeded && e.Service.OutputValues.Count > 0)
                {
                    var resultString = e.Service.OutputValues[0].Value.ToString();
                    if (!String.Equals(this.lastMonitorResult, resultString))
                    {
                        this.ReportProgress(resultString, true);
                        this.lastMonitorResult = resultString;
                    }
                }
                else if (e.Exception != null) this.ReportProgress(e.Exception.Message, true);
            }

            var eventArgs = new MonitorServiceResultEventArgs(e.Service, e.Exception);

            if (e.Succeeded && this.monitorGradient != null)
            {
                // The gradient reads monitorDataItem, not e.Service. Default keeps polling, Ok
                // stops with Pass, and every other state stops with Fail.
                var state = this.monitorGradient.GetState(this.monitorDataItem);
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

            // Handlers may change eventArgs.Action here. Without a gradient, or when the call
            // failed, the Action is whatever the event args start with unless a handler sets it.
            this.OnMonitorServiceComplete(eventArgs);

            // The Action is stored only after MonitorServiceComplete handlers have run, so a
            // handler's override is what monitorProcedure_StartComplete acts on.
            this.CurrentMonitorAction = eventArgs.Action;
        }

        /// <summary>
        /// Represents a custom action chosen to handle a call to monitor.
        /// </summary>
        private MonitorAction CurrentMonitorAction { get; set; }

        /// <summary>Occurs when the monitor service routine has completed invocation.</summary>
        public event EventHandler<MonitorServiceResultEventArgs> MonitorServiceComplete
        {
            add { base.Events.AddHandler(EventMonitorServiceComplete, value); }
            remove { base.Events.RemoveHandler(EventMonitorServiceComplete, value); }
        }

        /// <summary>
        /// Raises the <see cref="MonitorServiceComplete"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnMonitorServiceComplete(MonitorServiceResultEventArgs e)
        {
            var handler = Events[EventMonitorServiceComplete] as EventHandler<MonitorServiceResultEventArgs>;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs after each monitor call. A retry re-arms the timer, so polls are at least one
        /// interval apart plus the call time.
        /// </summary>
        private void monitorProcedure_StartComplete(object sender, PassFailResultEventArgs e)
        {
            if (this.State != State.Started) return;

            if (this.CurrentMonitorAction == MonitorAction.Continue)
            {
                this.monitorTimer.Start();
            }
            else
            {
                if (this.CanStop)
                {
                    this.StopInternal();
                }
                else
                {
                    this.ReportProgress(passthru.MonitorProcedure_ProgressReport_UnableToInvokeStopRoutine, true);
                    // On this path the stop routine is not run and StopComplete is not raised. The
                    // Result keeps the value set by the last gradient evaluation.
                    this.State = State.Stopped;
                }
            }
        }

        /// <summary>
        /// Executes the asynchronous stop invocation against the device.
        /// </summary>
        protected override void StopInternal()
        {
            try
            {
                // State leaves Started before the stop routine starts. Late monitor results and
                // timer ticks then see a state other than Started and are ignored.
                this.State = State.Stopping;
                this.monitorTimer.Stop();
                this.stopProcedure.Start();
            }
            catch (Exception ex)
            {
                throw new SharedProcedureException("Stop service procedure call failed", ex);
            }
        }

        private void stopProcedure_ServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            if (this.reportProgress)
            {
                // This is reported whether or not the stop service succeeded.
                this.ReportProgress(passthru.SharedProc_Stopped, true);
            }

            this.OnStopServiceComplete(e);
        }

        /// <summary>Occurs when the stop service routine has completed.</summary>
        public event EventHandler<SingleServiceResultEventArgs> StopServiceComplete
        {
            add { base.Events.AddHandler(EventStopServiceComplete, value); }
            remove { base.Events.RemoveHandler(EventStopServiceComplete, value); }
        }

        /// <summary>
        /// Raises the <see cref="StopServiceComplete"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ResultEventArgs"/> that contains the event data.</param>
        protected virtual void OnStopServiceComplete(SingleServiceResultEventArgs e)
        {
            var handler = Events[EventStopServiceComplete] as EventHandler<SingleServiceResultEventArgs>;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void stopProcedure_StartComplete(object sender, PassFailResultEventArgs e)
        {
            // StopComplete handlers see State Stopping. Stopped is set only after they return.
            this.OnStopComplete(e);

            this.State = State.Stopped;
        }

        /// <summary>
        /// Gets the source which determines the <see cref="M:SharedProcedureResultEventArgs.Result"/>
        /// property of <see cref="StopComplete"/> events raised by a component.
        /// </summary>
        public override ResultSource ResultSource
        {
            get { return ResultSource.FromStartCompleteThenStopComplete; }
        }

        /// <summary>
        /// These are per-event keys into the Events handler list, shared by all instances.
        /// </summary>
        private static readonly object EventStartServiceComplete = new object();
        private static readonly object EventMonitorServiceComplete = new object();
        private static readonly object EventStopServiceComplete = new object();
    }
}
