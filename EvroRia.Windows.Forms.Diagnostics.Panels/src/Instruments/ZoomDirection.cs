namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Enumeration defining the direction that a chart is to zoom its time axis.
    /// </summary>
    public enum ZoomDirection
    {
        /// <summary>
        /// Request zoom in on the time axis.
        /// </summary>
        ZoomIn,
        /// <summary>
        /// Request zoom out on the time axis.
        /// </summary>
        ZoomOut
    }

}
