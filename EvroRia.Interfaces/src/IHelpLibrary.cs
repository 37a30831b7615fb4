/*
 * Contract for a named, described help source that supplies its own Form.
 */
using System.Windows.Forms;

namespace EvroRia.Interfaces
{
    public interface IHelpLibrary
    {
        string Name { get; }
        string Description { get; }
        Form GetView();
    }
}
