/*
 * A Windows Forms component that connects a SharedProcedureSelection to a text box, a label, a
 * checkmark and two buttons, all assigned through properties. Events flow in from the dropdown:
 * progress reports go to the text box, status reports go to the label and checkmark, and selection
 * or enabled changes call UpdateUserInterface. That method recomputes the start/stop button's text
 * and enabled state and the Stop All button's enabled state. Button clicks flow back out as start,
 * stop or stop-all calls on the dropdown. Every setter does nothing when given the object it
 * already holds, and otherwise moves any event subscriptions and then refreshes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using Checkmark = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Checkmark;
using Label = System.Windows.Forms.Label;
using System.Diagnostics.CodeAnalysis;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Connects a SharedProcedureSelection to optional buttons and display controls. Each setter
    /// moves the event subscriptions and refreshes the interface.
    /// </summary>
    public class SharedProcedureIntegrationComponent : System.ComponentModel.Component
    {
        #region "data fields"

        /// <summary>
        /// The display targets and buttons may each be null. Every place that writes to one of them
        /// checks for null first.
        /// </summary>
        private TextBoxBase textBox;
        private Label statusLabel;
        private Checkmark statusState;
        private Button startStopButton;
        private Button stopAllButton;
        private SharedProcedureSelection proceduresDropdown;

        #endregion

        #region "public methods"

        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // OnDispose clears every target first, which detaches this component's handlers
                // from the buttons and dropdown.
                OnDispose(disposing);

                // Owned components are released only when disposing is true. On a finalizer call,
                // only the base cleanup runs.
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
            }
            finally
            {
                // Runs even if a setter throws while targets are being cleared, so the base
                // Component still finishes its own disposal.
                base.Dispose(disposing);
            }
        }

        #endregion

        #region "Constructors"

        /// <summary>
        /// With no container, the caller that creates this component must dispose it.
        /// </summary>
        public SharedProcedureIntegrationComponent()
        {
            this.InitializeComponent();
        }

        /// <param name="container"></param>
        public SharedProcedureIntegrationComponent(IContainer container)
        {
            // The container takes ownership and disposes this component with it.
            container.Add(this);
            // The container is registered before initialization, so a failure in
            // InitializeComponent still leaves the component owned by the container.
            this.InitializeComponent();
        }

        #endregion

        #region "non-static methods"

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // The dropdown is cleared first. Each later setter then refreshes with no
                // dropdown, so a button that is still attached is left disabled and the start/stop
                // button shows the Start label before it is detached.
                ProceduresDropDown = null;
                StartStopButton = null;
                ResultsTarget = null;
                ProcedureStatusMessageTarget = null;
                ProcedureStatusStateTarget = null;
                StopAllButton = null;
            }
        }

        #endregion

        #region "non-static data fields"

        private System.ComponentModel.IContainer components;

        #endregion

        #region "non-static Properties"

        [Category("Behavior")]
        [Description("The text box that will display the results.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public TextBoxBase ResultsTarget
        {
            get { return this.textBox; }
            set
            {
                // Reassigning the same box does not clear its text.
                if (textBox != value)
                {
                    this.textBox = value;

                    if (this.textBox != null)
                    {
                        // A newly attached box is emptied, so any earlier text in it is lost.
                        // Setting the property to null clears nothing.
                        this.textBox.Clear();

                    }
                    this.UpdateUserInterface();
                }
            }
        }

        [Category("Behavior")]
        [Description("The label that will display the status.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Label ProcedureStatusMessageTarget
        {
            get
            {
                return this.statusLabel;
            }

            set
            {
                if (this.statusLabel != value)
                {
                    this.statusLabel = value;
                    // UpdateUserInterface never writes to the label or the checkmark. A new target
                    // keeps its current content until a StatusReport reaches
                    // OnProcedureStatusReport.
                    UpdateUserInterface();
                }
            }
        }

        [Category("Behavior")]
        [Description("The checkmark control that will display the selected procedure check or uncheck status.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Checkmark ProcedureStatusStateTarget
        {
            get
            {
                return this.statusState;
            }

            set
            {
                if (this.statusState != value)
                {
                    this.statusState = value;
                    UpdateUserInterface();
                }
            }
        }

        [Category("Behavior")]
        [Description("The button that will perform the Start/Stop action.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Button StartStopButton
        {
            get
            {
                return this.startStopButton;
            }

            set
            {
                if (this.startStopButton != value)
                {
                    // The old button is detached first, so only the current button triggers
                    // start/stop.
                    if (this.startStopButton != null)
                    {
                        this.startStopButton.Click -= OnClickStartStop;
                    }

                    this.startStopButton = value;

                    if (this.startStopButton != null)
                    {
                        // The equality check above means assigning the same button twice never
                        // attaches the click handler twice.
                        this.startStopButton.Click += OnClickStartStop;
                    }

                    this.UpdateUserInterface();
                }
            }
        }

        [Category("Behavior")]
        [Description("The button that will perform the Stop All action.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Button StopAllButton
        {
            get
            {
                return this.stopAllButton;
            }

            set
            {
                if (this.stopAllButton != value)
                {
                    if (this.stopAllButton != null)
                    {
                        this.stopAllButton.Click -= OnClickStopAll;
                    }

                    this.stopAllButton = value;

                    if (this.stopAllButton != null)
                    {
                        // Like the start/stop button, only the current Stop All button is
                        // subscribed. The old one is detached before the swap.
                        this.stopAllButton.Click += OnClickStopAll;
                    }

                    this.UpdateUserInterface();
                }
            }
        }

        /// <summary>
        /// Gets or sets the shared procedure dropdown that the integration component will interact with.
        /// </summary>
        [Category("Behavior")]
        [Description("The combobox that will show the shared procedures.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public SharedProcedureSelection ProceduresDropDown
        {
            get
            {
                return this.proceduresDropdown;
            }

            set
            {
                if (this.proceduresDropdown != value)
                {
                    // All four subscriptions are moved together, so the old dropdown no longer
                    // updates these controls.
                    if (this.proceduresDropdown != null)
                    {
                        this.proceduresDropdown.ProgressReport -= OnProcedureProgressReport;
                        this.proceduresDropdown.EnabledChanged -= OnDropDownEnabledChanged;
                        this.proceduresDropdown.SelectionChanged -= OnProceduresSelectionChanged;
                        this.proceduresDropdown.StatusReport -= OnProcedureStatusReport;
                    }

                    this.proceduresDropdown = value;

                    if (this.proceduresDropdown != null)
                    {
                        this.proceduresDropdown.ProgressReport += OnProcedureProgressReport;
                        this.proceduresDropdown.EnabledChanged += OnDropDownEnabledChanged;
                        this.proceduresDropdown.SelectionChanged += OnProceduresSelectionChanged;
                        this.proceduresDropdown.StatusReport += OnProcedureStatusReport;
                    }

                    // The refresh reads the new dropdown straight away, so the buttons match its
                    // selection without waiting for its first event.
                    this.UpdateUserInterface();
                }
            }
        }

        private void OnProceduresSelectionChanged(object sender, EventArgs e)
        {
            // A selection change can switch the start/stop button between Start and Stop, so the
            // buttons are recomputed.
            UpdateUserInterface();
        }

        private void OnDropDownEnabledChanged(object sender, EventArgs e)
        {
            // When the dropdown's enabled state changes, its Can properties may change too, so the
            // button states are recomputed.
            this.UpdateUserInterface();
        }

        private void OnProcedureProgressReport(object sender, ProgressReportEventArgs e)
        {
            if (textBox != null)
            {
                // A multi-line box gets a time-stamped line appended, while a single-line box has
                // its text replaced.
                if (textBox.Multiline)
                {
                    // Both resource formats receive the current short time as the first argument
                    // and the message as the second.
                    this.textBox.AppendText(
                        string.Format(CultureInfo.CurrentCulture, Properties.Resources.Format_ProgressReport_MultiLine,
                        DateTime.Now.ToShortTimeString(), e.Message));
                }
                else
                {
                    // A single-line box keeps only the latest message, overwriting the previous
                    // one.
                    textBox.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Format_ProgressReport_SingleLine, DateTime.Now.ToShortTimeString(), e.Message);
                }
            }
        }

        private void OnProcedureStatusReport(object sender, StatusReportEventArgs e)
        {
            if (statusLabel != null)
            {
                statusLabel.Text = string.Format(CultureInfo.CurrentCulture, e.Message);
            }

            if (this.statusState != null)
            {
                // The checkmark mirrors the CheckmarkState carried by each report, so the last
                // report received decides its state.
                this.statusState.Checked = e.CheckmarkState;
            }
        }

        /// <summary>
        /// Expects ProceduresDropDown to be set when the button is clicked.
        /// </summary>
        private void OnClickStopAll(object sender, EventArgs e)
        {
            // Stops every procedure the dropdown manages, not only the selected one.
            this.proceduresDropdown.StopAll();
        }

        private void OnClickStartStop(object sender, EventArgs e)
        {
            // Starting takes priority, and the early return makes sure one click never starts and
            // then stops the same procedure.
            if (this.proceduresDropdown.CanStartSelectedProcedure)
            {
                this.proceduresDropdown.StartSelectedProcedure();
                return;
            }

            // Reached only when the selected procedure cannot start. If it can neither start nor
            // stop, the click has no effect.
            if (this.proceduresDropdown.CanStopSelectedProcedure)
            {
                this.proceduresDropdown.StopSelectedProcedure();
            }
        }

        /// <summary>
        /// Skipped in design mode so the designer does not drive the procedures. With no dropdown,
        /// both buttons are disabled and the label stays Start.
        /// </summary>
        private void UpdateUserInterface()
        {
            if (!DesignMode)
            {
                string label = Properties.Resources.ButtonLabel_Start;
                bool buttonEnabled = false;
                bool enableStopButton = false;

                if (proceduresDropdown != null)
                {
                    // Stop All depends only on whether any procedure can stop, regardless of which
                    // one is selected.
                    if (proceduresDropdown.CanStopOneOrMoreProcedures)
                    {
                        enableStopButton = true;
                    }

                    // Start is checked first. If both start and stop are possible, the button
                    // shows Start and is enabled. With stop only, it shows Stop and is enabled.
                    // With neither, it keeps Start and is disabled. This matches the priority used
                    // in OnClickStartStop.
                    if (proceduresDropdown.CanStartSelectedProcedure)
                    {
                        buttonEnabled = true;
                    }
                    else if (proceduresDropdown.CanStopSelectedProcedure)
                    {
                        buttonEnabled = true;
                        label = Properties.Resources.ButtonLabel_Stop;
                    }

                    // Update status boolean.
                    proceduresDropdown.UpdateSelectedProcedureStatus();
                }

                // Text and Enabled are written on every refresh, even when unchanged, so the
                // button always reflects the latest computed values.
                if (startStopButton != null)
                {
                    this.startStopButton.Text = label;
                    this.startStopButton.Enabled = buttonEnabled;
                }

                if (stopAllButton != null)
                {
                    // With no dropdown attached, enableStopButton stays false, so Stop All is
                    // disabled.
                    this.stopAllButton.Enabled = enableStopButton;
                }
            }
        }
        #endregion
    }
}
