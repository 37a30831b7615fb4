using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Extensions;
using EvroRia.Extensions.FakeInstruments;
using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public partial class PanelBase
    {
        #region ValidateQualifiersCommand

        sealed partial class ValidateQualifiersCommand : Command
        {
            /// <summary>
            /// CanValidateQualifiers always returns true, so the command is always enabled.
            /// </summary>
            public ValidateQualifiersCommand()
                : base(Resources.CommandNameValidatePanelQualifiers, () => ValidateQualifiers(), () => CanValidateQualifiers())
            {
            }

            static bool CanValidateQualifiers()
            {
                return true;
            }

            /// <summary>
            /// Adds the .Ecu to the filename, before the extension.
            /// </summary>
            static string ExpandFilename(string filename, string ecuName)
            {
                // Needs a dot in the filename: with none, LastIndexOf gives -1 and Substring
                // throws. For example, "Missing.csv" with "ACM" gives "Missing.ACM.csv".
                int index = filename.LastIndexOf('.');
                return filename.Substring(0, index) + "." + ecuName + filename.Substring(index);
            }

            /// <summary>
            /// Called when the user chooses to Validate Qualifiers, this function shows the output
            /// file selection dialog and begins the qualifier validation process.
            /// </summary>
            public static void ValidateQualifiers()
            {
                // The warning is shown before the save dialog, even if the user then cancels.
                ControlHelpers.ShowMessageBox(
                    Resources.ValidateQualifiers_WarningMessage,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);

                using (SaveFileDialog dialog = new SaveFileDialog()
                {
                    DefaultExt = ".csv",
                    FileName = "MissingQualifiers.csv",
                    Filter = Resources.CSVFileFilter,
                    AddExtension = true,
                    SupportMultiDottedExtensions = true,
                    Title = Resources.DialogTitleSelectExportDestination,
                    ValidateNames = true,
                    AutoUpgradeEnabled = true,
                    OverwritePrompt = true
                })
                {
                    // Cancelling the dialog ends the command without validating anything.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        var form = new LongOperationForm(
                            Resources.CommandNameValidatePanelQualifiers,
                            DoWorkAction,
                            dialog.FileName,
                            true);

                        form.ShowDialog();
                    }
                }
            }

            /// <summary>
            /// Only the "fake" and "virtual" ECUs are looked up here; any other ECU gives false.
            /// </summary>
            static bool SpecialQualifierExists(Qualifier qualifier)
            {
                switch (qualifier.Ecu)
                {
                    case "fake":
                        return FakeInstrumentManager.GlobalInstance.FakeInstrumentQualifiers.Contains(qualifier);
                    case "virtual":
                        return MappingsManager.GlobalInstance.VirtualQualifiers.Contains(qualifier);
                }

                return false;
            }

            /// <summary>
            /// Verifies that the input qualifier and argument exist and match in their qualifiers.
            /// Returns null if there are no messages, otherwise, returns a message describing the issue.
            /// </summary>
            static string CheckInputs(Channel channel, ServiceCall serviceCall)
            {
                // If the channel has no such service, no message is produced and the call passes.
                Service service = channel.Services[serviceCall.Qualifier];

                if (service != null)
                {
                    // Once any input contains '=', every input that has one is split at its '='. The cast to
                    // object in the lookup forces a plain reference null test.
                    if (serviceCall.Inputs.Any(i => i.Contains("=")))
                    {
                        // We need to check the arguments.
                        string argname = serviceCall.Inputs
                            .Where(input => input.IndexOf('=') >= 0)
                            .Select(input => input.Substring(0, input.IndexOf('=')))
                            .FirstOrDefault(name => (object)service.InputValues[name] == null);

                        // Only the first argument name that is not found is reported.
                        if (null != argname)
                        {
                            return string.Format(CultureInfo.CurrentCulture, Resources.MessageFormat_ValidateFailureReasonArgumentNotFound, argname, serviceCall.Declaration);
                        }
                    }
                    else if (serviceCall.Inputs.Count != service.InputValues.Count)
                    {
                        // Positional inputs must match the service's input count exactly; 3
                        // expected and 2 given reports (3, 2).
                        return string.Format(CultureInfo.CurrentCulture, Resources.MessageFormat_ValidateFailureReasonInputCountMismatch,
                            service.InputValues.Count,
                            serviceCall.Inputs.Count);
                    }
                }

                // Null means no issue was found.
                return null;
            }
        }
        #endregion
    }
}
