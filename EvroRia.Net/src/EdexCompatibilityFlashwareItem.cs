/*
 * Holds a named flashware entry with its part number. It reads the entry from XML attributes,
 * writes it back to them, and compares entries by part number alone. Deserialize reads the name,
 * item and version attributes that Write creates, so both must keep the same attribute names.
 */
using System;
using System.Globalization;
using System.Xml;
using EvroRia.Security.Cryptography;
using EvroRia.Settings;
using SapiLayer1;
using PartNumber = SapiLayer1.Part;

namespace EvroRia.Net
{
    public class EdexCompatibilityFlashwareItem
    {
        public string Name { get; private set; }
        public PartNumber PartNumber { get; private set; }

        public EdexCompatibilityFlashwareItem(string name, PartNumber partNumber)
        {
            this.Name = name;
            this.PartNumber = partNumber;
        }

        /// <summary>
        /// A missing name, item or version attribute makes the indexer return null, so reading
        /// Value throws before any item is built.
        /// </summary>
        internal static EdexCompatibilityFlashwareItem Deserialize(XmlNode flashwareNode)
        {
            var name = flashwareNode.Attributes["name"].Value;
            var part = new PartNumber(flashwareNode.Attributes["item"].Value, flashwareNode.Attributes["version"].Value);
            return new EdexCompatibilityFlashwareItem(name, part);
        }

        /// <summary>
        /// Writes the item's name, part number and version as attributes of the node.
        /// </summary>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "name", this.Name);
            Utility.CreateAttribute(node, "item", this.PartNumber.Number);
            // The 000 custom format pads a numeric version to at least three digits, whatever the
            // current culture; for example, 7 is written as 007.
            Utility.CreateAttribute(node, "version", string.Format(CultureInfo.InvariantCulture, "{0:000}", this.PartNumber.Version));
        }

        /// <summary>
        /// Name is ignored, so two items with different names but equal part numbers count as
        /// equivalent. A null argument gives false.
        /// </summary>
        public bool IsEquivalent(EdexCompatibilityFlashwareItem itemToCompare)
        {
            if (itemToCompare == null)
            {
                return false;
            }

            return (this.PartNumber.Equals(itemToCompare.PartNumber));
        }
    }
}
