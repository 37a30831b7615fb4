using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EvroRia.Common {
    /// <summary>
    /// Extension methods for SAPI.
    /// </summary>
    public static class SapiExtensions {

        #region Constants

        /// <summary>
        /// Character that delimits candela time.
        /// </summary>
        private const char CandelaSplitChar = ':';

        /// <summary>
        /// Navigation label prefix.
        /// </summary>
        private const string NavigationPrefix = "navigation:";

        #endregion Constants

        /// <summary>
        /// Formats the communications state for displaying in the user interface.
        /// </summary>
        /// <param name="state">Communications state to format.</param>
        /// <returns>Localized string suitable for displaying the communications state to the user.</returns>
        public static string FormatDisplayString(this SapiLayer1.CommunicationsState state) {
            // Every unlisted state, including values added to the enum later, falls to the Unknown
            // text instead of throwing.
            switch (state) {
            case SapiLayer1.CommunicationsState.ByteMessage:
                return Properties.Resources.CommunicationsStateByteMessage;
            case SapiLayer1.CommunicationsState.Disconnecting:
                return Properties.Resources.CommunicationsStateDisconnecting;
            case SapiLayer1.CommunicationsState.ExecuteService:
                return Properties.Resources.CommunicationsStateExecuteService;
            case SapiLayer1.CommunicationsState.Flash:
                return Properties.Resources.CommunicationsStateFlash;
            case SapiLayer1.CommunicationsState.LogFilePaused:
                return Properties.Resources.CommunicationsStateLogFilePaused;
            case SapiLayer1.CommunicationsState.LogFilePlayback:
                return Properties.Resources.CommunicationsStateLogFilePlayback;
            case SapiLayer1.CommunicationsState.Offline:
                return Properties.Resources.CommunicationsStateOffline;
            case SapiLayer1.CommunicationsState.Online:
                return Properties.Resources.CommunicationsStateOnline;
            case SapiLayer1.CommunicationsState.OnlineButNotInitialized:
                return Properties.Resources.CommunicationsStateOnlineButNotInitialized;
            case SapiLayer1.CommunicationsState.ProcessVCP:
                return Properties.Resources.CommunicationsStateProcessVCP;
            case SapiLayer1.CommunicationsState.ReadECUInformation:
                return Properties.Resources.CommunicationsStateReadECUInformation;
            case SapiLayer1.CommunicationsState.ReadFaults:
                return Properties.Resources.CommunicationsStateReadFaults;
            case SapiLayer1.CommunicationsState.ReadInstrument:
                return Properties.Resources.CommunicationsStateReadInstrument;
            case SapiLayer1.CommunicationsState.ReadParameters:
                return Properties.Resources.CommunicationsStateReadParameters;
            case SapiLayer1.CommunicationsState.ReadSnapshot:
                return Properties.Resources.CommunicationsStateReadSnapshot;
            case SapiLayer1.CommunicationsState.ResetSingleFault:
                return Properties.Resources.CommunicationsStateResetSingleFault;
            case SapiLayer1.CommunicationsState.ResetFaults:
                return Properties.Resources.CommunicationsStateResetFaults;
            case SapiLayer1.CommunicationsState.WriteParameters:
                return Properties.Resources.CommunicationsStateWriteParameters;
            default:
                return Properties.Resources.CommunicationsStateUnknown;
            }
        }


        /// <summary>
        /// Formats the communications state value for displaying in the user interface.
        /// </summary>
        /// <param name="csv">Value to format.</param>
        /// <param name="includeAdditional">Indication of whether the additional text is included.</param>
        /// <returns>String representation of the value.</returns>
        public static string FormatDisplayString(this SapiLayer1.CommunicationsStateValue csv, bool includeAdditional) {
            string result = FormatDisplayString(csv.Value);

            // Additional text is added only when requested and non-empty. Otherwise the plain
            // state text is returned.
            if (includeAdditional && !string.IsNullOrEmpty(csv.Additional)) {
                result = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormatCommunicationsStateValueAdditional, result, csv.Additional);
            }

            return result;
        }


        /// <summary>
        /// Converts a <see cref="SapiLayer1.FaultCode"/> into a string for displaying
        /// to the user using the default FaultCodeDisplayIncludeInfo settings.
        /// </summary>
        /// <param name="code">Code to convert.</param>
        /// <returns>String representation of the value.</returns>
        /// <remarks>Same as <see cref="FormatDisplayString(SapiLayer1.FaultCode, FaultCodeDisplayIncludeInfo)"/>
        /// called without the FaultCodeDisplayIncludeInfo parameter.
        /// </remarks>
        public static string FormatDisplayString(this SapiLayer1.FaultCode code) {
            string value = code.Number;
            string mode = code.Mode;
            // With no mode, the bare number is shown. Otherwise number and mode are combined
            // through the incident format.
            if (string.IsNullOrEmpty(mode) == false) {
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormatIncidentCode, value, mode);
            }

            return value;
        }

        /// <summary>
        /// Order matters here. The fault text wraps the code first, and the ECU name then wraps
        /// that result, so the ECU name is always outermost. With EcuName set, code.Channel.Ecu is
        /// dereferenced.
        /// </summary>
        public static string FormatDisplayString(this SapiLayer1.FaultCode code, FaultCodeDisplayIncludeInfo include){

            string result = FormatDisplayString(code);
            if (include.Contains(FaultCodeDisplayIncludeInfo.FaultText)){
                result = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormatFaultTextCode, code.Text, result);
            }

            if (include.Contains(FaultCodeDisplayIncludeInfo.EcuName)){
                result = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormatEcuNameFaultText, code.Channel.Ecu.Name, result);
            }

            return result;
        }

        
        ///<summary>Determine whether the flag is present in the flag set</summary>
        private static bool Contains( this FaultCodeDisplayIncludeInfo flags, FaultCodeDisplayIncludeInfo value){
            // True only when every bit of value is also set in flags. A zero value always yields
            // true.
            return (value& flags)== value;
        }

        public static string ToStatusString(this SapiLayer1.FaultCodeIncident incident){
            return ToStatusString(incident, true);
        }

        public static string ToStatusString(this SapiLayer1.FaultCodeIncident incident, bool includePermanentFaults){
            // Channels without pending-fault support show only the active status. The other status
            // fields and includePermanentFaults are ignored for them.
            if (SapiManager.SupportsPendingFaults(incident.FaultCode.Channel) == false) {
                return ToDisplayString(incident.Active);
            }

            return GetFaultCodeStatusString
            (
                incident.Active,
                incident.Stored,
                incident.Pending,
                incident.Mil,
                incident.TestFailedSinceLastClear,
                incident.Functions,
                includePermanentFaults
            );
        }

        /// <summary>
        /// Parts are joined with ", " in a fixed order: pending, confirmed, active, permanent. A
        /// part is added only when it produces text. When nothing applies, the result is an empty
        /// string.
        /// </summary>
        public static string GetFaultCodeStatusString(this SapiLayer1.ActiveStatus active, SapiLayer1.StoredStatus stored, SapiLayer1.PendingStatus pending, SapiLayer1.MilStatus mil, SapiLayer1.TestFailedSinceLastClearStatus testFailedSinceLastClear, SapiLayer1.ReadFunctions functions, bool includePermanentFaults) {

            StringBuilder result = new StringBuilder();

            // Only Pending adds text. NotPending and Undefined contribute nothing.
            if (pending == SapiLayer1.PendingStatus.Pending) {
                result.Append(ToDisplayString(pending));
            }

            var confirmedStatus = SapiManager.GetFaultCodeConfirmedStatus(mil, stored);
            // NotSet adds nothing, so no "not confirmed" or "not active" text is ever produced
            // here.
            if (confirmedStatus != TriState.NotSet) {
                var display = ToDisplayString(confirmedStatus, true);
                if (!String.IsNullOrEmpty(display)) {
                    if (result.Length > 0) {
                        result.Append(", ");
                    }
                    result.Append(display);
                }
            }

            var activeStatus = SapiManager.GetFaultCodeActiveStatus(active, testFailedSinceLastClear);
            if (activeStatus != TriState.NotSet) {
                var display = ToDisplayString(activeStatus, false);
                if (!String.IsNullOrEmpty(display)) {
                    if (result.Length > 0) {
                        result.Append(", ");
                    }
                    result.Append(display);
                }
            }

            // Every bit of PermanentFaults must be present in functions, and the caller must also
            // ask for permanent faults.
            if (includePermanentFaults && (functions & SapiLayer1.ReadFunctions.PermanentFaults) == SapiLayer1.ReadFunctions.PermanentFaults){
                if (result.Length > 0) {
                    result.Append(", ");
                }
                result.Append(Properties.Resources.PermanentStatus_Permanent);
            }

            return result.ToString();
        }

        /// <summary>
        /// The confirmed flag picks between the confirmed and active text sets. A value outside the
        /// three cases throws ArgumentException.
        /// </summary>
        private static string ToDisplayString(this TriState status, bool confirmed) {
            switch (status) {
                case TriState.NotSet:
                    return confirmed ? Properties.Resources.ConfirmedStatus_NotConfirmed : Properties.Resources.ActiveStatus_NotActive;
                case TriState.Set:
                    return confirmed ? Properties.Resources.ConfirmedStatus_Confirmed : Properties.Resources.ActiveStatus_Active;
                case TriState.PreviouslySet:
                    return confirmed ? Properties.Resources.ConfirmedStatus_PreviouslyConfirmed : Properties.Resources.ActiveStatus_PreviouslyActive;
                default:
                    throw new ArgumentException("Unknown status value.", "status");
            }
        }

        /// <summary>
        /// A value outside the three cases throws ArgumentException.
        /// </summary>
        public static string ToDisplayString(this SapiLayer1.ActiveStatus status) {
            switch (status) {
                case SapiLayer1.ActiveStatus.NotActive:
                    return Properties.Resources.ActiveStatus_NotActive;
                case SapiLayer1.ActiveStatus.Active:
                    return Properties.Resources.ActiveStatus_Active;
                case SapiLayer1.ActiveStatus.Undefined:
                    return Properties.Resources.ActiveStatus_Undefined;
                default:
                    throw new ArgumentException("Unknown status value.", "status");
            }
        }

        /// <summary>
        /// A value outside the three cases throws ArgumentException.
        /// </summary>
        private static string ToDisplayString(this SapiLayer1.PendingStatus status) {
            switch (status) {
                case SapiLayer1.PendingStatus.NotPending:
                    return Properties.Resources.PendingStatus_NotPending;
                case SapiLayer1.PendingStatus.Pending:
                    return Properties.Resources.PendingStatus_Pending;
                case SapiLayer1.PendingStatus.Undefined:
                    return Properties.Resources.PendingStatus_Undefined;
                default:
                    throw new ArgumentException("Unknown status value.", "status");
            }
        }



        /// <summary>
        /// Converts a <see cref="SapiLayer1.ConnectionResource"/> into a string for displaying to the user.
        /// </summary>
        /// <param name="connectionResource">Code to convert.</param>
        /// <returns>String representation of the value.</returns>
        /// <remarks>Makes assumptions about which resources are COM ports (i.e. if the baud rate is 0, assume it's an ethernet resource).</remarks>
        public static string ToDisplayString(this SapiLayer1.ConnectionResource connectionResource) {
            // A non-zero baud rate is shown in kHz using float division. For example, 500000 gives
            // 500 and 83333 gives 83.333. A zero rate uses the format without a rate.
            if (connectionResource.BaudRate != 0) {
                var baudRateKHz = connectionResource.BaudRate / 1000F;
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormatConnectionResourceDisplayWithBaudRate, connectionResource.Type, connectionResource.PortIndex, connectionResource.HardwareName, baudRateKHz);
            }

            return string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormatConnectionResourceDisplay, connectionResource.Type, connectionResource.PortIndex, connectionResource.HardwareName);
        }

        /// <summary>
        /// This method retreives the intrument's displayable name (representing a single message data value).
        /// </summary>
        /// <param name="instrument">The instrument</param>
        /// <returns>The displayable name.</returns>
        public static string ByMessageDisplayName(this SapiLayer1.Instrument instrument) {
            // Only the text after the first ':' is kept. "Grp:Speed" becomes "Speed", and "a:b:c"
            // becomes "b:c". A name without ':' is used whole.
            string name = instrument.Name;
            int locationName = name.IndexOf(CandelaSplitChar);
            if (locationName != -1) {
                name = name.Substring(locationName + 1);
            }

            name = string.Format(CultureInfo.CurrentCulture, Properties.Resources.SapiExtensions_InstrumentNameFormat,
                instrument.BytePosition,
                instrument.BitPosition,
                name);

            return name;
        }

        /// <summary>
        /// The text before the first ':' of the instrument name is combined with messageName.
        /// Without a ':', messageName is returned unchanged.
        /// </summary>
        public static string ByMessageGroupName(this SapiLayer1.Instrument instrument, string messageName) {
            string groupName = messageName;
            int locationGroupingName = instrument.Name.IndexOf(CandelaSplitChar);
            if (locationGroupingName > -1) {
                groupName = string.Format(CultureInfo.CurrentCulture, Properties.Resources.SapiExtensions_GroupNameFormat, groupName, instrument.Name.Substring(0, locationGroupingName));
            }
            return groupName;
        }

        /// <summary>
        /// Gets all the choices of the first service output value.
        /// </summary>
        /// <param name="ecuInfo">The EcuInfo for the ECU.</param>
        /// <returns>The ChoiceCollection if there is one, or null</returns>
        public static SapiLayer1.ChoiceCollection Choices(this SapiLayer1.EcuInfo ecuInfo) {
            // Only the first output value of the first service is consulted. Null is returned when
            // there are no services or no choices.
            if (ecuInfo.Services.Count > 0 && ecuInfo.Services[0] != null) {
                //hack since the first service has a consumable result
                if (ecuInfo.Services[0].OutputValues[0].Choices != null) {
                    return ecuInfo.Services[0].OutputValues[0].Choices;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the raw value of the current value of the EcuInfo based on choices made
        /// available through the service output choices collection.
        /// </summary>
        /// <param name="ecuInfo">The EcuInfo for the the ECU</param>
        /// <returns>Raw value of the EcuInfo Value, or if there are no choices the
        /// actual EcuInfo Value.</returns>
        public static object RawValue(this SapiLayer1.EcuInfo ecuInfo) {
            // With choices present, a Value that matches no choice name gives null rather than the
            // Value itself.
            SapiLayer1.ChoiceCollection choices = ecuInfo.Choices();
            if (choices != null) {
                return choices.RawValueFromName(ecuInfo.Value);
            }

            return ecuInfo.Value;
        }

        public static object RawValueFromName(this SapiLayer1.ChoiceCollection choices, string name) {
            SapiLayer1.Choice choice = choices[name];
            return choice != null ? choice.RawValue : null;
        }

        /// <summary>
        /// Only a FormatException from the lookup is turned into null. Other exceptions propagate.
        /// </summary>
        public static string NameFromRawValue(this SapiLayer1.ChoiceCollection choices, object rawValue) {
            try {
                SapiLayer1.Choice choice = choices.GetItemFromRawValue(rawValue);
                return choice != null ? choice.Name : null;
            } catch (FormatException) {
                return null;
            }
        }

        /// <summary>
        /// Any label name containing ")={" counts as a service result.
        /// </summary>
        public static bool IsServiceResult(this SapiLayer1.Label label) {
            //hack since there is no other good way to determine this
            string r = ")={";
            return label.Name.Contains(r);
        }

        public static string ServiceName(this SapiLayer1.Label label) {
            if (label.IsServiceResult()) {
                // The service name is the text before the first '('. For example, "Svc(x)={1}"
                // gives "Svc". Labels that are not service results give an empty string.
                return label.Name.Substring(0, label.Name.IndexOf('('));
            }

            return string.Empty;
        }


        /// <summary>
        /// Gets the channel for the specified ecu from the Channel Collection.
        /// </summary>
        /// <param name="channels">The current Channel Collection</param>
        /// <param name="ecu">The ECU for which to search for a channel.</param>
        /// <returns>The channel, or null.</returns>
        /// <remarks>Added specifically fo the custom design (supports only one ECU per channel)</remarks>
        public static SapiLayer1.Channel GetItem(this SapiLayer1.ChannelBaseCollection channels,
        SapiLayer1.Ecu ecu) {
            // Matching uses reference identity rather than Equals. The first matching channel is
            // returned.
            foreach (SapiLayer1.Channel channel in channels) {
                if (ReferenceEquals(channel.Ecu, ecu)) {
                    return channel;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the service from the service Collection (if it exists)
        /// </summary>
        /// <param name="services">The Service Collection</param>
        /// <param name="name">The name of the service to return</param>
        /// <returns>The service/null</returns>
        /// <remarks>Added for the custom design.</remarks>
        public static SapiLayer1.Service GetItemFromName(
        this SapiLayer1.ServiceCollection services, string name) {
            foreach (var service in services) {
                // string.Equals compares ordinally and is case-sensitive. The first match wins.
                if (service.Name.Equals(name)) {
                    return service;
                }
            }
            return null;
        }

        #region Device Equipment Info

        public static IEnumerable<ElectronicsFamily> Families(this SapiLayer1.Ecu ecu) {
            return ElectronicsFamily.FromDevice(ecu);
        }

        /// <summary>
        /// Returns the category string that matches ED III's Category data.
        /// </summary>
        /// <param name="ecu">Ecu to search.</param>
        /// <returns>Category of the equipment that it connects.</returns>
        /// <exception cref="System.ArgumentNullException">Ecu cannot be null.</exception>
        internal static string EquipmentCategory(this SapiLayer1.Ecu ecu) {
            // Null is rejected before the property lookup.
            if (ecu == null) {
                throw new ArgumentNullException("ecu", "Must provide a valid ECU");
            }

            // this looks for the 'Category' property exposed by the ECU with a likely ED III category name
            string category = ecu.Properties["Category"];

            // if the 'Category' string is null, whitespace or empty, use "Other" instead
            if (String.IsNullOrWhiteSpace(category))
                return "Other";

            return category;
        }

        /// <summary>
        /// Returns a friendly name for the family of equipment the ECU connects to in the database.
        /// </summary>
        /// <param name="ecu">Ecu to search.</param>
        /// <returns>Name of the equipment family.</returns>
        /// <exception cref="System.ArgumentNullException">Ecu cannot be null.</exception>
        internal static string EquipmentFamily(this SapiLayer1.Ecu ecu) {
            // Null is rejected before the property lookup.
            if (ecu == null) {
                throw new ArgumentNullException("ecu", "Must provide a valid ECU");
            }

            // this looks for the 'Family' property exposed by the ECU with a likely ED III family name
            string family = ecu.Properties["Family"];

            // if the 'Family' string is null, whitespace or empty, use "Other" instead
            if (String.IsNullOrWhiteSpace(family))
                return "Other";

            return family;
        }

        /// <summary>
        /// Returns a friendly name for the type of equipment the ECU connects to in the database.
        /// </summary>
        /// <param name="ecu">Ecu to search.</param>
        /// <returns>Name of the type of equipment that it connects.</returns>
        /// <exception cref="System.ArgumentNullException">Ecu cannot be null.</exception>
        public static string EquipmentName(this SapiLayer1.Ecu ecu) {
            if (ecu == null) {
                throw new ArgumentNullException("ecu", "Must provide a valid ECU");
            }

            // Only the first connected equipment type is used.
            return ecu.EquipmentTypes().FirstOrDefault().Name;
        }

        /// <summary>
        /// Gets a list of equipment types connected to a particular ECU.
        /// </summary>
        /// <param name="ecu">Ecu to search for types.</param>
        /// <returns>List of types connected to an ECU.</returns>
        /// <exception cref="System.ArgumentNullException">Ecu cannot be null.</exception>
        public static IEnumerable<EquipmentType> EquipmentTypes(this SapiLayer1.Ecu ecu) {
            if (ecu == null) {
                throw new ArgumentNullException("ecu", "Must provide a valid ECU");
            }

            // The types depend only on the category, so an ECU without a Category property
            // resolves through "Other".
            return EquipmentType.ConnectedEquipmentTypes(ecu.EquipmentCategory());
        }

        #endregion

        public static IEnumerable<IGrouping<string, SapiLayer1.Instrument>> ByVisibleMessage(this SapiLayer1.InstrumentCollection instruments) {
            // Sorting before grouping matters. GroupBy keeps source order inside each group, so
            // instruments within a request message come out ordered by their message data, ending
            // in byte and bit position. Groups appear in the order of their first sorted member.
            return instruments.Where(instrument => instrument.IsVisible())
                .OrderBy(instrument => instrument.GetMessageData()).GroupBy(instrument => instrument.GetRequestMessage());
        }

        /// <summary>
        /// This method determines whether the instrument is visible or not.
        /// </summary>
        /// <param name="instrument">Instrument to test.</param>
        /// <returns>True if the instrument is visible (accounting for access level if applicable), false otherwise.</returns>
        public static bool IsVisible(this SapiLayer1.Instrument instrument) {

            // instrument is not visible, regardless of the access level setting
            if (!instrument.Visible)
                return false;

            // return correct result depending on whether the access level should be applied
            return SapiManager.GlobalInstance.AccessLevelFilter == null
                  || instrument.AccessLevel <= SapiManager.GlobalInstance.AccessLevelFilter;
        }

        public static string GetMessageData(this SapiLayer1.Instrument instrument) {
            // Convert.ToByte throws OverflowException for positions below 0 or above 255. For
            // request data {0x22, 0xF1}, byte 2 and bit 4, the result is "22-F1-02-04". Because
            // each byte is two hex digits, string order follows byte order for data of equal
            // length.
            IEnumerable<byte> byteId = instrument.RequestMessage.Data.Concat(new byte[] {
                    Convert.ToByte(instrument.BytePosition, CultureInfo.InvariantCulture), 
                    Convert.ToByte(instrument.BitPosition, CultureInfo.InvariantCulture)
            });
            return BitConverter.ToString(byteId.ToArray());
        }

        public static string GetRequestMessage(this SapiLayer1.Instrument instrument) {
            StringBuilder requestMessage = new StringBuilder();
            // Append(object) writes the request message's ToString() text.
            requestMessage.Append(instrument.RequestMessage);

            // The proprietary suffix always comes before the destination suffix when both are
            // present.
            if (instrument.ProprietaryContent != null) {
                requestMessage.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.SapiExtensions_Format_ProprietaryContentSuffix, instrument.ProprietaryContent);
            }

            if (instrument.DestinationAddress != null) {
                requestMessage.AppendFormat(CultureInfo.CurrentCulture, Properties.Resources.SapiExtensions_Format_DestAddressSuffix, instrument.DestinationAddress.Value);
            }

            return requestMessage.ToString();
        }

        #region Labels and Memo

        /// <summary>
        /// Indicates whether a label is for a navigation step.
        /// </summary>
        /// <param name="label">Label to investigate.</param>
        /// <returns>True if the label is a navigation step, otherwise false.</returns>
        public static bool IsNavigation(this SapiLayer1.Label label) {
            // The comparison is ordinal and case-sensitive, so "Navigation:" does not match.
            return label.Name.StartsWith(SapiExtensions.NavigationPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Indicates whether a label has a prefix.
        /// </summary>
        /// <param name="label">Label to investigate.</param>
        /// <returns>True if the label has a prefix, otherwise false.</returns>
        public static bool HasPrefix(this SapiLayer1.Label label) {
            // Any '~' anywhere in the name counts as a prefix separator.
            return label.Name.Contains("~");
        }

        /// <summary>
        /// Labels log file as a navigation.
        /// </summary>
        /// <param name="logFiles">The log files.</param>
        /// <param name="text">Text to label with.</param>
        public static void LabelLogAsNavigation(this SapiLayer1.LogFileCollection logFiles, string text) {
            // The label starts with the same ordinal, case-sensitive prefix that IsNavigation
            // tests, so DecodedName can strip it again.
            logFiles.LabelLog(string.Format(CultureInfo.InvariantCulture, "{0}{1}", SapiExtensions.NavigationPrefix, text));
        }

        /// <summary>
        /// Labels log file with a prefix.
        /// </summary>
        /// <param name="logFiles">The log files.</param>
        /// <param name="prefix">The prefix to place before the '~'.</param>
        /// <param name="text">Text to label with.</param>
        public static void LabelLogWithPrefix(this SapiLayer1.LogFileCollection logFiles, string prefix, string text) {
            // DecodedName keeps only the text between the first and second '~'. If prefix or text
            // itself contains '~', the round trip loses part of the text.
            logFiles.LabelLog(string.Format(CultureInfo.InvariantCulture, "{0}~{1}", prefix, text));
        }

        /// <summary>
        /// Strips off the prefix from label name.
        /// </summary>
        /// <param name="label">Label to decode.</param>
        /// <returns>Decoded label string.</returns>
        public static string DecodedName(this SapiLayer1.Label label) {
            // The navigation test runs before the prefix test. A navigation label whose text
            // contains '~' therefore keeps everything after "navigation:".
            if (label.IsNavigation()) {
                return label.Name.Remove(0, SapiExtensions.NavigationPrefix.Length);
            }
            else if (label.HasPrefix()) {
                string[] labelParts = label.Name.Split('~');
                // Only the second segment is returned. For "A~B~C" the result is "B".
                return labelParts[1];
            }
            else {
                return label.Name;
            }
        }

        /// <summary>
        /// Gets the label's prefix.
        /// </summary>
        /// <param name="label">Label to get the prefix of.</param>
        /// <returns>Label prefix, or null if no prefix.</returns>
        public static string GetLabelPrefix(this SapiLayer1.Label label) {
            string prefix = null;
            if (label.HasPrefix()) {
                string[] labelParts = label.Name.Split('~');
                // The prefix is trimmed, but DecodedName does not trim the text after '~'.
                prefix = labelParts[0].Trim();
            }
            return prefix;
        }

        #endregion

        /// <summary>
        /// Determines whether this channel is a roll call channel.
        /// </summary>
        /// <param name="channel">Channel to investigate.</param>
        /// <returns>True if the channel is a roll call channel, otherwise false.</returns>
        public static bool IsRollCall(this SapiLayer1.Channel channel) {
            // An ECU with no description file name is treated as roll call.
            return String.IsNullOrEmpty(channel.Ecu.DescriptionFileName);
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Ecu"/> data source is EDEX.
        /// </summary>
        /// <see langword="false"/> if the <see cref="Ecu"/> is not EDEX
        /// <see langword="true"/> if the <see cref="Ecu"/> is EDEX/>
        public static bool IsDataSourceEdex(this SapiLayer1.Ecu ecu) {
            // A missing or empty DataSource gives false. Otherwise "EDEX" is compared
            // case-insensitively.
            return ((String.IsNullOrEmpty(ecu.Properties["DataSource"]) == false) && (String.Compare(ecu.Properties["DataSource"], "EDEX", StringComparison.OrdinalIgnoreCase) == 0));
        }

        /// <summary>
        /// Gets the part number for a particular parameter using a collection of coding choices
        /// that SAPI can provide.
        /// </summary>
        /// <param name="parameter">Parameter to get the coding choice from.</param>
        /// <param name="codingChoices">Collection of coding choices that SAPI 
        /// can give you.</param>
        /// <returns>Part number as a string, or an empty string if part number cannot 
        /// be determined.</returns>
        /// <seealso cref="SapiLayer1.CodingChoice" />
        public static string GetPartNumber(this SapiLayer1.Parameter parameter, IEnumerable<SapiLayer1.CodingChoice> codingChoices) {
            // A choice whose parameter name matches wins. Otherwise the first choice with no
            // parameter is the fallback. The sequence may be enumerated twice.
            if (codingChoices != null) {
                SapiLayer1.CodingChoice codingChoice = codingChoices.FirstOrDefault(cc => cc.Parameter != null && cc.Parameter.Name == parameter.Name);
                if (codingChoice == null) {
                    codingChoice = codingChoices.FirstOrDefault(cc => cc.Parameter == null);
                }
                if (codingChoice != null) {
#pragma warning disable 618
                    // We deal with the obsolete warning by disabling it.
                    return codingChoice.Part.ToString();
#pragma warning restore 618
                }
            }
            // Reached for a null collection or when neither match is found.
            return String.Empty;
        }

        /// <summary>Returns a list of diagnosis variants that should be connected to downstream ECUs.</summary>
        /// <remarks>If the ECU names no valid variants, all of its diagnosis variants are returned.</remarks>
        /// <param name="ecu">Ecu to search</param>
        /// <returns>Returns a list of diagnosis variants that should be connected to downstream ECUs.</returns>
        public static IEnumerable<SapiLayer1.DiagnosisVariant> GetValidDiagnosisVariants(this SapiLayer1.Ecu ecu) {

            // This is an iterator, so nothing runs until the result is enumerated. An unknown
            // variant name throws only when enumeration reaches it, after the earlier valid
            // variants have already been yielded.
            if (ecu.Properties.ContainsKey("ValidDiagnosisVariants")) {
                // Names keep their listed order. Empty entries, such as one produced by a trailing
                // ';', are not removed and are looked up like any other name.
                string[] variantNames = ecu.Properties["ValidDiagnosisVariants"].Split(";".ToCharArray());
                foreach (string variantName in variantNames) {

                    // looks up the referenced variant in the diag vars table
                    SapiLayer1.DiagnosisVariant validVariant = ecu.DiagnosisVariants[variantName];

                    // if there is an error in the variant, inform the caller of the specific error
                    if (validVariant == null)
                        throw new InvalidOperationException("Unable to locate the variant '" + variantName
                                                            + "' which was specified as a valid variant in the " + ecu.Name + ".EcuInfo file.");
                    yield return validVariant;
                }
            }
            else {
                // Without the ValidDiagnosisVariants property, every variant is returned in
                // collection order.
                foreach (SapiLayer1.DiagnosisVariant variant in ecu.DiagnosisVariants)
                    yield return variant;
            }
        }
    }
}
