using System;
using EvroRia.Common;
using EvroRia.Adr.Properties;

namespace EvroRia.Adr
{
    /// <summary>
    /// Ignition status.
    /// </summary>
    public class IgnitionStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction with no setter, so every handler sees the status the event was
        /// raised with.
        /// </summary>
        IgnitionStatus status;

        /// <summary>
        /// Gets the ignition status.
        /// </summary>
        public IgnitionStatus Status
        {
            get
            {
                return status;
            }
        }

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="status">The ignition status.</param>
        public IgnitionStatusEventArgs(IgnitionStatus status)
        {
            this.status = status;
        }
    }
}
