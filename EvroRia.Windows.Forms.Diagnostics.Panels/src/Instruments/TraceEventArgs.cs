/*
 * Event data carrying a trace and an integer index, both set once in the constructor and exposed
 * through read-only properties.
 */
using System;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class TraceEventArgs : EventArgs
    {
        private int index;
        private Trace trace;

        /// <summary>
        /// Neither argument is checked, so a null trace or any index is stored as given.
        /// </summary>
        public TraceEventArgs(int index, Trace trace)
        {
            this.index = index;
            this.trace = trace;
        }

        public int Index
        {
            get { return index; }
        }

        public Trace Trace
        {
            get { return trace; }
        }
    }
}
