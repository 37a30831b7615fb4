using System.Windows.Forms;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Acts as a proxy to enhance the user-friendliness of menu items.
    /// </summary>
    public interface IMenuProxy
    {
        /// <summary>
        /// Context and place can be set, but the proxy owns its menu strip.
        /// </summary>
        IContainerApplication ContainerApplication { get; set; }
        IPlace Place { get; set; }
        ToolStrip Menu { get; }
    }
}
