/*
 * Turns the service-call button into a repeating transmitter by wrapping the base class's sequence
 * in a private procedure that reruns it on a timer until stopped. Starting the wrapper only arms
 * the timer and reports start completion at once. Each tick launches the inner sequence, and that
 * sequence's StopComplete rearms the timer. So TransmitRate is the pause between one run ending
 * and the next beginning, and changing it rebuilds the procedure with a new interval.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using EvroRia.Common;
using System.Collections.Generic;
using EvroRia.Extensions.SharedProcedures;
using System.Globalization;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class BroadcastButton : RunServicesButton
    {
        #region TransmitRate
        /// <summary>
        /// Copied into the wrapper's Timer.Interval each time the procedure is built; the Windows
        /// Forms timer rejects values below 1, so such a rate makes the rebuild throw.
        /// </summary>
        private int transmitRate = 100;
        /// <summary>
        /// Gets/Sets the millisecond delay between service calls when the button is used to broadcast
        /// </summary>
        [Category("Behavior"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Browsable(true),
        Description("The rate at which the services are executed (specified in milliseconds)."),
        DefaultValue(100)]
        public int TransmitRate
        {
            get
            {
                return transmitRate;
            }
            set
            {
                if (transmitRate != value)
                {
                    transmitRate = value;
                    // Rebuilding is how a new rate takes effect, since an existing wrapper keeps
                    // the interval it was created with.
                    BuildProcedure();
                }
            }
        }
        #endregion

        #region Constructors
        public BroadcastButton()
        {
            InitializeComponent();
        }
        #endregion

        protected override SharedProcedureBase CreateProcedure(IEnumerable<ServiceCall> serviceCalls, string name, string qualifier)
        {
            // The base CreateProcedure supplies the linear sequence that runs on every tick; the
            // qualifier gains a Broadcast prefix, so 1234 becomes Broadcast1234.
            return new BroadcastSharedProcedure(name, String.Format(CultureInfo.InvariantCulture, "Broadcast{0}", qualifier), base.CreateProcedure(serviceCalls, name, qualifier), TransmitRate);
        }

        private class BroadcastSharedProcedure : SharedProcedureBase
        {
            private readonly SharedProcedureBase procedureToBroadcast;
            /// <summary>
            /// A Windows Forms timer, so ticks run on the UI thread; it stays stopped while an
            /// inner run is in progress.
            /// </summary>
            private readonly Timer monitorTimer;

            public BroadcastSharedProcedure(string name, string qualifier, SharedProcedureBase procedureToBroadcast, int transmitRate)
                : base(name, qualifier)
            {
                this.procedureToBroadcast = procedureToBroadcast;
                this.procedureToBroadcast.StopComplete += this.procedureToBroadcast_StopComplete;
                this.procedureToBroadcast.EnabledChanged += procedureToBroadcast_EnabledChanged;

                this.monitorTimer = new Timer();
                this.monitorTimer.Interval = transmitRate;
                this.monitorTimer.Enabled = false;
                this.monitorTimer.Tick += this.monitorTimer_Tick;
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    if(disposing)
                    {
                        // The wrapper owns the inner procedure and the timer, so it disposes both.
                        procedureToBroadcast.Dispose();
                        monitorTimer.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }

            protected override void UpdateReferences()
            {
            }

            public override bool CanStop
            {
                get
                {
                    // Stopping is offered whenever broadcasting, whatever the inner sequence is
                    // doing.
                    return (State == State.Started);
                }
            }

            public override bool CanStart
            {
                get
                {
                    return (base.CanStart && procedureToBroadcast.CanStart);
                }
            }

            protected override void StartInternal()
            {
                monitorTimer.Start();
                State = State.Started;
                // Completes synchronously, so the button sees the wrapper as Started and stoppable
                // before the first tick, one interval later.
                OnStartComplete(new PassFailResultEventArgs(null));
            }

            protected override void StopInternal()
            {
                // An inner run already in progress is not interrupted; when its StopComplete
                // arrives the state is no longer Started, so the timer is not rearmed.
                monitorTimer.Stop();
                State = State.Stopped;
                OnStopComplete(new PassFailResultEventArgs(null));
            }

            private void monitorTimer_Tick(object sender, EventArgs e)
            {
                // Stopped here so no further tick can start the inner sequence again while it
                // runs.
                monitorTimer.Stop();

                if (State == State.Started)
                {
                    if (procedureToBroadcast.CanStart)
                    {
                        try
                        {
                            procedureToBroadcast.Start();
                        }
                        catch (Exception ex)
                        {
                            throw new SharedProcedureException("Brodcast procedure call failed", ex);
                        }
                    }
                    else
                    {
                        // A refused start ends the broadcast by switching to Stopped, without
                        // raising StopComplete.
                        State = State.Stopped;
                    }
                }
            }

            private void procedureToBroadcast_EnabledChanged(object sender, EventArgs e)
            {
                // Enabled changes from each inner run are withheld while broadcasting and
                // forwarded only once stopped.
                if (State == State.Stopped)
                {
                    OnEnabledChanged(e);
                }
            }

            private void procedureToBroadcast_StopComplete(object sender, PassFailResultEventArgs e)
            {
                if (State == State.Started)
                {
                    // With 100 ms and a 40 ms run, runs start about 140 ms apart.
                    monitorTimer.Start();
                }
            }
        }
            

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunServiceButton));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RunServicesButton";
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
