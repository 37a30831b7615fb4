using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EvroRia.Common;

namespace EvroRia.Net
{
    /// <summary>
    /// Represents a EdexCompatibilityConfiguration
    /// </summary>
    public class EdexCompatibilityConfiguration
    {
        /// <summary>
        /// Constructs a new EdexCompatibilityConfiguration
        /// </summary>
        /// <param name="id">The id which was defined in the product document</param>
        /// <param name="ecuItems">The list of EdexCompatibilityEcuItem</param>
        public EdexCompatibilityConfiguration(string id, IEnumerable<EdexCompatibilityEcuItem> ecuItems)
        {
            Id = id;
            // Copies the items, so later changes to the caller's sequence do not affect this
            // object. A null sequence throws ArgumentNullException.
            ecus = ecuItems.ToList();
            // This constructor starts with no verified items. Deserialize uses it, so verified
            // items are never restored from XML.
            verifiedEcuItems = new List<EdexCompatibilityEcuItem>();
        }

        /// <summary>
        /// Constructs a new EdexCompatibilityConfiguration
        /// </summary>
        /// <param name="id">The id which was defined in the product document</param>
        /// <param name="ecuItems">The list of EdexCompatibilityEcuItem</param>
        /// <param name="verifiedEcuItems">The list of EdexCompatibilityEcuItem that have been verified</param>
        public EdexCompatibilityConfiguration(string id, IEnumerable<EdexCompatibilityEcuItem> ecuItems, IEnumerable<EdexCompatibilityEcuItem> verifiedEcuItems)
        {
            Id = id;
            ecus = ecuItems.ToList();
            this.verifiedEcuItems = verifiedEcuItems.ToList();
        }

        /// <summary>
        /// Gets the Id of the Configuration
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the collection of EdexCompatibilityEcuItem
        /// </summary>
        public IEnumerable<EdexCompatibilityEcuItem> Ecus
        {
            get
            {
                return ecus;
            }
        }

        /// <summary>
        /// Gets the collection of verified EdexCompatibilityEcuItem
        /// </summary>
        public IEnumerable<EdexCompatibilityEcuItem> VerifiedEcuItems
        {
            get
            {
                return verifiedEcuItems;
            }
        }

        /// <summary>
        /// Not readonly because ReplaceEcuItem swaps in a new list.
        /// </summary>
        private List<EdexCompatibilityEcuItem> ecus;

        private readonly List<EdexCompatibilityEcuItem> verifiedEcuItems;

        /// <summary>
        /// Deserializes the EdexCompatibilityConfiguration from the xml configurationNode
        /// </summary>
        /// <param name="configurationNode">The xml configurationNode to deserialize from.</param>
        /// <returns>The deserialized EdexCompatibilityConfiguration or null if there are errors.</returns>
        internal static EdexCompatibilityConfiguration Deserialize(XmlNode configurationNode)
        {
            List<EdexCompatibilityEcuItem> ecuItems = new List<EdexCompatibilityEcuItem>();

            if (configurationNode != null && configurationNode.Attributes != null)
            {
                // The "id" attribute is required. If it is missing, the indexer returns null and
                // this line throws.
                string configurationId = configurationNode.Attributes["id"].Value;

                // A missing "ecus" element yields a configuration with no items rather than null.
                if (configurationNode.SelectSingleNode("ecus") != null)
                {
                    foreach (XmlNode ecuNode in configurationNode.SelectSingleNode("ecus").ChildNodes)
                    {
                        ecuItems.Add(EdexCompatibilityEcuItem.Deserialize(ecuNode));
                    }
                }

                return new EdexCompatibilityConfiguration(configurationId, ecuItems);
            }
            else
            {
                // Null is returned only for a null node or one with no attribute collection.
                return null;
            }
        }

        /// <summary>
        /// Serializes this object to the given xml node.
        /// </summary>
        /// <param name="node">The xml node to serialize onto.</param>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "id", Id);

            XmlNode ecuNodes = Utility.CreateNode(node, "ecus");

            // Only Ecus is written. Verified items are not persisted.
            foreach (EdexCompatibilityEcuItem ecu in Ecus)
            {
                XmlNode ecuNode = Utility.CreateNode(ecuNodes, "ecu");
                ecu.Write(ecuNode);
            }
        }

        /// <summary>
        /// Replaces an ecuItem in the list of ecus
        /// </summary>
        /// <param name="targetEcuItem">The targetEcuItem to replace the list of ecus.</param>
        public void ReplaceEcuItem(EdexCompatibilityEcuItem targetEcuItem)
        {
            // The replacement goes first and every item with the same Name, compared
            // case-sensitively, is dropped. For example, replacing B in [A, B, C] gives [B', A,
            // C].
            var updatedCollection = new List<EdexCompatibilityEcuItem> { targetEcuItem };
            updatedCollection.AddRange(Ecus.Where(ecu => !ecu.Name.Equals(targetEcuItem.Name)));

          // A new list is assigned instead of changing the old one in place, so code already
          // holding the previous Ecus keeps the old items.
          ecus = updatedCollection;
        }
    }
}
