/*
 * Decides whether the software running on the connected ECUs matches one of a list of
 * known-compatible combinations. A table is built only through Deserialize, from an XML node that
 * holds a version attribute plus compatibilitylist and alwayscompatible children; Serialize writes
 * the same three parts back. CurrentSoftware collects name and version from qualifying active
 * channels and drops any entries listed as always compatible. IsCompatible then looks for one
 * master-list set that contains every item of a given collection, and the other checks are built
 * on these two pieces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using EvroRia.Common;
using SapiLayer1;


namespace EvroRia.Net
{
    public class CompatibilityTable
    {
        #region Fields

        /// <summary>
        /// Software here is removed from the current set before any check, so it never decides
        /// whether a combination matches.
        /// </summary>
        private SoftwareCollection alwaysCompatibleList;
        /// <summary>
        /// Each element is one set of software known to work together; the checks below scan it in
        /// order.
        /// </summary>
        private CompatibleSoftwareCollection masterList;
        private int version;

        #endregion

        public int Version
        {
            get { return version; }
        }

        private CompatibilityTable(CompatibleSoftwareCollection masterList, SoftwareCollection alwaysCompatibleList, int version)
        {
            this.masterList = masterList;
            this.alwaysCompatibleList = alwaysCompatibleList;
            this.version = version;
        }

        internal static CompatibilityTable Deserialize(XmlNode compatibilityTableNode)
        {
            int tableVersion = 0;
            XmlAttribute latestVersionAttribute = compatibilityTableNode.Attributes["version"];
            // Version text that does not parse as an integer falls back to 0, so the table still
            // loads.
            if (!Int32.TryParse(latestVersionAttribute.InnerText, out tableVersion))
            {
                tableVersion = 0;
            }

            return new CompatibilityTable(CompatibleSoftwareCollection.Deserialize(compatibilityTableNode.SelectSingleNode("compatibilitylist")), SoftwareCollection.Deserialize(compatibilityTableNode.SelectSingleNode("alwayscompatible")), tableVersion);
        }

        internal void Serialize(XmlNode compatibilityTableNode)
        {
            Utility.CreateAttribute(compatibilityTableNode, "version", version.ToString(CultureInfo.InvariantCulture));
            XmlNode alwaysCompatibleListNode = Utility.CreateNode(compatibilityTableNode, "alwayscompatible");
            alwaysCompatibleList.Serialize(alwaysCompatibleListNode);

            XmlNode masterListNode = Utility.CreateNode(compatibilityTableNode, "compatibilitylist");
            masterList.Serialize(masterListNode);
        }

        /// <summary>
        /// Returns true as soon as one master-list set contains every item of softwareSet, and
        /// extra items in that set don't matter. For example, input {A, B} matches a set {A, B, C}
        /// but not {A, C}. An empty softwareSet matches the first set it meets, so it is compatible
        /// whenever the master list has any entry.
        /// </summary>
        public bool IsCompatible(SoftwareCollection softwareSet)
        {
            foreach (SoftwareCollection set in masterList)
            {
                bool match = true;
                foreach (Software swItem in softwareSet)
                {
                    if (!set.Contains(swItem))
                    {
                        match = false;
                        break;
                    }
                }

                if (match == true)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsCompatibleWithCurrentSoftware(Software software)
        {
            // CurrentSoftware builds a new collection on each read, so the change made next
            // affects only this local copy.
            SoftwareCollection mergedSet = CurrentSoftware;
            // The given software is merged into the copy through ReplaceSoftwareVersion, and the
            // merged set is then checked as a whole.
            mergedSet.ReplaceSoftwareVersion(software);
            return IsCompatible(mergedSet);
        }

        public bool IsCurrentSoftwareCompatible()
        {
            SoftwareCollection currentSet = CurrentSoftware;

            // Only one piece of software does not make a compatible set. 
            return currentSet.Count <= 1 || IsCompatible(currentSet);
        }

        /// <summary>
        /// Collects, in master-list order, every set that contains the given software; the result
        /// is an empty collection when none does.
        /// </summary>
        public CompatibleSoftwareCollection CreateCompatibleList(Software software)
        {
            List<SoftwareCollection> softwareCollectionList = new List<SoftwareCollection>();
            foreach (SoftwareCollection swSet in masterList)
            {
                if (swSet.Contains(software))
                {
                    softwareCollectionList.Add(swSet);
                }
            }

            return new CompatibleSoftwareCollection(softwareCollectionList);
        }

        public SoftwareCollection CurrentSoftware
        {
            get
            {
                List<Software> currentSw = new List<Software>();
                // A channel counts only if it is online, not a roll-call channel, not idle, not
                // flagged by IsDataSourceEdex, and has a description file name.
                foreach (Channel channel in SapiManager.GlobalInstance.AllActiveChannels)
                {
                    if (channel.Online == true
                        && channel.IsRollCall == false
                        && channel.CommunicationsState != CommunicationsState.Idle
                        && !channel.Ecu.IsDataSourceEdex()
                        && !String.IsNullOrEmpty(channel.Ecu.DescriptionFileName))
                    {
                        currentSw.Add(new Software(channel.Ecu.Name, SapiManager.GetSoftwareVersion(channel)));
                    }
                }

                foreach (Software alwaysCompatibleSoftware in alwaysCompatibleList)
                {
                    // List.Remove drops only the first equal entry, so a second copy of an
                    // always-compatible item would stay in the set.
                    currentSw.Remove(alwaysCompatibleSoftware);
                }

                return new SoftwareCollection(currentSw);
            }
        }
    }
}
