namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Describes the method used to copy the file.
    /// </summary>
    public enum CopyMethod
    {
        /// <summary>
        /// Perform a complete copy of the file being copied, from start to finish.
        /// </summary>
        Full,
        /// <summary>
        /// Perform a snapshot copy of the file being copied.
        /// </summary>
        Snapshot
    }
}
