using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.IO;

using EvroRia.Reflection;
using EvroRia.Product;

namespace EvroRia.Common
{
    /// <summary>
    /// Provides shared access to application information taken from the product branding.
    /// </summary>
    public static class ApplicationInformation
    {
        /// <summary>
        /// A null branding field means nothing is loaded yet. LoadSettings only does work while it
        /// is null, so the first accessor called performs the one-time load.
        /// </summary>
        private static BrandingBase branding;
        private static string version;

        /// <summary>
        /// The computer id is cached on its own and does not depend on branding being loaded.
        /// </summary>
        private static string computerId;
        private static bool special;

        /// <summary>
        /// Initializes all application information.
        /// </summary>
        private static void LoadSettings()
        {
            // After a successful load, later calls return at once. If loading throws, branding
            // stays null and the next call repeats the whole search.
            if (branding == null)
            {
                // First, look for the branding assembly in the entry assembly (preferred, secure method).
                Assembly a = Assembly.GetEntryAssembly();
                // GetEntryAssembly can return null, for example when called from unmanaged code.
                // GetBrandingFromAssembly treats that the same as "no branding found".
                branding = GetBrandingFromAssembly(a);

                if (branding == null)
                {
                    // Failing the first load source (entry assembly), check the directory of this assembly.
                    // This is for validating specially signed Branding assemblies.

                    string brandingPath = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(ApplicationInformation)).Location),
                        "Branding.dll");
                    
                    // The fallback file sits beside this library's own file, which need not be the
                    // directory of the executable.
                    if (File.Exists(brandingPath))
                    {
                        // In order to figure out the application name, we first have to determine whether
                        // or not this assembly is special (e.g. signed by an unknown key source).  Thus, the
                        // majority of the verification against known assemblies must be bypassed just to find the
                        // application name, which we need to know in order to bypass the rest of the verification.
                        special = !StrongNameValidator.VerifyStrongNameSignature(brandingPath);

                        // The Special flag is only ever set on this fallback path. It records
                        // whether the file's strong-name signature verifies, which is separate
                        // from the key-source check made inside GetBrandingFromAssembly.
                        a = Assembly.LoadFrom(brandingPath);
                        branding = GetBrandingFromAssembly(a);
                    }
                }

                // Reached when neither source gave a branding type from an assembly whose key
                // source is EvroRia. In that case every accessor that calls LoadSettings throws
                // InvalidOperationException.
                if (branding == null)
                    throw new System.InvalidOperationException("Could not find branding information.");

                // The variable a is reassigned on the fallback path. The version therefore comes
                // from whichever assembly actually supplied the branding.
                version = GetAssemblyVersion(a);
            }
        }

        /// <summary>
        /// Returns null in three cases: a null assembly, a public key token whose key source is not
        /// EvroRia, or no type named exactly EvroRia.Product.Branding. A type that does not derive
        /// from BrandingBase also yields null because of the as-cast.
        /// </summary>
        private static BrandingBase GetBrandingFromAssembly(Assembly brandingAssembly)
        {
            BrandingBase result = null;

            if (brandingAssembly != null)
            {
                AssemblyName assemblyName = brandingAssembly.GetName();

                if (StrongNameValidator.GetKeySource(assemblyName.GetPublicKeyToken()) == KeySource.EvroRia)
                {
                    // Passing false makes a missing type come back as null instead of throwing.
                    Type brandingType = brandingAssembly.GetType("EvroRia.Product.Branding", false);

                    if (brandingType != null)
                         result = Activator.CreateInstance(brandingType) as BrandingBase;
                }
                else
                {
                    System.Diagnostics.Debug.Print("Branding key fails verification...");
                }
            }

            return result;
        }

        /// <summary>
        /// The IsSpecial flag indicates that the Branding assembly has been tampered with.
        /// </summary>
        public static bool Special
        {
            get
            {
                // Loading runs first because the flag is only set during the load.
                LoadSettings();
                return special;
            }
        }

        /// <summary>
        /// The human readable name of the product.
        /// </summary>
        public static string ProductName
        {
            get
            {
                // Each accessor below follows this pattern: load on first use, then read from the
                // branding instance. Any of them can therefore throw InvalidOperationException
                // when no branding is found.
                LoadSettings();
                return branding.ProductName;
            }
        }

        /// <summary>
        /// The human readable name of the application.
        /// </summary>
        public static string ApplicationName
        {
            get
            {
                LoadSettings();
                return branding.ApplicationName;
            }
        }

        /// <summary>
        /// The name of the registered applcation.
        /// </summary>
        public static string RequiredRegisteredApplicationName
        {
            get
            {
                LoadSettings();
                return branding.RequiredRegisteredApplicationName;
            }
        }

        /// <summary>
        /// The human readable name of the depot product.
        /// </summary>
        public static string LegacyDepotProductName
        {
            get
            {
                LoadSettings();
                return branding.LegacyDepotProductName;
            }
        }

        /// <summary>
        /// Server connection designation (DEMO for Trial Version, even if not branded).
        /// </summary>
        public static ServerConnectionDesignationOption ServerConnectionDesignation
        {
            get
            {
                LoadSettings();
                // This goes through the Branding property, which calls LoadSettings a second time.
                // That is harmless because the second call returns immediately.
                return Branding.ServerConnectionDesignation;
            }
        }

        /// <summary>
        /// Access level of the products.
        /// </summary>
        public static int ProductAccessLevel
        {
            get
            {
                LoadSettings();
                return branding.ProductAccessLevel;
            }
        }

        /// <summary>
        /// Number of days prior to the license expiration date that a warning will be displayed.
        /// </summary>
        public static int SoftwareLicenseExpirationWarningPeriodDays
        {
            get
            {
                LoadSettings();
                return branding.SoftwareLicenseExpirationWarningPeriodDays;
            }
        }

        /// <summary>
        /// Number of days prior to the license expiration date that an error will be displayed.
        /// </summary>
        public static int SoftwareLicenseExpirationErrorPeriodDays
        {
            get
            {
                LoadSettings();
                return branding.SoftwareLicenseExpirationErrorPeriodDays;
            }
        }

        /// <summary>
        /// Flag to indicate whether panel logic can be exported.
        /// </summary>
        public static bool CanExportPanelLogic
        {
            get
            {
                LoadSettings();
                return branding.CanExportPanelLogic;
            }
        }

        /// <summary>
        /// Flag to indicate whether bus load can be displayed.
        /// </summary>
        public static bool CanDisplayBusload
        {
            get
            {
                LoadSettings();
                return branding.CanDisplayBusload;
            }
        }

        /// <summary>
        /// Flag to indicate whether or not the application can perform reprogramming to EDEX units.
        /// </summary>
        public static bool CanReprogramEdexUnits
        {
            get
            {
                LoadSettings();
                return branding.CanReprogramEdexUnits;
            }
        }

        /// <summary>
        /// Flag to indicate whether or not the application can perform reprogramming to DePOT units.
        /// </summary>
        public static bool CanReprogramDepotUnits
        {
            get
            {
                LoadSettings();
                return branding.CanReprogramDepotUnits;
            }
        }

        /// <summary>
        /// Flag to indicate whether the product supports importing and exporting accumulators.
        /// </summary>
        public static bool CanImportExportAccumulators
        {
            get
            {
                LoadSettings();
                return branding.CanImportExportAccumulators;
            }
        }

        /// <summary>
        /// Flag to indicate whether data mining information can be accessed.
        /// </summary>
        public static bool CanAccessDataMiningInformation
        {
            get
            {
                LoadSettings();
                return branding.CanAccessDataMiningInformation;
            }
        }

        /// <summary>
        /// Flag to indicate whether the data mining tag can be set.
        /// </summary>
        public static bool CanSetDataMiningTag
        {
            get
            {
                LoadSettings();
                return branding.CanSetDataMiningTag;
            }
        }

        /// <summary>
        /// Flag to indicate whether modification of the configuration files is allowed by part number override.
        /// </summary>
        public static bool CanOverrideConfigurationByPartNumber
        {
            get
            {
                LoadSettings();
                return branding.CanOverrideConfigurationByPartNumber;
            }
        }

        /// <summary>
        /// Flag to indicate whether reference material access links are allowed.
        /// </summary>
        public static bool CanAccessSolvefenReferenceLinks
        {
            get
            {
                LoadSettings();
                return branding.CanAccessSolvefenReferenceLinks;
            }
        }

        /// <summary>
        /// Flag to indicate whether the ServicePro link access is allowed.
        /// </summary>
        public static bool CanAccessServiceProLink
        {
            get
            {
                LoadSettings();
                return branding.CanAccessServiceProLink;
            }
        }

        /// <summary>
        /// Flag to indicate whether the Vehicle Service Literature link access is allowed.
        /// </summary>
        public static bool CanAccessVehicleServiceLiteratureLink
        {
            get
            {
                LoadSettings();
                return branding.CanAccessVehicleServiceLiteratureLink;
            }
        }

        /// <summary>
        /// Flag to indicate whether views within panels can be filtered by access level.
        /// </summary>
        public static bool CanFilterViewByAccessLevel
        {
            get
            {
                LoadSettings();
                return branding.CanFilterViewByAccessLevel;
            }
        }

        /// <summary>
        /// Flag to indicate whether the application can override panel preconditions.
        /// </summary>
        public static bool CanOverridePanelPreconditions
        {
            get
            {
                LoadSettings();
                return branding.CanOverridePanelPreconditions;
            }
        }

        /// <summary>
        /// Flag to indicate whether the products contain the "List-By-Message" NAVI Button Flag.
        /// </summary>
        public static bool CanListByMessage
        {
            get
            {
                LoadSettings();
                return branding.CanListByMessage;
            }
        }

        /// <summary>
        /// Flag to determine whether the product is using tool license branding.
        /// </summary>
        public static bool UseToolLicenseBranding
        {
            get
            {
                LoadSettings();
                return branding.UseToolLicenseBranding;
            }
        }

        /// <summary>
        /// Flag to determine whether the product will display a given view.
        /// </summary>
        public static bool IsViewVisible(PanelIdentifier panelIdentifier)
        {
            LoadSettings();
            return branding.IsViewVisible(panelIdentifier);
        }

        /// <summary>
        /// Flag to determine whether the product will display a given panel.
        /// </summary>
        public static bool IsPanelVisible(PanelIdentifier panelIdentifier, string panelName, int minProductAccessLevel)
        {
            LoadSettings();
            // The minimum access level is passed through unchanged; the visibility rule itself
            // belongs to the branding instance.
            return branding.IsPanelVisible(panelIdentifier, panelName, minProductAccessLevel);
        }

        /// <summary>
        /// Minium required RAM in bytes for the product to operate.
        /// </summary>
        public static ulong ProductMinimumRequiredRam
        {
            get
            {
                LoadSettings();
                return branding.ProductMinimumRequiredRam;
            }
        }

        /// <summary>
        /// Fixed server user name used during authentication.
        /// </summary>
        public static string FixedServerUserName
        {
            get
            {
                LoadSettings();
                return branding.FixedServerUserName;
            }
        }

        /// <summary>
        /// Flag to indicate whether Data Recorder registration is allowed.
        /// </summary>
        public static bool CanRegisterDrs
        {
            get
            {
                LoadSettings();
                return branding.CanRegisterDrs;
            }
        }

        /// <summary>
        /// Flag to indicate whether vehicle troubleshooting is allowed.
        /// </summary>
        public static bool CanTroubleshootVehicleFaults
        {
            get
            {
                LoadSettings();
                return branding.CanTroubleshootVehicleFaults;
            }
        }

        /// <summary>
        /// Flag to indicate whether the application connects to the server automatically at startup.
        /// </summary>
        public static bool ConnectToServerAutomaticallyAtStartup
        {
            get
            {
                LoadSettings();
                return branding.ConnectToServerAutomaticallyAtStartup;
            }
        }

        /// <summary>
        /// Flag to indicate whether the product supports the previous hardware key.
        /// </summary>
        public static bool PreviouslySupportedHardwareKey
        {
            get
            {
                LoadSettings();
                return branding.PreviouslySupportedHardwareKey;
            }
        }

        /// <summary>
        /// Flag to indicate whether the a Parameter Access Level can be selected
        /// when exporting parameters.
        /// </summary>
        public static bool CanSelectParameterExportAccessLevel
        {
            get
            {
                LoadSettings();
                return branding.CanSelectParameterExportAccessLevel;
            }
        }

        /// <summary>
        /// Flag to indicate whether the a user is able to
        /// import or export parameters.
        /// </summary>
        public static bool CanImportExportParameters
        {
            get
            {
                LoadSettings();
                return branding.CanImportExportParameters;
            }
        }

        /// <summary>
        /// Version of the application.
        /// </summary>
        public static string Version
        {
            get
            {
                LoadSettings();
                return version;
            }
        }

        /// <summary>
        /// Gets the branding object.  This object should be used in favor of any other static field (above).
        /// The individual fields are only provided for compatibility with existing code.
        /// </summary>
        public static BrandingBase Branding
        {
            get
            {
                LoadSettings();
                return branding;
            }
        }

        /// <summary>
        /// Returns the computer id that can be used to uniquely identify the computer.
        /// </summary>
        public static string ComputerId
        {
            get
            {
                // This accessor does not call LoadSettings, so it works even when no branding can
                // be found. An empty result is not cached and is fetched again on the next read.
                if (string.IsNullOrEmpty(computerId))
                {
                    computerId = ComputerIdentification.FormattedComputerId;
                }

                return computerId;
            }
        }

        /// <summary>
        /// Flag to indicate whether the product supports device response manipulation.
        /// </summary>
        public static bool CanManipulateDeviceResponses
        {
            get
            {
                LoadSettings();
                return Branding.CanManipulateDeviceResponses;
            }
        }

        /// <summary>
        /// Flag to indicate whether the product supports bypassing last serviced checks
        /// for testing scenarios.
        /// </summary>
        public static bool CanCircumventLastServicedCheck
        {
            get
            {
                LoadSettings();
                return Branding.CanCircumventLastServicedCheck;
            }
        }

        /// <summary>
        /// Flag to indicate whether a selection can be extracted to a log file.
        /// </summary>
        public static bool CanExtractSelectionToLogFile
        {
            get
            {
                LoadSettings();
                return Branding.CanExtractSelectionToLogFile;
            }
        }

        /// <summary>
        /// Gets a formatted version string for an assembly.
        /// </summary>
        /// <param name="assembly">Assembly for which to find a formatted version.</param>
        /// <returns>A formatted version number.</returns>
        public static string GetAssemblyVersion(Assembly assembly)
        {
            // Only the first AssemblyConfigurationAttribute is used. Passing false ignores
            // inherited attributes.
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
            AssemblyConfigurationAttribute ca = null;

            if (attributes.Length > 0)
                ca = attributes[0] as AssemblyConfigurationAttribute;

            Version v = assembly.GetName().Version;

            return string.Format(CultureInfo.InvariantCulture, "{0:00}.{1:00}{2}-{3:00000}-{4:00000}",
                v.Major, v.Minor, ca == null ? "" : ca.Configuration, v.Build, v.Revision);
        }

        /// <summary>
        /// Gets whether or not separated preset settings can be viewed.
        /// </summary>
        public static bool CanViewSeparatedPresetSettings
        {
            get
            {
                LoadSettings();
                return Branding.CanViewSeparatedPresetSettings;
            }
        }
    }
}
