using System;
using System.Collections.Generic;
using EvroRia.Common;
using EvroRia.Extensions.Properties;
using SapiLayer1;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// A shared procedure that consists of a single service execution.
    /// </summary>
    public class SingleServiceSharedProcedure : SharedProcedureBase
    {
		#region Private fields
		/// <summary>
		/// Key for this procedure's entry in the Events handler list; the entry is found by this
		/// object's identity, not by its value.
		/// </summary>
		private static readonly object EventServiceComplete = new object();
		/// <summary>
		/// Holds only the ECU of the service call. ServiceCall cannot change after construction, so
		/// the list is built once.
		/// </summary>
		private readonly System.Collections.Generic.ICollection<string> supportedDevices;
        private SapiLayer1.Channel serviceChannel;
        /// <summary>
        /// Set only from StartInternal until StopService clears it. It marks a run in progress and
        /// is the name compared against channel completion events.
        /// </summary>
        private string executingService;
        #endregion
        #region Construction
        /// <summary>
        /// Creates a new SingleServiceSharedProcedure.
        /// </summary>
        /// <param name="name">The name of the procedure.</param>
        /// <param name="qualifier">The qualifier of the procedure.</param>
        /// <param name="serviceCall">The service call that should be used to start the procedure.</param>
        /// <param name="synchronous">true if the service call should be run synchronously, false if it should be run asynchronously.</param>
        /// <exception cref="System.ArgumentException"><paramref name="serviceCall"/> is not complete. </exception>
        public SingleServiceSharedProcedure(string name, string qualifier, ServiceCall serviceCall, bool synchronous)
            : base(name, qualifier)
        {
            // Checked before any member is set, so a rejected call leaves no channel subscription
            // behind.
            if (serviceCall.IsEmpty)
            {
                throw new ArgumentException("Service call is not valid.", "serviceCall");
            }

            ServiceCall = serviceCall;
            Synchronous = synchronous;

            this.supportedDevices = new List<string> { ServiceCall.Ecu }.AsReadOnly();

            // Binds the channel now so CanStart can be evaluated before the first start.
            // UpdateReferences rebinds it before each start.
            this.UpdateChannel();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases resources held by the shared procedure.
        /// </summary>
        /// <param name="disposing">true to release unmanaged resources as well as managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Detaching through SetChannel also removes the communications handler. If a
                    // service is still starting, its listeners get a "Channel has disconnected"
                    // completion before disposal.
                    SetChannel(null);
                }
            }
            finally
            {
                // Runs in finally so base cleanup still happens if a completion handler throws.
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the service call that should be used to start the procedure.
        /// </summary>
        public ServiceCall ServiceCall
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets a value indicating whether to wait until service completion asynchronously or synchronously.
        /// </summary>
        public bool Synchronous
        {
            get;
            private set;
        }
        #region ISharedProcedure Members
        /// <summary>
        /// Gets the collection of devices that this procedure supports.
        /// </summary>
        /// <value>The supported devices.</value>
        public override ICollection<string> SupportedDevices
        {
            get
            {
                return this.supportedDevices;
            }
        }
        #endregion
        #endregion

        #region Methods
        #region Update
        /// <summary>
        /// Updates references to collaborating objects.
        /// </summary>
        /// <remarks>This method is called during shared procedure startup immediately before evaluating start conditions.
        /// This allows subscribers to update references to collaborating objects and ensure that they are available
        /// for evaluation of start conditions.</remarks>
        protected override void UpdateReferences()
        {
            this.UpdateChannel();
        }
        private void UpdateChannel()
        {
            this.SetChannel(GetActiveChannel(this.ServiceCall.Ecu));
        }
        #region ISharedProcedure Members
        /// <summary>
        /// Gets a value indicating whether the shared procedure can be started now.
        /// </summary>
        /// <value>True if the procedure can be started now.</value>
        /// <remarks>When this property becomes false, the procedure should either complete naturally or stop itself.</remarks>
        public override bool CanStart
        {
            get
            {
                // All of these must hold: a bound channel, the channel online, and a service with
                // the call's qualifier on that channel.
                return base.CanStart && this.serviceChannel != null && this.serviceChannel.Online && this.serviceChannel.Services[this.ServiceCall.Qualifier] != null;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the shared procedure can be stopped externally.
        /// </summary>
        /// <value>True if the procedure can be stopped now.</value>
        /// <remarks>This property should be false if procedure runs to completion and is not interrupted.</remarks>
        public override bool CanStop
        {
            get
            {
                // The single service always runs to completion, so an external stop is refused.
                // StopInternal throws to match.
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Ends a run, but only while the state is Starting. Called with null on success. While
        /// Starting with no run recorded, it only returns the state to Stopped.
        /// </summary>
        private void StopService(Exception exception)
        {
            if (this.State == State.Starting)
            {
                if (this.executingService != null)
                {
                    var service = this.serviceChannel.Services[this.ServiceCall.Qualifier];
                    // Cleared before the event is raised, so a re-entrant completion or a second
                    // call raises nothing further.
                    this.executingService = null;

                    // Only the asynchronous path subscribed, so only it unsubscribes.
                    if (!Synchronous)
                    {
                        this.serviceChannel.Services.ServiceCompleteEvent -= this.OnServiceCompleteEvent;
                    }

                    OnServiceComplete(new SingleServiceResultEventArgs(service, exception));
                }

                this.State = State.Stopped;
            }
        }

        #region ISharedProcedure Members
        /// <summary>Subclasses should override this method to stop the shared procedure. Callers should use
        /// <see cref="ISharedProcedure.RequestStop"/> instead.</summary>
        /// <seealso cref="ISharedProcedure.RequestStop"/>
        /// <seealso cref="ISharedProcedure.CanStop"/>
        protected override void StopInternal()
        {
            throw new NotSupportedException("Stop is not supported by this shared procedure.");
        }
        #endregion

        /// <summary>
        /// Returns true when the channel changed. Any running service is ended first, while
        /// serviceChannel still refers to the old channel. StopService reads the service from that
        /// channel and unsubscribes from its Services.
        /// </summary>
        private bool SetChannel(Channel channel)
        {
            var changed = false;

            if (channel != this.serviceChannel)
            {
                this.StopService(new InvalidOperationException("Channel has disconnected."));

                if (this.serviceChannel != null)
                {
                    this.serviceChannel.CommunicationsStateUpdateEvent -= OnCommunicationsStateUpdateEvent;
                }

                this.serviceChannel = channel;

                if (this.serviceChannel != null)
                {
                    this.serviceChannel.CommunicationsStateUpdateEvent += OnCommunicationsStateUpdateEvent;
                }

                changed = true;

                // The availability of the shared procedure may have changed...
                OnEnabledChanged(EventArgs.Empty);
            }

            return changed;
        }

        /// <summary>
        /// CanStart depends on Online, so every communications change is reported as a possible
        /// change in availability.
        /// </summary>
        private void OnCommunicationsStateUpdateEvent(object sender, CommunicationsStateEventArgs e)
        {
            OnEnabledChanged(EventArgs.Empty);
        }

        /// <summary>Subclasses should override this method to do real work of starting the shared procedure. Callers should 
        /// use <see cref="ISharedProcedure.Start"/> instead.</summary>
        protected override void StartInternal()
        {
            // Set before execution so that StopService acts when a synchronous completion or an
            // immediate completion event arrives.
            State = State.Starting;
            
            this.executingService = ServiceCall.Declaration;

            // Checked again here because the channel can drop after CanStart was evaluated.
            if (this.serviceChannel.Online)
            {
                if (this.Synchronous)
                {
                    Exception exception = null;

                    // A CaesarException is delivered through ServiceComplete instead of being
                    // thrown to the caller.
                    try
                    {
                        this.serviceChannel.Services.Execute(this.executingService, true);
                    }
                    catch (CaesarException e)
                    {
                        exception = e;
                    }

                    this.StopService(exception);
                }
                else
                {
                    // Subscribed before Execute so a completion raised straight away is not
                    // missed.
                    this.serviceChannel.Services.ServiceCompleteEvent += this.OnServiceCompleteEvent;
                    try
                    {
                        this.serviceChannel.Services.Execute(this.executingService, false);
                    }
                    catch (CaesarException e)
                    {
                        this.StopService(e);
                    }
                }
            }
            else
            {
                this.StopService(new InvalidOperationException("Channel went offline before execution started."));
            }
        }
        #endregion

        #region Events
        #region ServiceComplete
        /// <summary>
        /// Occurs when the execution of the single service is complete. Use the event args to process results.
        /// </summary>
        public event EventHandler<SingleServiceResultEventArgs> ServiceComplete
        {
            add
            {
                Events.AddHandler(EventServiceComplete, value);
            }
            remove
            {
                Events.RemoveHandler(EventServiceComplete, value);
            }
        }
        /// <summary>
        /// Raises the ServiceComplete event.
        /// </summary>
        /// <param name="resultEventArgs">The data for the event.</param>
        protected virtual void OnServiceComplete(SingleServiceResultEventArgs resultEventArgs)
        {
            // Handlers run before Result is stored and OnStartComplete is called. A result a
            // handler sets in the args is therefore the one recorded.
            var handler = (EventHandler<SingleServiceResultEventArgs>)Events[EventServiceComplete];

            if (handler != null)
            {
                handler(this, resultEventArgs);
            }

            Result = resultEventArgs.Result;
            OnStartComplete(resultEventArgs);
        }
        #endregion

        private void OnServiceCompleteEvent(object sender, ResultEventArgs e)
        {
            // The channel raises this for every service it completes; only the one started here,
            // matched by declaration, ends the run.
            var service = (string)sender;

            if (service == this.executingService)
            {
                this.StopService(e.Exception);
            }
        }
        #endregion
        #endregion
    }
}
