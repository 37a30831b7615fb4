namespace EvroRia.Net
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using EvroRia.Common;

    using SapiLayer1;

    /// <summary>
    /// Defines the EDEX compatibility table. In case ECUs and firmware structure are incompatible,
    /// it lists valid combinations for ecu name and flashware.
    /// </summary>
    public class EdexCompatibilityTable
    {
        /// <summary>
        /// Gets the version of EDEX compatibility table.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets possible configurations of EDEX compatibility table.
        /// </summary>
        public EdexCompatibilityConfigurationCollection Configurations { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdexCompatibilityTable"/> class.
        /// </summary>
        private EdexCompatibilityTable()
        {
            Version = string.Empty;
            Configurations = new EdexCompatibilityConfigurationCollection(new List<EdexCompatibilityConfiguration>());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdexCompatibilityTable"/> class.
        /// </summary>
        /// <param name="version">Version of EDEX compatibility table.</param>
        /// <param name="configurations">Possible combinations.</param>
        private EdexCompatibilityTable(string version, EdexCompatibilityConfigurationCollection configurations)
        {
            Version = version;
            Configurations = configurations;
        }

        /// <summary>
        /// Deserializes EDEX compatibility table from xml node.
        /// </summary>
        /// <param name="tableNode">A node with EDEX compatibility table.</param>
        /// <returns>An instance of EDEX compatibility table.</returns>
        internal static EdexCompatibilityTable Deserialize(XmlNode tableNode)
        {
            var timestamp = Utility.GetAttribute(tableNode, "versiontimestamp");
            // A table without a versiontimestamp yields null rather than an empty table, so
            // callers must handle null. The timestamp becomes Version.
            if ((tableNode != null) && (!string.IsNullOrEmpty(timestamp)))
            {
                return new EdexCompatibilityTable(timestamp, EdexCompatibilityConfigurationCollection.Deserialize(tableNode));
            }

            return null;
        }

        /// <summary>
        /// Writes EDEX compatibility table to xml node.
        /// </summary>
        /// <param name="node">An xml node for serialization.</param>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "versiontimestamp", Version);
            Configurations.Write(node);
        }

        /// <summary>
        /// Determines whether the specified configuration is compatible.
        /// </summary>
        /// <param name="configuration">A configuration.</param>
        /// <returns>True if compatible, false else.</returns>
        public bool IsCompatible(EdexCompatibilityConfiguration configuration)
        {
            // A configuration is compatible only if one single table entry covers every one of its
            // ECUs by name, hardware part number and equivalent flashware options. The entry may
            // hold further ECUs. Candidate {A, B} matches entry {A, B, C}, but not entries {A, C}
            // and {B, C} taken together. A candidate with no ECUs matches any entry, and an empty
            // table matches nothing.
            foreach (var configurationItem in Configurations)
            {
                if (configuration.Ecus.All(ecu => configurationItem.Ecus.Any(configurationEcu => configurationEcu.Name.Equals(ecu.Name) && configurationEcu.HardwarePartNumber.Equals(ecu.HardwarePartNumber) && configurationEcu.FlashwareOptions.ContainsEquivalent(ecu.FlashwareOptions))))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether the specified ecu can be reprogrammed with the curently connected vehicle in context of other
        /// ecus of the vehicle.
        /// </summary>
        /// <param name="targetEcuItem">ECU to check in combination with other ECUs of the vehicle.</param>
        /// <returns>True if new flashware is compatible with the current connection.</returns>
        public bool IsCompatibleWithCurrentSoftware(EdexCompatibilityEcuItem targetEcuItem)
        {
            // A fresh configuration is built on each call, so replacing the target ECU does not
            // touch any stored state.
            var currentConfiguration = GetCurrentConnectedConfiguration();
            currentConfiguration.ReplaceEcuItem(targetEcuItem);
            return IsCompatible(currentConfiguration);
        }

        /// <summary>
        /// Checks whether the ECUs of the current connection are compatible with each other.
        /// </summary>
        /// <returns>True if ECUs of current connection are compatible, false else.</returns>
        public bool IsCurrentSoftwareCompatible()
        {
            // Zero ECUs also count as compatible, since the test is at most one.
            var config = GetCurrentConnectedConfiguration();

            // If vehicle has only one ECU, then any software should be possible for flashing
            return (config.Ecus.Count() <= 1) || IsCompatible(config);
        }

        /// <summary>
        /// Creates list of compatible post Reman firmware options and software versions for a given
        /// ecu.
        /// </summary>
        /// <param name="ecu">ecu.</param>
        /// <returns>List of compatible firmware options and software versions.</returns>
        public EdexCompatibilityConfigurationCollection CreateCompatibleList(EdexCompatibilityEcuItem ecu)
        {
            var ret = new List<EdexCompatibilityConfiguration>();
            // This keeps entries with an ECU of the same name and hardware part number. The check
            // below then requires that same ECU's flashware options to cover the given ones, so
            // options of another ECU in the entry do not count. The result may be empty but is
            // never null.
            foreach (
                var configuration in
                    Configurations.Where(
                        configuration =>
                        configuration.Ecus.Any(
                            configurationEcu =>
                            configurationEcu.Name.Equals(ecu.Name) && configurationEcu.HardwarePartNumber.Equals(ecu.HardwarePartNumber))))
            {
                if (
                    configuration.Ecus.Where(
                        delegate(EdexCompatibilityEcuItem configurationEcu)
                        {
                            return configurationEcu.Name.Equals(ecu.Name) && configurationEcu.HardwarePartNumber.Equals(ecu.HardwarePartNumber);
                        }).Any(delegate(EdexCompatibilityEcuItem ecuItem)
                        {
                            return ecuItem.FlashwareOptions.ContainsEquivalent(ecu.FlashwareOptions);
                        }))
                {
                    ret.Add(configuration);
                }
            }

            return new EdexCompatibilityConfigurationCollection(ret);
        }

        /// <summary>
        /// Creates an EdexCompatibilityConfiguration corresponding to a current connection.
        /// </summary>
        /// <returns>An EdexCompatibilityConfiguration of a current connection.</returns>
        public static EdexCompatibilityConfiguration GetCurrentConnectedConfiguration()
        {
            var ecuItems = new System.Collections.ObjectModel.Collection<EdexCompatibilityEcuItem>();
            foreach (var channel in SapiManager.GlobalInstance.AllActiveChannels)
            {
                // Only online, initialized, non-roll-call EDEX channels with a description file
                // and both part numbers count. Other ECUs are left out and cannot affect any
                // compatibility check.
                if (channel.Online
                    && !channel.IsRollCall
                    && channel.CommunicationsState != CommunicationsState.UninitializedState
                    && channel.Ecu.IsDataSourceEdex()
                    && !string.IsNullOrEmpty(channel.Ecu.DescriptionFileName)
                    && !string.IsNullOrEmpty(SapiManager.GetSoftwarePartNumber(channel))
                    && !string.IsNullOrEmpty(SapiManager.GetHardwarePartNumber(channel)))
                {
                    ecuItems.Add(new EdexCompatibilityEcuItem(channel.Ecu.Name, new Part(SapiManager.GetHardwarePartNumber(channel)), new Part(SapiManager.GetSoftwarePartNumber(channel))));
                }
            }

            return new EdexCompatibilityConfiguration("CurrentConfiguration", ecuItems);
        }
    }
}
