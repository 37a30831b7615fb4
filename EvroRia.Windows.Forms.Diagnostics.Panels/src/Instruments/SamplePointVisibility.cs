namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Enumeration defining when sample points are shown on a chart.
    /// </summary>
    public enum SamplePointVisibility
    {
        /// <summary>
        /// Sample points are never shown.
        /// </summary>
        None = 0,
        /// <summary>
        /// Sample points are shown only when highlighted.
        /// </summary>
        WhenHighlighted = 1,
        /// <summary>
        /// Sample points are always shown.
        /// </summary>
        Always = 2
    }
}
