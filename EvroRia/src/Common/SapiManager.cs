using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using EvroRia.Common.Status;
using EvroRia.Settings;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// The program's gateway to the diagnostics runtime (SapiLayer1). It holds the runtime, opens and
    /// closes connections, records every session into a log file under Directories.LogFiles, and
    /// plays log files back: while a log file is open, the channel collections are the log's and
    /// Online is false.
    /// </summary>
    public sealed class SapiManager : IDisposable
    {
        #region Constants

        // The ECU information the static helpers read.
        private const string VehicleIdentificationNumberQualifier = "CO_VIN";
        private const string EngineSerialNumberQualifier = "CO_ESN";
        private const string HardwarePartNumberQualifier = "CO_HardwarePartNumber";
        private const string SoftwarePartNumberQualifier = "CO_SoftwarePartNumber";
        private const string DataSetPartNumberQualifier = "CO_DataSetPartNumber";
        private const string SoftwareVersionQualifier = "CO_SoftwareVersion";

        /// <summary>
        /// Names a log file after its vehicle: "(VIN) month-day-year HHMM.SS", as
        /// LogFileSessionInfo reads them back.
        /// </summary>
        private static readonly Regex parseVin = new Regex(@"\((?<vin>\w{6,17})\)", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        #endregion

        #region Fields

        private static readonly object instanceLock = new object();
        private static SapiManager globalInstance;

        private readonly AccessLevelInformation accessLevelInformation = new AccessLevelInformation();
        private readonly LogFileInformation currentLogFileInformation = new LogFileInformation();
        private readonly EcuManagerInformation ecuManager;
        private readonly Dictionary<Channel, bool> autoRead = new Dictionary<Channel, bool>();
        private Sapi sapi;
        private string logFilePath;
        private int? accessLevelFilter;
        private int readAccessLevel;
        private int writeAccessLevel;
        private ListByType listBy;
        private bool monitorByteMessages;

        #endregion

        #region Construction and Destruction

        private SapiManager()
        {
            ecuManager = new EcuManagerInformation(this);
            InitializeSapi();
        }

        /// <summary>
        /// Created on first use; after Dispose the next use creates a new one.
        /// </summary>
        public static SapiManager GlobalInstance
        {
            get
            {
                lock (instanceLock)
                {
                    if (globalInstance == null)
                    {
                        globalInstance = new SapiManager();
                    }

                    return globalInstance;
                }
            }
        }

        /// <summary>
        /// Ends the recording, closes every connection and log file and leaves the runtime.
        /// </summary>
        public void Dispose()
        {
            if (sapi != null)
            {
                DetachSapi();
                sapi.Exit();
                sapi = null;
            }

            lock (instanceLock)
            {
                if (globalInstance == this)
                {
                    globalInstance = null;
                }
            }
        }

        private void InitializeSapi()
        {
            try
            {
                sapi = Sapi.GetSapi();
                sapi.Channels.ConnectCompleteEvent += OnConnectCompleteEvent;
                sapi.Channels.DisconnectCompleteEvent += OnDisconnectCompleteEvent;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException || e is DataException || e is FormatException)
            {
                // Sapi stays null; the File Converter refuses to start then.
                sapi = null;
                StatusLog.Add(new StatusMessage("S-API could not be initialized: " + e.Message, StatusMessageType.Error, this));
            }

            OnEvent(SapiInitializationCompleted);
        }

        private void DetachSapi()
        {
            sapi.Channels.ConnectCompleteEvent -= OnConnectCompleteEvent;
            sapi.Channels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
        }

        #endregion

        #region Events

        /// <summary>Raised when the channel collections are replaced (a log file opened, S-API reset).</summary>
        public event EventHandler ActiveChannelsChanged;

        /// <summary>Raised when a channel connects or disconnects.</summary>
        public event EventHandler ActiveChannelsListChanged;

        public event EventHandler AccessLevelFilterChanged;

        public event EventHandler ListByChanged;

        public event EventHandler SapiInitializationCompleted;

        public event EventHandler SapiResetCompleted;

        /// <summary>Raised when a channel has connected, before it reads the ECU's information and faults.</summary>
        public event EventHandler<ChannelInitializingEventArgs> ChannelInitializingEvent;

        /// <summary>Raised when a channel connects or disconnects, with the category of its equipment.</summary>
        public event EventHandler<EquipmentTypeChangedEventArgs> EquipmentTypeChanged;

        #endregion

        #region Properties

        /// <summary>The runtime; null when it could not be initialized.</summary>
        public Sapi Sapi
        {
            get { return sapi; }
        }

        /// <summary>True while no log file is open: the channels are the live ones.</summary>
        public bool Online
        {
            get { return !LogFileIsOpen; }
        }

        public bool LogFileIsOpen
        {
            get { return CurrentLogFile != null; }
        }

        /// <summary>True when there is nothing to show but descriptions: no log file open and no channel online.</summary>
        public bool DesignMode
        {
            get { return sapi != null && !LogFileIsOpen && !sapi.Channels.Any(c => c.Online); }
        }

        /// <summary>The live channels, or the log file's channels connected at its playback position.</summary>
        public ChannelBaseCollection ActiveChannels
        {
            get { return Online ? (sapi == null ? null : sapi.Channels) : CurrentLogFile.Channels; }
        }

        /// <summary>The live channels, or every channel of the open log file.</summary>
        public ChannelBaseCollection AllActiveChannels
        {
            get { return Online ? (sapi == null ? null : sapi.Channels) : CurrentLogFile.AllChannels; }
        }

        /// <summary>The open log file's channels at its playback position (their LogFile is the log file); null when none is open.</summary>
        public ChannelBaseCollection LogFileChannels
        {
            get { return LogFileIsOpen ? CurrentLogFile.Channels : null; }
        }

        public ChannelBaseCollection LogFileAllChannels
        {
            get { return LogFileIsOpen ? CurrentLogFile.AllChannels : null; }
        }

        /// <summary>The open log file's labels, or those of the running recording.</summary>
        public LabelCollection Labels
        {
            get { return LogFileIsOpen ? CurrentLogFile.Labels : (sapi == null ? null : sapi.LogFiles.LoggedLabels); }
        }

        /// <summary>Byte messages are shown in the trace log only while set (the runtime here sends none).</summary>
        public bool MonitorByteMessages
        {
            set { monitorByteMessages = value; }
        }

        /// <summary>When set, only instruments up to this access level are shown.</summary>
        public int? AccessLevelFilter
        {
            get
            {
                return accessLevelFilter;
            }

            set
            {
                if (accessLevelFilter != value)
                {
                    accessLevelFilter = value;
                    OnEvent(AccessLevelFilterChanged);
                }
            }
        }

        public int ReadAccessLevel
        {
            get { return readAccessLevel; }
        }

        public int WriteAccessLevel
        {
            get { return writeAccessLevel; }
        }

        public AccessLevelInformation AccessLevelInformation
        {
            get { return accessLevelInformation; }
        }

        public LogFileInformation CurrentLogFileInformation
        {
            get { return currentLogFileInformation; }
        }

        public EcuManagerInformation EcuManager
        {
            get { return ecuManager; }
        }

        /// <summary>How instruments are listed: by unit or by message.</summary>
        public ListByType ListBy
        {
            get
            {
                return listBy;
            }

            set
            {
                if (listBy != value)
                {
                    listBy = value;
                    OnEvent(ListByChanged);
                }
            }
        }

        /// <summary>The registration key kept in the settings (Client group), or null.</summary>
        public string RegistrationKey
        {
            get
            {
                StringSetting key = SettingsManager.GlobalInstance.GetValue<StringSetting>(Settings.ClientSettings.RegistrationKey, Settings.ClientSettings.GroupName, null);
                return key == null ? null : key.Value;
            }
        }

        /// <summary>Identifies this tool to the servers: the computer id.</summary>
        public string ToolId
        {
            get { return ApplicationInformation.ComputerId; }
        }

        /// <summary>A regular expression whose group "vin" takes the VIN out of a log file name.</summary>
        public static Regex ParseVin
        {
            get { return parseVin; }
        }

        /// <summary>The log file opened last and not closed yet.</summary>
        private LogFile CurrentLogFile
        {
            get { return sapi == null ? null : sapi.LogFiles.LastOrDefault(); }
        }

        #endregion

        #region Connections

        /// <summary>
        /// Reads a log file and opens it for playback: until it is closed, the channel collections
        /// are the log's. A malformed file throws XmlException, DataException or FormatException;
        /// one that can't be read, IOException or UnauthorizedAccessException.
        /// </summary>
        public LogFile LoadLogFile(string path)
        {
            if (sapi == null)
            {
                throw new InvalidOperationException("S-API is not initialized.");
            }

            LogFile logFile = sapi.LogFiles.Load(path);
            logFilePath = path;
            OnEvent(ActiveChannelsChanged);
            return logFile;
        }

        /// <summary>A channel on the description of the variant, not talking to the ECU; null without S-API.</summary>
        public Channel OpenOfflineConnection(DiagnosisVariant variant)
        {
            return sapi == null ? null : sapi.Channels.OpenOffline(variant);
        }

        /// <summary>Offline channels on each of the ECU's current diagnosis variants.</summary>
        public IEnumerable<Channel> OpenCurrentVariantConnections(string ecuName)
        {
            return GetCurrentDiagnosisVariants(ecuName).Values.Distinct().Select(OpenOfflineConnection).Where(c => c != null).ToList();
        }

        public void CloseConnection(Channel channel)
        {
            channel.Dispose();
        }

        public void CloseAllConnections()
        {
            if (sapi != null)
            {
                foreach (Channel channel in sapi.Channels)
                {
                    channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Connects to every ECU of the vehicle that has no live channel yet, in order of priority;
        /// ECUs that do not answer are left. Nothing while a log file is open.
        /// </summary>
        public void RefreshAutoConnect()
        {
            if (sapi == null || LogFileIsOpen)
            {
                return;
            }

            foreach (Ecu ecu in sapi.Ecus.OrderBy(e => e.Priority).Where(e => !sapi.Channels.Any(c => c.Ecu == e)).ToList())
            {
                sapi.Channels.Connect(ecu);
            }
        }

        /// <summary>Closes everything and starts the runtime again (e.g. after new description files).</summary>
        public void ResetSapi()
        {
            if (sapi != null)
            {
                DetachSapi();
                sapi.Exit();
                sapi = null;
            }

            InitializeSapi();
            OnEvent(ActiveChannelsChanged);
            OnEvent(SapiResetCompleted);
        }

        /// <summary>Writes the part of the open log file between from and to as a log file beside the others.</summary>
        public void ExtractPartialLog(DateTime from, DateTime to)
        {
            LogFile logFile = CurrentLogFile;
            if (logFile == null)
            {
                throw new InvalidOperationException("No log file is open.");
            }

            string name = string.Format(CultureInfo.InvariantCulture, "{0} {1:HHmm}.{1:ss}-{2:HHmm}.{2:ss}{3}",
                Path.GetFileNameWithoutExtension(logFilePath), from, to, Directories.LogExtension);
            logFile.Extract(Path.Combine(Directories.LogFiles, name), from, to);
        }

        public void UpdateAccessLevels(int read, int write)
        {
            readAccessLevel = read;
            writeAccessLevel = write;
        }

        private void OnConnectCompleteEvent(object sender, ResultEventArgs e)
        {
            Channel channel = sender as Channel;
            if (channel == null || !e.Succeeded)
            {
                return;
            }

            ChannelInitializingEventArgs initializing = new ChannelInitializingEventArgs(channel, true);
            if (ChannelInitializingEvent != null)
            {
                ChannelInitializingEvent(this, initializing);
            }

            lock (autoRead)
            {
                autoRead[channel] = initializing.AutoRead;
            }

            channel.InitCompleteEvent += OnChannelInitCompleteEvent;
            OnEvent(ActiveChannelsListChanged);
            OnEquipmentTypeChanged(channel);
        }

        /// <summary>
        /// Starts the recording with the first initialized channel (named after the vehicle's VIN)
        /// and reads the channel's parameters when asked to.
        /// </summary>
        private void OnChannelInitCompleteEvent(object sender, EventArgs e)
        {
            Channel channel = (Channel)sender;
            channel.InitCompleteEvent -= OnChannelInitCompleteEvent;
            if (sapi != null && !sapi.LogFiles.Logging)
            {
                string vin = sapi.Channels.Select(GetVehicleIdentificationNumber).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "Unknown";
                DateTime now = DateTime.Now;
                string path = Path.Combine(Directories.LogFiles, string.Format(CultureInfo.InvariantCulture, "({0}) {1:M-d-yyyy} {1:HHmm}.{1:ss}{2}", vin, now, Directories.LogExtension));
                sapi.LogFiles.StartLog(path);
                currentLogFileInformation.LogFilePath = path;
            }

            bool read;
            lock (autoRead)
            {
                autoRead.TryGetValue(channel, out read);
                autoRead.Remove(channel);
            }

            if (read && channel.Parameters.Count > 0)
            {
                try
                {
                    channel.Parameters.Read(true);
                }
                catch (CaesarException exception)
                {
                    StatusLog.Add(new StatusMessage(channel.Ecu.Name + ": " + exception.Message, StatusMessageType.Warning, this));
                }
            }
        }

        /// <summary>Ends the recording when the last live channel has gone.</summary>
        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            if (sapi != null && !sapi.Channels.Any(c => c.Online))
            {
                sapi.LogFiles.StopLog();
            }

            OnEvent(ActiveChannelsListChanged);
            Channel channel = sender as Channel;
            if (channel != null)
            {
                OnEquipmentTypeChanged(channel);
            }
        }

        private void OnEquipmentTypeChanged(Channel channel)
        {
            if (EquipmentTypeChanged != null)
            {
                string category = channel.Ecu.Properties["Category"];
                EquipmentTypeChanged(this, new EquipmentTypeChangedEventArgs(string.IsNullOrWhiteSpace(category) ? "Other" : category));
            }
        }

        private void OnEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Static helpers

        /// <summary>The channel's VIN, or null when its ECU reports none.</summary>
        public static string GetVehicleIdentificationNumber(Channel channel)
        {
            return GetEcuInfoValue(channel, VehicleIdentificationNumberQualifier);
        }

        public static string GetEngineSerialNumber(Channel channel)
        {
            return GetEcuInfoValue(channel, EngineSerialNumberQualifier);
        }

        public static string GetHardwarePartNumber(Channel channel)
        {
            return GetEcuInfoValue(channel, HardwarePartNumberQualifier);
        }

        public static string GetSoftwarePartNumber(Channel channel)
        {
            return GetEcuInfoValue(channel, SoftwarePartNumberQualifier);
        }

        public static string GetDataSetPartNumber(Channel channel)
        {
            return GetEcuInfoValue(channel, DataSetPartNumberQualifier);
        }

        public static string GetSoftwareVersion(Channel channel)
        {
            return GetEcuInfoValue(channel, SoftwareVersionQualifier);
        }

        /// <summary>
        /// The ECU's current diagnosis variants by name: the variant of its connected (or logged)
        /// channel, otherwise its valid variants.
        /// </summary>
        public static IDictionary<string, DiagnosisVariant> GetCurrentDiagnosisVariants(Ecu ecu)
        {
            Dictionary<string, DiagnosisVariant> variants = new Dictionary<string, DiagnosisVariant>();
            ChannelBaseCollection channels = GlobalInstance.AllActiveChannels;
            Channel channel = channels == null ? null : channels.FirstOrDefault(c => c.Ecu == ecu);
            if (channel != null)
            {
                variants[channel.DiagnosisVariant.Name] = channel.DiagnosisVariant;
            }
            else
            {
                foreach (DiagnosisVariant variant in ecu.GetValidDiagnosisVariants())
                {
                    variants[variant.Name] = variant;
                }
            }

            return variants;
        }

        /// <summary>As GetCurrentDiagnosisVariants(Ecu); empty for an ECU the runtime does not know.</summary>
        public static IDictionary<string, DiagnosisVariant> GetCurrentDiagnosisVariants(string ecuName)
        {
            Ecu ecu = GlobalInstance.Sapi == null ? null : GlobalInstance.Sapi.Ecus[ecuName];
            return ecu == null ? new Dictionary<string, DiagnosisVariant>() : GetCurrentDiagnosisVariants(ecu);
        }

        /// <summary>A fault asks for action while it is active.</summary>
        public static bool IsFaultActionable(FaultCodeIncident incident)
        {
            return incident != null && incident.Active == ActiveStatus.Active;
        }

        /// <summary>UDS ECUs report pending faults (and the other OBD status bits).</summary>
        public static bool SupportsPendingFaults(Channel channel)
        {
            return channel != null && channel.Ecu.ProtocolName == "UDS";
        }

        /// <summary>Single codes can be cleared on ECUs with a description; roll-call ECUs clear all at once.</summary>
        public static bool SupportsClearingSingleFaults(Channel channel)
        {
            return channel != null && !channel.IsRollCall;
        }

        /// <summary>ECUs with part-numbered codings are parameterized by part number.</summary>
        public static bool IsParameterizationByPartNumberUI(Channel channel)
        {
            return channel != null && channel.CodingParameterGroups.Any();
        }

        /// <summary>Environment data without a name or a value is not shown.</summary>
        public static bool IsHiddenEnvironmentData(EnvironmentData environmentData)
        {
            return string.IsNullOrEmpty(environmentData.Name) || environmentData.Value == null;
        }

        /// <summary>Confirmed: stored with the MIL on; previously confirmed: stored with the MIL off.</summary>
        public static TriState GetFaultCodeConfirmedStatus(MilStatus mil, StoredStatus stored)
        {
            if (stored != StoredStatus.Stored)
            {
                return TriState.NotSet;
            }

            return mil == MilStatus.MilOn ? TriState.Set : TriState.PreviouslySet;
        }

        /// <summary>Active; previously active: not active but failed since the last clear.</summary>
        public static TriState GetFaultCodeActiveStatus(ActiveStatus active, TestFailedSinceLastClearStatus testFailedSinceLastClear)
        {
            if (active == ActiveStatus.Active)
            {
                return TriState.Set;
            }

            return testFailedSinceLastClear == TestFailedSinceLastClearStatus.TestFailedSinceLastClear ? TriState.PreviouslySet : TriState.NotSet;
        }

        private static string GetEcuInfoValue(Channel channel, string qualifier)
        {
            EcuInfo info = channel == null ? null : channel.EcuInfos[qualifier];
            return info == null || string.IsNullOrEmpty(info.Value) ? null : info.Value;
        }

        #endregion

        #region Nested Types

        /// <summary>The ECUs the runtime knows.</summary>
        public sealed class EcuManagerInformation
        {
            private readonly SapiManager manager;

            internal EcuManagerInformation(SapiManager manager)
            {
                this.manager = manager;
            }

            public IEnumerable<Ecu> GetEcuCollection()
            {
                return manager.Sapi == null ? Enumerable.Empty<Ecu>() : manager.Sapi.Ecus;
            }
        }

        #endregion
    }
}
