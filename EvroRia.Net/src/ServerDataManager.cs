/*
 * Holds the data a diagnostic tool gets from its server and the files it sends back, all in one
 * process-wide instance. Load reads firmware, unit, compatibility, request and tool-license files
 * from disk. UnpackResponseZip later merges a server response archive into the same fields,
 * rewrites those files, installs description, coding and flash files, and raises DataUpdated. The
 * Create*File methods build XML request and upload payloads from that state, and GetUploadUnits
 * gathers pending files by engine and vehicle identity. SapiManager channel events keep a list of
 * channels barred from parameter editing, which is recomputed after channel init, after disconnect
 * and after each unpack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.CrashHandling;
using EvroRia.Interfaces;
using EvroRia.Net.Properties;
using EvroRia.Settings;
using EvroRia.Security.Cryptography;

using SapiLayer1;

namespace EvroRia.Net
{
    /// <summary>
    /// Several members read firmwareInformation, unitInformation and userRequestedUploads without
    /// null checks. These fields stay null until Load runs, so call Load before lookups, request
    /// builders or upload gathering.
    /// </summary>
    public class ServerDataManager
    {
        #region Construction

        /// <summary>
        /// Runs once, from the static field initializer, so SapiManager.GlobalInstance must already
        /// be usable when this type is first touched. ChannelInitializingEvent hooks each new
        /// channel's init completion. ActiveChannelsChanged re-targets the disconnect handler.
        /// UpdateActiveChannels is also called directly here, so the current collection is hooked
        /// from the start.
        /// </summary>
        public ServerDataManager()
        {
            SapiManager.GlobalInstance.ActiveChannelsChanged += new System.EventHandler(this.SapiManager_ActiveChannelsChanged);
            SapiManager.GlobalInstance.ChannelInitializingEvent += new EventHandler<ChannelInitializingEventArgs>(this.SapiManager_ChannelInitializingEvent);
            this.UpdateActiveChannels();
        }

        #endregion Construction

        #region Server Data Files

        /// <summary>
        /// Raised after SaveUnitXml, after AutoSaveSettings writes a server-bound file, and after
        /// UnpackResponseZip finds a response manifest. Handlers get empty EventArgs and must
        /// re-read the properties to see what changed.
        /// </summary>
        public event EventHandler DataUpdated;

        public CompatibilityTable CompatibilityTable
        {
            get { return this.compatibilityTable; }
        }

        public EdexCompatibilityTable EdexCompatibilityTable
        {
            get { return this.edexCompatibilityTable; }
        }

        EdexIncompatibilityTable edexIncompatibilityTable;
        public EdexIncompatibilityTable EdexIncompatibilityTable
        {
            get { return edexIncompatibilityTable; }
        }

        /// <summary>
        /// Last license that passed IsValid, set by Load and ExtractToolLicense. ExtractToolLicense
        /// compares each new valid license against it to decide whether to set RequiresRestart.
        /// </summary>
        ToolLicenseInformation lastValidToolLicenseInformation = null;

        /// <summary>
        /// Current license, which may be invalid: ExtractToolLicense stores it even when IsValid
        /// fails. Readers should go through GetToolLicenseValue or check IsValid themselves.
        /// </summary>
        ToolLicenseInformation toolLicenseInformation;
        public ToolLicenseInformation ToolLicenseInformation
        {
            get { return toolLicenseInformation; }
        }

        /// <summary>
        /// Returns the caller's default when no license is loaded or the loaded one is invalid, so
        /// callers need no separate IsValid check. With a valid license, both the lookup and any
        /// default handling are passed to the license object.
        /// </summary>
        public T GetToolLicenseValue<T>(
            string className, 
            string targetName, 
            string propertyName, 
            T defaultIfNotSet)
        {
            if (toolLicenseInformation != null && toolLicenseInformation.IsValid)
            {
                return toolLicenseInformation.GetToolLicenseValue<T>(
                    className, 
                    targetName, 
                    propertyName, 
                    defaultIfNotSet);
            }
            else
            {
                return defaultIfNotSet;
            }
        }

        CompatibilityTable compatibilityTable;
        EdexCompatibilityTable edexCompatibilityTable;

        #endregion

        #region Singleton

		/// <summary>
		/// Gets the global instance of the ServerDataManager.
		/// </summary>
		/// <value>The global instance of the ServerDataManager.</value>
        public static ServerDataManager GlobalInstance { get { return serverDataManager; } }

        /// <summary>
        /// The initializer runs the constructor the first time the type is used, before
        /// GlobalInstance can be read. Load is not called here, so the data fields stay null until
        /// some caller invokes it.
        /// </summary>
        static ServerDataManager serverDataManager = new ServerDataManager();

        #endregion Singleton

        #region Firmware Data

        /// <summary>
        /// Set by ExtractSoftwareComponents when a component's file name contains HTTP, and cleared
        /// at the start of each UnpackResponseZip, so it reflects only the latest response. If
        /// several components qualify, the last one wins.
        /// </summary>
        System.Uri externalPatchReference;

        public System.Uri ExternalPatchReference
        {
            get { return this.externalPatchReference; }
        }

        /// <summary>
        /// Flag that indicates if Drumroll is currently programming or not.
        /// </summary>
        bool programming;
        /// <summary>
        /// Set by callers. AutoSaveSettings reads it to skip the .ver upload save while it is true;
        /// the Edex save in the same branch still happens.
        /// </summary>
        public bool Programming
        {
            get { return this.programming; }
            set { this.programming = value; }
        }

        /// <summary>
        /// Untyped list of FirmwareInformation, filled by Load and edited in place by
        /// ExtractFirmwareFiles and ImproveFirmwareXmlData. The foreach loops below cast every
        /// element, so only FirmwareInformation objects may be added.
        /// </summary>
        ArrayList firmwareInformation;
        public ArrayList FirmwareInformation { get { return this.firmwareInformation; } }

        /// <summary>
        /// Known units, identified by engine serial number and vehicle identity. The response
        /// extractors merge entries through GetUnit and UpdateUnit rather than adding duplicates,
        /// and the collection is written back to the unit file by SaveUnitXml and by those
        /// extractors.
        /// </summary>
        private Collection<UnitInformation> unitInformation;
        public Collection<UnitInformation> UnitInformation
        {
            get
            {
                return this.unitInformation;
            }
        }

        /// <summary>
        /// Passes an empty vehicle identity, so only the engine number is offered to
        /// IsSameIdentification. Returns the first match, or null.
        /// </summary>
        public UnitInformation GetUnitInformationByEngineSerialNumber(string engine)
        {
            return GetUnit(this.unitInformation, engine, string.Empty);
        }

        /// <summary>
        /// Mirror of the engine lookup, with an empty engine number. UpdateProhibitedChannels,
        /// CreateEdexRequestFile and the coding-choice code use it to find a unit by VIN.
        /// </summary>
        public UnitInformation GetUnitInformationByVehicleIdentity(string vehicle)
        {
            return GetUnit(this.unitInformation, string.Empty, vehicle);
        }

        /// <summary>
        /// Unfiltered form of the method below: any device of any Ok unit qualifies.
        /// </summary>
        public bool ValidUnitsExistWithSettingsInformation
        {
            get
            {
                return this.ValidUnitsExistWithSettingsInformationAndMatchingDevice(null);
            }
        }

        /// <summary>
        /// With a null identifier, a unit qualifies if its overall Status is Ok and it has settings
        /// files or any device with Edex files. With an identifier, the check narrows to that
        /// device: the unit's status for the device's own data source must be Ok, and the unit must
        /// have settings files or that device must have Edex files. Returns on the first hit, and
        /// false for an empty collection.
        /// </summary>
        public bool ValidUnitsExistWithSettingsInformationAndMatchingDevice(string identifier)
        {
            foreach (UnitInformation information in this.unitInformation)
            {
                if (identifier != null)
                {
                    DeviceInformation di = information.GetInformationForDevice(identifier);
                    if (di != null)
                    {
                        if (information.GetStatusForDataSource(di.DataSource) == EvroRia.Net.UnitInformation.UnitStatus.Ok)
                        {
                            if (information.SettingsInformation.Count > 0 || di.EdexFiles.Count > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (information.Status == EvroRia.Net.UnitInformation.UnitStatus.Ok)
                    {
                        if (information.SettingsInformation.Count > 0
                            || information.DeviceInformation.Any(di => di.EdexFiles.Count > 0))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        

        /// <summary>
        /// True when any device of any unit reports a non-empty current firmware version. The break
        /// leaves only the inner device loop; later units are still scanned, but retVal cannot go
        /// back to false.
        /// </summary>
        public bool ServerProvidesDeviceCurrentFirmwareVersion
        {
            get
            {
                bool retVal = false;

                foreach (UnitInformation unit in unitInformation)
                {
                    foreach (DeviceInformation di in unit.DeviceInformation)
                    {
                        if (di.CurrentFirmwareVersion != null && di.CurrentFirmwareVersion.Length > 0)
                        {
                            retVal = true;
                            break;
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Trims both sides before comparing, so " 1.2 " matches "1.2", and the first match in list
        /// order wins. A null argument or an element with a null Version throws on Trim.
        /// </summary>
        public FirmwareInformation GetFirmwareInformationForVersion(string version)
        {
            foreach (FirmwareInformation fi in this.firmwareInformation)
            {
                if (fi.Version.Trim() == version.Trim())
                {
                    return fi;
                }
            }
            return null;
        }

        /// <summary>
        /// Same trimmed, first-match search over Key. ExtractFirmwareFiles uses it for Edex data to
        /// find the entry a new file replaces.
        /// </summary>
        public FirmwareInformation GetFirmwareInformationForKey(string key)
        {
            foreach (FirmwareInformation fi in this.firmwareInformation)
            {
                if (fi.Key.Trim() == key.Trim())
                {
                    return fi;
                }
            }
            return null;
        }
        /// <summary>
        /// Part.IsEqual decides each comparison against the key string, with no trimming here.
        /// Returns null when nothing matches.
        /// </summary>
        public FirmwareInformation GetFirmwareInformationForPart(Part part)
        {
            foreach (FirmwareInformation fi in this.firmwareInformation)
            {
                if (part.IsEqual(fi.Key))
                {
                    return fi;
                }
            }
            return null;
        }


        /// <summary>
        /// Walks every active channel in SapiManager's order and returns the unit matching the
        /// first channel whose ESN or VIN identifies a stored unit. Returns null when no units are
        /// stored or no channel matches.
        /// </summary>
        public UnitInformation ConnectedUnit
        {
            get
            {
                if (this.UnitInformation != null && this.UnitInformation.Count > 0)
                {
                    foreach (Channel connectedChannel in SapiManager.GlobalInstance.AllActiveChannels)
                    {
                        string esn = SapiManager.GetEngineSerialNumber(connectedChannel);
                        string vin = SapiManager.GetVehicleIdentificationNumber(connectedChannel);
                        UnitInformation connected = GetUnit(this.unitInformation, esn, vin);
                        if (connected != null)
                        {
                            return connected;
                        }
                    }
                }
                return null;
            }
        }

        #endregion

        #region Active Channels / Prohibited Channels

        /// <summary>
        /// Pairs each barred channel with its reason. UpdateProhibitedChannels rebuilds it from
        /// scratch and sorts by ECU name, so a rebuild with the same outcome compares equal and
        /// raises no event.
        /// </summary>
        private List<Tuple<ProhibitReason, SapiLayer1.Channel>> prohibitedChannels = new List<Tuple<ProhibitReason, SapiLayer1.Channel>>();

        public event EventHandler ProhibitedChannelsUpdated;

        /// <summary>
        /// Returns a copied list, so callers can keep enumerating it while a later rebuild clears
        /// the backing list.
        /// </summary>
        public IEnumerable<SapiLayer1.Channel> ProhibitedChannels { get { return prohibitedChannels.Select(p => p.Item2).ToList(); } }

        /// <summary>
        /// Uses First, so asking about a channel that is not currently prohibited throws
        /// InvalidOperationException; check ProhibitedChannels first. Channels are matched with the
        /// == operator.
        /// </summary>
        public ProhibitReason GetProhibitReason(SapiLayer1.Channel channel)
        {
            return prohibitedChannels.First(p => p.Item2 == channel).Item1;
        }

        void SapiManager_ActiveChannelsChanged(object sender, System.EventArgs e)
        {
            UpdateActiveChannels();
        }

        /// <summary>
        /// Gives each initializing channel a handler that channel_InitCompleteEvent removes again.
        /// A channel's completed initialization therefore triggers one rebuild of the prohibited
        /// list.
        /// </summary>
        void SapiManager_ChannelInitializingEvent(object sender, ChannelInitializingEventArgs e)
        {
            e.Channel.InitCompleteEvent += new SapiLayer1.InitCompleteEventHandler(channel_InitCompleteEvent);
        }

        /// <summary>
        /// Detaches the disconnect handler from the previously tracked collection before taking the
        /// new one. Without this, a replaced collection would keep calling back, and running twice
        /// on the same collection would register the handler twice. Removing with a fresh delegate
        /// works because delegates compare equal by target and method.
        /// </summary>
        void UpdateActiveChannels()
        {
            if (activeChannels != null){
                activeChannels.DisconnectCompleteEvent -= new DisconnectCompleteEventHandler(activeChannels_DisconnectCompleteEvent);
            }

            activeChannels = SapiManager.GlobalInstance.ActiveChannels;
            if (activeChannels != null) {
                activeChannels.DisconnectCompleteEvent += new DisconnectCompleteEventHandler(activeChannels_DisconnectCompleteEvent);
            }
        }

        /// <summary>
        /// A disconnect changes which channels are online, so the prohibited list is recomputed.
        /// </summary>
        void activeChannels_DisconnectCompleteEvent(object sender, System.EventArgs e)
        {
            UpdateProhibitedChannels();
        }

        /// <summary>
        /// The sender is the channel that finished. Unhooking it here stops handlers from stacking,
        /// since ChannelInitializingEvent adds a new one on every initialization of the same
        /// channel.
        /// </summary>
        void channel_InitCompleteEvent(object sender, System.EventArgs e)
        {
            SapiLayer1.Channel channel = sender as SapiLayer1.Channel;
            channel.InitCompleteEvent -= new InitCompleteEventHandler(channel_InitCompleteEvent);
            UpdateProhibitedChannels();
        }

        /// <summary>
        /// Collection whose DisconnectCompleteEvent is currently hooked; replaced whenever
        /// SapiManager reports a change of active channels.
        /// </summary>
        ChannelBaseCollection activeChannels;

        /// <summary>
        /// Takes a snapshot, clears the list, rebuilds it, then compares. ProhibitedChannelsUpdated
        /// fires only when the ordered (reason, channel) pairs differ, using Tuple's value
        /// equality.
        /// </summary>
        void UpdateProhibitedChannels()
        {
            var previous = prohibitedChannels.ToList();
            prohibitedChannels.Clear();

            // Three exclusive cases. First: import/export allowed and an incompatibility table
            // loaded, so check last-serviced data. Second: import/export not allowed, so bar every
            // online channel that is not roll-call. Third: import/export allowed but no table, so
            // bar every online Edex channel. Only the table's presence is checked here, not its
            // content.
            if (ApplicationInformation.CanImportExportParameters && edexIncompatibilityTable != null)
            {
                // The bypass needs both the application right and the IgnoreLastServicedCheck
                // setting under Parameters. When it is on, this branch prohibits nothing and the
                // list stays empty.
                bool ignoreLastServicedCheck = ApplicationInformation.CanCircumventLastServicedCheck && SettingsManager.GlobalInstance.GetValue<bool>("IgnoreLastServicedCheck", "Parameters", false);
                if (!ignoreLastServicedCheck)
                {
                    // Checks only channels that are online, past initialization, not failed, and
                    // whose ECU draws data from Edex. Sorting by ECU name gives the list a fixed
                    // order for the later SequenceEqual.
                    foreach (var channel in activeChannels.Where(c => c.Online && c.CommunicationsState != CommunicationsState.Initializing && c.CommunicationsState != CommunicationsState.Failure && c.Ecu.IsDataSourceEdex()).OrderBy(c => c.Ecu.Name))
                    {
                        var software = SapiManager.GetSoftwarePartNumber(channel);
                        var hardware = SapiManager.GetHardwarePartNumber(channel);
                        var vehicle = SapiManager.GetVehicleIdentificationNumber(channel);

                        bool foundAny = false;
                        // The unit is found by the channel's VIN only, and the device by the
                        // channel's ECU name. A missing unit, device or Edex file list leaves
                        // foundAny false, so the channel is reported as data missing.
                        var unit = GetUnitInformationByVehicleIdentity(vehicle);
                        if (unit != null)
                        {
                            var device = unit.GetInformationForDevice(channel.Ecu.Name);
                            if (device != null && device.EdexFiles != null)
                            {
                                if (device.EdexFiles.Any(ef => !ef.HasErrors))
                                {
                                    // Error-free Latest and Newest files are preferred; error-free
                                    // Factory files are used only if none of those exist. Example:
                                    // the channel reports H1/S1, and there is an error-free Latest
                                    // file for H1/S2 and a Factory file for H1/S1. The Factory
                                    // file is ignored, no candidate matches, and the channel gets
                                    // LastServicedDataMismatch.
                                    var files = device.EdexFiles.Where(ef => !ef.HasErrors && (ef.FileType == EdexSettingsType.Latest || ef.FileType == EdexSettingsType.Newest));
                                    if (!files.Any())
                                    {
                                        files = device.EdexFiles.Where(ef => !ef.HasErrors && ef.FileType == EdexSettingsType.Factory);
                                    }

                                    if (files.Any())
                                    {
                                        foundAny = true;
                                        // A candidate must match both the hardware part number and
                                        // the flashware part number read from the ECU. One
                                        // matching file is enough to leave the channel editable.
                                        if (!files.Any(ef => ef.ConfigurationInformation.HardwarePartNumber.IsEqual(hardware) && ef.ConfigurationInformation.FlashwarePartNumber.IsEqual(software)))
                                        {
                                            // last serviced equipment differs
                                            prohibitedChannels.Add(new Tuple<ProhibitReason, SapiLayer1.Channel>(ProhibitReason.LastServicedDataMismatch, channel));
                                        }
                                    }
                                }
                            }
                        }

                        // Covers every path where no usable candidate existed: unit or device
                        // unknown to the server data, no Edex files, or all files carrying errors.
                        if (!foundAny)
                        {
                            prohibitedChannels.Add(new Tuple<ProhibitReason, SapiLayer1.Channel>(ProhibitReason.LastServicedDataMissing, channel));
                        }
                    }
                }
            }
            else if (!ApplicationInformation.CanImportExportParameters)
            {
                // Roll-call channels are exempt. Edex sourcing is not considered here, so every
                // other online channel is barred.
                foreach (var channel in activeChannels.Where(c => c.Online && !c.IsRollCall).OrderBy(c => c.Ecu.Name))
                {
                    prohibitedChannels.Add(new Tuple<ProhibitReason, SapiLayer1.Channel>(ProhibitReason.ApplicationCannotEditParameters, channel));
                }
            }
            else
            {
                // Unlike the first branch, initializing and failed channels are not filtered out.
                foreach (var channel in activeChannels.Where(c => c.Online && c.Ecu.IsDataSourceEdex()).OrderBy(c => c.Ecu.Name))
                {
                    prohibitedChannels.Add(new Tuple<ProhibitReason, SapiLayer1.Channel>(ProhibitReason.IncompatibilityTableMissing, channel));
                }
            }

            if (!prohibitedChannels.SequenceEqual(previous) && ProhibitedChannelsUpdated != null)
            {
                ProhibitedChannelsUpdated(this, new EventArgs());
            }
        }

        #endregion

        #region File Management

        /// <summary>
        /// Each reader adds problems to the shared messages list instead of throwing, and each
        /// field takes whatever its Deserialize returns. No read here uses another's result. All
        /// collected entries are then posted to the status log as server errors.
        /// </summary>
        public void Load()
        {
            ArrayList messages = new ArrayList();

            this.firmwareInformation = FirmwareXmlDocument.Deserialize(
                Directories.DrumrollFirmwareFile, messages);
            this.unitInformation = UnitXmlDocument.Deserialize(
                Directories.DrumrollUnitFile, messages);
            this.compatibilityTable = CompatibilityXmlDocument.Deserialize(
                Directories.SoftwareCompatibilityCheckFile, messages);
            this.edexCompatibilityTable = EdexCompatibilityXmlDocument.Deserialize(
                Directories.EdexSoftwareCompatibilityCheckFile, messages);
            this.edexIncompatibilityTable = EdexIncompatibilityXmlDocument.Deserialize(
                Directories.EdexSoftwareIncompatibilityCheckFile, messages);
            // Pending user upload requests are copied into a List so AddUploadRequest can append
            // to them.
            this.userRequestedUploads = RequestedFileXmlDocument.Deserialize(Directories.DrumrollUserDataRequestFile, messages).ToList();
            
            // With branding on, a missing or invalid license locks registration out, while a valid
            // one becomes the reference ExtractToolLicense compares against. Without branding the
            // license file is not read, and toolLicenseInformation keeps its previous value.
            if (ApplicationInformation.UseToolLicenseBranding)
            {
                this.toolLicenseInformation = ToolLicenseXmlDocument.Deserialize(
                    Directories.DrumrollToolLicenseFile, messages);
                if (toolLicenseInformation == null || !toolLicenseInformation.IsValid)
                {
                    ServerRegistration.Lockout();
                }
                else
                {
                    lastValidToolLicenseInformation = toolLicenseInformation;
                }
            }

            // Plug errors from deserialization into status log.
            foreach (Exception e in messages)
            {
                // The foreach casts each element to Exception, so the readers must add only
                // Exception objects to the list.
                StatusLog.Add(new StatusMessage(e.Message, StatusMessageType.ServerError, this));
            }
        }

        #endregion File Management

        #region Crash Handling

        /// <summary>
        /// Registers the loaded compatibility table versions in the crash-report component
        /// registry. The group is added only when at least one table is loaded, so an empty group
        /// is never registered.
        /// </summary>
        public void AddCrashHandlerInfo()
        {
            ComponentInformation ci = new ComponentInformation();

            bool added = false;

            if (compatibilityTable != null)
            {
                ci.Add(Components.InfoDepotCompatibilityTable, Resources.ServerDataManager_Progress_DepotCompatibilityTable, compatibilityTable.Version.ToString(CultureInfo.InvariantCulture), true);
                added = true;
            }

            if (edexCompatibilityTable != null)
            {
                ci.Add(Components.InfoEdexCompatibilityTable, Resources.ServerDataManager_Progress_EdexCompatibilityTable, edexCompatibilityTable.Version.ToString(CultureInfo.InvariantCulture), true);
                added = true;
            }

            if (added)
            {
                ComponentInformationGroups.GlobalInstance.Add(Components.GroupPackageInformation, Resources.ComponentGroup_PackageInformation, ci);
            }
        }

        #endregion

        #region Client File Content

        /// <summary>
        /// Passes on the enum's name, which is lowercased below, so RequestType.Depot becomes
        /// type="depot".
        /// </summary>
        static XmlNode CreateServerFile(RequestType type)
        {
            return CreateServerFile(type.ToString());
        }

        /// <summary>
        /// Every outgoing payload starts with this root: a fresh XmlDocument whose file element
        /// carries the lowercased type, the entry assembly's name and version, the tool id, the
        /// registration key and the local UTC offset. Callers later save the returned node's
        /// OwnerDocument. The offset is TimeSpan text, for example "02:00:00" for two hours ahead
        /// of UTC or "-01:00:00" for one hour behind.
        /// </summary>
        static XmlNode CreateServerFile(string type)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xmlFile = xmlDoc.CreateNode(XmlNodeType.Element, "file", string.Empty);
            xmlDoc.AppendChild(xmlFile);

            Utility.CreateAttribute(xmlFile, "type", type.ToString().ToLower(CultureInfo.InvariantCulture));
            Utility.CreateAttribute(xmlFile, "application", System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            Utility.CreateAttribute(xmlFile, "version", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            Utility.CreateAttribute(xmlFile, "toolid", SapiManager.GlobalInstance.ToolId);
            Utility.CreateAttribute(xmlFile, "registrationKey", SapiManager.GlobalInstance.RegistrationKey);
            Utility.CreateAttribute(xmlFile, "utcoffset", TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).ToString());

            return xmlFile;
        }

        public static string AppId
        {
            get
            {
                if (NetworkSettings.GlobalInstance.UseDLBroker)
                {
                    return NetworkSettings.GlobalInstance.UserName;
                }
                else
                {
                    return System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                }
            }
        }

        /// <summary>
        /// Adds a versiondata block describing what this installation has: the application version,
        /// each ECU's description file and version, the coding files, every firmware entry, and
        /// both compatibility table versions ("0" when a table is not loaded). ExtractDepotXml and
        /// ExtractEdexXml read the server's versiondata sections back. Needs firmwareInformation
        /// loaded.
        /// </summary>
        private void AddVersionDataInfo(XmlNode parent)
        {
            XmlNode versiondata = Utility.CreateNode(parent, "versiondata");
            XmlNode softwarecomponents = Utility.CreateNode(versiondata, "softwarecomponents");
            // The component name depends on the broker setting, so the same build reports under
            // one of two product names.
            AddComponentNode(softwarecomponents,
                NetworkSettings.GlobalInstance.UseDLBroker ? ApplicationInformation.ApplicationName : ApplicationInformation.LegacyDepotProductName, 
                System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());

            XmlNode versiondatadiagnosisdescriptions = Utility.CreateNode(versiondata, "diagnosisdescriptions");
            foreach (Ecu ecu in SapiManager.GlobalInstance.Sapi.Ecus)
            {
                XmlNode versiondatadiagnosisdescription = Utility.CreateNode(versiondatadiagnosisdescriptions, "diagnosisdescription");
                Utility.CreateAttribute(versiondatadiagnosisdescription, "device", ecu.Name);
                Utility.CreateAttribute(versiondatadiagnosisdescription, "version", ecu.DescriptionDataVersion);
                Utility.CreateAttribute(versiondatadiagnosisdescription, "filename", Path.GetFileName(ecu.DescriptionFileName));
            }

            XmlNode versiondatacodingdescriptions = Utility.CreateNode(versiondata, "codingdescriptions");
            // Skips coding files with no first ECU, or whose first ECU has no name, because the
            // device attribute comes from Ecus[0]. A file bound to several ECUs is reported once,
            // under the first.
            foreach (CodingFile codingFile in SapiManager.GlobalInstance.Sapi.CodingFiles.Where(cf => cf.Ecus != null && cf.Ecus.Any()
                                                                                                      && cf.Ecus[0] != null
                                                                                                      && !string.IsNullOrEmpty(cf.Ecus[0].Name)))
            {
                XmlNode versiondatacodingdescription = Utility.CreateNode(versiondatacodingdescriptions, "codingdescription");
                Utility.CreateAttribute(versiondatacodingdescription, "device", codingFile.Ecus[0].Name);
                Utility.CreateAttribute(versiondatacodingdescription, "version", codingFile.Version);
                Utility.CreateAttribute(versiondatacodingdescription, "filename", Path.GetFileName(codingFile.FileName));
            }

            XmlNode versiondatafirmwarefiles = Utility.CreateNode(versiondata, "firmwarefiles");
            foreach (FirmwareInformation fi in this.firmwareInformation)
            {
                XmlNode versiondatafirmwarefile = Utility.CreateNode(versiondatafirmwarefiles, "firmwarefile");
                fi.Write(versiondatafirmwarefile);
            }

            XmlNode versiondatacompatibilitytable = Utility.CreateNode(versiondata, "compatibilitytable");
            string compatibilityTableVersion = this.compatibilityTable != null ? this.compatibilityTable.Version.ToString(CultureInfo.InvariantCulture) : "0";
            Utility.CreateAttribute(versiondatacompatibilitytable, "version", compatibilityTableVersion);

            XmlNode versiondataedexcompatibilitytable = Utility.CreateNode(versiondata, "edexcompatibilitytable");
            string edexCompatibilityTableVersion = this.edexCompatibilityTable != null ? this.edexCompatibilityTable.Version.ToString(CultureInfo.InvariantCulture) : "0";
            Utility.CreateAttribute(versiondataedexcompatibilitytable, "version", edexCompatibilityTableVersion);
        }

        private static void AddComponentNode(XmlNode parent, string application, string version)
        {
            XmlNode node = Utility.CreateNode(parent, "softwarecomponent");
            Utility.CreateAttribute(node, "application", application);
            Utility.CreateAttribute(node, "version", version);
        }

        /// <summary>
        /// Builds the depot request payload: header and versiondata, plus one request element per
        /// unit when requests is non-null and the application may reprogram depot units. Without
        /// that right the server still receives the version data.
        /// </summary>
        internal byte[] CreateDepotRequestFile(Collection<UnitInformation> requests)
        {
            XmlNode xmlFile = CreateServerFile(RequestType.Depot);
            this.AddVersionDataInfo(xmlFile);

            if (requests != null && ApplicationInformation.CanReprogramDepotUnits)
            {
                XmlNode reqs = Utility.CreateNode(xmlFile, "requests");

                foreach (UnitInformation request in requests)
                {
                    XmlNode node = Utility.CreateNode(reqs, "request");
                    request.Write(node, false);
                }
            }

            byte[] retval = null;
            using (MemoryStream stream = new MemoryStream())
            {
                xmlFile.OwnerDocument.Save(stream);
                // GetBuffer returns the whole internal array, which can be larger than the data
                // written; taking Length bytes drops the unused capacity. For example, 1,200 bytes
                // saved into a 2,048-byte buffer give a 1,200-byte result.
                retval = stream.GetBuffer().Take((int)stream.Length).ToArray();
            }
            return retval;
        }

		/// <summary>
		/// Compares two Solvefen format hardware part numbers,
		/// allowing a non-decimalized version number to match a decimalized version number
		/// of value zero.
		/// </summary>
		/// <param name="partValueA">The first part number to compare.</param>
		/// <param name="partValueB">The second part number to compare.</param>
		/// <returns>True if the parts are equal; false otherwise.</returns>
		public static bool IsSolvefenHardwarePartNumberEqual(Part partValueA, Part partValueB)
		{
            // Two nulls count as equal. Further checks run only when both parts are non-null, so
            // exactly one null gives false. Example: A=("123", null) and B=("123", 0) match, but
            // B=("123", 1) does not. A=("124", null) never matches a "123" part, whatever the
            // versions.
            bool retval = partValueA == null && partValueB == null;
			if (!retval && partValueA != null && partValueB != null)
			{
				// If the part numbers match...
				if (partValueA.Number == partValueB.Number)
				{
					// ... and the versions are different objects...
					if (object.ReferenceEquals(partValueA.Version, partValueB.Version) == false)
					{
						// ... then check further.
						if (partValueA.Version == null)
						{
							// If version A is null but B is not, and B contains a value of zero...
							uint? valueB = partValueB.Version as uint?;
							// The as-cast yields a value only if B's version reads as a uint?, so
							// the match needs that value to be 0. Any other value leaves retval
							// false.
							if ((valueB.GetValueOrDefault() == 0u) && (valueB.HasValue == true))
							{
								// ... they've essentially got a match where one is non-decimalized and the other is a value of zero.
								retval = true;
							}
						}
						else if (partValueB.Version == null)
						{
							// If version A contains a value of zero and B is null...
							uint? valueA = partValueA.Version as uint?;
							// Same check with the roles swapped, which keeps the comparison
							// symmetric in its two arguments.
							if ((valueA.GetValueOrDefault() == 0u) && (valueA.HasValue == true))
							{
								// ... they've essentially got a match where one is non-decimalized and the other is a value of zero.
								retval = true;
							}
						}
						else
						{
							// Both versions are present: equal values match.
							retval = partValueA.Version.Equals(partValueB.Version);
						}
					}
					else
					{
						// The references are the same (for example both are null).
						// This should result in a match.
						retval = true;
					}
				}
				else
				{
					// Part number mismatch, not a match.
					return false;
				}
			}
			
			// Reached for two nulls, for exactly one null, and for every case where the numbers
			// match. Only a number mismatch returns early.
			return retval;
		}

        /// <summary>
        /// Builds the Edex request payload. Only units with a vehicle identity are sent. For each
        /// one, the stored unit with that VIN adds the hardware parts of its Edex files, then every
        /// distinct part is written as an item/version pair. Calling again with the same collection
        /// adds no parts, because the filter skips parts already listed.
        /// </summary>
        internal byte[] CreateEdexRequestFile(Collection<UnitInformation> requests)
        {
            XmlNode xmlFile = CreateServerFile(RequestType.Edex);
            this.AddVersionDataInfo(xmlFile);

            if (requests != null && ApplicationInformation.CanReprogramEdexUnits)
            {
                XmlNode reqs = Utility.CreateNode(xmlFile, "requests");

                foreach (UnitInformation unit in requests.Where(unit => !string.IsNullOrEmpty(unit.VehicleIdentity)))
                {
                    XmlNode node = Utility.CreateNode(reqs, "request");
                    unit.Write(node, false);
                    XmlNode hardwareParts = Utility.CreateNode(node, "hardwareparts");

                    UnitInformation information = this.GetUnitInformationByVehicleIdentity(unit.VehicleIdentity);
                    if (information != null)
                    {
                        // This adds the hardware part of every stored Edex file for this vehicle
                        // that the request does not already list. Parts are compared with
                        // IsSolvefenHardwarePartNumberEqual, so a null version and version 0 count
                        // once. It grows the caller's ServerRequestHardwarePartNumbers.
                        foreach (EdexFileInformation file in information.DeviceInformation.SelectMany(deviceInformation => deviceInformation.EdexFiles.Where(edexFileInformation => edexFileInformation.ConfigurationInformation != null && !unit.ServerRequestHardwarePartNumbers.Any(part => ServerDataManager.IsSolvefenHardwarePartNumberEqual(part, edexFileInformation.ConfigurationInformation.HardwarePartNumber)))))
                        {
                            unit.ServerRequestHardwarePartNumbers.Add(file.ConfigurationInformation.HardwarePartNumber);
                        }
                    }

                   
                    // Distinct uses Part's own Equals and GetHashCode, not
                    // IsSolvefenHardwarePartNumberEqual.
                    foreach (Part hardwarePartNumber in unit.ServerRequestHardwarePartNumbers.Distinct())
                    {
                        XmlNode hardwarepart = Utility.CreateNode(hardwareParts, "hardwarepart");
                        // Eleven-character numbers are sent through ToSolvefenStyleString. Any
                        // other length is sent as it stands.
                        if (hardwarePartNumber.Number.Length == 11)
                        {
                            Utility.CreateAttribute(hardwarepart, "item", hardwarePartNumber.ToSolvefenStyleString());
                        }
                        else
                        {
                            Utility.CreateAttribute(hardwarepart, "item", hardwarePartNumber.Number);
                        }
						// A version of zero is semantically the same as a non-decimalized version.
                        if (hardwarePartNumber.Version == null)
                        {
                            Utility.CreateAttribute(hardwarepart, "version", "000");
                        }
                        else
                        {
                            // A numeric version is padded to three digits: 7 becomes "007", 42
                            // becomes "042", and 1234 stays "1234".
                            Utility.CreateAttribute(hardwarepart, "version", string.Format(CultureInfo.InvariantCulture, "{0:000}", hardwarePartNumber.Version));
                        }
                    }
                }
            }

            byte[] retval = null;
            using (MemoryStream stream = new MemoryStream())
            {
                xmlFile.OwnerDocument.Save(stream);
                retval = stream.GetBuffer().Take((int)stream.Length).ToArray();
            }
            return retval;
        }

        /// <summary>
        /// Builds the Edex upload manifest for one unit and queues the matching files in
        /// uploadFiles. A settings entry is included only if its encrypted file exists in the
        /// upload folder and its name parses as an Edex settings file. Returns null when no entry
        /// qualifies, so callers can skip the upload.
        /// </summary>
        internal byte[] CreateEdexHistoryFile(UnitInformation unit, Collection<UploadFile> uploadFiles)
        {
            bool exists = false;
            XmlNode xmlFile = CreateServerFile("edexupload");
            XmlNode uploadsNode = Utility.CreateNode(xmlFile, "uploads");
            XmlNode uploadNode = Utility.CreateNode(uploadsNode, "upload");
            Utility.CreateAttribute(uploadNode, "vehicle", unit.VehicleIdentity);
            // Parses the unit's stored time string and writes it again in the Edex time format.
            Utility.CreateAttribute(uploadNode, "timestamp", Utility.TimeToEdexString(Utility.TimeFromString(unit.Time)));

            this.AddVersionDataInfo(uploadNode);

            XmlNode edexFiles = null;
            foreach (SettingsInformation settingsInformation in unit.SettingsInformation)
            {
                string sourcePath = Path.Combine(Directories.DrumrollUploadData, settingsInformation.FileName);
                FileNameInformation fni = FileNameInformation.FromName(settingsInformation.FileName, FileNameInformation.FileType.Settings);
                if (File.Exists(FileEncryptionProvider.EncryptFileName(sourcePath))
                    && fni.Valid
                    && fni.SettingsFileFormatType == FileNameInformation.SettingsFileFormat.EdexFile)
                {
                    if (!exists)
                    {
                        exists = true;
                    }

                    if (edexFiles == null)
                    {
                        edexFiles = Utility.CreateNode(uploadNode, "edexfiles");
                    }
                    XmlNode edexFile = Utility.CreateNode(edexFiles, "edexfile");

                    // Writes a copy of the entry with the Edex file name instead of the local
                    // name. The manifest and the queued upload then use the same name, while the
                    // upload's source stays the local path.
                    SettingsInformation uploadInfo = new SettingsInformation(settingsInformation.Device, settingsInformation.SettingsType, fni.EdexFileName);
                    uploadInfo.Write(edexFile);

                    uploadFiles.Add(new UploadFile(fni.EdexFileName, sourcePath, UploadFile.EncryptedStatus.Content | UploadFile.EncryptedStatus.Name));
                    StationLogManager.Write("UPLOAD", unit.EngineNumber, unit.VehicleIdentity, settingsInformation.Device, settingsInformation.SettingsType);
                }
            }

            byte[] retval = null;
            if (exists)
            {
                // In debug mode a plain copy of the manifest is also saved as edexupload.xml in
                // the upload folder, overwritten on each call. The returned bytes are the same
                // either way.
                if (NetworkSettings.GlobalInstance.Debug)
                {
                    using (FileStream stream = new FileStream(Path.Combine(Directories.DrumrollUploadData, "edexupload.xml"), FileMode.Create))
                    {
                        xmlFile.OwnerDocument.Save(stream);
                    }
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    xmlFile.OwnerDocument.Save(stream);
                    retval = stream.GetBuffer().Take((int)stream.Length).ToArray();
                }
            }
            return retval;
        }

        /// <summary>
        /// Builds the depot upload manifest for one unit from three sources: .par or .ver settings
        /// files, generic files, and requested files. Settings and generic files are queued only if
        /// their encrypted form exists in the upload folder. Requested files are always listed,
        /// each with its processing status. Returns null only when none of the three produced an
        /// entry.
        /// </summary>
        internal static byte[] CreateDepotHistoryFile(UnitInformation unit, Collection<UploadFile> uploadFiles)
        {
            bool exists = false;
            XmlNode xmlFile = CreateServerFile(RequestType.Upload);
            XmlNode uploadsNode = Utility.CreateNode(xmlFile, "uploads");
            XmlNode uploadNode = Utility.CreateNode(uploadsNode, "upload");
            // Unlike the Edex manifest, this writes the whole unit into the upload node, not just
            // its vehicle and timestamp.
            unit.Write(uploadNode, false);

            XmlNode settingsFiles = null;
            foreach (SettingsInformation settingsInformation in unit.SettingsInformation)
            {
                string sourcePath = Path.Combine(Directories.DrumrollUploadData, settingsInformation.FileName);
                FileNameInformation fni = FileNameInformation.FromName(settingsInformation.FileName, FileNameInformation.FileType.Settings);
                if (File.Exists(FileEncryptionProvider.EncryptFileName(sourcePath))
                    && fni.Valid
                    && (fni.SettingsFileFormatType == FileNameInformation.SettingsFileFormat.ParFile
                        || fni.SettingsFileFormatType == FileNameInformation.SettingsFileFormat.VerFile))
                {
                    if (!exists)
                    {
                        exists = true;
                    }

                    if (settingsFiles == null)
                    {
                        settingsFiles = Utility.CreateNode(uploadNode, "settingsfiles");
                    }
                    XmlNode settingsFile = Utility.CreateNode(settingsFiles, "settingsfile");
                    settingsInformation.Write(settingsFile);

                    uploadFiles.Add(new UploadFile(sourcePath, UploadFile.EncryptedStatus.Content | UploadFile.EncryptedStatus.Name));
                    StationLogManager.Write("UPLOAD", unit.EngineNumber, unit.VehicleIdentity, settingsInformation.Device, settingsInformation.SettingsType);
                }
            }

            XmlNode files = null;
            foreach (string fileName in unit.GenericFiles)
            {
                string sourcePath = Path.Combine(Directories.DrumrollUploadData, fileName);
                if (File.Exists(FileEncryptionProvider.EncryptFileName(sourcePath)))
                {
                    if (!exists)
                    {
                        exists = true;
                    }

                    if (files == null)
                    {
                        files = Utility.CreateNode(uploadNode, "files");
                    }

                    // The type is the extension without its dot: "report.log" gives "log".
                    string type = Path.GetExtension(fileName).Substring(1);

                    XmlNode file = Utility.CreateNode(files, "file");
                    Utility.CreateAttribute(file, "type", type);
                    Utility.CreateAttribute(file, "filename", fileName);

                    uploadFiles.Add(new UploadFile(sourcePath, UploadFile.EncryptedStatus.Content | UploadFile.EncryptedStatus.Name));
                    StationLogManager.Write("UPLOAD", unit.EngineNumber, unit.VehicleIdentity, fileName, type);
                }
            }

            // One timestamp is taken before the loop, so every request of this unit is processed
            // with the same time.
            DateTime time = DateTime.Now;
            XmlNode requestedFiles = null;
            foreach (RequestedFileInformation request in unit.RequestedFiles)
            {
                // Process runs before the status, status code and path are read, so the attributes
                // below reflect whatever state it leaves.
                request.Process(time);

                exists = true;

                if (requestedFiles == null)
                {
                    requestedFiles = Utility.CreateNode(uploadNode, "requestedfiles");
                }
                XmlNode requestedFile = Utility.CreateNode(requestedFiles, "requestedfile");

                Utility.CreateAttribute(requestedFile, "type", request.Type.ToString());
                Utility.CreateAttribute(requestedFile, "reftext", request.RefText);
                Utility.CreateAttribute(requestedFile, "status", request.StatusCode);

                // A request with status ExceedsSize is named in the manifest but not queued. Only
                // Ok files are uploaded, with encrypted content but their name unchanged, unlike
                // the settings and generic files above.
                if ((request.Status == RequestedFileStatus.Ok) || (request.Status == RequestedFileStatus.ExceedsSize))
                {
                    Utility.CreateAttribute(requestedFile, "filename", Path.GetFileName(request.PathName));
                }

                if (request.Status == RequestedFileStatus.Ok)
                {
                    uploadFiles.Add(new UploadFile(request.PathName, UploadFile.EncryptedStatus.Content));
                }

                // Every requested file is written to the station log, whatever its status.
                StationLogManager.Write("REQUESTEDUPLOAD", unit.EngineNumber, unit.VehicleIdentity, Path.GetFileName(request.PathName), request.StatusCode);
            }

            byte[] retval = null;
            if (exists)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    xmlFile.OwnerDocument.Save(stream);
                    retval = stream.GetBuffer().Take((int)stream.Length).ToArray();
                }
            }
            return retval;
        }

        /// <summary>
        /// Add a selected file to be uploaded to the server on next connect
        /// </summary>
        public void AddUploadRequest(string engine, string vehicle, string path)
        {
            // Persists the list at once, so the request survives a restart before the next server
            // connection.
            this.userRequestedUploads.Add(new RequestedFileInformation(engine, vehicle, RequestedType.DrumrollLog, path));
            RequestedFileXmlDocument.Serialize(Directories.DrumrollUserDataRequestFile, this.userRequestedUploads);
        }

        /// <summary>
        /// Matches a request whose RefText equals the path, using ordinal, case-sensitive string
        /// equality.
        /// </summary>
        public bool IsMarkedForUpload(string path)
        {
            return this.userRequestedUploads.Any(u => u.RefText == path);
        }

        internal void UserRequestedUploadComplete()
        {
            // Keeps only requests whose status is InUse and persists them, dropping all others.
            // The kept requests are offered again by the next GetUploadUnits with Requested.
            this.userRequestedUploads = this.userRequestedUploads.Where(u => u.Status == RequestedFileStatus.InUse).ToList();
            RequestedFileXmlDocument.Serialize(Directories.DrumrollUserDataRequestFile, this.userRequestedUploads);
        }

        /// <summary>
        /// Groups requests under units by engine and vehicle. A unit already in uploads is reused
        /// and gets any missing ESN or VIN filled in; otherwise a new unit with Upload status is
        /// appended. Requests with the same identification therefore end up on one unit.
        /// </summary>
        private static void AddRequestsToUploadUnits(Collection<UnitInformation> uploads, IEnumerable<RequestedFileInformation> requests)
        {
            foreach (RequestedFileInformation rfi in requests)
            {
                UnitInformation unit = GetAndUpdateUnit(uploads, rfi.Engine, rfi.Vehicle);
                if (unit == null)
                {
                    unit = new UnitInformation(rfi.Engine, rfi.Vehicle, EvroRia.Net.UnitInformation.UnitStatus.Upload);
                    uploads.Add(unit);
                }
                unit.RequestedFiles.Add(rfi);
            }
        }

        /// <summary>
        /// Parses the server's request list and adds its requests to the upload units. Clearing the
        /// resolver stops the parser from fetching external resources. A maxsize value that does
        /// not parse leaves the shared RequestedFileInformation.MaxSize unchanged. Only
        /// XmlException is caught and logged; a missing requests element or maxsize attribute
        /// surfaces to the caller as another exception.
        /// </summary>
        internal static void AddServerRequestsToUploadUnits(byte[] content, Collection<UnitInformation> uploads)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using (MemoryStream stream = new MemoryStream(content))
                {
                    doc.Load(stream);
                }

                XmlNode file = doc.SelectSingleNode("/file");
                XmlNode requests = file.SelectSingleNode("requests");

                int maxSize;
                if (int.TryParse(requests.Attributes["maxsize"].Value, out maxSize))
                {
                    RequestedFileInformation.MaxSize = maxSize;
                }

                XmlNodeList nodes = requests.SelectNodes("request");
                // The Select is enumerated inside AddRequestsToUploadUnits, so each request node
                // is parsed as it is grouped.
                AddRequestsToUploadUnits(uploads, nodes.Cast<XmlNode>().Select(x => new RequestedFileInformation(x)));
            }
            catch (XmlException e)
            {
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, "AddServerRequestsToUploadUnits: {0}", e.Message), StatusMessageType.Error));
            }
        }

        /// <summary>
        /// Update the events file with the indicated event data.
        /// </summary>
        /// <param name="channel">Channel for this event</param>
        /// <param name="operation">Name of this event</param>
        /// <param name="targetEngineSerialNumber">ESN with which this event is associated</param>
        /// <param name="targetVehicleIdentificationNumber">VIN with which this event is associated</param>
        /// <param name="status">Result of the event</param>
        /// <param name="refType">Reference type</param>
        /// <param name="refText">Reference text</param>
        public static void UpdateEventsFile(SapiLayer1.Channel channel, string operation, string targetEngineSerialNumber, string targetVehicleIdentificationNumber, string status, string refType, string refText)
        {
            // Same as the overload below, with no eventinfos block.
            UpdateEventsFile(channel, null, operation, targetEngineSerialNumber, targetVehicleIdentificationNumber, status, refType, refText);
        }

        /// <summary>
        /// Update the events file with the indicated event data.
        /// </summary>
        /// <param name="channel">Channel for this event</param>
        /// <param name="eventInfos">Mapping of name/values pairs to supply eventual metadata for given operation.</param>
        /// <param name="operation">Name of this event</param>
        /// <param name="targetEngineSerialNumber">ESN with which this event is associated</param>
        /// <param name="targetVehicleIdentificationNumber">VIN with which this event is associated</param>
        /// <param name="status">Result of the event</param>
        /// <param name="refType">Reference type</param>
        /// <param name="refText">Reference text</param>
        public static void UpdateEventsFile(Channel channel, IDictionary<string, string> eventInfos, string operation, string targetEngineSerialNumber, string targetVehicleIdentificationNumber, string status, string refType, string refText)
        {
            // Appends one event to the encrypted events file. It reads and parses the existing
            // document, or starts a new one when the file is absent, unreadable or malformed, then
            // adds the event and writes the whole document back. The file grows by one event per
            // call.
            XmlNode events = null;
            string eventsFileName = FileEncryptionProvider.EncryptFileName(Directories.DrumrollEventsFile);
            try
            {
                XmlDocument doc = new XmlDocument();
                byte[] content = FileEncryptionProvider.ReadEncryptedFile(eventsFileName, EncryptionType.Data);

                if (content != null)
                {
                    // When the read returns null, events stays null and a new document is created
                    // below.
                    MemoryStream stream = new MemoryStream(content);
                    doc.Load(stream);
                    events = doc.SelectSingleNode("/file/events");
                }   
            }
            catch (InvalidChecksumException e)
            {
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, "UpdateEventsFile: {0}. Will recreate file.", e.Message), StatusMessageType.Error));
                File.Delete(Directories.DrumrollEventsFile);
            }
            catch (XmlException e)
            {
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, "UpdateEventsFile: {0}. Will recreate file.", e.Message), StatusMessageType.Error));
                File.Delete(Directories.DrumrollEventsFile);
            }
            catch (System.Xml.Schema.XmlSchemaException e)
            {
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture,"UpdateEventsFile: {0}. Will recreate file.", e.Message), StatusMessageType.Error));
                File.Delete(Directories.DrumrollEventsFile);
            }

            if (events == null)
            {   // No file or invalid file.
                // Create one and add events node.
                XmlNode xmlFile = CreateServerFile(RequestType.Events);
                events = Utility.CreateNode(xmlFile, "events");
            }

            if (events != null)
            {
                XmlNode evt = Utility.CreateNode(events, "event");
                Utility.CreateAttribute(evt, "appid", AppId);
                Utility.CreateAttribute(evt, "time", Sapi.TimeToString(System.DateTime.Now));
                Utility.CreateAttribute(evt, "engine", targetEngineSerialNumber);
                Utility.CreateAttribute(evt, "vehicle", targetVehicleIdentificationNumber);
                Utility.CreateAttribute(evt, "device", channel.Ecu.Name);
                Utility.CreateAttribute(evt, "type", operation);
                Utility.CreateAttribute(evt, "status", status);
                Utility.CreateAttribute(evt, "reftype", refType);
                Utility.CreateAttribute(evt, "reftext", refText);
                // Only the exact refType "REFNUMBER" gets charge "1"; any other value, including
                // different casing, gets "0".
                if (refType == "REFNUMBER")
                {
                    Utility.CreateAttribute(evt, "charge", "1");
                }
                else
                {
                    Utility.CreateAttribute(evt, "charge", "0");
                }

                // The eventinfos block is written only when metadata is present. Each pair becomes
                // an eventinfo element, with the key as its name attribute and the value as its
                // text.
                if (eventInfos != null && eventInfos.Keys.Count > 0)
                {
                    XmlNode eventInfosNode = Utility.CreateNode(evt, "eventinfos");
                    foreach (KeyValuePair<string, string> kvp in eventInfos)
                    {
                        XmlNode eventInfo = Utility.CreateNode(eventInfosNode, "eventinfo");
                        Utility.CreateAttribute(eventInfo, "name", kvp.Key);
                        eventInfo.InnerText = kvp.Value;
                    }
                }

                // add an element for each qualifier supported by the current diagnosis variant
                XmlNode deviceidentities = Utility.CreateNode(evt, "deviceidentities");
                // Records only qualifiers from the Common and DiagnosisVariant groups that have a
                // non-null value, each written through ToString.
                foreach (EcuInfo ecuInfo in channel.EcuInfos)
                {
                    if (ecuInfo.GroupQualifier == "Common"
                        || ecuInfo.GroupQualifier == "DiagnosisVariant")
                    {
                        if (ecuInfo.Value != null)
                        {
                            XmlNode deviceidentity = Utility.CreateNode(deviceidentities, "deviceidentity");
                            Utility.CreateAttribute(deviceidentity, "qualifier", ecuInfo.Qualifier);
                            deviceidentity.InnerText = ecuInfo.Value.ToString();
                        }
                    }
                }

                MemoryStream stream = new MemoryStream();
                events.OwnerDocument.Save(stream);

                // The whole document is encrypted again on every call. Afterwards the station log
                // gets a one-line copy of the event.
                FileEncryptionProvider.WriteEncryptedFile(stream.ToArray(), eventsFileName, EncryptionType.DataIntegrityCheck);

                StationLogManager.Write(operation, targetEngineSerialNumber, targetVehicleIdentificationNumber, channel.Ecu.Name, status);
            }
        }

        /// <summary>
        /// Sets the flag on the passed object, then rewrites the whole unit file, which also raises
        /// DataUpdated.
        /// </summary>
        public void MarkAutomaticOperationComplete(AutomaticOperation automaticOperation)
        {
            automaticOperation.Completed = true;
            this.SaveUnitXml();
        }

        /// <summary>
        /// Pending user-requested uploads. Load fills the list; AddUploadRequest and
        /// UserRequestedUploadComplete write it back to disk.
        /// </summary>
        private List<RequestedFileInformation> userRequestedUploads;

        /// <summary>
        /// Writes the current unit collection over the unit file, then notifies DataUpdated
        /// subscribers.
        /// </summary>
        public void SaveUnitXml()
        {
            UnitXmlDocument.Serialize(Directories.DrumrollUnitFile, this.UnitInformation);
            if (DataUpdated != null)
            {
                DataUpdated(this, new System.EventArgs());
            }
        }

		/// <summary>
		/// Deletes each of the unit's settings files from the given folder, using the encrypted
		/// form of the name. File.Delete does not throw for a file that does not exist.
		/// </summary>
		public static void DeleteSettingsFilesForUnit(string path, UnitInformation request)
		{
			foreach (SettingsInformation settingsInfo in request.SettingsInformation)
			{
                string sourcePath = Path.Combine(path, FileEncryptionProvider.EncryptFileName(settingsInfo.FileName));
				File.Delete(sourcePath);
			}
		}

        /// <summary>
        /// Saves only when the channel has parameters, they were read from the ECU, and a non-base
        /// diagnosis variant is active. ToServer writes a .ver file into the upload folder unless
        /// programming is in progress, and also an Edex file when the channel uses part-number
        /// parameterization; the station log and DataUpdated follow only if something was written.
        /// ToLocalHistory writes a .ver file into the history folder.
        /// </summary>
        public void AutoSaveSettings(Channel channel, AutoSaveDestination destination, string reason)
        {
            if (channel.Parameters.Count > 0 && channel.Parameters.HaveBeenReadFromEcu && !channel.DiagnosisVariant.IsBase)
            {
                string parFileName = Utility.GetSettingsFileName(channel, reason, FileNameInformation.SettingsFileFormat.VerFile);
                // Only the history file name is built with the current time.
                string parHistoryFileName = Utility.GetSettingsFileName(channel, reason, DateTime.Now, FileNameInformation.SettingsFileFormat.VerFile);

                // An ArgumentException from either destination is swallowed, so no further files
                // are written, no log entry is made and no event is raised.
                try
                {
                    switch (destination)
                    {
                        case AutoSaveDestination.ToServer:
                            bool saveOccurred = false;
                            // While programming is set, the .ver upload copy is skipped.
                            if (!this.programming)
                            {
                                SaveSettings(channel.Parameters, Directories.DrumrollUploadData, parFileName, ParameterFileFormat.VerFile);
                                saveOccurred = true;
                            }

                            // The Edex save does not depend on the programming flag, so it can be
                            // the only save that happens.
                            if (SapiManager.IsParameterizationByPartNumberUI(channel))
                            {
                                string edexFileName = Utility.GetSettingsFileName(channel, "EDEXUPDATE", FileNameInformation.SettingsFileFormat.EdexFile);
                                SaveEdexSettings(channel, Directories.DrumrollUploadData, edexFileName);
                                saveOccurred = true;
                            }

                            if (saveOccurred)
                            {
                                StationLogManager.Write("UPLOADSAVE",
                                    SapiManager.GetEngineSerialNumber(channel), 
                                    SapiManager.GetVehicleIdentificationNumber(channel), 
                                    channel.Ecu.Name, 
                                    reason);

                                if (this.DataUpdated != null)
                                {
                                    this.DataUpdated(this, new System.EventArgs());
                                }
                            }
                            break;
                        case AutoSaveDestination.ToLocalHistory:
                            SaveSettings(channel.Parameters, Directories.DrumrollHistoryData, parHistoryFileName, ParameterFileFormat.VerFile);
                            break;
                    }
                }
                catch (ArgumentException) // thrown if unable to find targetDevicePN for channel
                {
                }
            }
        }

        /// <summary>
        /// Writes an Edex configuration file from the channel's current coding. Choices without a
        /// parameter become Aggregate items, and choices with one become Fragment items. Without
        /// part-number parameterization the item list stays empty. The foreach is what actually
        /// runs the lazy coding-choice selection.
        /// </summary>
        static void SaveEdexSettings(Channel channel, string path, string fileName)
        {
            string vehicleIdentifcationNumber = SapiManager.GetVehicleIdentificationNumber(channel);
            Collection<EdexSettingItem> items = new Collection<EdexSettingItem>();
            if (SapiManager.IsParameterizationByPartNumberUI(channel))
            {
                IEnumerable<CodingChoice> choices = GetCodingChoicesForChannel(channel, vehicleIdentifcationNumber);

                foreach (CodingChoice choice in choices)
                {
                    if (choice.Parameter == null){
                        items.Add(new EdexSettingItem(choice.Part, ConfigurationItemMasterType.Aggregate));
                    }
                    else{
                        items.Add(new EdexSettingItem(choice.Part, ConfigurationItemMasterType.Fragment));
                    }
                }

            }

            EdexConfigurationInformation information = new EvroRia.Net.EdexConfigurationInformation(channel, DateTime.Now, DateTime.MinValue, vehicleIdentifcationNumber, items);
            EdexConfigurationXmlDocument.Serialize(Path.Combine(path, fileName), information);
        }

        /// <summary>
        /// Collects the error-free Edex configurations the server holds for this vehicle and ECU,
        /// or null when the unit, the device or its files are missing. It then selects coding
        /// choices for each parameter group against them. The per-group selection runs only when
        /// the result is enumerated.
        /// </summary>
        private static IEnumerable<CodingChoice> GetCodingChoicesForChannel(Channel channel, string vehicleIdentifcationNumber)
        {
            UnitInformation information = ServerDataManager.GlobalInstance.GetUnitInformationByVehicleIdentity(vehicleIdentifcationNumber);

            Collection<EdexConfigurationInformation> serverConfigurations = null;
            if (information != null)
            {
                DeviceInformation device = information.GetInformationForDevice(channel.Ecu.Name);

                if (device != null && device.EdexFiles.Count > 0)
                {
                    serverConfigurations = new Collection<EdexConfigurationInformation>();
                    device.EdexFiles.Where(edexFile => !edexFile.HasErrors).ToList().ForEach(fileInfo => serverConfigurations.Add(fileInfo.ConfigurationInformation));
                }
            }

            return channel.CodingParameterGroups.SelectMany(cpg => GetCodingChoicesForParameterGroup(cpg, serverConfigurations));
        }

        /// <summary>
        /// A coding string can be expressed by several sets of coding choices, and this picks one.
        /// A set counts as found when some server configuration lists the part of every choice in
        /// it. A found set beats an unfound one; with equal found status the set with fewer choices
        /// wins, and ties keep the earlier set. As an iterator, it runs on first enumeration and
        /// again on each new one.
        /// </summary>
        public static IEnumerable<CodingChoice> GetCodingChoicesForParameterGroup(CodingParameterGroup codingParameterGroup, IEnumerable<EdexConfigurationInformation> serverConfigurations)
        {
            bool bestGuessFoundInServerConfig = false;
            List<CodingChoice> bestGuess = new List<CodingChoice>();

            string codingString = codingParameterGroup.Channel.Parameters.GroupCodingStrings[codingParameterGroup.Qualifier];
            // A group with no coding string yields no choices.
            if (codingString != null)
            {
                IEnumerable<IEnumerable<CodingChoice>> allChoices = codingParameterGroup.GetChoicesForCoding(codingString);

                foreach (IEnumerable<CodingChoice> codingChoices in allChoices)
                {
                    bool currentCodingFoundInServerConfig = false;
                    if (serverConfigurations != null)
                    {
                        // All over an empty set is true, so an empty candidate counts as found
                        // whenever any server configuration exists.
                        currentCodingFoundInServerConfig = serverConfigurations.Any(configuration => codingChoices.All(
                            choice => configuration.SettingItems.Any(
                            setting => setting.PartNumber.Equals(choice.Part))));
                    }

                    // Example: candidates {A,B,C} unfound, {D} unfound, {E,F} found. {A,B,C} is
                    // taken first. {D} replaces it because it is shorter and nothing found is held
                    // yet. {E,F} replaces {D} because it is found. The result is E and F, and a
                    // later, shorter unfound set could not displace it.
                    if (bestGuess.Count == 0
                        || (currentCodingFoundInServerConfig && !bestGuessFoundInServerConfig)
                        || ((codingChoices.Count() < bestGuess.Count) && !bestGuessFoundInServerConfig)
                        || ((codingChoices.Count() < bestGuess.Count) && bestGuessFoundInServerConfig == true && currentCodingFoundInServerConfig == true))
                    {
                        bestGuess.Clear();
                        bestGuess.AddRange(codingChoices.ToArray());
                        bestGuessFoundInServerConfig = currentCodingFoundInServerConfig;
                    }
                }
            }

            foreach (CodingChoice codingChoice in bestGuess)
            {
                yield return codingChoice;                
            }
        }

        /// <summary>
        /// Marks only parameters that have a value before saving, then marks every parameter
        /// afterwards, so after the call all are marked whatever their earlier state. Disposing the
        /// writer closes the memory stream, but ToArray still returns its contents.
        /// </summary>
        public static void SaveSettings(ParameterCollection parameters, string path, string fileName, ParameterFileFormat format)
        {
            MemoryStream stream = new MemoryStream();
            foreach (Parameter parameter in parameters)
            {
                parameter.Marked = (parameter.Value != null);
            }
            using (StreamWriter writer = new StreamWriter(stream))
            {
                parameters.Save(writer, format, false);
            }
            foreach (Parameter parameter in parameters)
            {
                parameter.Marked = true;
            }

            string parameterFileName = FileEncryptionProvider.EncryptFileName(Path.Combine(path, fileName));
            FileEncryptionProvider.WriteEncryptedFile(stream.ToArray(), parameterFileName, true);
        }

        /// <summary>
        /// Reads and decrypts the file from the given folder. When the read returns null, nothing
        /// is loaded and the parameters stay as they were.
        /// </summary>
        public static void LoadSettings(string path, string file, ParameterFileFormat format, ParameterCollection parameters, StringDictionary unknownList)
        {
            string parameterFileName = FileEncryptionProvider.EncryptFileName(Path.Combine(path, file));
            byte[] content = FileEncryptionProvider.ReadEncryptedFile(parameterFileName, true);
            if (content != null)
            {
                MemoryStream stream = new MemoryStream(content);
                using (StreamReader parReader = new StreamReader(stream))
                {
                    parameters.Load(parReader, format, unknownList, false);
                }
            }
        }

        /// <summary>
        /// Returns the first unit that IsSameIdentification accepts for the pair, or null. The list
        /// must be non-null.
        /// </summary>
        private static UnitInformation GetUnit(Collection<UnitInformation> list, string esn, string vin)
        {
            return list.Where(x => x.IsSameIdentification(esn, vin)).FirstOrDefault();
        }

    	/// <summary>
    	/// Finds a unit as GetUnit does, then fills in an engine number or vehicle identity the
    	/// unit lacks from the lookup values. Example: a unit stored with VIN V1 and no engine
    	/// number, looked up with E1 and V1, comes back with engine number E1, provided
    	/// IsSameIdentification accepted the pair.
    	/// </summary>
    	private static UnitInformation GetAndUpdateUnit(Collection<UnitInformation> units, string esn, string vin)
        {
            UnitInformation unit = GetUnit(units, esn, vin);
            if (unit != null)
            {
                if (!Utility.IsProvided(unit.EngineNumber) && Utility.IsProvided(esn))
                {
                    unit.EngineNumber = esn;
                }

                if (!Utility.IsProvided(unit.VehicleIdentity) && Utility.IsProvided(vin))
                {
                    unit.VehicleIdentity = vin;
                }
            }
            return unit;
        }

        /// <summary>
        /// Target for AutoSaveSettings: the upload folder for server transfer, or the local history
        /// folder.
        /// </summary>
        public enum AutoSaveDestination
        {
            ToServer,
            ToLocalHistory,
        }

        /// <summary>
        /// Reasons attached to prohibited channels. Within one rebuild, UpdateProhibitedChannels
        /// gives each channel at most one reason.
        /// </summary>
        public enum ProhibitReason
        {
            LastServicedDataMismatch,
            LastServicedDataMissing,
            IncompatibilityTableMissing,
            ApplicationCannotEditParameters,
        }

        /// <summary>
        /// Chooses what GetUploadUnits collects: settings files, generic files, or user-requested
        /// files.
        /// </summary>
        public enum UploadType
        {
            Settings,
            Generic,
            Requested,
        }

        /// <summary>
        /// Requested merges the user's upload requests into the units. Settings and Generic scan
        /// every file in the upload folder, decrypt each name and parse it as that kind of file,
        /// skipping names that do not parse. Units already in uploads are reused. A new unit gets
        /// PendingUpload for a settings file of a stored unit with Ok status, and Upload otherwise.
        /// </summary>
        public void GetUploadUnits(Collection<UnitInformation> uploads, UploadType type)
        {
            if (type == UploadType.Requested)
            {
                AddRequestsToUploadUnits(uploads, this.userRequestedUploads);
            }
            else
            {
                string[] files = Directory.GetFiles(Directories.DrumrollUploadData, "*.*");
                foreach (string file in files)
                {
                    string encryptedFileName = FileEncryptionProvider.DecryptFileName(Path.GetFileName(file));
                    // The file type passed to the parser decides which naming scheme is valid, so
                    // the same folder yields different sets for Settings and Generic.
                    FileNameInformation info = FileNameInformation.FromName(encryptedFileName, (type == UploadType.Generic)? FileNameInformation.FileType.Generic : FileNameInformation.FileType.Settings);

                    if (type == UploadType.Settings)
                    {
                        if (info.Valid)
                        {
                            // Every settings file found here gets the literal settings type
                            // "server".
                            SettingsInformation file_info = new SettingsInformation(info.Device, "server", encryptedFileName);

                            UnitInformation knownUnit = GetAndUpdateUnit(uploads, info.EngineSerialNumber, info.VehicleIdentity);

                            if (knownUnit == null)
                            {
                                UnitInformation sameISOUnit = GetUnit(this.unitInformation, info.EngineSerialNumber, info.VehicleIdentity);

                                // Only a new upload unit's status depends on the stored units; an
                                // entry already in uploads keeps its status.
                                if (sameISOUnit != null && sameISOUnit.Status == EvroRia.Net.UnitInformation.UnitStatus.Ok)
                                {
                                    knownUnit = new UnitInformation(info.EngineSerialNumber, info.VehicleIdentity, EvroRia.Net.UnitInformation.UnitStatus.PendingUpload);
                                }
                                else
                                {
                                    knownUnit = new UnitInformation(info.EngineSerialNumber, info.VehicleIdentity, EvroRia.Net.UnitInformation.UnitStatus.Upload);
                                }

                                uploads.Add(knownUnit);
                            }

                            knownUnit.SettingsInformation.Add(file_info);
                        }
                    }
                    else if (type == UploadType.Generic)
                    {
                        if (info.Valid)
                        {
                            UnitInformation knownUnit = GetAndUpdateUnit(uploads, info.EngineSerialNumber, info.VehicleIdentity);
                            if (knownUnit == null)
                            {
                                knownUnit = new UnitInformation(info.EngineSerialNumber, info.VehicleIdentity, EvroRia.Net.UnitInformation.UnitStatus.Upload);
                                uploads.Add(knownUnit);
                            }

                            knownUnit.GenericFiles.Add(encryptedFileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Installs a server response archive. response.xml drives the depot steps and
        /// edexresponse.xml the Edex steps, sharing a 13-step progress bar (1 to 6 depot, 7 to 13
        /// Edex). If either installed data files, SAPI rescans flash files and missing firmware
        /// details are filled in. With the broker, an encoded licensee.xml is applied. Then
        /// DataUpdated fires and the prohibited list is rebuilt. If neither XML was present,
        /// FileLoadException is thrown after any license handling.
        /// </summary>
        public void UnpackResponseZip(byte[] completeContent, ArrayList errors, IProgressBar progress)
        {
            bool exists = false;
            bool depotXmlExtracted = false;
            bool edexXmlExtracted = false;

            progress.OverallStatusText = Resources.ServerDataManager_Progress_UnpackingData;
            progress.Maximum = 13;
            progress.Value = 0;

            // Cleared first, so a patch reference from an earlier response does not survive a
            // response that lacks one.
            this.externalPatchReference = null;

            byte[] depotContent = Utility.Unzip(completeContent, "response.xml", errors);
            if (depotContent != null)
            {
                depotXmlExtracted = this.ExtractDepotXml(completeContent, depotContent, errors, progress);
                exists = true;
            }

            byte[] edexContent = Utility.Unzip(completeContent, "edexresponse.xml", errors);
            if (edexContent != null)
            {
                edexXmlExtracted = this.ExtractEdexXml(completeContent, edexContent, errors, progress);
                exists = true;
            }

            // The extract flags are true only when firmware, dataset or response data files were
            // unpacked, while exists only records that a manifest was present. A manifest that
            // installed nothing skips the rescan.
            if (depotXmlExtracted || edexXmlExtracted)
            {
                if (SapiManager.GlobalInstance != null && SapiManager.GlobalInstance.Sapi != null)
                {
                    progress.ComponentStatusText = Resources.ServerDataManager_Progress_RefreshFlashFiles;
                    SapiManager.GlobalInstance.Sapi.RefreshFlashFiles();
                    ImproveFirmwareXmlData();
                }
            }

            if (NetworkSettings.GlobalInstance.UseDLBroker)
            {
                try
                {
                    byte[] licenseData = Utility.Unzip(completeContent, "licensee.xml", errors);
                    // The entry's text is Base64; it is decoded to bytes and passed through
                    // CodeBytes before being parsed as XML. A missing entry yields null, and the
                    // license step is skipped.
                    byte[] licenseContent = licenseData != null ? EncryptionProvider.CodeBytes(System.Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(licenseData)), 0, false, 3) : null;

                    if (licenseContent != null)
                    {
                        progress.ComponentStatusText = Resources.ServerDataManager_Progress_Registration;
                        this.ExtractToolLicense(licenseContent, errors);
                    }
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    // A cryptographic failure during decoding is rethrown as a checksum error that
                    // carries the original exception's text. This aborts the rest of the unpack,
                    // including DataUpdated and the prohibited-list rebuild.
                    throw new InvalidChecksumException("checksum failure licensee.xml" + ex);
                }
            }

            if (exists)
            {
                if (this.DataUpdated != null)
                {
                    this.DataUpdated(this, new System.EventArgs());
                }

                // Rebuilt after DataUpdated because new unit data or tables can change which
                // channels are barred.
                UpdateProhibitedChannels();

                progress.ComponentStatusText = Resources.LabelCompleted;
            }
            else
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_CouldNotUnpackResponseXml;
                throw new FileLoadException(Resources.ServerDataManager_Progress_CouldNotUnpackResponseXml);
            }
        }

        /// <summary>
        /// For firmware entries that lack a description or version, finds the flash file with the
        /// same file name, ignoring case. It then takes the first flash meaning, across the file's
        /// areas in order, whose key equals the entry's key: its Description fills a missing
        /// description and its Name a missing version. Present values are never overwritten, and
        /// the firmware file is rewritten only if something changed.
        /// </summary>
        private void ImproveFirmwareXmlData()
        {
            bool hasImproved = false;
            //Improve existing firmware.xml data.
            Sapi sapi = Sapi.GetSapi();
            foreach (FirmwareInformation information in this.firmwareInformation.Cast<FirmwareInformation>().Where(information => string.IsNullOrEmpty(information.Description) || string.IsNullOrEmpty(information.Version)))
            {
                FlashFile file = sapi.FlashFiles.FirstOrDefault(flashFile => string.Compare(Path.GetFileName(flashFile.FileName), information.FileName, StringComparison.OrdinalIgnoreCase) == 0);
                if (file != null)
                {
                    List<FlashMeaning> meanings = file.FlashAreas.Select(
                        flashArea => flashArea.FlashMeanings.FirstOrDefault(
                            fm => fm.FlashKey.Equals(information.Key))).Where(flashMeaning => flashMeaning != null).ToList();

                    if (meanings.Count > 0)
                    {
                        if (string.IsNullOrEmpty(information.Description))
                        {
                            information.Description = meanings[0].Description;
                            hasImproved = true;
                        }

                        if (string.IsNullOrEmpty(information.Version))
                        {
                            information.Version = meanings[0].Name;
                            hasImproved = true;
                        }
                    }                    
                }
            }

            if (hasImproved)
            {
                FirmwareXmlDocument.Serialize(Directories.DrumrollFirmwareFile, this.firmwareInformation);
            }
        }

        /// <summary>
        /// Processes the depot manifest sections in a fixed order: components, diagnosis
        /// descriptions, firmware, compatibility table, unit responses, license. Missing sections
        /// are skipped, but the progress value still advances. Returns true when firmware files or
        /// response dataset files were unpacked.
        /// </summary>
        private bool ExtractDepotXml(byte[] completeContent, byte[] manifestContent, ArrayList errors, IProgressBar progress)
        {
            bool exists = false;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            using (MemoryStream stream = new MemoryStream(manifestContent))
            {
                doc.Load(stream);
            }

            XmlNode file = doc.SelectSingleNode("/file");

            XmlNode softwarecomponents = file.SelectSingleNode("versiondata/softwarecomponents");
            if (softwarecomponents != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_Components;
                this.ExtractSoftwareComponents(completeContent, softwarecomponents, errors);
            }
            progress.Value = 1;

            XmlNode diagnosisDescriptionsNode = file.SelectSingleNode("versiondata/diagnosisdescriptions");
            if (diagnosisDescriptionsNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_DiagnosisDescriptions;
                this.ExtractDiagnosisDescriptions(completeContent, diagnosisDescriptionsNode, errors);
            }
            progress.Value = 2;

            XmlNode firmwareFilesNode = file.SelectSingleNode("versiondata/firmwarefiles");
            if (firmwareFilesNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_FirmwareFiles;
                exists |= this.ExtractFirmwareFiles(completeContent, firmwareFilesNode, DeviceInformation.DeviceDataSource.Depot, errors);
            }
            progress.Value = 3;

            XmlNode compatibilityTableNode = file.SelectSingleNode("versiondata/compatibilitytable");
            if (compatibilityTableNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_DepotCompatibilityTable;
                this.ExtractCompatibilityTable(compatibilityTableNode, errors);
            }
            progress.Value = 4;

            XmlNode responsesNode = file.SelectSingleNode("responses");
            if (responsesNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_UnitInformation;
                exists |= this.ExtractDepotResponses(completeContent, responsesNode, errors);
            }
            progress.Value = 5;

            XmlNode licenseNode = file.SelectSingleNode("license");
            // With the broker the license element is ignored; licensee.xml supplies the license
            // instead.
            if (licenseNode != null && !NetworkSettings.GlobalInstance.UseDLBroker)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_Registration;
                ExtractLicense(licenseNode, errors);
            }
            progress.Value = 6;

            return exists;
        }

        /// <summary>
        /// Edex counterpart of ExtractDepotXml, with its own order: diagnosis descriptions, coding
        /// files, firmware, dataset files, compatibility table, incompatibility table, responses.
        /// Only firmware and dataset unpacking affect the result; responses update units but not
        /// the return value.
        /// </summary>
        private bool ExtractEdexXml(byte[] completeContent, byte[] manifestContent, ArrayList errors, IProgressBar progress)
        {
            bool exists = false;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            using (MemoryStream stream = new MemoryStream(manifestContent))
            {
                doc.Load(stream);
            }

            XmlNode file = doc.SelectSingleNode("/file");

            XmlNode diagnosisDescriptionsNode = file.SelectSingleNode("versiondata/diagnosisdescriptions");
            if (diagnosisDescriptionsNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_DiagnosisDescriptions;
                this.ExtractDiagnosisDescriptions(completeContent, diagnosisDescriptionsNode, errors);
            }
            progress.Value = 7;

            XmlNode codingDescriptionsNode = file.SelectSingleNode("versiondata/codingdescriptions");
            if (codingDescriptionsNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_CodingFiles;
                this.ExtractCodingFiles(completeContent, codingDescriptionsNode, errors);
            }
            progress.Value = 8;

            XmlNode firmwareFilesNode = file.SelectSingleNode("versiondata/firmwarefiles");
            if (firmwareFilesNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_FirmwareFiles;
                exists |= this.ExtractFirmwareFiles(completeContent, firmwareFilesNode, DeviceInformation.DeviceDataSource.Edex, errors);                
            }
            progress.Value = 9;

            XmlNode fileFormatFilesNode = file.SelectSingleNode("versiondata/datasetfiles");
            if (fileFormatFilesNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_DatasetFiles;
                exists |= ExtractDatasetFiles(completeContent, fileFormatFilesNode, errors);
            }
            progress.Value = 10;

            XmlNode edexCompatibilityTableNode = file.SelectSingleNode("versiondata/edexcompatibilitytables");
            if (edexCompatibilityTableNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_EdexCompatibilityTable;
                this.ExtractEdexCompatibilityTable(edexCompatibilityTableNode, errors);
            }
            progress.Value = 11;

            XmlNode edexIncompatibilityTableNode = file.SelectSingleNode("versiondata/edexincompatibilitytables");
            if (edexIncompatibilityTableNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_EdexIncompatibilityTable;
                this.ExtractEdexIncompatibilityTable(edexIncompatibilityTableNode, errors);
            }
            progress.Value = 12;

            XmlNode responsesNode = file.SelectSingleNode("responses");
            if (responsesNode != null)
            {
                progress.ComponentStatusText = Resources.ServerDataManager_Progress_UnitInformation;
                this.ExtractEdexResponses(completeContent, responsesNode, errors);
            }
            progress.Value = 13;

            return exists;
        }

        private void ExtractSoftwareComponents(byte[] completeContent, XmlNode softwareComponentsNode, ArrayList errors)
        {
            //first - identify external reference patch, and record for later calls
            foreach (XmlNode softwarecomponent in softwareComponentsNode.ChildNodes)
            {
                string application = Utility.GetAttribute(softwarecomponent, "name");
                string version = Utility.GetAttribute(softwarecomponent, "version");
                string filename = Utility.GetAttribute(softwarecomponent, "filename");
                string status = Utility.GetAttribute(softwarecomponent, "status");
                // Only status "1002" or "1003" leads to installation. Any other status value is
                // reported in errors, and nothing is installed for that component.
                switch (status)
                {
                    case "1002":
                    case "1003":
                        // A file name containing HTTP, in any case, becomes the external patch
                        // location; the Uri constructor throws if it is not a valid absolute URI.
                        // Otherwise the archive entry is unzipped into the download folder, but
                        // only if its path stays inside that folder.
                        if (filename.Length > 0 && filename.ToUpper(CultureInfo.CurrentCulture)
                            .Contains("HTTP"))
                        {
                            this.externalPatchReference = new Uri(filename.ToString());
                        }
                        else if (CombineWithinFolder(Directories.DrumrollDownloadData, filename, errors) != null)
                        {
                            // Extract the files and leave the EXEs behind for inspection.
                            Utility.Unzip(completeContent, filename, Directories.DrumrollDownloadData, false, errors);
                        }
                        break;
                    default:
                        errors.Add(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.ServerDataManager_ComponentHasStatusAndWillNotBeInstalled,
                            application,
                            filename,
                            status));
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts the Edex table only if it parsed and has a non-empty version; it then replaces
        /// the loaded table and is saved. Otherwise the previous table stays and an error is
        /// recorded.
        /// </summary>
        private void ExtractEdexCompatibilityTable(XmlNode edexCompatibilityTableNode, ArrayList errors)
        {
            EdexCompatibilityTable edexCompatibilityTable = EdexCompatibilityTable.Deserialize(edexCompatibilityTableNode);

            if (edexCompatibilityTable != null && !string.IsNullOrEmpty(edexCompatibilityTable.Version))
            {
                this.edexCompatibilityTable = edexCompatibilityTable;
                EdexCompatibilityXmlDocument.Serialize(Directories.EdexSoftwareCompatibilityCheckFile, this.edexCompatibilityTable);
            }
            else
            {
                errors.Add(Resources.ServerDataManager_CompatibilityTableSuppliedByEdexWasInvalid);
            }
        }

        /// <summary>
        /// Accepts any table that parsed, with no version check. A null result keeps the previous
        /// table and records an error.
        /// </summary>
        private void ExtractEdexIncompatibilityTable(XmlNode edexIncompatibilityTableNode, ArrayList errors)
        {
            EdexIncompatibilityTable edexIncompatibilityTable = EdexIncompatibilityTable.Deserialize(edexIncompatibilityTableNode);

            if (edexIncompatibilityTable != null)
            {
                this.edexIncompatibilityTable = edexIncompatibilityTable;
                EdexIncompatibilityXmlDocument.Serialize(Directories.EdexSoftwareIncompatibilityCheckFile, this.edexIncompatibilityTable);
            }
            else
            {
                errors.Add(Resources.ServerDataManager_IncompatibilityTableSuppliedByEdexWasInvalid);
            }
        }

        /// <summary>
        /// A depot table must have a version above zero to replace the current one. Version 0 or a
        /// parse failure keeps the old table and records an error.
        /// </summary>
        private void ExtractCompatibilityTable(XmlNode compatibilityTableNode, ArrayList errors)
        {
            CompatibilityTable compatibilityTable = CompatibilityTable.Deserialize(compatibilityTableNode);

			if (compatibilityTable != null && compatibilityTable.Version > 0)
			{
				this.compatibilityTable = compatibilityTable;
                CompatibilityXmlDocument.Serialize(Directories.SoftwareCompatibilityCheckFile, this.compatibilityTable);
			}
			else
			{
                errors.Add(Resources.ServerDataManager_CompatibilityTableSuppliedByServerWasInvalid);
			}
        }

        /// <summary>
        /// For each entry whose status is the OK resource or empty and that passes the archive
        /// consistency check, records a target path in the CBF folder. If SAPI knows the device,
        /// its current description file is also scheduled for removal. Entries with any other
        /// status are reported instead. All changes then happen in one SAPI restart inside
        /// ExtractCaesarFiles.
        /// </summary>
        private void ExtractDiagnosisDescriptions(byte[] completeContent, XmlNode diagnosisDescriptionsNode, ArrayList errors)
        {
            Sapi sapi = Sapi.GetSapi();
            List<string> caesarFilesToDelete = new List<string>();
            List<string> caesarFilesToUnzip = new List<string>();
            foreach (XmlNode diagnosisdescription in diagnosisDescriptionsNode.ChildNodes)
            {
                string device = Utility.GetAttribute(diagnosisdescription, "device");
                string version = Utility.GetAttribute(diagnosisdescription, "version");
                string filename = Utility.GetAttribute(diagnosisdescription, "filename");
                string status = Utility.GetAttribute(diagnosisdescription, "status");
                if (status == Resources.UnitInformationOK || string.IsNullOrEmpty(status))
                {
                    if (Utility.CheckUnzipConsistency(completeContent, filename, errors))
                    {
                        string target = CombineWithinFolder(sapi.ConfigurationItems["CBFFiles"].Value, filename, errors);
                        if (target != null)
                        {
                            Ecu ecu = sapi.Ecus[device];
                            if (ecu != null)
                            {
                                caesarFilesToDelete.Add(Path.Combine(sapi.ConfigurationItems["CBFFiles"].Value, ecu.DescriptionFileName));
                            }
                            caesarFilesToUnzip.Add(target);
                        }
                    }
                }
                else
                {
                    errors.Add(string.Format(CultureInfo.CurrentCulture, Resources.ServerDataManager_DiagnosisDescriptionHasStatus, device, filename, status));
                }
            }

            this.ExtractCaesarFiles(
                completeContent,
                caesarFilesToDelete,
                caesarFilesToUnzip,
                errors);
        }

        /// <summary>
        /// Schedules every coding file currently bound to the named device for removal, and the new
        /// file for unpacking into the CCF folder. No status attribute is checked here.
        /// </summary>
        private void ExtractCodingFiles(byte[] completeContent, XmlNode codingFilesNode, ArrayList errors)
        {
            Sapi sapi = Sapi.GetSapi();
            List<string> caesarFilesToDelete = new List<string>();
            List<string> caesarFilesToUnzip = new List<string>();
            foreach (XmlNode codingfile in codingFilesNode.ChildNodes)
            {
                string device = Utility.GetAttribute(codingfile, "device");
                string filename = Utility.GetAttribute(codingfile, "filename");
                if (Utility.CheckUnzipConsistency(completeContent, filename, errors))
                {
                    string target = CombineWithinFolder(sapi.ConfigurationItems["CCFFiles"].Value, filename, errors);
                    if (target != null)
                    {
                        List<CodingFile> files = sapi.CodingFiles
                            .Where(codingFile => codingFile.Ecus.Any(ecu => ecu != null && ecu.Name.Equals(device)))
                            .ToList();

                        caesarFilesToDelete.AddRange(files.Select(codingFile => codingFile.FileName));
                        caesarFilesToUnzip.Add(target);
                    }
                }
            }

            this.ExtractCaesarFiles(
                completeContent,
                caesarFilesToDelete,
                caesarFilesToUnzip,
                errors);
        }

        /// <summary>
        /// Replaces description or coding files while SAPI is shut down. The order is: close
        /// connections and pump messages, exit SAPI, back up each old file as .bak and delete it,
        /// unzip the new files, restart SAPI. Nothing happens when both lists are empty. On success
        /// the .bak copies remain on disk.
        /// </summary>
        private void ExtractCaesarFiles(byte[] completeContent, List<string> caesarFilesToDelete, List<string> caesarFilesToUnzip, ArrayList errors)
        {
            Sapi sapi = Sapi.GetSapi();
            if (caesarFilesToDelete.Count > 0 || caesarFilesToUnzip.Count > 0)
            {
                if (HttpTransfer.NetworkSettings.Debug)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Restarting S-API to perform the following operations:\r\n");
                    foreach (string fileToDelete in caesarFilesToDelete)
                    {
                        sb.AppendFormat("- Remove {0}\r\n", fileToDelete);
                    }
                    foreach (string fileToUnzip in caesarFilesToUnzip)
                    {
                        sb.AppendFormat("- Add {0}\r\n", fileToUnzip);
                    }
                    StatusLog.Add(new StatusMessage(sb.ToString(), StatusMessageType.ServerError, this));
                }

                // Close communications to avoid file access violation in case
                // user starts a communications session while server data is
                // being extracted.
                SapiManager.GlobalInstance.CloseAllConnections();
                // Lets queued window messages be processed before SAPI exits.
                Application.DoEvents();

                sapi.Exit();

                foreach (string fileToDelete in caesarFilesToDelete)
                {
                    FileManagement.EnsureWritePossible(fileToDelete);

                    string tempfile = fileToDelete + ".bak";
                    // Copies with overwrite and then deletes, rather than moving, so a .bak left
                    // from an earlier run does not block the backup.
                    File.Copy(fileToDelete, tempfile, true);
                    File.Delete(fileToDelete);
                }

                foreach (string fileToUnzip in caesarFilesToUnzip)
                {
                    Utility.Unzip(
                        completeContent,
                        Path.GetFileName(fileToUnzip),
                        Path.GetDirectoryName(fileToUnzip),
                        false, errors);
                }

                try
                {
                    SapiManager.GlobalInstance.ResetSapi();
                }
                catch (CaesarException)
                {
                    // If an exception has occurred while building S-API then the bad CESAR file
                    // has been left in the configuration files directory.  Remove the bad
                    // files just unzipped and restore the previous files.
                    foreach (string fileToUnzip in caesarFilesToUnzip)
                    {
                        // New files are removed before the backups are restored. When a new file
                        // has the same name as an old one, the restored file is therefore not
                        // deleted afterwards.
                        File.Delete(fileToUnzip);
                    }

                    foreach (string fileToDelete in caesarFilesToDelete)
                    {
                        string tempFile = fileToDelete + ".bak";
                        File.Copy(tempFile, fileToDelete, true);
                        File.Delete(tempFile);
                    }

                    SapiManager.GlobalInstance.ResetSapi();

                    // After restoring the old files and restarting SAPI with them, the original
                    // CaesarException is rethrown unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Rejects names that leave the target folder. Example: folder C:\Data with name ..\x.cbf
        /// resolves to C:\x.cbf, which does not start with C:\Data\, so it is rejected; x.cbf
        /// resolves to C:\Data\x.cbf and is returned. The trailing separator stops C:\Data2\x.cbf
        /// from passing as inside C:\Data. An absolute name replaces the folder in Path.Combine and
        /// is checked the same way. Case is ignored.
        /// </summary>
        private static string CombineWithinFolder(string folder, string fileName, ArrayList errors)
        {
            string combined = Path.Combine(folder, fileName);
            // An empty folder is measured against the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            if (!string.IsNullOrEmpty(combined) && Path.GetFullPath(combined).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return combined;
            }
            errors.Add(string.Format(CultureInfo.InvariantCulture, "The file name {0} does not lie within {1}.", fileName, folder));
            return null;
        }

        /// <summary>
        /// Unpacks one archive entry over newPath, keeping a .bak copy when a file already exists.
        /// If unzipping fails, the copy is restored and removed; after success the .bak stays.
        /// Returns whether the unzip succeeded.
        /// </summary>
        private static bool UnzipCFF(byte[] completeContent, string newPath, ArrayList errors)
        {
            bool exists = false;
            string tempfile = string.Empty;

            bool replacing = File.Exists(newPath);
            if (replacing)
            {
                FileManagement.EnsureWritePossible(newPath);

                tempfile = newPath + ".bak";
                File.Copy(newPath, tempfile, true);
            }

            if (Utility.Unzip(completeContent, Path.GetFileName(newPath), Path.GetDirectoryName(newPath), false, errors))
            {
                exists = true;
            }

            if (replacing && !exists)
            {
                File.Copy(tempfile, newPath, true);
                File.Delete(tempfile);
            }

            return exists;
        }

        /// <summary>
        /// Installs each listed firmware file whose status is OK or empty, and records its entry.
        /// Depot data replaces an existing entry with the same version, and Edex data one with the
        /// same key; with no match, or no version or key, the entry is simply added. Other statuses
        /// are reported. The firmware file is rewritten even if nothing changed. Returns true if
        /// any file was unpacked.
        /// </summary>
        private bool ExtractFirmwareFiles(byte[] completeContent, XmlNode firmwareFilesNode, DeviceInformation.DeviceDataSource dataSource, ArrayList errors)
        {
            bool exists = false;
            Sapi sapi = Sapi.GetSapi();

            foreach (XmlNode firmwarefile in firmwareFilesNode.ChildNodes)
            {
                string status = Utility.GetAttribute(firmwarefile, "status");

                FirmwareInformation information = new FirmwareInformation(firmwarefile);

                if (status == "OK" || string.IsNullOrEmpty(status))
                {
                    string target = CombineWithinFolder(sapi.ConfigurationItems["CBFFiles"].Value, information.FileName, errors);
                    if (target != null && UnzipCFF(completeContent, target, errors))
                    {
                        exists = true;

                        FirmwareInformation existing = null;

                        if (dataSource == DeviceInformation.DeviceDataSource.Depot
                            && !string.IsNullOrEmpty(information.Version))
                        {
                            existing = GetFirmwareInformationForVersion(information.Version);
                        }
                        else if (dataSource == DeviceInformation.DeviceDataSource.Edex
                            && !string.IsNullOrEmpty(information.Key))
                        {
                            existing = GetFirmwareInformationForKey(information.Key);
                        }

                        if (existing != null)
                        {
                            this.firmwareInformation.Remove(existing);
                        }

                        this.firmwareInformation.Add(information);
                    }
                }
                else
                {
                    errors.Add(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.ServerDataManager_FirmwareFileHasStatus,
                            information.Device,
                            information.FileName,
                            status));
                }
            }

            FirmwareXmlDocument.Serialize(Directories.DrumrollFirmwareFile, this.firmwareInformation);

            return exists;
        }

        /// <summary>
        /// Extract the composite xml file from the response file and install the calibration and flash files.
        /// </summary>
        private static bool ExtractDatasetFiles(byte[] completeContent, XmlNode datasetFilesNode, ArrayList errors)
        {
            // Every child must have a filename attribute. Each name is unpacked into the CBF
            // folder if it stays inside it, and true is returned when at least one file unpacked.
            bool exists = false;
            Sapi sapi = Sapi.GetSapi();

            foreach (XmlNode dataSetFile in datasetFilesNode.ChildNodes)
            {
                string filename = dataSetFile.Attributes["filename"].Value;
                string target = CombineWithinFolder(sapi.ConfigurationItems["CBFFiles"].Value, filename, errors);
                if (target != null && UnzipCFF(completeContent, target, errors))
                {
                    exists = true;
                }
            }

            return exists;
        }

        /// <summary>
        /// Merges each response's unit into the stored units, through UpdateUnit on a match or by
        /// adding it. It then unpacks files named in the parsed response: dataset option files into
        /// the CBF folder, once per name, and settings files into the download folder. The unit
        /// file is rewritten at the end. Returns true when at least one dataset file was unpacked.
        /// </summary>
        private bool ExtractDepotResponses(byte[] completeContent, XmlNode responsesNode, ArrayList errors)
        {
            string fileName;
            Sapi sapi = Sapi.GetSapi();
            List<string> extractedFileNames = new List<string>();

            foreach (XmlNode response in responsesNode.ChildNodes)
            {
                UnitInformation unit = new UnitInformation(response);

                UnitInformation existing = GetUnit(this.unitInformation, unit.EngineNumber, unit.VehicleIdentity);

                if (existing != null)
                {
                    existing.UpdateUnit(unit, DeviceInformation.DeviceDataSource.Depot);
                }
                else
                {
                    this.unitInformation.Add(unit);
                }

                foreach (DeviceInformation deviceInformation in unit.DeviceInformation)
                {
                    foreach (var firmwareInformation in deviceInformation.FirmwareOptions)
                    {
                        foreach (DataSetOptionInformation dataSetInformation in firmwareInformation.DataSetOptions)
                        {
                            fileName = CombineWithinFolder(sapi.ConfigurationItems["CBFFiles"].Value, dataSetInformation.FileName, errors);

                            // A name is recorded only after a successful unzip, so a name that
                            // failed is tried again if another option lists it.
                            if( fileName != null && !extractedFileNames.Contains( dataSetInformation.FileName ) && UnzipCFF(completeContent, fileName, errors) ) 
                            {
                                extractedFileNames.Add( dataSetInformation.FileName );
                            }

							if (dataSetInformation.SettingsFileName != null && dataSetInformation.SettingsFileName.Length > 0
								&& CombineWithinFolder(Directories.DrumrollDownloadData, dataSetInformation.SettingsFileName, errors) != null)
							{
								Utility.Unzip(completeContent, dataSetInformation.SettingsFileName, Directories.DrumrollDownloadData, true, errors);
							}
                        }
                    }
                }

				foreach (SettingsInformation settingsInformation in unit.SettingsInformation)
				{
					if (CombineWithinFolder(Directories.DrumrollDownloadData, settingsInformation.FileName, errors) != null)
					{
						Utility.Unzip(completeContent, settingsInformation.FileName, Directories.DrumrollDownloadData, true, errors);
					}
				}
            }

            UnitXmlDocument.Serialize(Directories.DrumrollUnitFile, this.unitInformation);

            return extractedFileNames.Count > 0;
        }

        /// <summary>
        /// Builds one unit per response node from its Edex files, grouped by device. A device file
        /// with responseCode "0" is unpacked into the download folder. Any other device code, or a
        /// unit-level code other than "0", marks the unit ServerErrorOrWarning and adds an error.
        /// Attributes read through the indexer (device, responseCode, type, appid, vehicle,
        /// timestamp) must be present.
        /// </summary>
        private void ExtractEdexResponses(byte[] completeContent, XmlNode responsesNode, ArrayList errors)
        {
            foreach (XmlNode node in responsesNode.ChildNodes)
            {
                UnitInformation.UnitStatus retval = EvroRia.Net.UnitInformation.UnitStatus.Ok;
                // Keys are device names; files of the same device are appended to one collection
                // in document order.
                Dictionary<string, Collection<EdexFileInformation>> data = new Dictionary<string, Collection<EdexFileInformation>>();

                #region Unit Information

                XmlNode edexFilesNode = node.SelectSingleNode("edexfiles");
                if (edexFilesNode != null)
                {
                    foreach (XmlNode edexFileNode in edexFilesNode.ChildNodes)
                    {
                        string deviceName = edexFileNode.Attributes["device"].Value;
                        // Files with an empty device name are skipped entirely, neither unpacked
                        // nor recorded.
                        if (!string.IsNullOrEmpty(deviceName))
                        {
                            if (!data.ContainsKey(deviceName))
                            {
                                data.Add(deviceName, new Collection<EdexFileInformation>());
                            }

                            string fileName = Utility.GetAttribute(edexFileNode, "filename");
                            string responseCode = edexFileNode.Attributes["responseCode"].Value;
                            string description = Utility.GetAttribute(edexFileNode, "description");

                            if (responseCode.Equals("0"))
                            {
                                if (!string.IsNullOrEmpty(fileName)
                                    && CombineWithinFolder(Directories.DrumrollDownloadData, edexFileNode.Attributes["filename"].Value, errors) != null)
                                {
                                    Utility.Unzip(completeContent, edexFileNode.Attributes["filename"].Value, Directories.DrumrollDownloadData, true, true, errors);
                                }
                            }
                            else
                            {
                                retval = EvroRia.Net.UnitInformation.UnitStatus.ServerErrorOrWarning;
                                if (string.IsNullOrEmpty(description))
                                {
                                    description = "General failure gathering device data";
                                }
                                errors.Add(string.Format(CultureInfo.InvariantCulture, "Error returned from Edex: {0} - {1}", responseCode, description));
                            }

                            // Each file is recorded with its response code and description even
                            // when unpacking was skipped, so the unit keeps the per-device error
                            // state.
                            data[deviceName].Add(new EdexFileInformation(edexFileNode.Attributes["type"].Value, fileName, responseCode, description));
                        }
                    }
                }

                #region Response code

                string statusMessage = string.Empty;
                string responseString = node.Attributes["responseCode"].Value;
                if (!responseString.Equals("0"))
                {
                    retval = EvroRia.Net.UnitInformation.UnitStatus.ServerErrorOrWarning;
                    if (node.Attributes["description"] != null)
                    {
                        statusMessage = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", responseString, node.Attributes["description"].Value);
                    }
                    else
                    {
                        statusMessage = string.Format(CultureInfo.InvariantCulture, "{0} - General failure gathering unit data", responseString);
                    }
                    errors.Add(statusMessage);
                }
                #endregion

                #endregion

                string appid = node.Attributes["appid"].Value;
                string vehicle = node.Attributes["vehicle"].Value; 
                string engine = Utility.GetAttribute(node, "engine");
                DateTime timestamp = Utility.TimeFromEdexString(node.Attributes["timestamp"].Value);

                // The unit-level status message stays empty unless the unit's own code is
                // non-zero. Device errors alone change the status but not the message.
                UnitInformation ui = new UnitInformation(engine, vehicle, timestamp, retval, statusMessage, appid, data);

                // An existing unit is updated with Edex as the data source; a new one is appended.
                // The unit file is rewritten once, after all nodes.
                UnitInformation existing = GetUnit(this.unitInformation, ui.EngineNumber, ui.VehicleIdentity);
                if (existing != null)
                {
                    existing.UpdateUnit(ui, DeviceInformation.DeviceDataSource.Edex);
                }
                else
                {
                    this.unitInformation.Add(ui);
                }

            }

            UnitXmlDocument.Serialize(Directories.DrumrollUnitFile, this.unitInformation);
        }

        /// <summary>
        /// Reads read level, write level and expiry days, which must be present and integer, plus
        /// an optional user message, and passes them to ServerRegistration. Validity is checked
        /// even when licenseNode is null, so an invalid existing registration is still reported.
        /// </summary>
        private static void ExtractLicense(XmlNode licenseNode, ArrayList errors)
        {
            if (licenseNode != null)
            {
                int read = Convert.ToInt32(licenseNode.Attributes["readlevel"].Value, CultureInfo.InvariantCulture);
                int write = Convert.ToInt32(licenseNode.Attributes["writelevel"].Value, CultureInfo.InvariantCulture);
                int expirydays = Convert.ToInt32(licenseNode.Attributes["expirydays"].Value, CultureInfo.InvariantCulture);
                XmlNode message = licenseNode.SelectSingleNode("usermessage");
                string userMessage = string.Empty;
                if (message != null)
                {
                    userMessage = message.InnerText;
                }

                ServerRegistration.PopulateFromServerData(read, write, expirydays, userMessage);
            }

            if (!ServerRegistration.GlobalInstance.Valid)
            {
                errors.Add(Resources.ServerDataManager_LicenseSuppliedByServerWasInvalid);
            }
        }

        /// <summary>
        /// Parses the decoded tool license. A valid license sets read level, write level and
        /// expiry, with no user message. With branding, a change from the last valid license sets
        /// RequiresRestart, and the license is saved and becomes the new reference. An invalid
        /// license locks registration out and deletes the stored license file. Either way it
        /// becomes the current license.
        /// </summary>
        private void ExtractToolLicense(byte[] content, ArrayList errors)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            using (MemoryStream stream = new MemoryStream(content))
            {
                doc.Load(stream);
            }

            // SelectSingleNode returns null when the path is absent, and that null is passed to
            // the constructor as is.
            XmlNode file = doc.SelectSingleNode("DrumrollFile/license");

            ToolLicenseInformation information = new ToolLicenseInformation(file);
            if (information != null)
            {
                if (information.IsValid)
                {
                    int write = information.ToolLicenseTerms.WriteLevel;
                    int read = information.ToolLicenseTerms.ReadLevel;

                    // Tool license information replaces all permissions granted to
                    // user accounts.
                    ServerRegistration.PopulateFromServerData(read, write, information.ToolLicenseTerms.ExpiryDays, null);

                    if (!ServerRegistration.GlobalInstance.Valid)
                    {
                        errors.Add(Resources.ServerDataManager_LicenseSuppliedByServerWasInvalid);
                    }

                    if (ApplicationInformation.UseToolLicenseBranding)
                    {
                        if (lastValidToolLicenseInformation != null && !information.HasEquivalentProperties(lastValidToolLicenseInformation))
                        {
                            information.RequiresRestart = true;
                        }

                        ToolLicenseXmlDocument.Serialize(Directories.DrumrollToolLicenseFile, information);
                        lastValidToolLicenseInformation = information;
                    }
                }
                else
                {
                    ServerRegistration.Lockout();
                    File.Delete(FileEncryptionProvider.EncryptFileName(Directories.DrumrollToolLicenseFile));
                }

                toolLicenseInformation = information;
            }
        }

        #endregion ClientFile XML Handling

        #region Info Methods

        /// <summary>
        /// Codes starting with VD or DL, in any case, are returned unchanged. The listed E codes
        /// map to localized texts; any other code is wrapped in the unknown-error text.
        /// </summary>
        public static string GetServerErrorText(string error)
        {
            if (error.StartsWith("VD", StringComparison.OrdinalIgnoreCase)
                || error.StartsWith("DL", StringComparison.OrdinalIgnoreCase))
            {
                return error;
            }

            switch (error)
            {
                // Client Request File
                case "E100": return Resources.ServerDataManager_E100;
                case "E101": return Resources.ServerDataManager_E101;
                case "E103": return Resources.ServerDataManager_E103;
                case "E105": return Resources.ServerDataManager_E105;
                case "E107": return Resources.ServerDataManager_E107;
                case "E109": return Resources.ServerDataManager_E109;
                case "E114": return Resources.ServerDataManager_E114;
                case "E115": return Resources.ServerDataManager_E115;
                case "E116": return Resources.ServerDataManager_E116;
                case "E117": return Resources.ServerDataManager_E117;
                case "E118": return Resources.ServerDataManager_E118;
                case "E119": return Resources.ServerDataManager_E119;

                // Depot
                case "E012": return Resources.ServerDataManager_E012;
                case "E021": return Resources.ServerDataManager_E021;
                case "E058": return Resources.ServerDataManager_E058;

                // Flash File Headers
                case "E215": return Resources.ServerDataManager_E215;
                case "E216": return Resources.ServerDataManager_E216;
                case "E217": return Resources.ServerDataManager_E217;
                case "E219": return Resources.ServerDataManager_E219;
                case "E221": return Resources.ServerDataManager_E221;
                case "E222": return Resources.ServerDataManager_E222;
                case "E223": return Resources.ServerDataManager_E223;
                case "E224": return Resources.ServerDataManager_E224;
                case "E235": return Resources.ServerDataManager_E235;
                case "E242": return Resources.ServerDataManager_E242;
                case "E244": return Resources.ServerDataManager_E244;

                // Reflash
                case "E368": return Resources.ServerDataManager_E368;

                // ZIP Error Codes
                case "E500": return Resources.ServerDataManager_E500;
                case "E501": return Resources.ServerDataManager_E501;
                case "E502": return Resources.ServerDataManager_E502;
                case "E503": return Resources.ServerDataManager_E503;
                case "E504": return Resources.ServerDataManager_E504;
                case "E505": return Resources.ServerDataManager_E505;
                case "E506": return Resources.ServerDataManager_E506;
                case "E507": return Resources.ServerDataManager_E507;
                case "E508": return Resources.ServerDataManager_E508;
                case "E509": return Resources.ServerDataManager_E509;
                case "E510": return Resources.ServerDataManager_E510;

                default: return
                      string.Format(CultureInfo.CurrentCulture, Resources.ServerDataManager_Exxx_Unknown, error);
            }
        }

        /// <summary>
        /// Maps the listed W codes to localized texts; any other code is formatted into the
        /// unknown-warning text.
        /// </summary>
        public static string GetWarningDataType(string warning)
        {
            switch (warning)
            {
                case "W102": return Resources.ServerDataManager_W102;
                case "W104": return Resources.ServerDataManager_W104;
                case "W106": return Resources.ServerDataManager_W106;
                case "W108": return Resources.ServerDataManager_W108;

                default: return
                     string.Format(CultureInfo.CurrentCulture, Resources.ServerDataManager_Wxxx_Unknown, warning);
            }
        }

        #endregion

        #region User Feedback

        /// <summary>
        /// Writes a feedback file into the upload folder: header, versiondata, and the user's
        /// comments with contact details as attributes. The XML is gzip-compressed and then
        /// encrypted. The name starts with a 17-digit timestamp down to milliseconds, so successive
        /// feedback files get distinct names unless written within the same millisecond.
        /// </summary>
        public static void SaveUserFeedback(string company, string name, string email, string telephone, string comments)
        {
            XmlNode xmlFile = CreateServerFile("feedback");

            // This method is static, so it uses the global instance for the version data, which
            // needs the firmware list loaded.
            ServerDataManager.GlobalInstance.AddVersionDataInfo(xmlFile);

            XmlNode userFeedbackData = Utility.CreateNode(xmlFile, "userfeedbackdata");
            XmlNode feedbackComments = Utility.CreateNode(userFeedbackData, "feedbackcomments");
            feedbackComments.InnerText = comments;
            Utility.CreateAttribute(feedbackComments, "company", company);
            Utility.CreateAttribute(feedbackComments, "name", name);
            Utility.CreateAttribute(feedbackComments, "email", email);
            Utility.CreateAttribute(feedbackComments, "telephonenumber", telephone);

            string path = Path.Combine(Directories.DrumrollUploadData, string.Format(CultureInfo.InvariantCulture, "{0}_System_System.FeedBackReport", System.DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)));

            using (MemoryStream stream = new MemoryStream())
            {
                xmlFile.OwnerDocument.Save(stream);
                using (MemoryStream encodedStream = new MemoryStream())
                {
                    // The gzip stream must be disposed before ToArray so its final block is
                    // flushed into encodedStream. The Write uses Length because GetBuffer can
                    // return a larger array.
                    using (System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream(encodedStream, System.IO.Compression.CompressionMode.Compress))
                    {
                        gzipStream.Write(stream.GetBuffer(), 0, (int)stream.Length);
                    }
                    string encryptedName = FileEncryptionProvider.EncryptFileName(path);
                    FileEncryptionProvider.WriteEncryptedFile(encodedStream.ToArray(), encryptedName, true);
                }
            }
        }
        #endregion
    }
}
