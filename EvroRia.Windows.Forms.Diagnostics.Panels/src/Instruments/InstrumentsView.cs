using System.ComponentModel;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
  /// <summary>
  /// Summary description for Instruments.
  /// </summary>
  public class InstrumentsView
		: PanelBase
	{
        /// <summary>
        /// The panel is identified to its base by PanelIdentifier.Instruments and adds no controls
        /// of its own.
        /// </summary>
        public InstrumentsView() 
			   : base ( EvroRia.Reflection.PanelIdentifier.Instruments ) 
		  {
		  }

        
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // InstrumentsView
            // 
            this.Name = "InstrumentsView";
            this.ResumeLayout(false);
        }
    }
}
