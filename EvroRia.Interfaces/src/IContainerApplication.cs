using EvroRia.Reflection;
using System.Windows.Forms;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Host contract for plug-ins: it exposes troubleshooting, the shared menu strip, and place
    /// selection.
    /// </summary>
    public interface IContainerApplication
    {
        /// <summary>
        /// Provides access to the ToolStrip Menu and the operations the container performs in response.
        /// </summary>
        ITroubleshooting Troubleshooting { get; }

        /// <summary>
        /// Exposes the ToolStrip used to present menus for the container application.
        /// </summary>
        ToolStrip Menu { get; }

        /// <summary>
        /// Called by the client application to select the indicated place on the container.
        /// </summary>
        /// <param name="place">An object conveying all the information necessary to allow the container to load and configure the desired place.</param>
        void SelectPlace(IPlace place);

        /// <summary>
        /// Overloaded.  Mechanism for communicating using the PanelIdentifier enumeration with the container.
        /// </summary>
        /// <param name="place">PanelIdentifier to use for place load on container.</param>
        /// <param name="location">Location to use when loading place on container.</param>
        void SelectPlace(PanelIdentifier place, string location);

        /// <summary>
        /// Takes the same IPlace as SelectPlace. This contract does not say whether the place is
        /// also shown.
        /// </summary>
        void PreloadPlace(IPlace place);
    }
}
