/*
 * Contract for showing progress: a Value measured against a Maximum, overall and per-component
 * status text, and AllDone with success, cancel and message.
 */
using System.Windows.Forms;

namespace EvroRia.Interfaces
{
    public interface IProgressBar
    {
        int Maximum { get; set; }
        int Value { get; set; }
        string OverallStatusText { get; set; }
        string ComponentStatusText { get; set; }
        Control MarshalControl { get; }

        void AllDone(bool success, bool canceled, string message);
    }
}
