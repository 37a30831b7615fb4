using System.Windows.Forms;

using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Extensions;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A user control hosting a Panel rendered by the Panels assembly.  PanelBase supports activation (can refresh its data)
    /// and implements the search interface, searching its TextToSearch string for matches.
    /// </summary>
    /// <remarks>
    /// This is the class that is instantiated by PanelManager or other people.  This must remain a public class.
    /// </remarks>
    /// <seealso cref="PanelManager"/>
    public partial class PanelBase : ContextHelpControl, ISupportActivation, ISearchable, ISupportEdit, IProvideHtml, IRefreshable, IFilterable
    {
    }
}
