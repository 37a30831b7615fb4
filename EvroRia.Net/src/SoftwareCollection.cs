using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace EvroRia.Net
{
    /// <summary>
    /// A set of software versions (one per device) that the compatibility table lists as working
    /// together: each "software" element with its device and version.
    /// </summary>
    public class SoftwareCollection : ReadOnlyCollection<Software>
    {
        internal SoftwareCollection(List<Software> list)
            : base(list)
        {
        }

        internal static SoftwareCollection Deserialize(XmlNode softwareCollectionNode)
        {
            List<Software> list = new List<Software>();
            if (softwareCollectionNode != null)
            {
                foreach (XmlNode software in softwareCollectionNode.SelectNodes("software"))
                {
                    list.Add(Software.Deserialize(software));
                }
            }

            return new SoftwareCollection(list);
        }

        internal void Serialize(XmlNode softwareCollectionNode)
        {
            foreach (Software software in this.Items)
            {
                software.Serialize(Utility.CreateNode(softwareCollectionNode, "software"));
            }
        }

        /// <summary>Puts software in place of the entry for its device, or adds it when the set has none.</summary>
        public void ReplaceSoftwareVersion(Software software)
        {
            for (int index = 0; index < this.Items.Count; index++)
            {
                if (string.Equals(this.Items[index].Ecu, software.Ecu, StringComparison.OrdinalIgnoreCase))
                {
                    this.Items[index] = software;
                    return;
                }
            }

            this.Items.Add(software);
        }
    }
}
