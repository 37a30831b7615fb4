/*
 * Defines a panel that passes the ServiceRoutines identifier to its base constructor and adds only
 * a designer routine setting the control name.
 */
using System.Timers;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Reflection;
using EvroRia.Utilities;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class ServiceRoutinesView : PanelBase
    {
        public ServiceRoutinesView() : base(PanelIdentifier.ServiceRoutines)
        {
        }

        // Component Designer
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PanelBase
            // 
            this.Name = "ServiceRoutinesView";
            this.ResumeLayout(false);
        }
    }
}
