/*
 * Shows the fault codes of the connected diagnostic channels as a grouped tree in a list view.
 * Each channel with faults gets a bold ECU header row, one row per current or pending fault sits
 * beneath it, and environment data, UDS code and freeze-frame rows sit below each fault. The
 * control follows the SapiManager's active-channel collection from OnLoad onward and re-reads it
 * whenever that collection changes. Each added channel hooks fault, snapshot and
 * communications-state events that rebuild or patch its rows. UpdateFaultCodes rebuilds a
 * channel's whole subtree, while UpdateTroubleshooting only rewrites the image and documentation
 * text of rows already present. The same tree is rendered to HTML for printing, searched through
 * the list view, and exposes clear, copy and selection operations to the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms;
using Properties = EvroRia.Common.Properties;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// Implements the search, HTML and edit interfaces so a host can drive find, print and copy
    /// commands on the fault tree. Of the edit members, only copy has behavior; the others report
    /// false and do nothing.
    /// </summary>
    public class FaultList : UserControl, ISearchable, IProvideHtml, ISupportEdit
    {
        /// <summary>
        /// Positions in imageList. The constructor adds the images in the same order as these
        /// numeric values, so casting a member to int gives its image. GetItemTroubleshootingType
        /// casts a row's StateImageIndex back to this enum, so the order matters. NoImage is never
        /// added and lies outside the list.
        /// </summary>
        private enum ImageIndex
        {
            NoImage   = -1,
            Group     = 0,
            Dynamic   = 1,
            Static    = 2,
            None      = 3,
            Unknown   = 4
        }

        /// <summary>
        /// Redirected to the currently active child control on every CanCopy and Copy call.
        /// </summary>
        private EditSupportHelper editSupport = new EditSupportHelper();

        /// <summary>
        /// Level-one groups with at least this many children, or with any grandchildren, get a page
        /// break after their table in the HTML output.
        /// </summary>
        private readonly int pageBreakThreshold = 2;
        private IContainer components;
        private ListViewEx listFaults;
        private ColumnHeader descriptionColumn;
        private ColumnHeader numberColumn;
        private ColumnHeader modeColumn;
        private ColumnHeader statusColumn;
        private ColumnHeader documentationColumn;
        private ImageList imageList;

        public FaultList()
        {
            // Both global subscriptions made here are removed again in Dispose. Without that, the
            // manager would keep calling this control after it closes.
            SapiManager.GlobalInstance.ActiveChannelsChanged += GlobalInstanceActiveChannelsChanged;

            InitializeComponent();

            // Added in ImageIndex order so that the image at position n is the one whose enum
            // value is n; the keys are the enum names.
            imageList.Images.Add(ImageIndex.Group.ToString(), FaultListIcons.Group);
            imageList.Images.Add(ImageIndex.Dynamic.ToString(), FaultListIcons.Dynamic);
            imageList.Images.Add(ImageIndex.Static.ToString(), FaultListIcons.Static);
            imageList.Images.Add(ImageIndex.None.ToString(), FaultListIcons.None);
            imageList.Images.Add(ImageIndex.Unknown.ToString(), FaultListIcons.Unknown);

            SapiManager.GlobalInstance.EquipmentTypeChanged += GlobalInstance_EquipmentTypeChanged;
        }

        /// <summary>
        /// Re-evaluates troubleshooting only for channels whose ECU category matches the changed
        /// equipment type. Before OnLoad, activeChannels is null and nothing happens.
        /// </summary>
        private void GlobalInstance_EquipmentTypeChanged(object sender, EquipmentTypeChangedEventArgs e)
        {
            if (activeChannels != null)
            {
                foreach (var channel in activeChannels.Where(c => c.Ecu.EquipmentCategory() == e.Category))
                {
                    UpdateTroubleshooting(channel);
                }
            }
        }

        /// <summary>
        /// Unhooks every subscription this control made on the global manager, on the channel
        /// collection and on each channel, and removes each channel's rows before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // A closed list no longer follows the connections.
                SapiManager.GlobalInstance.ActiveChannelsChanged -= GlobalInstanceActiveChannelsChanged;
                SapiManager.GlobalInstance.EquipmentTypeChanged -= GlobalInstance_EquipmentTypeChanged;
                if (activeChannels != null)
                {
                    activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                    activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                    foreach (Channel channel in activeChannels)
                    {
                        RemoveChannel(channel);
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the list view, its five columns and the state image list. Column texts and layout
        /// come from the resource file; OnLoad recomputes the column widths.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FaultList));
            imageList = new ImageList(components);
            listFaults = new ListViewEx();
            descriptionColumn = new ColumnHeader();
            numberColumn = new ColumnHeader();
            modeColumn = new ColumnHeader();
            statusColumn = new ColumnHeader();
            documentationColumn = new ColumnHeader();
            SuspendLayout();

            // imageList
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources(imageList, "imageList");
            imageList.TransparentColor = System.Drawing.Color.Transparent;

            // listFaults
            listFaults.Columns.AddRange(new ColumnHeader[] {
                descriptionColumn,
                numberColumn,
                modeColumn,
                statusColumn,
                documentationColumn });
            resources.ApplyResources(listFaults, "listFaults");
            listFaults.EditableColumn = -1;
            listFaults.GridLines = true;
            listFaults.Name = "listFaults";
            listFaults.ShowStateImages = ImageBehavior.ShowWhenValidOnly;
            listFaults.StateImageList = imageList;
            listFaults.UseCompatibleStateImageBehavior = false;
            listFaults.SelectedIndexChanged += listFaults_SelectedIndexChanged;

            // descriptionColumn
            resources.ApplyResources(descriptionColumn, "descriptionColumn");

            // numberColumn
            resources.ApplyResources(numberColumn, "numberColumn");

            // modeColumn
            resources.ApplyResources(modeColumn, "modeColumn");

            // statusColumn
            resources.ApplyResources(statusColumn, "statusColumn");

            // documentationColumn
            resources.ApplyResources(documentationColumn, "documentationColumn");

            // FaultList
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(listFaults);
            Name = "FaultList";
            ResumeLayout(false);
        }

        /// <summary>
        /// Formats an ECU header row: bold, with a control-colored background, the Group state
        /// image, and red text only when error is set. AddEcuItem always passes false.
        /// </summary>
        private static void SetECUStyle(ListViewExGroupItem item, bool error)
        {
            // Builds a new bold font from the item's current family and size.
            item.Font = new Font(item.Font.FontFamily, item.Font.Size, FontStyle.Bold);
            item.BackColor = SystemColors.Control;
            item.StateImageIndex = (int)ImageIndex.Group;
            if (error)
            {
                item.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                item.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Scans the list's items linearly and compares each Tag by reference, returning the first
        /// match or null. Header rows carry channels and fault rows carry fault codes, so the same
        /// helper finds both.
        /// </summary>
        private ListViewExGroupItem FindItemByTag(object itemSought)
        {
            ListViewExGroupItem result = null;
            foreach (ListViewExGroupItem item in listFaults.Items)
            {
                if (item.Tag == itemSought)
                {
                    result = item;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Raised by the channel collection when a connection attempt finishes. Only a successful
        /// connect of a Channel adds it, and events that arrive after disposal are ignored.
        /// </summary>
        private void OnConnectCompleteEvent(object sender, ResultEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            Channel channel = sender as Channel;
            if (channel != null && e.Succeeded)
            {
                AddChannel(channel);
            }
        }

        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            RemoveChannel(sender as Channel);
        }

        /// <summary>
        /// Redraws the changed channel's rows. For a non-roll-call channel, it also redraws its
        /// related channels, because a roll-call channel's rows leave out faults that a related
        /// channel reports.
        /// </summary>
        private void OnFaultCodeCollectionUpdateEvent(object sender, ResultEventArgs e)
        {
            FaultCodeCollection faultCodes = sender as FaultCodeCollection;
            UpdateFaultCodes(faultCodes.Channel);

            if (!faultCodes.Channel.IsRollCall)
            {
                foreach (Channel related in faultCodes.Channel.RelatedChannels)
                {
                    UpdateFaultCodes(related);
                }
            }
        }

        /// <summary>
        /// Widths are fractions of the client width: 28/64, 5/64, 5/64, 16/64 and 10/64, which sum
        /// to 64/64. For a client width of 640, that gives 280, 50, 50, 160 and 100 pixels; integer
        /// division may leave a few pixels unused.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Set column widths to fit control width.
            descriptionColumn.Width = (listFaults.ClientSize.Width * 14) / 32;
            numberColumn.Width = (listFaults.ClientSize.Width * 5) / 64;
            modeColumn.Width = (listFaults.ClientSize.Width * 5) / 64;
            statusColumn.Width = (listFaults.ClientSize.Width * 8) / 32;
            documentationColumn.Width = (listFaults.ClientSize.Width * 5) / 32;

            // Channels are first attached here and not in the constructor, so the list stays empty
            // until the control loads.
            UpdateActiveChannels();

            base.OnLoad(e);
        }

        private void GlobalInstanceActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        /// <summary>
        /// Static, so it acts on the global manager's channels whether or not any list is loaded.
        /// Channels that are not connected are skipped.
        /// </summary>
        public static void ClearAllFaults()
        {
            foreach (Channel channel in SapiManager.GlobalInstance.ActiveChannels
                .Where(CanClearFaults))
            {
                channel.FaultCodes.Reset(false);
            }
        }

        /// <summary>
        /// Resets the fault code behind each selected row. Environment data, UDS and freeze-frame
        /// rows resolve to their owning fault through GetFaultCode, and header rows resolve to
        /// nothing and are skipped.
        /// </summary>
        public void ClearSingleFault()
        {
            foreach (ListViewExGroupItem item in listFaults.SelectedItems)
            {
                var faultcode = GetFaultCode(item);
                if (faultcode != null)
                {
                    faultcode.Reset(false);
                }
            }
        }

        /// <summary>
        /// Checks only the first selected row, even when several rows are selected.
        /// </summary>
        [Browsable(false)]
        public bool CanClearSelectedFaultCode
        {
            get
            {
                if (listFaults.SelectedItems.Count > 0)
                {
                    ListViewExGroupItem item = (ListViewExGroupItem)listFaults.SelectedItems[0];
                    return CanClearFault(GetFaultCode(item));
                }
                return false;
            }
        }

        /// <summary>
        /// Clearing requires the channel to be connected; a null channel yields false.
        /// </summary>
        private static bool CanClearFaults(Channel channel)
        {
            return channel != null && channel.CommunicationsState == CommunicationsState.Connected;
        }

        /// <summary>
        /// The conditions short-circuit in order, so a null fault code never reaches the manager.
        /// </summary>
        private static bool CanClearFault(FaultCode faultCode)
        {
            return faultCode != null
                && SapiManager.SupportsClearingSingleFaults(faultCode.Channel) // is a method available?
                && CanClearFaults(faultCode.Channel); // are the channels connected?
        }

        /// <summary>
        /// The channel collection currently followed, or null until OnLoad. Its connect and
        /// disconnect events stay hooked for as long as it is held.
        /// </summary>
        private ChannelBaseCollection activeChannels = null;

        /// <summary>
        /// Detaches from the previous collection and removes its channels' rows before attaching
        /// the new one. This keeps handlers from being registered twice and leaves no stale
        /// headers. Every channel in the new collection is then added, whatever its connection
        /// state.
        /// </summary>
        private void UpdateActiveChannels()
        {
            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                foreach (Channel channel in activeChannels)
                {
                    RemoveChannel(channel);
                }
            }

            // ActiveChannelsChanged calls this method, so the collection is read fresh each time.
            activeChannels = SapiManager.GlobalInstance.ActiveChannels;

            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent += OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent += OnDisconnectCompleteEvent;
                foreach (Channel channel in activeChannels)
                {
                    AddChannel(channel);
                }
            }
        }

        /// <summary>
        /// Hooks the channel's events and draws its rows. For a non-roll-call channel, it also
        /// redraws the related channels, since a roll-call channel leaves out faults that its
        /// related channels report. Finally, it tells listeners that clear availability may have
        /// changed.
        /// </summary>
        private void AddChannel(Channel channel)
        {
            channel.FaultCodes.FaultCodesUpdateEvent += OnFaultCodeCollectionUpdateEvent;
            channel.CommunicationsStateUpdateEvent += OnCommunicationsStateUpdateEvent;

            // Snapshot events are hooked only when supported; RemoveChannel checks the same flag
            // when unhooking.
            if (channel.FaultCodes.SupportsSnapshot)
            {
                channel.FaultCodes.SnapshotUpdateEvent += OnSnapshotUpdateEvent;
            }

            UpdateFaultCodes(channel);

            if (!channel.IsRollCall)
            {
                foreach (var c in channel.RelatedChannels)
                {
                    UpdateFaultCodes(c);
                }
            }

            OnCanClearFaultsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Inserts the header before the first existing header with a higher ECU priority, so
        /// headers stay in ascending priority and equal priorities go after existing ones. Example:
        /// with headers of priority 1 and 5, a priority 3 ECU goes before the 5. Fault rows carry
        /// fault codes, so the Channel test skips them.
        /// </summary>
        private void AddEcuItem(Channel channel)
        {
            string name = channel.Ecu.Name;
            // A short description, when present, is appended after " - ". The result is the header
            // text, which ToHtml also uses as the div id.
            if (!string.IsNullOrEmpty(channel.Ecu.ShortDescription))
            {
                name += " - " + channel.Ecu.ShortDescription;
            }

            ListViewExGroupItem item = new ListViewExGroupItem(name, -1);
            // The channel tag lets FindItemByTag locate this header and lets the priority scan
            // tell headers apart from fault rows.
            item.Tag = channel;
            SetECUStyle(item, false);

            for (int i = 0; i < listFaults.Items.Count; i++)
            {
                Channel itemChannel = listFaults.Items[i].Tag as Channel;

                if (itemChannel != null && itemChannel.Ecu.Priority > channel.Ecu.Priority)
                {
                    listFaults.Items.Insert(i, item);
                    return;
                }
            }

            listFaults.Items.Add(item); // there was no place to insert it, so just append the item
        }

        /// <summary>
        /// Brings each fault row's freeze-frame child in line with the fault's current snapshot. A
        /// child showing another incident is detached and the row's font is reset, then the current
        /// snapshot, if there is one, is added. Channels with no header are ignored.
        /// </summary>
        private void OnSnapshotUpdateEvent(object sender, ResultEventArgs e)
        {
            FaultCodeCollection faultCodes = sender as FaultCodeCollection;
            ListViewExGroupItem item = FindItemByTag(faultCodes.Channel);
            if (item != null)
            {
                // For each fault code:
                foreach (ListViewExGroupItem faultItem in item.Children)
                {
                    FaultCode faultCode = faultItem.Tag as FaultCode;
                    if (faultCode != null)
                    {
                        // grab the current incident
                        FaultCodeIncident currentIncident = faultCode.Snapshots.Current;

                        // Stays false when there is no freeze-frame child or when it showed a
                        // different incident; in either case a new child is added below if a
                        // current snapshot exists.
                        bool found = false;
                        // see if there's an item already
                        ListViewExGroupItem snapshotItem = faultItem.Find(Properties.Resources.ListItemFreezeFrame, false, FindMode.Next);
                        if (snapshotItem != null)
                        {
                            // find current item's parent.  If the parent is not the current
                            // snapshot or the faultItem is not the parent remove the info
                            if (snapshotItem.Tag != currentIncident)
                            {
                                // Setting Parent to null detaches the row. The fault row's font
                                // goes back to the control's font, since bold marks a row that
                                // shows a snapshot.
                                snapshotItem.Parent = null;
                                faultItem.Font = Font;
                            }
                            else
                            {
                                // the current snapshot is the one displayed already
                                found = true;
                            }
                        }

                        if (currentIncident != null && !found)
                        {
                            AddSnapshot(faultItem, currentIncident);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a freeze-frame row tagged with the incident, lists the incident's environment data
        /// under it with no promotion prefix, and makes the fault row bold.
        /// </summary>
        private void AddSnapshot(ListViewExGroupItem item, FaultCodeIncident snapshotIncident)
        {
            ListViewExGroupItem snapshotItem = new ListViewExGroupItem(Properties.Resources.ListItemFreezeFrame);
            snapshotItem.Tag = snapshotIncident;
            item.Add(snapshotItem);
            AddEnvironmentDataItems(snapshotItem, string.Empty, snapshotIncident.EnvironmentDatas);

            //Set the font to bold as the current fault code is being displayed
            item.Font = new Font(this.Font, FontStyle.Bold);
        }

        /// <summary>
        /// Connection state feeds CanClearFaults, so listeners are told to re-query clear
        /// availability.
        /// </summary>
        private void OnCommunicationsStateUpdateEvent(object sender, CommunicationsStateEventArgs e)
        {
            OnCanClearFaultsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Unhooks the channel's events first, so no update arrives while its rows are deleted,
        /// then removes its header and every row below it. Related channels are redrawn, because a
        /// roll-call channel's list depends on their faults. The notification is raised only when a
        /// header existed.
        /// </summary>
        private void RemoveChannel(Channel channel)
        {
            channel.FaultCodes.FaultCodesUpdateEvent -= OnFaultCodeCollectionUpdateEvent;
            channel.CommunicationsStateUpdateEvent -= OnCommunicationsStateUpdateEvent;

            if (channel.FaultCodes.SupportsSnapshot)
            {
                channel.FaultCodes.SnapshotUpdateEvent -= OnSnapshotUpdateEvent;
            }

            ListViewExGroupItem item = FindItemByTag(channel);
            if (item != null)
            {
                // Remove all children.
                item.RemoveAll();

                // Remove the item as well.
                item.Remove();

                if (!channel.IsRollCall)
                {
                    foreach (var c in channel.RelatedChannels)
                    {
                        UpdateFaultCodes(c);
                    }
                }

                OnCanClearFaultsChanged(EventArgs.Empty);
            }
        }

        // These colors should match the colors specified by the PSL documentation
        private static System.Drawing.Color GetColor(FaultCodeIncident incident)
        {
            // An actionable fault is red, an incident whose only read function is Snapshot is
            // grey, and anything else uses the normal window text color. Example: Snapshot
            // combined with Current gives window text unless the fault is actionable.
            if (SapiManager.IsFaultActionable(incident))
            {
                return System.Drawing.Color.Red;
            }
            else if ((incident.Functions & ReadFunctions.Snapshot) == ReadFunctions.Snapshot &&
                incident.Functions == ReadFunctions.Snapshot)
            {
                return SystemColors.GrayText;
            }
            else
            {
                return SystemColors.WindowText;
            }
        }

        /// <summary>
        /// Rebuilds a channel's subtree from scratch. It selects the current and pending fault
        /// codes, creates or finds the header, clears its children and adds a row per fault with
        /// its status, documentation, UDS, environment and snapshot children. When no fault
        /// remains, the header is removed, so channels without faults show none.
        /// </summary>
        private void UpdateFaultCodes(Channel channel)
        {
            // Computed once per rebuild and passed into every row's documentation text.
            bool isDocumentedInPowerServiceLiterature = IsDocumentedInPowerServiceLiterature(channel.Ecu);
            ListViewExGroupItem item = FindItemByTag(channel);

            ReadFunctions readFunctions = ReadFunctions.Current | ReadFunctions.Pending;
            var faultCodes = channel.FaultCodes.GetCurrentByFunction(readFunctions);

            // A roll-call channel drops every fault that is related to a fault currently reported
            // by any of its related channels, so such a fault is not repeated under the roll-call
            // header. The query is deferred, so it is evaluated again for Any and again for the
            // row loop.
            if (channel.IsRollCall)
            {
                var allRelatedFaults = channel.RelatedChannels
                    .SelectMany(relatedChannel => relatedChannel.FaultCodes.GetCurrentByFunction(readFunctions), (relatedChannel, currentRelatedFault) => currentRelatedFault);
                faultCodes = faultCodes.Except(faultCodes.Where(f => allRelatedFaults.Any(rf => rf.IsRelated(f))));
            }

            if (faultCodes.Any())
            {
                // AddEcuItem returns nothing, so the new header is looked up again by its tag.
                if (item == null)
                {
                    AddEcuItem(channel);
                    item = FindItemByTag(channel);
                }

                // When pending faults are not supported, the pending flag is ignored and every row
                // gets its type-based documentation text.
                bool supportsPendingFaults = SapiManager.SupportsPendingFaults(channel);

                if (item != null)
                {
                    // Redrawing and sorting are suspended while rows are rebuilt and resumed after
                    // the loop.
                    listFaults.BeginUpdate();
                    listFaults.LockSorting();

                    // Environment data whose qualifier begins with this ECU property's value
                    // become direct children of the fault row; the other entries nest under the
                    // most recent such row.
                    string promotionPrefix = channel.Ecu.Properties.ContainsKey("PromotionPrefix") ?
                        channel.Ecu.Properties["PromotionPrefix"] : "";

                    // The old fault rows are discarded, so each event redraws the whole subtree
                    // rather than patching it.
                    item.RemoveAll();
                    // Pairs each fault with its incident for the read functions, drops faults that
                    // have none, and puts actionable incidents first. OrderBy is stable, so order
                    // within each group is kept. Example: A (not actionable), B (actionable), C
                    // (not actionable) become B, A, C.
                    var incidents = faultCodes
                        .Select(f => new { faultCode = f, activeIncident = f.FaultCodeIncidents.GetCurrentByFunction(readFunctions) })
                        .Where(c => c.activeIncident != null)
                        .OrderBy(c => !SapiManager.IsFaultActionable(c.activeIncident))
                        .Select(c => c.activeIncident)
                        .ToList();

                    foreach (FaultCodeIncident incident in incidents)
                    {
                        FaultCode faultCode = incident.FaultCode;
                        // A null number becomes empty so it can still be compared with Code below
                        // and written to its column.
                        string number = faultCode.Number ?? string.Empty;
                        TroubleshootingType troubleshootingType = GetTroubleshootingType(faultCode);

                        // Subitems must follow the column order, because other code reads them by
                        // the column headers' Index.
                        ListViewExGroupItem faultCodeItem = new ListViewExGroupItem(new List<string> {
                            faultCode.Text,                // Name
                            number,                        // Code Number
                            faultCode.Mode ?? string.Empty,  // Code Mode
                            incident.ToStatusString(), // Status

                            GetTroubleshootingString(troubleshootingType,
                                supportsPendingFaults && incident.Pending == PendingStatus.Pending, 
                                isDocumentedInPowerServiceLiterature)
                        }.ToArray(), -1);
                        // The fault code tag lets FindItemByTag, GetFaultCode and
                        // UpdateTroubleshooting find this row.
                        faultCodeItem.Tag = faultCode;
                        // The state image records the troubleshooting type, and
                        // GetItemTroubleshootingType later reads it back from the row instead of
                        // asking again.
                        faultCodeItem.StateImageIndex = (int)GetTroubleshootingImage(troubleshootingType);
                        faultCodeItem.ForeColor = GetColor(incident);

                        // if the FC is UDS, and the translated number does not equal the FC's Code property, 
                        // then show the actual UDS number as well (i.e. number property)
                        if ((faultCode.Channel.Ecu.ProtocolName == "UDS") && (number != faultCode.Code))
                        {
                            // Shows the raw UDS code when the displayed number differs from it.
                            // The child shares the fault code tag, so selecting it still resolves
                            // to the fault.
                            ListViewExGroupItem udsItem = new ListViewExGroupItem(Properties.Resources.ListItemUDSCode);
                            udsItem.Tag = faultCode;
                            udsItem.SubItems.Add(faultCode.Code);
                            faultCodeItem.Add(udsItem);
                        }

                        AddEnvironmentDataItems(faultCodeItem, promotionPrefix, incident.EnvironmentDatas);

                        if (channel.FaultCodes.SupportsSnapshot)
                        {
                            // The current snapshot, if any, is shown as a freeze-frame child and
                            // bolds the fault row.
                            FaultCodeIncident snapshotIncident = faultCode.Snapshots.Current;
                            if (snapshotIncident != null)
                            {
                                AddSnapshot(faultCodeItem, snapshotIncident);
                            }
                        }

                        // The fault row is attached to the header only after all its children are
                        // built.
                        item.Add(faultCodeItem);
                    }
                    listFaults.UnlockSorting();
                    listFaults.EndUpdate();
                }
            }
            else if (item != null)
            {
                // Remove any child items.
                item.RemoveAll();

                // Remove the item as well.
                item.Remove();
            }
        }

        /// <summary>
        /// Walks the environment data in order and skips hidden entries. Example with prefix P:
        /// entries Pa, x, y, Pb, z give Pa with children x and y, then Pb with child z. Entries
        /// before the first prefixed one go directly under the fault row, and the prefix match
        /// ignores case.
        /// </summary>
        private static void AddEnvironmentDataItems(ListViewExGroupItem faultCodeItem,
            string promotionPrefix, EnvironmentDataCollection collection)
        {
            ListViewExGroupItem promotedEnvironmentData = faultCodeItem;
            foreach (EnvironmentData environmentData in collection)
            {
                if (!SapiManager.IsHiddenEnvironmentData(environmentData))
                {
                    if (environmentData.Qualifier.StartsWith(promotionPrefix,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        promotedEnvironmentData = AddEnvironmentDataItem(faultCodeItem,
                            environmentData);
                    }
                    else
                    {
                        AddEnvironmentDataItem(promotedEnvironmentData, environmentData);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the top-level container application for the troubleshooting type. It returns None
        /// for roll-call channels, when the control is not hosted in such an application, or when
        /// that application has no troubleshooting service.
        /// </summary>
        private TroubleshootingType GetTroubleshootingType(FaultCode code)
        {
            //Troubleshooting type is always None for RollCall content
            if (!SapiExtensions.IsRollCall(code.Channel))
            {
                var troubleshootingClient =
                    TopLevelControl as IContainerApplication;

                if (troubleshootingClient != null &&
                    troubleshootingClient.Troubleshooting != null)
                {
                    return troubleshootingClient.Troubleshooting.CanTroubleshootFault(code);
                }
            }

            return TroubleshootingType.None;
        }

        // Determine whether a given ECU supports PowerServiceLiterature.
        // PSL should be available for any engine and transmission, but none of
        // the other modules.
        private static bool IsDocumentedInPowerServiceLiterature(Ecu ecu)
        {
            // Roll-call ECUs never count as documented.
            if (ecu.IsRollCall)
            {
                return false;
            }

            // True when any family the ECU belongs to has the category Engine or Transmission,
            // compared exactly and with case.
            var devices = ElectronicsFamily.FromDevice(ecu);
            return devices.Any(f => (f.Category == "Engine" ||
                        f.Category == "Transmission"));
        }

        /// <summary>
        /// Chooses the documentation column text. A pending fault always gets the no-action text,
        /// whatever its type. Otherwise Dynamic and Static map to their own texts, None splits on
        /// whether the ECU is documented, and Unknown has its own text; any other value throws.
        /// </summary>
        private static string GetTroubleshootingString(TroubleshootingType type,
            bool pending, bool isDocumentedInPSL)
        {
            if (pending)
            {
                // Even traditional fault codes don't usually have documentation
                // for pending faults.
                return Properties.Resources.TroubleshootingNoAction;
            }

            switch (type)
            {
                case TroubleshootingType.Dynamic:
                    return Properties.Resources.TroubleshootingAdvanced;
                case TroubleshootingType.Static:
                    return Properties.Resources.TroubleshootingTraditional;
                case TroubleshootingType.None:
                    {
                        if (isDocumentedInPSL)
                        {
                            return Properties.Resources.TroubleshootingPSL;
                        }
                        else
                        {
                            return Properties.Resources.TroubleshootingOEM;
                        }
                    }
                case TroubleshootingType.Unknown:
                    return Properties.Resources.TroubleshootingUnknown;
                default:
                    throw new ArgumentException("Unknown enumeration.", "type");
            }
        }

        /// <summary>
        /// Maps each troubleshooting type to the image of the same name. The caller casts the
        /// result to int for StateImageIndex.
        /// </summary>
        private static ImageIndex GetTroubleshootingImage(TroubleshootingType type)
        {
            switch (type)
            {
                case TroubleshootingType.Dynamic:
                    return ImageIndex.Dynamic;
                case TroubleshootingType.Static:
                    return ImageIndex.Static;
                case TroubleshootingType.None:
                    return ImageIndex.None;
                case TroubleshootingType.Unknown:
                    return ImageIndex.Unknown;
                default:
                    throw new ArgumentException("Unknown enumeration.", "type");
            }
        }

        /// <summary>
        /// Only the first selected row counts; with no selection, the type is None.
        /// </summary>
        public TroubleshootingType SelectedTroubleshootingType
        {
            get
            {
                if (listFaults.SelectedItems.Count > 0)
                {
                    return GetItemTroubleshootingType((ListViewExGroupItem)listFaults.SelectedItems[0]);
                }
                else
                {
                    return TroubleshootingType.None;
                }
            }
        }

        /// <summary>
        /// Level 1 rows are fault rows and read their own state image, while deeper rows read their
        /// parent's. Header rows and unrecognized images give None. Example: an environment data
        /// row directly under a Dynamic fault yields Dynamic.
        /// </summary>
        private static TroubleshootingType GetItemTroubleshootingType(ListViewExGroupItem item)
        {
            //Only add troubleshoot types to Snapshot or FaultCode items - not additional FaultCode info
            if (item.Level > 0)
            {
                int imageIndex = -1;
                //Code/snapshot Item
                if (item.Level == 1)
                {
                    imageIndex = item.StateImageIndex;
                }
                else
                {
                    // level == 2
                    imageIndex = item.Parent.StateImageIndex;
                }
                // The None and Group images fall through to the None default below.
                switch ((FaultList.ImageIndex)imageIndex)
                {
                    case ImageIndex.Dynamic:
                        return TroubleshootingType.Dynamic;
                    case ImageIndex.Static:
                        return TroubleshootingType.Static;
                    case ImageIndex.Unknown:
                        return TroubleshootingType.Unknown;
                }
            }

            return TroubleshootingType.None;
        }

        /// <summary>
        /// Lets the host recompute type images and documentation texts for every followed channel
        /// without rebuilding any rows.
        /// </summary>
        public void RefreshTroubleshootingInformation()
        {
            if (activeChannels != null)
            {
                foreach (Channel channel in activeChannels)
                {
                    UpdateTroubleshooting(channel);
                }
            }
        }

        /// <summary>
        /// Updates only the image and documentation text of fault rows already shown and leaves the
        /// rest of each row alone. Faults without a row, such as ones left out under a roll-call
        /// header, are skipped.
        /// </summary>
        private void UpdateTroubleshooting(Channel channel)
        {
            bool isDocumentedInPowerServiceLiterature = IsDocumentedInPowerServiceLiterature(channel.Ecu);
            listFaults.BeginUpdate();
            listFaults.LockSorting();

            ReadFunctions readFunctions = ReadFunctions.Current | ReadFunctions.Pending;
            var faultCodes = channel.FaultCodes.GetCurrentByFunction(readFunctions);

            bool supportsPendingFaults = SapiManager.SupportsPendingFaults(channel);

            foreach (var faultCode in faultCodes)
            {
                ListViewExGroupItem faultCodeItem = FindItemByTag(faultCode);

                if (faultCodeItem != null)
                {
                    var incident = faultCode.FaultCodeIncidents.Current;

                    TroubleshootingType troubleshootingType = GetTroubleshootingType(faultCode);
                    faultCodeItem.StateImageIndex = (int)GetTroubleshootingImage(troubleshootingType);

                    // A missing incident counts as not pending.
                    bool pending = supportsPendingFaults && (incident != null && incident.Pending == PendingStatus.Pending);
                    // The documentation subitem is addressed by the column's Index, which matches
                    // the order used when the row was built.
                    faultCodeItem.SubItems[documentationColumn.Index].Text =
                        GetTroubleshootingString(troubleshootingType, pending, isDocumentedInPowerServiceLiterature);

                    // Raises SelectionChanged for a selected row so listeners re-read
                    // SelectedTroubleshootingType after its type changed.
                    if (faultCodeItem.Selected)
                    {
                        OnSelectionChanged(EventArgs.Empty);
                    }
                }
            }

            listFaults.UnlockSorting();
            listFaults.EndUpdate();
        }

        /// <summary>
        /// Creates a row named after the environment data with an empty value subitem and, only
        /// when units exist, an empty unit subitem. Both subitems, with null for a missing unit, go
        /// into the EnvironmentDataItem stored as the tag.
        /// </summary>
        private static ListViewExGroupItem AddEnvironmentDataItem(
            ListViewExGroupItem parent, EnvironmentData environmentData)
        {
            ListViewExGroupItem item = new ListViewExGroupItem(environmentData.Name);

            // Add 2 empty subitems for value and units.
            ListViewItem.ListViewSubItem valueSubItem = item.SubItems.Add(string.Empty);
            ListViewItem.ListViewSubItem unitSubItem = null;

            if (!string.IsNullOrEmpty(environmentData.Units))
            {
                unitSubItem = item.SubItems.Add(string.Empty);
            }

            EnvironmentDataItem data = new EnvironmentDataItem(environmentData, valueSubItem, unitSubItem);
            item.Tag = data;
            parent.Add(item);
            return item;
        }

        /// <summary>
        /// Resolves any row to its fault code. Fault and UDS rows carry it directly, environment
        /// data rows carry it through their item, and freeze-frame rows through their incident.
        /// Header rows give null.
        /// </summary>
        private static FaultCode GetFaultCode(ListViewExGroupItem item)
        {
            var code = item.Tag as FaultCode;
            if (code == null)
            {
                EnvironmentDataItem data = item.Tag as EnvironmentDataItem;
                if (data != null)
                {
                    code = data.FaultCode;
                }
                else
                {
                    FaultCodeIncident incident = item.Tag as FaultCodeIncident;
                    if (incident != null)
                    {
                        code = incident.FaultCode;
                    }
                }
            }
            return code;
        }

        #region ISupportCommands Members

        /// <summary>
        /// Raised when connection state or the set of followed channels changes, so the host can
        /// re-read CanClearFaultCodes.
        /// </summary>
        public event EventHandler CanClearFaultCodesChanged;

        protected virtual void OnCanClearFaultsChanged(EventArgs e)
        {
            // Checked for null so that raising the event with no subscribers does nothing.
            if (CanClearFaultCodesChanged != null)
            {
                CanClearFaultCodesChanged(this, e);
            }
        }

        [Browsable(false)]
        public bool CanClearFaultCodes
        {
            get
            {
                // True when any connected channel holds fault codes of any kind, not only those
                // shown. Before the list has loaded it follows no channels.
                if (activeChannels == null)
                {
                    return false;
                }

                foreach (var channel in activeChannels)
                {
                    if (CanClearFaults(channel) && channel.FaultCodes.Count > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region IProvideHtml Members

        /// <summary>
        /// Writes a row's descendants as HTML. A level-1 child with children opens its own table,
        /// writes a header row with text, number and mode, and status, then its descendants, and
        /// closes the table. Deeper parents write a subgroup row inside the enclosing table. Leaf
        /// rows write name, a blank cell and number.
        /// </summary>
        private void AddChildrenToHtml(ListViewExGroupItem item, XmlWriter xmlWriter)
        {
            foreach (ListViewExGroupItem child in item.Children)
            {
                if (child.HasChildren)
                {
                    if (child.Level == 1)
                    {
                        xmlWriter.WriteStartElement("table");

                        // Example with threshold 2: a fault with two environment rows, or one
                        // whose freeze-frame row holds data, gets the pagebreakafter class; a
                        // fault with a single leaf child does not.
                        if (child.Children.Count >= this.pageBreakThreshold ||
                            child.HasGrandchildren)
                        {
                            xmlWriter.WriteStartAttribute("class");
                            xmlWriter.WriteString("pagebreakafter");
                            xmlWriter.WriteEndAttribute();
                        }

                        xmlWriter.WriteStartElement("tr");
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("group");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteString(child.Text);
                        xmlWriter.WriteRaw("&nbsp;");
                        // An empty mode yields "(number)" and otherwise "(number/mode)", formatted
                        // with the invariant culture.
                        if (child.SubItems[this.modeColumn.Index].Text.Length == 0)
                        {
                            xmlWriter.WriteString(string.Format(
                                System.Globalization.CultureInfo.InvariantCulture, "({0})",
                                child.SubItems[this.numberColumn.Index].Text));
                        }
                        else
                        {
                            xmlWriter.WriteString(string.Format(
                                System.Globalization.CultureInfo.InvariantCulture, "({0}/{1})",
                                child.SubItems[this.numberColumn.Index].Text,
                                child.SubItems[this.modeColumn.Index].Text));
                        }
                        xmlWriter.WriteFullEndElement();
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("group");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteString(child.SubItems[this.statusColumn.Index].Text);
                        xmlWriter.WriteFullEndElement();
                        xmlWriter.WriteFullEndElement();
                    }
                    else
                    {
                        xmlWriter.WriteStartElement("tr");
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("subgroup");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteString(child.Text);
                        xmlWriter.WriteFullEndElement();
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("subgroup");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteFullEndElement();
                        xmlWriter.WriteFullEndElement();
                    }

                    // The recursion writes deeper rows into the same table that a level-1 parent
                    // opened.
                    AddChildrenToHtml(child, xmlWriter);

                    // Closes the table opened above; subgroup rows open none.
                    if (child.Level == 1)
                    {
                        xmlWriter.WriteFullEndElement();
                    }
                }
                else
                {
                    // A leaf row has no children: its name, a blank cell, then its number and mode
                    // columns.
                    xmlWriter.WriteStartElement("tr");
                    xmlWriter.WriteStartElement("td");
                    xmlWriter.WriteStartAttribute("class");
                    xmlWriter.WriteString("standard");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteString(child.Text);
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteStartElement("td");
                    xmlWriter.WriteStartAttribute("class");
                    xmlWriter.WriteString("standard");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteRaw("&nbsp;");
                    xmlWriter.WriteFullEndElement();

                    // Rows with more than two subitems write number and mode together, otherwise
                    // only the number text. For environment data rows these positions hold the
                    // value and unit, so a row with units writes "value unit".
                    if (child.SubItems.Count > 2)
                    {
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("standard");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteString(child.SubItems[this.numberColumn.Index].Text);
                        xmlWriter.WriteRaw("&nbsp;");
                        xmlWriter.WriteString(child.SubItems[this.modeColumn.Index].Text);
                        xmlWriter.WriteFullEndElement();
                    }
                    else
                    {
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("standard");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteString(child.SubItems[this.numberColumn.Index].Text);
                        xmlWriter.WriteFullEndElement();
                    }

                    xmlWriter.WriteFullEndElement();
                }
            }
        }

        /// <summary>
        /// True once any row exists; headers appear only for channels with faults.
        /// </summary>
        [Browsable(false)]
        public bool CanProvideHtml
        {
            get
            {
                return listFaults.Items.Count > 0;
            }
        }

        /// <summary>
        /// Returns an empty string when there are no rows. Otherwise it writes, for each header
        /// row, a div with a title table, the fault count and a gradient line, followed by the
        /// tables of its faults.
        /// </summary>
        public string ToHtml()
        {
            StringBuilder stringBuilder = new StringBuilder();

            //Bail early if there are no faults
            if (!CanProvideHtml)
            {
                return stringBuilder.ToString();
            }

            // The shared print helper creates the writer over the builder.
            XmlWriter xmlWriter = EvroRia.Windows.Forms.PrintHelper.CreateWriter(stringBuilder);

            // The level test restricts this loop to header rows; their descendants are written
            // through AddChildrenToHtml.
            foreach (ListViewExGroupItem item in listFaults.Items)
            {
                if (item.Level == 0)
                {
                    xmlWriter.WriteStartElement("div");
                    xmlWriter.WriteStartAttribute("id");
                    xmlWriter.WriteString(item.Text);
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("name");
                    xmlWriter.WriteString(item.Text);
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartElement("table");
                    xmlWriter.WriteStartElement("tr");
                    xmlWriter.WriteStartElement("td");
                    xmlWriter.WriteStartAttribute("class");
                    xmlWriter.WriteString("ecu");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteString(item.Text);
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteStartElement("td");
                    xmlWriter.WriteStartAttribute("valign");
                    xmlWriter.WriteString("bottom");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("class");
                    xmlWriter.WriteString("standard");
                    xmlWriter.WriteEndAttribute();
                    // Counts direct children, which are the channel's fault rows.
                    xmlWriter.WriteValue(item.Children.Count);
                    xmlWriter.WriteRaw("&nbsp;faults");
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteStartElement("div");
                    xmlWriter.WriteStartAttribute("class");
                    // The class cycles by the item's index modulo 3; for example, index 4 gives
                    // gradientline1.
                    xmlWriter.WriteString(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "gradientline{0}", item.Index % 3));
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteFullEndElement();

                    AddChildrenToHtml(item, xmlWriter);

                    xmlWriter.WriteFullEndElement();
                }
            }

            // Closing flushes the writer into the builder before it is read.
            xmlWriter.Close();
            return stringBuilder.ToString();
        }

        [Browsable(false)]
        public string StyleSheet
        {
            get
            {
                // Supplies no style sheet of its own.
                return string.Empty;
            }
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Delegates to the list view's search, with the same text, case and direction.
        /// </summary>
        public bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return listFaults.Search(searchText, caseSensitive, direction);
        }

        [Browsable(false)]
        public bool CanSearch
        {
            get
            {
                return listFaults.CanSearch;
            }
        }

        #endregion

        #region ISupportEdit Members

        /// <summary>
        /// Undo, delete, paste, select all and cut are reported unavailable, and their methods do
        /// nothing.
        /// </summary>
        [Browsable(false)]
        public bool CanUndo
        {
            get
            {
                return false;
            }
        }

        public void Undo()
        {
        }

        [Browsable(false)]
        public bool CanCopy
        {
            get
            {
                // The target is set on each call because the focused child can change between
                // calls.
                editSupport.SetTarget(ActiveControl);
                return editSupport.CanCopy;
            }
        }

        public void Copy()
        {
            editSupport.SetTarget(ActiveControl);
            editSupport.Copy();
        }

        [Browsable(false)]
        public bool CanDelete
        {
            get
            {
                return false;
            }
        }

        public void Delete()
        {
        }

        [Browsable(false)]
        public bool CanPaste
        {
            get
            {
                return false;
            }
        }

        public void Paste()
        {
        }

        [Browsable(false)]
        public bool CanSelectAll
        {
            get
            {
                return false;
            }
        }

        public void SelectAll()
        {
        }

        [Browsable(false)]
        public bool CanCut
        {
            get
            {
                return false;
            }
        }

        public void Cut()
        {
        }

        #endregion

        /// <summary>
        /// Every list selection change is forwarded as this control's SelectionChanged.
        /// </summary>
        private void listFaults_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectionChanged(new EventArgs());
        }

        public event EventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        /// <summary>
        /// The fault code of the first selected row, resolved through GetFaultCode. It is null when
        /// nothing is selected or the row is a header.
        /// </summary>
        [Browsable(false)]
        public FaultCode SelectedFaultCode
        {
            get
            {
                if (listFaults.SelectedItems.Count > 0)
                {
                    ListViewExGroupItem item = (ListViewExGroupItem)listFaults.SelectedItems[0];
                    return GetFaultCode(item);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
