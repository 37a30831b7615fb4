namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Defines the possible sources for the Result of a SharedProcedure's execution.
    /// </summary>
    /// <remarks>
    /// Currently, only the single value <c>FromStopComplete</c> is officially supported.
    /// </remarks>
    public enum ResultSource
    {
        /// <summary>
        /// The SharedProcedureResult was set from within a SharedProcedure's StartComplete method.
        /// </summary>
        FromStartComplete,
        /// <summary>
        /// The SharedProcedureResult was set from within a SharedProcedure's StartComplete method, overridden by the value set within the StopComplete method.
        /// </summary>
        FromStartCompleteThenStopComplete,
        /// <summary>
        /// The SharedProcedureResult was set from within a SharedProcedure's StopComplete method.
        /// </summary>
        FromStopComplete
    }
}
