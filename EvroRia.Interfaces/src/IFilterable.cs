using System.Collections.Generic;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Interface used by the framework, via ToolStripFilterWidget, to determine which filter types for any given Panel.
    /// Panels can choose to handle this event.
    /// </summary>
    public interface IFilterable
    {
        /// <summary>
        /// Return filters that the Panel supports.
        /// </summary>
        IEnumerable<FilterTypes> Filters { get; }

        /// <summary>
        /// Total number of items to filter on a Panel.
        /// </summary>
        int NumberOfItemsFiltered { get; }

        /// <summary>
        /// Total number of possible filterable items on a Panel.
        /// </summary>
        int TotalNumberOfFilterableItems { get; }

        /// <summary>
        /// Used by framework to allow panel to apply filter as appropriate.
        /// </summary>
        event System.EventHandler FilteredContentChanged;
    }
}
