/*
 * Serves troubleshooting trees (ADF files) from a per-language folder. The first request parses
 * the folder's ADFs into mediators bucketed by task type and works out the equipment they cover; a
 * folder watcher drops that cache so the next request parses again. Fault lookups match a fault's
 * number, mode and ECU name against fault-task ADFs, while symptom requests filter symptom-task
 * ADFs by equipment and group them by symptom group id. The task started last is kept until it
 * finishes and feeds the HTML members, and an added command exports installed ADF names with
 * versions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.Interfaces;
using EvroRia.Security.Cryptography;
using EvroRia.Settings;
using EvroRia.Windows.Forms;
using SapiLayer1;
using FaultCodes = System.Collections.Generic.List<EvroRia.Adr.Mediator>;

[assembly: EvroRia.Reflection.TroubleshootingProvider(typeof(EvroRia.Adr.TroubleshootingProvider))]

namespace EvroRia.Adr
{
    /// <summary>
    /// Troubleshooting provider for Adr.
    /// </summary>
    public sealed class TroubleshootingProvider : UserControl, ITroubleshootingProvider, IProvideHtml
    {
        #region Constants and Fields

        private const string name = "Advanced Diagnostics";

        /// <summary>
        /// One shared read-only empty list, returned by GetCollections, so no help collections are
        /// offered.
        /// </summary>
        private static readonly IList<IHelpLibrary> EmptyHelpLibrary = new List<IHelpLibrary>().AsReadOnly();

        private IContainer components;

        private FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// Named, so any process opening a mutex called FileSystem shares it; it serializes
        /// loading, invalidation and name listing.
        /// </summary>
        private Mutex fileSystemLock;

        /// <summary>
        /// Set by StartTroubleshooting and cleared when that task raises Finish; null otherwise,
        /// and handed as is to PrintHelper.
        /// </summary>
        private Mediator currentTask;

        /// <summary>
        /// Mediators per task type; null before the first load and again after each folder change,
        /// which makes the next access reload.
        /// </summary>
        private Dictionary<TroubleshootingTask, FaultCodes> theAdfs;
        /// <summary>
        /// Decrypted file names with an .adf extension, filled on a read that finds the list empty.
        /// </summary>
        private IList<string> installedAdfNames;
        /// <summary>
        /// ADF version by decrypted file name, ignoring case; rebuilt by each load.
        /// </summary>
        private Dictionary<string, string> adfVersions;

        /// <summary>
        /// Equipment covered by the loaded ADFs; null whenever theAdfs is, so it is read only after
        /// EnsureAdfsLoaded.
        /// </summary>
        private IEnumerable<EquipmentType> supportedEquipment;

        #endregion Constants and Fields

        #region Lifetime

        /// <summary>
        /// Construct troubleshooting provider.
        /// </summary>
        /// <param name="language">The current language.</param>
        public TroubleshootingProvider(CultureInfo language)
        {
            Language = language;

            InitializeComponent();

            // Created without initial ownership; each WaitOne below is paired with a ReleaseMutex.
            fileSystemLock = new Mutex(false, "FileSystem");
            installedAdfNames = new List<string>();

            // Every name raises events, because an encrypted tree's name shows its .adf extension
            // only after decryption. The events arrive on a worker thread, which is why the
            // handler takes the same mutex as the loaders.
            // A language without trees gets an empty folder to watch.
            Directory.CreateDirectory(Directories.TroubleshootingTrees(Language));
            fileSystemWatcher = new FileSystemWatcher(Directories.TroubleshootingTrees(Language));
            fileSystemWatcher.Changed += OnTreesDirectoryChanged;
            fileSystemWatcher.Created += OnTreesDirectoryChanged;
            fileSystemWatcher.Deleted += OnTreesDirectoryChanged;
            fileSystemWatcher.EnableRaisingEvents = true;

            // Each component information group with a non-null command collection gets an export
            // command bound to this provider.
            foreach (string groupIdentifier in ComponentInformationGroups.GlobalInstance.GroupIdentifiers)
            {
                IComponentInformation info = ComponentInformationGroups.GlobalInstance.GetGroupInformation(groupIdentifier);
                if (info.Command != null)
                    info.Command.Add(new ExportAdfInformationCommand(this));
            }
        }

        /// <summary>
        /// Dispose of the troubleshooting provider.
        /// </summary>
        /// <param name="disposing">True to dispose of managed and unmanaged resources, false to only dispose of unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // The watcher goes before the lock its handler takes.
                fileSystemWatcher.Dispose();
                // Set to null after disposal, so a second Dispose call skips it.
                if (fileSystemLock != null)
                {
                    fileSystemLock.Dispose();
                    fileSystemLock = null;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TroubleshootingProvider));
            SuspendLayout();
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            Name = "TroubleshootingProvider";
            ResumeLayout(false);
        }

        #endregion Lifetime

        #region Properties

        public CultureInfo Language { get; private set; }

        public TroubleshootingType Type
        {
            // Fixed; HasFaultCode also reports this value for any match.
            get { return TroubleshootingType.Dynamic; }
        }

        #endregion Properties

        #region Event Handlers

        private void OnTreesDirectoryChanged(object sender, FileSystemEventArgs e)
        {
            // Taking the loaders' lock means a load in progress finishes before its results are
            // dropped.
            fileSystemLock.WaitOne();
            if (theAdfs != null)
            {
                // The lists are emptied as well as the dictionary; read-only views and deferred
                // queries from GetRelevantAdfs refer to these lists, so they empty too.
                foreach (FaultCodes group in theAdfs.Values)
                    group.Clear();
                theAdfs.Clear();
                theAdfs = null;
            }
            // Only the parsed ADFs and equipment are dropped; installedAdfNames stays as it is,
            // and adfVersions is rebuilt on the next load.
            supportedEquipment = null;
            fileSystemLock.ReleaseMutex();
        }

        #endregion Event Handlers

        #region ITroubleshootingProvider Members

        string ITroubleshootingProvider.Name
        {
            get { return name; }
        }

        IEnumerable<EquipmentType> ITroubleshootingProvider.SupportedEquipment
        {
            get
            {
                // Loads on first use so the equipment list exists; an exception from loading
                // reaches the caller.
                EnsureAdfsLoaded();
                return supportedEquipment;
            }
        }

        ITroubleshootingTask ITroubleshootingProvider.GetFaultCode(FaultCode fault, EquipmentType equipmentType)
        {
            // An empty type is refused here; the private overload treats an empty sequence, not an
            // empty type, as every supported type.
            if (equipmentType == EquipmentType.Empty)
                throw new ArgumentException("Must provide an equipment type", "equipmentType");

            return GetFaultCode(fault, System.Linq.Enumerable.Repeat(equipmentType, 1));
        }

        private Mediator GetFaultCode(FaultCode fault, IEnumerable<EquipmentType> equipmentTypes)
        {
            FaultCodes faultCodes;
            // Reading TheAdfs loads if needed, which also sets supportedEquipment for the fallback
            // below; when troubleshooting is unavailable the check short-circuits and nothing
            // loads.
            if (!CanProvideTroubleshooting || !TheAdfs.TryGetValue(TroubleshootingTask.Fault, out faultCodes))
                return null;

            // An empty request means every equipment type the loaded ADFs cover.
            equipmentTypes = equipmentTypes.Any()
                ? equipmentTypes
                : supportedEquipment;

            if (fault != null)
            {
                string spn = fault.Number;
                string fmi = fault.Mode;
                string deviceName = fault.Channel.Ecu.Name;
                // First match in load order, which follows Directory.GetFiles: SPN must equal the
                // fault's Number, FMI its Mode, the device list must hold its channel's ECU name,
                // and SupportsEquipment must accept the requested types.
                return faultCodes
                    .FirstOrDefault(mediator => mediator.Parser.Spn == spn &&
                                                mediator.Parser.Fmi == fmi &&
                                                mediator.Parser.Devices.Contains(deviceName) &&
                                                mediator.SupportsEquipment(equipmentTypes));
            }
            else
            {
                // Without a fault, the first fault-task ADF that SupportsEquipment accepts is
                // returned.
                return faultCodes
                    .FirstOrDefault(mediator => mediator.SupportsEquipment(equipmentTypes));
            }
        }

        TroubleshootingType ITroubleshootingProvider.HasFaultCode(FaultCode fault, IEnumerable<EquipmentType> equipmentTypes)
        {
            // The lookup's null rules carry over, so being offline without AllowLog gives None.
            return GetFaultCode(fault, equipmentTypes) == null
                ? TroubleshootingType.None
                : TroubleshootingType.Dynamic;
        }

        bool ITroubleshootingProvider.HasGroups(TroubleshootingTask taskType, IEnumerable<EquipmentType> equipmentTypes)
        {
            // Enumeration stops at the first relevant ADF; the task check inside runs at once, so
            // Fault throws here.
            return GetRelevantAdfs(taskType, equipmentTypes).Any();
        }

        private static bool CanProvideTroubleshooting
        {
            // True when SapiManager reports online or the ADR setting AllowLog is on; the setting
            // defaults to false.
            get { return SapiManager.GlobalInstance.Online || SettingsManager.GlobalInstance.GetValue("AllowLog", "ADR", false); }
        }

        private IEnumerable<Mediator> GetRelevantAdfs(TroubleshootingTask task, IEnumerable<EquipmentType> equipmentTypes)
        {
            bool canProvide = false;

            // Only Symptom tasks are served; Fault throws NotSupportedException and any other
            // value ArgumentException, both before any load.
            switch (task)
            {
                case TroubleshootingTask.Fault:
                    throw new NotSupportedException("Fault grouping is currently not supported.");

                case TroubleshootingTask.Symptom:
                    canProvide = CanProvideTroubleshooting;
                    break;

                default:
                    throw new ArgumentException("Unknown enumeration value.", "task");
            }

            if (canProvide)
            {
                IEnumerable<Mediator> list = null;
                FaultCodes faultCodes;
                if (TheAdfs.TryGetValue(task, out faultCodes))
                {
                    // With no equipment requested, every ADF of the task comes back as a read-only
                    // view of the cached list.
                    if (!equipmentTypes.Any())
                    {
                        list = faultCodes.AsReadOnly();
                    }
                    else
                    {
                        // Deferred query that runs when enumerated: each pair of ADF and listed
                        // equipment name is joined by name to the requested types, then kept when
                        // the type's family device names share an entry with the ADF's devices.
                        // Example: an ADF listing equipment A and device D, with requested type A
                        // whose family has devices D and E, intersects to D and is kept. An ADF
                        // matched through more than one pair appears once per pair.
                        list = faultCodes
                            // Find all Adfs with the same equipment as the requested equipment.
                            .SelectMany(mediator => mediator.Parser.Equipment, (mediator, equipment) => new { mediator, equipment })
                            .Join(
                                equipmentTypes,
                                c => c.equipment,
                                equipmentType => equipmentType.Name,
                                (c, equipmentType) => new { c, equipmentType })
                            // Find all Adfs whose devices are supported by the family of the requested equipment.
                            .Select(cf =>
                                new
                                {
                                    cf,
                                    devices = ElectronicsFamily.GetDeviceNames(cf.equipmentType.Family)
                                        .Intersect(cf.c.mediator.Parser.Devices)
                                })
                            .Where(cm => cm.devices.Any())
                            .Select(cf => cf.cf.c.mediator);
                    }
                    return list;
                }
            }
            // Unavailable troubleshooting or no ADFs of this task type both give an empty
            // sequence.
            return Enumerable.Empty<Mediator>();
        }

        IEnumerable<ITroubleshootingGroup> ITroubleshootingProvider.GetGroups(TroubleshootingTask taskType, EquipmentType equipmentType)
        {
            if (equipmentType == EquipmentType.Empty)
                throw new ArgumentException("Must provide an equipment type", "equipmentType");

            // A one-element sequence, so the equipment filter in GetRelevantAdfs applies.
            IEnumerable<Mediator> relevantAdfFiles = GetRelevantAdfs(taskType, Enumerable.Repeat(equipmentType, 1));

            // Each symptom group id becomes one group, in order of first appearance; ToList runs
            // the deferred query once, and each group copies its tasks, so later cache clearing
            // leaves the result unchanged.
            return relevantAdfFiles // Group all Adfs requested by symptom group (id).
                .GroupBy(mediator => mediator.Parser.SymptomGroupId)
                .Select(symptomGroup => new TroubleshootingGroup(symptomGroup, taskType))
                .ToList()
                .AsReadOnly();
        }

        IList<IHelpLibrary> ITroubleshootingProvider.GetCollections()
        {
            return EmptyHelpLibrary;
        }

        void ITroubleshootingProvider.StartTroubleshooting(ITroubleshootingTask task, EquipmentType equipmentType, ITroubleshootingControls controls)
        {
            if (task == null)
                throw new ArgumentNullException("task", "A task must be specified");

            if (controls == null)
                throw new ArgumentNullException("controls", "A valid instance of controls must be specified");

            // Only tasks whose Provider is this very instance are accepted.
            if (!ReferenceEquals(task.Provider, this))
                throw new ArgumentException("The task being invoked is not managed by this provider", "task");

            if (task.InProgress)
                throw new ArgumentException("The task is already in progress", "task");

            // Held until Finish fires; a later start replaces it.
            currentTask = (Mediator)task;
            // Subscribed before starting, so a task that finishes during StartTroubleshooting
            // still clears currentTask.
            currentTask.Finish += OnCurrentTaskFinish;

            currentTask.StartTroubleshooting(equipmentType, controls);
        }

        private void OnCurrentTaskFinish(object sender, TroubleshootingTaskFinishEventArgs e)
        {
            // Unsubscribing makes the handler run once per start; dropping the task makes the HTML
            // members receive null.
            currentTask.Finish -= OnCurrentTaskFinish;
            currentTask = null;
        }

        #endregion

        #region Methods

        private Dictionary<TroubleshootingTask, FaultCodes> TheAdfs
        {
            get
            {
                // Loads on demand before handing out the cache.
                EnsureAdfsLoaded();
                return theAdfs;
            }
        }

        private IEnumerable<string> InstalledAdfNames
        {
            get
            {
                // The folder is listed on a read that finds the list empty, so a folder without
                // ADFs is listed again on every read.
                GetAdfNames();
                return installedAdfNames;
            }
        }

        private void EnsureAdfsLoaded()
        {
            fileSystemLock.WaitOne();
            try
            {
                // Null means never loaded or cleared by the watcher.
                if (theAdfs == null)
                    LoadAdfFiles();
            }
            catch
            {
                // A load that fails is not kept, so the next call loads again.
                theAdfs = null;
                throw;
            }
            finally
            {
                fileSystemLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// The version of an installed ADF, by its file name; empty for one that does not parse.
        /// </summary>
        private string GetAdfVersion(string adfName)
        {
            // The first call may parse the whole folder, here possibly from the export worker
            // thread.
            EnsureAdfsLoaded();
            string version;
            return adfVersions.TryGetValue(adfName, out version) ? version : string.Empty;
        }

        private void GetAdfNames()
        {
            fileSystemLock.WaitOne();
            try
            {
                if (!installedAdfNames.Any())
                {
                    // Names are decrypted before the extension check and cut to the file name, the
                    // same form adfVersions uses as keys.
                    string[] files = Directory.GetFiles(Directories.TroubleshootingTrees(Language));
                    foreach (string encryptedFile in files)
                    {
                        string file = FileEncryptionProvider.DecryptFileName(encryptedFile);
                        if (IsAdf(file))
                            installedAdfNames.Add(Path.GetFileName(file));
                    }
                }
            }
            finally
            {
                fileSystemLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Runs under fileSystemLock, called from EnsureAdfsLoaded. Files whose names fail to
        /// decrypt are skipped, and files that are not ADFs yield no stream. Files that do not parse
        /// as ADFs are left out.
        /// </summary>
        private void LoadAdfFiles()
        {
            // Assigned before the loop, so a failure that escapes the per-file catches leaves a
            // partial dictionary, which EnsureAdfsLoaded resets.
            theAdfs = new Dictionary<TroubleshootingTask, FaultCodes>();
            adfVersions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // The Union calls below stay deferred until ToList at the end, which evaluates them
            // once and drops duplicate equipment types.
            IEnumerable<EquipmentType> equipmentTypes = Enumerable.Empty<EquipmentType>();

            string[] files = Directory.GetFiles(Directories.TroubleshootingTrees(Language));

            foreach (string file in files)
            {
                try
                {
                    // Null means LoadAdf gave no stream for this file; the stream is disposed when
                    // the iteration ends.
                    using (System.IO.Stream stream = LoadAdf(file))
                    {
                        if (stream != null)
                        {
                            var mediator = new Mediator(new Parser(stream), this);
                            // The task type of the parsed file picks the bucket; buckets are
                            // created on first use.
                            TroubleshootingTask taskType = ((ITroubleshootingTask)mediator).Task;

                            FaultCodes faultCodes;
                            if (!theAdfs.TryGetValue(taskType, out faultCodes))
                            {
                                faultCodes = new FaultCodes();
                                theAdfs[taskType] = faultCodes;
                            }

                            faultCodes.Add(mediator);
                            // Keyed by decrypted file name, so two files with the same decrypted
                            // name keep the later version.
                            adfVersions[Path.GetFileName(FileEncryptionProvider.DecryptFileName(file))] = mediator.AdfVersion;

                            // Supported equipment comes from families found both in the ADF's
                            // devices and in its listed equipment, and every equipment type of
                            // such a family is added. Example: devices in family F, listed
                            // equipment in families F and G, shared F, so all of F's equipment is
                            // added.
                            IEnumerable<ElectronicsFamily> devices = ElectronicsFamily.InDevices(mediator.Parser.Devices);
                            IEnumerable<ElectronicsFamily> equipment = mediator.Parser.Equipment.SelectMany(equipmentType => ElectronicsFamily.FromEquipment(equipmentType));
                            IEnumerable<ElectronicsFamily> shared = devices.Intersect(equipment);
                            IEnumerable<EquipmentType> familyEquipment = shared.SelectMany(family => ElectronicsFamily.GetEquipment(family));
                            equipmentTypes = equipmentTypes.Union(familyEquipment);
                        }
                    }
                }
                catch (BadFileNameException) { }
                catch (System.Xml.XmlException) { }
                catch (InvalidAdfException) { }
            }

            supportedEquipment = equipmentTypes.ToList().AsReadOnly();
        }

        /// <summary>
        /// An encrypted ADF is decrypted whole into memory; a file whose decrypted name is not .adf
        /// but whose own name is gets opened from disk. Anything else, or a BadFileNameException
        /// while decrypting, gives null.
        /// </summary>
        private static Stream LoadAdf(string file)
        {
            try
            {
                if (IsAdf(FileEncryptionProvider.DecryptFileName(file)))
                    return new MemoryStream(FileEncryptionProvider.ReadEncryptedFile(file, true));
                else if (IsAdf(file))
                    return File.OpenRead(file);
            }
            catch (BadFileNameException) { }
            return null;
        }

        private static bool IsAdf(string path)
        {
            // Only the extension is compared, ignoring case, so .ADF counts too.
            return string.Equals(Path.GetExtension(path), ".adf", StringComparison.OrdinalIgnoreCase);
        }

        #endregion Methods

        #region ExportAdfInformationCommand Class

        private sealed class ExportAdfInformationCommand : Command
        {
            /// <summary>
            /// Static, so it holds the provider from the most recent constructor call; the static
            /// callbacks given to the base read it.
            /// </summary>
            private static TroubleshootingProvider provider;

            public ExportAdfInformationCommand(TroubleshootingProvider provider)
                : base(Properties.Resources.CommandName_ExportAdfInfo, ExportAdfInformation, CanExportAdfInformation)
            {
                ExportAdfInformationCommand.provider = provider;
            }

            private static bool CanExportAdfInformation()
            {
                // The command is enabled when the trees folder holds at least one ADF name.
                return provider.InstalledAdfNames.Any();
            }

            private static void ExportAdfInformation()
            {
                // The dialog proposes AdfInfo.txt, asks before overwriting and is disposed after
                // use.
                using (var dialog = new SaveFileDialog()
                {
                    DefaultExt = ".txt",
                    FileName = "AdfInfo.txt",
                    Filter = Properties.Resources.SaveFileDialog_Filter_ExportAdfInfo,
                    AddExtension = true,
                    SupportMultiDottedExtensions = true,
                    Title = Properties.Resources.DialogTitle_SelectExportDestination,
                    ValidateNames = true,
                    AutoUpgradeEnabled = true,
                    OverwritePrompt = true
                })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen path goes to the form as the worker argument, which
                        // DoWorkAction reads from args.Argument.
                        var form = new LongOperationForm(Properties.Resources.CommandName_ExportAdfInfo, DoWorkAction, dialog.FileName, false);
                        form.ShowDialog();
                    }
                }
            }

            private static void DoWorkAction(BackgroundWorker worker, DoWorkEventArgs args)
            {
                // StreamWriter with only a path replaces any existing file.
                using (var writer = new StreamWriter(args.Argument.ToString()))
                {
                    writer.WriteLine(
                        Properties.Resources.AdfInfo_FormatProductNameVersion,
                        ApplicationInformation.ProductName,
                        ApplicationInformation.Version.ToString());
                    writer.WriteLine(Properties.Resources.AdfInfo_Separator);
                    writer.WriteLine(Properties.Resources.AdfInfo_ListOfAdfFilesInstalled);

                    int step = 1;
                    foreach (string adf in provider.InstalledAdfNames)
                    {
                        // Percent from a 1-based counter with integer division: with three ADFs it
                        // reports 33, 66, then 100. Count enumerates the list again on each step.
                        worker.ReportProgress(100 * step++ / provider.InstalledAdfNames.Count(), Properties.Resources.Message_WritingInstalledAdfInformation);
                        writer.WriteLine(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.AdfInfo_FileNameDisplayFormat,
                                adf,
                                provider.GetAdfVersion(adf)));
                    }

                    // With no ADFs the loop writes nothing, so a notice takes its place.
                    if (!provider.InstalledAdfNames.Any())
                        writer.WriteLine(Properties.Resources.AdfInfo_NoAdfsFound);

                    writer.WriteLine(Properties.Resources.AdfInfo_Separator);
                }
            }
        }

        #endregion ExportAdfInformationCommand Class

        #region TroubleshootingGroup Class

        private class TroubleshootingGroup : ITroubleshootingGroup
        {
            private readonly IList<ITroubleshootingTask> tasks;
            private readonly TroubleshootingTask taskType;
            private readonly string groupID;
            private readonly string groupTitle;

            public TroubleshootingGroup(IGrouping<string, Mediator> tasks, TroubleshootingTask taskType)
            {
                // Tasks are copied into a read-only list, and GroupBy never yields an empty
                // grouping, so First always finds a member.
                this.tasks = tasks.Cast<ITroubleshootingTask>().ToList().AsReadOnly();
                this.taskType = taskType;
                groupID = tasks.First().Parser.SymptomGroupId;
                // The title comes from the first member alone; the titles of other members are not
                // read.
                groupTitle = tasks.First().Parser.SymptomGroupTitle;
            }

            #region ITroubleshootingGroup Members

            public string Identifier
            {
                get { return groupID; }
            }

            public string Name
            {
                get { return groupTitle; }
            }

            public TroubleshootingTask GroupType
            {
                get { return taskType; }
            }

            public IList<ITroubleshootingTask> GetTasks()
            {
                return tasks;
            }

            public bool HasTasks
            {
                // Reports false whatever the task list holds.
                get { return false; }
            }

            #endregion ITroubleshootingGroup Members
        }

        #endregion TroubleshootingGroup Class

        #region IProvideHtml Members

        bool IProvideHtml.CanProvideHtml
        {
            // currentTask is null when no task is running; PrintHelper receives it as is.
            get { return PrintHelper.CanProvideHtml(currentTask); }
        }

        string IProvideHtml.ToHtml()
        {
            return PrintHelper.ToHtml(currentTask);
        }

        string IProvideHtml.StyleSheet
        {
            get { return PrintHelper.StyleSheet(currentTask); }
        }

        #endregion
    }
}
