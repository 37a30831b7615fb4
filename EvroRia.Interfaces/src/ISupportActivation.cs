namespace EvroRia.Interfaces
{
    /// <summary>
    /// Defines an interface for code that needs to do something on activation, besides issuing menus!
    /// </summary>
    public interface ISupportActivation
    {
        /// <summary>
        /// Activate returns nothing, but Deactivate and SelectLocation both report a bool result.
        /// </summary>
        bool Active { get; }
        void Activate();
        bool Deactivate();
        bool SelectLocation(string namespaceLocation);
    }
}
