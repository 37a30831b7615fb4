/*
 * Design-time component that holds the settings of a start/monitor/stop service procedure and
 * builds StartMonitorStopServiceSharedProcedure instances from them. Setting Qualifier registers
 * the component under that key in SharedProcedureBase.AvailableProcedures. Editors and consumers
 * can then reach it there as an ISharedProcedureFactory, and Create copies the current properties
 * into a new procedure whose three completion events are relayed through this component's own
 * events. In design mode, assigning a service call fills the other empty calls with services on
 * the same channel whose request starts the same except for the routine byte. Suspend holds off
 * registration and matching, and Resume registers the current qualifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Extensions.SharedProcedures.Design;
using EvroRia.Extensions.Properties;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Acts as an ISharedProcedureFactory that serves one qualifier and builds a new procedure on
    /// every Create call.
    /// </summary>
    [DesignerSerializer(typeof(SharedProcedureCreatorComponentCodeDomSerializer), typeof(CodeDomSerializer))]
    public sealed class SharedProcedureCreatorComponent : Component, ISharedProcedureFactory
    {
        #region Private fields
        /// <summary>
        /// The three calls use ServiceCall.Empty to mean "not set"; the setters and
        /// MatchOtherInputs test against it.
        /// </summary>
        private ServiceCall startCall;
        private ServiceCall stopCall;
        private ServiceCall monitorCall;
        /// <summary>
        /// Created once and exposed without a setter, so the designer fills it in place and Dispose
        /// clears it.
        /// </summary>
        private Collection<DataItemCondition> startConditions = new Collection<DataItemCondition>();
        private string qualifier;
        /// <summary>
        /// Milliseconds between monitor calls; 1000 matches the DefaultValue attribute on
        /// MonitorInterval.
        /// </summary>
        private int monitorInterval = 1000;
        /// <summary>
        /// Set by Suspend and cleared by Resume; while true, Qualifier changes skip the registry
        /// and the call setters skip matching.
        /// </summary>
        private bool suspended;
        /// <summary>
        /// Backing delegates for the public events, changed only through compare-exchange loops and
        /// invoked by the createdProcedure_ handlers.
        /// </summary>
        private EventHandler<SingleServiceResultEventArgs> startServiceComplete;
        private EventHandler<SingleServiceResultEventArgs> stopServiceComplete;
        private EventHandler<MonitorServiceResultEventArgs> monitorServiceComplete;
        /// <summary>
        /// Its Qualifier is rewritten from the monitor call whenever MonitorGradient is set or
        /// MonitorCall is set to a non-empty call.
        /// </summary>
        private Gradient monitorGradient = new Gradient();
        /// <summary>
        /// Re-entry guard for MatchOtherInputs, because the call setters it invokes would otherwise
        /// call it again.
        /// </summary>
        private bool isMatching;
        private System.ComponentModel.IContainer components;
        #endregion
        #region Construction
        /// <summary>
        /// Creates a new ShareProcedureCreator.
        /// </summary>
        public SharedProcedureCreatorComponent()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Creates a new ShareProcedureCreator.
        /// </summary>
        /// <param name="container">An instance of IContainer.</param>
        public SharedProcedureCreatorComponent(IContainer container)
        {
            // Adding to the container ties this component's disposal to the container's.
            container.Add(this);

            InitializeComponent();
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The finally makes base.Dispose run even if one of the clearing steps throws.
            try
            {
                if (disposing)
                {
                    // Setting the calls to Empty never reaches MatchOtherInputs, since the setters
                    // match only non-empty calls.
                    StartCall = ServiceCall.Empty;
                    StopCall = ServiceCall.Empty;
                    MonitorCall = ServiceCall.Empty;

                    StartConditions.Clear();
                    MonitorGradient.Clear();

                    // Going through the property removes the qualifier from AvailableProcedures,
                    // unless suspended.
                    this.Qualifier = null;
                    this.Name = null;
                    
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the service call that should be used to start the procedure.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Behavior")]
		[Description("The service call that will be used to start the procedure.")]
        public ServiceCall StartCall
        {
            get
            {
                return this.startCall;
            }
            set
            {
                // An unchanged value does nothing, so reassigning the same call never triggers
                // matching.
                if (this.startCall != value)
                {
                    this.startCall = value;
                    // Matching runs only in the designer and only while not suspended; values
                    // assigned between Suspend and Resume are kept as given.
                    if (this.startCall != ServiceCall.Empty && this.DesignMode && !this.suspended)
                    {
                        this.MatchOtherInputs(this.startCall);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the service call that should be used to stop the procedure.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Behavior")]
		[Description("The service call that will be used to stop the procedure.")]
        public ServiceCall StopCall
        {
            get
            {
                return this.stopCall;
            }
            set
            {
                if (this.stopCall != value)
                {
                    this.stopCall = value;
                    // Same rule as StartCall: only a non-empty call set in design mode while not
                    // suspended triggers matching.
                    if (this.stopCall != ServiceCall.Empty && this.DesignMode && !this.suspended)
                    {
                        this.MatchOtherInputs(this.stopCall);
                    }
                }
            }
        }

		/// <summary>
		/// Gets or sets the service call that should  be used to monitor the results of the ongoing procedure.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Behavior")]
		[Description("The service call that will be used to monitor the results of the ongoing procedure.")]
		public ServiceCall MonitorCall
		{
			get
			{
				return this.monitorCall;
			}
			set
			{
				if (this.monitorCall != value)
				{
                    this.monitorCall = value;
					// An empty monitor call leaves the gradient's qualifier as it was.
					if (this.monitorCall != ServiceCall.Empty)
					{
						// The gradient is evaluated against the monitor routine's output, so its
						// qualifier follows the monitor call's ECU and qualifier.
						this.monitorGradient.Qualifier = new Qualifier(QualifierTypes.ServiceRoutineOutput, this.monitorCall.Ecu, this.monitorCall.Qualifier);
						if (this.DesignMode && !this.suspended)
						{
							this.MatchOtherInputs(this.monitorCall);
						}
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets the name of the shared procedure.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(true)]
		[Category("Appearance")]
		[Description("The text to be used as the name of the procedure. This text will be shown in the user interface of consuming controls.")]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the qualifier of the shared procedure.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Behavior")]
        [Description("The text to be used as the qualifier of the procedure, which is used to refer to the shared procedure from user interface components.")]
        public string Qualifier
        {
            get
            {
                return this.qualifier;
            }
            set
            {
                // A change moves the registration: the old key is removed and the new one added,
                // and null on either side skips that step. While suspended nothing is added or
                // removed; Resume registers whatever value is current then.
                if (this.qualifier != value)
                {
                    if (!this.suspended && this.qualifier != null)
                    {
                        SharedProcedureBase.AvailableProcedures.Remove(this.qualifier);
                    }
                    this.qualifier = value;
                    if (!this.suspended && this.qualifier != null)
                    {
                        SharedProcedureBase.AvailableProcedures.Add(this.qualifier, this);
                    }
                }
            }
        }
		/// <summary>
		/// Gets or sets the monitor interval update rate for the shared procedure.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Behavior")]
		[DefaultValue(1000)]
		[Description("The interval (in milliseconds) between calls to monitor the result of the ongoing procedure.")]
        public int MonitorInterval
        {
            get
            {
                return this.monitorInterval;
            }
            set
            {
                if (this.monitorInterval != value)
                {
                    this.monitorInterval = value;
                }
            }
        }

		/// <summary>
		/// Gets or sets if the stop command should always be able to stop the procedure, even in case
		/// it hasn't executed.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Defines whether the stop service is always allows to be executed, even if the procedure has not been started.")]
		public bool AllowStopAlways { get; set; }

        /// <summary>
        /// Gets the monitor gradient for the monitor service of the shared procedure
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue(typeof(Gradient), "(Default)")]
		[Category("Behavior")]
		[Description("Set the gradient to indicate pass/fail/continue monitoring states for the procedure. (Ok) = a pass, and the monitoring stops. (Fault) = a fail, and the monitoring stops. (Default) = continue monitoring. ")]
        [Editor(typeof(GradientEditor), typeof(UITypeEditor))]
        public Gradient MonitorGradient
        {
            get
            {
                return this.monitorGradient;
            }
            set
            {
                // Refusing null keeps a gradient object available for Create and for the monitor
                // call setter.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Cannot provide a null gradient.");
                }
                this.monitorGradient = value;
                // The assigned gradient is retargeted to the current monitor call, overwriting any
                // qualifier it carried.
                this.monitorGradient.Qualifier = new Qualifier(QualifierTypes.ServiceRoutineOutput, this.monitorCall.Ecu, this.monitorCall.Qualifier);
            }
        }
        /// <summary>
        /// Gets the collection of start conditions for the shared procedure.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Behavior")]
		[Description("Sets start conditions for the procedure. The procedure will not be allowed to start when any conditions have a (Fault) gradient result.")]
        public Collection<DataItemCondition> StartConditions
        {
            get
            {
                return this.startConditions;
            }
        }
        /// <summary>
        /// Gets the qualifier reference contained in this instance.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<Qualifier> QualifierReferences
        {
            get
            {
                // Always three routine entries, one per call even when a call is empty, followed
                // by one entry per start condition; with two conditions the list holds five.
                var result = new List<Qualifier>(new[]
                {
                    new Qualifier(QualifierTypes.ServiceRoutine, this.StartCall.Ecu, this.StartCall.Qualifier),
                    new Qualifier(QualifierTypes.ServiceRoutine, this.StopCall.Ecu, this.StopCall.Qualifier),
                    new Qualifier(QualifierTypes.ServiceRoutine, this.MonitorCall.Ecu, this.MonitorCall.Qualifier),
                });

                result.AddRange(from sc in this.StartConditions select sc.Qualifier);

                return result;
            }
        }
        #endregion
        #region Events
        #region StartServiceComplete
        /// <summary>
        /// Occurs when the start service execution in the sahred procedure is complete. This
        /// allows subscribers to pass or fail the service results.
        /// </summary>
        [Description("Occurs when the start service execution in the shared procedure is complete. This allows subscribers to pass or fail the service results.")]
        public event EventHandler<SingleServiceResultEventArgs> StartServiceComplete
        {
            add
            {
                // Lock-free add: combine with a snapshot, then store it only if the field still
                // holds that snapshot. If another thread changed it first, CompareExchange returns
                // the newer delegate and the loop retries from it.
                EventHandler<SingleServiceResultEventArgs> current = this.startServiceComplete;
                EventHandler<SingleServiceResultEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<SingleServiceResultEventArgs> combined = (EventHandler<SingleServiceResultEventArgs>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.startServiceComplete, combined, original);
                }
                while (current != original);
            }
            // Removal uses the same retry loop, with Delegate.Remove in place of Combine.
            remove
            {
                EventHandler<SingleServiceResultEventArgs> current = this.startServiceComplete;
                EventHandler<SingleServiceResultEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<SingleServiceResultEventArgs> removed = (EventHandler<SingleServiceResultEventArgs>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.startServiceComplete, removed, original);
                }
                while (current != original);
            }
        }
        #endregion
        #region StopServiceComplete
        /// <summary>
        /// Occurs when the stop service execution in the sahred procedure is complete. This
        /// allows subscribers to pass or fail the service results.
        /// </summary>
        [Description("Occurs when the stop service execution in the shared procedure is complete. This allows subscribers to pass or fail the service results.")]
        public event EventHandler<SingleServiceResultEventArgs> StopServiceComplete
        {
            add
            {
                // Same compare-exchange loop as StartServiceComplete, applied to the stop
                // delegate.
                EventHandler<SingleServiceResultEventArgs> current = this.stopServiceComplete;
                EventHandler<SingleServiceResultEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<SingleServiceResultEventArgs> combined = (EventHandler<SingleServiceResultEventArgs>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.stopServiceComplete, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<SingleServiceResultEventArgs> current = this.stopServiceComplete;
                EventHandler<SingleServiceResultEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<SingleServiceResultEventArgs> removed = (EventHandler<SingleServiceResultEventArgs>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.stopServiceComplete, removed, original);
                }
                while (current != original);
            }
        }
        #endregion
        #region MonitorServiceComplete
        /// <summary>
        /// Occurs when the monitor service execution in the sahred procedure is complete. This
        /// allows subscribers to determine if monitoring should continue.
        /// </summary>
        [Description("Occurs when the monitor service execution in the shared procedure is complete. This allows subscribers to determine if monitoring should continue.")]
        public event EventHandler<MonitorServiceResultEventArgs> MonitorServiceComplete
        {
            add
            {
                // Same compare-exchange loop as StartServiceComplete, applied to the monitor
                // delegate.
                EventHandler<MonitorServiceResultEventArgs> current = this.monitorServiceComplete;
                EventHandler<MonitorServiceResultEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<MonitorServiceResultEventArgs> combined = (EventHandler<MonitorServiceResultEventArgs>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.monitorServiceComplete, combined, original);
                }
                while (current != original);
            }
            remove
            {
                EventHandler<MonitorServiceResultEventArgs> current = this.monitorServiceComplete;
                EventHandler<MonitorServiceResultEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<MonitorServiceResultEventArgs> removed = (EventHandler<MonitorServiceResultEventArgs>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.monitorServiceComplete, removed, original);
                }
                while (current != original);
            }
        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Suspends responding to property changes until Resume() is called.
        /// </summary>
        public void Suspend()
        {
            // Only sets the flag; a qualifier that is already registered stays in
            // AvailableProcedures.
            this.suspended = true;
        }
        /// <summary>
        /// Resumes property change behavior.
        /// </summary>
        public void Resume()
        {
            // Registers the current qualifier, which the Qualifier setter skipped while suspended,
            // before the flag is cleared.
            if (this.Qualifier != null)
            {
                SharedProcedureBase.AvailableProcedures.Add(this.Qualifier, this);
            }
            this.suspended = false;
        }
        #region ISharedProcedureFactory Members
        /// <summary>
        /// The array always has one element, this component's qualifier, which is null when none is
        /// set.
        /// </summary>
        string[] ISharedProcedureFactory.GetQualifiers()
        {
            return new[] { this.qualifier };
        }
        /// <summary>
        /// The qualifier argument is not read; each call builds a new procedure from the properties
        /// as they are at that moment.
        /// </summary>
        SharedProcedureBase ISharedProcedureFactory.Create(string qualifier)
        {
            var createdProcedure = new StartMonitorStopServiceSharedProcedure(
                this.Name,
                this.Qualifier,
                this.StartCall,
                this.MonitorCall,
                this.StopCall,
                this.MonitorInterval,
                this.MonitorGradient,
                this.AllowStopAlways,
                this.StartConditions,
                true);

            // Each created procedure's events are relayed here, so handlers attached to this
            // component see completions from every procedure it built.
            createdProcedure.StartServiceComplete += createdProcedure_StartServiceComplete;
            createdProcedure.MonitorServiceComplete += createdProcedure_MonitorServiceComplete;
            createdProcedure.StopServiceComplete += createdProcedure_StopServiceComplete;

            return createdProcedure;
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Forwards the created procedure as sender and the event data unchanged; the other two
        /// relays do the same for their events.
        /// </summary>
        private void createdProcedure_StartServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            if (this.startServiceComplete != null)
            {
                this.startServiceComplete(sender, e);
            }
        }

        private void createdProcedure_MonitorServiceComplete(object sender, MonitorServiceResultEventArgs e)
        {
            if (this.monitorServiceComplete != null)
            {
                this.monitorServiceComplete(sender, e);
            }
        }

        private void createdProcedure_StopServiceComplete(object sender, SingleServiceResultEventArgs e)
        {
            if (this.stopServiceComplete != null)
            {
                this.stopServiceComplete(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Values written into byte 1 of a request prefix to select the routine operation when
        /// searching for sibling services.
        /// </summary>
        private enum RoutineType
        {
            Start = 0x01,
			Stop = 0x02,
			RequestResults = 0x03
        }

        #region RoutineControlHelpers
        /// <summary>
        /// Precondition: the source request data holds at least four bytes, which MatchOtherInputs
        /// checks before calling.
        /// </summary>
        private static ServiceCall GetMatchingServiceCallWithWarning(Service sourceService, RoutineType routineType)
        {
			var requiredPrefix = sourceService.RequestMessage.Data.Take(4).ToArray();
			// Only byte 1 changes. For a source request starting 0x31 0x01 0xAA 0xBB and
			// RequestResults, the prefix becomes 0x31 0x03 0xAA 0xBB.
			requiredPrefix[1] = (byte)routineType;

			// Searches only the source service's own channel; services with no request message or
			// fewer than four request bytes are skipped.
			var serviceCalls = from s in sourceService.Channel.Services
                               where s.RequestMessage != null && s.RequestMessage.Data.Count > 3
								&& s.RequestMessage.Data.Take(4).SequenceEqual(requiredPrefix)
                               select s;

            if (serviceCalls.Any())
            {
                // The first match is the default choice.
                var matchingService = serviceCalls.First();

                // Look for duplicates...
                if (serviceCalls.Count() > 1)
                {
                    // Try to narrow in using statuscalls...
                    var statusCalls = from s in serviceCalls
						where s.Name.EndsWith("status", StringComparison.CurrentCultureIgnoreCase)
						select s;

                    // Among duplicates, a single service whose name ends in "status" (any case)
                    // wins; zero or several such names keep the first match. The warning naming
                    // the choice is shown in every duplicate case.
                    if (statusCalls.Count() == 1)
                    {
                        matchingService = statusCalls.First();
                    }

                    // Show the warning...
                    ControlHelpers.ShowMessageBox(String.Format(CultureInfo.CurrentCulture, Resources.Format_UniqueServiceNotFound, routineType, matchingService.Name), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }

                // A chosen service that takes input values is still returned, but the user is told
                // its inputs must be set.
                if (matchingService.InputValues.Count > 0)
                {
                    // Show the warning...
                    ControlHelpers.ShowMessageBox(String.Format(CultureInfo.CurrentCulture,
                        Resources.Format_InputValuesNeedToBeSet,
                        matchingService.Name), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }

                return new ServiceCall(matchingService);
            }
            // With no match the caller assigns Empty, which its setter sees as no change to an
            // already empty call.
            return ServiceCall.Empty;
        }
        /// <summary>
        /// Call this method when user-visible change to the source service call is made.
        /// </summary>
        /// <param name="source">The source service call.</param>
        private void MatchOtherInputs(ServiceCall source)
        {
            // Each setter called below re-enters this method, which then returns at once because
            // the flag is set.
            if (!this.isMatching)
            {
                this.isMatching = true;

                var sourceService = source.GetService();

                // Matching proceeds only for a source whose request has at least four bytes and
                // first byte 0x31; anything else leaves the other calls untouched.
                if (sourceService != null && sourceService.RequestMessage != null && sourceService.RequestMessage.Data.Count > 3 && sourceService.RequestMessage.Data[0] == 0x31)
                {
                    // Only empty calls are filled, so a call already chosen is never overwritten.
                    if (StartCall == ServiceCall.Empty)
                    {
						StartCall = GetMatchingServiceCallWithWarning(sourceService, RoutineType.Start);
                    }

                    if (StopCall == ServiceCall.Empty)
                    {
						StopCall = GetMatchingServiceCallWithWarning(sourceService, RoutineType.Stop);
                    }

                    if (MonitorCall == ServiceCall.Empty)
                    {
						// Assigning MonitorCall through its setter also retargets the gradient.
						MonitorCall = GetMatchingServiceCallWithWarning(sourceService, RoutineType.RequestResults);
                    }
                }

                // Cleared so the next user-made change can match again.
                this.isMatching = false;
            }
        } 
        #endregion
    }
}
