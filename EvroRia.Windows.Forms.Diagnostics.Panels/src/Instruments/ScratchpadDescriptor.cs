using System;
using System.Drawing;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Represents a location and size within a scratchpad.
    /// </summary>
    public class ScratchpadDescriptor : IDisposable
    {
        /// <summary>
        /// The grid location.
        /// </summary>
        private Point grid;

        /// <summary>
        /// The size.
        /// </summary>
        private Size size;

        /// <summary>
        /// The control.
        /// </summary>
        private SingleInstrumentBase control;

        /// <summary>
        /// Finalizes an instance of the ScratchpadDescriptor class
        /// </summary>
        ~ScratchpadDescriptor()
        {
            // False keeps the finalizer from touching the control, which may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">True when called from Dispose().</param>
        private void Dispose(bool disposing)
        {
            // This descriptor owns the control, so disposing the descriptor disposes it.
            if (disposing)
            {
                control.Dispose();
            }
        }

        /// <summary>
        /// Gets or sets the grid.
        /// </summary>
        public Point Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public Size Size
        {
            get { return size; }
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        public SingleInstrumentBase Control
        {
            get { return control; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScratchpadDescriptor"/> class.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="size">The size.</param>
        public ScratchpadDescriptor(SingleInstrumentBase control, Size size)
        {
            // The size is fixed here, while Grid can be moved later.
            this.control = control;
            this.size = size;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Resources are already released, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

    }
}
