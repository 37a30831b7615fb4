using System;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Event arguments for value changed events.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// All three values are fixed at construction, so every handler of one event sees the same
        /// values.
        /// </summary>
        private readonly double oldValue;           //!< old value held by the control before the manual change
        private readonly double newValue;           //!< new value held by the control after the manual change
        private readonly TrackBarAction action;     //!< action that drove the manual value change

        /// <summary>
        /// Constructor for events caused by manually changing the selected value.
        /// </summary>
        /// <param name="oldValue">Previous value.</param>
        /// <param name="newValue">New value.</param>
        /// <param name="action">TrackBarAction taken to cause the change.</param>
        public ValueChangedEventArgs(double oldValue, double newValue, TrackBarAction action)
        {
            // The values are stored as given. There is no check that the old and new values
            // differ.
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.action = action;
        }

        /// <summary>
        /// Old value as a double.
        /// </summary>
        public double OldValue
        {
            get { return this.oldValue; }
        }

        /// <summary>
        /// New value as a double.
        /// </summary>
        public double NewValue
        {
            get { return this.newValue; }
        }

        /// <summary>
        /// TrackBarAction causing the manual change (if known.)
        /// </summary>
        public TrackBarAction Action
        {
            // Carries the TrackBarAction passed to the constructor; this class does not compute
            // it.
            get { return this.action; }
        }
    }
}
