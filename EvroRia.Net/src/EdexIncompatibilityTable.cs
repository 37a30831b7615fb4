using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EvroRia.Net
{
    /// <summary>
    /// The Edex incompatibility table: for each flashware part ("flashware" elements), the parameters
    /// that may not be edited with it.
    /// </summary>
    public class EdexIncompatibilityTable
    {
        private readonly List<EdexIncompatibilityFlashwareItem> flashwareItems;

        private EdexIncompatibilityTable(IEnumerable<EdexIncompatibilityFlashwareItem> flashwareItems)
        {
            this.flashwareItems = flashwareItems.ToList();
        }

        public IEnumerable<EdexIncompatibilityFlashwareItem> FlashwareItems
        {
            get { return this.flashwareItems; }
        }

        /// <summary>Null without a table node.</summary>
        internal static EdexIncompatibilityTable Deserialize(XmlNode tableNode)
        {
            if (tableNode == null)
            {
                return null;
            }

            return new EdexIncompatibilityTable(tableNode.SelectNodes("flashware").Cast<XmlNode>().Select(EdexIncompatibilityFlashwareItem.Deserialize));
        }

        internal void Write(XmlNode node)
        {
            foreach (EdexIncompatibilityFlashwareItem item in this.flashwareItems)
            {
                item.Write(Utility.CreateNode(node, "flashware"));
            }
        }
    }
}
