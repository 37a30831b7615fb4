namespace EvroRia.FileConversion
{
    /// <summary>
    /// Formats a log file can be converted to.
    /// </summary>
    public enum ConversionFormat
    {
        /// <summary>
        /// Convert a log to a CSV file.
        /// </summary>
        DrumrollToCsv = 0,

        /// <summary>
        /// Convert a log to a Vector ASCII file.
        /// </summary>
        DrumrollToVectorAscii = 1,
    }
}
