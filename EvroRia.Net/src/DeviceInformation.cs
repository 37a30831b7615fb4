/*
 * Holds one device's firmware and data set choices, built either from a unit XML node or from a
 * device name plus edex summary files, and written back by Write in the same element and attribute
 * layout. DataSource picks the branch each query takes, and edex files take precedence over depot
 * firmware options. Depot options are matched to a FirmwareInformation by version, while
 * error-free edex files are matched by flashware part number. UpdateCurrentDataSet pushes a new
 * data set to each firmware option, records its key and asks the global ServerDataManager to save
 * the unit XML.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Resources;
using System.Xml;
using EvroRia.Common;

namespace EvroRia.Net
{
    public class DeviceInformation
    {
        #region Fields
        /// <summary>
        /// Set only from the currentfirmwareversion attribute in the XML constructor; unlike
        /// DerivedFirmwareVersion, it is not recomputed when the data set changes.
        /// </summary>
        private String currentFirmwareVersion;
        private String device;
        private Collection<EdexFileInformation> edexFiles; //edex summary files
        /// <summary>
        /// Null until read from XML or set by UpdateCurrentDataSet; DerivedFirmwareVersion matches
        /// it against each option's RelatedDataSetKey.
        /// </summary>
        private String currentDataSetKey;
        private Collection<FirmwareOptionInformation> firmwareOptions; //multiple firmware versions may exist for one device
        #endregion

        #region Enums

        /// <summary>
        /// Returned by DataSource; Unknown makes GetCompatibleDataSetOption and
        /// FirmwareOptionAvailable throw a DataException.
        /// </summary>
        public enum DeviceDataSource
        {
            Unknown,
            Depot,
            Edex
        }

        #endregion

        #region Querying

        /// <summary>
        /// Returns the data set option of the first match in the active source, or null when
        /// nothing matches. For Depot, that is the first firmware option with the same Version,
        /// resolved through its own RelatedDataSetKey. For Edex, it is the first error-free file
        /// whose flashware part number IsEqual to firmware.Key; files with HasErrors are skipped.
        /// </summary>
        public DataSetOptionInformation GetCompatibleDataSetOption(FirmwareInformation firmware)
        {
            DeviceDataSource source = DataSource;

            switch (source)
            {
                case DeviceDataSource.Depot:
                    foreach (FirmwareOptionInformation firmwareOption in firmwareOptions)
                    {
                        if (firmwareOption.Version == firmware.Version)
                        {
                            return (firmwareOption.GetDataSetOption(firmwareOption.RelatedDataSetKey));
                        }
                    }
                    break;
                case DeviceDataSource.Edex:
                    foreach (EdexFileInformation edex in EdexFiles.Where(edexFile => !edexFile.HasErrors))
                    {
                        if (edex.ConfigurationInformation.FlashwarePartNumber.IsEqual(firmware.Key))
                        {
                            return edex.ConfigurationInformation.DataSetOption;
                        }
                    }                   
                    break;
                case DeviceDataSource.Unknown:
                default:
                    throw new DataException("Choosen device data source is unknown, compatible dataset could not be determined.");
            }

            return null;
        }

        /// <summary>
        /// Uses the same matching as GetCompatibleDataSetOption but only reports whether a match
        /// exists, so the two must be kept in step.
        /// </summary>
        public Boolean FirmwareOptionAvailable(FirmwareInformation firmware)
        {
            DeviceDataSource source = DataSource;

            switch (source)
            {
                case DeviceDataSource.Depot:
                    foreach (FirmwareOptionInformation firmwareOption in firmwareOptions )
                    {
                        if( firmwareOption.Version == firmware.Version ) 
                        {
                            return true;
                        }
                   }
                    break;
                case DeviceDataSource.Edex:
                    foreach (EdexFileInformation edexFile in EdexFiles.Where(edexFile => !edexFile.HasErrors))
                    {
                        if (edexFile.ConfigurationInformation.FlashwarePartNumber.IsEqual(firmware.Key))
                        {
                            return true;
                        }
                    }
                    break;
                case DeviceDataSource.Unknown:
                default:
                    throw new DataException("Choosen device data source is unknown, Firmware compatiblity could not be determined.");
            }

            return false;
        }

        #endregion

        #region Setting

        /// <summary>
        /// Does nothing, not even a save, when the key equals CurrentDataSetKey. Otherwise each
        /// firmware option gets the new data set first, and the key is stored before SaveUnitXml is
        /// called.
        /// </summary>
        public void UpdateCurrentDataSet(DataSetOptionInformation newDataSet)
        {
            if (newDataSet.Key != CurrentDataSetKey)
            {
                foreach (FirmwareOptionInformation firmwareOption in firmwareOptions)
                {
                    firmwareOption.UpdateCurrentDataSet(newDataSet);
                }

                currentDataSetKey = newDataSet.Key;

                //update node
                ServerDataManager.GlobalInstance.SaveUnitXml();
            }
        }

        #endregion

        #region Properties

        public String CurrentFirmwareVersion
        {
            get
            {
                return currentFirmwareVersion;
            }
        }

        /// <summary>
        /// Gives the version of the first firmware option whose RelatedDataSetKey equals
        /// currentDataSetKey, or null when none matches or there are no options.
        /// </summary>
        public String DerivedFirmwareVersion
        {
            get
            {
                string firmwareVersion = null;

                foreach (var firmwareOption in firmwareOptions)
                {
                    if (firmwareOption.RelatedDataSetKey == currentDataSetKey)
                    {
                        firmwareVersion = firmwareOption.Version;
                        break;
                    }
                }

                return firmwareVersion;
            }
        }
        
        public String Device
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// Edex wins over Depot: a device with both edex files and firmware options reports Edex,
        /// so the source-switched queries then look only at edex files. With neither, it reports
        /// Unknown.
        /// </summary>
        public DeviceDataSource DataSource
        {
            get
            {
                if (EdexFiles.Count > 0)
                {
                    return DeviceDataSource.Edex;
                }
                else if (firmwareOptions.Count > 0)
                {
                    return DeviceDataSource.Depot;
                }

                return DeviceDataSource.Unknown;
            }
        }

        public Collection<EdexFileInformation> EdexFiles
        {
            get
            {
                return edexFiles;
            }
        }

        /// <summary>
        /// Depot needs any firmware option with at least one data set option; Edex needs any
        /// error-free file with a DataSetPartNumber. The object cast makes the null check a
        /// reference comparison that bypasses any overloaded == on the part number type.
        /// </summary>
        public Boolean HasDataSet
        {
            get
            {
                switch (DataSource)
                {
                    case DeviceDataSource.Depot:
                        return firmwareOptions.Any(fo => fo.DataSetOptions.Count > 0);
                    case DeviceDataSource.Edex:
                        return edexFiles.Any(edexFile => !edexFile.HasErrors && (object)edexFile.ConfigurationInformation.DataSetPartNumber != null);
               }

                return false;
            }
        }

        /// <summary>
        /// True only for an Edex source with an error-free Factory file whose flashware part number
        /// is matched by every error-free file, the factory file included. Example: factory and
        /// latest both on part A gives true, while a latest file on part B gives false, as does
        /// having no factory file.
        /// </summary>
        public Boolean IsEdexFactoryConfigurationValidForProgramming
        {
            get
            {
                if (DataSource == DeviceDataSource.Edex)
                {
                    var localEdexFiles = edexFiles.Where(ef => !ef.HasErrors);
                    var factorySettings = localEdexFiles.FirstOrDefault(edexFile => edexFile.FileType == EdexSettingsType.Factory);

                    if (factorySettings != null)
                    {
                        return !localEdexFiles.Any(otherSettings => !otherSettings.ConfigurationInformation.FlashwarePartNumber.IsEqual(factorySettings.ConfigurationInformation.FlashwarePartNumber.ToString()));
                    }
                }

                return false;
            }
        }

        public String CurrentDataSetKey
        {
            get
            {
                return currentDataSetKey;
            }
        }

        public Collection<FirmwareOptionInformation> FirmwareOptions
        {
            get
            {
                return firmwareOptions;
            }
        }       
        #endregion //Properties

        #region Constructor
        
        /// <summary>
        /// No firmware options are created here, so DataSource depends on the edex collection
        /// alone: Edex if it has entries, otherwise Unknown.
        /// </summary>
        internal DeviceInformation(String device, Collection<EdexFileInformation> edexFiles)
        {
            firmwareOptions = new Collection<FirmwareOptionInformation>();
            currentDataSetKey = null;
            currentFirmwareVersion = null;
            this.device = device;
            this.edexFiles = edexFiles;
        }

        /// <summary>
        /// Reads the layout Write produces. The device attribute is read unconditionally, while
        /// currentdatasetkey, currentfirmwareversion, firmwareoptions and edexfiles are optional
        /// and leave null values or empty collections when absent. Every child of the two container
        /// nodes is parsed, whatever its element name.
        /// </summary>
        internal DeviceInformation(XmlNode node)
        {
            firmwareOptions = new Collection<FirmwareOptionInformation>();
            edexFiles = new Collection<EdexFileInformation>();
            device = node.Attributes["device"].Value;

            if (node.Attributes["currentdatasetkey"] != null)
            {
                currentDataSetKey = node.Attributes["currentdatasetkey"].Value;
            }

            if (node.SelectSingleNode("firmwareoptions") != null)
            {
                foreach (XmlNode firmwareOption in node.SelectSingleNode("firmwareoptions").ChildNodes)
                {
                    firmwareOptions.Add(new FirmwareOptionInformation(firmwareOption));
                }
            }

            if (node.Attributes["currentfirmwareversion"] != null)
            {
                currentFirmwareVersion = node.Attributes["currentfirmwareversion"].Value;
            }

            if (node.SelectSingleNode("edexfiles") != null)
            {
                foreach (XmlNode edexFileNode in node.SelectSingleNode("edexfiles").ChildNodes)
                {
                    edexFiles.Add(new EdexFileInformation(edexFileNode));
                }
            }
        }

        #endregion //Constructor

        #region ProcessorXmlInterface

        /// <summary>
        /// Container nodes are created only for non-empty collections, and null attributes are
        /// skipped; the XML constructor reads these absent parts back as empty collections and null
        /// values.
        /// </summary>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "device", device);

            if (currentDataSetKey != null)
            {
                Utility.CreateAttribute(node, "currentdatasetkey", currentDataSetKey);
            }

            //#1 Add all available firmware options 
            if (firmwareOptions.Count > 0)
            {
                XmlNode firmwareOptionsNode = Utility.CreateNode(node, "firmwareoptions");
                foreach ( FirmwareOptionInformation firmwareOption in firmwareOptions)
                {
                    XmlNode firmwareOptionNode = Utility.CreateNode(firmwareOptionsNode, "firmwareoption");
                    firmwareOption.Write(firmwareOptionNode);
                }
            }

            if (currentFirmwareVersion != null) 
            {
                Utility.CreateAttribute(node, "currentfirmwareversion", currentFirmwareVersion);
            }

            //#2 Write edex Files down the line
            if (edexFiles.Count > 0)
            {
                XmlNode edexFileNode = Utility.CreateNode(node, "edexfiles");

                foreach (EdexFileInformation edexFile in edexFiles)
                {
                    XmlNode edexFileSubNode = Utility.CreateNode(edexFileNode, "edexfile");
                    edexFile.Write(edexFileSubNode);
                }
            }
        }
 
        #endregion //ProcessorXmlInterface
    }
}
