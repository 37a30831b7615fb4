using System;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Class used to communicate information about the data point beneath the mouse (or pen).
    /// </summary>
    public class HotTraceInfo
    {
        /// <summary>
        /// Immutable snapshot of the point under the cursor, built once per hit test. All fields
        /// are set only in the constructor.
        /// </summary>
        private readonly Trace trace;
        /// <summary>
        /// Gets the <see cref="Trace"/> with which this <see cref="HotTraceInfo"/> is associated.
        /// </summary>
        public Trace Trace
        {
            get { return trace; }
        }

        private readonly DateTime time;
        /// <summary>
        /// Gets a <see cref="DateTime"/> representing the time at the cursor.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }

        private readonly double value;
        /// <summary>
        /// Gets a <see cref="Double"/> representing the value at the cursor.
        /// </summary>
        public double Value
        {
            get { return value; }
        }

        /// <summary>
        /// True when the cursor is nearest the end of a flat stretch before the next sample. False
        /// when it is nearest a sample itself.
        /// </summary>
        private readonly bool transition;
        /// <summary>
        /// Gets a <see cref="Boolean"/> indicating whether the selection is actually the end of a flat area
        /// (true), or the daa point itself is what the mouse is nearest (false).
        /// </summary>
        public bool Transition
        {
            get { return transition; }
        }


        /// <summary>
        /// Initializes an instance of the <see cref="HotTraceInfo"/> class.
        /// </summary>
        /// <param name="trace">The <see cref="Trace"/> associated with this data point.</param>
        /// <param name="time">The time at which this <see cref="HotTraceInfo"/> was captured.</param>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="transition">Represents the pixel-to-pixel transition, used internally.</param>
        public HotTraceInfo(Trace trace, DateTime time, double value, bool transition)
        {
            this.trace = trace;
            this.time = time;
            this.value = value;
            this.transition = transition;
        }
    }
}
