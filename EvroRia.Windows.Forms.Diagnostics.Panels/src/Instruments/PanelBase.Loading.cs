/*
 * Keeps a cached, compiled assembly of instrument panels in step with the panel files, and turns
 * the compiled types into tabs and dialog windows. IsAssemblyUpToDate compares a manifest stored
 * beside outputAssembly with the current panel versions and rewrites the manifest when they
 * differ. CompileAssembly writes each panel's sources and resources to the temp folder and builds
 * them into outputAssembly. LoadAssembly then loads that file and splits the panels into the tabs
 * and dialogs lists. RefreshTabs, PopulateDialogMenu and GetDialog filter those lists against
 * licence, visibility, connected devices and the user's filter. Tab pages show a loading label
 * until first selected, when CreateControl replaces it with the real panel.
 */
using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Help;
using EvroRia.Interfaces;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public partial class PanelBase : ContextHelpControl, ISupportActivation, ISearchable, ISupportEdit, IProvideHtml, IRefreshable, IFilterable
    {
        // Perform version checking and certain actions based on its results...
        private bool IsAssemblyUpToDate(IDictionary<string, PanelFile> panels)
        {
            // The result starts true and any check below can only clear it. Because the checks go
            // on after a failure, the in-memory manifest is still fully brought up to date before
            // it is saved.
            bool isUpToDate = true;
            // The manifest sits beside the cached assembly with the same base name, so
            // "Panels.dll" pairs with "Panels.manifest".
            string manifestFile = Path.ChangeExtension(outputAssembly, ".manifest");
            XmlDocument manifest = new XmlDocument();

            // Determine if cached dll is up to date.

            // 0. If manifest and/or assembly don't exist,
            // generate new cached dll and manifest file.

            // 1. If panel/@path attribute does not exist in manifest,
            // or an XmlDocument cannot be created,
            // generate new cached dll and manifest file.

            // 1a. If panels/@drumroll_version does not match the version of this assembly,
            // generate new cached dll and manifest file.

            // 2. If panel/@version attribute does not agree with the actual file version,
            // generate new cached dll and manifest file.
            // Only necessary if panel exists in the file system...

            // 3. If a panel/@version attribute does not have an actual corresponding file,
            // generate new cached dll and manifest file.
            // Remove <panel/> from manifest and save the changes.

            if (File.Exists(manifestFile))
            {
                try
                {
                    // A file that exists but cannot be read or parsed is handled like a missing
                    // one: each of the exceptions below only clears the flag.
                    manifest.Load(manifestFile);
                }
                catch (XmlException)
                {
                    isUpToDate = false;
                }
                catch (DirectoryNotFoundException)
                {
                    isUpToDate = false;
                }
                catch (IOException)
                {
                    isUpToDate = false;
                }
                catch (UnauthorizedAccessException)
                {
                    isUpToDate = false;
                }
                catch (SecurityException)
                {
                    isUpToDate = false;
                }
            }
            else
            {
                isUpToDate = false;
            }

            if (!isUpToDate)
            {
                // When the old manifest is missing or unreadable, an empty root replaces whatever
                // was partly loaded, so every panel below is written fresh.
                manifest.LoadXml("<panels/>");
            }

            // A readable manifest is kept even when the assembly file is gone; only the flag
            // changes, so its panel entries are still compared and reused.
            if (isUpToDate && !File.Exists(outputAssembly))
            {
                isUpToDate = false;
            }

            XmlNode panelsNode = manifest.SelectSingleNode("/panels");
            // The root is always present here, because either the loaded file or the "<panels/>"
            // fallback supplies it.
            XmlAttribute manifestVersionAttribute = panelsNode.Attributes.GetNamedItem(DrumrollVersionAttributeName) as XmlAttribute;

            // Don't fail: this maintains compatibility with manifest files missing this attribute
            if (manifestVersionAttribute == null)
            {
                manifestVersionAttribute = manifest.CreateAttribute(DrumrollVersionAttributeName);
                panelsNode.Attributes.Append(manifestVersionAttribute);
                isUpToDate = false;
            }

            Version assemblyVersion = typeof(PanelBase).Assembly.GetName().Version;
            // Only the Build and Revision parts of this assembly's version are stored. For
            // example, version 1.4.2210.17 is written as "2210.17", so a change to Major or Minor
            // alone does not mark the cache stale.
            string drumrollVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}",
                assemblyVersion.Build.ToString(CultureInfo.InvariantCulture),
                assemblyVersion.Revision.ToString(CultureInfo.InvariantCulture));

            // The comparison ignores case. A new attribute created above has an empty value, so it
            // always fails this test and gets filled in here.
            if (!string.Equals(manifestVersionAttribute.Value, drumrollVersion, StringComparison.OrdinalIgnoreCase))
            {
                manifestVersionAttribute.Value = drumrollVersion;
                isUpToDate = false;
            }

            // Each panel passed in must have a <panel/> entry whose version attribute matches its
            // FileVersion. Any entry added or changed marks the cache stale.
            foreach (string panelPath in panels.Keys)
            {
                XmlNode panelNode = FindPanelNode(manifest, panelPath);

                // Make sure <panel/> (and version attributes) exists...
                if (panelNode == null)
                {
                    // A new entry gets the current file version right away, so a later call with
                    // the same panels finds nothing to change here.
                    isUpToDate = false;

                    panelNode = manifest.CreateElement(PanelElement);
                    XmlAttribute pathAttribute = manifest.CreateAttribute(PathAttribute);
                    XmlAttribute versionAttribute = manifest.CreateAttribute(VersionAttribute);

                    pathAttribute.Value = panelPath;
                    versionAttribute.Value = panels[panelPath].FileVersion.ToString(CultureInfo.InvariantCulture);

                    panelNode.Attributes.Append(pathAttribute);
                    panelNode.Attributes.Append(versionAttribute);

                    manifest.SelectSingleNode("/panels").AppendChild(panelNode);
                }
                else
                {
                    XmlAttribute versionAttribute = panelNode.Attributes.GetNamedItem(VersionAttribute) as XmlAttribute;

                    // Yikes! <panel/> exists but version attribute doesn't. Let's fix that...
                    if (versionAttribute == null)
                    {
                        versionAttribute = manifest.CreateAttribute(VersionAttribute);
                        panelNode.Attributes.Append(versionAttribute);
                        isUpToDate = false;
                    }

                    // Update in manifest if the files version doesn't match what we thought it was...
                    string fileVersion = panels[panelPath].FileVersion.ToString(CultureInfo.InvariantCulture);
                    // Versions are compared as invariant-culture strings, so a missing attribute
                    // (empty value) always counts as a change.
                    if (versionAttribute.Value != fileVersion)
                    {
                        versionAttribute.Value = fileVersion;
                        isUpToDate = false;
                    }
                }
            }

            // Remove panels that no longer exist...
            foreach (XmlNode panelNode in manifest.SelectNodes("/panels/panel"))
            {
                // Panels are keyed by path, so an entry whose path is no longer among the keys of
                // panels is dropped and the cache is rebuilt.
                string panelPath = panelNode.Attributes.GetNamedItem(PathAttribute).Value;

                if (!panels.ContainsKey(panelPath))
                {
                    manifest.SelectSingleNode("/panels").RemoveChild(panelNode);
                    isUpToDate = false;
                }
            }

            // If we don't save here then any historical manifests will be replaced by stuff like .ext files.
            if (!isUpToDate)
            {
                // The manifest is written only when something changed. If the save fails, the
                // result stays false, and the next call will find the old file again.
                try
                {
                    manifest.Save(manifestFile);
                }
                catch (XmlException)
                {
                    isUpToDate = false;
                }
                catch (DirectoryNotFoundException)
                {
                    isUpToDate = false;
                }
                catch (IOException)
                {
                    isUpToDate = false;
                }
                catch (UnauthorizedAccessException)
                {
                    isUpToDate = false;
                }
                catch (SecurityException)
                {
                    isUpToDate = false;
                }
            }

            // True only when the manifest loaded, the assembly exists, the version matched, and
            // every panel entry already matched the panels passed in.
            return isUpToDate;
        }

        // Finds the <panel/> whose path attribute matches panelPath...
        private static XmlNode FindPanelNode(XmlDocument manifest, string panelPath)
        {
            // This is a linear scan comparing the path attribute by exact, case-sensitive string
            // equality. Entries without a path attribute are skipped, and null means no match.
            foreach (XmlNode panelNode in manifest.SelectNodes("/panels/panel"))
            {
                XmlNode pathNode = panelNode.Attributes.GetNamedItem(PathAttribute);

                if (pathNode != null && pathNode.Value == panelPath)
                {
                    return panelNode;
                }
            }

            return null;
        }

        // Compile panel files into a single assembly...
        private void CompileAssembly(IDictionary<string, PanelFile> panels)
        {
            // Both lists are local, while sourceFiles is a member that this method appends to but
            // does not clear here. Its count therefore also numbers the temporary files.
            List<string> referencedAssemblies = new List<string>();
            List<string> resourceFiles = new List<string>();
            string tempPath = Path.GetTempPath();

            using (CodeDomProvider provider = PanelFile.CreateCodeProvider())
            {
                // Each panel produces three temp files: user source, generated designer source,
                // and a .resources file. Its references are also merged into one shared list.
                foreach (string panelName in panels.Keys)
                {
                    // The suffix is the current size of sourceFiles, which grows by two per panel.
                    // Starting from an empty list, panels "Gauge.xml" and "Meter.xml" become
                    // "Gauge.0" and "Meter.2".
                    string sourceFileBaseName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}",
                        Path.GetFileNameWithoutExtension(panelName), sourceFiles.Count);
                    // Temporary sources are named after the panel's base file name plus its
                    // position in the source list, so panels with the same base name stay apart.
                    string userSourceFile = Path.Combine(tempPath, string.Format(CultureInfo.InvariantCulture, "{0}.cs", sourceFileBaseName));
                    string designerSourceFile = Path.Combine(tempPath,
                        string.Format(CultureInfo.InvariantCulture, "{0}.designer.cs", sourceFileBaseName));

                    sourceFiles.Add(userSourceFile);
                    sourceFiles.Add(designerSourceFile);

                    PanelFile panel = panels[panelName];
                    string realNamespace = panel.RealNamespaceName;
                    // Both names come from the first type of the first namespace in the designer
                    // CodeDOM. The namespace is later replaced in the text, while the class name
                    // is kept.
                    string placeholderNamespace = panel.DesignerSource.Namespaces[0].Name;
                    string placeholderClass = panel.DesignerSource.Namespaces[0].Types[0].Name;

                    // The resource file is named "RealNamespace.Class.resources". This is the same
                    // full type name that CreateControl later looks up, so the embedded resource
                    // name matches the compiled class.
                    string resourceFile = Path.Combine(tempPath,
                        string.Format(CultureInfo.InvariantCulture, "{0}.{1}.resources", realNamespace, placeholderClass));

                    resourceFiles.Add(resourceFile);

                    using (FileStream s = new FileStream(resourceFile, FileMode.Create, FileAccess.Write))
                    {
                        s.Write(
                            panel.GetResourceData(), 0,
                            panel.GetResourceData().Length
                            );
                    }

                    // The placeholder namespace is replaced by plain text substitution, so every
                    // occurrence of that string in the user source changes, not only the namespace
                    // declaration.
                    using (TextWriter writer = new StreamWriter(userSourceFile))
                    {
                        writer.WriteLine(
                            panel.UserSource.Replace(placeholderNamespace, realNamespace)
                            );
                    }

                    using (TextWriter writer = new StreamWriter(designerSourceFile))
                    {
                        StringBuilder sb = new StringBuilder();

                        using (TextWriter textWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
                        {
                            CodeCompileUnit ccu = panel.DesignerSource;
                            CodeGeneratorOptions opts = new CodeGeneratorOptions();

                            // The below assumes C# files with one class per file.
                            var members = ccu.Namespaces[0].Types[0].Members;
                            // This edits panel.DesignerSource in place. The first constructor and
                            // the "components" field are removed from the shared CodeDOM, so a
                            // later call finds them already gone.
                            var ctor = members.OfType<CodeConstructor>().FirstOrDefault();
                            if (ctor != null)
                            {
                                members.Remove(ctor);
                            }
                            var components = members.OfType<CodeMemberField>().FirstOrDefault(f => f.Name == "components");
                            if (components != null)
                            {
                                members.Remove(components);
                            }

                            // The edited designer CodeDOM is generated into a buffer first, so the
                            // same namespace substitution can be applied to its text before it is
                            // written to disk.
                            provider.GenerateCodeFromCompileUnit(ccu, textWriter, opts);
                        }

                        writer.WriteLine(
                            sb.ToString().Replace(placeholderNamespace, realNamespace)
                            );
                    }

                    // References are added in panel order without repeats.
                    // PanelFile.DefaultReferences is merged after all panels.
                    AddNonDuplicates(panel.References, referencedAssemblies);
                }

                AddNonDuplicates(PanelFile.DefaultReferences, referencedAssemblies);

                // With no panels, sourceFiles may be empty and nothing is compiled, so any
                // existing outputAssembly is left alone.
                if (sourceFiles.Count > 0)
                {
                    CompilerParameters compilerParameters = new CompilerParameters();
                    compilerParameters.OutputAssembly = outputAssembly;
                    compilerParameters.ReferencedAssemblies.AddRange(referencedAssemblies.ToArray());
                    // Debug information is requested, and every .resources file written above is
                    // embedded into the single output assembly.
                    compilerParameters.IncludeDebugInformation = true;
                    compilerParameters.EmbeddedResources.AddRange(resourceFiles.ToArray());

                    // This changes the current directory of the whole process to the executable's
                    // folder, and it stays changed after this method returns.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));

                    CompilerResults compilerResults = provider.CompileAssemblyFromFile(
                        compilerParameters, sourceFiles.ToArray()
                        );

                    // The assembly is deleted when any error is reported so it is never loaded
                    // half-built. Each message goes through ReportLoadFailure, which makes the
                    // next RefreshTabs show one warning.
                    if (compilerResults.Errors.HasErrors)
                    {
                        // HasErrors decides whether to delete, but the loop reports every entry in
                        // Errors, warnings included.
                        foreach (CompilerError error in compilerResults.Errors)
                        {
                            ReportLoadFailure(error.ToString());
                        }

                        File.Delete(outputAssembly);
                    }
                }
            }
        }

        // Adds items in source to destination only if the item
        // is not contained in destination...
        private static void AddNonDuplicates(IList<string> source, IList<string> destination)
        {
            // The check uses destination as it grows, so repeats inside source are dropped too,
            // and the first occurrence keeps its position. For example, {a, b, a} added to {b}
            // gives {b, a}.
            foreach (string item in source)
            {
                if (!destination.Contains(item))
                {
                    destination.Add(item);
                }
            }
        }

        // Returns a new instance of a type from panel.NamespaceName.ClassName...
        private Control CreateControl(PanelFile panel)
        {
            // This builds "RealNamespace.Class" from the same parts CompileAssembly used, and
            // looks it up in the assembly loaded by LoadAssembly.
            Type classType = assembly.GetType(string.Format(CultureInfo.InvariantCulture, 
                "{0}.{1}", panel.RealNamespaceName, panel.DesignerSource.Namespaces[0].Types[0].Name));

            if (classType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor. If it throws,
                // the exception arrives wrapped in TargetInvocationException, which
                // EnsureTabPageLoaded catches.
                CustomPanel control = Activator.CreateInstance(classType) as CustomPanel;
                control.PanelFile = panel;
                return control;
            }
            else
            {
                // A null result means the compiled assembly does not contain the expected type.
                return null;
            }
        }

        // Loads classes from assembly contained in file path outputAssembly...
        private void LoadAssembly(Dictionary<string, PanelFile> panels)
        {
            try
            {
                // A missing file is not an error: tabs and dialogs simply stay as they are. Any
                // failure while loading is passed to ReportLoadFailure instead of being thrown.
                if (File.Exists(outputAssembly))
                {
                    assembly = Assembly.LoadFile(outputAssembly);

                    if (assembly != null)
                    {
                        // The panels are appended to the existing lists rather than replacing
                        // them. The IsDialog flag alone decides whether a panel becomes a tab or a
                        // dialog menu entry.
                        foreach (var panelFile in panels.Values)
                        {
                            if (!panelFile.IsDialog)
                            {
                                tabs.Add(panelFile);
                            }
                            else
                            {
                                dialogs.Add(panelFile);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ReportLoadFailure(e.Message);
            }
        }

        private bool AreThereConnections
        {
            // A null channel collection and an empty one both count as no connections.
            get { return activeChannels != null && activeChannels.Count > 0; }
        }

        /// <summary>
        /// Builds two maps from the active channels: one keyed by ECU name and one by equipment
        /// name. Each value is the bitwise OR of the use cases of every channel that maps to that
        /// key.
        /// </summary>
        private void GetConnectedDevicesAndEquipment(
            IDictionary<string, PanelUseCases> devices,
            IDictionary<string, PanelUseCases> equipment
            )
        {
            if (AreThereConnections)
            {
                foreach (var channel in activeChannels)
                {
                    // Channels whose use case is unknown, or rejected by IsUseCaseValid, add
                    // nothing to either map.
                    PanelUseCases? useCase = GetChannelUseCase(channel);

                    if (useCase.HasValue && IsUseCaseValid(useCase.Value))
                    {
                        PanelUseCases existingUseCase = PanelUseCases.None;

                        // When the key is absent, TryGetValue leaves the value as default, which
                        // for the enum is zero. The OR then just stores the channel's own flags.
                        // Two channels on one ECU with different use cases leave both flags set.
                        devices.TryGetValue(channel.Ecu.Name, out existingUseCase); // Entry may not exist.
                        devices[channel.Ecu.Name] = existingUseCase | useCase.Value;

                        string equipmentName = channel.Ecu.EquipmentName();

                        // Equipment is recorded only when the ECU reports a non-empty equipment
                        // name.
                        if (!string.IsNullOrEmpty(equipmentName))
                        {
                            PanelUseCases existingEquipmentUseCase = PanelUseCases.None;

                            equipment.TryGetValue(equipmentName, out existingEquipmentUseCase); // Entry may not exist.
                            equipment[equipmentName] = existingEquipmentUseCase | useCase.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tab pages are created once per PanelFile and reused from tabCache. Removing a tab from
        /// the control later therefore keeps its loaded state.
        /// </summary>
        private TabPage GetTabFromPanel(PanelFile data)
        {
            TabPage tab = null;

            if (!tabCache.TryGetValue(data, out tab))
            {
                tab = new TabPage();
                tab.Text = data.DisplayName;
                // Name is set to RealNamespaceName because RefreshTabs finds pages by that key
                // through TabPages.ContainsKey.
                tab.Name = data.RealNamespaceName;
                // A non-null Tag marks the page as not yet loaded. EnsureTabPageLoaded clears it
                // when it swaps in the real panel.
                tab.Tag = data;

                // The loading label must be the page's only control, at index 0.
                // EnsureTabPageLoaded removes index 0 after adding the panel, and on failure it
                // changes index 0's text.
                System.Windows.Forms.Label tempControl = new System.Windows.Forms.Label();
                tempControl.Text = Properties.Resources.MessageLoading;
                tempControl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tempControl.Dock = DockStyle.Fill;
                tempControl.Font = (System.Drawing.Font)EvroRia.Windows.Forms.Themed.ThemeProvider.GlobalInstance.ActiveTheme.Font.Clone();
                tab.Controls.Add(tempControl);

                tabCache.Add(data, tab);
            }

            return tab;
        }

        private bool AlwaysLoadPanels
        {
            get
            {
                // The setting is read once per instance and then cached. Changing it later has no
                // effect here until a new PanelBase is created.
                if (!alwaysLoadPanels.HasValue)
                {
                    // The value comes from the "Instruments" section, key "AlwaysLoadPanels", and
                    // is false when the setting is absent. Here it only decides whether tabs and
                    // menu items show RealNamespaceName as a tooltip.
                    alwaysLoadPanels =
                        EvroRia.Settings.SettingsManager.GlobalInstance.GetValue(
                            "AlwaysLoadPanels", "Instruments", false
                        );
                }

                return alwaysLoadPanels.Value;
            }
        }

        private void RefreshTabs()
        {
            // Refreshing runs only while active, and only once per time tabsDirty is set. The flag
            // is cleared first so a refresh started during this work is not lost.
            if (Active && tabsDirty)
            {
                tabsDirty = false;
                var connectedDevices = new Dictionary<string, PanelUseCases>();
                var connectedEquipment = new Dictionary<string, PanelUseCases>();

                GetConnectedDevicesAndEquipment(connectedDevices, connectedEquipment);

                var adjustedTabs = new Dictionary<string, PanelFile>();

                bool changesDetected = false;

                // The previous counts are kept so that OnFilteredContentChanged fires only when
                // the filter totals really change.
                int cachedNumberOfItemsFiltered = numberOfItemsFiltered;
                int cachedTotalNumberOfFilterableItems = totalNumberOfFilterableItems;

                numberOfItemsFiltered = 0;
                totalNumberOfFilterableItems = 0;

                foreach (var panelFile in this.tabs)
                {
                    // A panel is eligible only if all four checks pass: it targets the Drumroll
                    // host, the licence level is at least MinDynamicAccessLevel,
                    // ApplicationInformation allows it, and the connected devices meet its
                    // preconditions. Only eligible panels count toward
                    // totalNumberOfFilterableItems.
                    if (
                        (panelFile.TargetHosts & PanelTargets.Drumroll) == PanelTargets.Drumroll
                        && EvroRia.Settings.LicenseManager.GlobalInstance.AccessLevel >= panelFile.MinDynamicAccessLevel
                        && ApplicationInformation.IsPanelVisible(this.panelId, panelFile.PanelName, panelFile.MinProductAccessLevel)
                        && TestDevicePreconditions(panelFile, connectedDevices, connectedEquipment)
                        )
                    {
                        // An eligible panel hidden by the user's filter counts as filtered. It is
                        // a change only if its page is currently shown.
                        if (!TestFilterConditions(panelFile))
                        {
                            ++numberOfItemsFiltered;

                            if (tabControl.TabPages.ContainsKey(panelFile.RealNamespaceName))
                            {
                                changesDetected = true;
                            }
                        }
                        else
                        {
                            // adjustedTabs ends up as the exact set of pages that should be shown.
                            // Dictionary.Add throws if two panels share a RealNamespaceName.
                            adjustedTabs.Add(panelFile.RealNamespaceName, panelFile);

                            if (!tabControl.TabPages.ContainsKey(panelFile.RealNamespaceName))
                            {
                                changesDetected = true;
                            }
                        }

                        ++totalNumberOfFilterableItems;
                    }
                    else
                    {
                        // A page for a panel that is no longer eligible also counts as a change,
                        // so it gets removed below.
                        if (tabControl.TabPages.ContainsKey(panelFile.RealNamespaceName))
                        {
                            changesDetected = true;
                        }
                    }

                    // Sleep(0) gives up the rest of the thread's time slice on each pass, letting
                    // other ready threads run during long refreshes.
                    Thread.Sleep(0);
                }

                // The tab pages are rebuilt when anything changed, and also whenever no tab
                // qualifies, so stale pages are cleared even if no change was flagged.
                if (changesDetected || adjustedTabs.Count == 0)
                {
                    HideTabControl();

                    try
                    {
                        // The handlers are detached while pages are removed and added, so those
                        // selection changes do not trigger ReorderTabs or lazy loading.
                        // ReorderTabs attaches them again at the end.
                        tabControl.Deselecting -= new TabControlCancelEventHandler(tabControlDeselecting);
                        tabControl.SelectedIndexChanged -= new System.EventHandler(OnSelectedTabIndexChanged);

                        // The index only moves forward when a page is kept, because removing a
                        // page shifts the later pages down by one.
                        for (int i = 0; i < tabControl.TabPages.Count; )
                        {
                            var tab = tabControl.TabPages[i];

                            if (!adjustedTabs.ContainsKey(tab.Name))
                            {
                                tabControl.TabPages.Remove(tab);
                            }
                            else
                            {
                                ++i;
                            }

                            Thread.Sleep(0);
                        }

                        foreach (var panelFile in adjustedTabs.Values)
                        {
                            // The names are read again on each pass, because pages added earlier
                            // in this loop must count as present.
                            var tabPageNames = tabControl.TabPages.OfType<TabPage>().Select(tp => tp.Name);

                            if (!tabPageNames.Contains(panelFile.RealNamespaceName))
                            {
                                var tab = GetTabFromPanel(panelFile); 
                                
                                if (AlwaysLoadPanels)
                                {
                                    tab.ToolTipText = panelFile.RealNamespaceName;
                                }

                                tabControl.TabPages.Add(tab);
                            }

                            Thread.Sleep(0);
                        }

                        // Pages are sorted by their visible text. The selected page's position in
                        // that sorted list is saved before the collection is cleared, so the same
                        // page can be selected again afterwards.
                        var orderedTabs = tabControl.TabPages.OfType<TabPage>().OrderBy(p => p.Text).ToList();
                        var index = orderedTabs.IndexOf(tabControl.SelectedTab);

                        tabControl.TabPages.Clear();
                        tabControl.TabPages.AddRange(orderedTabs.ToArray());
                        tabControl.SelectedIndex = index;

                        ReorderTabs();
                    }
                    finally
                    {
                        UnhideTabControl();
                    }

                    // This runs after UnhideTabControl so the newly selected page is loaded and
                    // its help links are attached.
                    UpdateSelectedTab();
                }
                
                if (cachedNumberOfItemsFiltered != numberOfItemsFiltered ||
                    cachedTotalNumberOfFilterableItems != totalNumberOfFilterableItems || changesDetected)
                {
                    OnFilteredContentChanged();
                }

                // loadFailures is set by ReportLoadFailure during compiling or loading. It is
                // cleared here so the warning appears once per batch of failures, not once per
                // error.
                if (loadFailures)
                {
                    loadFailures = false;

                    MessageBox.Show(
                        this,
                        Properties.Resources.FailedToCollatePanels,
                        ApplicationInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? 
                        (MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign) : 0
                        );
                }
            }
        }

        /// <summary>
        /// Adds a menu item for each eligible, unfiltered dialog to parentMenu. Items with a
        /// category go under a submenu of that name. The menu's filter counts are updated, and
        /// OnFilteredContentChanged fires when they change.
        /// </summary>
        public void PopulateDialogMenu(ToolStripDropDownItem parentMenu)
        {
            int cachedNumberOfMenuItemsFiltered = numberOfMenuItemsFiltered;
            int cachedTotalNumberOfFilterableItems = totalNumberOfMenuFilterableItems;

            numberOfMenuItemsFiltered = 0;
            totalNumberOfMenuFilterableItems = 0;

            var connectedDevices = new Dictionary<string, PanelUseCases>();
            var connectedEquipment = new Dictionary<string, PanelUseCases>();

            GetConnectedDevicesAndEquipment(connectedDevices, connectedEquipment);

            foreach (var panelFile in this.dialogs)
            {
                // These are the same four eligibility checks that RefreshTabs applies to tabs.
                if (
                    (panelFile.TargetHosts & PanelTargets.Drumroll) == PanelTargets.Drumroll
                    && EvroRia.Settings.LicenseManager.GlobalInstance.AccessLevel >= panelFile.MinDynamicAccessLevel
                    && ApplicationInformation.IsPanelVisible(this.panelId, panelFile.PanelName, panelFile.MinProductAccessLevel)
                    && TestDevicePreconditions(panelFile, connectedDevices, connectedEquipment)
                    )
                {
                    if (TestFilterConditions(panelFile))
                    {
                        var item = new ToolStripMenuItem(panelFile.DisplayName);
                        item.Tag = panelFile;

                        if (AlwaysLoadPanels)
                        {
                            item.ToolTipText = panelFile.RealNamespaceName;
                        }

                        // The PanelFile travels in Tag, so dialogMenuItem_Click can open it
                        // without any lookup.
                        item.Click += new System.EventHandler(dialogMenuItem_Click);

                        if (!string.IsNullOrEmpty(panelFile.Category))
                        {
                            // The string indexer finds items by Name, so the category submenu is
                            // found again for later dialogs of the same category. Category names
                            // are matched as the indexer matches keys.
                            var categoryItem = parentMenu.DropDownItems[panelFile.Category] as ToolStripMenuItem;

                            if (categoryItem == null)
                            {
                                categoryItem = new ToolStripMenuItem(panelFile.Category);
                                categoryItem.Name = panelFile.Category;

                                // Put categories at the beginning...
                                parentMenu.DropDownItems.Insert(0, categoryItem);
                            }

                            categoryItem.DropDownItems.Add(item);
                        }
                        else
                        {
                            parentMenu.DropDownItems.Add(item);
                        }
                    }
                    else
                    {
                        // Only eligible dialogs count. A dialog that fails the eligibility checks
                        // is neither shown nor counted as filtered.
                        ++numberOfMenuItemsFiltered;
                    }

                    ++totalNumberOfMenuFilterableItems;
                }
            }

            // Every ToolStripMenuItem already under parentMenu, including categories and any items
            // added before this call, is collected in text order and passed to AddRange again.
            if (parentMenu.DropDownItems.Count > 1)
            {
                // Order the concatenation of filters and dialogs menu items by name...
                var allMenuItems = parentMenu.DropDownItems.OfType<ToolStripMenuItem>().OrderBy(x => x.Text).ToArray();

                parentMenu.DropDownItems.AddRange(allMenuItems);
            }

            if (numberOfMenuItemsFiltered != cachedNumberOfMenuItemsFiltered ||
                totalNumberOfMenuFilterableItems != cachedTotalNumberOfFilterableItems)
            {
                OnFilteredContentChanged();
            }
        }

        /// <summary>
        /// Opens the dialog stored in the clicked item's Tag. The dialog's result is discarded.
        /// </summary>
        private void dialogMenuItem_Click(object sender, System.EventArgs e)
        {
            var item = sender as ToolStripMenuItem;

            if (sender != null)
            {
                var panelFile = item.Tag as PanelFile;
                ShowDialog(panelFile, null);
            }
        }

        /// <summary>
        /// Shows a panel as a modal window owned by this control. The control's Tag carries the
        /// argument in and the result out, so a panel returns a value by setting its own Tag before
        /// closing.
        /// </summary>
        public object ShowDialog(PanelFile panelFile, object argument)
        {
            object result = null;

            Control control = CreateControl(panelFile);
            control.Tag = argument;

            using (Form window = new Form())
            {
                window.Font = SystemFonts.MessageBoxFont;
                window.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                window.AutoScaleMode = AutoScaleMode.Font;
                window.Controls.Add(control);
                // The client area is sized to the panel first, so the window's border and caption
                // size can be worked out as Size minus ClientSize.
                window.ClientSize = control.Size;

                if (control.MinimumSize.Width > 0 && control.MinimumSize.Height > 0)
                {
                    // A panel's minimum size applies to the client area, so the border is added to
                    // it. For example, a window of 316x250 with a 300x211 client area has 16x39 of
                    // border. A 200x100 panel minimum becomes a 216x139 window minimum.
                    window.MinimumSize = control.MinimumSize + (window.Size - window.ClientSize);
                }

                if (control.MaximumSize.Width > 0 && control.MaximumSize.Height > 0)
                {
                    window.MaximumSize = control.MaximumSize + (window.Size - window.ClientSize);
                }

                // A panel whose size equals both its minimum and maximum gets a fixed,
                // non-resizable border.
                if (control.Size == control.MinimumSize && control.Size == control.MaximumSize)
                {
                    window.FormBorderStyle = FormBorderStyle.FixedDialog;
                }

                window.Text = panelFile.DisplayName;
                window.MaximizeBox = false;
                window.MinimizeBox = false;
                window.ShowIcon = false;
                window.ShowInTaskbar = false;
                // The caption help button only has an effect through OnHelpButtonClicked. The
                // handler is detached again once the modal loop ends.
                window.HelpButton = true;
                window.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(OnHelpButtonClicked);
                window.StartPosition = FormStartPosition.CenterParent;
                control.Dock = DockStyle.Fill;
                control.Visible = true;

                // Mark sub-navigation for safety purposes:
                Common.UsageTracking.MarkNavigationLocation(panelFile.DisplayName);

                window.ShowDialog(this);
                window.HelpButtonClicked -= new System.ComponentModel.CancelEventHandler(OnHelpButtonClicked);
                // The Tag is read after the window closes but before the using block disposes the
                // window and the control inside it.
                result = control.Tag;
            }

            return result;
        }

        private void OnHelpButtonClicked(object sender, CancelEventArgs e)
        {
            // Cancelling stops Windows Forms from entering its default help mode, which turns the
            // cursor into a question mark. Help is shown directly instead.
            e.Cancel = true;

            Form window = sender as Form;

            if (window != null)
            {
                // Controls[0] is the panel control, because ShowDialog adds it as the window's
                // only control.
                Link link = LinkSupport.GetContextHelpLink(window.Controls[0]);

                if (!link.IsBroken)
                {
                    Link.ShowTarget(link);
                }
                else
                {
                    // When no link is available, the failure is logged with the window title and
                    // the user is told that help is not available.
                    Common.Status.StatusLog.Add(
                        new Common.Status.StatusMessage("Help could not be provided for '" + window.Text + "'",
                        Common.Status.StatusMessageType.Error, this)
                        );

                    Common.ControlHelpers.ShowMessageBox(window, Properties.Resources.MessageHelpIsNotAvailable,
                        MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                }
            }
        }

        /// <summary>
        /// Returns the first dialog whose display name matches name, ignoring case, and whose
        /// category matches too; a null category matches any category. The dialog must also pass
        /// the device preconditions, with forAdr passed through. No other eligibility check is
        /// applied, and null means nothing matched.
        /// </summary>
        public PanelFile GetDialog(string name, string category, bool forAdr)
        {
            PanelFile result = null;

            var connectedDevices = new Dictionary<string, PanelUseCases>();
            var connectedEquipment = new Dictionary<string, PanelUseCases>();

            GetConnectedDevicesAndEquipment(connectedDevices, connectedEquipment);

            foreach (var panelFile in this.dialogs)
            {
                if (string.Equals(name, panelFile.DisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    if (category == null || string.Equals(category, panelFile.Category, StringComparison.OrdinalIgnoreCase))
                    {
                        if (TestDevicePreconditions(panelFile, connectedDevices, connectedEquipment, forAdr))
                        {
                            result = panelFile;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Every compile or load problem goes to the status log at exception level. The shared flag
        /// makes the next RefreshTabs show a single warning.
        /// </summary>
        private void ReportLoadFailure(string message)
        {            
            loadFailures = true;
            Common.Status.StatusLog.Add(new Common.Status.StatusMessage(
                message, Common.Status.StatusMessageType.Exception, this));
        }

        /// <summary>
        /// ReorderTabs detaches this handler while it changes the selection itself, so it does not
        /// call itself in a loop.
        /// </summary>
        private void OnSelectedTabIndexChanged(object sender, EventArgs e)
        {
            ReorderTabs();
            UpdateSelectedTab();
        }

        private void tabControlDeselecting(object sender, TabControlCancelEventArgs e)
        {
            HideTabControl();
        }

        /// <summary>
        /// At most one UpdateManager exists at a time: a second Hide while one is active reuses it.
        /// UnhideTabControl disposes it and sets it back to null.
        /// </summary>
        private void HideTabControl()
        {
            // Get a new update manager, however we should only really proceed
            // if there is only one.

            if (updateManager == null)
            {
                updateManager = new Common.UpdateManager(tabControl, pictureBoxTabMod);
            }

            pictureBoxTabMod.Parent.Refresh();
        }

        private void UnhideTabControl()
        {
            // This can run when no manager exists, for example from ReorderTabs. Only the refresh
            // of the tab control's parent happens then.
            if (updateManager != null)
            {
                updateManager.Dispose();
                updateManager = null;
            }

            // Make sure we're reset...

            tabControl.Parent.Refresh();
        }

        /// <summary>
        /// Every page is selected once in order, then the original index is restored. Both handlers
        /// are detached first, so these selections do not trigger lazy loading or recursion.
        /// </summary>
        private void ReorderTabs()
        {
            // This is probably not the best idea to simulate the switching of tabs,
            // but it works, so I'll accept it for now...

            try
            {
                tabControl.SelectedIndexChanged -= new System.EventHandler(OnSelectedTabIndexChanged);
                tabControl.Deselecting -= new TabControlCancelEventHandler(tabControlDeselecting);

                int tabIndex = tabControl.SelectedIndex;

                foreach (TabPage tab in tabControl.TabPages)
                {
                    tabControl.SelectedTab = tab;
                }

                tabControl.SelectedIndex = tabIndex;
            }
            finally
            {
                UnhideTabControl();
            }

            // The handlers are attached again after the finally block. Because RefreshTabs and
            // ReorderTabs both remove them with -= first, each handler stays attached only once.
            tabControl.Deselecting += new TabControlCancelEventHandler(tabControlDeselecting);
            tabControl.SelectedIndexChanged += new System.EventHandler(OnSelectedTabIndexChanged);
        }

        private void EnsureTabPageLoaded(TabPage tabPage)
        {
            // A page whose Tag is null is already loaded, or has already failed. Clearing Tag
            // before creating the control means a page is attempted only once.
            if (tabPage != null && tabPage.Tag != null)
            {
                PanelFile panelFile = tabPage.Tag as PanelFile;
                tabPage.Tag = null;

                // Repaint...
                tabPage.Update();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                try
                {
                    Control control = CreateControl(panelFile);
                    control.Dock = DockStyle.Fill;
                    // The panel is added before index 0 is removed. Index 0 is still the loading
                    // label at that point, so the panel becomes the page's only control.
                    tabPage.Controls.Add(control);
                    tabPage.Controls.RemoveAt(0);
                }
                catch (TargetInvocationException e)
                {
                    Common.Status.StatusLog.Add(new Common.Status.StatusMessage(e.InnerException.ToString(),
                        Common.Status.StatusMessageType.Exception, this));
                    // After a failure the loading label stays in place and shows the failure text,
                    // and the inner exception is logged.
                    tabPage.Controls[0].Text = Properties.Resources.MessagePanelFailedToLoad;
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                
            }
        }

        /// <summary>
        /// Records the selected page in view history and usage tracking, loads it if needed, and
        /// builds a new help chain from the page's first control. Then it refreshes the context
        /// links.
        /// </summary>
        private void UpdateSelectedTab()
        {
            TabPage tabPage = tabControl.SelectedTab;

            if (tabPage != null)
            {
                Common.ViewHistory.GlobalInstance.Add(panelId, tabPage.Name, tabPage.Text);

                Common.UsageTracking.MarkNavigationLocation(tabPage.Text);
            }

            EnsureTabPageLoaded(tabPage);
            MarkShownInstruments();

            // The old help source is unsubscribed before being replaced, so its change events stop
            // calling OnContextLinkChanged.
            LinkSupport.UnsubscribeChanges(helpSource, new EventHandler(OnContextLinkChanged));

            if (tabControl.SelectedTab != null && tabControl.SelectedTab.Controls.Count > 0)
            {
                // The help chain starts from the page's first control: the panel once loaded, or
                // the loading label if loading failed. defaultContextLink is used when that
                // control provides no link.
                helpSource = new ContextHelpChain(tabControl.SelectedTab.Controls[0], defaultContextLink);
            }
            else
            {
                helpSource = null;
            }

            LinkSupport.SubscribeChanges(helpSource, new EventHandler(OnContextLinkChanged));

            UpdateContextLink();
        }

        private void OnContextLinkChanged(object sender, EventArgs e)
        {
            UpdateContextLink();
        }

        /// <summary>
        /// With no help source, the default link and an empty alternate link are shown. Otherwise
        /// both links come from the current chain.
        /// </summary>
        private void UpdateContextLink()
        {
            if (helpSource == null)
            {
                SetLink(defaultContextLink);
                SetAlternateLink(new Link());
            }
            else
            {
                SetLink(helpSource.ContextLink);
                SetAlternateLink(helpSource.AlternateContextLink);
            }
        }
    }
}
