namespace EvroRia.Product
{
    /// <summary>
    /// Enumeration values describing what type of Remote Support is being provided by the Server.
    /// </summary>
    public enum ServerConnectionDesignationOption
    {
        /// <summary>
        /// Server provides repair depot support.
        /// </summary>
        Depot,
        /// <summary>
        /// Server provides DLBroker support.
        /// </summary>
        DLBroker,
        /// <summary>
        /// Server provides both repair depot and DLBroker support.
        /// </summary>
        DLBrokerAndDepot
    }
}
