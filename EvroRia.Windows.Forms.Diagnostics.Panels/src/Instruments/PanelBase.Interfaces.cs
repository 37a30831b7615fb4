using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Linq;
using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Extensions;
using EvroRia.Settings;
using EvroRia.Interfaces;
using EvroRia.Help;
using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
   /// <summary>
   /// A base class for a panel which can be hooked up to a UI menu POD file.
   /// </summary>
   public partial class PanelBase : ContextHelpControl, ISupportActivation, ISearchable, ISupportEdit, IProvideHtml, IRefreshable, IFilterable
   {
      #region Member Data

      private static readonly Command exportPanelInfoCommand = new ExportPanelInformationCommand();
      private static readonly Command exportPanelQualifiersCommand = new ExportPanelQualifiersCommand();
      private static readonly Command validatePanelQualifiersCommand = new ValidateQualifiersCommand();
      private static readonly Command exportPanelLogicCommand = new ExportPanelLogicCommand();
      /// <summary>
      /// Registry shared by all panels and read by the export commands. A panel's tabs and dialogs
      /// are exported only if the panel is in this map.
      /// </summary>
      private static Dictionary<PanelIdentifier, PanelBase> panelsMap = new Dictionary<PanelIdentifier, PanelBase>();
      /// <summary>
      /// Returns true if any active channel whose ECU name matches exposes the named item of the
      /// qualifier's type. All channels are scanned, and with no active channels the result is
      /// false.
      /// </summary>
      private static bool IsQualifierAvailable(Qualifier qualifier)
      {
         bool available = false;
         foreach (SapiLayer1.Channel channel in SapiManager.GlobalInstance.AllActiveChannels)
         {
            if (qualifier.Ecu.Equals(channel.Ecu.Name))
            {
               switch (qualifier.Type)
               {
                  case QualifierTypes.ServiceRoutine:
                     if (channel.Services[qualifier.Name] != null)
                        available = true;
                     break;

                  case QualifierTypes.Instrument:
                     if (channel.Instruments[qualifier.Name] != null)
                        available = true;
                     break;

                  case QualifierTypes.Parameter:
                     if (channel.Parameters[qualifier.Name] != null)
                        available = true;
                     break;

                  case QualifierTypes.EcuInformation:
                     if (channel.EcuInfos[qualifier.Name] != null)
                        available = true;
                     break;

                  // Only reached when a channel's ECU matches, so an unsupported type such as FaultCode
                  // throws only when that ECU is connected. Otherwise it quietly yields false.
                  default:
                     throw new ArgumentOutOfRangeException("qualifier", "Qualifier type not supported");
               }
            }
         }

         return available;
      }
      private bool TestDevicePreconditions(PanelFile tab, Dictionary<String, PanelUseCases> devices, Dictionary<String, PanelUseCases> equipment)
      {
         return (TestDevicePreconditions(tab, devices, equipment, false));
      }
      /// <summary>
      /// forAdr skips the AlwaysLoadPanels shortcut, so the real conditions are always tested for
      /// that case. The checks run in order: device and equipment availability, then every required
      /// qualifier, then no prohibited qualifier, then the fault condition. The first failure
      /// returns false. Empty qualifier lists pass.
      /// </summary>
      private bool TestDevicePreconditions(PanelFile tab, Dictionary<String, PanelUseCases> devices, Dictionary<String, PanelUseCases> equipment, bool forAdr)
      {
         if ((false == forAdr) && (true == this.AlwaysLoadPanels))
         {
            return (true);
         }

         if (tab.IsAvailable(devices, equipment))
         {
            foreach (Qualifier qualifier in tab.RequiredQualifiers)
            {
               if (false == IsQualifierAvailable(qualifier))
               {
                  return (false);
               }
            }

            foreach (Qualifier qualifier in tab.ProhibitedQualifiers)
            {
               if (IsQualifierAvailable(qualifier))
               {
                  return (false);
               }
            }

            if (false == tab.RequiredFaultCondition.Match(SapiManager.GlobalInstance.AllActiveChannels))
            {
               return (false);
            }

            return (true);
         }

         return (false);
      }
      /// <summary>
      /// True if at least one of the tab's filter types is switched on under the "Filters" settings
      /// section. A setting that was never stored counts as on. A tab with no filter types yields
      /// false.
      /// </summary>
      private static bool TestFilterConditions(PanelFile tab)
      {
         return (tab.Filters.GetFilterTypeCollection().Any((FilterTypes filter) => SettingsManager.GlobalInstance.GetValue((filter).ToString(), "Filters", true)));
      }
      private bool TabPageSearch(TabPage tabPage, String searchText, bool caseSensitive, FindMode direction)
      {
         bool moreToSearch = false;

         if (tabPage != null)
         {
            // The window handle must be created in order to execute
            // the necessary Invoke calls. We may be setting focus to a tab for
            // the first time.
            this.EnsureTabPageLoaded(tabPage);

            // Only the first control on the tab is searched. A tab whose first control isn't
            // ISearchable never matches.
            ISearchable control = tabPage.Controls[0] as ISearchable;

            if (control != null && control.Search(searchText, caseSensitive, direction))
            {
               moreToSearch = true;
            }
         }

         return (moreToSearch);
      }
      #endregion


      #region ISearchable Members
      public bool Search(string searchText, bool caseSensitive, FindMode direction)
      {
         // Search the current tab first
         if (this.TabPageSearch(this.tabControl.SelectedTab, searchText, caseSensitive, direction))
         {
            return true;
         }

         // After the current tab, the other tabs are searched in a wrap-around order that never
         // revisits it. Example with 5 tabs and index 2 selected: forward searches 3, 4, 0, 1 and
         // backward searches 1, 0, 4, 3. With no selected tab, IndexOf gives -1, so forward covers
         // all tabs in order and backward covers all tabs in reverse.
         IEnumerable<TabPage> sourceTabs = tabControl.TabPages.OfType<TabPage>();
         IEnumerable<TabPage> tabPagesToSearch;

         // Next search all of the other tabs.
         int currentIndex = this.tabControl.TabPages.IndexOf(this.tabControl.SelectedTab);
         if (direction == FindMode.Next)
         {
            tabPagesToSearch = sourceTabs.Skip(currentIndex + 1).Concat(sourceTabs.Take(currentIndex));
         }
         else
         {
            tabPagesToSearch = sourceTabs.Take(currentIndex)
                                         .Reverse()
                                         .Concat(sourceTabs.Skip(currentIndex + 1).Reverse());
         }

         foreach (TabPage tabPage in tabPagesToSearch)
         {
            if (this.TabPageSearch(tabPage, searchText, caseSensitive, direction))
            {
               // Moves the selection to the tab that holds the match, so the next search starts
               // from there.
               this.tabControl.SelectedTab = tabPage;
               return true;
            }
         }

         return false;
      }
      #endregion


      #region ISupportSearch Members

      public bool CanSearch
      {
         get
         {
            return this.tabControl.TabPages.OfType<TabPage>().Any();
         }
      }
      #endregion

      #region ISupportEdit Members
      /// <summary>
      /// Gets a value indicating whether the Undo operation is supported and should 
      /// be available to the user.
      /// </summary>
      /// <value><c>true</c> if the Undo operation is currently supported; otherwise,<c>false</c>.</value>
      public bool CanUndo
      {
         get
         {
            // Update our edit support helper to point the current
            // control in focus.
            editSupport.SetTarget(ActiveControl);
            return editSupport.CanUndo;
         }
      }

      /// <summary>
      /// Performs the undo operation.
      /// </summary>
      public void Undo()
      {
         // Update our edit support helper to point the current
         // control in focus.
         editSupport.SetTarget(ActiveControl);
         editSupport.Undo();
      }

      /// <summary>
      /// Gets a value indicating whether the Copy operation is supported and should 
      /// be available to the user.
      /// </summary>
      /// <value><c>true</c> if the Copy operation is currently supported; otherwise,<c>false</c>.</value>
      public bool CanCopy
      {
         get
         {
            // Update our edit support helper to point the current
            // control in focus.
            editSupport.SetTarget(ActiveControl);
            return editSupport.CanCopy;
         }
      }

      /// <summary>
      /// Performs the copy operation.
      /// </summary>
      public void Copy()
      {
         // Update our edit support helper to point the current
         // control in focus.
         editSupport.SetTarget(ActiveControl);
         editSupport.Copy();
      }

      /// <summary>
      /// Gets a value indicating whether the Delete operation is supported and should 
      /// be available to the user.
      /// </summary>
      /// <value><c>true</c> if the Delete operation is currently supported; otherwise,<c>false</c>.</value>
      public bool CanDelete
      {
         get
         {
            // Update our edit support helper to point the current
            // control in focus.
            editSupport.SetTarget(ActiveControl);
            return editSupport.CanDelete;
         }
      }

      /// <summary>
      /// Gets a value indicating whether the Paste operation is supported and should 
      /// be available to the user.
      /// </summary>
      /// <value><c>true</c> if the Paste operation is currently supported; otherwise,<c>false</c>.</value>
      public bool CanPaste
      {
         get
         {
            // Update our edit support helper to point the current
            // control in focus.
            editSupport.SetTarget(ActiveControl);
            return editSupport.CanPaste;
         }
      }

      /// <summary>
      /// Performs the cut operation.
      /// </summary>
      public void Cut()
      {
         // Update our edit support helper to point the current
         // control in focus.
         editSupport.SetTarget(ActiveControl);
         editSupport.Cut();
      }

      /// <summary>
      /// Gets a value indicating whether the Select All operation is supported and should 
      /// be available to the user.
      /// </summary>
      /// <value><c>true</c> if the Select All operation is currently supported; otherwise,<c>false</c>.</value>
      public bool CanSelectAll
      {
         get
         {
            // Update our edit support helper to point the current
            // control in focus.
            editSupport.SetTarget(ActiveControl);
            return editSupport.CanSelectAll;
         }
      }

      /// <summary>
      /// Performs the delete operation.
      /// </summary>
      public void Delete()
      {
         // Update our edit support helper to point the current
         // control in focus.
         editSupport.SetTarget(ActiveControl);
         editSupport.Delete();
      }

      /// <summary>
      /// Gets a value indicating whether the Cut operation is supported and should 
      /// be available to the user.
      /// </summary>
      /// <value><c>true</c> if the Cut operation is currently supported; otherwise,<c>false</c>.</value>
      public bool CanCut
      {
         get
         {
            // Update our edit support helper to point the current
            // control in focus.
            editSupport.SetTarget(ActiveControl);
            return editSupport.CanCut;
         }
      }

      /// <summary>
      /// Performs the paste operation.
      /// </summary>
      public void Paste()
      {
         // Update our edit support helper to point the current
         // control in focus.
         editSupport.SetTarget(ActiveControl);
         editSupport.Paste();
      }

      /// <summary>
      /// Performs the select all operation.
      /// </summary>
      public void SelectAll()
      {
         // Update our edit support helper to point the current
         // control in focus.
         editSupport.SetTarget(ActiveControl);
         editSupport.SelectAll();
      }
      #endregion

      #region IProvideHtml Members
      /// <summary>
      /// Gets a value indicating whether this instance can provide its content in the HTML format.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance can provide its content in HTML format; otherwise, <c>false</c>.
      /// </value>
      public bool CanProvideHtml
      {
         get
         {
            // Checks Controls.Count first, so Controls[0] is never read on an empty tab.
            return (this.tabControl.SelectedTab != null) &&
                   (this.tabControl.SelectedTab.Controls.Count > 0) &&
                   (PrintHelper.CanProvideHtml(this.tabControl.SelectedTab.Controls[0]));
         }
      }

      /// <summary>
      /// Converts the content of the class to its HTML equivelant representation.
      /// </summary>
      /// <returns>
      /// String containing the contents of the element this instance represents as HTML.
      /// </returns>
      public String ToHtml()
      {
         if ((this.tabControl.SelectedTab != null) &&
             (this.tabControl.SelectedTab.Controls.Count > 0))
         {
            return (PrintHelper.ToHtml(this.tabControl.SelectedTab.Controls[0]));
         }

         return (String.Empty);
      }

      /// <summary>
      /// Gets a style sheet from the Image Service to display images in the printed panel.
      /// </summary>
      /// <returns>
      /// String containing the contents for our stylesheet.
      /// </returns>
      public String StyleSheet
      {
         get
         {
            if ((this.tabControl.SelectedTab != null) &&
                (this.tabControl.SelectedTab.Controls.Count > 0))
            {
               return (PrintHelper.StyleSheet(this.tabControl.SelectedTab.Controls[0]));
            }

            return (String.Empty);
         }
      }
      #endregion

      #region ISupportActivation Members
      public bool Active
      {
         get { return active; }
      }

      /// <summary>
      /// Repeated calls while already active do nothing. The refresh and the history and usage
      /// entries happen only on the change from inactive to active, so they are not duplicated.
      /// </summary>
      public void Activate()
      {
         if (!active)
         {
            this.active = true;

            // Only refresh data if necessary since we may be loaded prior to the
            // channels being active (ADR)
            this.InvokeTabRefreshAsRequired();

            TabPage selectedTab = this.tabControl.TabPages.Count > 0 ? this.tabControl.SelectedTab : null;
            if (null != selectedTab)
            {
               ViewHistory.GlobalInstance.Add(this.panelId, selectedTab.Name, selectedTab.Text);
               UsageTracking.MarkNavigationLocation(selectedTab.Text);
            }
         }
      }

      /// <summary>
      /// After this the panel is always inactive, so the result is always true.
      /// </summary>
      public bool Deactivate()
      {
         if (this.active)
         {
            this.active = false;
         }

         return !this.active;
      }

      /// <summary>
      /// The key is a tab's Name, not its caption text. The ContainsKey test keeps the selection
      /// unchanged when no such tab exists.
      /// </summary>
      public bool SelectLocation(string namespaceLocation)
      {
         if (this.tabControl.TabPages.ContainsKey(namespaceLocation))
         {
            this.tabControl.SelectedTab = this.tabControl.TabPages[namespaceLocation];
            return true;
         }

         return false;
      }
      #endregion

      #region IRefreshable Members
      public bool CanRefreshView
      {
         get
         {
            // Find the current tab and cast it to something that can be refreshed.
            if ((this.tabControl.SelectedTab != null) &&
                (this.tabControl.SelectedTab.Controls.Count > 0))
            {
               IRefreshable container = tabControl.SelectedTab.Controls[0] as IRefreshable;
               return (container != null) && container.CanRefreshView;
            }

            return false;
         }
      }

      public void RefreshView()
      {
         // Find the current tab and cast it to something that can be refreshed.
         if ((this.tabControl.SelectedTab != null) &&
             (this.tabControl.SelectedTab.Controls.Count > 0))
         {
            IRefreshable container = tabControl.SelectedTab.Controls[0] as IRefreshable;
            if (container != null)
            {
               container.RefreshView();
            }
         }
      }
      #endregion

      #region IFilterable Members

      public IEnumerable<FilterTypes> Filters
      {
         get { return panelFilters; }
      }
      public int NumberOfItemsFiltered
      {
         get { return numberOfItemsFiltered; }
      }
      public int TotalNumberOfFilterableItems
      {
         get { return totalNumberOfFilterableItems; }
      }
      /// <summary>
      /// Lock-free add and remove. The delegate is rebuilt from a snapshot and swapped in only if
      /// filteredContentChanged still equals that snapshot. If another thread changed it in between, the loop retries
      /// with the newer value, so no concurrent subscription is lost.
      /// </summary>
      private EventHandler filteredContentChanged;

      public event EventHandler FilteredContentChanged
      {
         add
         {
            System.EventHandler current = filteredContentChanged;
            System.EventHandler previous;
            do
            {
               previous = current;
               EventHandler newNotification = (EventHandler)Delegate.Combine(previous, value);
               current = System.Threading.Interlocked.CompareExchange(ref filteredContentChanged, newNotification, previous);
            } 
            while (current != previous);
         }
         remove
         {
            System.EventHandler current = filteredContentChanged;
            System.EventHandler previous;
            do
            {
               previous = current;
               EventHandler newNotification = (EventHandler)Delegate.Remove(previous, value);
               current = System.Threading.Interlocked.CompareExchange(ref filteredContentChanged, newNotification, previous);
            } 
            while (current != previous);
         }
      }

      private void OnFilteredContentChanged()
      {
         if (filteredContentChanged != null)
         {
            filteredContentChanged(this, new EventArgs());
         }
      }

      public int NumberOfMenuItemsFiltered
      {
         get { return numberOfMenuItemsFiltered; }
      }

      public int TotalNumberOfMenuFilterableItems
      {
         get { return totalNumberOfMenuFilterableItems; }
      }
      #endregion
      #region ExportPanelLogicCommand class
      sealed class ExportPanelLogicCommand : Command
      {
         public ExportPanelLogicCommand()
            : base(Resources.CommandNameExportPanelLogic, () => ExportPanelLogic(), () => CanExportPanelLogic())
         {
         }

         /// <summary>
         /// Enabled only when the application allows it and at least one registered panel has a tab
         /// or dialog to export.
         /// </summary>
         static bool CanExportPanelLogic()
         {
            if (ApplicationInformation.CanExportPanelLogic)
            {
               // Union removes files that appear in both tabs and dialogs, so each is counted
               // once.
               return panelsMap.Values.SelectMany(panel => panel.tabs.Union(panel.dialogs), (panel, panelFile) => panelFile).Any();
            }

            return false;
         }
         static void ExportPanelLogic()
         {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
               fbd.Description = Resources.DialogTitleSelectExportDestination;
               fbd.ShowNewFolderButton = true;

               if (fbd.ShowDialog() == DialogResult.OK)
               {
                  // The chosen folder is passed as the worker argument, and the export runs in
                  // DoWorkAction on the background worker.
                  LongOperationForm progress = new LongOperationForm(Resources.CommandNameExportPanelLogic, DoWorkAction, fbd.SelectedPath, true);
                  progress.ShowDialog();
               }
            }
         }
         static void DoWorkAction(BackgroundWorker worker, DoWorkEventArgs args)
         {
            string folderName = args.Argument.ToString();

            // Calculate total operations
            worker.ReportProgress(0, Resources.Message_SearchingForPanelsAndExtensions);
            // This query is lazy. The Count below and the extension loop each enumerate it, so
            // ExtensionLoader.Create runs for every path on each pass.
            IEnumerable<ExtensionLoader> existingExtensionLoaders = ExtensionLibrary.ExtensionPaths.Select(path => ExtensionLoader.Create(path));
            // The total is the number of panel files (tabs and dialogs, duplicates removed) plus
            // the number of extensions. When it is zero neither loop body runs, so the percentage
            // division never divides by zero.
            int totalExportCount = panelsMap.Values.SelectMany(panel => panel.tabs.Union(panel.dialogs), (panel, panelFile) => panelFile).Count()
                                   + existingExtensionLoaders.Count();
            int completedOperations = 0;

            // Panel Logic
            foreach (PanelIdentifier panelId in panelsMap.Keys)
            {
               // One subfolder per panel id. CreateDirectory does nothing if the folder already
               // exists.
               String panelDirectory = Path.Combine(folderName, panelId.ToString());
               Directory.CreateDirectory(panelDirectory);

               foreach (PanelFile panelFile in panelsMap[panelId].tabs.Union(panelsMap[panelId].dialogs))
               {
                  // Cancellation is checked before each file. Files already written are kept, and
                  // the completion message is not reported.
                  if (worker.CancellationPending)
                  {
                     worker.ReportProgress(100, Resources.Status_Cancelled);
                     return;
                  }
                  // Integer percentage of work done before this file. Example: 3 of 12 done gives
                  // 25.
                  worker.ReportProgress(completedOperations * 100 / totalExportCount, String.Format(CultureInfo.CurrentUICulture, Resources.Status_Format_ExtractingLogic, PanelElement, panelFile.PanelName));
                  // The suffix is appended rather than set as an extension, so dots in the panel
                  // name survive. Example: "Engine.Brake" becomes "Engine.Brake.panel.txt".
                  panelFile.Export(String.Format(CultureInfo.InvariantCulture, "{0}{1}", Path.Combine(panelDirectory, panelFile.PanelName), ".panel.txt"));
                  completedOperations = completedOperations + 1;
               }
            }

            // Extensions
            {
               // All extensions go into one shared "extensions" folder beside the panel folders.
               String extensionDirectory = Path.Combine(folderName, "extensions");
               Directory.CreateDirectory(extensionDirectory);

               foreach (ExtensionLoader loader in existingExtensionLoaders)
               {
                  if (worker.CancellationPending)
                  {
                     worker.ReportProgress(100, Resources.Status_Cancelled);
                     return;
                  }

                  worker.ReportProgress(completedOperations * 100 / totalExportCount, String.Format(CultureInfo.CurrentUICulture, Resources.Status_Format_ExtractingLogic, "extension", loader.Name));            
                  // false overwrites any existing file with the same name instead of appending.
                  using (StreamWriter writer = new StreamWriter(String.Format(CultureInfo.InvariantCulture, "{0}{1}", Path.Combine(extensionDirectory, loader.Name), ".extension.txt"), false))
                  {
                     writer.Write(loader.Source);
                  }
                  completedOperations = completedOperations + 1;
               }

               // Reached only when neither loop was cancelled.
               worker.ReportProgress(100, Resources.Status_CompletedPanelLogicExtract);
            }
         }
      }
      #endregion
      #region ExportPanelQualifiersCommand class
      sealed partial class ExportPanelQualifiersCommand : Command
      {
         public ExportPanelQualifiersCommand()
            : base(Resources.CommandNameExportPanelQualifiers, () => ExportPanelQualifiers(), () => CanExportPanelQualifiers())
         {
         }

         /// <summary>
         /// Always enabled, unlike the panel logic export.
         /// </summary>
         static bool CanExportPanelQualifiers()
         {
            return true;
         }
         /// <summary>
         /// Virtual qualifiers are replaced by their mapped targets, which are not mapped again;
         /// other non-DTC qualifiers pass through unchanged.
         /// A DTC qualifier expands, for every ECU that
         /// defines it, into the DTC instrument followed by one qualifier per instrument parameter.
         /// ECUs without it are skipped, and a DTC that no ECU defines yields nothing.
         /// </summary>
         static IEnumerable<Qualifier> MapQualifier(Qualifier qualifier)
         {
            if (string.Equals(qualifier.Ecu, "virtual", StringComparison.OrdinalIgnoreCase))
            {
               foreach (var mapped in MappingsManager.GlobalInstance.GetTargets(qualifier))
               {
                  yield return mapped;
               }
            }
            else if (qualifier.Type != QualifierTypes.FaultCode)
            {
               yield return qualifier;
            }
            else
            {
               foreach (SapiLayer1.Ecu ecu in SapiManager.GlobalInstance.EcuManager.GetEcuCollection())
               {
                  SapiLayer1.Instrument dtcInstrument = ecu.GetDtcInstrument(qualifier.Name, qualifier.Qualifiers);

                  if (dtcInstrument != null)
                  {
                     // Add the DTC quailifer, as well as any qualifiers that are defined for it
                     yield return new Qualifier(dtcInstrument);

                     foreach (var q in dtcInstrument.Parameters)
                     {
                        yield return new Qualifier(q);
                     }
                  }
               }
            }
         }
         public static void ExportPanelQualifiers()
         {
            using (SaveFileDialog saveDlg = new SaveFileDialog())
            {
               saveDlg.DefaultExt = ".csv";
               saveDlg.FileName = @"PanelQualifiers.csv";
               saveDlg.Filter = Resources.CSVFileFilter;
               saveDlg.AddExtension = true;
               saveDlg.SupportMultiDottedExtensions = true;
               saveDlg.Title = Resources.DialogTitleSelectExportDestination;
               saveDlg.ValidateNames = true;
               saveDlg.AutoUpgradeEnabled = true;
               // Asks before replacing an existing CSV, since the worker is given just the file
               // path.
               saveDlg.OverwritePrompt = true;

               if (saveDlg.ShowDialog() == DialogResult.OK)
               {
                  // The chosen file path is passed as the worker argument.
                  LongOperationForm progress = new LongOperationForm(Resources.CommandNameExportPanelQualifiers, DoWorkAction, saveDlg.FileName, false);
                  progress.ShowDialog();
               }
            }
         }
      }
      #endregion
   }
}
