namespace EvroRia.Interfaces
{
    /// <summary>
    /// Markup and style sheet are supplied separately, and CanProvideHtml gates ToHtml.
    /// </summary>
    public interface IProvideHtml
    {
        /// <summary>
        /// Property may be very useful for disabling control within a context-menu.
        /// </summary>
        bool CanProvideHtml { get; }
        string ToHtml();
        string StyleSheet { get; }
    }
}
