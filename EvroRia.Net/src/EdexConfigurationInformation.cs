/*
 * Captures one ECU's configuration and writes it back as XML. It holds a serial derived from the
 * VIN, the device name, the hardware, flashware and data set part numbers, read-only ECU
 * attributes and coding setting items, taken either from a live Channel or from an XML node. The
 * channel constructor reads the part numbers through SapiManager and copies the channel's common
 * EcuInfos as read-only attributes. The XML constructor reads the same data from a configuration
 * child element. Write emits vin, serial, name and a configuration child in the layout that
 * constructor reads. LoadSettingsToChannel pushes the setting items onto a channel's coding
 * groups, and GetTargetDiagnosticVariant picks the matching diagnosis variant from the read-only
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using EvroRia.Common;
using EvroRia.Common.Status;
using SapiLayer1;

namespace EvroRia.Net {
  using Common;
  using Security;
  using Security.Cryptography;

  using Crypto = Security.Cryptography;

    public class EdexConfigurationInformation {
        private String vehicleIdentificationNumber;

        public String VehicleIdentificationNumber {
            get { return this.vehicleIdentificationNumber; }
        } // End property VehicleIdentificationNumber

        /// <summary>
        /// The last six characters of the VIN when built from a channel, or the serial attribute
        /// when read from XML.
        /// </summary>
        private String serial;

        public String Serial {
            get { return this.serial; }
        } // End property Serial

        private String deviceName;

        public String DeviceName {
            get { return this.deviceName; }
        } // End property DeviceName

        private DateTime timestamp;

        public DateTime Timestamp {
            get { return this.timestamp; }
        } // End property Timestamp

        /// <summary>
        /// Stays DateTime.MinValue when the XML has no expirydate; Write tests for that value to
        /// decide whether to emit an expiry.
        /// </summary>
        private DateTime expiryTime;

        public DateTime ExpiryTime {
            get { return this.expiryTime; }
        } // End property ExpiryTime

        /// <summary>
        /// Null when SapiManager returns no hardware part number for the channel; Write then emits
        /// empty hardware attributes.
        /// </summary>
        private SapiLayer1.Part hardwarePartNumber;

        public SapiLayer1.Part HardwarePartNumber {
            get { return this.hardwarePartNumber; }
        } // End property HardwarePartNumber
        
        private SapiLayer1.Part flashwarePartNumber;

        public SapiLayer1.Part FlashwarePartNumber {
            get { return this.flashwarePartNumber; }
        } // End property FlashwarePartNumber
        
        /// <summary>
        /// Null when there is no data set or its number fails to parse; dataSetOption is set and
        /// cleared together with it.
        /// </summary>
        private SapiLayer1.Part dataSetPartNumber;

        public SapiLayer1.Part DataSetPartNumber {
            get { return this.dataSetPartNumber; }
        } // End property DataSetPartNumber

        private DataSetOptionInformation dataSetOption;

        public DataSetOptionInformation DataSetOption {
            get { return this.dataSetOption; }
        } // End property DataSetOption

        /// <summary>
        /// False unless the XML upgrade attribute parses as true; the channel constructor always
        /// sets false.
        /// </summary>
        private Boolean upgrade;

        public Boolean Upgrade {
            get { return this.upgrade; }
        } // End property Upgrade

        /// <summary>
        /// Starts empty and is only appended to; GetTargetDiagnosticVariant looks entries up by
        /// Name and takes the first match.
        /// </summary>
        private Collection<EdexReadOnlyAttributeItem> readOnlyAttributes = new Collection<EdexReadOnlyAttributeItem>();

        public Collection<EdexReadOnlyAttributeItem> ReadOnlyAttributes {
            get { return this.readOnlyAttributes; }
        } // End property ReadOnlyAttributes

        /// <summary>
        /// Starts empty. The channel constructor replaces it with the caller's collection
        /// reference, but only when one is passed.
        /// </summary>
        private Collection<EdexSettingItem> settingItems = new Collection<EdexSettingItem>();

        public Collection<EdexSettingItem> SettingItems {
            get { return this.settingItems; }
        } // End property SettingItems

        /// <summary>
        /// Applies each setting item's coding to the channel and returns the part number strings
        /// that could not be applied. All Aggregate items are handled before any Fragment item. For
        /// each one, the coding choice is looked up by the part number string and set as value; a
        /// null lookup adds that string to the result. None items are never looked up and are all
        /// appended after the others. An empty setting list gives an empty result.
        /// </summary>
        public IEnumerable<String> LoadSettingsToChannel(Channel channel) {
            List<String> missingParameterGroups = new List<String>();

            // Copied once into a list that all three filtered passes enumerate.
            List<EdexSettingItem> settingItemList = this.SettingItems.ToList();
            foreach (EdexSettingItem edexSettingItem in settingItemList.Where(item => item.MasterType == ConfigurationItemMasterType.Aggregate)) {
                CodingChoice codingChoice = channel.CodingParameterGroups.GetCodingForPart(edexSettingItem.PartNumber.ToString());
                if (codingChoice != null) {
                    codingChoice.SetAsValue();
                }
                else {
                    missingParameterGroups.Add(edexSettingItem.PartNumber.ToString());
                }
            } // End foreach

            foreach (EdexSettingItem edexSettingItem in settingItemList.Where(item => item.MasterType == ConfigurationItemMasterType.Fragment)) {
                CodingChoice codingChoice = channel.CodingParameterGroups.GetCodingForPart(edexSettingItem.PartNumber.ToString());
                if (codingChoice != null) {
                    codingChoice.SetAsValue();
                }
                else {
                    missingParameterGroups.Add(edexSettingItem.PartNumber.ToString());
                }
            } // End foreach

            missingParameterGroups.AddRange(settingItemList.Where(item => item.MasterType == ConfigurationItemMasterType.None).Select(settingItem => settingItem.PartNumber.ToString()));

            return missingParameterGroups;
        } // End method LoadSettingsToChannel

        /// <summary>
        /// Finds the diagnosis variant this configuration targets. A DiagnosisVariant attribute
        /// takes precedence and is used as a key into ecu.DiagnosisVariants. Otherwise the three
        /// DT_STO_ID attributes are combined into one long value and matched against each variant's
        /// DiagnosticVersionLong. Returns null when any of the three is missing or fails to parse,
        /// or when no variant matches.
        /// </summary>
        public DiagnosisVariant GetTargetDiagnosticVariant(Ecu ecu) {
            EdexReadOnlyAttributeItem variant = this.readOnlyAttributes.FirstOrDefault(r => r.Name == "DiagnosisVariant");
            if (variant != null) {
                return ecu.DiagnosisVariants[variant.Value];
            }

            EdexReadOnlyAttributeItem vehicleVariant = this.readOnlyAttributes.FirstOrDefault(r => r.Name == "DT_STO_ID_Active_Diagnostic_Information_Variant");
            EdexReadOnlyAttributeItem vehicleVersion = this.readOnlyAttributes.FirstOrDefault(r => r.Name == "DT_STO_ID_Active_Diagnostic_Information_Version");
            EdexReadOnlyAttributeItem vehicleGateway = this.readOnlyAttributes.FirstOrDefault(r => r.Name == "DT_STO_ID_Active_Diagnostic_Information_Gateway");
            // Once parsed is false, the && chain skips the later TryParse calls, so a missing
            // attribute is never dereferenced.
            Boolean parsed = vehicleVariant != null && vehicleVersion != null && vehicleGateway != null;

            Int32 dtVehicleVariant = 0;
            Int32 dtVehicleVersion = 0;
            Boolean dtGateway = false;
            parsed = parsed && Int32.TryParse(vehicleVariant.Value, out dtVehicleVariant);
            parsed = parsed && Int32.TryParse(vehicleVersion.Value, out dtVehicleVersion);
            parsed = parsed && Boolean.TryParse(vehicleGateway.Value, out dtGateway);

            if (parsed) {
                // Gateway true adds 128 * 1024 = 131072, the variant is multiplied by 256 and the
                // version is added. For example, gateway true, variant 5 and version 3 give 131072
                // + 1280 + 3 = 132355. The Int64 cast makes the multiplication 64-bit, so a large
                // variant does not overflow Int32.
                Int64 longVariant = (dtGateway ? 128 * 1024 : 0) + (Int64)dtVehicleVariant * 256 + dtVehicleVersion;

                return ecu.DiagnosisVariants.FirstOrDefault(v => v.DiagnosticVersionLong.Equals(longVariant));
            } // End if

            return null;
        } // End method GetTargetDiagnosticVariant

        /// <summary>
        /// Builds the configuration from a live channel. The times and VIN come from the caller;
        /// the device name, part numbers and read-only attributes come from the channel.
        /// </summary>
        internal EdexConfigurationInformation(Channel channel, DateTime timestamp, DateTime expirationTime, String vehicleIdentificationNumber, Collection<EdexSettingItem> settings) {
            this.timestamp = timestamp;
            this.expiryTime = expirationTime;

            this.vehicleIdentificationNumber = vehicleIdentificationNumber;
            // A VIN of six or more characters gives its last six as the serial, so a 17-character
            // VIN yields characters 12 to 17. A shorter VIN gives an empty serial.
            if (vehicleIdentificationNumber.Length >= 6) {
                this.serial = vehicleIdentificationNumber.Substring(vehicleIdentificationNumber.Length - 6);
            } // End if
            else {
                this.serial = String.Empty;
            } // End if

            this.deviceName = channel.Ecu.Name;

            // Each SapiManager getter is called once for the null test and again for the value. A
            // null result leaves that part number null.
            if (SapiManager.GetHardwarePartNumber(channel) != null) {
                this.hardwarePartNumber = new SapiLayer1.Part(SapiManager.GetHardwarePartNumber(channel));
            } // End if

            if (SapiManager.GetSoftwarePartNumber(channel) != null) {
                this.flashwarePartNumber = new SapiLayer1.Part(SapiManager.GetSoftwarePartNumber(channel));
            } // End if
            
            if (SapiManager.GetDataSetPartNumber(channel) != null) {
                // A data set number that Part cannot parse raises FormatException. The catch
                // clears both data set fields and logs an error status, so the rest of the
                // construction still completes.
                try {
                    this.dataSetPartNumber = new Part(SapiManager.GetDataSetPartNumber(channel));
                    this.dataSetOption = new DataSetOptionInformation(null, this.DataSetPartNumber.ToString(), String.Empty, String.Empty);
                }
                catch (FormatException) {
                    this.dataSetPartNumber = null;
                    this.dataSetOption = null;

                    StatusLog.Add(new StatusMessage(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Invalid DataSetPartNumber {0}", SapiManager.GetDataSetPartNumber(channel)), StatusMessageType.Error, this));
                } // End try
            } // End if

            this.upgrade = false;

            // Only EcuInfos flagged Common are copied, each as a qualifier and value pair.
            foreach (EcuInfo info in channel.EcuInfos.Where(ei => ei.Common == true)) {
                this.readOnlyAttributes.Add(new EdexReadOnlyAttributeItem(info.Qualifier, info.Value)); 
            } // End foreach

            // A null settings argument keeps the empty collection from the field initializer, so
            // SettingItems is not null after this constructor.
            if (settings != null) {
                this.settingItems = settings;
            } // End if
        } // End constructor EdexConfigurationInformation

        /// <summary>
        /// Requires the timestamp, vin, serial and name attributes, with an optional expirydate, plus a
        /// configuration child with hardware and flashware item and version attributes. The data
        /// set is optional, but datasetversion is required when datasetitem is present.
        /// </summary>
        internal EdexConfigurationInformation(XmlNode node) {
            this.timestamp = Utility.TimeFromEdexString(node.Attributes["timestamp"].Value);
            // Without expirydate, expiryTime keeps DateTime.MinValue, which Write treats as no
            // expiry.
            if (node.Attributes["expirydate"] != null) {
                this.expiryTime = Utility.TimeFromEdexString(node.Attributes["expirydate"].Value);
            }

            this.vehicleIdentificationNumber = node.Attributes["vin"].Value;
            this.serial = node.Attributes["serial"].Value;
            this.deviceName = node.Attributes["name"].Value;

            XmlNode configNode = node.SelectSingleNode("configuration");
            // A missing hardware or flashware attribute makes the indexer return null, and .Value
            // then throws NullReferenceException, ending construction.
            this.hardwarePartNumber = new Part(configNode.Attributes["hardwareitem"].Value,
                                               configNode.Attributes["hardwareversion"].Value);
            this.flashwarePartNumber = new Part(configNode.Attributes["flashwareitem"].Value,
                                                configNode.Attributes["flashwareversion"].Value);
            if (configNode.Attributes["datasetitem"] != null) {
                this.dataSetPartNumber = new Part(configNode.Attributes["datasetitem"].Value,
                                                  configNode.Attributes["datasetversion"].Value);
                this.dataSetOption = new DataSetOptionInformation(null, this.DataSetPartNumber.ToString(), String.Empty, String.Empty);
            }

            // TryParse writes straight into the field, and the body keeps false after a failed
            // parse. An absent attribute leaves the field at its default of false.
            if (configNode.Attributes["upgrade"] != null && Boolean.TryParse(configNode.Attributes["upgrade"].Value, out this.upgrade) == false) {
                this.upgrade = false;
            }

            // Every child node of readonlyattributes, and below of settings, is handed to the item
            // constructors whatever its element name.
            if (configNode.SelectSingleNode("readonlyattributes") != null) {
                foreach (XmlNode readOnlyAttributeNode in configNode.SelectSingleNode("readonlyattributes").ChildNodes) {
                    this.readOnlyAttributes.Add(new EdexReadOnlyAttributeItem(readOnlyAttributeNode));
                }
            } // End if

            if (configNode.SelectSingleNode("settings") != null) {
                foreach (XmlNode settingItemNode in configNode.SelectSingleNode("settings").ChildNodes) {
                    this.settingItems.Add(new EdexSettingItem(settingItemNode));
                } // End foreach
            } // End if
        } // End constructor EdexConfigurationInformation

        /// <summary>
        /// Writes this configuration as attributes on node plus a configuration child element. Null
        /// hardware or flashware part numbers become empty item and version attributes. A null data
        /// set part number leaves out both data set attributes, which the XML constructor accepts.
        /// </summary>
        internal void Write(XmlNode node) {
            // The timestamp records the time of writing, taken from DateTime.Now.
            Utility.CreateAttribute(node, "timestamp", Utility.TimeToEdexString(DateTime.Now));

            // When an expiry time is held, the written value is thirty days after the time of
            // writing.
            if (this.expiryTime != DateTime.MinValue) {
                Utility.CreateAttribute(node, "expirytime", Utility.TimeToEdexString(DateTime.Now.AddDays(30)));
            }

            Utility.CreateAttribute(node, "vin", this.vehicleIdentificationNumber);
            Utility.CreateAttribute(node, "serial", this.serial);
            Utility.CreateAttribute(node, "name", this.deviceName);

            XmlNode configurationNode = Utility.CreateNode(node, "configuration");
            if (this.hardwarePartNumber != null) {
                String hardwarePartNumberString;
                // Eleven-character hardware numbers are written in the ToSolvefenStyleString form;
                // all others are written as stored.
                if (this.hardwarePartNumber.Number.Length == 11) {
                    hardwarePartNumberString = this.hardwarePartNumber.ToSolvefenStyleString();
                }
                else {
                    hardwarePartNumberString = this.hardwarePartNumber.Number;
                }

                Utility.CreateAttribute(configurationNode, "hardwareitem", hardwarePartNumberString);
                // A non-null version is zero-padded to three digits, so a numeric 7 becomes 007; a
                // null version is written as 000.
                if (this.hardwarePartNumber.Version != null) {
                    Utility.CreateAttribute(configurationNode, "hardwareversion",
                                            String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000}", this.hardwarePartNumber.Version));
                }
                else {
                    Utility.CreateAttribute(configurationNode, "hardwareversion", "000");
                }
            }
            else {
                Utility.CreateAttribute(configurationNode, "hardwareitem", String.Empty);
                Utility.CreateAttribute(configurationNode, "hardwareversion", String.Empty);
            } // End if
            
            if (this.flashwarePartNumber != null) {
                // Flashware and data set numbers are written as stored, without the
                // eleven-character conversion applied to hardware.
                Utility.CreateAttribute(configurationNode, "flashwareitem", this.flashwarePartNumber.Number);
                if (this.flashwarePartNumber.Version != null) {
                    Utility.CreateAttribute(configurationNode, "flashwareversion",
                                            String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000}", this.flashwarePartNumber.Version));
                }
                else {
                    Utility.CreateAttribute(configurationNode, "flashwareversion", "000");
                }   
                
            }
            else {
                Utility.CreateAttribute(configurationNode, "flashwareitem", String.Empty);
                Utility.CreateAttribute(configurationNode, "flashwareversion", String.Empty);
            } // End if
            
            if (this.dataSetPartNumber != null) {
                Utility.CreateAttribute(configurationNode, "datasetitem", this.dataSetPartNumber.Number);
                if (this.dataSetPartNumber.Version != null) {
                    Utility.CreateAttribute(configurationNode, "datasetversion", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000}", this.dataSetPartNumber.Version));
                }
                else {
                    Utility.CreateAttribute(configurationNode, "datasetversion", "000");
                }   
                
            } // End if

            // Boolean.ToString gives True or False, which Boolean.TryParse in the XML constructor
            // reads back.
            Utility.CreateAttribute(configurationNode, "upgrade", this.upgrade.ToString());

            // The readonlyattributes and settings elements are created only when there are
            // entries, matching the XML constructor's treatment of both as optional.
            if (this.readOnlyAttributes.Count > 0) {
                XmlNode readOnlyAttributesNode = Utility.CreateNode(configurationNode, "readonlyattributes");
                foreach (EdexReadOnlyAttributeItem readOnlyAttribute in this.readOnlyAttributes) {
                    XmlNode readOnlyAttributeNode = Utility.CreateNode(readOnlyAttributesNode, "readonlyattribute");
                    readOnlyAttribute.Write(readOnlyAttributeNode);
                } // End foreach
            } // End if

            if (this.settingItems.Count > 0) {
                XmlNode settingsNode = Utility.CreateNode(configurationNode, "settings");
                foreach (EdexSettingItem settingItem in this.settingItems) {
                    // Each setting becomes a part element whose attributes EdexSettingItem.Write
                    // fills.
                    XmlNode partNode = Utility.CreateNode(settingsNode, "part");
                    settingItem.Write(partNode);
                } // End foreach
            } // End if
        } // End method Write
    }
}
