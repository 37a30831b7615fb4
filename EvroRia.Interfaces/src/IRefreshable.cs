namespace EvroRia.Interfaces
{
    /// <summary>
    /// Objects that maintain an operational state that should be refreshable in response to some user change.
    /// </summary>
    public interface IRefreshable
    {
        /// <summary>
        /// Property may be very useful for disabling control within a context-menu.
        /// </summary>
        bool CanRefreshView { get; }

        /// <summary>
        /// Refresh functionality
        /// </summary>
        void RefreshView();
    }
}
