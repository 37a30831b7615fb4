namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using EvroRia.Common;
    using EvroRia.CrashHandling;
    using EvroRia.Design;
    using EvroRia.Help;
    using EvroRia.Interfaces;
    using EvroRia.Reflection;
    using EvroRia.Settings;
    using EvroRia.Windows.Forms;
    using InterfaceResources = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources;

    /// <summary>
    /// Base class for the Panel thingy.
    /// </summary>
    public partial class PanelBase : ContextHelpControl, ISupportActivation, ISearchable, ISupportEdit, IProvideHtml, IRefreshable, IFilterable
    {
        private const string DrumrollVersionAttributeName = "drumroll_version";
        private const string PanelElement = "panel";
        private const string PathAttribute = "path";
        private const string VersionAttribute = "version";

        private TabControl tabControl;
        private PictureBox pictureBoxTabMod;
        private string outputAssembly;
        private Assembly assembly;
        private SapiLayer1.ChannelBaseCollection activeChannels;
        /// <summary>
        /// These files are deleted on Dispose so they are generated again next time.
        /// </summary>
        private List<string> sourceFiles = new List<string>();
        private List<PanelFile> tabs = new List<PanelFile>();
        private List<PanelFile> dialogs = new List<PanelFile>();
        private PanelIdentifier panelId;
        private ActionsMenuProxy menuProxy = ActionsMenuProxy.GlobalInstance;
        private int numberOfItemsFiltered = 0;
        private int totalNumberOfFilterableItems = 0;
        private int numberOfMenuItemsFiltered = 0;
        private int totalNumberOfMenuFilterableItems = 0;
        private readonly Link defaultContextLink = default(Link);
        private PanelUseCases currentUseCases;
        /// <summary>
        /// Set when tab validity may have changed and a refresh is still outstanding.
        /// </summary>
        private bool tabsDirty = false;
        /// <summary>
        /// Null means the setting has not been read since it last changed.
        /// </summary>
        private bool? alwaysLoadPanels;
        private bool loadFailures = false;
        private string name = string.Empty;
        private IContextHelp helpSource;
        private UpdateManager updateManager;
        private List<FilterTypes> panelFilters = new List<FilterTypes>();

        private Dictionary<PanelFile, TabPage> tabCache = new Dictionary<PanelFile, TabPage>();
        private EditSupportHelper editSupport = new EditSupportHelper();
        private bool active;

        /// <summary>
        /// Default constructor, for design-time view.
        /// </summary>
        public PanelBase()
        {
            // This design-time path sets no panel id, registers nothing and subscribes to no
            // global events.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PanelBase"/> class.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        public PanelBase(PanelIdentifier panelId)
            : this(panelId, LinkSupport.GetViewLink(panelId))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PanelBase"/> class.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="contextLink">The context link.</param>
        /// <exception cref="System.ComponentModel.InvalidEnumArgumentException">panelId</exception>
        public PanelBase(PanelIdentifier panelId, Link contextLink)
        {
            this.InitializeComponent();

            this.panelId = panelId;

            string directory;
            string file;

            switch (panelId)
            {
                case PanelIdentifier.Instruments:
                    directory = Directories.InstrumentTabs;
                    file = "InstrumentTabs.dll";
                    this.name = "Instrument";
                    break;

                case PanelIdentifier.Parameters:
                    directory = Directories.ParameterTabs;
                    file = "ParameterTabs.dll";
                    this.name = "Parameter";
                    break;

                case PanelIdentifier.ServiceRoutines:
                    directory = Directories.ServiceRoutineTabs;
                    file = "ServiceRoutineTabs.dll";
                    this.name = "Service Routine";
                    break;

                case PanelIdentifier.InputOutputControl:
                    directory = Directories.InputOutputControlTabs;
                    file = "InputOutputControlTabs.dll";
                    this.name = "Input Output Control";
                    break;

                case PanelIdentifier.Faults:
                    directory = Directories.FaultCodeTabs;
                    file = "FaultCodeTabs.dll";
                    this.name = "Fault Code";
                    break;

                default:
                    // This is thrown before the panel registers itself or subscribes to any global
                    // event.
                    throw new InvalidEnumArgumentException("panelId", (int)panelId, panelId.GetType());
            }

            this.outputAssembly = Path.Combine(directory, file);
            // Dispose removes this entry, so a later instance for the same panel id can register
            // again. FindPanelBase returns null for an id with no live instance.
            Add(panelId, this);

            if (Directory.Exists(directory))
            {
                // Sort in case there are ordering interdependencies.
                string[] panelPaths = Directory.GetFiles(directory, "*.panel", SearchOption.AllDirectories);
                // Directory.GetFiles gives no guaranteed order; sorting makes load, registration
                // and compile order repeatable between runs.
                Array.Sort(panelPaths);
                this.LoadPanels(panelPaths);
            }

            SapiManager.GlobalInstance.ActiveChannelsChanged += this.OnActiveChannelsChanged;
            // Subscribing first and then reading the current set also picks up channels that were
            // already active before this panel was built.
            this.UpdateActiveChannels();

            SettingsManager.GlobalInstance.SettingChanged += this.OnSettingChanged;
            this.menuProxy.AddClient(this);

            this.defaultContextLink = contextLink;
            this.UpdateContextLink();

            // Need to be notified of license key changes so that the
            // visibility of the panel block can be maintained.
            EvroRia.Settings.LicenseManager.GlobalInstance.KeysChanged += this.LicenseKeysChanged;
        }

        /// <summary>
        /// Release any allocated resources
        /// </summary>
        /// <param name="disposing">Flag to indicate if called by destructor or explicitly by the program</param>
        protected override void Dispose(bool disposing)
        {
            if (this.updateManager != null)
            {
                this.updateManager.Dispose();
                this.updateManager = null;
            }

            SapiManager.GlobalInstance.ActiveChannelsChanged -= this.OnActiveChannelsChanged;
            this.menuProxy.RemoveClient(this);
            // Passing null detaches the collection and every channel handler, so active channels
            // no longer reference this control.
            this.SetActiveChannels(null);
            // The tabs taken off the tab control stay in the cache: their panels leave the channels with them. The tabs
            // still shown go with the tab control.
            foreach (TabPage tab in this.tabCache.Values)
            {
                if (tab.Parent == null)
                {
                    tab.Dispose();
                }
            }

            // Remove any temporary files so they are re-generated.
            foreach (string sourceFile in this.sourceFiles)
            {
                File.Delete(sourceFile);
            }

            // Once this entry is gone, FindPanelBase no longer returns a disposed panel.
            if (panelsMap.ContainsKey(this.panelId))
            {
                panelsMap.Remove(this.panelId);
            }

            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is a designer managed block.")]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PanelBase));
            this.tabControl = new TabControl();
            this.pictureBoxTabMod = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTabMod)).BeginInit();
            this.SuspendLayout();
            //
            // tabControl
            //
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SizeMode = TabSizeMode.FillToRight;
            this.tabControl.SelectedIndexChanged += new EventHandler(this.OnSelectedTabIndexChanged);
            //
            // pictureBoxTabMod
            //
            resources.ApplyResources(this.pictureBoxTabMod, "pictureBoxTabMod");
            this.pictureBoxTabMod.Name = "pictureBoxTabMod";
            this.pictureBoxTabMod.TabStop = false;
            //
            // PanelBase
            //
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.pictureBoxTabMod);
            this.Name = "PanelBase";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTabMod)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private static void Add(PanelIdentifier panelId, PanelBase instance)
        {
            panelsMap.Add(panelId, instance);
        }

        /// <summary>
        /// Finds the installed version of the panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <returns>The instance of the panel.</returns>
        public static PanelBase FindPanelBase(PanelIdentifier panelId)
        {
            PanelBase instance;
            panelsMap.TryGetValue(panelId, out instance);
            return instance;
        }

        /// <summary>
        /// Gets the panels with the given qualifier types.
        /// </summary>
        /// <param name="types">The types.</param>
        /// <returns>A collection of panels with the given qualifiers.</returns>
        internal static IEnumerable<IGrouping<PanelBase, PanelFile>> GetPanelsWithQualifiers(QualifierTypes types)
        {
            Dictionary<string, PanelUseCases> devices = new Dictionary<string, PanelUseCases>();
            Dictionary<string, PanelUseCases> equipments = new Dictionary<string, PanelUseCases>();

            //// For each individual SapiLayer1.Channel.
            foreach (SapiLayer1.Channel channel in SapiManager.GlobalInstance.AllActiveChannels)
            {
                //// Add the device name.
                devices[channel.Ecu.Name] = PanelUseCases.WhenDoingAnything;

                //// Add the equipment name, if there is one.
                string equipmentName = channel.Ecu.EquipmentName();
                if (!string.IsNullOrEmpty(equipmentName))
                {
                    equipments[equipmentName] = PanelUseCases.WhenDoingAnything;
                }
            }

            // The query is deferred, so the panel map, tab lists and access levels are read when
            // the caller enumerates it, not here. The device and equipment maps are fixed at this
            // call. Union drops a file listed as both tab and dialog.
            IEnumerable<IGrouping<PanelBase, PanelFile>> panelsWithReferences =
                from viewAndPanel in panelsMap
                let panel = viewAndPanel.Value
                from file in panel.tabs.Union(panel.dialogs)    ////// For every known *.panel file, look at each qualifier.
                where (file.TargetHosts & PanelTargets.Drumroll) == PanelTargets.Drumroll
                where EvroRia.Settings.LicenseManager.GlobalInstance.AccessLevel >= file.MinDynamicAccessLevel
                where ApplicationInformation.IsPanelVisible(viewAndPanel.Key, file.PanelName, file.MinProductAccessLevel)
                where panel.TestDevicePreconditions(file, devices, equipments)
                where file.GetReferencedQualifiers(types).Any()
                group file by panel;

            return panelsWithReferences;
        }

        /// <summary>
        /// Loads tab control UI files.
        ///
        /// Tab panels are cached TabPage objects for display in tabPage control.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <returns>The control created.</returns>
        public Control CreatePanelControl(string displayName)
        {
            Control control = null;
            Dictionary<string, PanelUseCases> devices = new Dictionary<string, PanelUseCases>();
            Dictionary<string, PanelUseCases> equipment = new Dictionary<string, PanelUseCases>();

            // Need to add preconditions fulfilled by defined devices and connected equipment
            // in order to permit display of tab.
            this.GetConnectedDevicesAndEquipment(devices, equipment);
            // Logging is off unless the setting says otherwise.
            bool allowLog = SettingsManager.GlobalInstance.GetValue<bool>("AllowLog", "ADR", false);

            // Every tab whose display name matches is checked, and each one that passes overwrites
            // the result. If none matches or none passes, null is returned.
            foreach (PanelFile info in this.tabs)
            {
                if (string.Equals(displayName, info.DisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    var originalUseCase = info.UseCases;

                    if (allowLog)
                    {
                        // Once logging is allowed, a tab that accepts either logging state is
                        // widened to accept both. For example, a tab marked WhenOnline alone
                        // becomes WhenOnline | WithLogFiles, so it stays valid while a log
                        // is open.
                        if (((originalUseCase & PanelUseCases.WhenOnline) == PanelUseCases.WhenOnline) ||
                            ((originalUseCase & PanelUseCases.WithLogFiles) == PanelUseCases.WithLogFiles))
                        {
                            info.UseCases = originalUseCase | PanelUseCases.WithLogFiles | PanelUseCases.WhenOnline;
                        }
                    }

                    // Don't create a control if there are no matching device connections.
                    if (this.TestDevicePreconditions(info, devices, equipment))
                    {
                        control = this.CreateControl(info);
                    }

                    // reset useCase to default, else they will be overridden by the instruments displayed/created.
                    info.UseCases = originalUseCase;
                }
            }

            return control;
        }

        /// <summary>
        /// Refreshes the use cases before the control is first displayed.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Use cases are computed before base.OnLoad raises Load, so handlers see current
            // validity.
            this.RefreshUseCases();

            base.OnLoad(e);
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Because && binds tighter than ||, any change in the "Filters" group triggers this
            // regardless of the setting name; only "AlwaysLoadPanels" is checked by name, and only
            // within "Instruments". Clearing the cached flag makes it be read again.
            if (e.Group == "Instruments" && e.Name == "AlwaysLoadPanels" || e.Group == "Filters")
            {
                this.alwaysLoadPanels = null;
                this.MarkTabsDirty();
            }
        }

        #region Update activity

        private void OnActiveChannelsChanged(object sender, EventArgs e)
        {
            this.UpdateActiveChannels();
        }

        private void UpdateActiveChannels()
        {
            this.SetActiveChannels(EvroRia.Common.SapiManager.GlobalInstance.ActiveChannels);
        }

        private void SetActiveChannels(SapiLayer1.ChannelBaseCollection activeChannels)
        {
            // Handlers come off the old collection and its channels before the field is replaced,
            // so no channel keeps calling back into this control. While old channels are removed,
            // use cases are still computed from the old collection.
            if (this.activeChannels != null)
            {
                this.activeChannels.ConnectCompleteEvent -= this.OnConnectCompleteEvent;
                this.activeChannels.DisconnectCompleteEvent -= this.OnDisconnectCompleteEvent;

                foreach (SapiLayer1.Channel channel in this.activeChannels)
                {
                    this.RemoveChannel(channel);
                }
            }

            this.activeChannels = activeChannels;

            if (this.activeChannels != null)
            {
                this.activeChannels.ConnectCompleteEvent += this.OnConnectCompleteEvent;
                this.activeChannels.DisconnectCompleteEvent += this.OnDisconnectCompleteEvent;

                foreach (SapiLayer1.Channel channel in this.activeChannels)
                {
                    this.AddChannel(channel);
                }
            }
        }

        private void OnConnectCompleteEvent(object sender, SapiLayer1.ResultEventArgs e)
        {
            if (e.Succeeded)
            {
                // Only successful connects are tracked. The sender is expected to be the channel
                // itself.
                this.AddChannel((SapiLayer1.Channel)sender);
            }
        }

        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            this.RemoveChannel((SapiLayer1.Channel)sender);
        }

        private void AddChannel(SapiLayer1.Channel channel)
        {
            channel.CommunicationsStateUpdateEvent += this.OnCommunicationsStateUpdateEvent;
            channel.FaultCodes.FaultCodesUpdateEvent += this.FaultCodes_FaultCodesUpdateEvent;
            this.RefreshUseCases();
            this.MarkShownInstruments();
        }

        /// <summary>
        /// The channels sample the instruments that the shown tab's panel names: InstrumentCacheManager marks them,
        /// each at its own cache time.
        /// </summary>
        private void MarkShownInstruments()
        {
            // Mono's SelectedTab throws while there are no pages.
            int index = this.tabControl.SelectedIndex;
            TabPage tabPage = index >= 0 && index < this.tabControl.TabPages.Count ? this.tabControl.TabPages[index] : null;
            PanelFile panel = tabPage == null ? null : this.tabs.FirstOrDefault(t => t.RealNamespaceName == tabPage.Name);
            if (panel == null || this.activeChannels == null)
            {
                return;
            }

            foreach (SapiLayer1.Channel channel in this.activeChannels)
            {
                foreach (Qualifier qualifier in panel.GetReferencedQualifiers(QualifierTypes.Instrument).Where(q => q.Ecu == channel.Ecu.Name))
                {
                    SapiLayer1.Instrument instrument = channel.Instruments[qualifier.Name];
                    if (instrument != null)
                    {
                        InstrumentCacheManager.MarkInstrument(channel, qualifier.Name, (ushort)instrument.CacheTimeout);
                    }
                }
            }
        }

        private void FaultCodes_FaultCodesUpdateEvent(object sender, SapiLayer1.ResultEventArgs e)
        {
            this.RefreshUseCases();
        }

        private void OnCommunicationsStateUpdateEvent(object sender, SapiLayer1.CommunicationsStateEventArgs e)
        {
            this.RefreshUseCases();
        }

        private void RemoveChannel(SapiLayer1.Channel channel)
        {
            channel.CommunicationsStateUpdateEvent -= this.OnCommunicationsStateUpdateEvent;
            channel.FaultCodes.FaultCodesUpdateEvent -= this.FaultCodes_FaultCodesUpdateEvent;
            this.RefreshUseCases();
        }

        private PanelUseCases DetermineCurrentUseCases()
        {
            PanelUseCases useCases = PanelUseCases.WhenNoConnections;

            if (this.AreThereConnections)
            {
                // None is the empty starting mask here. With connections present but every
                // channel closed or aborted, it stays the result.
                useCases = PanelUseCases.None;

                foreach (SapiLayer1.Channel channel in this.activeChannels)
                {
                    PanelUseCases? channelUseCase = GetChannelUseCase(channel);

                    if (channelUseCase != null)
                    {
                        useCases |= (PanelUseCases)channelUseCase;
                    }

                    // All three use-case bits have been seen, so further channels cannot add
                    // anything.
                    if (useCases == (PanelUseCases.WithLogFiles | PanelUseCases.WhenOfflineParameterEditing | PanelUseCases.WhenOnline))
                    {
                        // No sense checking beyond this point.
                        break;
                    }
                }
            }

            return useCases;
        }

        /// <summary>
        /// The use case follows the state plus whether a log file exists. SessionStart maps to
        /// WhenOfflineParameterEditing or WithLogFiles. Closed and Abort give null and add nothing.
        /// Any other state maps to WhenOnline or WithLogFiles.
        /// </summary>
        private static PanelUseCases? GetChannelUseCase(SapiLayer1.Channel channel)
        {
            PanelUseCases? useCase = null;

            switch (channel.CommunicationsState)
            {
                case SapiLayer1.CommunicationsState.SessionStart:
                    useCase = channel.LogFile == null ? PanelUseCases.WhenOfflineParameterEditing : PanelUseCases.WithLogFiles;
                    break;

                case SapiLayer1.CommunicationsState.Closed:
                case SapiLayer1.CommunicationsState.Abort:
                    break;

                default:
                    useCase = channel.LogFile == null ? PanelUseCases.WhenOnline : PanelUseCases.WithLogFiles;
                    break;
            }

            return useCase;
        }

        private bool IsUseCaseValid(PanelUseCases useCase)
        {
            // A tab is valid when it shares at least one bit with the current use cases. For
            // example, a tab marked WhenOnline | WithLogFiles is invalid when only
            // WhenOfflineParameterEditing is current.
            return (useCase & this.currentUseCases) != PanelUseCases.None;
        }

        private void MarkTabsDirty()
        {
            Dictionary<string, PanelUseCases> devices = new Dictionary<string, PanelUseCases>();
            Dictionary<string, PanelUseCases> equipment = new Dictionary<string, PanelUseCases>();

            // Need to add preconditions fulfilled by defined devices and connected equipment
            // in order to permit display of tab.
            this.GetConnectedDevicesAndEquipment(devices, equipment);

            var validFilenames = from tab in this.tabs
                                 where this.TestDevicePreconditions(tab, devices, equipment)
                                 select tab.RealNamespaceName;

            // Verify location histories from valid filenames
            ViewHistory.GlobalInstance.ValidateLocations(this.panelId, validFilenames);

            // Refresh tabs.
            if (!this.tabsDirty)
            {
                this.tabsDirty = true;
                this.InvokeTabRefreshAsRequired();
            }
        }

        private void RefreshUseCases()
        {
            this.currentUseCases = this.DetermineCurrentUseCases();
            this.MarkTabsDirty();
        }

        private void InvokeTabRefreshAsRequired()
        {
            // BeginInvoke needs a window handle, hence the handle check. The refresh is queued and
            // runs later on the control's thread, not inside the caller.
            if (this.Active && this.tabsDirty && this.IsHandleCreated)
            {
                this.BeginInvoke(new RefreshDelegate(this.RefreshTabs));
            }
        }

        private void LicenseKeysChanged(object sender, EventArgs e)
        {
            this.MarkTabsDirty();
        }

        #endregion

        #region Loading/Compiling
        private void LoadPanels(string[] panelPaths)
        {
            // Register known commands only once.
            // GetGroupInformation throws for a group that isn't there (before the extensions were brought up to date).
            IComponentInformation extensions = ComponentInformationGroups.GlobalInstance.GroupIdentifiers.Contains("Extensions")
                ? ComponentInformationGroups.GlobalInstance.GetGroupInformation("Extensions") : null;

            // The extension commands are registered as a set. Testing for the first one keeps
            // later panel kinds from adding them again.
            if (extensions != null && !extensions.Command.Contains(PanelBase.exportPanelInfoCommand))
            {
                extensions.Command.Add(PanelBase.exportPanelInfoCommand);
                extensions.Command.Add(PanelBase.exportPanelQualifiersCommand);
                extensions.Command.Add(PanelBase.validatePanelQualifiersCommand);
                extensions.Command.Add(PanelBase.exportPanelLogicCommand);
            }

            // Register panels.
            IComponentInformation panelInformationForGroup = null;

            if (panelPaths.Length > 0)
            {
                // Each panel kind gets its own version group, for example "InstrumentPanels". The
                // group is created only when there is at least one panel file.
                string groupIdentifier = this.name + "Panels";

                if (!ComponentInformationGroups.GlobalInstance.GroupIdentifiers.Contains(groupIdentifier))
                {
                    ComponentInformationGroups.GlobalInstance.Add(groupIdentifier, string.Format(CultureInfo.CurrentCulture, InterfaceResources.Panels_VersionInfo_GroupNameFormat, ApplicationInformation.Version, this.name), new ComponentInformation(new List<EvroRia.Interfaces.ICommand> { PanelBase.exportPanelInfoCommand, PanelBase.exportPanelQualifiersCommand, PanelBase.validatePanelQualifiersCommand, PanelBase.exportPanelLogicCommand }.ToList()));
                }

                panelInformationForGroup = ComponentInformationGroups.GlobalInstance.GetGroupInformation(groupIdentifier);
            }

            StringBuilder paneSig = new StringBuilder();
            Dictionary<string, PanelFile> panelFiles = new Dictionary<string, PanelFile>();

            // Load and register each panel file.
            foreach (string panelPath in panelPaths)
            {
                try
                {
                    // Load panel to determine path for deserializing.
                    PanelFile panelFile = PanelFile.Deserialize(panelPath);

                    // Make sure the panel is visible in this specific application.
                    if (!ApplicationInformation.IsPanelVisible(
                        this.panelId,
                        panelFile.PanelName,
                        panelFile.MinProductAccessLevel))
                    {
                        continue;
                    }

                    panelFiles.Add(panelPath, panelFile);

                    // The version entry name is the panel name followed by its equipment list. For
                    // example, panel "Gauges" with equipment E1 and E2 gives "Gauges (E1,E2)".
                    paneSig.Append(panelFile.PanelName);

                    if (panelFile.SupportedEquipment.Count > 0)
                    {
                        paneSig.Append(" (");
                        for (int i = 0; i < panelFile.SupportedEquipment.Count; i++)
                        {
                            paneSig.Append(panelFile.SupportedEquipment[i]);
                            if (i < panelFile.SupportedEquipment.Count - 1)
                            {
                                paneSig.Append(',');
                            }
                        }

                        paneSig.Append(')');
                    }

                    panelInformationForGroup.Add(paneSig.ToString(), paneSig.ToString(), panelFile.FileVersion.ToString(CultureInfo.CurrentCulture), true);
                    // The builder is cleared so the next panel's signature starts empty.
                    paneSig.Length = 0;

                    // Concat filters
                    foreach (FilterTypes filter in panelFile.Filters.GetFilterTypeCollection())
                    {
                        // Filters are merged across all panels without duplicates, and Invalid is
                        // never kept.
                        if (!this.panelFilters.Contains(filter) && filter != FilterTypes.AlwaysVisible)
                        {
                            this.panelFilters.Add(filter);
                        }
                    }
                }
                catch (System.Runtime.Serialization.SerializationException exception)
                {
                    this.ReportLoadFailure(exception.Message);
                }
            }

            // Compilation runs only when the assembly is out of date. Loading always uses the same
            // set of visible panel files.
            if (!this.IsAssemblyUpToDate(panelFiles))
            {
                this.CompileAssembly(panelFiles);
            }

            this.LoadAssembly(panelFiles);
            // The exports that need loaded panels look again at what there is.
            exportPanelInfoCommand.RaiseCanExecuteChanged();
            exportPanelLogicCommand.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
