namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Provides information about the success or failure of executing a SharedProcedure.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Execution failed.
        /// </summary>
        Fail,
        /// <summary>
        /// Execution was successful.
        /// </summary>
        Pass
    }
}
