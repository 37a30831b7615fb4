using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Placeholder user control.
    /// </summary>
    public partial class Placeholder : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Placeholder"/> class.
        /// </summary>
        public Placeholder()
        {
            // The designer code only sets the control's Name, and the control has no child
            // controls.
            InitializeComponent();
        }
    } // End class Placeholder
} // End namespace EvroRia.Windows.Forms
