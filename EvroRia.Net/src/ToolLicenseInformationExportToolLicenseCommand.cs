/*
 * Menu command that writes the current tool license information to a text file the user picks. It
 * is available only while ServerDataManager.GlobalInstance.ToolLicenseInformation is non-null.
 * Running it shows a save dialog, and on OK DoWork writes the product name, license ID, computer
 * ID, expiry date and temporary flag. Optional sections for errors, allowed brands and license
 * properties follow. Each line's layout comes from a resource format string, and each section
 * opens with a blank line, a separator line and a heading.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using EvroRia.Common;


namespace EvroRia.Net
{
    public class ToolLicenseInformationExportToolLicenseCommand : Command
    {
        /// <summary>
        /// The base Command receives the caption, the action and the availability check as
        /// delegates.
        /// </summary>
        public ToolLicenseInformationExportToolLicenseCommand(): base(Properties.Resources.ToolLicenseInformation_ExportMenuCommand, ExportLicenseInformation, CanExportLicenseInformation)
        {
        }

        private static bool CanExportLicenseInformation()
        {
            return ServerDataManager.GlobalInstance.ToolLicenseInformation != null;
        }

        private static void ExportLicenseInformation()
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                // With AddExtension set, a name typed without an extension gets .txt appended, and
                // OverwritePrompt asks before an existing file is replaced.
                saveFileDialog.DefaultExt = ".txt";
                saveFileDialog.FileName = "LicenseInfo.txt";
                saveFileDialog.Filter = Properties.Resources.ToolLicenseInformation_ExportLicenseInformation_SaveFilter;
                saveFileDialog.AddExtension = true;
                saveFileDialog.SupportMultiDottedExtensions = true;
                saveFileDialog.Title = Properties.Resources.ToolLicenseInformation_ExportLicenseInformation_SelectExportDestination;
                saveFileDialog.ValidateNames = true;
                saveFileDialog.AutoUpgradeEnabled = true;
                saveFileDialog.OverwritePrompt = true;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    DoWork(saveFileDialog.FileName);
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "This is not currently flagging an MS PassiveReader issue, but rather a problem with our processing.")]
        private static void DoWork(String exportFileName)
        {
            // Read fresh from the shared manager at write time rather than passed in.
            ToolLicenseInformation information = ServerDataManager.GlobalInstance.ToolLicenseInformation;

            // StreamWriter creates or overwrites the file as UTF-8, and the using block flushes
            // and closes it even if a write throws.
            using (StreamWriter f = new StreamWriter(exportFileName))
            {
                f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportProductNameFormatString, information.ToolLicenseTerms.ProductName);
                f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportLicenseIDFormatString, information.LicenseId);
                f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportComputerIDFormatString, information.ToolLicenseTerms.ComputerId);
                // ToLongDateString uses the current culture, so the exported date text depends on
                // the user's locale.
                f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportExpirationDateFormatString, information.ToolLicenseTerms.ExpirationDate.ToLongDateString());
                f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportTemporaryLicenseFormatString, information.ToolLicenseTerms.TemporaryLicense.ToString());

                // The errors section is left out when the list is null or empty. The brands and
                // properties sections below check only for null, so they still print their
                // headings when empty.
                if (information.ToolLicenseErrors != null && information.ToolLicenseErrors.Any())
                {
                    f.WriteLine();
                    f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportGroupSeparator);
                    f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportErrors);
                    foreach (ToolLicenseErrorInformation errorInformation in information.ToolLicenseErrors)
                    {
                        f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportErrorsFormatString, errorInformation.Id, errorInformation.Severity, errorInformation.Message);
                    }
                }

                if (information.ToolLicenseBrands != null)
                {
                    f.WriteLine();
                    f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportGroupSeparator);
                    f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportAllowedBrands);
                    foreach (ToolLicenseBrandInformation information1 in information.ToolLicenseBrands.Brands)
                    {
                        // Each brand gets a name and key line, then a line of its prefixes joined
                        // by comma and space, then a blank line; for example, prefixes "1AB" and
                        // "2CD" become "1AB, 2CD", and an empty list gives an empty string.
                        f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportAllowedBrandsBrandFormatString, information1.Name, information1.Key);
                        f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportAllowedBrandsVinPrefixFormatString, String.Join(", ", information1.VinPrefix));
                        f.WriteLine();
                    }
                }

                if (information.ToolLicenseProperties != null)
                {
                    f.WriteLine();
                    f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportGroupSeparator);
                    f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportLicenseProperties);
                    // Properties nest three levels: the class name on its own line, each target
                    // under it, and each name and value pair under its target; a blank line ends
                    // each class.
                    foreach (ToolLicenseClassInformation information2 in information.ToolLicenseProperties)
                    {
                        f.WriteLine(information2.PropertyClass);
                        foreach (ToolLicenseTargetInformation information3 in information2.PropertyTargets)
                        {
                            f.WriteLine(Properties.Resources.ToolLicenceInformation_ExportPropertiesTargetFormatString, information3.PropertyTarget);
                            foreach (ToolLicensePropertyNameValueInformation information4 in information3.PropertyNameValues)
                            {
                                f.WriteLine(Properties.Resources.ToolLicenseInformation_ExportPropertiesValueFormatString, information4.PropertyName, information4.PropertyValue);
                            }
                        }

                        f.WriteLine();
                    }
                }
            }
        }
    }
}
