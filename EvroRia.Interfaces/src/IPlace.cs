using EvroRia.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Describes one selectable place in the host: its title, image, shortcut, access level and
    /// panel identifier.
    /// </summary>
    public interface IPlace
    {
        // Text used to identify the place
        string Title { get; }

        // Text used to describe the purpose of the place
        string Description { get; }

        object Data { get; set; }               //container-specific place identifier...if more appropriate to
                                                //use a different type than object, write a new interface.
        int MinAccessLevel { get; }
        Keys Shortcut { get; }
        Image Image { get; }
        /// <summary>
        /// This is the same enumeration that the SelectPlace(PanelIdentifier, string) overload
        /// accepts.
        /// </summary>
        PanelIdentifier Identifier { get; }

        /// <summary>
        /// Tells the Place that something has happened that might interest the user,
        /// and the Place nay want to show some sign of that
        /// </summary>
        /// <param name="notificationCount">The number of new notifications since the last time this was called, or only since the Place was last selected</param>
        void Notify(int notificationCount);
    }
}
