/*
 * Turns a panel's metadata into localized display text for the panel export command. The metadata
 * covered is its fault condition, target hosts and location, qualifier type, product level,
 * devices, equipment, filters and availability. Each helper is a static mapping from an enum, flag
 * value or list to a resource string or format. Unrecognized values and unlisted flag combinations
 * throw instead of falling back to a default text. GetLocationAsString turns the target hosts into
 * a host label and, except for the advanced-diagnostics-only case, hands it to
 * GetTargetAndLocationAsString. That method combines the label with the panel's category according
 * to whether the panel is a dialog and where it is located.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Extensions.FakeInstruments;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public partial class PanelBase : ContextHelpControl, ISupportActivation, ISearchable, ISupportEdit, IProvideHtml, IRefreshable, IFilterable
    {
        #region Fields

        private sealed partial class ExportPanelInformationCommand : Command
        {
            /// <summary>
            /// Every handled type has two texts, and the "WithQualifiers" variant is chosen as soon
            /// as condition.Faults has at least one entry. For example, WhenAnyFaultsArePresent
            /// with an empty Faults gives AnyFaultsPresent, and with one fault it gives
            /// AnyFaultsPresentWithQualifiers.
            /// </summary>
            private static string GetFaultConditionTypeAsString(FaultCondition condition)
            {
                switch (condition.Type)
                {
                    case FaultConditionType.None:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_NoneWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_None;

                    case FaultConditionType.WhenNoFaultsArePresent:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_NoFaultsPresentWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_NoFaultsPresent;

                    case FaultConditionType.WhenAnyFaultsArePresent:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_AnyFaultsPresentWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_AnyFaultsPresent;

                    case FaultConditionType.WhenNoFaultsAreActionable:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_NoActionableFaultsWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_NoActionableFaults;

                    case FaultConditionType.WhenAnyFaultsAreActionable:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_AnyActionableFaultsWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_AnyActionableFaults;

                    case FaultConditionType.WhenAnySpecifiedFaultsArePresent:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_AnySpecificFaultsWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_AnySpecificFaultsNoQualifiers;

                    case FaultConditionType.WhenAllSpecifiedFaultsAreAPresent:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_AllSpecificFaultsWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_AllSpecifcFaultsNoQualifiers;

                    case FaultConditionType.WhenAnySpecifiedFaultsAreActionable:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_AnySpecificActionableFaultsWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_AnySpecificActionableFaultsNoQualifiers;

                    case FaultConditionType.WhenAllSpecifiedFaultsAreActionable:
                        if (condition.Faults.Any())
                        {
                            return Resources.PanelInfo_FaultCondition_AllSpecificActionableFaultsWithQualifiers;
                        }
                        return Resources.PanelInfo_FaultCondition_AllSpecificActionableFaultsNoQualifiers;

                    // Any type value outside the nine handled cases throws an ArgumentException
                    // that names the condition parameter, so the export does not silently produce
                    // an empty text.
                    default:
                        throw new ArgumentException("Unknown fault condition type", "condition");
                }
            }

            /// <summary>
            /// The switch compares the whole TargetHosts value, so only the five combinations
            /// listed are accepted. Any other mix of flags reaches the default branch and throws an
            /// InvalidOperationException.
            /// </summary>
            private static string GetLocationAsString(PanelIdentifier location, PanelFile panel)
            {
                PanelTargets targets = panel.TargetHosts;
                switch (targets)
                {
                    case PanelTargets.None:
                        return GetTargetAndLocationAsString(location, panel, Resources.PanelInfo_TargetHosts_None);

                    case PanelTargets.Drumroll:
                        return GetTargetAndLocationAsString(location, panel, Resources.PanelInfo_TargetHosts_Drumroll);

                    // A panel that targets Adr alone ignores both the location and the dialog
                    // flag, and only its category is formatted into the advanced diagnostics
                    // template.
                    case PanelTargets.Adr:
                        return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_AdvancedDiagnostics, panel.Category);

                    case PanelTargets.Drumroll | PanelTargets.Adr:
                        return GetTargetAndLocationAsString(location, panel, Resources.PanelInfo_TargetHosts_DrumrollAndAdr);

                    case PanelTargets.All:
                        return GetTargetAndLocationAsString(location, panel, Resources.PanelInfo_TargetHosts_All);

                    default:
                        throw new InvalidOperationException("Invalid flag combination");
                }
            }

            /// <summary>
            /// Every template receives the host label as argument {0} and the panel category as
            /// {1}. A dialog panel always uses the Actions template, checked before the location,
            /// so the location never matters for dialogs.
            /// </summary>
            private static string GetTargetAndLocationAsString(PanelIdentifier location, PanelFile panel, string targetHosts)
            {
                if (panel.IsDialog)
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_Actions, targetHosts, panel.Category);
                }

                switch (location)
                {
                    case PanelIdentifier.Instruments:
                        return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_Instruments, targetHosts, panel.Category);

                    case PanelIdentifier.Parameters:
                        return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_Parameters, targetHosts, panel.Category);

                    case PanelIdentifier.ServiceRoutines:
                        return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_ServiceRoutines, targetHosts, panel.Category);

                    case PanelIdentifier.InputOutputControl:
                        return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_InputOutputControl, targetHosts, panel.Category);

                    case PanelIdentifier.Faults:
                        return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatLocation_Faults, targetHosts, panel.Category);

                    // These known identifiers have no location template. They are rejected with a
                    // different message from values the enum does not define at all, which fall to
                    // the default branch.
                    case PanelIdentifier.Identification:
                    case PanelIdentifier.ProgramDevice:
                    case PanelIdentifier.Flash:
                    case PanelIdentifier.Troubleshooting:
                    case PanelIdentifier.ApplicationStatus:
                        throw new ArgumentException("Unsupported location", "location");

                    default:
                        throw new ArgumentException("Unknown location", "location");
                }
            }

            /// <summary>
            /// QualifierTypes.None is treated as invalid input rather than mapped to a text, and
            /// undefined values throw with a separate message.
            /// </summary>
            private static string GetQualifierTypeAsString(QualifierTypes type)
            {
                switch (type)
                {
                    case QualifierTypes.EcuInformation:
                        return Resources.PanelInfo_QualifierType_EcuInfo;

                    case QualifierTypes.FakeInstrument:
                        return Resources.PanelInfo_QualifierType_FakeInstruments;

                    case QualifierTypes.Instrument:
                        return Resources.PanelInfo_QualifierType_Instruments;

                    case QualifierTypes.Parameter:
                        return Resources.PanelInfo_QualifierType_Parameter;

                    case QualifierTypes.ServiceRoutine:
                        return Resources.PanelInfo_QualifierType_ServiceRoutine;

                    case QualifierTypes.FaultCode:
                        return Resources.PanelInfo_QualifierType_FaultCode;

                    case QualifierTypes.None:
                        throw new ArgumentException("Invalid type", "type");

                    default:
                        throw new ArgumentException("Unknown type", "type");
                }
            }

            /// <summary>
            /// Only levels 0 to 3 are mapped, so a negative or larger level throws. For example,
            /// level 2 returns the Ddrs product text.
            /// </summary>
            private static string GetProductFromLevel(int level)
            {
                switch (level)
                {
                    case 0:
                        return Resources.PanelInfo_ProductLevel_Trial;

                    case 1:
                        return Resources.PanelInfo_ProductLevel_Dddl;

                    case 2:
                        return Resources.PanelInfo_ProductLevel_Ddrs;

                    case 3:
                        return Resources.PanelInfo_ProductLevel_Engineering;

                    default:
                        throw new ArgumentException("Unknown product level", "level");
                }
            }

            /// <summary>
            /// An empty list gives the "none" text, and a single device is returned as it stands
            /// without any format. Otherwise all but the last device are joined, and the last
            /// device is placed into an And or Or template depending on AllDevicesRequired. For
            /// example, devices A, B and C with all required give "A", the delimiter and "B" as {0}
            /// and "C" as {1} of the And template.
            /// </summary>
            private static string GetDevicesAsString(PanelFile panel)
            {
                if (panel.SupportedDevices.Count == 0)
                {
                    return Resources.PanelInfo_RequiredDevices_None;
                }

                if (panel.SupportedDevices.Count == 1)
                {
                    return panel.SupportedDevices[0];
                }

                // Count is at least 2 here, so Take(Count - 1) always leaves at least one leading
                // device and the last device is never repeated.
                string leadingDevices = string.Join(Resources.PanelInfo_JoinDelimiter, panel.SupportedDevices.Take(panel.SupportedDevices.Count - 1).ToArray());

                if (panel.AllDevicesRequired)
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatRequiredDevices_And, leadingDevices, panel.SupportedDevices.Last());
                }

                return string.Format(CultureInfo.CurrentCulture, Resources.PanelInfo_FormatRequiredDevices_Or, leadingDevices, panel.SupportedDevices.Last());
            }

            /// <summary>
            /// No listed equipment is shown as "any" equipment, while otherwise the items are
            /// joined in their list order with the shared delimiter.
            /// </summary>
            private static string GetEquipmentAsString(PanelFile panel)
            {
                if (panel.SupportedEquipment.Count == 0)
                {
                    return Resources.PanelInfo_Equipment_Any;
                }

                return string.Join(Resources.PanelInfo_JoinDelimiter, panel.SupportedEquipment.ToArray());
            }

            /// <summary>
            /// The Filters value is expanded into individual FilterTypes, which are joined by their
            /// enum names through ToString. An empty result gives string.Empty rather than a
            /// resource text, unlike the other helpers.
            /// </summary>
            private static string GetFiltersAsString(PanelFile panel)
            {
                FilterTypes[] filters = FilterTypeExtensions.GetFilterTypeCollection(panel.Filters).ToArray();

                if (filters.Length > 0)
                {
                    return string.Join<FilterTypes>(Resources.PanelInfo_JoinDelimiter, filters);
                }

                return string.Empty;
            }

            /// <summary>
            /// UseCases is matched as an exact combination against ten listed values, and any other
            /// combination throws an InvalidOperationException. For example, WhenOnline |
            /// WithLogFiles gives the "online or with log files" text, while WhenOnline |
            /// WhenNoConnections throws.
            /// </summary>
            private static string GetAvailabilityAsString(PanelFile panel)
            {
                switch (panel.UseCases)
                {
                    case PanelUseCases.None:
                        return Resources.PanelInfo_Availability_None;

                    case PanelUseCases.WhenNoConnections:
                        return Resources.PanelInfo_Availability_WhenNoConnections;

                    case PanelUseCases.WithLogFiles:
                        return Resources.PanelInfo_Availability_WithLogFiles;

                    case PanelUseCases.WhenOfflineParameterEditing:
                        return Resources.PanelInfo_Availability_WhenOfflineParameterEditing;

                    case PanelUseCases.WhenOnline:
                        return Resources.PanelInfo_Availability_WhenOnline;

                    case PanelUseCases.WhenOnline | PanelUseCases.WithLogFiles:
                        return Resources.PanelInfo_Availability_WhenOnlineOrWithLogFiles;

                    case PanelUseCases.WhenOnline | PanelUseCases.WhenOfflineParameterEditing | PanelUseCases.WithLogFiles:
                        return Resources.PanelInfo_Availability_WithOnlineOrOfflineChannels;

                    case PanelUseCases.WhenOnline | PanelUseCases.WhenOfflineParameterEditing:
                        return Resources.PanelInfo_Availability_WhenParameterEditing;

                    case PanelUseCases.WhenOnline | PanelUseCases.WhenOfflineParameterEditing | PanelUseCases.WithLogFiles | PanelUseCases.WhenNoConnections:
                        return Resources.PanelInfo_Availability_WhenDoingAnything;

                    case PanelUseCases.WhenOfflineParameterEditing | PanelUseCases.WithLogFiles:
                        return Resources.PanelInfo_Availability_WithLogFilesOrWhenOfflineParameterEditing;

                    default:
                        throw new InvalidOperationException("Invalid flag combination");
                }
            }
        }

        #endregion


        #region Enumerations

        #endregion


        #region Delegates

        private delegate void RefreshDelegate();

        #endregion
    }
}
