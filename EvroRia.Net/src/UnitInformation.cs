  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using System.Text;
  using System.Xml;
  using SapiLayer1;
  using EvroRia.Common;
  
  namespace EvroRia.Net
  {
      /// <summary>
      /// A class to hold all the data information related to a unit
      /// </summary>
      public class UnitInformation
      {
          #region Constants
          /// <summary>
          /// This is compared against whole elapsed days with a strict greater-than, so data
          /// expires from the 31st full day.
          /// </summary>
          public const ushort ExpiryDays = 30;
          #endregion Constants
  
          #region Fields
          #region Private
  
          /// <summary>
          /// This is shared by every instance, so uniqueness holds across all units, not per unit.
          /// </summary>
          private static DateTime lastRequestTime = DateTime.MinValue;
          private UnitStatus baseStatus;
          private UnitStatus depotStatus;
          private UnitStatus edexStatus;
          private string engineNumber;
          private string vehicleIdentity;
          private string appid;
          private string time;
          private string fixedAtTest;
          private Collection<SettingsInformation> settingsInformation;
          private Collection<DeviceInformation> deviceInformation;
          private Collection<string> genericFiles;
          private Collection<Part> serverRequestHardwarePartNumbers;
          private List<string> depotServerErrors = new List<string>();
          private List<string> edexServerErrors = new List<string>();
          private List<string> depotServerWarnings = new List<string>();
          private Collection<AutomaticOperation> automaticOperations;
  
          #endregion Private
  
          #region Public
          #endregion Public
          #endregion Fields
  
          #region Constructor
          /// <summary>
          /// Initializes a new instance of the <see cref="UnitInformation"/> class.
          /// </summary>
          /// <param name="engine">The engine.</param>
          /// <param name="vehicle">The vehicle.</param>
          /// <param name="status">The status.</param>
          public UnitInformation(string engine, string vehicle, UnitStatus status)
          {
              settingsInformation = new Collection<SettingsInformation>();
              deviceInformation = new Collection<DeviceInformation>();
              genericFiles = new Collection<string>();
              serverRequestHardwarePartNumbers = new Collection<Part>();
              automaticOperations = new Collection<AutomaticOperation>();
              RequestedFiles = new Collection<RequestedFileInformation>();
  
              // depotStatus and edexStatus keep the enum default Pending, and fixedAtTest stays
              // null.
              baseStatus = status;
              engineNumber = engine;
              vehicleIdentity = vehicle;
              appid = ServerDataManager.AppId;
              // Each new unit gets a request time distinct from every earlier one produced in this
              // process.
              time = Sapi.TimeToString(GetUniqueRequestTime());
          }
  
          /// <summary>
          /// Initializes a new instance of the <see cref="UnitInformation"/> class.
          /// </summary>
          /// <param name="engine">The engine.</param>
          /// <param name="vehicle">The vehicle.</param>
          /// <param name="hardwarePartNumbers">Hardware part numbers.  Can include duplicates and empty entries.</param>
          /// <param name="status">The status.</param>
          public UnitInformation(
              string engine,
              string vehicle,
              IEnumerable<Part> hardwarePartNumbers,
              UnitStatus status)
              : this(engine, vehicle, status)
          {
              // This replaces the empty collection made by the chained constructor. Entries equal
              // to an empty string are dropped; duplicates are kept.
              serverRequestHardwarePartNumbers = new Collection<Part>();
              foreach (var p in hardwarePartNumbers.Where(hardwarePartNumber => !hardwarePartNumber.IsEqual(string.Empty)))
              {
                  serverRequestHardwarePartNumbers.Add(p);
              }
          }
          #endregion Constructor
  
          #region Internal Constructors
          /// <summary>
          /// Initializes a new instance of the <see cref="UnitInformation"/> class.
          /// </summary>
          /// <param name="engine">The engine.</param>
          /// <param name="vehicle">The vehicle.</param>
          /// <param name="time">The time.</param>
          /// <param name="status">The status.</param>
          /// <param name="statusItem">The status item.</param>
          /// <param name="appId">The APP id.</param>
          /// <param name="edexFiles">The edexFiles</param>
          internal UnitInformation(
              string engine,
              string vehicle,
              DateTime time,
              UnitStatus status,
              string statusItem,
              string appId,
              Dictionary<string, Collection<EdexFileInformation>> edexFiles)
          {
              settingsInformation = new Collection<SettingsInformation>();
              genericFiles = new Collection<string>();
              serverRequestHardwarePartNumbers = new Collection<Part>();
              automaticOperations = new Collection<AutomaticOperation>();
              RequestedFiles = new Collection<RequestedFileInformation>();
  
              // "0" makes UnitFixedAtTest false, and Write emits it because it is not empty.
              fixedAtTest = "0";
  
              // depotStatus is not set and keeps the enum default Pending, since Pending is the
              // first member.
              baseStatus = edexStatus = status;
              engineNumber = engine;
              vehicleIdentity = vehicle;
              this.time = Sapi.TimeToString(time);
              appid = appId;
              if (status == UnitStatus.ServerErrorOrWarning)
              {
                  AddServerErrorOrWarning(statusItem);
              }
              // The expiry check needs the time field set above, and it overrides the status just
              // assigned.
              CheckAndUpdateExpiredStatus();
  
              deviceInformation = new Collection<DeviceInformation>();
              foreach (KeyValuePair<string, Collection<EdexFileInformation>> kvp in edexFiles)
              {
                  // One DeviceInformation is created per dictionary key.
                  deviceInformation.Add(new DeviceInformation(kvp.Key, kvp.Value));
              }
          }
  
          /// <summary>
          /// Initializes a new instance of the <see cref="UnitInformation"/> class.
          /// </summary>
          /// <param name="node">The node.</param>
          internal UnitInformation(XmlNode node)
          {
              settingsInformation = new Collection<SettingsInformation>();
              deviceInformation = new Collection<DeviceInformation>();
              genericFiles = new Collection<string>();
              serverRequestHardwarePartNumbers = new Collection<Part>();
              automaticOperations = new Collection<AutomaticOperation>();
              RequestedFiles = new Collection<RequestedFileInformation>();
              // The engine, vehicle, appid, time and status attributes are required; a missing one
              // throws NullReferenceException. Only fixedattest is optional.
              engineNumber = node.Attributes["engine"].Value;
              vehicleIdentity = node.Attributes["vehicle"].Value;
              appid = node.Attributes["appid"].Value;
              time = node.Attributes["time"].Value;
              string statusText = node.Attributes["status"].Value;
              try
              {
                  // Enum.Parse ignores case here. Any text that is not a UnitStatus name throws
                  // ArgumentException and is then read as a list of status codes separated by ';'
                  // or ','. For example, "E12,W3" gives depot error E12 and depot warning W3, so
                  // the depot status is ServerErrorOrWarning and the EDEX status is Ok.
                  baseStatus = (UnitStatus)Enum.Parse(typeof(UnitStatus), statusText, true);
                  depotStatus = baseStatus;
                  edexStatus = baseStatus;
              }
              catch (ArgumentException)
              {
                  baseStatus = UnitStatus.ServerErrorOrWarning;
                  // An empty status attribute also lands here. It splits into one empty item that
                  // matches no prefix, so the base status is ServerErrorOrWarning with no codes
                  // and both sources are Ok.
                  string[] statusItems = statusText.Split(";,".ToCharArray());
                  foreach (string statusItem in statusItems)
                  {
                      AddServerErrorOrWarning(statusItem);
                  }
                  // Warnings alone leave the depot status Ok; only depot error codes make it
                  // ServerErrorOrWarning.
                  depotStatus = (depotServerErrors.Count == 0) ? UnitStatus.Ok : UnitStatus.ServerErrorOrWarning;
                  edexStatus = (edexServerErrors.Count == 0) ? UnitStatus.Ok : UnitStatus.ServerErrorOrWarning;
              }
              if (node.Attributes["fixedattest"] != null)
              {
                  fixedAtTest = node.Attributes["fixedattest"].Value;
              }
              // This runs after status parsing so that expiry overrides whatever status was read.
              CheckAndUpdateExpiredStatus();
              if (node.SelectSingleNode("settingsfiles") != null)
              {
                  foreach (XmlNode child in node.SelectSingleNode("settingsfiles").ChildNodes)
                  {
                      settingsInformation.Add(new SettingsInformation(child));
                  }
              }
              if (node.SelectSingleNode("deviceinfos") != null)
              {
                  foreach (XmlNode child in node.SelectSingleNode("deviceinfos").ChildNodes)
                  {
                      deviceInformation.Add(new DeviceInformation(child));
                  }
              }
              if (node.SelectSingleNode("automaticoperations") != null)
              {
                  foreach (XmlNode child in node.SelectSingleNode("automaticoperations").ChildNodes)
                  {
                      // Each operation is given this unit as its owner.
                      automaticOperations.Add(new AutomaticOperation(child, this));
                  }
              }
          }
  
          #endregion Internal Constructors
  
          #region Static Methods
  
          /// <summary>
          /// Returns a date time that ensures that it has not been returned previously
          /// </summary>
          /// <remarks>If it has been returned previously it will keep trying until a unique date time value is returned</remarks>
          private static DateTime GetUniqueRequestTime()
          {
              // Spins until DateTime.Now differs from the last value handed out, so units created
              // within the same clock tick get distinct request times. Only the most recent value
              // is remembered.
              do
              {
              } while (lastRequestTime == DateTime.Now);
              lastRequestTime = DateTime.Now;
              return lastRequestTime;
          }
  
          #endregion Static Methods
  
          #region Properties
          #region Public Properties
  
          /// <summary>
          /// Returns the first entry whose name matches by ordinal comparison, or null.
          /// </summary>
          public DeviceInformation GetInformationForDevice(string device)
          {
              foreach (DeviceInformation di in deviceInformation)
              {
                  if(di.Device == device)
                      return di;
              }
              return null;
          }
  
          /// <summary>
          /// Only preset settings are considered here; HasSettingsForDevice considers only
          /// non-preset ones.
          /// </summary>
          public SettingsInformation GetPresetSettingsForDevice(string device)
          {
              foreach (SettingsInformation si in settingsInformation)
              {
                  if (si.Device == device && si.Preset == true)
                      return si;
              }
              return null;
          }
  
          /// <summary>
          /// Determines if this node has any settings information for a specific device
          /// </summary>
          /// <param name="device">The device.</param>
          public bool HasSettingsForDevice(string device)
          {
              // A device counts as having settings if it has a non-preset settings entry or a
              // device entry with at least one EDEX file.
              if (settingsInformation.Any(si => si.Device == device && si.Preset == false))
              {
                  return true;
              }
              return deviceInformation.Any(di => di.Device == device && di.EdexFiles.Count > 0);
          }
  
          /// <summary>
          /// Returns flags indicating what identity types are used for this unit.
          /// </summary>
          public IdentityTypes IdentityKeyContent
          {
              get
              {
                  IdentityTypes result = IdentityTypes.None;
                  if (Utility.IsProvided(VehicleIdentity))
                      result |= IdentityTypes.VehicleIdentity;
                  if (Utility.IsProvided(EngineNumber))
                      result |= IdentityTypes.EngineNumber;
                  return result;
              }
          }
  
          /// <summary>
          /// This is the string that identifies this unit.  It is made up of engine number and vehicle identity (VIN).
          /// If both exist, the vehicle identity followed by the engine number in parentheses is returned.
          /// If only one of them exists, that one is returned.
          /// Otherwise, empty string is returned.
          /// </summary>
          public string IdentityKey
          {
              get
              {
                  IdentityTypes keyContent = IdentityKeyContent;
                  switch (keyContent)
                  {
                      case IdentityTypes.VehicleIdentity:
                          return VehicleIdentity;
                      case IdentityTypes.EngineNumber:
                          return EngineNumber;
                      case IdentityTypes.VehicleIdentity | IdentityTypes.EngineNumber:
                          // For example, vehicle V and engine N give "V (N)".
                          return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", VehicleIdentity, EngineNumber);
                      default: // no identity types.
                          return string.Empty; // this shouldn't happen.
                  }
              }
          }
  
          /// <summary>
          /// Gets or sets the status.
          /// </summary>
          /// <value>The status.</value>
          public UnitStatus Status
          {
              // For a stored Ok or ServerErrorOrWarning, the result is recomputed from both
              // per-source statuses, EDEX file response codes and missing devices. A stored
              // ServerErrorOrWarning can therefore read as Ok, and setting Ok can read back as
              // ServerErrorOrWarning. Pending, Upload, PendingUpload and Expired are returned as
              // stored.
              get
              {
                  // sanity check
                  if (baseStatus == UnitStatus.Ok || baseStatus == UnitStatus.ServerErrorOrWarning)
                  {
                      if (GetStatusForDataSource(EvroRia.Net.DeviceInformation.DeviceDataSource.Depot) == UnitStatus.Ok
                      && GetStatusForDataSource(EvroRia.Net.DeviceInformation.DeviceDataSource.Edex) == UnitStatus.Ok
                      && EdexFileServerErrors.Count == 0
                      && !MissingDevices.Any()) // If there are missing devices this unit isn't ok.
                      {
                          return UnitStatus.Ok;
                      }
                      return UnitStatus.ServerErrorOrWarning;
                  }
                  return baseStatus;
              }
              // Only the stored base status changes; the per-source statuses are untouched.
              set { baseStatus = value; }
          }
  
          /// <summary>
          /// Gets the unit status for a data source.
          /// </summary>
          /// <param name="dataSource">The data source.</param>
          public UnitStatus GetStatusForDataSource(EvroRia.Net.DeviceInformation.DeviceDataSource dataSource)
          {
              switch (dataSource)
              {
                  case EvroRia.Net.DeviceInformation.DeviceDataSource.Depot:
                      return depotStatus;
                  case EvroRia.Net.DeviceInformation.DeviceDataSource.Edex:
                      return edexStatus;
                  default:
                      // Unknown and any other value report ServerErrorOrWarning.
                      return UnitStatus.ServerErrorOrWarning;
              }
          }
  
          /// <summary>
          /// Gets a read-only list of depot server errors.
          /// </summary>
          /// <value>The depot server errors.</value>
          public IList<string> DepotServerErrors { get { return depotServerErrors.AsReadOnly().ToList(); } }
  
          /// <summary>
          /// Gets a read-only list of EDEX server errors;
          /// </summary>
          /// <value>The EDEX server errors.</value>
          public IList<string> EdexServerErrors { get { return edexServerErrors.AsReadOnly().ToList(); } }
  
          /// <summary>
          /// Gets a read-only list of depot server warnings.
          /// </summary>
          /// <value>The depot server warnings.</value>
          public IList<string> DepotServerWarnings { get { return depotServerWarnings.AsReadOnly().ToList(); } }
  
          /// <summary>
          /// Detects EDEX server errors from the device files.
          /// </summary>
          public IList<string> EdexFileServerErrors
          {
              get
              {
                  // Every EDEX file whose response code is not "0" is reported as "status text
                  // (device)", one entry per file.
                  return (from deviceinfo in deviceInformation
                          where deviceinfo.EdexFiles.Count > 0
                          from edexFile in deviceinfo.EdexFiles
                          where !edexFile.ResponseCode.Equals("0")
                          select new { deviceInfo = deviceinfo, edexFile = edexFile })
                         .Select(a => string.Format(CultureInfo.InvariantCulture, "{0} ({1})", a.edexFile.StatusText, a.deviceInfo.Device)).ToList();
              }
          }
  
          /// <summary>
          /// Gets the devices for which server data appears to be missing.
          /// </summary>
          /// <value>The missing devices.</value>
          private IEnumerable<string> MissingDevices
          {
              // The three passes can yield the same device more than once, and callers apply
              // Distinct. The sequence is lazy and is re-evaluated on every enumeration.
              get
              {
                  foreach (DeviceInformation deviceInfo in DeviceInformation)
                  {
                      if (!HasSettingsForDevice(deviceInfo.Device))
                          yield return deviceInfo.Device;
                  }
                  foreach (SettingsInformation settingsInfo in SettingsInformation)
                  {
                      if (GetInformationForDevice(settingsInfo.Device) == null)
                          yield return settingsInfo.Device;
                  }
                  foreach (DeviceInformation deviceInfo in DeviceInformation)
                  {
                      IEnumerable<ElectronicsFamily> families = ElectronicsFamily.FromDevice(deviceInfo.Device);
                      IEnumerable<IEnumerable<string>> missingDeviceLists = families.Select(GetMissingDevicesForFamily);
                      // If any family of this device has all its devices present, the device is
                      // treated as complete and none of its families report missing devices.
                      if (missingDeviceLists.Any(missingDeviceList => !missingDeviceList.Any()))
                          continue;
                      foreach (string missingDevice in missingDeviceLists.SelectMany(missingDeviceList => missingDeviceList))
                          yield return missingDevice;
                  }
              }
          }
  
          private IEnumerable<string> GetMissingDevicesForFamily(ElectronicsFamily family)
          {
              // Roll-call ECUs are never counted as missing.
              IEnumerable<string> w = from ecu in ElectronicsFamily.GetDevices(family, forDataRetrieval: true)
                                      where !ecu.IsRollCall
                                      select ecu.Name;
              return w.Where(device => GetInformationForDevice(device) == null);
          }
  
          /// <summary>
          /// Gets the display text for device status based upon its EDEX or depot status.
          /// </summary>
          /// <param name="device">The device.</param>
          public string GetStatusDisplayTextForDevice(string device)
          {
              // Outside the error state the text is unit-wide and the device is not looked up. In
              // the error state the data source of the device's entry is read directly.
              if (this.Status != UnitStatus.ServerErrorOrWarning)
                  return this.UnitLevelStatusDisplayText;
              StringBuilder errorBuilder = new StringBuilder();
              DeviceInformation deviceInfo = this.GetInformationForDevice(device);
              // A device without an entry shows its data source's messages.
              if (deviceInfo == null)
                  return GetStatusDisplayTextForDataSource(GetDataSource(device));
              var ds = deviceInfo.DataSource;
              switch (ds)
              {
                  case EvroRia.Net.DeviceInformation.DeviceDataSource.Depot:
                      {
                          foreach (string serverError in depotServerErrors)
                              errorBuilder.AppendLine(ServerDataManager.GetServerErrorText(serverError));
                          foreach (string serverWarning in depotServerWarnings)
                              errorBuilder.AppendLine(ServerDataManager.GetWarningDataType(serverWarning));
                      }
                      break;
                  case EvroRia.Net.DeviceInformation.DeviceDataSource.Edex:
                      {
                          foreach (string serverError in edexServerErrors)
                              errorBuilder.AppendLine(ServerDataManager.GetServerErrorText(serverError));
                          foreach (EdexFileInformation edexFile in deviceInfo.EdexFiles.Where(edexFile => !edexFile.ResponseCode.Equals("0")))
                              errorBuilder.AppendLine(edexFile.StatusText);
                      }
                      break;
              }
              // An Unknown data source, or a source with no messages, falls back to the OK text.
              return errorBuilder.Length == 0
                         ? Properties.Resources.UnitInformationOK
                         : errorBuilder.ToString();
          }
  
          /// <summary>
          /// Gets a display text string for EDEX data.
          /// </summary>
          /// <value>The a EDEX data display text.</value>
          public string EdexStatusDisplayText
          {
              // TrimEnd removes the trailing newline left by AppendLine.
              get { return GetStatusDisplayTextForDataSource(EvroRia.Net.DeviceInformation.DeviceDataSource.Edex).TrimEnd(); }
          }
  
          /// <summary>
          /// Gets a display text string for depot data.
          /// </summary>
          /// <value>The a depot data display text.</value>
          public string DepotStatusDisplayText
          {
              get { return GetStatusDisplayTextForDataSource(EvroRia.Net.DeviceInformation.DeviceDataSource.Depot).TrimEnd(); }
          }
  
          /// <summary>
          /// Gets the status display text for the entire unit.
          /// </summary>
          /// <value>The unit status display text.</value>
          public string UnitLevelStatusDisplayText
          {
              get
              {
                  switch (Status)
                  {
                      case UnitStatus.Pending:
                          return Properties.Resources.UnitInformationRequestPending;
                      case UnitStatus.Upload:
                          return Properties.Resources.UnitInformationUploadText;
                      case UnitStatus.PendingUpload:
                          return Properties.Resources.UnitInformationPendingUploadText;
                      case UnitStatus.Ok:
                          return Properties.Resources.UnitInformationOK;
                      case UnitStatus.Expired:
                          return Properties.Resources.UnitInformationExpired;
                      default:
                          return string.Empty;
                  }
              }
          }
  
          /// <summary>
          /// Gets the data source of a SAPI device
          /// </summary>
          /// <param name="device">The SAPI device name</param>
          /// <returns>
          /// Edex if the device is an EDEX device, Depot if it is any other known device, Unknown otherwise.
          /// </returns>
          private static EvroRia.Net.DeviceInformation.DeviceDataSource GetDataSource(string device)
          {
              // A device name that SAPI does not know yields Unknown.
              Ecu ecu = Sapi.GetSapi().Ecus[device];
              if (ecu != null)
                  return ecu.IsDataSourceEdex()
                             ? EvroRia.Net.DeviceInformation.DeviceDataSource.Edex
                             : EvroRia.Net.DeviceInformation.DeviceDataSource.Depot;
  
              return EvroRia.Net.DeviceInformation.DeviceDataSource.Unknown;
          }
  
          /// <summary>
          /// Gets the display text for a specific data source
          /// </summary>
          /// <returns>A display text string for a specific data source</returns>
          private string GetStatusDisplayTextForDataSource(EvroRia.Net.DeviceInformation.DeviceDataSource dataSource)
          {
              switch (Status)
              {
                  case UnitStatus.Ok:
                      // Not applicable is shown when no device uses this data source.
                      if (!DeviceInformation.Any(d => d.DataSource == dataSource))
                          return Properties.Resources.UnitInformationNA;
                      return Properties.Resources.UnitInformationOK;
  
                  case UnitStatus.PendingUpload:
                      if (!SettingsInformation.Any(s => GetDataSource(s.Device) == dataSource))
                          return Properties.Resources.UnitInformationNA;
                      return Properties.Resources.UnitInformationPendingUploadText;
  
                  case UnitStatus.Upload:
                      if (!SettingsInformation.Any(s => GetDataSource(s.Device) == dataSource))
                          return Properties.Resources.UnitInformationNA;
                      return Properties.Resources.UnitInformationUploadText;
  
                  case UnitStatus.Pending:
                      // While pending, the depot always shows pending; other sources show not
                      // applicable when there is no vehicle identity.
                      if (dataSource != EvroRia.Net.DeviceInformation.DeviceDataSource.Depot
                          && string.IsNullOrEmpty(this.VehicleIdentity))
                          return Properties.Resources.UnitInformationNA;
                      return Properties.Resources.UnitInformationRequestPending;
  
                  case UnitStatus.ServerErrorOrWarning:
                      StringBuilder errorBuilder = new StringBuilder();
                      switch (dataSource)
                      {
                          case EvroRia.Net.DeviceInformation.DeviceDataSource.Depot:
                              {
                                  foreach (string serverError in depotServerErrors)
                                      errorBuilder.AppendLine(ServerDataManager.GetServerErrorText(serverError));
                                  foreach (string serverWarning in depotServerWarnings)
                                      errorBuilder.AppendLine(ServerDataManager.GetWarningDataType(serverWarning));
                              }
                              break;
                          case EvroRia.Net.DeviceInformation.DeviceDataSource.Edex:
                              {
                                  foreach (string serverError in edexServerErrors)
                                      errorBuilder.AppendLine(ServerDataManager.GetServerErrorText(serverError));
                                  foreach (string edexFile in this.EdexFileServerErrors)
                                      errorBuilder.AppendLine(edexFile);
                              }
                              break;
                      }
                      // Only missing devices of this data source are listed, once each and joined
                      // with '/', for example "A/B".
                      var missing = MissingDevices.Where(d => GetDataSource(d) == dataSource).Distinct();
                      if (missing.Any())
                      {
                          errorBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnitInformationFormat_MissingServerData, string.Join("/", missing.Distinct().ToArray())));
                      }
                      if (errorBuilder.Length == 0)
                      {
                          // It could be that for EDEX these are all warnings so we should return OK when we ask for EDEX but the unit is overall not OK because of depot warning.
                          if (!DeviceInformation.Any(d => d.DataSource == dataSource))
                              return Properties.Resources.UnitInformationNA;
                          return Properties.Resources.UnitInformationOK;
                      }
                      return errorBuilder.ToString();
              }
              // Expired and any other status use the unit-wide text.
              return UnitLevelStatusDisplayText;
          }
  
          /// <summary>
          /// Gets or sets the engine number.
          /// </summary>
          /// <value>The engine number.</value>
          public string EngineNumber
          {
              get { return engineNumber; }
              set { engineNumber = value; }
          }
  
          /// <summary>
          /// Gets or sets the vehicle identity.
          /// </summary>
          /// <value>The vehicle identity.</value>
          public string VehicleIdentity
          {
              get { return vehicleIdentity; }
              set { vehicleIdentity = value; }
          }
  
          /// <summary>
          /// Gets the appid.
          /// </summary>
          /// <value>The appid.</value>
          public string AppId
          {
              get { return appid; }
          }
  
          /// <summary>
          /// Gets the time.
          /// </summary>
          /// <value>The time.</value>
          public string Time
          {
              get { return time; }
          }
  
          public string FixedAtTest
          {
              get { return fixedAtTest; }
          }
  
          public Collection<SettingsInformation> SettingsInformation
          {
              get { return settingsInformation; }
          }
  
          public Collection<DeviceInformation> DeviceInformation
          {
              get { return deviceInformation; }
          }
  
          public Collection<string> GenericFiles
          {
              get { return genericFiles; }
          }
  
          public Collection<Part> ServerRequestHardwarePartNumbers
          {
              get { return serverRequestHardwarePartNumbers; }
          }
  
          internal Collection<RequestedFileInformation> RequestedFiles { get; private set; }
          #endregion Public Properties
  
          #region Internal Properties
  
          /// <summary>
          /// A list of automatic operations to perform in this unit
          /// </summary>
          public Collection<AutomaticOperation> AutomaticOperations
          {
              get { return automaticOperations; }
          }
  
          public bool InAutomaticOperation
          {
              // True while at least one operation is not completed.
              get { return (from x in automaticOperations where x.Completed == false select x).Count() > 0; }
          }
  
          public AutomaticOperation CurrentAutomaticOperation
          {
              // First throws InvalidOperationException when every operation is completed, so check
              // InAutomaticOperation before reading this.
              get { return (from x in automaticOperations where x.Completed == false select x).First(); }
          }
  
          /// <summary>
          /// Boolean indicating whether an attestation check has been performed at CRC
          /// </summary>
          public bool UnitFixedAtTest
          {
              get {
                  // Only the exact text "1" counts; null, "0" or any other value is false.
                  return fixedAtTest != null && fixedAtTest == "1";
              }
          }
  
          #endregion Internal Properties
          #endregion Properties
  
          #region Methods
          #region Private Methods
          private void CheckAndUpdateExpiredStatus()
          {
              // ts.Days counts whole days only, and the test is strictly greater than ExpiryDays.
              // An age of 30 days 23 hours gives Days = 30 and is not expired; 31 days is. A time
              // in the future gives a negative span and never expires.
              TimeSpan ts = DateTime.Now.Subtract(Utility.TimeFromString(time));
              if (ts.Days > ExpiryDays)
              {
                  // Expiry overrides all three statuses, including any error state parsed or
                  // merged earlier.
                  baseStatus = edexStatus = depotStatus = UnitStatus.Expired;
              }
          }
  
          private void AddServerErrorOrWarning(string statusItem)
          {
              // Codes are classified by case-sensitive prefix: "E" is a depot error, "VD" or "DL"
              // is an EDEX error, and "W" is a depot warning. Anything else, including an empty
              // item, is ignored. "E" is tested first.
              if (statusItem.StartsWith("E", StringComparison.Ordinal))
              {
                  depotServerErrors.Add(statusItem);
                  return;
              }
              if (statusItem.StartsWith("VD", StringComparison.Ordinal)
                  || statusItem.StartsWith("DL", StringComparison.Ordinal))
              {
                  edexServerErrors.Add(statusItem);
                  return;
              }
              if (statusItem.StartsWith("W", StringComparison.Ordinal))
              {
                  depotServerWarnings.Add(statusItem); // Currently only used in weblink for depot-only requests:
                  // We need this node to be saved in inproc such that a second api call for the same unit with edex-only device will not automatically activate this node.
                  // Node activation will depend on whether we found server error or not.
              }
          }
  
          #endregion Private Methods
  
          #region Internal Methods
  
          /// <summary>
          /// Determines if this unit is the same as the one specified by engine and vehicle combination.
          /// </summary>
          public bool IsSameIdentification(string engineSerialNumber, string vehicleIdentificationNumber)
          {
              var engineProvided = Utility.IsProvided(engineSerialNumber);
              var vehicleProvided = Utility.IsProvided(vehicleIdentificationNumber);
              var engineMatch = engineProvided
                  && this.EngineNumber != null && string.Equals(this.EngineNumber.Trim(), engineSerialNumber.Trim(), StringComparison.OrdinalIgnoreCase);
              var vehicleMatch = vehicleProvided
                  && this.VehicleIdentity != null && string.Equals(this.VehicleIdentity.Trim(), vehicleIdentificationNumber.Trim(), StringComparison.OrdinalIgnoreCase);
              // Both identities must match only when this unit has both and the caller supplies
              // both. Otherwise a single match is enough. For example, a unit with vehicle V and
              // engine N matches a call with engine N and no vehicle. Comparison trims and ignores
              // case.
              if (this.IdentityKeyContent == (IdentityTypes.EngineNumber | IdentityTypes.VehicleIdentity))
              {
                  // requires a match on both if both identities are provided.
                  if (engineProvided && vehicleProvided)
                      return engineMatch && vehicleMatch;
              }
              return engineMatch || vehicleMatch;
          }
  
          /// <summary>
          /// Updates the information in this UnitInformation with information from a provided UnitInformation based upon its CDS version
          /// </summary>
          /// <remarks>
          /// In depot calls device information only for this specific device may be returned.
          /// Therefore, the new device information collection is first iterated for the sake of removing devices from the existing collection for re-insertion.
          /// this may also cause the status to be downgraded from OK to Pending.
          /// </remarks>
          /// <param name="unitInformation">the up to date information included in the depot or EDEX server response</param>
          public void UpdateUnit(UnitInformation unitInformation, EvroRia.Net.DeviceInformation.DeviceDataSource dataSource)
          {
              // The request time only moves forward; an older response keeps the current time.
              if (Sapi.TimeFromString(unitInformation.time) > Sapi.TimeFromString(this.time))
              {
                  this.time = unitInformation.time;
              }
              // An empty collection in the response keeps the existing settings. A non-empty one
              // replaces them with the response's own collection object, not a copy. The same
              // applies to automatic operations.
              if (unitInformation.SettingsInformation.Count > 0)
                  settingsInformation = unitInformation.settingsInformation;
              if (unitInformation.AutomaticOperations.Count > 0)
                  automaticOperations = unitInformation.automaticOperations;
              if (!string.IsNullOrEmpty(unitInformation.AppId))
                  appid = unitInformation.AppId;
              if (!string.IsNullOrEmpty(unitInformation.vehicleIdentity))
                  vehicleIdentity = unitInformation.vehicleIdentity;
              if (!string.IsNullOrEmpty(unitInformation.engineNumber))
                  engineNumber = unitInformation.engineNumber;
              // Depot-only fields are taken only for a depot merge and EDEX errors only for an
              // EDEX merge. For Unknown, neither set changes. The error and warning lists are the
              // response's own list objects.
              if (dataSource == EvroRia.Net.DeviceInformation.DeviceDataSource.Depot)
              {
                  fixedAtTest = unitInformation.fixedAtTest;
                  depotServerErrors = unitInformation.depotServerErrors;
                  depotServerWarnings = unitInformation.depotServerWarnings;
                  depotStatus = unitInformation.depotStatus;
              }
              else if (dataSource == EvroRia.Net.DeviceInformation.DeviceDataSource.Edex)
              {
                  edexServerErrors = unitInformation.edexServerErrors;
                  edexStatus = unitInformation.edexStatus;
              }
              // The base status is always taken from the response, then expiry is checked again
              // against the merged time.
              baseStatus = unitInformation.baseStatus;
              CheckAndUpdateExpiredStatus();
              // Generic files and requested files are appended only when not already present by
              // their equality, so repeated merges add no duplicates.
              foreach (string genericFile in from genericFile in unitInformation.GenericFiles
                                             where !GenericFiles.Contains(genericFile)
                                             select genericFile)
              {
                  genericFiles.Add(genericFile);
              }
              foreach (RequestedFileInformation requestedFile in from requestedFile in unitInformation.RequestedFiles
                                                                 where !RequestedFiles.Contains(requestedFile)
                                                                 select requestedFile)
              {
                  RequestedFiles.Add(requestedFile);
              }
              // Devices named in the response replace existing entries with the same name by
              // ordinal comparison. Others are kept. Kept devices come first and the response's
              // devices are appended after them.
              Collection<DeviceInformation> allDevices = new Collection<DeviceInformation>();
              foreach (DeviceInformation information in deviceInformation)
              {
                  if (!unitInformation.deviceInformation.Any(deviceInfo => deviceInfo.Device.Equals(information.Device)))
                      allDevices.Add(information);
              }
              this.deviceInformation = allDevices;
              foreach (DeviceInformation deviceInfo in unitInformation.deviceInformation)
                  deviceInformation.Add(deviceInfo);
          }
          #endregion Internal Methods
          #region Internal Methods
          /// <summary>
          /// Writes the specified node.
          /// </summary>
          /// <param name="node">The node.</param>
          /// <param name="includeChildren">if set to <c>true</c> [include children].</param>
          internal void Write(XmlNode node, bool includeChildren)
          {
              // This overwrites the stored app id with the current one as a side effect, so the
              // XML always carries the running application's id.
              appid = ServerDataManager.AppId;
              Utility.CreateAttribute(node, "engine", engineNumber);
              Utility.CreateAttribute(node, "vehicle", vehicleIdentity);
              Utility.CreateAttribute(node, "appid", appid);
              Utility.CreateAttribute(node, "time", time);
              // The computed Status is written, so a stored error that now computes as Ok reads
              // back as Ok.
              if (Status != UnitStatus.ServerErrorOrWarning)
              {
                  Utility.CreateAttribute(node, "status", Status.ToString());
              }
              else
              {
                  // Codes are joined with ',' so the reading constructor can split them again.
                  // Union drops duplicates and keeps the order warnings, depot errors, EDEX
                  // errors. If there are no codes the attribute is empty, which reads back as
                  // ServerErrorOrWarning with no codes.
                  Utility.CreateAttribute(node, "status", string.Join(",", depotServerWarnings.Union(depotServerErrors).Union(edexServerErrors).ToArray()));
              }
              // The attribute is left out when the value is null or empty, and reading then leaves
              // fixedAtTest null.
              if (fixedAtTest != null && fixedAtTest.Length > 0)
              {
                  Utility.CreateAttribute(node, "fixedattest", fixedAtTest);
              }
              // Child lists are written in this order. The reader finds each list by element name,
              // so order is not needed for reading. Generic files, requested files and hardware
              // part numbers are not written, so a unit read back from XML starts with those
              // empty.
              if (includeChildren)
              {
                  XmlNode node2 = Utility.CreateNode(node, "automaticoperations");
                  foreach (AutomaticOperation operation in automaticOperations)
                  {
                      XmlNode node3 = Utility.CreateNode(node2, "automaticoperation");
                      operation.Write(node3);
                  }
                  XmlNode node4 = Utility.CreateNode(node, "settingsfiles");
                  foreach (SettingsInformation information in settingsInformation)
                  {
                      XmlNode node5 = Utility.CreateNode(node4, "settingsfile");
                      information.Write(node5);
                  }
                  XmlNode node6 = Utility.CreateNode(node, "deviceinfos");
                  foreach (DeviceInformation information2 in deviceInformation)
                  {
                      XmlNode node7 = Utility.CreateNode(node6, "deviceinfo");
                      information2.Write(node7);
                  }
              }
          }
  
          /// <summary>
          /// Marks the unit for refresh.
          /// </summary>
          public void MarkForRefresh()
          {
              // A fresh unique time also restarts the expiry period.
              baseStatus = UnitStatus.Pending;
              time = Utility.TimeToString(GetUniqueRequestTime());
          }
          #endregion Internal Methods
          #endregion Methods
  
          /// <summary>
          /// Values are bit flags so IdentityKey can switch on the combination of both identities.
          /// </summary>
          [Flags]
          public enum IdentityTypes
          {
              None = 0x0,
              EngineNumber = 0x1,
              VehicleIdentity = 0x2,
          }
  
          #region UnitStatus
          /// <summary>
          /// Defines the status of this unit information.
          /// </summary>
          public enum UnitStatus
          {
              /// <summary>
              /// Indicates the unit is pending a file request
              /// </summary>
              Pending,
              /// <summary>
              /// Indicates whether the unit is ready for upload.
              /// </summary>
              Upload,
              /// <summary>
              /// Indicates whether the unit is ready for upload (pending where relevant).
              /// </summary>
              PendingUpload,
              /// <summary>
              /// Indicates whether the unit contains up to date unit information
              /// </summary>
              Ok,
              /// <summary>
              /// Indicates that the result has expired
              /// </summary>
              Expired,
              /// <summary>
              /// Indicates there was an error on the server
              /// </summary>
              ServerErrorOrWarning
          }
          #endregion UnitStatus
      }
  }
