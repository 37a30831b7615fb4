using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Net
{
    /// <summary>
    /// A collection of compatible software sets.
    /// </summary>
    public class CompatibleSoftwareCollection : ReadOnlyCollection<SoftwareCollection>
    {
        internal CompatibleSoftwareCollection(List<SoftwareCollection> list)
            : base(list)
        {
        }

        internal static CompatibleSoftwareCollection Deserialize(XmlNode compatibilityListNode)
        {
            List<SoftwareCollection> softwareCollectionList = new List<SoftwareCollection>();
            // Each child is cast to XmlElement. A non-element child, such as a comment, makes the
            // foreach throw InvalidCastException.
            foreach (XmlElement softwareCollectionNode in compatibilityListNode.ChildNodes)
            {
                softwareCollectionList.Add(SoftwareCollection.Deserialize(softwareCollectionNode));
            }

            return new CompatibleSoftwareCollection(softwareCollectionList);
        }

        internal void Serialize(XmlNode compatibilityListNode)
        {
            XmlNode softwareCollectionNode;
            foreach (SoftwareCollection softwareCollection in this.Items)
            {
                softwareCollectionNode = Utility.CreateNode(compatibilityListNode, "compatibleversions");
                softwareCollection.Serialize(softwareCollectionNode);
            }
        }

        /// <summary>
        /// Extract information for devices in the specified unit.
        /// </summary>
        /// <param name="unit">Unit to filter by.</param>
        /// <returns>A CompatibleSoftwareCollection with filtered values.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public CompatibleSoftwareCollection FilterForUnit(UnitInformation unit)
        {
            // Can we run this option on the device?
            List<SoftwareCollection> filteredSoftwareCollectionList = new List<SoftwareCollection>();
            bool supported;
            // A set is kept only when every entry passes three tests: its version has firmware
            // information, the unit knows its device, and that device offers the firmware. The
            // first failing entry drops the whole set.
            foreach (SoftwareCollection softwareCollection in this.Items)
            {
                // Starting false means an empty set is dropped, because with no entries to test,
                // supported never becomes true.
                supported = false;
                foreach (Software software in softwareCollection)
                {
                    supported = false;
                    FirmwareInformation firmwareInformation = ServerDataManager.GlobalInstance.GetFirmwareInformationForVersion(software.SoftwareVersion);
                    if (firmwareInformation != null)
                    {
                        DeviceInformation deviceInformation = unit.GetInformationForDevice(software.Ecu);

                        if (deviceInformation != null)
                        {
                            supported = deviceInformation.FirmwareOptionAvailable(firmwareInformation);
                        }
                    }

                    if (!supported)
                    {
                        // If one version is not supported, the whole collection is not supported.
                        break;
                    }
                }

                if (supported)
                {
                    // Add the collection to the list if we could find a match.
                    filteredSoftwareCollectionList.Add(softwareCollection);
                }
            }

            return new CompatibleSoftwareCollection(filteredSoftwareCollectionList);
        }

        /// <summary>
        /// Extract information for devices which are not online.
        /// </summary>
        /// <returns>A CompatibleSoftwareCollection with filtered values.</returns>
        public CompatibleSoftwareCollection FilterForOfflineDevices()
        {
            // Can we run this option on the device?
            List<SoftwareCollection> filteredSoftwareCollectionList = new List<SoftwareCollection>();
            List<Software> softwareList;
            foreach (SoftwareCollection softwareCollection in this.Items)
            {
                // An entry survives only when no active channel for its ECU (matched ignoring
                // case) is both online and not disabled. Sets are rebuilt from the survivors. A
                // set with some ECUs online comes back shorter, and one with all of them online is
                // dropped.
                softwareList = (from Software software in softwareCollection
                               where !SapiManager.GlobalInstance.AllActiveChannels.Any(channel => string.Equals(channel.Ecu.Name, software.Ecu, StringComparison.OrdinalIgnoreCase) && channel.Online && (channel.CommunicationsState != CommunicationsState.Disabled))
                               select software).ToList();
                if(softwareList.Count > 0)
                {
                    filteredSoftwareCollectionList.Add(new SoftwareCollection(softwareList));
                }
            }

            return new CompatibleSoftwareCollection(filteredSoftwareCollectionList);
        }

        /// <summary>
        /// Extract information enumeration options that can be performed online.
        /// </summary>
        /// <param name="ecu">Ecu that is being filtered.</param>
        /// <returns>A CompatibleSoftwareCollection with filtered values.</returns>
        public CompatibleSoftwareCollection FilterForOnlineOptions(string ecu)
        {
            // Can we run this option on the device?
            List<SoftwareCollection> filteredSoftwareCollectionList = new List<SoftwareCollection>();
            SoftwareCollection currentCompatibilityTable = ServerDataManager.GlobalInstance.CompatibilityTable.CurrentSoftware;
            List<Software> softwareList;
            
            foreach (SoftwareCollection softwareCollection in this.Items)
            {
                softwareList = new List<Software>();

                foreach (Software software in softwareCollection)
                {
                    // Entries for the given ECU, and entries the current table's software already
                    // contains, are dropped. Example: {A 1, B 2} filtered for "a", with B 2
                    // already current, leaves nothing, so no set is added.
                    if (!string.Equals(ecu, software.Ecu, StringComparison.OrdinalIgnoreCase) && !currentCompatibilityTable.Contains(software))
                    {
                        softwareList.Add(software);
                    }
                }

                if (softwareList.Count > 0)
                {
                    filteredSoftwareCollectionList.Add(new SoftwareCollection(softwareList));
                }
            }

            return new CompatibleSoftwareCollection(filteredSoftwareCollectionList);
        }
    }
}
