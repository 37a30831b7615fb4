/*
 * Passes the InputOutputControl panel identifier to PanelBase, which supplies the rest of this
 * panel's behavior.
 */
namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class InputOutputControlView : PanelBase
    {
        public InputOutputControlView():base(EvroRia.Reflection.PanelIdentifier.InputOutputControl)
        {

        }
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.Name = "InputOutputControlView";
            base.ResumeLayout(false);
        }
    }
}
