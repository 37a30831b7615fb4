namespace EvroRia.Security
{
    /// <summary>
    /// Enumerates the possible states of a security DLL prior to login.
    /// </summary>
    public enum ProtectionListStatus
    {
        /// <summary>
        /// The security DLL is inactive.  No security has been loaded or activated via normal, backdoor channel, or other means.
        /// </summary>
        Inactive,
        /// <summary>
        /// The security DLL is active because a valid security DLL is loaded by resolving its assembly via a valid list (array) in the configuration file, but it contains Stock Keeping Units (SKUs) and features that are not enabled by the Product class.
        /// </summary>
        ActiveByList,
        /// <summary>
        /// The security DLL is unlocked because it was successfully loaded either by its assembly's name or path.  It may or may not contain features that are enabled by the Product class.
        /// </summary>
        Unlocked,
        /// <summary>
        /// The security DLL has been activated via a "backdoor" channel, either by Product activation and recompilation of the Product class or dynamically during execution using the AddCert and AddStockKeepingUnit methods of the Security class.
        /// </summary>
        BackdoorUnlocked
    }
}
