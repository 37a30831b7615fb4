using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Helper class to force double buffering of older versions of this control
    /// </summary>
    public class TableLayoutPanel : System.Windows.Forms.TableLayoutPanel
    {
        public TableLayoutPanel()
        {
            // This property is protected on the base control, so only a subclass can set it.
            this.DoubleBuffered = true;
        }
    }
}
