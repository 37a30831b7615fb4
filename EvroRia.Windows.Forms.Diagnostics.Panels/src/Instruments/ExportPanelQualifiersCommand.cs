/*
 * Writes a CSV listing every qualifier referenced by loaded panels and extensions. Qualifiers come
 * from each panel's tab and dialog files and from each extension's source, are expanded through
 * MapQualifier, sorted, deduplicated and written one per row.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Extensions;
using EvroRia.Extensions.FakeInstruments;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public partial class PanelBase
    {
        #region ExportPanelQualifiersCommand

        sealed partial class ExportPanelQualifiersCommand : Command
        {
            /// <summary>
            /// Runs on the worker thread; args.Argument carries the output file path.
            /// </summary>
            static void DoWorkAction(BackgroundWorker worker, DoWorkEventArgs args)
            {
                worker.ReportProgress(10, Resources.Message_GatheringCurrentQualifierUsage);

                // Union drops a file that appears as both a tab and a dialog of the same panel.
                var panels = PanelBase.panelsMap.Values.SelectMany(panel => panel.tabs.Union(panel.dialogs), (panel, panelFile) => panelFile);

                // Lazy: a loader is only created when the sequence is enumerated below.
                var extensions = ExtensionLibrary.ExtensionPaths.Select(p => ExtensionLoader.Create(p));

                using (TextWriter output = new StreamWriter(args.Argument.ToString()))
                {
                    output.WriteLine("Ecu,Type,Qualifier");

                    // Combines user-source references of all qualifier types with designer-source
                    // qualifiers, deduplicated per panel file.
                    var panelQualifiers = panels.SelectMany(panel =>
                        QualifierReferences.GetQualifierReferences(panel.UserSource, PanelFile.AllQualifierTypes).Select(qr => qr.Qualifier)
                        .Union(QualifierReferences.GetQualifiers(panel.DesignerSource))
                        .Distinct()
                        .ToList());

                    var extensionQualifiers = extensions.SelectMany(loader => 
                        QualifierReferences.GetQualifierReferences(loader.Source, PanelFile.AllQualifierTypes)
                            .Select(qr => qr.Qualifier).ToList());

                    // Each OrderBy is stable and becomes the primary key, so the final order is
                    // Ecu, then Type, then Name.
                    var qualifiers = panelQualifiers.Union(extensionQualifiers).SelectMany(qualifier => MapQualifier(qualifier), (qualifier, mappedQualifier) => new { qualifier, mappedQualifier })
                        .OrderBy(c => c.mappedQualifier.Name).OrderBy(c => c.mappedQualifier.Type).OrderBy(c => c.mappedQualifier.Ecu)
                        .Select(c => c.mappedQualifier).Distinct();

                    foreach (Qualifier q in qualifiers)
                    {
                        // Invalid qualifiers get an empty Type column.
                        output.WriteLine("{0},{1},{2}", q.Ecu, q.IsValid ? q.Type.ToString() : string.Empty, q.Name);
                    }
                }
            }

        }

        #endregion
    }
}
