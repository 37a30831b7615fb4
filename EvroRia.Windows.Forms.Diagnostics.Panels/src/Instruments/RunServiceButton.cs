using System;
using System.Windows.Forms;
using System.ComponentModel;
using EvroRia.Common;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// The RunServiceButton is used to qualify, unlock, and then execute a specific service.
    /// </summary>
    /// <remarks>
    /// This control performs the same function as a RunSharedProceduresButton but calls for a single service
    /// instead of a sequence of several services.
    /// </remarks>
    public class RunServiceButton : RunSharedProcedureButtonBase
    {
        /// <summary>
        /// The Text getter returns this field rather than base.Text.
        /// </summary>
        private string buttonText = Properties.Resources.RunServiceButton_DefaultText;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunServiceButton"/> class.
        /// </summary>
        public RunServiceButton()
            : base()
        {
            InitializeComponent();       
        }

        private void OnDispose(bool disposing)
        {
            // When the button is being disposed, clean up service channels by  
            // setting the ServiceCall to empty.  Be certain to set this property 
            // to clean up any open communication channel that could be in use.
            if (disposing)
            {
                // Assigning Empty goes through the ServiceCall setter, which detaches the
                // completion handler and sets SharedProcedure to null. While IsBusy is true, that
                // setter throws, so only the completion handler is detached here.
                if (SharedProcedure != null)
                {
                    ((Extensions.SharedProcedures.SingleServiceSharedProcedure)(object)SharedProcedure).ServiceComplete -= OnProcedureServiceComplete;
                }
                if (!IsBusy) { ServiceCall = ServiceCall.Empty; }
            }
        }

        /// <summary>
        /// The text associated with the control.
        /// </summary>
        /// <value>The displayed RunServiceButton Text.</value>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [Description("The text associated with the control.")]
        public override string Text
        {
            get { return buttonText; }
            set
            {
                // UpdateButton runs only when the text actually changes.
                if (buttonText != value)
                {
                    buttonText = value;
                    UpdateButton();
                }
            }
        }
        
        /// <summary>
        /// Gets the text to display before the running of the procedure.
        /// </summary>
        /// <value>The initial run text.</value>
        protected override string StartText
        {
            get
            {
                // The custom text is shown only when a service is configured; otherwise the base
                // start text is used.
                return (SharedProcedure != null) ? buttonText : base.StartText;
            }
        }

        /// <summary>
        /// Gets or sets the service call.
        /// </summary>
        /// <value>The service call.</value>
        /// <exception><see cref="System.InvalidOperationException"/>
        /// if the procedure is currently executing and an attempt is made to set a new
        /// service.
        /// </exception>
        [Category("Behavior")]
        [Description("The service routine call to be made when the button is pressed")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public EvroRia.Common.ServiceCall ServiceCall
        {
            get
            {
                // The cast assumes SharedProcedure holds a SingleServiceSharedProcedure, as
                // created by the setter below; any other type throws InvalidCastException.
                return (SharedProcedure != null) 
                    ? ((Extensions.SharedProcedures.SingleServiceSharedProcedure)(object)SharedProcedure).ServiceCall
                    : EvroRia.Common.ServiceCall.Empty;
            }
            set
            {
                // The busy check comes before the equality test, so even assigning the current
                // value throws while busy.
                if (IsBusy) { throw new InvalidOperationException("Cannot change service while execution is in progress."); }
                if (ServiceCall != value)
                {
                    // The handler is detached from the old procedure before it is replaced, so the
                    // old one can no longer raise ServiceComplete through this button.
                    if (SharedProcedure != null)
                    {
                        ((Extensions.SharedProcedures.SingleServiceSharedProcedure)(object)SharedProcedure).ServiceComplete -= OnProcedureServiceComplete;                       
                    }
                    // An empty call clears the procedure. The button's hash code is formatted with
                    // the invariant culture so the identifier string does not depend on the user's
                    // locale.
                    SharedProcedure = (value.IsEmpty)
                        ? null
                        : new Extensions.SharedProcedures.SingleServiceSharedProcedure(
                            value.Qualifier, GetHashCode().ToString(System.Globalization.CultureInfo.InvariantCulture), 
                            value, false);
                    // Only a newly created procedure gets the handler, so each procedure is
                    // subscribed at most once by this setter.
                    if (SharedProcedure != null)
                    {
                        ((Extensions.SharedProcedures.SingleServiceSharedProcedure)(object)SharedProcedure).ServiceComplete += OnProcedureServiceComplete;                       
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when a the service is complete; inidcating that the command was successfully sent to
        /// the vehicle, but that execution may be proceeding in the background with no current word on
        /// success or failure.
        /// </summary>
        public event EventHandler<Extensions.SharedProcedures.SingleServiceResultEventArgs> ServiceComplete
        {
            // Handlers live in the control's shared Events list under a static key, so no
            // per-event field is stored.
            add { Events.AddHandler(EventServiceComplete, value); }
            remove { Events.RemoveHandler(EventServiceComplete, value); }
        }
        /// <summary>
        /// Only the identity of this object matters; it is the lookup key in Events.
        /// </summary>
        private static readonly object EventServiceComplete = new object();

        /// <summary>
        /// Raises the <see cref="E:ServiceComplete"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EvroRia.Extensions.SharedProcedures.SingleServiceResultEventArgs"/> instance 
        /// that contains the event data.
        /// </param>
        /// <remarks>
        /// This method raises the event by invoking the delegates. 
        /// If you override this method, be sure to call the base class's 
        /// <c>OnServiceComplete</c> method so that registered delegates 
        /// receive the event. 
        /// </remarks>
        protected virtual void OnServiceComplete(EvroRia.Extensions.SharedProcedures.SingleServiceResultEventArgs e)
        {
            // Events returns the combined delegate for the key, or null when nothing is
            // subscribed.
            EventHandler<Extensions.SharedProcedures.SingleServiceResultEventArgs> eventDelegate =
                (EventHandler< Extensions.SharedProcedures.SingleServiceResultEventArgs>)Events[EventServiceComplete];
            if (eventDelegate != null) { eventDelegate(this, e); }
        }

        /// <summary>
        /// Called when the procedure reports its completion.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EvroRia.Extensions.SharedProcedures.SingleServiceResultEventArgs"/> instance containing the event data.</param>
        void OnProcedureServiceComplete(object sender, Extensions.SharedProcedures.SingleServiceResultEventArgs e)
        {
            // Re-raised with this button as the sender rather than the procedure.
            OnServiceComplete(e);
        }

        #region Clean Up


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the service first, while components and base state still exist.
            OnDispose(disposing);
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #endregion


        #region Component Designer generated code

        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = 
                new System.ComponentModel.ComponentResourceManager(typeof(RunServiceButton));
            this.SuspendLayout();
            // 
            // RunServiceButton
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RunServiceButton";
            this.ResumeLayout(false);
        }
        #endregion
    }

}
