/*
 * Computes and caches the folder and file paths of the tool's data tree. Each public property
 * builds its path on first read by combining its parent property's path with a fixed name, then
 * keeps the result in a static field. A leaf such as DrumrollFirmwareFile therefore pulls in
 * DrumrollDownloadData, ApplicationData, DrumrollData and EvroRiaData in turn. The troubleshooting
 * methods take a culture and rebuild their paths on every call. OnlineHelp and LinkMapFile pick a
 * culture folder once through GetLocalizedRootPath and keep that choice for the life of the
 * process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace EvroRia.Common
{
    /// <summary>
    /// Builds the tool's data paths as one tree rooted at EvroRiaData. Every value is only a path
    /// string. Apart from the existence checks in GetLocalizedRootPath, nothing here touches the
    /// file system, so callers must create folders and files themselves.
    /// </summary>
    public static class Directories
    {
        /// <summary>
        /// Each backing field stays null until its property is first read. After that it holds the
        /// combined path, and later changes to the inputs it was built from never reach it.
        /// </summary>
        private static string applicationData;
        private static string caesarData;
        private static string calibrations;
        private static string chartSelections;
        private static string evroRiaData;
        private static string drumrollData;
        private static string drumrollDownloadData;
        private static string drumrollEventsFile;
        private static string drumrollExtensions;
        private static string drumrollFirmwareFile;
        private static string drumrollToolLicenseFile;
        private static string softwareCompatibilityCheckFile;
        private static string edexSoftwareCompatibilityCheckFile;
        private static string edexSoftwareIncompatibilityCheckFile;
        private static string drumrollUserDataRequestFile;
        private static string drumrollSettingsFile;
        private static string drumrollUnitFile;
        private static string drumrollUploadData;
        private static string drumrollHistoryData;
        private static string incidentReports;
        private static string instrumentTabs;
        private static string logFiles;
        private static string parameters;
        private static string sapiConfigurationFile;
        private static string serviceRoutineTabs;
        private static string inputOutputControlTabs;
        private static string faultCodeTabs;
        private static string technicalSupport;
        private static string themes;
        private static string traceFiles;
        private static string userData;
        private static string troubleshootingRoot;
        private static string troubleshootingReports;
        private static string onlineHelpRoot;
        private static string onlineHelpLocalized;
        private static string drumrollMappingsFile;
        private static string drumrollAdapterInformationFile;
        private static string parameterTabs;
        private static string parameterWarningsFile;
        private static string stationLogFile;
        private static string linkMapFile;
        private static string summaryFiles;

        /// <summary>
        /// This is the root of the whole tree: the machine-wide common application data folder
        /// joined with the company name that Windows Forms reports for the running application.
        /// Every other cached path inherits whatever this returned on its first read.
        /// </summary>
        public static string EvroRiaData
        {
            get
            {
                if (evroRiaData == null)
                {
                    string applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    evroRiaData = Path.Combine(applicationDataFolder, Application.CompanyName);
                }

                return evroRiaData;
            }
        }

        /// <summary>
        /// Direct child of the root. ApplicationData, LogFiles, TechnicalSupport, UserData and
        /// SummaryFiles all hang from this folder.
        /// </summary>
        public static string DrumrollData
        {
            get
            {
                if (drumrollData == null)
                {
                    drumrollData = Path.Combine(EvroRiaData, "Drumroll");
                }

                return drumrollData;
            }
        }

        /// <summary>
        /// Traced through the chain, this is &lt;common application
        /// data&gt;\&lt;company&gt;\Drumroll\Application Data. Most configuration files and tab
        /// folders below sit directly in it.
        /// </summary>
        public static string ApplicationData
        {
            get
            {
                if (applicationData == null)
                {
                    applicationData = Path.Combine(DrumrollData, "Application Data");
                }

                return applicationData;
            }
        }

        /// <summary>
        /// Calibrations, Caesar, Downloads and Extensions are sibling folders directly under
        /// ApplicationData.
        /// </summary>
        public static string Calibrations
        {
            get
            {
                if (calibrations == null)
                {
                    calibrations = Path.Combine(ApplicationData, "Calibrations");
                }

                return calibrations;
            }
        }

        public static string CaesarData
        {
            get
            {
                if (caesarData == null)
                {
                    caesarData = Path.Combine(ApplicationData, "Caesar");
                }

                return caesarData;
            }
        }

        /// <summary>
        /// Parent of the Firmware, license, Compatibility, EdexCompatibility, EdexIncompatibility
        /// and Unit XML files defined below.
        /// </summary>
        public static string DrumrollDownloadData
        {
            get
            {
                if (drumrollDownloadData == null)
                {
                    drumrollDownloadData = Path.Combine(ApplicationData, "Downloads");
                }

                return drumrollDownloadData;
            }
        }

        public static string DrumrollExtensions
        {
            get
            {
                if (drumrollExtensions == null)
                {
                    drumrollExtensions = Path.Combine(ApplicationData, "Extensions");
                }

                return drumrollExtensions;
            }
        }

        /// <summary>
        /// Worked path: EvroRiaData + "Drumroll" + "Application Data" + "Downloads" +
        /// "Firmware.xml". Reading this property also fills the caches of all four parent
        /// properties.
        /// </summary>
        public static string DrumrollFirmwareFile
        {
            get
            {
                if (drumrollFirmwareFile == null)
                {
                    drumrollFirmwareFile = Path.Combine(DrumrollDownloadData, "Firmware.xml");
                }

                return drumrollFirmwareFile;
            }
        }

        public static string DrumrollToolLicenseFile
        {
            get
            {
                if (drumrollToolLicenseFile == null)
                {
                    drumrollToolLicenseFile = Path.Combine(DrumrollDownloadData, "license.xml");
                }

                return drumrollToolLicenseFile;
            }
        }

        public static string SoftwareCompatibilityCheckFile
        {
            get
            {
                if (softwareCompatibilityCheckFile == null)
                {
                    softwareCompatibilityCheckFile = Path.Combine(DrumrollDownloadData, "Compatibility.xml");
                }

                return softwareCompatibilityCheckFile;
            }
        }

        /// <summary>
        /// The Edex compatibility and incompatibility lists are two separate files in the same
        /// Downloads folder, next to the general Compatibility.xml.
        /// </summary>
        public static string EdexSoftwareCompatibilityCheckFile
        {
            get
            {
                if (edexSoftwareCompatibilityCheckFile == null)
                {
                    edexSoftwareCompatibilityCheckFile = Path.Combine(DrumrollDownloadData, "EdexCompatibility.xml");
                }

                return edexSoftwareCompatibilityCheckFile;
            }
        }
        
        public static string EdexSoftwareIncompatibilityCheckFile
        {
            get
            {
                if (edexSoftwareIncompatibilityCheckFile == null)
                {
                    edexSoftwareIncompatibilityCheckFile = Path.Combine(DrumrollDownloadData, "EdexIncompatibility.xml");
                }

                return edexSoftwareIncompatibilityCheckFile;
            }
        }

        public static string DrumrollUnitFile
        {
            get
            {
                if (drumrollUnitFile == null)
                {
                    drumrollUnitFile = Path.Combine(DrumrollDownloadData, "Unit.xml");
                }

                return drumrollUnitFile;
            }
        }

        /// <summary>
        /// The five tab folders (Instrument, Parameter, Service Routine, Input Output Control and
        /// Fault Code) are direct children of ApplicationData, and their folder names contain
        /// spaces.
        /// </summary>
        public static string InstrumentTabs
        {
            get
            {
                if (instrumentTabs == null)
                {
                    instrumentTabs = Path.Combine(ApplicationData, "Instrument Tabs");
                }

                return instrumentTabs;
            }
        }

        public static string ParameterTabs
        {
            get
            {
                if (parameterTabs == null)
                {
                    parameterTabs = Path.Combine(ApplicationData, "Parameter Tabs");
                }

                return parameterTabs;
            }
        }

        /// <summary>
        /// This configuration file sits at the ApplicationData level, not in Downloads.
        /// </summary>
        public static string SapiConfigurationFile
        {
            get
            {
                if (sapiConfigurationFile == null)
                {
                    sapiConfigurationFile = Path.Combine(ApplicationData, "SapiConfig.xml");
                }

                return sapiConfigurationFile;
            }
        }

        public static string ServiceRoutineTabs
        {
            get
            {
                if (serviceRoutineTabs == null)
                {
                    serviceRoutineTabs = Path.Combine(ApplicationData, "Service Routine Tabs");
                }

                return serviceRoutineTabs;
            }
        }

        public static string InputOutputControlTabs
        {
            get
            {
                if (inputOutputControlTabs == null)
                {
                    inputOutputControlTabs = Path.Combine(ApplicationData, "Input Output Control Tabs");
                }

                return inputOutputControlTabs;
            }
        }

        public static string FaultCodeTabs
        {
            get
            {
                if (faultCodeTabs == null)
                {
                    faultCodeTabs = Path.Combine(ApplicationData, "Fault Code Tabs");
                }

                return faultCodeTabs;
            }
        }

        /// <summary>
        /// Settings.xml is placed directly in ApplicationData, alongside the tab folders.
        /// </summary>
        public static string DrumrollSettingsFile
        {
            get
            {
                if (drumrollSettingsFile == null)
                {
                    drumrollSettingsFile = Path.Combine(ApplicationData, "Settings.xml");
                }

                return drumrollSettingsFile;
            }
        }

        public static string Themes
        {
            get
            {
                if (themes == null)
                {
                    themes = Path.Combine(ApplicationData, "Themes");
                }

                return themes;
            }
        }

        /// <summary>
        /// Uploads is the sibling of Downloads. It is the parent of UserRequest.xml and Events.xml
        /// below.
        /// </summary>
        public static string DrumrollUploadData
        {
            get
            {
                if (drumrollUploadData == null)
                {
                    drumrollUploadData = Path.Combine(ApplicationData, "Uploads");
                }

                return drumrollUploadData;
            }
        }

        /// <summary>
        /// History is another direct child of ApplicationData and has no files defined under it
        /// here.
        /// </summary>
        public static string DrumrollHistoryData
        {
            get
            {
                if (drumrollHistoryData == null)
                {
                    drumrollHistoryData = Path.Combine(ApplicationData, "History");
                }

                return drumrollHistoryData;
            }
        }

        public static string DrumrollUserDataRequestFile
        {
            get
            {
                if (drumrollUserDataRequestFile == null)
                {
                    drumrollUserDataRequestFile = Path.Combine(DrumrollUploadData, "UserRequest.xml");
                }

                return drumrollUserDataRequestFile;
            }
        }

        public static string DrumrollEventsFile
        {
            get
            {
                if (drumrollEventsFile == null)
                {
                    drumrollEventsFile = Path.Combine(DrumrollUploadData, "Events.xml");
                }

                return drumrollEventsFile;
            }
        }

        /// <summary>
        /// Log Files sits under DrumrollData, one level above ApplicationData. The fully qualified
        /// System.IO.Path is the same Path class used elsewhere in this class.
        /// </summary>
        public static string LogFiles
        {
            get
            {
                if (logFiles == null)
                {
                    logFiles = System.IO.Path.Combine(DrumrollData, "Log Files");
                }

                return logFiles;
            }
        }

        /// <summary>
        /// Technical Support is the parent of the Incident Reports and Trace Files folders.
        /// </summary>
        public static string TechnicalSupport
        {
            get
            {
                if (technicalSupport == null)
                {
                    technicalSupport = System.IO.Path.Combine(DrumrollData, "Technical Support");
                }

                return technicalSupport;
            }
        }

        public static string IncidentReports
        {
            get
            {
                if (incidentReports == null)
                {
                    incidentReports = Path.Combine(TechnicalSupport, "Incident Reports");
                }

                return incidentReports;
            }
        }

        public static string TraceFiles
        {
            get
            {
                if (traceFiles == null)
                {
                    traceFiles = Path.Combine(TechnicalSupport, "Trace Files");
                }

                return traceFiles;
            }
        }

        /// <summary>
        /// User Data is the parent of Chart Selections, Parameters and Troubleshooting Reports.
        /// </summary>
        public static string UserData
        {
            get
            {
                if (userData == null)
                {
                    userData = System.IO.Path.Combine(DrumrollData, "User Data");
                }

                return userData;
            }
        }

        public static string ChartSelections
        {
            get
            {
                if (chartSelections == null)
                {
                    chartSelections = System.IO.Path.Combine(UserData, "Chart Selections");
                }

                return chartSelections;
            }
        }

        public static string Parameters
        {
            get
            {
                if (parameters == null)
                {
                    parameters = System.IO.Path.Combine(UserData, "Parameters");
                }

                return parameters;
            }
        }

        /// <summary>
        /// This property is private, so callers reach the troubleshooting tree only through the
        /// culture-taking methods below.
        /// </summary>
        private static string TroubleshootingRoot
        {
            get
            {
                if (troubleshootingRoot == null)
                {
                    troubleshootingRoot = Path.Combine(ApplicationData, "Troubleshooting");
                }

                return troubleshootingRoot;
            }
        }

        /// <summary>
        /// Nothing here is cached: the path is rebuilt from language.Name on every call, and a null
        /// language throws NullReferenceException. For example, de-DE gives ...\Application
        /// Data\Troubleshooting\de-DE. No existence check is made, unlike OnlineHelp.
        /// </summary>
        public static string LocalizedTroubleshooting(CultureInfo language)
        {
            return Path.Combine(TroubleshootingRoot, language.Name);
        }

        /// <summary>
        /// Graphics, Guides and Trees are siblings inside the culture folder returned by
        /// LocalizedTroubleshooting.
        /// </summary>
        public static string TroubleshootingGraphics(CultureInfo language)
        {
            return Path.Combine(LocalizedTroubleshooting(language), "Graphics");
        }

        public static string TroubleshootingStandard(CultureInfo language)
        {
            return Path.Combine(LocalizedTroubleshooting(language), "Guides");
        }

        public static string TroubleshootingTrees(CultureInfo language)
        {
            return Path.Combine(LocalizedTroubleshooting(language), "Trees");
        }

        /// <summary>
        /// For de-DE this yields ...\Troubleshooting\de-DE\Trees\caution-library.xml. The bare file
        /// name is also public through its own property, so the name is available without a
        /// culture.
        /// </summary>
        public static string TroubleshootingCautionLibrary(CultureInfo language)
        {
            return Path.Combine(TroubleshootingTrees(language), TroubleshootingCautionLibraryFileName);
        }

        public static string TroubleshootingEngineManufacturerDiagnosticData(CultureInfo language)
        {
            return Path.Combine(TroubleshootingTrees(language), TroubleshootingEngineManufacturerDiagnosticDataFileName);
        }

        public static string TroubleshootingCautionLibraryFileName
        {
            get { return "caution-library.xml"; }
        }

        public static string TroubleshootingEngineManufacturerDiagnosticDataFileName
        {
            get { return "Engine-Manufacturer-Diagnostic-Data.xml"; }
        }

        /// <summary>
        /// Dita is a culture-specific folder holding the Cautions, Concepts and Tasks subfolders.
        /// </summary>
        public static string TroubleshootingDita(CultureInfo language)
        {
            return Path.Combine(LocalizedTroubleshooting(language), "Dita");
        }

        public static string TroubleshootingDitaCautions(CultureInfo language)
        {
            return Path.Combine(TroubleshootingDita(language), "Cautions");
        }

        public static string TroubleshootingDitaConcepts(CultureInfo language)
        {
            return Path.Combine(TroubleshootingDita(language), "Concepts");
        }

        public static string TroubleshootingDitaTasks(CultureInfo language)
        {
            return Path.Combine(TroubleshootingDita(language), "Tasks");
        }

        /// <summary>
        /// Unlike the other troubleshooting paths, reports are not culture-specific: they are
        /// cached once under UserData.
        /// </summary>
        public static string TroubleshootingReports
        {
            get
            {
                if (troubleshootingReports == null)
                {
                    troubleshootingReports = Path.Combine(UserData, "Troubleshooting Reports");
                }

                return troubleshootingReports;
            }
        }

        /// <summary>
        /// Summary Files is a direct child of DrumrollData.
        /// </summary>
        public static string SummaryFiles
        {
            get
            {
                if (summaryFiles == null)
                {
                    summaryFiles = Path.Combine(DrumrollData, "Summary Files");
                }

                return summaryFiles;
            }
        }

        /// <summary>
        /// This private root gets a culture subfolder added through GetLocalizedRootPath. It is
        /// never returned to callers on its own.
        /// </summary>
        private static string OnlineHelpRoot
        {
            get
            {
                if (onlineHelpRoot == null)
                {
                    onlineHelpRoot = Path.Combine(ApplicationData, "Online Help");
                }

                return onlineHelpRoot;
            }
        }

        /// <summary>
        /// The culture folder is chosen on the first read and then cached. If the UI culture
        /// changes later, or the folders are installed later, this keeps returning the first
        /// choice.
        /// </summary>
        public static string OnlineHelp
        {
            get
            {
                if (onlineHelpLocalized == null)
                {
                    onlineHelpLocalized = GetLocalizedRootPath(OnlineHelpRoot);
                }

                return onlineHelpLocalized;
            }
        }

        /// <summary>
        /// The returned extension includes its leading dot.
        /// </summary>
        public static string LogExtension
        {
            get { return ".DrumrollLog"; }
        }

        /// <summary>
        /// The mappings, adapter information and parameter warnings files have lowercase names and
        /// sit directly in ApplicationData.
        /// </summary>
        public static string DrumrollMappingsFile
        {
            get
            {
                if (drumrollMappingsFile == null)
                {
                    drumrollMappingsFile = Path.Combine(ApplicationData, "mappings.xml");
                }

                return drumrollMappingsFile;
            }
        }

        public static string DrumrollAdapterInformationFile
        {
            get
            {
                if (drumrollAdapterInformationFile == null)
                {
                    drumrollAdapterInformationFile = Path.Combine(ApplicationData, "adapterInformation.xml");
                }

                return drumrollAdapterInformationFile;
            }
        }

        public static string ParameterWarningsFile
        {
            get
            {
                if (parameterWarningsFile == null)
                {
                    parameterWarningsFile = Path.Combine(ApplicationData, "parameterWarnings.xml");
                }

                return parameterWarningsFile;
            }
        }

        /// <summary>
        /// station.log is a plain log file in ApplicationData, separate from the Log Files folder.
        /// </summary>
        public static string StationLogFile
        {
            get
            {
                if (stationLogFile == null)
                {
                    stationLogFile = Path.Combine(ApplicationData, "station.log");
                }

                return stationLogFile;
            }
        }

        /// <summary>
        /// Because this is built on OnlineHelp, its first read triggers the culture folder checks
        /// if they have not already run. An example result is ...\Online Help\fr-FR\linkmap.xml.
        /// </summary>
        public static string LinkMapFile
        {
            get
            {
                if (linkMapFile == null)
                {
                    linkMapFile = Path.Combine(OnlineHelp, "linkmap.xml");
                }

                return linkMapFile;
            }
        }

        /// <summary>
        /// Picks a culture subfolder in three steps. Take rootPath ...\Online Help with a current
        /// UI culture of de-DE and an installed UI culture of fr-FR: if ...\Online Help\de-DE
        /// exists, it is used. Otherwise ...\Online Help\fr-FR is tried. If that folder is also
        /// missing, ...\Online Help\en-us is used.
        /// </summary>
        private static string GetLocalizedRootPath(string rootPath)
        {
            // This reads the UI culture of the thread that happens to make the call at that
            // moment, not a fixed culture.
            string localizedPath = Path.Combine(rootPath, Thread.CurrentThread.CurrentUICulture.Name);
            if (!Directory.Exists(localizedPath))
            {
                localizedPath = Path.Combine(rootPath, CultureInfo.InstalledUICulture.Name);
                if (!Directory.Exists(localizedPath))
                {
                    // The final fallback is returned without checking that it exists, so the
                    // result may name a folder that is absent.
                    localizedPath = Path.Combine(rootPath, "en-us");
                }
            }

            return localizedPath;
        }
    }
}
