using System.Collections.Generic;
using EvroRia.Interfaces;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Interface for troubleshooting groups returned by the provider
    /// </summary>
    public interface ITroubleshootingGroup
    {
        /// <summary>
        /// A unique identifier string for identifying this group
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Name of the group (e.g. "Fan was turned off when fan button pressed")
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the type of this troubleshooting group
        /// </summary>
        TroubleshootingTask GroupType { get; }

        /// <summary>
        /// Gets true if this group contains any troubleshooting tasks
        /// </summary>
        bool HasTasks { get; }

        /// <summary>
        /// Returns the troubleshooting tasks under this group
        /// </summary>
        /// <returns>IList of ITroubleshootingTask</returns>
        IList<ITroubleshootingTask> GetTasks();
    }
}
