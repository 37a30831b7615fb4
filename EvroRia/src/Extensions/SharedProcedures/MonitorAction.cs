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
        Stop,
        /// <summary>
        /// The monitored operation completed (a result without an exception).
        /// </summary>
        Complete,
        /// <summary>
        /// The monitored operation failed (a result with an exception).
        /// </summary>
        Fail
    }
}
