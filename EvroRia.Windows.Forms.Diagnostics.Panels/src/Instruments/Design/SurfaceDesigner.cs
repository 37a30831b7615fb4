using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Design
{
    /// <summary>
    /// This class the disables the default designer for a Surface, prevening the designer
    /// from moving it around.
    /// </summary>
    class SurfaceDesigner : DocumentDesigner
    {
        public SurfaceDesigner()
            : base()
        {
        }

        /// <summary>
        /// This adds no cleanup of its own; disposal goes straight to DocumentDesigner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
