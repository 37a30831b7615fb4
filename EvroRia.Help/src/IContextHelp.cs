using System;

using System.ComponentModel;

namespace EvroRia.Help
{
    /// <summary>
    /// LinkSupport reads both links from implementers and subscribes to ContextLinkChanged.
    /// Listeners re-read the links only when that event is raised.
    /// </summary>
    public interface IContextHelp
    {
        /// <summary>
        /// Gets the context help link for this object.
        /// </summary>
        [Description("Gets the context help link for the object that implements this interface.")]
        [Category("Behavior")]
        Link ContextLink { get; }

        /// <summary>
        /// Gets the alternate or secondary context help link for this object.
        /// </summary>
        [Description("Gets the alternate or secondary context help link for the object that implements this interface.")]
        [Category("Behavior")]
        Link AlternateContextLink { get; }

        /// <summary>
        /// Raised when the context link is changed.
        /// </summary>
        event EventHandler ContextLinkChanged;
    }
}
