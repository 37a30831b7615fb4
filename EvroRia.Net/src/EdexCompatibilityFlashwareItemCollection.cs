using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using SapiLayer1;

namespace EvroRia.Net
{
    /// <summary>
    /// The collection of EDEX software targets for an ECU.
    /// </summary>
    public class EdexCompatibilityFlashwareItemCollection : ReadOnlyCollection<EdexCompatibilityFlashwareItem>
    {
        /// <summary>
        /// Create an empty EdexCompatibilityFlashwareItemCollection.
        /// </summary>
        internal EdexCompatibilityFlashwareItemCollection()
            : base(new List<EdexCompatibilityFlashwareItem>())
        {
        }

        /// <summary>
        /// Create an EdexCompatibilityFlashwareItemCollection from a List.
        /// </summary>
        /// <param name="list">The List of items to incorporate in the collection.</param>
        internal EdexCompatibilityFlashwareItemCollection(List<EdexCompatibilityFlashwareItem> list)
            : base(list)
        {
        }

        /// <summary>
        /// A null node list gives an empty collection rather than null, so callers can enumerate
        /// the result without a check.
        /// </summary>
        internal static EdexCompatibilityFlashwareItemCollection Deserialize(XmlNodeList flashwareNodes)
        {
            List<EdexCompatibilityFlashwareItem> flashwareItemList = new List<EdexCompatibilityFlashwareItem>();
            if (flashwareNodes != null)
            {
                flashwareItemList.AddRange(from XmlNode flashwareNode in flashwareNodes
                                           select EdexCompatibilityFlashwareItem.Deserialize(flashwareNode));
            }

            return new EdexCompatibilityFlashwareItemCollection(flashwareItemList);
        }

        /// <summary>
        /// Emits one "flashware" child per item, in collection order.
        /// </summary>
        internal void Write(XmlNode node)
        {
            XmlNode flashwareNode;
            foreach (EdexCompatibilityFlashwareItem compatibilityFlashwareItem in this.Items)
            {
                flashwareNode = Utility.CreateNode(node, "flashware");
                compatibilityFlashwareItem.Write(flashwareNode);
            }
        }

        /// <summary>
        /// Determine if the specified part number contained in the collection.
        /// </summary>
        /// <param name="partNumber">The part number to search for.</param>
        /// <returns>true if the part number is contained in this collection and false otherwise.</returns>
        public bool ContainsEquivalent(Part partNumber)
        {
            // The part number is wrapped in a probe item with an empty name. Whether the name
            // takes part in the match is decided by IsEquivalent.
            return this.ContainsEquivalent(new EdexCompatibilityFlashwareItem(String.Empty, partNumber));
        }
                
        /// <summary>
        /// Determine if the specified EdexCompatibilityFlashwareItem contained in the collection.
        /// </summary>
        /// <param name="itemToCompare">The EdexCompatibilityFlashwareItem to search for.</param>
        /// <returns>true if the specified EdexCompatibilityFlashwareItem is contained in this collection and false otherwise.</returns>
        public bool ContainsEquivalent(EdexCompatibilityFlashwareItem itemToCompare)
        {
            return this.Items.Any(flashwareItem => flashwareItem.IsEquivalent(itemToCompare));
        }

        /// <summary>
        /// Determine if all of the EdexCompatibilityFlashwareItems contained in the specified collection are contained in this collection.
        /// </summary>
        /// <param name="itemsToCompare">The list of EdexCompatibilityFlashwareItems to search for.</param>
        /// <returns>true if all of the EdexCompatibilityFlashwareItems in the specified collection are contained in this collection and false otherwise.</returns>
        public bool ContainsEquivalent(EdexCompatibilityFlashwareItemCollection itemsToCompare)
        {
            // This is a subset test: it is true when every item in itemsToCompare has an
            // equivalent here. An empty itemsToCompare therefore always gives true. Several items
            // may all match the same entry.
            return itemsToCompare.All(this.ContainsEquivalent);
        }
    }
}
