/*
 * Holds the fixed text used by the component-information display: group headings in the Group
 * fields and item labels in the Info fields. Each is a static readonly string rather than a const,
 * so an assembly that reads one gets the value at run time instead of a copy made when it was
 * compiled. Changing a value takes effect for readers without rebuilding them.
 */
using System;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Various group names, identifiers and information names that are shared between ComponentInformation.cs, 
    /// SplashWindow.cs, and a Rally panel
    /// </summary>
    public static class Components
    {
        /// <summary>
        /// Group headings start here. They are plain display text, so renaming one changes every
        /// heading shown with it and every string comparison made against it.
        /// </summary>
        public static readonly String GroupSupportedDevices        = "Supported Devices";
        
        public static readonly String GroupConfiguredTranslators   = "Configured Translators";
        /// <summary>
        /// these next three constants need to be different
        /// </summary>
        public static readonly String GroupAssemblyVersions        = "Assembly Versions";
        public static readonly String GroupAccessLevels            = "Access Levels";
        public static readonly String GroupDependentFiles          = "Dependent Files";
        public static readonly String GroupApplicationComponents   = "Application Components";
        public static readonly String GroupSystemInformation       = "System Information";
        public static readonly String GroupPackageInformation      = "Package Information";
        /// <summary>
        /// these next constants need to be different
        /// </summary>
        public static readonly String GroupLastUpdateInfo          = "Last Update Info";
        public static readonly String GroupToolLicenseExpiration   = "Tool License Expiration";
        
        /// <summary>
        /// This text is an item value rather than a label, unlike the Info fields that follow it.
        /// </summary>
        public static readonly String InfoNotFound          = "Not found";
        
        /// <summary>
        /// Item labels begin here. They are laid out in runs that loosely follow the order of the
        /// group headings above.
        /// </summary>
        public static readonly String InfoSapi              = "S-API";
        public static readonly String InfoCaesar            = "Caesar";
        public static readonly String InfoLogFile           = "Log File";
        public static readonly String InfoTraceFile         = "Trace File";
        public static readonly String InfoSummaryFile       = "Summary File";
        public static readonly String InfoTroubleshootingReportFile = "Troubleshooting Report File";
        
        public static readonly String InfoReadLevel         = "Read Level";
        public static readonly String InfoWriteLevel        = "Write Level";
        public static readonly String InfoHardwareLevel     = "Hardware Level";
        public static readonly String InfoDrumroll          = "Drumroll";
        
        /// <summary>
        /// These are labels for the machine, user and memory details of the running system.
        /// </summary>
        public static readonly String InfoOperatingSystem    = "Operating System";
        public static readonly String InfoNetFramework      = ".NET Framework";
        public static readonly String InfoComputerId        = "Computer ID";
        public static readonly String InfoMachineName       = "Machine Name";
        public static readonly String InfoUserDomainName    = "User Domain Name";
        public static readonly String InfoUserName          = "User Name";
        public static readonly String InfoHardDriveFree     = "Hard Drive Free Space";
        public static readonly String InfoHardDriveTotal    = "Hard Drive Total Space";
        public static readonly String InfoPhysicalMemory    = "Total RAM";
        public static readonly String InfoWorkingSet        = "Working Set";

        public static readonly String InfoCodebase          = "Codebase";

        /// <summary>
        /// These two labels name compatibility tables and sit apart from the version and file
        /// labels.
        /// </summary>
        public static readonly String InfoDepotCompatibilityTable   = "Depot Compatibility Table";
        public static readonly String InfoEdexCompatibilityTable    = "Edex Compatibility Table";
        
        /// <summary>
        /// These labels pair with the last-update and licence-expiration group headings declared
        /// above.
        /// </summary>
        public static readonly String InfoLastServerConnection      = "Last Server Connection";
        public static readonly String InfoToolLicenseExpirationDate = "Tool License Expiration Date";
    }
}
