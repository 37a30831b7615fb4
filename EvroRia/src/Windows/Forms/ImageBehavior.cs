namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Describes how an image (and any associated panel thumbnails) should be displayed.
    /// </summary>
    public enum ImageBehavior
    {
        /// <summary>
        /// Always show the image (and any associated panel thumbnails).
        /// </summary>
        Show,
        /// <summary>
        /// Never show the image (and any associated panel thumbnails).
        /// </summary>
        Hide,
        /// <summary>
        /// Show the image (and any associated panel thumbnails) only when
        /// any associated validation is successful.
        /// </summary>
        ShowWhenValidOnly,
        Always = Show,
        Default = Show,
        Never = Hide,
        Defined = ShowWhenValidOnly
    }
}
