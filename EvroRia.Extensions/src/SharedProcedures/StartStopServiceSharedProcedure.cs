using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Common;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Pairs a start service and a stop service as two child procedures. Stopping is done by
    /// starting the stop child.
    /// </summary>
    public class StartStopServiceSharedProcedure : SharedProcedureBase
    {
        #region "public methods"

        /// <summary>
        /// Starts the procedure
        /// </summary>
        /// <exception cref="SharedProcedureException">Thrown if the start service cannot be triggered.</exception>
        protected override void StartInternal()
        {
            try
            {
                // State is set before the call so a completion raised during Start is not ignored
                // by the State checks.
                State = State.Starting;
                startProcedure.Start();
            }
            catch (Exception ex)
            {
                throw new SharedProcedureException("Start service procedure call failed", ex);
            }
        }

        private void OnStartServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            // Do not do anything if we are not in start state.
            if (State == State.Starting)
            {
                OnStartServiceComplete(e);
            }
        }

        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Data for event EnabledChanged.</param>
        private void OnSubProcedureEnabledChanged(object sender, EventArgs e)
        {
            OnEnabledChanged(e);
        }

        private static readonly object EventStartServiceComplete = new object();
        private static readonly object EventStopServiceComplete = new object();

        public event EventHandler<SingleServiceResultEventArgs> StartServiceComplete
        {
            add
            {
                Events.AddHandler(EventStartServiceComplete, value);
            }

            remove
            {
                Events.RemoveHandler(EventStartServiceComplete, value);
            }
        }

        /// <param name="e"></param>
        protected virtual void OnStartServiceComplete(SingleServiceResultEventArgs e)
        {
            EventHandler<SingleServiceResultEventArgs> stepCompleteCompleteEventHandler = (EventHandler<SingleServiceResultEventArgs>)Events[EventStartServiceComplete];

            if (stepCompleteCompleteEventHandler != null)
            {
                stepCompleteCompleteEventHandler(this, e);
            }
        }

        private void OnStartProcedureComplete(object sender, PassFailResultEventArgs e)
        {
            if (State == State.Starting)
            {
                // StartComplete is raised before State changes, so handlers still see Starting.
                OnStartComplete(e);

                if (e.Result == Result.Pass)
                {
                    // With startIsTerminal, a passing start goes to Stopped instead of Started.
                    State = (this.startIsTerminal == true) ? State.Stopped : State.Started;
                }
                else
                {
                    State = State.Stopped;
                }
            }
        }

        protected override void StopInternal()
        {
            try
            {
                // State is set to Stopping first, because OnStopProcedureComplete and
                // OnStopServiceComplete ignore events in any other state.
                State = State.Stopping;
                // The stop service runs as a Start of the stop child. Its StartComplete arrives in
                // OnStopProcedureComplete.
                stopProcedure.Start();
            }
            catch (Exception ex)
            {
                throw new SharedProcedureException("Stop service procedure call failed", ex);
            }
        }

        private void OnStopServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            // Do not do anything if we are not in stop state.
            if (State == State.Stopping)
            {
                OnStopServiceComplete(e);
            }
        }

        public event EventHandler<SingleServiceResultEventArgs> StopServiceComplete
        {
            add
            {
                Events.AddHandler(EventStopServiceComplete, value);
            }

            remove
            {
                Events.RemoveHandler(EventStopServiceComplete, value);
            }
        }

        /// <param name="e"></param>
        protected virtual void OnStopServiceComplete(SingleServiceResultEventArgs e)
        {
            EventHandler<SingleServiceResultEventArgs> eventHandler = (EventHandler<SingleServiceResultEventArgs>)Events[EventStopServiceComplete];

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private void OnStopProcedureComplete(object sender, PassFailResultEventArgs e)
        {
            // Do not do anything if we are not in stop state.
            if (State == State.Stopping)
            {
                // StopComplete is raised while State is still Stopping, and State becomes Stopped
                // afterwards.
                OnStopComplete(e);
                State = State.Stopped;
            }
        }

        #endregion

        #region "non-static fields"
        private readonly SingleServiceSharedProcedure startProcedure;
        private readonly SingleServiceSharedProcedure stopProcedure;
        private readonly bool startIsTerminal;
        private readonly ICollection<string> supportedDevices;
        #endregion

        #region "non-static Properties"

        public override ICollection<string> SupportedDevices
        {
            get
            {
                return supportedDevices;
            }
        }
        #endregion

        #region "Constructor and destructor"

        /// <param name="name"></param>
        /// <param name="qualifier"></param>
        /// <param name="startCall"></param>
        /// <param name="stopCall"></param>
        public StartStopServiceSharedProcedure(string name, string qualifier, ServiceCall startCall, ServiceCall stopCall)
            : this(name, qualifier, startCall, stopCall, false, null)
        {
        }

        /// <param name="name"></param>
        /// <param name="qualifier"></param>
        /// <param name="startCall"></param>
        /// <param name="stopCall"></param>
        /// <param name="startIsTerminal"></param>
        /// <param name="preconditions"></param>
        public StartStopServiceSharedProcedure(string name, string qualifier, ServiceCall startCall, ServiceCall stopCall, bool startIsTerminal, IEnumerable<DataItemCondition> preconditions)
            : base(name, qualifier, preconditions)
        {
            this.startIsTerminal = startIsTerminal;
            this.startProcedure = new SingleServiceSharedProcedure("start", "start", startCall, false);
            // Each child's completion is routed to a separate handler, so start and stop results
            // never mix.
            this.startProcedure.StartComplete += OnStartProcedureComplete;
            this.startProcedure.ServiceComplete += OnStartServiceComplete;
            this.startProcedure.EnabledChanged += OnSubProcedureEnabledChanged;
            this.stopProcedure = new SingleServiceSharedProcedure("stop", "stop", stopCall, false);
            this.stopProcedure.StartComplete += OnStopProcedureComplete;
            this.stopProcedure.ServiceComplete += OnStopServiceComplete;
            this.stopProcedure.EnabledChanged += OnSubProcedureEnabledChanged;
            // Distinct union of the devices of both children, exposed read-only.
            this.supportedDevices = startProcedure.SupportedDevices.Union(stopProcedure.SupportedDevices).ToList().AsReadOnly();
        }

        #endregion

        #region "non-static methods"
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // This instance creates both children and so disposes them.
                    this.startProcedure.Dispose();
                    this.stopProcedure.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        protected override void UpdateReferences()
        {
            // Do nothing.
        }

        #endregion
        #region "other non-static properties"

        public override bool CanStop
        {
            // Stopping is allowed only when the stop service can start and no start or stop is in
            // progress (State is Started or Stopped).
            get { return (stopProcedure.CanStart == true) && ((State == State.Started) || (State == State.Stopped)); }
        }

        public override bool CanStart
        {
            // Both the base conditions and the start service must allow starting.
            get { return base.CanStart && (startProcedure.CanStart == true); }
        }

        #endregion
    }
}
