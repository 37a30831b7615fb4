/*
 * Checks, on a background worker, whether the qualifiers and service calls used by panel tabs,
 * dialogs and extension sources exist in each ECU variant's diagnostic description, and writes the
 * misses as CSV reports. DoWorkAction gathers all references first, then goes ECU by ECU and
 * variant by variant, opening an offline channel per variant and testing each reference against
 * it. ServiceCallExists gives the reason for a failing service call. Progress starts at 10 and
 * then moves through a band from 20 to 100, and one file per ECU is named from the worker's
 * argument.
 */
#region Using Directives

using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Help;
using EvroRia.Collections;
using EvroRia.Extensions;
using EvroRia.Interfaces;
using EvroRia.Net;
using EvroRia.Reflection;
using EvroRia.Text;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Various methods and properties all panels need to interact with the Instruments application.
    /// </summary>
    public partial class PanelBase
    {
        private sealed partial class ValidateQualifiersCommand : Command
        {
            #region Internal Methods

            /// <summary>
            /// Runs as the worker's DoWork handler; args.Argument must be non-null because its
            /// string form is the base name handed to ExpandFilename for every report file.
            /// </summary>
            private static void DoWorkAction(BackgroundWorker worker, DoWorkEventArgs args)
            {
                worker.ReportProgress(10, Resources.Message_GatheringCurrentQualifierUsage);

                // Deferred query that pairs each tab and dialog file with its panel's id, ordered
                // by panel name; it is re-run wherever it is enumerated (below and inside the
                // per-row lookup).
                var panels = from panel in panelsMap.Values
                             from panelFile in panel.tabs.Union(panel.dialogs)
                             orderby panel.name
                             select new
                             {
                                 Location = panel.panelId,
                                 Panel = panelFile
                             };

                // Deferred too, so ExtensionLoader.Create runs for each path only when the
                // extension references are materialised by the ToList in the next query.
                var extensionLoaders = from extensionPath in ExtensionLibrary.ExtensionPaths
                                       select ExtensionLoader.Create(extensionPath);

                // A panel's qualifiers come from its user source plus its designer source; Union
                // drops a qualifier that both sources name, and ToList fixes the result so later
                // per-ECU filtering does not re-parse the sources.
                var panelreferences = panels.Select(panel => new { panel, qualifiers = QualifierReferences.GetQualifierReferences(panel.Panel.UserSource, PanelFile.AllQualifierTypes, true).Select(qr => qr.Qualifier).Union(QualifierReferences.GetQualifiers(panel.Panel.DesignerSource)).ToList() })
                                                     .Select(c => new { PanelInfo = new { Location = c.panel.Location.ToString(), Name = c.panel.Panel.PanelName }, Qualifiers = c.qualifiers })
                                                     .ToList();

                // Extension qualifiers come from the loader's source only and are all reported
                // under the location "Extensions".
                var extensionreferences = extensionLoaders.Select(loader => new { loader, qualifiers = QualifierReferences.GetQualifierReferences(loader.Source, PanelFile.AllQualifierTypes, true).Select(qr => qr.Qualifier).ToList() })
                                         .Select(c => new { PanelInfo = new { Location = "Extensions", Name = c.loader.Name }, Qualifiers = c.qualifiers })
                                         .ToList();

                // Service calls are taken from designer source only, and panel files with none are
                // dropped here.
                var servicecalls = panels.Select(panel => new { panel, servicecalls = QualifierReferences.GetServiceCalls(panel.Panel.DesignerSource).ToList() }).Where(c => c.servicecalls.Count > 0)
                                         .Select(c => new { PanelInfo = new { Location = c.panel.Location.ToString(), Name = c.panel.Panel.PanelName }, ServiceCalls = c.servicecalls })
                                         .ToList();

                // Collects each distinct ECU name that any panel or extension qualifier points at;
                // each one later gets its own pass and its own report file.
                var ecus = (from reference in panelreferences.Union(extensionreferences)
                            from ecu in reference.Qualifiers.Select(q => q.Ecu)
                            select ecu).Distinct().ToList();

                var currentEcu = 0;
                // Integer share of the 80-point progress band per ECU, e.g. 3 ECUs gives 26 each.
                var ecuMultiplier = 80 / ecus.Count();

                foreach (var ecuName in ecus)
                {
                    // Per ECU, keeps only references that have at least one qualifier for that
                    // ECU, with those qualifiers filtered to it.
                    var qualifiers = from reference in panelreferences.Union(extensionreferences)
                                     let ecuQualifiers = reference.Qualifiers.Where(q => q.Ecu == ecuName)
                                     where ecuQualifiers.Any()
                                     select new
                                     {
                                         reference.PanelInfo,
                                         Qualifiers = ecuQualifiers
                                     };

                    var servicecallreferences = from reference in servicecalls
                                                let ecuServiceCalls = reference.ServiceCalls.Where(sc => sc.Ecu == ecuName)
                                                select new
                                                {
                                                    reference.PanelInfo,
                                                    ServiceCalls = ecuServiceCalls
                                                };

                    var output = new StringBuilder();
                    // A null lookup means the ECU name is not in the loaded description, which
                    // sends it to the branch below that tests qualifiers with
                    // SpecialQualifierExists instead of a channel.
                    var ecu = SapiManager.GlobalInstance.Sapi.Ecus[ecuName];

                    if (ecu != null)
                    {
                        var currentVariant = 0;
                        // Splits the ECU's share by its variant count, e.g. 26 points over 4
                        // variants gives 6 per variant.
                        var variantMultiplier = ecuMultiplier / ecu.DiagnosisVariants.Count;

                        foreach (var variant in ecu.GetValidDiagnosisVariants())
                        {
                            // Worked example: with 26 per ECU and 6 per variant, the second ECU's
                            // third variant reports 20 + 26 + 12 = 58.
                            var ecuProgress = 20 + (currentEcu * ecuMultiplier) + (currentVariant * variantMultiplier);
                            worker.ReportProgress(ecuProgress, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.MessageFormat_ProcessingVariant, currentVariant + 1, ecu.DiagnosisVariants.Count, variant.Name));
                            // Returning here leaves files for ECUs already finished in place and
                            // writes nothing for the current ECU.
                            if (worker.CancellationPending) return;

                            // Each variant gets its own offline channel, so Exists and the service
                            // lookups below are answered against that variant's description only.
                            using (var channel = SapiManager.GlobalInstance.OpenOfflineConnection(variant))
                            {
                                // A qualifier counts as missing when Exists returns false on this
                                // variant's channel.
                                var missingQualifiers = from reference in qualifiers
                                                        from qualifier in reference.Qualifiers
                                                        where !qualifier.Exists(channel, false)
                                                        select new
                                                        {
                                                            reference,
                                                            qualifier
                                                        };

                                var missingQualifiersReferences = from c in missingQualifiers
                                                                  let qualifier = c.qualifier
                                                                  select new
                                                                  {
                                                                      qualifierName = qualifier.Name,
                                                                      qualifierType = qualifier.Type.ToString(),
                                                                      panelInfo = c.reference.PanelInfo,
                                                                      reason = Resources.Message_ValidateFailureReasonMissing
                                                                  };

                                var missingServiceCalls = from reference in servicecallreferences
                                                          from servicecall in reference.ServiceCalls
                                                          select new
                                                          {
                                                              reference,
                                                              servicecall
                                                          };

                                // ServiceCallExists returns null when the call fits the channel,
                                // so only calls with a reason string become rows.
                                var missingServiceCallReferences = from c in missingServiceCalls
                                                                   let result = ServiceCallExists(channel, c.servicecall)
                                                                   where result != null
                                                                   select new
                                                                   {
                                                                       qualifierName = c.servicecall.Qualifier,
                                                                       qualifierType = "ServiceCall",
                                                                       panelInfo = c.reference.PanelInfo,
                                                                       reason = result
                                                                   };

                                // Both sequences build the same anonymous shape, so Union can
                                // merge them and drops rows whose four values are all equal.
                                var missingreferences = missingQualifiersReferences.Union(missingServiceCallReferences);

                                foreach (var missingreference in missingreferences)
                                {
                                    // Matches the row's location back to a panel file; extension
                                    // rows use the location "Extensions" and are matched against
                                    // the same panel ids.
                                    var panel = panels.FirstOrDefault(item => item.Location.ToString() == missingreference.panelInfo.Location);
                                    // A row is skipped when the matched panel's own required
                                    // qualifiers are not all present on this channel, so only
                                    // panels whose requirements this variant meets are reported.
                                    if (panel != null && panel.Panel.RequiredQualifiers.Any(item => !item.Exists(channel, false))) continue;

                                    // Seven fields in the order of the header written later,
                                    // formatted with the invariant culture.
                                    output.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6}", ecuName, variant.Name, missingreference.panelInfo.Location, missingreference.panelInfo.Name, missingreference.qualifierName, missingreference.qualifierType, missingreference.reason);
                                    output.AppendLine();
                                }

                                // Closes the connection through the manager before the using block
                                // disposes the channel.
                                SapiManager.GlobalInstance.CloseConnection(channel);
                            }

                            // Advanced only after a variant is fully processed, so progress for
                            // variant n uses n - 1 completed steps.
                            currentVariant++;
                        }
                    }
                    else
                    {
                        // With no variants to split over, the ECU reports a single step at its own
                        // start point.
                        var ecuProgress = 20 + (currentEcu * ecuMultiplier);
                        worker.ReportProgress(ecuProgress, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.MessageFormat_ProcessingVariant, 1, 1, ecuName));
                        if (worker.CancellationPending) return;

                        // Without a description, each of the ECU's qualifiers that
                        // SpecialQualifierExists rejects is listed.
                        var potentiallyRemoveQualifiers = from reference in qualifiers
                                                          from qualifier in reference.Qualifiers
                                                          where !SpecialQualifierExists(qualifier)
                                                          select new
                                                          {
                                                              qualifier,
                                                              reference.PanelInfo
                                                          };

                        foreach (var qualifierReference in potentiallyRemoveQualifiers)
                        {
                            // "*" stands in the Variant column because these rows apply to the ECU
                            // as a whole.
                            output.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6}", ecuName, "*", qualifierReference.PanelInfo.Location, qualifierReference.PanelInfo.Name, qualifierReference.qualifier.Name, qualifierReference.qualifier.Type, Resources.Message_ValidateFailureReasonMissing);
                            output.AppendLine();
                        }
                    }

                    // A file is written only when the ECU produced at least one row.
                    if (output.Length > 0)
                    {
                        var contents = "Ecu,Variant,View,Panel,Qualifier,Type,Reason" + Environment.NewLine + output.ToString();
                        // An ECU name that is null or empty is written under "device_unknown", and
                        // writing replaces any existing file with that name.
                        File.WriteAllText(ExpandFilename(args.Argument.ToString(), !string.IsNullOrEmpty(ecuName) ? ecuName : "device_unknown"), contents);
                    }

                    currentEcu++;
                }
            }

            #endregion

            /// <summary>
            /// Why the service call doesn't fit the channel: its service is missing, or CheckInputs' reason; null when
            /// it fits.
            /// </summary>
            private static string ServiceCallExists(SapiLayer1.Channel channel, ServiceCall serviceCall)
            {
                // The services indexer giving null means the qualifier names no service on this
                // channel, and then CheckInputs is not called.
                return channel.Services[serviceCall.Qualifier] == null ? Resources.Message_ValidateFailureReasonMissing : CheckInputs(channel, serviceCall);
            }
        }
    }
}
