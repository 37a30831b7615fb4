/*
 * Runs the troubleshooting wizard panel. It works out which equipment types are connected, or
 * implied by active fault devices, and keeps those that some provider can handle for the current
 * issue, either a fault or a symptom. It then steps the user through six pages hosted in
 * panelContent. The session's issue, fault code, equipment, groups and task live in fields: the
 * Start methods clear them, set the issue and pick the first page, and SetFirstChoiceActive skips
 * the equipment choice when only one type fits. The selected task's Start and StatusChanged events
 * refresh the header, and edit, print and search requests go to the current page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    public partial class TroubleshootingView : EvroRia.Help.ContextHelpControl, ITroubleshooting, ITroubleshootingWizard, ISupportEdit, ISearchable, IProvideHtml
    {
        /// <summary>
        /// Filled on the first SetActivePage call in step order; SetActivePage indexes into this
        /// list, so the order of the Add calls must match the indices in its switch.
        /// </summary>
        private List<TroubleshootingWizardPageBase> pages = new List<TroubleshootingWizardPageBase>();
        /// <summary>
        /// Null until the ITroubleshootingWizard.Providers getter first runs.
        /// IsEquipmentTypeRelevantForCurrentIssue reads this field directly, so it relies on that
        /// getter having run first, as it does inside SupportedConnectedEquipmentTypes.
        /// </summary>
        private TroubleshootingProviderCollection providers;
        /// <summary>
        /// Null until the first SetActivePage; the search members check for this.
        /// </summary>
        private TroubleshootingWizardPageBase currentPage = null;
        /// <summary>
        /// Retargeted on every SetActivePage, so edit commands always act on the visible page.
        /// </summary>
        private EditSupportHelper editSupport = new EditSupportHelper();
        /// <summary>
        /// ResetWizardData sets this to EquipmentType.Empty; changing it through the interface
        /// setter also clears the task.
        /// </summary>
        private EquipmentType equipment;
        private bool userSelectedEquipment;
        private TroubleshootingIssue issue;
        private ITroubleshootingTask selectedTask;
        private IList<ITroubleshootingGroup> selectedGroups;
        /// <summary>
        /// Only StartTroubleshooting sets this to false; ResetWizardData sets it back to true.
        /// </summary>
        private bool isManual = true;

        /// <summary>
        /// Attaches to the global menu proxy before the designer controls exist, then shows the
        /// control strip as inactive with no buttons until a page is activated.
        /// </summary>
        public TroubleshootingView()
        {
            TroubleshootingMenuProxy.GlobalInstance.AttachView(this);

            this.InitializeComponent();
            this.troubleshootingControls.SetControls(TroubleshootingControlMode.Inactive, TroubleshootingButtons.None);

            // This registers the view in charge of this panel
            // with the help system.
            this.SetLink(EvroRia.Help.LinkSupport.GetViewLink(EvroRia.Reflection.PanelIdentifier.Troubleshooting));
        }

        #region Static methods...

        /// <summary>
        /// Get the list of potentially connected equipment types, taking
        /// connected(active) fault devices into account.
        /// </summary>
        /// <returns></returns>
        internal static IEnumerable<EquipmentType> PossibleConnectedEquipmentTypes()
        {
            // Get any connected equipment.
            IEnumerable<EquipmentType> equipmentTypes = EquipmentType.ConnectedEquipmentTypes();

            // Take any active fault devices into consideration.
            List<SapiLayer1.Channel> channels = SapiManager.GlobalInstance.ActiveChannels.Cast<SapiLayer1.Channel>().ToList();

            // Get possible device equipment types.
            IEnumerable<ElectronicsFamily> devices = ElectronicsFamily.InDevices(channels.Select(c => c.Ecu))
                .Except(equipmentTypes.Select(equipmentType => equipmentType.Family));

            // Families that have an active device but no connected equipment type add every
            // equipment type GetEquipment lists for them, and Union drops duplicates. For example,
            // with connected type A in family F1 and an active channel whose ECU is in F2, the
            // result is A plus all types of F2.
            IEnumerable<EquipmentType> inDevice = devices.SelectMany(family => ElectronicsFamily.GetEquipment(family));
            return equipmentTypes.Union(inDevice);
        }

        /// <summary>
        /// Get the list of equipment types we support for the given troubleshooting issue.
        /// </summary>
        internal static IEnumerable<EquipmentType> SupportedConnectedEquipmentTypes(ITroubleshootingWizard wizard)
        {
            // Materialised once, so the deferred Union is evaluated a single time and each
            // provider check and the final Intersect see the same list.
            List<EquipmentType> connectedEquipment = PossibleConnectedEquipmentTypes().ToList();
            var validEquipmentTypes = from x in wizard.Providers
                                      where IsProviderValid(wizard, x, connectedEquipment)
                                      select x;

            // Keeps only types that at least one valid provider supports and that are also in the
            // connected list; Distinct removes types supported by several providers.
            return validEquipmentTypes
                .SelectMany(x => x.SupportedEquipment)
                .Distinct()
                .Intersect(connectedEquipment);
        }

        /// <summary>
        /// For a fault issue, a provider is valid when HasFaultCode, called with a null fault code
        /// and the connected equipment, gives anything other than None. For a symptom issue, it is
        /// valid when it has dynamic groups for that equipment. The issue must already be set,
        /// otherwise this throws.
        /// </summary>
        private static bool IsProviderValid(ITroubleshootingWizard wizard, ITroubleshootingProvider provider, IEnumerable<EquipmentType> connectedEquipment)
        {
            switch (wizard.Issue)
            {
                case TroubleshootingIssue.Fault:
                    return provider.HasFaultCode(
                        (SapiLayer1.FaultCode)null,
                        connectedEquipment) != Interfaces.TroubleshootingType.None;
                case TroubleshootingIssue.Symptom:
                    return provider.HasGroups(
                        TroubleshootingTask.Dynamic,
                        connectedEquipment);
                case TroubleshootingIssue.None:
                    throw new InvalidOperationException("Troubleshooting issue type should be known at this point.");
                default:
                    throw new InvalidOperationException("Unknown troubleshooting issue type");
            }
        }
        #endregion

        #region ITroubleshooting interface...

        /// <summary>
        /// Gates the Task and Groups setters and both abort prompts.
        /// </summary>
        public bool InProgress
        {
            get
            {
                return selectedTask != null && selectedTask.InProgress;
            }
        }

        /// <summary>
        /// Set by StartTroubleshooting and cleared by ResetWizardData; the Task getter uses it to
        /// fetch a fault-code task lazily.
        /// </summary>
        internal SapiLayer1.FaultCode CodeToTroubleshoot { get; set; }

        /// <summary>
        /// Narrows the possible connected equipment to types whose family is among the fault
        /// device's families, then asks the providers about each type separately. A single common
        /// answer is returned as is, and differing answers give Unknown. For example, two matching
        /// types that both yield Static return Static, while Static and None return Unknown.
        /// </summary>
        public TroubleshootingType CanTroubleshootFault(SapiLayer1.FaultCode fault)
        {
            if (fault == null)
            {
                return TroubleshootingType.None;
            }

            IEnumerable<ElectronicsFamily> faultElectronicsFamilies = ElectronicsFamily.FromDevice(fault.Channel.Ecu);
            
            var possibleConnectedEquipment = from et in PossibleConnectedEquipmentTypes()
                where faultElectronicsFamilies.Contains(et.Family)
                select et;

            // Fallback
            if (!possibleConnectedEquipment.Any())
            {
                // With no matching equipment, the providers are asked with an empty set, and a
                // positive answer is reported only as Unknown.
                TroubleshootingType fallback = ((ITroubleshootingWizard)this).Providers.HasFaultCodeTask(fault, possibleConnectedEquipment);
                return fallback == TroubleshootingType.None ? TroubleshootingType.None : TroubleshootingType.Unknown;
            }

            // This query is deferred, so the Distinct check and First each run the provider calls
            // again.
            var troubleshootingTypesForPossibleEquipment = from et in possibleConnectedEquipment
                                                        select ((ITroubleshootingWizard)this).Providers.HasFaultCodeTask(fault, new EquipmentType[] { et });
            if (troubleshootingTypesForPossibleEquipment
                .Distinct()
                .Exactly(1))
            {
                return troubleshootingTypesForPossibleEquipment.First();
            }
            else
            {
                return TroubleshootingType.Unknown;
            }
        }
        
        public bool CanViewCollections()
        {
            return ((ITroubleshootingWizard)this).Providers.ContainsCollections();
        }

        /// <summary>
        /// Symptoms never report a specific type: the result is Unknown if the providers can handle
        /// symptoms for the possible equipment, and None otherwise.
        /// </summary>
        public TroubleshootingType CanTroubleshootSymptoms()
        {
            return ((ITroubleshootingWizard)this).Providers.CanTroubleshootSymptoms(PossibleConnectedEquipmentTypes())
                ? TroubleshootingType.Unknown
                : TroubleshootingType.None;
        }
        
        public void StartTroubleshootingFault(SapiLayer1.FaultCode fault)
        {
            StartTroubleshooting(TroubleshootingIssue.Fault, fault);
        }

        public void StartTroubleshootingSymptom()
        {
            StartTroubleshooting(TroubleshootingIssue.Symptom, null);
        }

        /// <summary>
        /// Does nothing if the user keeps a running task. Otherwise the wizard data is cleared
        /// before the null-fault check, so even a rejected call leaves the wizard reset. It then
        /// marks the session as not manual, picks the first page and brings the panel forward.
        /// </summary>
        private void StartTroubleshooting(TroubleshootingIssue issue, SapiLayer1.FaultCode fault)
        {
            if (AskUserToAbortRunningTask())
            {
                this.ResetWizardData();

                if (fault == null && issue == TroubleshootingIssue.Fault)
                {
                    throw new ArgumentNullException("fault", "fault must be valid");
                }
                this.CodeToTroubleshoot = fault;
                isManual = false;
                this.issue = issue;
                // SetFirstChoiceActive reads Issue and CodeToTroubleshoot, so both must be
                // assigned before this call.
                SetFirstChoiceActive(this);
                MakeMeVisible();
            }
        }

        /// <summary>
        /// For a fault with a code, a type is relevant when its family category equals that of the
        /// first family of the fault's device; a fault without a code accepts every type. For a
        /// symptom, a type is relevant if any provider returns a dynamic group for it. For any
        /// other issue, no type is relevant.
        /// </summary>
        internal bool IsEquipmentTypeRelevantForCurrentIssue(EquipmentType equipment)
        {
            switch (issue)
            {
                case TroubleshootingIssue.Fault:
                    if (this.CodeToTroubleshoot != null)
                    {
                        var deviceFamily = CodeToTroubleshoot.Channel.Ecu.Families().First();
                        return deviceFamily.Category == equipment.Family.Category;
                    }

                    return true;
                case TroubleshootingIssue.Symptom:
                    return providers.SelectMany(p => p.GetGroups(TroubleshootingTask.Dynamic, equipment)).Any();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Starts from the equipment page. When exactly one supported and relevant type exists,
        /// that type is selected and the equipment choice is skipped: the wizard goes to the fault
        /// list if no code is known, straight to troubleshooting if one is, or to the symptom list.
        /// The casts mean the wizard must be a TroubleshootingView.
        /// </summary>
        internal static void SetFirstChoiceActive(ITroubleshootingWizard wizard)
        {
            TroubleshootingStep step = TroubleshootingStep.ChooseEquipment;

            var relevantEquipmentTypes = from x in SupportedConnectedEquipmentTypes(wizard)
                                         where ((TroubleshootingView)wizard).IsEquipmentTypeRelevantForCurrentIssue(x)
                                         select x;
            if (relevantEquipmentTypes.Exactly(1))
            {
                // Assigning through the interface clears the task if the type changes.
                wizard.Equipment = relevantEquipmentTypes.Single();
                switch (wizard.Issue)
                {
                    case TroubleshootingIssue.Fault:
                        step = ((TroubleshootingView)wizard).CodeToTroubleshoot == null ? TroubleshootingStep.ChooseFault : TroubleshootingStep.Troubleshoot;
                        break;
                    case TroubleshootingIssue.Symptom:
                        step = TroubleshootingStep.ChooseSymptom;
                        break;
                    default:
                        throw new InvalidOperationException("Invalid enumeration value");
                }
            }

            wizard.SetActivePage(step);
        }

        /// <summary>
        /// Nothing happens if SelectCollectionForm.Show returns null; a dialog that is already
        /// visible is brought forward rather than shown again.
        /// </summary>
        public void StartViewingCollections()
        {
            Form dialog = SelectCollectionForm.Show(((ITroubleshootingWizard)this).Providers);
            if (dialog != null)
            {
                if (dialog.Visible)
                {
                    dialog.BringToFront();
                }
                else
                {
                    dialog.Show();
                }
            }
        }
        #endregion

        #region ITroubleshootingWizard interface...

        /// <summary>
        /// A different value clears the task through the Task setter, so it throws while the
        /// current task is in progress and unhooks that task's events.
        /// </summary>
        EquipmentType ITroubleshootingWizard.Equipment
        {
            get { return this.equipment; }
            set
            {
                if (this.equipment != value)
                {
                    this.equipment = value;
                    ((ITroubleshootingWizard)this).Task = null;
                }
            }
        }

        bool ITroubleshootingWizard.UserSelectedEquipment
        {
            get { return this.userSelectedEquipment; }
            set { this.userSelectedEquipment = value; }
        }

        /// <summary>
        /// Read-only here; only StartTroubleshooting and ResetWizardData change the field.
        /// </summary>
        bool ITroubleshootingWizard.IsManual
        {
            get { return this.isManual; }
        }

        TroubleshootingIssue ITroubleshootingWizard.Issue
        {
            get { return this.issue; }
            set { this.issue = value; }
        }

        ITroubleshootingControls ITroubleshootingWizard.Controls
        {
            get { return this.troubleshootingControls; }
        }

        /// <summary>
        /// Built on first access, with a wait cursor shown while it is constructed; later calls
        /// return the same collection.
        /// </summary>
        TroubleshootingProviderCollection ITroubleshootingWizard.Providers
        {
            get
            {
                if (this.providers == null)
                {
                    this.Cursor = Cursors.WaitCursor;
                    this.providers = new TroubleshootingProviderCollection();
                    this.Cursor = Cursors.Default;
                }
                return this.providers;
            }
        }

        /// <summary>
        /// Assigning the same list instance does nothing; a different list is refused while a task
        /// is running.
        /// </summary>
        IList<ITroubleshootingGroup> ITroubleshootingWizard.Groups
        {
            get { return this.selectedGroups; }
            set
            {
                if (!object.ReferenceEquals(this.selectedGroups, value))
                {
                    if (this.selectedTask != null && this.selectedTask.InProgress)
                    {
                        throw new InvalidOperationException("cannot specify a new group while a task is in progress");
                    }

                    this.selectedGroups = value;
                }
            }
        }

        /// <summary>
        /// With no task yet, a fault code set and a non-Empty equipment type, the getter asks the
        /// providers for a fault-code task and stores it through the setter, so its events get
        /// hooked up. Otherwise it just returns the field, which may be null.
        /// </summary>
        ITroubleshootingTask ITroubleshootingWizard.Task
        {
            get
            {
                if (this.selectedTask == null && this.CodeToTroubleshoot != null)
                {
                    var equipmentType = ((ITroubleshootingWizard)this).Equipment;
                    if (equipmentType != EquipmentType.Empty)
                    {
                        ((ITroubleshootingWizard)this).Task = ((ITroubleshootingWizard)this).Providers.GetFaultCodeTask(CodeToTroubleshoot, equipmentType);
                    }
                }
                return this.selectedTask;
            }
            // Refuses to switch to a task that is already running, or while the current one runs.
            // The old task's events are unhooked before the new task's are hooked, so the handlers
            // fire only for the selected task; the header is then refreshed.
            set
            {
                if (!object.ReferenceEquals(this.selectedTask, value))
                {
                    if (value != null && value.InProgress)
                    {
                        throw new InvalidOperationException("cannot swap to a task that is already in progress");
                    }

                    if (this.InProgress)
                    {
                        throw new InvalidOperationException("cannot specify a new task while the current one is in progress");
                    }

                    if (this.selectedTask != null)
                    {
                        this.selectedTask.Start -= this.OnTaskStart;
                        this.selectedTask.StatusChanged -= this.OnTaskStatusChanged;
                    }

                    this.selectedTask = value;

                    if (this.selectedTask != null)
                    {
                        this.selectedTask.Start += this.OnTaskStart;
                        this.selectedTask.StatusChanged += this.OnTaskStatusChanged;
                    }

                    this.UpdateHeader();
                }
            }
        }

        /// <summary>
        /// Displays the appropriate state for the specified wizard step.
        /// </summary>
        void ITroubleshootingWizard.SetActivePage(TroubleshootingStep step)
        {
            // Each page receives this view as its wizard; they are created once and reused.
            if (this.pages.Count == 0)
            {
              this.pages.Add(new ChooseTypePage(this));
              this.pages.Add(new ChooseEquipmentPage(this));
              this.pages.Add(new ChooseFaultPage(this));
              this.pages.Add(new ChooseSymptomPage(this));
              this.pages.Add(new ChooseProcedurePage(this));
              this.pages.Add(new TroubleshootPage(this));
            }

            int index = -1;
            switch (step)
            {
                case TroubleshootingStep.ChooseType:
                    // Returning to the type page clears all wizard data, so the session starts
                    // over.
                    this.ResetWizardData();
                    index = 0;
                    break;
                case TroubleshootingStep.ChooseEquipment:
                    index = 1;
                    break;
                case TroubleshootingStep.ChooseFault:
                    index = 2;
                    break;
                case TroubleshootingStep.ChooseSymptom:
                    index = 3;
                    break;
                case TroubleshootingStep.ChooseProcedure:
                    index = 4;
                    break;
                case TroubleshootingStep.Troubleshoot:
                    index = 5;
                    break;
                default:
                    index = -1;
                    break;
            }

            // Unknown step values reach this check as -1 and are rejected.
            if (index < 0 || index >= this.pages.Count)
            {
                throw new ArgumentOutOfRangeException("step", "step must be a valid page");
            }

            TroubleshootingWizardPageBase oldPage = this.currentPage;
            TroubleshootingWizardPageBase newPage = this.pages[index];

            // The old page is deactivated before the new one is shown. Pages stay in panelContent
            // once added, so going back to a page reuses the same control.
            if (oldPage != null)
            {
                oldPage.SetInactive();
            }

            if (!this.panelContent.Controls.Contains(newPage))
            {
                this.panelContent.Controls.Add(newPage);
            }

            this.currentPage = newPage;

            this.editSupport.SetTarget(this.currentPage);

            // Cancel is unavailable on the first page, and only the troubleshooting page makes the
            // user confirm a cancel.
            this.troubleshootingControls.EnableCancel = (step != TroubleshootingStep.ChooseType);
            this.troubleshootingControls.UserConfirmsCancel = (step == TroubleshootingStep.Troubleshoot);

            newPage.SetActive();
            this.UpdateHeader();
        }

        /// <summary>
        /// Returns to the type page with every selection cleared.
        /// </summary>
        void ITroubleshootingWizard.ResetWizard()
        {
            ResetWizardData();

            ((ITroubleshootingWizard)this).SetActivePage(TroubleshootingStep.ChooseType);
        }

        #endregion

        /// <summary>
        /// Asks the host application to select the place held by the global menu proxy, which
        /// brings this panel forward.
        /// </summary>
        private static void MakeMeVisible()
        {
            TroubleshootingMenuProxy.GlobalInstance.ContainerApplication.SelectPlace(
                TroubleshootingMenuProxy.GlobalInstance.Place);
        }

        /// <summary>
        /// Returns true when nothing is running, or when the user picks OK, in which case the
        /// running task is aborted first. Cancel is the default button, so pressing Enter keeps the
        /// task.
        /// </summary>
        private bool AskUserToAbortRunningTask()
        {
            bool abortTask = true;
            if (this.InProgress)
            {
                abortTask = false;

                string text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.TroubleshootingView_AbortWarningFormat, this.troubleshootingControls.TaskName);
                if (EvroRia.Common.ControlHelpers.ShowMessageBox(this, text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.OK)
                {
                    this.selectedTask.Abort();
                    abortTask = true;
                }
            }

            return abortTask;
        }

        /// <summary>
        /// Only a running dynamic task asks for confirmation; answering No, the default button,
        /// cancels the close. Whenever the close ends up cancelled, a wait cursor is reset to the
        /// default.
        /// </summary>
        private void OnParentFormClosing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel && this.InProgress && this.selectedTask.Type == TroubleshootingType.Dynamic)
            {
                bool abortTask = true;
                if (this.InProgress)
                {
                    abortTask = false;

                    string message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.TroubleshootingView_ShutdownConfirmationFormat,
                        ApplicationInformation.ProductName);

                    DialogResult result = EvroRia.Common.ControlHelpers.ShowMessageBox(this, message, MessageBoxButtons.YesNo,
                              MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                    {
                        this.selectedTask.Abort();
                        abortTask = true;
                    }
                }

                e.Cancel = !abortTask;
            }
            if (e.Cancel && this.Cursor == Cursors.WaitCursor)
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the fields directly instead of using the interface setters, so their in-progress
        /// checks, event wiring and header refresh do not run here; the issue is left unchanged.
        /// </summary>
        private void ResetWizardData()
        {
            this.CodeToTroubleshoot = null;
            this.selectedGroups = null;
            this.selectedTask = null;
            this.isManual = true;
            this.equipment = EquipmentType.Empty;
            userSelectedEquipment = false;
        }

        #region Event handlers...

        /// <summary>
        /// An empty page list means no SetActivePage has run yet, so the type page is shown; if a
        /// Start call already activated a page, that page is kept.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (this.pages.Count == 0)
            {
                ((ITroubleshootingWizard)this).ResetWizard(); // this loads the first view
            }

            // We need to subscribe here, because we need our ParentForm, which
            // is unavailable until the control is being loaded.
            this.ParentForm.Closing += new CancelEventHandler(this.OnParentFormClosing);
            base.OnLoad(e);
        }

        /// <summary>
        /// Both task events only refresh the header.
        /// </summary>
        private void OnTaskStart(object sender, EventArgs e)
        {
            this.UpdateHeader();
        }

        private void OnTaskStatusChanged(object sender, EventArgs e)
        {
            this.UpdateHeader();
        }

        /// <summary>
        /// When idle, the header shows the no-diagnosis message and the None icon. While a task
        /// runs, it shows the task's status text and the Dynamic or Static icon; any other task
        /// type throws.
        /// </summary>
        private void UpdateHeader()
        {
            if (!this.InProgress)
            {
                this.labelStatus.Text = Properties.Resources.MessageStatusNoDiagnosisInProgress;
                this.iconType.Image = FaultListIcons.NoneLarge;
            }
            else
            {
                this.labelStatus.Text = this.selectedTask.Status;

                switch (this.selectedTask.Type)
                {
                    case TroubleshootingType.Dynamic:
                        this.iconType.Image = FaultListIcons.DynamicLarge;
                        break;
                    case TroubleshootingType.Static:
                        this.iconType.Image = FaultListIcons.StaticLarge;
                        break;
                    default:
                        throw new InvalidOperationException("unknown enumeration value");
                }
            }
        }
        #endregion

        #region ISupportEdit Members

        /// <summary>
        /// The edit members forward to the helper, which always targets the current page.
        /// </summary>
        public bool CanCopy
        {
            get { return this.editSupport.CanCopy; }
        }

        public bool CanCut
        {
            get { return this.editSupport.CanCut; }
        }

        public bool CanPaste
        {
            get { return this.editSupport.CanPaste; }
        }

        public bool CanDelete
        {
            get { return this.editSupport.CanDelete; }
        }

        public bool CanSelectAll
        {
            get { return this.editSupport.CanSelectAll; }
        }

        public bool CanUndo
        {
            get { return this.editSupport.CanUndo; }
        }

        public void Copy()
        {
            this.editSupport.Copy();
        }

        public void Cut()
        {
            this.editSupport.Cut();
        }

        public void Paste()
        {
            this.editSupport.Paste();
        }

        public void Delete()
        {
            this.editSupport.Delete();
        }

        public void SelectAll()
        {
            this.editSupport.SelectAll();
        }

        public void Undo()
        {
            this.editSupport.Undo();
        }

        #endregion

        #region IProvideHtml Members

        /// <summary>
        /// Gets whether the current page can provide HTML.
        /// </summary>
        public bool CanProvideHtml
        {
            // The print members pass the current page, which is null until a page has been
            // activated.
            get { return PrintHelper.CanProvideHtml(this.currentPage); }
        }

        /// <summary>
        /// Gets the body HTML.
        /// </summary>        
        public string ToHtml()
        {
            return PrintHelper.ToHtml(this.currentPage);
        }

        
        /// <summary>
        /// Gets the printer style sheet to use when printing this view.
        /// </summary>
        public string StyleSheet
        {
            get { return PrintHelper.StyleSheet(this.currentPage); }
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Search is off before any page is active, and Search returns false then.
        /// </summary>
        public bool CanSearch
        {
            get { return this.currentPage != null && this.currentPage.CanSearch; }
        }

        public bool Search(string searchText, bool caseSensitive,
            EvroRia.Interfaces.FindMode direction)
        {
            return this.currentPage != null && this.currentPage.Search(searchText, caseSensitive, direction);
        }

        #endregion

    }
}
