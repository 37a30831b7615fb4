namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Defines the possible states for the execution of a SharedProcedure.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// The SharedProcedure is currently stopped.
        /// </summary>
        Stopped,
        /// <summary>
        /// The SharedProcedure is executing its start routine.
        /// </summary>
        Starting,
        /// <summary>
        /// The SharedProcedure has started.
        /// </summary>
        Started,
        /// <summary>
        /// The SharedProcedure is executing its stop routine.
        /// </summary>
        Stopping
    }
}
