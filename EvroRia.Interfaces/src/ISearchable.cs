namespace EvroRia.Interfaces
{
    /// <summary>
    /// Search returns a bool result. The direction selects Next or Previous order.
    /// </summary>
    public interface ISearchable
    {
        /// <summary>
        /// Property may be very useful for disabling control within a context-menu.
        /// </summary>
        bool CanSearch { get; }
        bool Search(string searchText, bool caseSensitive, FindMode direction);
    }
}
