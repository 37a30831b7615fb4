using System;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Constants to specify the views. The value can be combined with | operator.
    /// </summary>
    [Flags]
    public enum ViewTypes
    {
        None = 0,
        Text = 1,
        Images = 2,
        /// <summary>
        /// Equals Text | Images (1 | 2 = 3); Default aliases this combination.
        /// </summary>
        TextAndImages = 3,
        Default = TextAndImages,
    }
}
