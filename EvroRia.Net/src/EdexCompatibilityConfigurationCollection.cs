/*
 * Holds a read-only set of ECU compatibility configurations and reads and writes them as
 * "edexcompatibilitytable" XML children. It narrows them through three filters. Each filter
 * builds, for every configuration, a new configuration with the same Id, a reduced ECU list and a
 * list of verified ECUs. It drops configurations left with nothing to check and returns a new
 * collection, so filters can be chained and this one is not modified. FilterForOnlineDevices
 * compares against the connected ECUs, FilterForUnit against a unit's recorded files, and
 * FilterForOfflineDevices against online channels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace EvroRia.Net
{
    public class EdexCompatibilityConfigurationCollection : ReadOnlyCollection<EdexCompatibilityConfiguration>
    {
        /// <summary>
        /// The list is wrapped, not copied, so later changes to it show through the collection.
        /// </summary>
        internal EdexCompatibilityConfigurationCollection(List<EdexCompatibilityConfiguration> list)
            : base(list)
        {
        }

        /// <summary>
        /// Reads each "edexcompatibilitytable" child in document order; a node with none gives an
        /// empty collection.
        /// </summary>
        internal static EdexCompatibilityConfigurationCollection Deserialize(XmlNode node)
        {
            List<EdexCompatibilityConfiguration> configurations = new List<EdexCompatibilityConfiguration>();

            XmlNodeList configurationNodes = node.SelectNodes("edexcompatibilitytable");
            if (configurationNodes != null)
            {
                configurations.AddRange(configurationNodes.Cast<XmlNode>()
                    .Select(configurationNode => EdexCompatibilityConfiguration.Deserialize(configurationNode)));
            }

            return new EdexCompatibilityConfigurationCollection(configurations);
        }

        /// <summary>
        /// The inverse of Deserialize: one "edexcompatibilitytable" child per configuration, in
        /// collection order, which each configuration fills itself.
        /// </summary>
        internal void Write(XmlNode node)
        {
            foreach (EdexCompatibilityConfiguration configuration in Items)
            {
                XmlNode entry = Utility.CreateNode(node, "edexcompatibilitytable");
                configuration.Write(entry);
            }
        }

        /// <summary>
        /// Treats targetEcu as verified, along with every connected ECU that matches one of the
        /// configuration's ECUs by name, hardware part number and equivalent flashware options;
        /// ECUs whose name is in neither stay to be checked. Example: for configuration {A, B, C}
        /// with target A, B connected and matching, and C connected with another part number, the
        /// result has to-check {C} and verified {A, B}.
        /// </summary>
        public EdexCompatibilityConfigurationCollection FilterForOnlineDevices(EdexCompatibilityEcuItem targetEcu)
        {
            List<EdexCompatibilityConfiguration> configurations = new List<EdexCompatibilityConfiguration>();

            List<EdexCompatibilityEcuItem> connectedEcus = EdexCompatibilityTable.GetCurrentConnectedConfiguration().Ecus.ToList();

            //Construct a new configuration with all the connected ECUs that are compatible with an older config
            foreach (EdexCompatibilityConfiguration configuration in Items)
            {
                // The target is kept by name alone, with no part number or flashware check, so the
                // configuration's own entry for it is never left to check.
                List<EdexCompatibilityEcuItem> membersToKeep = new List<EdexCompatibilityEcuItem> { targetEcu };
                foreach (EdexCompatibilityEcuItem connectedTargetEcu in connectedEcus)
                {
                    //Check against only the name, part number, and parameters to allow for things like GHG project date.
                    if (configuration.Ecus.Any(compatEcu => compatEcu.Name.Equals(connectedTargetEcu.Name) &&
                        compatEcu.HardwarePartNumber.Equals(connectedTargetEcu.HardwarePartNumber) &&
                        compatEcu.FlashwareOptions.ContainsEquivalent(connectedTargetEcu.FlashwareOptions)))
                    {
                        membersToKeep.Add(connectedTargetEcu);
                    }
                }

                // Removal is by name only, so an ECU whose connected counterpart failed the part
                // number match above stays in this list.
                Collection<EdexCompatibilityEcuItem> filteredEcuToVerify = new Collection<EdexCompatibilityEcuItem>();
                foreach (EdexCompatibilityEcuItem compatEcu in configuration.Ecus)
                {
                    // Skip any add't ECUs not explicitly configured
                    if (!membersToKeep.Any(ecu => ecu.Name.Equals(compatEcu.Name)))
                    {
                        // This ECU is allowed, but not verified, since it's not connected
                        filteredEcuToVerify.Add(compatEcu);
                    }
                }
                // A configuration whose ECUs were all kept has nothing left to check and is
                // dropped.
                if (filteredEcuToVerify.Count > 0)
                {
                    // The kept ECUs, target included, become the verified list that FilterForUnit
                    // accepts in place of a unit match.
                    configurations.Add(new EdexCompatibilityConfiguration(configuration.Id,
                        filteredEcuToVerify, membersToKeep));
                }
            }
            return new EdexCompatibilityConfigurationCollection(configurations);
        }

        /// <summary>
        /// Keeps from each configuration only the ECUs for which the unit has an Edex file with an
        /// equal hardware part number and a flashware part number equivalent to one of the ECU's
        /// options. Null files, files with errors and files without configuration information never
        /// match. Example: for unit names {A, B}, configuration {A, B, C} and verified {B}, if A's
        /// file matches the result has Ecus {A} and verified {B}.
        /// </summary>
        public EdexCompatibilityConfigurationCollection FilterForUnit(UnitInformation unit)
        {
            List<EdexCompatibilityConfiguration> configurations = new List<EdexCompatibilityConfiguration>();

            //Get the part number and ecu name of all edex files in the unit information
            IEnumerable<string> ecuNamesInUnit = unit.DeviceInformation.Where(di =>
                di.DataSource == DeviceInformation.DeviceDataSource.Edex)
                .Select(di => di.Device)
                .Distinct()
                .ToList();
            
            // ecuNamesInUnit is materialized once because it is searched for every configuration.
            // If the unit has no Edex devices, every configuration passes the check below with an
            // empty ECU list.
            foreach (EdexCompatibilityConfiguration configuration in this)
            {
                List<EdexCompatibilityEcuItem> filteredEcuItems = new List<EdexCompatibilityEcuItem>();
                foreach(EdexCompatibilityEcuItem compatibilityEcuItem in
                    configuration.Ecus.Where(ecu => ecuNamesInUnit.Contains(ecu.Name)))
                {
                    IList<EdexFileInformation> edexFiles = unit
                        .GetInformationForDevice(compatibilityEcuItem.Name)
                        .EdexFiles;
                    if (edexFiles.Any(edexFile => edexFile != null && !edexFile.HasErrors &&
                        edexFile.ConfigurationInformation != null && 
                        compatibilityEcuItem.HardwarePartNumber.Equals(
                        edexFile.ConfigurationInformation.HardwarePartNumber) &&
                        compatibilityEcuItem.FlashwareOptions.ContainsEquivalent(
                        edexFile.ConfigurationInformation.FlashwarePartNumber)))
                    {
                        filteredEcuItems.Add(compatibilityEcuItem);
                    }
                }

                // Keep the configuration only if every ECU in the unit is either
                // matched here or already verified.
                if (!ecuNamesInUnit.Any(ecuName => !filteredEcuItems.Any(ecu => ecu.Name.Equals(ecuName))
                        && !configuration.VerifiedEcuItems.Any(ecu => ecu.Name.Equals(ecuName))))
                {
                    configurations.Add(new EdexCompatibilityConfiguration(configuration.Id,
                        filteredEcuItems, configuration.VerifiedEcuItems));
                }
            }

            return new EdexCompatibilityConfigurationCollection(configurations);
        }

        /// <summary>
        /// Removes any ECU that has an active channel that is online and whose communications state
        /// is not None. Names are compared case-insensitively here, unlike the ordinal Equals in
        /// the other filters. Configurations left with no ECUs are dropped.
        /// </summary>
        public EdexCompatibilityConfigurationCollection FilterForOfflineDevices()
        {
            List<EdexCompatibilityConfiguration> configurations = new List<EdexCompatibilityConfiguration>();

            foreach (EdexCompatibilityConfiguration configuration in Items)
            {
                // The Id and the verified items carry over, as in the other filters.
                EdexCompatibilityConfiguration newConfiguration = new EdexCompatibilityConfiguration(configuration.Id,
                    configuration.Ecus.Where(ecu => 
                        !Common.SapiManager.GlobalInstance.AllActiveChannels.Any(channel => 
                            string.Compare(channel.Ecu.Name, ecu.Name, StringComparison.OrdinalIgnoreCase) == 0 && 
                            channel.Online && channel.CommunicationsState != SapiLayer1.CommunicationsState.None)), configuration.VerifiedEcuItems);
                if (newConfiguration.Ecus.Any())
                {
                    configurations.Add(newConfiguration);
                }
            }

            return new EdexCompatibilityConfigurationCollection(configurations);
        }
    }
}
