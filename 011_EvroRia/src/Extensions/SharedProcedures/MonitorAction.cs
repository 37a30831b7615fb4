using System;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// The Action to be taken by a SharedProcedure's Monitor routine.
    /// </summary>
    public enum MonitorAction
    {
        /// <summary>
        /// Execution of the Monitor program should continue.
        /// </summary>
        Continue,
        /// <summary>
        /// Execution of the Monitor program should stop.
        /// </summary>
        Stop
    }
}
