/*
 * Provides a drop-down control that lists shared procedures, chosen by qualifier strings looked up
 * in SharedProcedureBase.AvailableProcedures. The control lets callers start or stop the selected
 * procedure, or stop every listed procedure one after another. Each procedure's progress and
 * status reports are re-raised with the procedure's name added. A private busy flag guards
 * starting and stopping: it is set before each request and cleared by the matching completion
 * event. Every change to that flag, a user selection, an enabled change or a change to the
 * available list refreshes the combo's enabled state and raises SelectionChanged. A type converter
 * in the same file lets a designer expand a qualifier into that procedure's inputs and fold edited
 * values back into a full qualifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using Properties = EvroRia.Extensions.Properties;
using System.Drawing.Design;
namespace EvroRia.Extensions.SharedProcedures
{
    public class SharedProcedureSelection : UserControl
    {
        /// <summary>
        /// These are keys into the inherited Events handler list, one object per event, so that
        /// handlers for the three events are stored apart.
        /// </summary>
        private static readonly object EventProgressReport = new object();
        private static readonly object EventStatusReport = new object();
        private static readonly object EventSelectionChanged = new object();

        public event EventHandler<ProgressReportEventArgs> ProgressReport
        {
            add { Events.AddHandler(EventProgressReport, value); }
            remove { Events.RemoveHandler(EventProgressReport, value); }
        }

        public event EventHandler<StatusReportEventArgs> StatusReport
        {
            add { Events.AddHandler(EventStatusReport, value); }
            remove { Events.RemoveHandler(EventStatusReport, value); }
        }

        private void OnProcedureStatusReport(object sender, StatusReportEventArgs e)
        {
            EventHandler<StatusReportEventArgs> handler = (EventHandler<StatusReportEventArgs>)this.Events[EventStatusReport];

            // The report is re-raised with this control as sender, and the message is built from
            // the resource format with the procedure's name and its original message. The cast
            // holds because PopulateCombo attaches this handler only to SharedProcedureBase items.
            if (handler != null)
                handler(this, new StatusReportEventArgs(String.Format(CultureInfo.CurrentUICulture, Properties.Resources.Format_SharedProcedureSelection_ProgressReport, ((SharedProcedureBase)sender).Name, e.Message), e.CheckmarkState));
        }

        private void OnProcedureProgressReport(object sender, ProgressReportEventArgs e)
        {
            EventHandler<ProgressReportEventArgs> handler = (EventHandler<ProgressReportEventArgs>)this.Events[EventProgressReport];

            // Works like the status report forwarding above, but carries only the formatted
            // message.
            if (handler != null)
                handler(this, new ProgressReportEventArgs(String.Format(CultureInfo.CurrentUICulture, Properties.Resources.Format_SharedProcedureSelection_ProgressReport, ((SharedProcedureBase)sender).Name, e.Message)));
        }

        private void OnProcedureEnabledChanged(object sender, EventArgs e)
        {
            // A procedure arming or disarming can change whether any listed procedure can start or
            // stop, so the combo state is recomputed.
            OnSelectionChanged(new EventArgs());
        }

        private void OnSelectionChangeCommitted(object sender, EventArgs e)
        {
            OnSelectionChanged(new EventArgs());
        }

        /// <summary>
        /// This is the common refresh point. The combo is enabled only while nothing is busy and at
        /// least one listed procedure can start or stop, so the user cannot switch procedures while
        /// a request is pending. After that, SelectionChanged is raised.
        /// </summary>
        private void OnSelectionChanged(EventArgs e)
        {
            // update comboBox enabled
            comboBox.Enabled = CanPerformActionForOneOrMoreProcedures(procedure => procedure.CanStart || procedure.CanStop);
            
            // raise event
            EventHandler handler = (EventHandler)this.Events[EventSelectionChanged];
            if (handler != null) 
                handler(this, e);
        }
        
        #region ModalInputControl Members

        /// <summary>
        /// Indicates when the user selects another shared procedure.
        /// </summary>
        public event EventHandler SelectionChanged
        {
            add { Events.AddHandler(EventSelectionChanged, value); }
            remove { Events.RemoveHandler(EventSelectionChanged, value); }
        }

        /// <summary>
        /// Gets the currently selected procedure (null if none).
        /// </summary>
        public SharedProcedureBase SelectedProcedure
        {
            // This is null when the combo is empty or nothing is selected.
            get { return comboBox.SelectedItem as SharedProcedureBase; }
        }

        /// <summary>
        /// Indicates if the selected procedure can be started.
        /// </summary>
        [Browsable(false)]
        public bool CanStartSelectedProcedure
        {
            // Returns false while any start or stop is pending. Otherwise
            // SharedProcedureBase.CanProcedureStart decides for the current selection.
            get { return !BusyStartingOrStopping && SharedProcedureBase.CanProcedureStart(SelectedProcedure); }
        }

        /// <summary>
        /// Indicates if the selected procedure can be stopped.
        /// </summary>
        [Browsable(false)]
        public bool CanStopSelectedProcedure
        {
            get { return !BusyStartingOrStopping && SharedProcedureBase.CanProcedureStop(SelectedProcedure); }
        }

        /// <summary>
        /// Starts the currently selected procedure.
        /// </summary>
        public void StartSelectedProcedure()
        {
            if (CanStartSelectedProcedure)
            {
                // The busy flag is set before calling Start. This disables the combo and refuses
                // further start or stop requests until OnProcedureStartComplete clears the flag.
                BusyStartingOrStopping = true;

                // attach start complete notification
                SharedProcedureBase procedure = SelectedProcedure;
                // The handler is attached before Start is called, so a completion raised while
                // Start is still running is not missed.
                procedure.StartComplete += OnProcedureStartComplete;

                // start procedure
                procedure.Start();
            }
        }

        /// <summary>
        /// Stop the currently selected procedure.
        /// </summary>
        public void StopSelectedProcedure()
        {
            if (CanStopSelectedProcedure)
            {
                // Same guard as in StartSelectedProcedure; OnProcedureStopComplete clears it.
                BusyStartingOrStopping = true;

                // attach stop complete notification
                SharedProcedureBase procedure = SelectedProcedure;
                // The handler is attached before Stop is called, so a completion raised during
                // Stop is still caught.
                procedure.StopComplete += OnProcedureStopComplete;

                // stop procedure
                procedure.Stop();
            }
        }

        /// <summary>
        /// Refresh the currently selected procedures status.
        /// </summary>
        public void UpdateSelectedProcedureStatus()
        {
            // Does nothing when no procedure is selected.
            if (SelectedProcedure != null)
                SelectedProcedure.UpdateProcedureStatus();
        }

        private void OnProcedureStartComplete(object sender, PassFailResultEventArgs e)
        {
            SharedProcedureBase procedure = (SharedProcedureBase)sender;
            // Detaching makes the subscription one-shot. A later StartComplete from this procedure
            // does not clear the flag again, and repeated starts do not stack handlers.
            procedure.StartComplete -= OnProcedureStartComplete;

            // The property setter raises SelectionChanged, which re-enables the combo.
            BusyStartingOrStopping = false;
        }

        private void OnProcedureStopComplete(object sender, PassFailResultEventArgs e)
        {
            SharedProcedureBase procedure = (SharedProcedureBase)sender;
            procedure.StopComplete -= OnProcedureStopComplete;

            BusyStartingOrStopping = false;
        }

        /// <summary>
        /// Indicates if any procedure is currently in progress.
        /// </summary>
        [Browsable(false)]
        public bool AnyProcedureInProgress
        {
            get
            {
                bool anyProcedureInProgress = false;
                // Any state other than Stopped counts as in progress. An empty combo yields false.
                foreach (SharedProcedureBase procedure in comboBox.Items)
                {
                    if (procedure.State != State.Stopped)
                    {
                        anyProcedureInProgress = true;
                        break;
                    }
                }

                return anyProcedureInProgress;
            }
        }

        /// <summary>
        /// Indicates if one or more procedures can be stopped.
        /// </summary>
        [Browsable(false)]
        public bool CanStopOneOrMoreProcedures
        {
            get { return CanPerformActionForOneOrMoreProcedures(procedure => procedure.CanStop); }
        }

        /// <summary>
        /// Returns false while busy, even if a procedure matches. Otherwise it returns true at the
        /// first matching item and false for an empty list.
        /// </summary>
        private bool CanPerformActionForOneOrMoreProcedures(Predicate<SharedProcedureBase> predicate)
        {
            if (!BusyStartingOrStopping)
            {
                foreach (SharedProcedureBase procedure in comboBox.Items)
                {
                    if (predicate(procedure))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stop any procedure that can be stopped.
        /// </summary>
        public void StopAll()
        {
            if (CanStopOneOrMoreProcedures)
            {
                // The busy flag stays set until StopNext runs past the last item, so other
                // requests are refused during the whole sequence.
                BusyStartingOrStopping = true;
                // The sequence starts from the first combo item.
                nextToStop = 0;
                StopNext();
            }
        }

        /// <summary>
        /// Stops procedures one at a time. The item at the cursor is taken and the cursor advances;
        /// if that item can stop, the method waits for its StopComplete, which calls back here, and
        /// if not it moves on at once. Example with three items where only the second can stop:
        /// index 0 is skipped, index 1 is stopped, its completion re-enters and skips index 2, and
        /// the cursor then equals Count, which ends the sequence.
        /// </summary>
        private void StopNext()
        {
            // A cursor of -1 means no sequence is running, so a stray call does nothing.
            if (nextToStop >= 0)
            {
                if (nextToStop < comboBox.Items.Count)
                {
                    // The post-increment leaves the cursor on the next item before Stop runs, so
                    // the completion handler resumes from the right place.
                    SharedProcedureBase procedure = (SharedProcedureBase)comboBox.Items[nextToStop++];
                    if (procedure.CanStop)
                    {
                        procedure.StopComplete += OnProceduresAllStopComplete;
                        procedure.Stop();
                    }
                    else
                        StopNext();
                }
                else
                {
                    // Ends the sequence, and clearing the flag refreshes the combo.
                    nextToStop = -1;
                    BusyStartingOrStopping = false;
                }
            }
        }

        private void OnProceduresAllStopComplete(object sender, PassFailResultEventArgs e)
        {
            SharedProcedureBase procedure = (SharedProcedureBase)sender;
            // One-shot detach, so this procedure's later stops do not advance the sequence.
            procedure.StopComplete -= OnProceduresAllStopComplete;

            StopNext();
        }

        private bool BusyStartingOrStopping
        {
            get { return busyStartingOrStopping; }
            set
            {
                // Only a real transition raises SelectionChanged, so setting the same value twice
                // does not fire the event twice.
                if (busyStartingOrStopping != value)
                {
                    // set new value
                    busyStartingOrStopping = value;

                    // raise event
                    OnSelectionChanged(new EventArgs());
                }
            }
        }
        
        #endregion

        #region DesignerHost Members

        /// <summary>
        /// Gets or sets the list of shared procedures displayed.
        /// </summary>
        [Description("The shared procedures to made available.")]
        [Category("Behavior")]
        [Editor(typeof(EvroRia.Design.DropDownEditor<SharedProceduresSelectionEditor>), typeof(UITypeEditor))]
        public Utilities.SubjectCollection SharedProcedureQualifiers
        {
            get 
            { 
                return sharedProcedureQualifiers; 
            }
            set
            {
                // The combo is rebuilt and SelectionChanged raised only when the assigned value
                // differs from the current one.
                if (sharedProcedureQualifiers != value)
                {
                    sharedProcedureQualifiers = value;
                    PopulateCombo();

                    OnSelectionChanged(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Starts empty, so PopulateCombo can enumerate it before anything is assigned.
        /// </summary>
        private Utilities.SubjectCollection sharedProcedureQualifiers = new Utilities.SubjectCollection();
        
        #endregion

        private bool busyStartingOrStopping;
        /// <summary>
        /// This is the index of the next combo item that StopNext checks; -1 means no StopAll
        /// sequence is active.
        /// </summary>
        private int nextToStop = -1;
        private IContainer components;
        private ComboBox comboBox;

        public SharedProcedureSelection()
        {
            InitializeComponent();

            // observe available procedures changes
            SharedProcedureBase.AvailableProcedures.ListChanged += new EventHandler(AvailableProcedures_ListChanged);
        }

        /// <summary>
        /// At run time the combo is rebuilt. In the designer the combo is left alone and only the
        /// qualifiers with no available procedure are dropped.
        /// </summary>
        private void AvailableProcedures_ListChanged(object sender, EventArgs e)
        {
            // repopulate combo if we are not in designer
            if (!DesignMode)
            {
                PopulateCombo();
                OnSelectionChanged(new EventArgs());
            }
            else
            {
                // The indexer returning null marks a qualifier as no longer available.
                sharedProcedureQualifiers = new Utilities.SubjectCollection(from q in sharedProcedureQualifiers
                                                                            where SharedProcedureBase.AvailableProcedures[q] != null
                                                                            select q);
            }
        }

        /// <summary>
        /// Rebuilds the combo from the qualifiers. Handlers are attached to each procedure found,
        /// and after the rebuild the first item in the combo's sorted order is selected if any
        /// exist.
        /// </summary>
        private void PopulateCombo()
        {
            if (!DesignMode)
            {
                // Handlers are detached before the items are cleared. Procedures that were removed
                // stop calling into this control, and procedures that are added again do not get
                // their handlers twice.
                DetachProcedures();
                comboBox.Items.Clear();

                SharedProcedureBase procedure;
                foreach (string qualifier in sharedProcedureQualifiers)
                {
                    // Qualifiers that resolve to no procedure are skipped without notice.
                    procedure = SharedProcedureBase.AvailableProcedures[qualifier];
                    if (procedure != null)
                    {
                        comboBox.Items.Add(procedure);

                        // register to be notified when the procedure arms/disarms
                        procedure.EnabledChanged += OnProcedureEnabledChanged;

                        // register to be notified when procedures raise a progress report or status report
                        procedure.ProgressReport += OnProcedureProgressReport;
                        procedure.StatusReport += OnProcedureStatusReport;
                    }
                }

                // set first procedure as selected if none is selected
                if (comboBox.SelectedItem == null && comboBox.Items.Count > 0)
                    comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Removes the three handlers from every item currently listed. It is used before a rebuild
        /// and on Dispose.
        /// </summary>
        private void DetachProcedures()
        {
            foreach (SharedProcedureBase procedure in comboBox.Items)
            {
                procedure.EnabledChanged -= OnProcedureEnabledChanged;
                procedure.ProgressReport -= OnProcedureProgressReport;
                procedure.StatusReport -= OnProcedureStatusReport;
            }
        }

        /// <summary>
        /// Restore minimum design after resizing.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // use minimum sizes for width and height
            if (width < comboBox.MinimumSize.Width)
                width = comboBox.MinimumSize.Width;
            // The height always follows the combo, and the width is raised to the combo's minimum.
            // For example, a requested width of 40 with a minimum of 120 becomes 120.
            height = comboBox.Height;

            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // stop observing available procedures changes
                SharedProcedureBase.AvailableProcedures.ListChanged -= new EventHandler(AvailableProcedures_ListChanged);
                // The procedures can outlive this control, so their handlers are removed here.
                DetachProcedures();

                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo shows each procedure's Name and allows only listed items to be chosen.
        /// SelectionChangeCommitted fires only for user choices, so rebuilding the combo in code
        /// does not trigger it.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SharedProcedureSelection));
            this.comboBox = new ComboBox();
            this.SuspendLayout();
            // 
            // comboBox
            // 
            this.comboBox.DisplayMember = "Name";
            resources.ApplyResources(this.comboBox, "comboBox");
            this.comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox.FormattingEnabled = true;
            this.comboBox.Name = "comboBox";
            this.comboBox.Sorted = true;
            this.comboBox.SelectionChangeCommitted += new EventHandler(this.OnSelectionChangeCommitted);
            // 
            // SharedProcedureSelection
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.comboBox);
            this.Name = "SharedProcedureSelection";
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Lets a property grid expand a qualifier string into the inputs of its procedure and turn
    /// edited input values back into a qualifier.
    /// </summary>
    public sealed class SharedProcedureQualifierTypeConverter : TypeConverter
    {
        /// <inheritdoc/>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // The qualifier is read from the property being edited. It is expandable only if its
            // procedure reports at least one input.
            string qualifier = context.PropertyDescriptor.GetValue(context.Instance) as string;
            if (qualifier != null)
            {
                SharedProcedureInputCollection inputs = SharedProcedureBase.AvailableProcedures.GetInputs(qualifier);
                return inputs != null && inputs.Count > 0;
            }

            return false;
        }

        /// <inheritdoc/>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            if (value != null)
            {
                SharedProcedureInputCollection inputs = SharedProcedureBase.AvailableProcedures.GetInputs(value as string);
                if (inputs != null && inputs.Count > 0)
                {
                    // build tree of inputs-to-be-displayed
                    List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();
                    // Each input becomes one SharedProcedureInputPropertyDescriptor.
                    foreach (SharedProcedureInput input in inputs)
                        propertyDescriptors.Add(new SharedProcedureInputPropertyDescriptor(input));
                    return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
                }
            }

            // This empty, read-only collection is returned when the value is null or has no
            // inputs.
            return new PropertyDescriptorCollection(new PropertyDescriptor[] { }, true);
        }

        /// <inheritdoc/>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <inheritdoc/>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // The grid calls this with the current values of all sub-properties. Each value is
            // written into the procedure input of the same name, and the resulting FullQualifier
            // string becomes the property's new value.
            string qualifier = context.PropertyDescriptor.GetValue(context.Instance) as string;
            if (qualifier != null)
            {
                SharedProcedureInputCollection inputs = SharedProcedureBase.AvailableProcedures.GetInputs(qualifier);
                if (inputs != null)
                {
                    foreach (string inputName in propertyValues.Keys)
                    {
                        object value = propertyValues[inputName];
                        // A value whose text contains a comma is rejected. For example, "1,2"
                        // throws an ArgumentException, and values written before it remain set.
                        if (!value.ToString().Contains(","))
                        {
                            inputs[inputName].Value = value;
                        }
                        else
                        {
                            throw new ArgumentException("Shared procedure inputs cannot contain the separator character");
                        }
                    }

                    return inputs.FullQualifier;
                }
            }

            // Returns null when the edited value is not a string or no inputs are found for it.
            return null;
        }
    }
}
