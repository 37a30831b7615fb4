/*
 * Builds a runnable procedure from an editable list of service calls and hands it to the base
 * button, rebuilding it whenever the list or the button text changes. Each call becomes a
 * single-service procedure, and all of them run in order inside one linear sequence named after
 * the button text. Rebuilds are held back between BeginInit and EndInit, so designer
 * initialization produces one build at EndInit. Complete relays the StopComplete of the current
 * procedure, and subclasses can override CreateProcedure to wrap it.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using EvroRia.Collections;
using EvroRia.Interfaces;
using EvroRia.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using EvroRia.Extensions.SharedProcedures;
using System.Globalization;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class RunServicesButton : RunSharedProcedureButtonBase, ISupportInitialize
    {
        /// <summary>
        /// True between BeginInit and EndInit; BuildProcedure does nothing while it is set.
        /// </summary>
        private bool initializing;
        private System.ComponentModel.IContainer components;

        #region Text
        /// <summary>
        /// Kept apart from the control's own Text and used as the procedure name, so renaming the
        /// button renames the procedure through a rebuild.
        /// </summary>
        private string buttonText = string.Empty;
        /// <summary>
        /// Gets/Sets the label on the button associated with the control
        /// </summary>
        [Category("Appearance"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Browsable(true),
        Description("The text associated with the control.")]
        public override string Text
        {
            get
            {
                return buttonText;
            }
            set
            {
                if (buttonText != value)
                {
                    buttonText = value;
                    BuildProcedure();
                }
            }
        }
        #endregion

        #region ServiceCalls
        /// <summary>
        /// Every add, remove, change or clear on this collection triggers a full rebuild.
        /// </summary>
        private NotifyCollection<ServiceCall> serviceCalls = new NotifyCollection<ServiceCall>();
        /// <summary>
        /// Gets/Sets the collection of service call objects associated with the control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Browsable(true),
        Description("The service routine calls to be made in sequence, when the button is pressed"),
        Category("Behavior")]
        public Collection<ServiceCall> ServiceCalls
        {
            get { return serviceCalls; }
        }
        #endregion

        #region Complete Event
        private static readonly object EventComplete = new object();
        public event EventHandler<PassFailResultEventArgs> Complete
        {
            add { Events.AddHandler(EventComplete, value); }
            remove { Events.RemoveHandler(EventComplete, value); }
        }

        /// <summary>
        /// Raised with the current procedure's pass/fail arguments when that procedure reports
        /// StopComplete.
        /// </summary>
        protected virtual void OnComplete(PassFailResultEventArgs e)
        {
            EventHandler<PassFailResultEventArgs> handler = (EventHandler<PassFailResultEventArgs>)Events[EventComplete];
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Constructor
        public RunServicesButton()
        {
            InitializeComponent();

            serviceCalls.CollectionCleared += (sender, e) => this.BuildProcedure();
            serviceCalls.ItemAdded += (sender, e) => this.BuildProcedure();
            serviceCalls.ItemChanged += (sender, e) => this.BuildProcedure();
            serviceCalls.ItemRemoved += (sender, e) => this.BuildProcedure();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Builds only when there is at least one call and none is empty; three calls with one
        /// empty leave SharedProcedure null and the button showing its no-procedure text. The
        /// SharedProcedure setter throws while busy, so editing calls or text during a run throws
        /// from here.
        /// </summary>
        protected void BuildProcedure()
        {
            if (!initializing)
            {
                if (SharedProcedure != null)
                {
                    // Detached before replacement so completions of the old procedure no longer
                    // raise Complete.
                    this.SharedProcedure.StopComplete -= this.linearSequenceSharedProcedure_StopComplete;
                }

                if (serviceCalls.Count > 0
                    && serviceCalls.All(sc => !sc.IsEmpty))
                {
                    // The button's own hash code, in invariant culture, serves as the qualifier.
                    this.SharedProcedure = CreateProcedure(serviceCalls, buttonText, base.GetHashCode().ToString(CultureInfo.InvariantCulture));

                    this.SharedProcedure.StopComplete += this.linearSequenceSharedProcedure_StopComplete;
                }
                else
                {
                    this.SharedProcedure = null;
                }
            }
        }

        /// <summary>
        /// Each call becomes its own procedure, named by the call's Qualifier and qualified by its
        /// hash code, in collection order; the sequence gets no conditions.
        /// </summary>
        protected virtual SharedProcedureBase CreateProcedure(IEnumerable<ServiceCall> serviceCalls, string name, string qualifier)
        {
            var sequenceOfProcedures = serviceCalls
                .Select(sc => new SingleServiceSharedProcedure(sc.Qualifier, sc.GetHashCode().ToString(CultureInfo.InvariantCulture), sc, false))
                .ToList();

            return new LinearSequencedSharedProcedure(name, qualifier, sequenceOfProcedures, Enumerable.Empty<DataItemCondition>(), false);
        }

        private void linearSequenceSharedProcedure_StopComplete(object sender, PassFailResultEventArgs e)
        {
            OnComplete(e);
        }
        #endregion

        #region ISupportInitialize Members

        public void BeginInit()
        {
            initializing = true;
        }

        /// <summary>
        /// The flag is cleared first so that BuildProcedure actually runs for this single
        /// post-initialization build.
        /// </summary>
        public void EndInit()
        {
            initializing = false;
            BuildProcedure();
        }

        #endregion
        /// <summary>
        /// The base disposal that follows also unhooks and drops any procedure still referenced,
        /// including one kept because the control was busy.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Clearing raises CollectionCleared. The rebuild then finds no calls and sets
                // SharedProcedure to null, unhooking it. While a call runs that setter throws, so
                // only the completion handler is detached then.
                if (SharedProcedure != null)
                {
                    this.SharedProcedure.StopComplete -= this.linearSequenceSharedProcedure_StopComplete;
                }
                if (!IsBusy)
                {
                    serviceCalls.Clear();
                }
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

    }
}
