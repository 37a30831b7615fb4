using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using EvroRia.Common;
using EvroRia.Common.Properties;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Base class definition for a sharedware procedure.
    /// </summary>
    public abstract class SharedProcedureBase : IDisposable
    {
        /// <summary>
        /// Key used to determine whether the event property name list 
        /// contains the EnabledChanged event.
        /// </summary>
        private static readonly object EventEnabledChanged = new object();

        /// <summary>
        /// Key used to determine whether the event property name list 
        /// contains the StartComplete event.
        /// </summary>
        private static readonly object EventStartComplete = new object();

        /// <summary>
        /// Key used to determine whether the event property name list 
        /// contains the StopComplete event.
        /// </summary>
        private static readonly object EventStopComplete = new object();

        /// <summary>
        /// Key used to determine whether the event property name list 
        /// contains the ProgressReport event.
        /// </summary>
        private static readonly object EventProgressReport = new object();

        /// <summary>
        /// Key used to determine whether the event property name list 
        /// contains the StatusReport event.
        /// </summary>
        private static readonly object EventStatusReport = new object();

        /// <summary>
        /// Reference to the current state (status) of the shared procedure.
        /// </summary>
        private State state;

        /// <summary>
        /// Event property name list for this controller.
        /// </summary>
        /// <remarks>
        /// This class is the preferred EventHandlerList by the .NET 
        /// architects.  Since it is responsible for storing the listeners, 
        /// this is the only class that can properly raise the events.
        /// </remarks>
        private System.ComponentModel.EventHandlerList events;

        /// <summary>
        /// Internal collection of shared procedures known to the application.
        /// </summary>
        private static SharedProceduresCollection availableProcedures;

        /// <summary> Shared unsupported device collection, so that we don't have
        /// to continually create empty collections. </summary>
        private static readonly ICollection<string> EmptyDevices = new List<string>().AsReadOnly();

        /// <summary>
        /// Performs action of updating all references (to external resources, e.g. ECU's). The
        /// shared procedure is assumed inoperative until references are available (provides
        /// way to update references).
        /// </summary>
        protected abstract void UpdateReferences();

        /// <summary>
        /// Gets whether or not the procedure can be stopped.
        /// </summary>
        public abstract bool CanStop { get; }

        /// <summary>
        /// Implementation of the actions required to start the procedure.
        /// </summary>
        protected abstract void StartInternal();

        /// <summary>
        /// Implementation of the actions required to stop the procedure.
        /// </summary>
        protected abstract void StopInternal();


        /// <summary>
        /// Defaults to an empty list so that CanStart, Dispose and GetProcedureStatus can enumerate
        /// it without null checks.
        /// </summary>
        private IEnumerable<DataItemCondition> startConditions = new List<DataItemCondition>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the procedure.</param>
        /// <param name="qualifier">Qualifier (unique) identifier used when creating definition.</param>
        protected SharedProcedureBase(string name, string qualifier)
        {
            this.Qualifier = qualifier;
            this.Name = name;
            // The global manager now holds a reference to this instance through the handler. Until
            // Dispose removes it, the procedure stays reachable while the manager is, and it keeps
            // receiving UpdateReferences calls.
            SapiManager.GlobalInstance.ActiveChannelsListChanged +=
                new EventHandler(OnActiveChannelsListChanged);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the procedure.</param>
        /// <param name="qualifier">Qualifier (unique) identifier used when creating definition.</param>
        /// <param name="startConditions">Conditions for starting a procedure.</param>
        protected SharedProcedureBase(string name, string qualifier, IEnumerable<DataItemCondition> startConditions)
            : this(name, qualifier)
        {
            if (startConditions != null)
            {
                // The caller's sequence is kept, not copied. It is enumerated again on every
                // CanStart, status update and Dispose, so it must yield the same condition objects
                // each time rather than build new ones.
                this.startConditions = startConditions;

                foreach (DataItemCondition condition in this.startConditions)
                {
                    condition.ValueStateChanged += startCondition_ValueStateChanged;
                    // The handler is attached before monitoring is switched on, so a state change
                    // caused by starting monitoring is not missed.
                    condition.Monitoring = true;
                }
            }
        }

        /// <summary>
        /// Destructor (finalizer).
        /// </summary>
        ~SharedProcedureBase()
        {
            // Passing false means the finalizer touches no managed objects. Unsubscribing and
            // disposing the conditions happen only through Dispose().
            this.Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposal of this object and any unmanaged resources.
        /// </summary>
        /// <param name="disposing">Whether to dispose of managed objects.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removal with a new delegate works because delegates compare equal when their
                // target and method match.
                SapiManager.GlobalInstance.ActiveChannelsListChanged -=
                    new EventHandler(OnActiveChannelsListChanged);

                foreach (DataItemCondition condition in this.startConditions)
                {
                    // Monitoring is switched off before each condition is disposed.
                    condition.Monitoring = false;
                    condition.Dispose();
                }

                // The handler list is only created on first use, so it may still be null here.
                if (events != null)
                {
                    events.Dispose();
                }
            }
        }

        #endregion // IDisposable Members

        /// <summary>
        /// The source where the shared procedure gets its pass/fail indication 
        /// (e.g. from the StartCompleteEvent or the StatusFlag).
        /// </summary>
        public virtual ResultSource ResultSource
        {
            // By default the pass/fail outcome comes from the StartComplete event. Subclasses
            // override this to use another source.
            get { return ResultSource.FromStartComplete; }
        }

        /// <summary>
        /// Called when the active channels list is changed (e.g. when a new ECU is connected or disconnected).
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event arguments provided by the sender.</param>
        private void OnActiveChannelsListChanged(object sender, System.EventArgs e)
        {
            // UpdateReferences is only invoked from this handler. The base class never calls it
            // during construction, and it runs on whichever thread raises the manager's event.
            UpdateReferences();
        }

        /// <summary>
        /// Responds to value state changes for start conditions
        /// (and updates the procedure status (CanStart) if changed).
        /// </summary>
        /// <param name="sender">Object containing the new value.</param>
        /// <param name="e">Arguments for the value changed event.</param>
        private void startCondition_ValueStateChanged(object sender, System.EventArgs e)
        {
            // While a run is in progress, condition changes raise no EnabledChanged; only State
            // transitions do.
            if (this.State == State.Stopped)
            {
                OnEnabledChanged(new EventArgs());
            }
        }

        /// <summary>
        /// List of supported devices, by Global Device Identifiers (GID).
        /// </summary>
        public virtual ICollection<string> SupportedDevices
        {
            // The shared read-only empty list means "supports every device" to SupportsDevices.
            get { return EmptyDevices; }
        }

        /// <summary>
        /// Confirms that the procedure supports devices by Global Device Identifier.
        /// </summary>
        /// <param name="devices">List of supported devices by GID.</param>
        /// <returns>Whether or not the GID supports the devices.</returns>
        public bool SupportsDevices(IEnumerable<string> devices)
        {
            // An empty supported list accepts any device list, including an empty one. Example:
            // supported {A,B} with devices {B,C} gives true, and devices {C} gives false. Null
            // devices throw only when the supported list is non-empty.
            return SupportedDevices.Count() == 0
                || devices.Intersect(SupportedDevices).Count() > 0;
        }

        /// <summary>
        /// Confirms that the procedure supports devices by Global Device Identifier.
        /// </summary>
        /// <param name="procedure">Procedure to check (may be null).</param>
        /// <param name="devices">List of supported devices by GID.</param>
        /// <returns>Whether or not the GID supports the devices.</returns>
        public static bool SupportsDevices(SharedProcedureBase procedure, IEnumerable<string> devices)
        {
            // A null procedure gives false instead of throwing.
            return procedure != null && procedure.SupportsDevices(devices);
        }

        /// <summary>
        /// Returns whether or not the procedure can be started.
        /// </summary>
        public virtual bool CanStart
        {
            get
            {
                // Any condition in Fault blocks starting; conditions in other states do not. With
                // no conditions, only the state decides.
                return this.State == State.Stopped &&
                    !this.startConditions.Any(p => p.ValueState == ValueState.Fault);
            }
        }

        /// <summary>
        /// Helper method to confirm that a procedure can be started.
        /// </summary>
        /// <param name="procedure">Procedure to check (may be null).</param>
        /// <returns>Whether the procedure can be started.</returns>
        public static bool CanProcedureStart(SharedProcedureBase procedure)
        {
            return procedure != null && procedure.CanStart;
        }

        /// <summary>
        /// Helper method to confirm that a procedure can be stopped.
        /// </summary>
        /// <param name="procedure">Procedure to check (may be null).</param>
        /// <returns>Whether the procedure can be stopped.</returns>
        public static bool CanProcedureStop(SharedProcedureBase procedure)
        {
            return procedure != null && procedure.CanStop;
        }

        /// <summary>
        /// The outcome of the action initialized by the procedure.
        /// </summary>
        public Result Result
        {
            get;
            protected set;
        }

        /// <summary>
        /// The name of the procedure.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// The qualifier of the procedure.
        /// </summary>
        public string Qualifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the defined startup condition data items.
        /// </summary>
        public IEnumerable<DataItemCondition> StartConditions
        {
            // Each read returns a new list, so callers cannot change the stored set. The condition
            // objects inside are the same instances.
            get { return startConditions.ToList(); }
        }

        /// <summary>
        /// Current state of the procedure, (e.g. in progress, not in progress).
        /// </summary>
        public State State
        {
            get
            {
                return this.state;
            }

            // Updates the state of the procedure - raises the OnEnabledChanged
            // event whenever the state changes (for updating UI's).
            protected set
            {
                // Assigning the current value raises nothing; EnabledChanged fires only on an
                // actual change.
                if (this.state != value)
                {
                    this.state = value;
                    OnEnabledChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Starts the shared procedure.
        /// </summary>
        public void Start()
        {
            // This throws rather than returning false. The base never sets State; any transition
            // is left to StartInternal.
            if (CanStart)
            {
                StartInternal();
            }
            else
            {
                throw new SharedProcedureException("Shared procedure cannot currently be started.");
            }
        }

        /// <summary>
        /// Stops the shared procedure.
        /// </summary>
        public void Stop()
        {
            // CanStop is abstract, so whether stopping is allowed is decided entirely by the
            // subclass.
            if (CanStop)
            {
                StopInternal();
            }
            else
            {
                throw new SharedProcedureException("Shared procedure cannot currently be stopped.");
            }
        }

        /// <summary>
        /// Updates the procedure status (by forcing an update to CanStart or to the procedure status).
        /// </summary>
        public void UpdateProcedureStatus()
        {
            // This is the public entry to the overridable status routine below.
            GetProcedureStatus();
        }

        /// <summary>
        /// Updates the displayed procedure status message. 
        /// The message is designed to give a precondition if the procedure cannot
        /// be started (e.g. No fan speed on vehicle ECU detected).
        /// Status also provides a message when the procedure is in progress because
        /// all shared procedures should be updated at the same rate to ensure smooth
        /// operation.
        /// </summary>
        protected virtual void GetProcedureStatus()
        {
            // While idle, one of three messages is reported; only the "can start" message carries
            // a checkmark. During a run, the in-progress message always carries one.
            if (this.State == State.Stopped)
            {
                if (CanStart)
                {
                    ReportStatus(Resources.Message_ProcedureCanStart, true);
                }
                else
                {
                    // Only a faulted condition that has a DataItem can be named. A faulted
                    // condition without one falls through to the generic message.
                    var ic =
                        this.startConditions.FirstOrDefault(
                        p => p.DataItem != null && p.ValueState == ValueState.Fault);

                    if (ic != null)
                    {
                        ReportStatus(string.Format(
                            CultureInfo.CurrentCulture, Resources.FormatMessage_ProcedureCannotStartPrecondition, ic.DataItem.Name),
                            false);
                    }
                    else
                    {
                        ReportStatus(Resources.Message_ProcedureCannotStart, false);
                    }
                }
            }
            else
            {
                ReportStatus(Resources.Message_ProcedureInProgress, true);
            }
        }

        /// <summary>
        /// List of event properties known to the procedure.
        /// </summary>
        protected System.ComponentModel.EventHandlerList Events
        {
            get
            {
                // The list is created lazily. Both the subscription accessors and the raisers come
                // through here, so raising an event with no handlers still allocates it.
                if (this.events == null)
                {
                    this.events = new System.ComponentModel.EventHandlerList();
                }

                return this.events;
            }
        }
        #region events

        /// <summary>
        /// Fires when an operation is started, so that event handlers know 
        /// when it is safe to start polling status.  Event handlers should make
        /// sure that this procedure is being handled.
        /// 
        /// This event is always raised in the UI thread, so there's no need
        /// to continually wrap these event properties with Invoke.
        /// 
        /// Uses ".NET" style events per recommendation of FXCop.
        /// </summary>
        public event System.EventHandler EnabledChanged
        {
            add { Events.AddHandler(EventEnabledChanged, value); }
            remove { Events.RemoveHandler(EventEnabledChanged, value); }

        }

        /// <summary>
        /// Raises the EnabledChanged event for listeners.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected virtual void OnEnabledChanged(EventArgs e)
        {
            // Events[key] returns null when nothing is registered under that key. Registered
            // handlers run synchronously, in the order they were added.
            EventHandler handler = 
                (EventHandler) Events[EventEnabledChanged];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Fires when an operation is finished, so that event handlers may
        /// initiate poling to determine the result.
        /// 
        /// This event is always raised in the UI thread, so there's no need
        /// to continually wrap these event properties with Invoke.
        /// 
        /// Uses ".NET" style events per recommendation of FXCop.
        /// </summary>
        public event EventHandler<PassFailResultEventArgs> StartComplete
        {
            add { Events.AddHandler(EventStartComplete, value); }
            remove { Events.RemoveHandler(EventStartComplete, value); }
        }

        /// <summary>
        /// Raises the event for listeners.
        /// </summary>
        /// <param name="e">PassFailEventArgs.</param>
        protected virtual void OnStartComplete(PassFailResultEventArgs e)
        {
            // The cast must match the delegate type used in the add accessor; each key is tied to
            // exactly one delegate type.
            EventHandler<PassFailResultEventArgs> handler =
                (EventHandler<PassFailResultEventArgs>)Events[EventStartComplete];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Fires when an action has stopped, so that UI's can
        /// clean up any data from a shared procedure run.
        /// 
        /// This event is always raised in the UI thread, so there's no need
        /// to continually wrap these event properties with Invoke.
        /// 
        /// Uses ".NET" style events per default.
        /// </summary>
        public event EventHandler<PassFailResultEventArgs> StopComplete
        {
            add { Events.AddHandler(EventStopComplete, value); }
            remove { Events.RemoveHandler(EventStopComplete, value); }
        }

        /// <summary>
        /// Raises the event for listeners.
        /// </summary>
        /// <param name="e">PassFailEventArgs.</param>
        protected virtual void OnStopComplete(PassFailResultEventArgs e)
        {
            EventHandler<PassFailResultEventArgs> handler =
                (EventHandler<PassFailResultEventArgs>)Events[EventStopComplete];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Fires when progress needs to be reported to observers.
        /// 
        /// This event is always raised in the UI thread, so there's no need
        /// to continually wrap these event properties with Invoke.
        /// 
        /// Uses ".NET" style events per recommendation of FXCop.
        /// </summary>
        public event EventHandler<ProgressReportEventArgs> ProgressReport
        {
            add { Events.AddHandler(EventProgressReport, value); }
            remove { Events.RemoveHandler(EventProgressReport, value); }
        }

        /// <summary>
        /// Raises the ProgressReport event for listeners.
        /// </summary>
        /// <param name="e">ProgressReportEventArgs.</param>
        protected virtual void OnProgressReport(ProgressReportEventArgs e)
        {
            EventHandler<ProgressReportEventArgs> handler = 
                (EventHandler<ProgressReportEventArgs>) Events[EventProgressReport];

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Fires when the procedure's status needs to be reported to observers.
        /// 
        /// This event is always raised in the UI thread, so there's no need
        /// to continually wrap these event properties with Invoke.
        /// 
        /// Uses ".NET" style events per recommendation of FXCop.
        /// </summary>
        public event EventHandler<StatusReportEventArgs> StatusReport
        {
            add { Events.AddHandler(EventStatusReport, value); }
            remove { Events.RemoveHandler(EventStatusReport, value); }
        }

        /// <summary>
        /// Raises the StatusReport event for listeners.
        /// </summary>
        /// <param name="e">StatusReportEventArgs.</param>
        protected virtual void OnStatusReport(StatusReportEventArgs e)
        {
            EventHandler<StatusReportEventArgs> handler = 
                (EventHandler<StatusReportEventArgs>) Events[EventStatusReport];

            if (handler != null)
                handler(this, e);
        }

        #endregion events

        /// <summary>
        /// Tells the shared procedure whether or not to log to the log file.
        /// </summary>
        public bool LoggingSilenced { get; set; }

        /// <summary>
        /// Adds a label to the log file if logging is enabled.
        /// </summary>
        /// <param name="eventText">Text of the log entry.</param>
        private void AddLogLabel(string eventText)
        {
            // A label is written only when logging is not silenced, the manager and its Sapi
            // exist, and logging is on. If any of these is missing, the label is dropped without
            // an error.
            if (!LoggingSilenced && EvroRia.Common.SapiManager.GlobalInstance != null && 
                EvroRia.Common.SapiManager.GlobalInstance.Sapi != null &&
                EvroRia.Common.SapiManager.GlobalInstance.Sapi.LogFiles.Logging)
            {
                // Whitespace-only text writes nothing. Null text throws at Trim.
                string text = eventText.Trim();

                if (!string.IsNullOrEmpty(text))
                {
                    EvroRia.Common.SapiManager.GlobalInstance.Sapi.LogFiles.LabelLogWithPrefix(Name, text);
                }
            }
        }

        /// <summary>
        /// A general method that all sharedware procedures use to report their progress.
        /// </summary>
        /// <param name="text">Progress text</param>
        /// <param name="addLogLabel">Whether to add a log label of the current event, if logging is enabled.</param>
        public void ReportProgress(string text, bool addLogLabel)
        {
            if (addLogLabel)
            {
                // The log label is written before listeners hear of the progress.
                AddLogLabel(text);
            }

            OnProgressReport(new ProgressReportEventArgs(text));
        }

        /// <summary>
        /// Reports the current status of a shared procedure via an event.
        /// </summary>
        /// <param name="text">Status of a shared procedure.</param>
        /// <param name="checkmarkStatus">Whether or not to display a "checkmark" graphic member.</param>
        public void ReportStatus(string text, bool checkmarkStatus)
        {
            OnStatusReport(new StatusReportEventArgs(text, checkmarkStatus));
        }

        /// <summary>
        /// Gets an active channel based on ECU name.
        /// </summary>
        /// <param name="ecuName">ECU name.</param>
        /// <returns>Requested active channel, otherwise NULL.</returns>
        protected static Channel GetActiveChannel(string ecuName)
        {
            // The assert only fires in debug builds. Release builds fall through and return null
            // for a null or empty name.
            System.Diagnostics.Debug.Assert(!String.IsNullOrEmpty(ecuName),
               "No ECU was specified for acquiring the " +
               "active communications channel.");

            Channel result = null;

            if (!string.IsNullOrEmpty(ecuName))
            {
                Sapi s = SapiManager.GlobalInstance.Sapi;

                if (s != null && s.Channels != null)
                {
                    // iterate through each of the active communications channels

                    foreach (Channel ch in s.Channels)
                    {
                        // look for a match with the name of the required diagnostic device

                        if (ch.Ecu.Name == ecuName)
                        {
                            // The first channel whose ECU name matches wins. String == is an
                            // ordinal, case-sensitive comparison.
                            result = ch;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Available shared sharedware procedures for U.I. usage.
        /// </summary>
        public static SharedProceduresCollection AvailableProcedures
        {
            get
            {
                // The collection is created on first access and then shared by all callers.
                // Extension DLLs are therefore loaded here, not when the type loads.
                if (availableProcedures == null)
                {
                    availableProcedures = new SharedProceduresCollection();
                }

                return availableProcedures;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources maintained by the shared procedure.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization is safe after Dispose(true), because the finalizer would
            // only call Dispose(false), which does nothing in this class.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
