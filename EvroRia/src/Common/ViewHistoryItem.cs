using EvroRia.Interfaces;
using EvroRia.Reflection;

namespace EvroRia.Common
{
    /// <summary>One entry of the ViewHistory: a panel, and a location within it where there is one.</summary>
    public sealed class ViewHistoryItem
    {
        public ViewHistoryItem(IPlace place)
            : this(place.Identifier, null, place.Title)
        {
        }

        public ViewHistoryItem(PanelIdentifier panelIdentifier, string realNamespaceName, string displayName)
        {
            PanelIdentifier = panelIdentifier;
            RealNamespaceName = realNamespaceName;
            DisplayName = displayName;
        }

        public PanelIdentifier PanelIdentifier { get; private set; }

        public string RealNamespaceName { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// True when this entry stands for the same panel as the current one and the current one
        /// names no other location, so this entry takes its place.
        /// </summary>
        public bool WouldReplace(ViewHistoryItem current)
        {
            return current.PanelIdentifier == PanelIdentifier
                && (current.RealNamespaceName == null || current.RealNamespaceName == RealNamespaceName);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
