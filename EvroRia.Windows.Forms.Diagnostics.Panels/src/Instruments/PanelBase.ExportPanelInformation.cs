/*
 * Writes a plain-text report about every loaded panel file and extension to a file the user picks.
 * The command can run only while at least one panel file exists across the tabs and dialogs in
 * panelsMap. Running it shows a save dialog, then hands the chosen path to a LongOperationForm
 * together with DoWorkAction. DoWorkAction writes a product header and the current diagnosis
 * variants per ECU, then one section per panel file through GetPanelInformation and one per
 * extension path through GetExtensionInformation, reporting progress as it starts each section.
 * Both section writers share AddReferencedQualifierInformation to list the qualifiers referenced
 * in source code, with matched and unmatched ones shown separately.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Extensions;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
  /// <summary>
  /// This control represents a collection of panels in a tabbed interface.
  /// </summary>
  public partial class PanelBase : ContextHelpControl, ISupportActivation, ISearchable, ISupportEdit, IProvideHtml, IRefreshable, IFilterable
  {
    private sealed partial class ValidateQualifiersCommand : Command
    {
    }

    private sealed partial class ExportPanelInformationCommand : Command
    {
      /// <summary>
      /// Passes the command name, an action that starts the export, and CanExportPanelInformation
      /// to the base Command.
      /// </summary>
      public ExportPanelInformationCommand() : base(Resources.CommandNameExportPanelInfo, delegate { ExportPanelInformation(); }, CanExportPanelInformation) { }

      // Returns "true" if any currently loaded panel is capable of exporting information about itself, otherwise "false".
      private static Boolean CanExportPanelInformation()
      {
        // Flattens every panel's tabs and dialogs into one sequence of panel files, so a panel
        // with no tabs and no dialogs adds nothing; Any stops at the first file found.
        var availablePanels = from panel in panelsMap.Values
                              from panelFile in panel.tabs.Union(panel.dialogs)
                              select panelFile;

        return availablePanels.Any();
      }

      private static void ExportPanelInformation()
      {
        using (var exportPanelInfoDialog = new SaveFileDialog()
          {
            DefaultExt = ".txt",
            FileName = "PanelInfo.txt",
            Filter = Resources.SaveFileDialog_Filter_ExportPanelInfo,
            AddExtension = true,
            SupportMultiDottedExtensions = true,
            Title = Resources.DialogTitleSelectExportDestination,
            ValidateNames = true,
            AutoUpgradeEnabled = true,
            OverwritePrompt = true,
          }
        )
        {
          // Nothing is written if the user cancels; on OK the chosen file name goes to the
          // progress form along with DoWorkAction, which opens args.Argument as its output path.
          if (DialogResult.OK == exportPanelInfoDialog.ShowDialog())
          {
            var progress = new LongOperationForm(Resources.CommandNameExportPanelInfo, DoWorkAction, exportPanelInfoDialog.FileName, false);
            progress.ShowDialog();
          }
        }
      }

      private static void DoWorkAction(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs args)
      {
        // Pairs each panel with each of its distinct panel files, since Union drops a file that
        // appears in both tabs and dialogs, and orders the pairs by panel name so report sections
        // are grouped by panel.
        var availablePanels = from panel in panelsMap.Values
                              from panelFile in panel.tabs.Union(panel.dialogs)
                              orderby panel.name
                              select new { panel, panelFile };

        // This query is lazy, so it is evaluated once for the item count and again for the loop
        // below.
        var panels = availablePanels.Select(c => new { Location = c.panel.panelId, Panel = c.panelFile });

        // StreamWriter replaces any existing file at this path; the save dialog has already asked
        // before overwriting.
        using (var writer = new StreamWriter(args.Argument.ToString()))
        {
          writer.WriteLine(Resources.PanelInfo_FormatProductNameVersion, ApplicationInformation.ProductName, ApplicationInformation.Version.ToString());
          writer.WriteLine(Resources.PanelInfo_Separator);

          foreach (var ecu in SapiManager.GlobalInstance.Sapi.Ecus)
          {
            // Groups the ECU's current variants by the variant's Name; each group's keys are then
            // joined into one line, so two entries sharing variant name V print V once followed by
            // both keys.
            var diagnosisVariants = from x in SapiManager.GetCurrentDiagnosisVariants(ecu)
                                    group x by x.Value.Name into g
                                    select g;

            // An ECU with no current variants gets no line at all, not even its description data
            // version.
            if (diagnosisVariants.Any())
            {
              writer.WriteLine(Resources.PanelInfo_FormatCBFVersion, ecu.Name, ecu.DescriptionDataVersion);

              foreach (var family in diagnosisVariants)
              {
                writer.WriteLine(Resources.PanelInfo_FormatCurrentVariant, family.Key, String.Join(Resources.PanelInfo_EquipmentSeparator, family.Select(x => x.Key).ToArray()));
              }
            }            
          }

          writer.WriteLine(Resources.PanelInfo_Separator);

          // Progress counts panel files and extension paths together, and the two loops below
          // advance one shared counter across both.
          var totalItems = panels.Count() + ExtensionLibrary.ExtensionPaths.Count();
          var currentItem = 1;

          foreach (var entry in panels)
          {
            // Post-increment reports this item's 1-based position as a percentage, then
            // currentItem - 1 recovers that position for the message; with 4 items the steps are
            // 25, 50, 75 and 100. Integer division rounds down, and when totalItems is zero
            // neither loop runs, so there is no division by zero.
            worker.ReportProgress(currentItem++ * 100 / totalItems,
              String.Format(CultureInfo.CurrentCulture, Resources.MessageFormat_ProcessingVariant, currentItem - 1, totalItems, entry.Panel.PanelName));

            GetPanelInformation(writer, entry.Location, entry.Panel);

            writer.WriteLine(Resources.PanelInfo_Separator);
          }

          foreach (var extensionPath in ExtensionLibrary.ExtensionPaths)
          {
            // The loader is created before reporting progress because the progress message shows
            // its file name without extension.
            var loader = ExtensionLoader.Create(extensionPath);
            
            worker.ReportProgress(currentItem++ * 100 / totalItems,
              String.Format(CultureInfo.CurrentCulture, Resources.MessageFormat_ProcessingVariant, currentItem - 1, totalItems, Path.GetFileNameWithoutExtension(loader.FullPath)));

            GetExtensionInformation(writer, loader);

            writer.WriteLine(Resources.PanelInfo_Separator);
          }
        }
      }
      
      /// <summary>
      /// Writes one block for a source: only a "none" line naming the location when the sequence is
      /// empty, otherwise a header naming the location followed by the grouped qualifiers.
      /// </summary>
      private static void AddReferencedQualifierInformation(TextWriter writer, IEnumerable<Qualifier> qualifiers, String location)
      {
        if (qualifiers.Any())
        {
          writer.WriteLine(Resources.PanelInfo_ReferencedQualifiers, location);

          // Grouping by IsValid and ordering descending puts the valid group first, so matched
          // qualifiers come before the unmatched warning; there are at most two groups.
          foreach (var group in qualifiers.GroupBy(q => q.IsValid).OrderByDescending(r => r.Key))
          {
            if(group.Key)
            {
              // Valid qualifiers are subgrouped by Type, each group with its count and then one
              // name and ECU line per qualifier.
              foreach (var qualifierTypeGroup in group.GroupBy(q => q.Type))
              {
                writer.WriteLine(Resources.PanelInfo_FormatQualifierTypeGroup, GetQualifierTypeAsString(qualifierTypeGroup.Key), qualifierTypeGroup.Count());

                foreach (var qualifier in qualifierTypeGroup)
                {
                  writer.WriteLine(Resources.PanelInfo_FormatQualifier, qualifier.Name, qualifier.Ecu);
                }
              }
            }

            else
            {
              // Unmatched qualifiers get a single warning followed by their names only, with no
              // type grouping and no ECU.
              writer.WriteLine(Resources.PanelInfo_UnmatchedQualifierWarning);
              
              foreach (var qualifier in group)
              {
                writer.WriteLine(Resources.PanelInfo_FormatUnmatchedQualifier, qualifier.Name);
              }
            }
          }
        }

        else
        {
          writer.WriteLine(Resources.PanelInfo_NoReferencedQualifiers, location);
        }
      }

      private static void GetExtensionInformation(TextWriter writer, ExtensionLoader loader)
      {
        writer.WriteLine(Resources.PanelInfo_FormatName, loader.Name);
        writer.WriteLine(Resources.PanelInfo_FormatVersion, loader.Version);
        writer.WriteLine(Resources.PanelInfo_FormatFilePath, loader.FullPath);
        // Extensions carry no panel identifier, so their location is always the fixed extension
        // target-host text.
        writer.WriteLine(Resources.PanelInfo_FormatLocation, Resources.PanelInfo_TargetHosts_Extensions);

        // Scans the extension's source for references of every qualifier type and keeps only the
        // Qualifier of each reference.
        var qualifiers = QualifierReferences.GetQualifierReferences(loader.Source, PanelFile.AllQualifierTypes).Select(x => x.Qualifier);

        AddReferencedQualifierInformation(writer, qualifiers, Resources.PanelInfo_ExtensionSource);
      }

      private static void GetPanelInformation(TextWriter writer, PanelIdentifier location, PanelFile panel)
      {
        writer.WriteLine(Resources.PanelInfo_FormatName, panel.DisplayName);
        writer.WriteLine(Resources.PanelInfo_FormatVersion, panel.FileVersion);
        writer.WriteLine(Resources.PanelInfo_FormatFilePath, panel.FilePath);
        writer.WriteLine(Resources.PanelInfo_FormatLocation, GetLocationAsString(location, panel));
        writer.WriteLine(Resources.PanelInfo_FormatMinProduct, ApplicationInformation.ProductName, GetProductFromLevel(panel.MinProductAccessLevel));
        // A minimum dynamic access level of 0 prints the no-license text instead of the number.
        writer.WriteLine(Resources.PanelInfo_FormatMinLicense, panel.MinDynamicAccessLevel == 0 ? Resources.PanelInfo_MinimumLicense_NoLicenseRequired : panel.MinDynamicAccessLevel.ToString(CultureInfo.CurrentCulture));
        writer.WriteLine(Resources.PanelInfo_FormatRequiredDevices, GetDevicesAsString(panel));
        writer.WriteLine(Resources.PanelInfo_FormatSupportedEquipment, GetEquipmentAsString(panel));
        writer.WriteLine(Resources.PanelInfo_FormatFilters, GetFiltersAsString(panel));
        writer.WriteLine(Resources.PanelInfo_FormatAvailability, GetAvailabilityAsString(panel));

        if (panel.RequiredQualifiers.Any())
        {
          writer.WriteLine(Resources.PanelInfo_RequiredQualifiers);

          // Required qualifiers are grouped by Type only; unlike referenced ones they are not
          // split by IsValid.
          var qualifiersByType = from q in panel.RequiredQualifiers
                                 group q by q.Type;

          foreach (var group in qualifiersByType)
          {
            writer.WriteLine(Resources.PanelInfo_FormatQualifierTypeGroup, GetQualifierTypeAsString(group.Key), group.Count());

            foreach (var qualifier in group)
            {
              writer.WriteLine(Resources.PanelInfo_FormatQualifier, qualifier.Name, qualifier.Ecu);
            }
          }
        }

        else
        {
          writer.WriteLine(Resources.PanelInfo_NoRequiredQualifiers);
        }

        if (panel.ProhibitedQualifiers.Any())
        {
          writer.WriteLine(Resources.PanelInfo_ProhibitedQualifiers);

          // Prohibited qualifiers use the same type grouping and line formats as the required ones
          // above.
          var qualifiersByType = from q in panel.ProhibitedQualifiers
                                 group q by q.Type;

          foreach (var group in qualifiersByType)
          {
            writer.WriteLine(Resources.PanelInfo_FormatQualifierTypeGroup, GetQualifierTypeAsString(group.Key), group.Count());

            foreach (var qualifier in group)
            {
              writer.WriteLine(Resources.PanelInfo_FormatQualifier, qualifier.Name, qualifier.Ecu);
            }
          }
        }

        else
        {
          writer.WriteLine(Resources.PanelInfo_NoProhibiteddQualifiers);
        }

        // The user source is scanned for references across all qualifier types, while the designer
        // source below is read with GetQualifiers, which yields Qualifier objects directly.
        var userQualifiers = QualifierReferences.GetQualifierReferences(panel.UserSource, PanelFile.AllQualifierTypes).Select(x => x.Qualifier);

        AddReferencedQualifierInformation(writer, userQualifiers, Resources.PanelInfo_UserSource);

        var designerQualifiers = QualifierReferences.GetQualifiers(panel.DesignerSource);

        AddReferencedQualifierInformation(writer, designerQualifiers, Resources.PanelInfo_DesignerSource);

        // Writes the fault condition type, then one line per fault, passing the ECU before the
        // name as format arguments, the reverse of the qualifier lines.
        writer.WriteLine(Resources.PanelInfo_FormatFaultConditionType, GetFaultConditionTypeAsString(panel.RequiredFaultCondition));

        foreach (var q in panel.RequiredFaultCondition.Faults)
        {
          writer.WriteLine(Resources.PanelInfo_FormatFaultQualifier, q.Ecu, q.Name);
        }
      }
    }
  }
}
