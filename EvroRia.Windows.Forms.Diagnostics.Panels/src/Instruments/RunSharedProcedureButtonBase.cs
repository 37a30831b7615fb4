/*
 * Supplies the single start/stop button that drives one shared procedure and turns that
 * procedure's lifecycle into control events. A click raises a cancelable Starting or Stopping
 * event, calls Start or Stop, and holds a busy flag until the matching completion arrives, which
 * is relayed as Started or Stopped. Button text and enabled state are recomputed on each procedure
 * swap, busy change, procedure enabled change and on load. Subclasses supply the procedure through
 * the protected SharedProcedure property, which refuses changes while busy and moves the four
 * subscriptions from the old procedure to the new one.
 */
using System;
using EvroRia.Extensions.SharedProcedures;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using EvroRia.Collections;
using EvroRia.Interfaces;
using EvroRia.Common;
using System.Globalization;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public partial class RunSharedProcedureButtonBase : UserControl
    {
        /// <summary>
        /// Set for a start or stop the button itself issued, from just before Starting or Stopping
        /// is raised until the procedure reports completion or a handler cancels.
        /// </summary>
        private bool busy = false;

        #region Events

        #region Starting Event
        /// <summary>
        /// Each event keeps its handlers in the control's Events list under its own static key
        /// object.
        /// </summary>
        private static readonly object EventStarting = new object();
        public event EventHandler<CancelEventArgs> Starting
        {
            add { Events.AddHandler(EventStarting, value); }
            remove { Events.RemoveHandler(EventStarting, value); }
        }

        /// <summary>
        /// Handlers may set Cancel to keep the click from starting the procedure; the button is
        /// already busy when they run.
        /// </summary>
        protected virtual void OnStarting(CancelEventArgs e)
        {
            EventHandler<CancelEventArgs> handler = (EventHandler<CancelEventArgs>)Events[EventStarting];
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Started Event
        private static readonly object EventStarted = new object();
        public event EventHandler<PassFailResultEventArgs> Started
        {
            add { Events.AddHandler(EventStarted, value); }
            remove { Events.RemoveHandler(EventStarted, value); }
        }

        protected virtual void OnStarted(PassFailResultEventArgs e)
        {
            EventHandler<PassFailResultEventArgs> handler = (EventHandler<PassFailResultEventArgs>)Events[EventStarted];
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Stopping Event
        private static readonly object EventStopping = new object();
        public event EventHandler<CancelEventArgs> Stopping
        {
            add { Events.AddHandler(EventStopping, value); }
            remove { Events.RemoveHandler(EventStopping, value); }
        }

        protected virtual void OnStopping(CancelEventArgs e)
        {
            EventHandler<CancelEventArgs> handler = (EventHandler<CancelEventArgs>)Events[EventStopping];
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Stopped Event
        private static readonly object EventStopped = new object();
        public event EventHandler<PassFailResultEventArgs> Stopped
        {
            add { Events.AddHandler(EventStopped, value); }
            remove { Events.RemoveHandler(EventStopped, value); }
        }

        protected virtual void OnStopped(PassFailResultEventArgs e)
        {
            EventHandler<PassFailResultEventArgs> handler = (EventHandler<PassFailResultEventArgs>)Events[EventStopped];
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region ProgressReport Event
        private static readonly object EventProgressReport = new object();
        public event EventHandler<ProgressReportEventArgs> ProgressReport
        {
            add { Events.AddHandler(EventProgressReport, value); }
            remove { Events.RemoveHandler(EventProgressReport, value); }
        }

        protected virtual void OnProgressReport(ProgressReportEventArgs e)
        {
            EventHandler<ProgressReportEventArgs> handler = (EventHandler<ProgressReportEventArgs>)Events[EventProgressReport];
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
        #endregion
        #region Properties

        #region SharedProcedure
        /// <summary>
        /// The resource format receives the procedure name as its only argument; StartText below
        /// follows the same pattern.
        /// </summary>
        protected virtual string StopText
        {
            get
            {
                if (sharedProcedure != null)
                {
                    return string.Format(
                        CultureInfo.CurrentUICulture,
                        Properties.Resources.RunSharedProcedureButtonBase_StopTextFormat,
                        sharedProcedure.Name);
                }
                else
                {
                    return Properties.Resources.RunSharedProcedureButtonBase_NoProcedure;
                }
            }
        }

        protected virtual string StartText
        {
            get
            {
                if (sharedProcedure != null)
                {
                    return string.Format(
                        CultureInfo.CurrentUICulture,
                        Properties.Resources.RunSharedProcedureButtonBase_StartTextFormat,
                        sharedProcedure.Name);
                }
                else
                {
                    return Properties.Resources.RunSharedProcedureButtonBase_NoProcedure;
                }
            }
        }

        private SharedProcedureBase sharedProcedure;
        /// <summary>
        /// Gets/Sets the shared procedure object associated with the button
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected SharedProcedureBase SharedProcedure
        {
            get { return sharedProcedure; }
            set
            {
                // Busy is cleared only by completions of the current procedure, so swapping
                // mid-command would leave it waiting on an object no longer listened to.
                if (IsBusy)
                {
                    throw new InvalidOperationException("Cannot change procedure while execution is in progress.");
                }

                // Assigning the same instance again does nothing, not even a button refresh.
                if (sharedProcedure != value)
                {
                    // Unhook from the old procedure object
                    if (sharedProcedure != null)
                    {
                        sharedProcedure.StartComplete -= this.OnProcedureStartComplete;
                        sharedProcedure.StopComplete -= this.OnProcedureStopComplete;
                        sharedProcedure.EnabledChanged -= this.OnProcedureEnabledChanged;
                        sharedProcedure.ProgressReport -= this.OnProcedureProgressReport;
                    }

                    sharedProcedure = value;

                    // Hook to the new procedure object
                    if (sharedProcedure != null)
                    {
                        sharedProcedure.StartComplete += this.OnProcedureStartComplete;
                        sharedProcedure.StopComplete += this.OnProcedureStopComplete;
                        sharedProcedure.EnabledChanged += this.OnProcedureEnabledChanged;
                        sharedProcedure.ProgressReport += this.OnProcedureProgressReport;
                    }

                    // Update the button text and enabled state
                    UpdateButton();
                }
            }
        }
        #endregion

        #region ButtonEnabled
        public event EventHandler ButtonEnabledChanged;

        /// <summary>
        /// Checked in order: busy shows the busy text, disabled; a startable procedure shows start
        /// text, enabled; a stoppable one shows stop text, enabled; a procedure that can do neither
        /// shows start text, disabled; no procedure shows the no-procedure text, disabled.
        /// </summary>
        protected void UpdateButton()
        {
            bool newEnabledState = false;
            if (this.IsBusy == true)
            {
                buttonRun.Text = Properties.Resources.RunSharedProcedureButtonBase_BusyText;
            }
            else if (SharedProcedureBase.CanProcedureStart(sharedProcedure))
            {
                buttonRun.Text = StartText;
                newEnabledState = true;
            }
            else if (SharedProcedureBase.CanProcedureStop(sharedProcedure))
            {
                buttonRun.Text = StopText;
                newEnabledState = true;
            }
            else if (sharedProcedure != null)
            {
                buttonRun.Text = StartText;
            }
            else
            {
                buttonRun.Text = Properties.Resources.RunSharedProcedureButtonBase_NoProcedure;
            }

            // ButtonEnabledChanged is raised only when the enabled state actually flips, not on
            // every refresh.
            if (buttonRun.Enabled != newEnabledState)
            {
                buttonRun.Enabled = newEnabledState;
                OnButtonEnabledChanged(new EventArgs());
            }
        }

        protected void OnButtonEnabledChanged(EventArgs e)
        {
            if (ButtonEnabledChanged != null)
            {
                ButtonEnabledChanged(this, e);
            }
        }

        /// <summary>
        /// Gets the enabled state of the button associated with the control
        /// </summary>
        public bool ButtonEnabled
        {
            get { return buttonRun.Enabled; }
        }
        #endregion

        #region IsBusy
        [Browsable(false)]
        public bool IsBusy
        {
            get
            {
                // Also true while the procedure is Starting or Stopping even if the button did not
                // start it, so clicks and procedure swaps are blocked then too.
                return (busy || (this.sharedProcedure != null && (this.sharedProcedure.State == State.Starting || this.sharedProcedure.State == State.Stopping)));
            }
            // Writes only the private flag and refreshes the button only when that flag changes.
            private set
            {
                if (this.busy != value)
                {
                    this.busy = value;
                    this.UpdateButton();
                }
            }
        }
        #endregion

        #region InProgress
        /// <summary>
        /// Gets a value indicating if the procedure associated with the button is not in the Ready State(i.e. it is starting, running, or stopping)
        /// </summary>
        [Browsable(false)]
        public bool InProgress
        {
            get
            {
                // Unlike IsBusy this also counts a Started procedure; it is false only when the
                // button is not busy and there is no procedure or it is Stopped.
                return (this.busy || (this.SharedProcedure != null && (this.SharedProcedure.State != State.Stopped)));
            }
        }
        #endregion

        #region Result
        /// <summary>
        /// If the button has run the shared procedure to completion, this propery returns the result
        /// </summary>
        [Browsable(false)]
        public Result Result
        {
            get
            {
                if (sharedProcedure != null)
                {
                    return sharedProcedure.Result;
                }
                else
                {
                    // With no procedure the result is reported as Fail.
                    return Result.Fail;
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Internal, so only types in this assembly can derive from the control.
        /// </summary>
        internal RunSharedProcedureButtonBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from Dispose before the designer components are released.
        /// </summary>
        private void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooks all four procedure handlers directly, so a command still in progress
                // does not block disposal.
                if (sharedProcedure != null)
                {
                    sharedProcedure.StartComplete -= this.OnProcedureStartComplete;
                    sharedProcedure.StopComplete -= this.OnProcedureStopComplete;
                    sharedProcedure.EnabledChanged -= this.OnProcedureEnabledChanged;
                    sharedProcedure.ProgressReport -= this.OnProcedureProgressReport;
                    sharedProcedure = null;
                }
                // Together with dropping the procedure, this leaves IsBusy false after disposal.
                busy = false;
            }
        }

        #region Private Methods

        #region UpdateButton
        /// <summary>
        /// Refreshes text and enabled state once loaded, after a procedure may have been assigned
        /// during initialization.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            UpdateButton();
        }
        #endregion

        private void OnClickRun(object sender, EventArgs e)
        {
            StartOrStopProcedure();
        }

        private void StartOrStopProcedure()
        {
            // Clicks while busy are ignored, and start wins over stop when the procedure allows
            // both.
            if (!IsBusy)
            {
                if (SharedProcedureBase.CanProcedureStart(sharedProcedure))
                {
                    // Set before the Starting handlers run, so the button already shows the busy
                    // text and is disabled during them.
                    IsBusy = true;

                    CancelEventArgs cancelArgs = new CancelEventArgs();
                    OnStarting(cancelArgs);

                    if (cancelArgs.Cancel)
                    {
                        IsBusy = false;
                        return;
                    }
                    else
                    {
                        // Busy stays set until completion; a procedure raising StartComplete
                        // inside Start clears it before Start returns.
                        sharedProcedure.Start();
                    }
                }
                else if (SharedProcedureBase.CanProcedureStop(sharedProcedure))
                {
                    IsBusy = true;

                    // Mirrors the start path: busy first, Stopping handlers may cancel, and a
                    // cancel clears busy and refreshes the button.
                    CancelEventArgs cancelArgs = new CancelEventArgs();
                    OnStopping(cancelArgs);

                    if (cancelArgs.Cancel)
                    {
                        IsBusy = false;
                        return;
                    }
                    else
                    {
                        sharedProcedure.Stop();
                    }
                }
            }
        }

        private void OnProcedureEnabledChanged(object sender, EventArgs e)
        {
            // The procedure's enabled change can alter whether it can start or stop, so the button
            // state is recomputed.
            UpdateButton();
        }

        private void OnProcedureStartComplete(object sender, PassFailResultEventArgs e)
        {
            // Only a command the button issued is relayed; a StartComplete while not busy raises
            // no Started. Started handlers run before busy clears, so they still see IsBusy true.
            if (busy)
            {
                OnStarted(e);

                IsBusy = false;
            }
        }

        private void OnProcedureStopComplete(object sender, PassFailResultEventArgs e)
        {
            if (busy)
            {
                // Any StopComplete arriving while busy, even during a pending start, raises
                // Stopped and clears busy; one arriving while idle is ignored here.
                OnStopped(e);

                IsBusy = false;
            }
        }

        private void OnProcedureProgressReport(object sender, ProgressReportEventArgs e)
        {
            // Progress reports pass through whether or not the button is busy.
            OnProgressReport(e);
        }

        #endregion
    }
}
