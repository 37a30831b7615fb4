using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    /// <summary>
    /// Panel that lists the parameters of the connected ECUs and allows editing them
    /// </summary>
    public sealed class ListParameter : UserControl,
        ISearchable, ISupportEdit, IProvideHtml
    {
        #region Private

        // Map key is the Ecu name and Data is a bool to indicate if this is a parameterization by part number
        private Dictionary<string, bool> ecuPartNumberDisplayMap = new Dictionary<string, bool>();

        QualifierGroupCollection groups = new QualifierGroupCollection(QualifierTypes.Parameter);
        SapiLayer1.ChannelBaseCollection activeChannels;
        ToolTip toolTip = new ToolTip();
        EditSupportHelper editSupport = new EditSupportHelper();

        bool readOnly;
        bool parameterInitializationComplete;

        /// <summary>
        /// Called from OnLoad() to initialize parameter handling
        /// </summary>
        /// <remarks>
        /// We need to wait until the control is being loaded before starting to access Sapi objects
        /// because we are trying to optimize startup time
        /// </remarks>
        private void InitializeParameters()
        {
            // This runs at most once, but it is called from OnLoad, CanSearch, Search and ToHtml.
            // Search and printing therefore work even on a control that was never loaded. It is
            // skipped in the designer so that no Sapi objects are touched at design time.
            if (!parameterInitializationComplete && !this.DesignMode)
            {
                // These subscribe to events on the global SapiManager, so they outlive any single
                // channel collection.
                SapiManager.GlobalInstance.ActiveChannelsChanged += OnActiveChannelsChanged;
                SapiManager.GlobalInstance.AccessLevelFilterChanged += OnAccessLevelFilterChanged;

                // The subscriptions come first, so a channel change raised after this point is not
                // missed.
                UpdateActiveChannels();

                parameterInitializationComplete = true;
            }
        }

        #endregion // PRIVATE

        #region PUBLIC

        /// <summary>
        /// A list of parameter groups to display. By default it shows all available
        /// parameters, but it can be configured to show custom parameters 
        /// in a specific order.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public QualifierGroupCollection Groups
        {
            get
            {
                return groups;
            }
        }

        /// <summary>
        /// Force all parameters to be read only regardless 
        /// of what their access level is.
        /// </summary>
        [Description("Force all parameters to be readonly " +
            "regardless of access level")]
        [Category("Security")]
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        #endregion // PUBLIC

        /// <summary>
        /// Initializes a new instance of the ListParameter class.
        /// </summary>
        public ListParameter()
        {
            InitializeComponent();

            // The state image index is set elsewhere as (int)ImageIndex.X, so each image's
            // position in this list must equal that enum value. Keep the order of these Add calls
            // in step with the enum.
            stateImages.Images.Add(ImageIndex.Edited.ToString(), Resources.edited);
            stateImages.Images.Add(ImageIndex.OutOfRange.ToString(), Resources.outofrange);
            stateImages.Images.Add(ImageIndex.Group.ToString(), Resources.group_open);
            stateImages.Images.Add(ImageIndex.GroupEdited.ToString(), Resources.group_edit);
            stateImages.Images.Add(ImageIndex.GroupWarning.ToString(), Resources.group_warning);
        }

        #region EVENTS //  

        /// <summary>
        /// An Ecu was connected
        /// </summary>
        private void OnConnectCompleteEvent(object sender, ResultEventArgs e)
        {
            // The control may have been disposed while this event was raised on another thread.
            if (!this.IsDisposed)
            {
                Channel channel = sender as Channel;
                // Only successful connects of ECUs that have parameters add a channel.
                if (channel != null && e.Succeeded)
                {
                    // See if we should parameterize this ECU
                    if (channel.Parameters.Count > 0)
                    {
                        // The Ecu connection succeeded
                        AddChannel(channel);
                    }
                }
            }
        }

        /// <summary>
        /// An Ecu was disconnected
        /// </summary>
        private void OnDisconnectCompleteEvent(object sender, System.EventArgs e)
        {
            RemoveChannel(sender as Channel);
        }

        /// <summary>
        /// Sizes the columns and starts the parameterization process.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Assume the vertical scrollbar is visible
            Size contentSize = this.listView.ClientSize;
            // The client width is reduced by the scrollbar and both borders before columns are
            // shared out. With a width of 500, a 17-pixel scrollbar and 1-pixel borders, cx is 481
            // and each unit is 53.
            int cx = contentSize.Width - SystemInformation.VerticalScrollBarWidth -
                (SystemInformation.BorderSize.Width * 2);

            // Evenly space columns
            int columnSize = cx / 9;
            // The parameter column takes 4 of the 9 units and the five other visible columns take
            // 1 each. The part column starts hidden at width 0; UpdateColumns widens it only when
            // needed.
            this.columnParameter.Width = columnSize * 4;
            this.columnPart.Width = 0;
            this.columnValue.Width = columnSize;
            this.columnUnits.Width = columnSize;
            this.columnMin.Width = columnSize;
            this.columnMax.Width = columnSize;
            this.columnDescription.Width = columnSize;

            // Start the parameterization process
            InitializeParameters();

            // The list is filled before base.OnLoad raises Load, so Load handlers already see the
            // parameters.
            base.OnLoad(e);
        }

        private void UpdateColumns()
        {
            // The part column is shown when at least one connected ECU is parameterized by part
            // number. An empty map hides it.
            bool show = ecuPartNumberDisplayMap.Any(pn => pn.Value);
            // The widths change only when the wanted visibility differs from the current one, so
            // repeated calls do not keep shrinking the parameter column. Showing takes a quarter
            // of the parameter width: 212 becomes 53 for the part column and 159 for the parameter
            // column. Hiding adds the part width back, so the parameter column returns to 212.
            if (show != (columnPart.Width != 0))
            {
                int cxPart = columnPart.Width;
                int cxParameter = columnParameter.Width;
                columnPart.Width = show ? cxParameter / 4 : 0;
                columnParameter.Width = show ? (cxParameter / 4) * 3 : cxPart + cxParameter;
            }
        }

        private void OnActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        private void OnAccessLevelFilterChanged(object sender, EventArgs e)
        {
            ResetList();
        }

        private void UpdateActiveChannels()
        {
            // The handlers are detached from the previous collection so it no longer drives this
            // list. Attaching again without detaching would also call each handler twice if the
            // same collection instance comes back.
            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
            }
            activeChannels = SapiManager.GlobalInstance.ActiveChannels;
            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent += OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent += OnDisconnectCompleteEvent;
            }
            // The whole list is rebuilt from scratch for the new collection.
            ResetList();
        }

        private void ResetList()
        {
            // Only channels that have parameters are added. This is the same test used when a
            // single ECU connects.
            this.listView.Items.Clear();

            if (activeChannels != null)
            {
                foreach (Channel channel in activeChannels)
                {
                    if (channel.Parameters.Count > 0)
                    {
                        AddChannel(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Locate the item by its tag field
        /// </summary>
        /// <param name="itemSought">Tag object to search for</param>
        private ListViewExGroupItem FindItemByTag(object itemSought)
        {
            ListViewExGroupItem itemFound = null;
            foreach (ListViewExGroupItem item in this.listView.Items)
            {
                // The Tag is compared by reference. The first match wins, and null is returned
                // when nothing matches. Tags can be a Channel, a QualifierGroup or a
                // ParameterItem.
                if (item.Tag == itemSought)
                {
                    itemFound = item;
                    break;
                }
            }
            return itemFound;
        }

        #region Groups //  

        private void AddChannel(Channel channel)
        {
            // Sorting and redrawing are suspended while many items are added. The matching calls
            // at the end run in reverse order.
            this.listView.LockSorting();

            this.listView.BeginUpdate();

            // With no configured groups, each ECU gets its own top-level item. Otherwise every
            // configured group is rebuilt from all active channels.
            if (groups.Count == 0)
            {
                // Only channels that have a connection resource or are connected get a header
                // item.
                if (channel.ConnectionResource != null || channel.CommunicationsState == CommunicationsState.Connected)
                {
                    ListViewExGroupItem channelItem = new ListViewExGroupItem(channel.Ecu.Name);
                    channelItem.StateImageIndex = (int)ImageIndex.Group;
                    channelItem.Tag = channel;
                    channelItem.Font = new Font(channelItem.Font.FontFamily, channelItem.Font.Size, FontStyle.Bold);
                    channelItem.BackColor = System.Drawing.SystemColors.Control;
                    this.listView.Items.Add(channelItem);

                    // UpdateChannel removes this header again if no parameter of the channel is
                    // visible.
                    UpdateChannel(channel, channelItem);
                }
            }
            else
            {
                // Rebuild the configured groups, since this channel
                // may contribute parameters to any of them.
                UpdateGroups();
            }

            // The map is keyed by ECU name, so a second channel with the same name overwrites the
            // entry, and RemoveChannel removes it by name.
            ecuPartNumberDisplayMap[channel.Ecu.Name] = SapiManager.IsParameterizationByPartNumberUI(channel);
            UpdateColumns();

            this.listView.EndUpdate();
            this.listView.UnlockSorting();
        }

        private void RemoveChannel(Channel channel)
        {
            this.listView.LockSorting();

            this.listView.BeginUpdate();

            // Remove the item from the listview
            if (groups.Count == 0)
            {
                // This is null when the channel never got a header or when its header was removed
                // for having no visible parameters.
                ListViewExGroupItem item = FindItemByTag(channel);
                if (item != null)
                {
                    // The children are removed before the header item itself.
                    item.RemoveAll();
                    item.Remove();
                }
            }
            else
            {
                UpdateGroups();
            }

            ecuPartNumberDisplayMap.Remove(channel.Ecu.Name);
            UpdateColumns();

            this.listView.EndUpdate();
            this.listView.UnlockSorting();

            // Remove any undo items for this endpoint
            undoItemStack = new Stack<KeyValuePair<DataItem, string>>(undoItemStack
                .Where(x => x.Key.Channel != channel).Reverse());
        }

        /// <summary>
        /// Update all the configured groups
        /// </summary>
        private void UpdateGroups()
        {
            ListViewExGroupItem item;
            foreach (QualifierGroup group in groups)
            {
                // An existing item for a group is reused. A new group item is appended at the end
                // of the list.
                item = FindItemByTag(group);
                if (item == null)
                {
                    item = new ListViewExGroupItem(group.Name);
                    item.StateImageIndex = (int)ImageIndex.Group;
                    item.Tag = group;
                    item.Font = new Font(item.Font.FontFamily, item.Font.Size, FontStyle.Bold);
                    item.BackColor = System.Drawing.SystemColors.Control;
                    this.listView.Items.Add(item);
                }
                // UpdateGroup removes the item again if none of its qualifiers resolve to a
                // parameter. A later update then creates a fresh item.
                UpdateGroup(group, item);
            }
        }

        /// <summary>
        /// Update this group. Item is the ListViewItem
        /// corresponding to the given group.
        /// </summary>
        private void UpdateGroup(QualifierGroup group, ListViewExGroupItem item)
        {
            item.RemoveAll(); // remove all subitems

            ParameterDataItem itemData;

            foreach (Qualifier qualifier in group.Items)
            {
                // for parameters in the group, create a sub items
                itemData = DataItem.Create(qualifier, activeChannels) as ParameterDataItem;
                // The as cast yields null for anything that is not a ParameterDataItem, so such
                // qualifiers are skipped.
                if (itemData != null)
                {
                    AddParameterListItem(itemData, item);
                }
            }

            // remove this group if we didn't add any parameters to it
            if (!item.HasChildren)
            {
                item.Remove();
            }
        }

        #endregion // Group Stuff

        #region Channel stuff //  

        /// <summary>
        /// Determines if the given parameter should show based
        /// on it's visiblity and access level
        /// </summary>
        static private bool ShowParameter(SapiLayer1.Parameter parameter)
        {
            bool fShow = false;

            // A visible parameter is shown when its read access does not exceed the current
            // filter. When there is no filter, every visible parameter is shown.
            if (parameter.Visible == true)
            {
                // The UI does not support a paramterization with a "null" access 
                // level. If this is the case, show the parameter
                fShow = SapiManager.GlobalInstance.AccessLevelFilter.HasValue ?
                    parameter.ReadAccess <= SapiManager.GlobalInstance.AccessLevelFilter :
                    true;
            }

            return fShow;
        }

        /// <summary>
        /// Update this channel and all its subgroups
        /// starting with channel instrument
        /// </summary>
        private void UpdateChannel(Channel channel, ListViewExGroupItem channelItem)
        {
            //We need to ignore data displayed from a log file       
            if (channel.LogFile != null)
            {
                // The method returns before RemoveAll, so an item for a log file channel keeps
                // whatever children it already had.
                return;
            }

            // remove all of the subitems
            channelItem.RemoveAll();

            // Parameters have a string property called "group qualifier". This
            // property is only for grouping parameters in a common parent
            // We will need to go through the list of parameters in this channel
            // and figure out which parameters are grouped.

            GroupCollection parameterGroups = new GroupCollection();

            // Ungrouped parameters are added directly in channel order. Grouped ones are collected
            // here and added afterwards, so groups always follow the ungrouped parameters.
            foreach (SapiLayer1.Parameter param in channel.Parameters)
            {
                if (ShowParameter(param))
                {
                    if (param.GroupQualifier.Length == 0)
                    {
                        // No group qualifier, just a parameter                                            
                        Qualifier qualifier = new Qualifier(QualifierTypes.Parameter, channel.Ecu.Name, param.Qualifier);
                        ParameterDataItem pdi = new ParameterDataItem(param, qualifier);
                        AddParameterListItem(pdi, channelItem);
                    }
                    else
                    {
                        // This is a grouped parameter.
                        parameterGroups.Add(param.GroupQualifier, param);
                    }
                }
            }

            // Iterate through the groups and create the group items,
            // and the items within them.
            foreach (EvroRia.Collections.Group group in parameterGroups)
            {
                // The group's first parameter stands for the whole group in its data item.
                Qualifier qualifier = new Qualifier(QualifierTypes.ParameterGroup, channel.Ecu.Name, group.Name);
                ParameterGroupDataItem pgdi = new ParameterGroupDataItem(
                    group.Items[0] as SapiLayer1.Parameter, qualifier);

                // Create the group item for this grouped parameter                    
                ListViewExGroupItem item = GetParameterListGroupItem(pgdi);

                // Add the parameters to it.
                foreach (SapiLayer1.Parameter param in group.Items)
                {
                    Qualifier qualifier2 = new Qualifier(QualifierTypes.Parameter, channel.Ecu.Name, param.Qualifier);
                    ParameterDataItem pdi = new ParameterDataItem(param, qualifier2);
                    if (pdi != null)
                    {
                        // Each child is linked to the group's data item.
                        pdi.SetParentItem(pgdi);
                        AddParameterListItem(pdi, item);
                    }

                }
                // The group row is attached to the channel only after all its children have been
                // added.
                channelItem.Add(item);
            }

            // remove this group if we didn't add any parameters to it
            if (!channelItem.HasChildren)
            {
                // An ECU with no visible parameters leaves no header behind.
                channelItem.Remove();
            }
        }
        #endregion

        #endregion // EVENTS

        #region PARAMETER EDIT  

        /// <summary>
        /// Starts a custom edit for the parameter or parameter group being edited
        /// </summary>
        private void OnBeforeItemEdit(object sender, ListViewExEditEventArgs e)
        {
            // Only ParameterItem and ParameterGroupItem tags get a custom edit. Channel and
            // configured group headers are ignored.
            Object tag = this.listView.Items[e.Item].Tag;

            ParameterItem paramTag = tag as ParameterItem;
            if (paramTag != null)
            {
                paramTag.BeginCustomEdit(e);

                // Return here so that a tag is never handled as both types.
                return;
            }

            ParameterGroupItem paramGroupTag = tag as ParameterGroupItem;
            if (paramGroupTag != null)
            {
                paramGroupTag.BeginCustomEdit(e);
            }
        }

        private void OnAfterItemEdit(object sender, ListViewExEditEventArgs e)
        {
            Object tag = this.listView.Items[e.Item].Tag;

            ParameterItem paramTag = tag as ParameterItem;
            if (paramTag != null)
            {
                paramTag.AfterCustomEdit(e);

                return;
            }

            ParameterGroupItem paramGroupTag = tag as ParameterGroupItem;
            if (paramGroupTag != null)
            {
                paramGroupTag.AfterCustomEdit(e);
            }
        }
        #endregion // PARAMETER EDIT

        #region LIST ITEM // 

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem item = this.listView.GetItemAt(e.X, e.Y);
            if (item != null)
            {
                // get the sub item under the mouse
                ListViewItem.ListViewSubItem subItem = item.GetSubItemAt(e.X, e.Y);
                if (subItem != null)
                {
                    String text = subItem.Tag as string;
                    if (!string.IsNullOrEmpty(text))
                    {
                        // toolTip.Tag remembers the last subitem. The tooltip is set again only
                        // when the mouse moves to a different subitem.
                        if (toolTip.Tag != subItem)
                        {
                            // ONLY set the tool tip when the item has changed, this prevents
                            // the tool tip from flickering on the mouse move events
                            toolTip.Tag = subItem;
                            toolTip.SetToolTip(this.listView, text);
                        }
                        return;
                    }
                }
            }
            // Clearing the stored subitem means that moving back onto the same subitem shows the
            // tooltip again.
            toolTip.RemoveAll();
            toolTip.Tag = null;
        }
        #endregion

        #region PARAMS // 

        /// <summary>
        /// Parameter grouping
        /// </summary>
        private ListViewExGroupItem GetParameterListGroupItem(ParameterGroupDataItem groupDataItem)
        {
            ListViewExGroupItem item = new ListViewExGroupItem(groupDataItem.GroupName);
            // A group row gets only two subitems, so it has no cells beyond column index 2. Code
            // that reads SubItems by column index must only run on parameter rows.
            ListViewItem.ListViewSubItem subItemValue = item.SubItems.Add(String.Empty);
            ListViewItem.ListViewSubItem subItemMin = item.SubItems.Add(String.Empty);
            item.StateImageIndex = (int)ImageIndex.Group;

            ParameterGroupItem pgi = new ParameterGroupItem(this, groupDataItem, item, subItemValue, subItemMin);
            item.Tag = pgi;
            return item;
        }

        private void AddParameterListItem(ParameterDataItem dataItem, ListViewExGroupItem parent)
        {
            // We need to ignore data displayed from a log file
            if (dataItem.Channel.LogFile != null)
            {
                return;
            }

            // Create the listview item fo this parameter, and bind it
            // to its data item.
            ListViewExGroupItem item = new ListViewExGroupItem(dataItem.Name);
            // Six subitems follow the name, one for each remaining column, so every column index
            // up to columnDescription exists on a parameter row.
            ListViewItem.ListViewSubItem subItemValue = item.SubItems.Add(String.Empty);
            ListViewItem.ListViewSubItem subItemPart = item.SubItems.Add(String.Empty);
            ListViewItem.ListViewSubItem subItemUnits = item.SubItems.Add(String.Empty);
            ListViewItem.ListViewSubItem subItemMin = item.SubItems.Add(String.Empty);
            ListViewItem.ListViewSubItem subItemMax = item.SubItems.Add(String.Empty);
            ListViewItem.ListViewSubItem subItemDescription = item.SubItems.Add(String.Empty);

            ParameterItem pi = new ParameterItem(this, dataItem, item, subItemValue, subItemPart,
                subItemUnits, subItemMin, subItemMax, subItemDescription);
            item.Tag = pi;

            // Add this item to its parent group.
            parent.Add(item);
        }
        #endregion // PARAMS

        #region HELPERS //  

        /// <summary>
        /// Takes an entire item group, and write it to an XmlWriter in a nicely laid out html manner.
        /// </summary>
        private void AddChildrenToHtml(ListViewExGroupItem item, XmlWriter xmlWriter)
        {
            foreach (ListViewExGroupItem curItem in item.Children)
            {
                // Do we have children?
                if (curItem.HasChildren)
                {
                    xmlWriter.WriteStartElement("tr");
                    xmlWriter.WriteStartElement("td");
                    xmlWriter.WriteStartAttribute("class");
                    xmlWriter.WriteString("group");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteString(curItem.Text);
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteStartElement("td");
                    xmlWriter.WriteStartAttribute("class");
                    xmlWriter.WriteString("group");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteFullEndElement();

                    AddChildrenToHtml(curItem, xmlWriter);
                }
                else
                {
                    // Write out the table data with classes varying depending
                    // on whether the parameter is read only or not.

                    string readOnlyStr;
                    ParameterItem curParam = curItem.Tag as ParameterItem;
                    // Rows whose Tag is not a ParameterItem are printed as read only.
                    if (curParam == null || curParam.IsReadOnly)
                    {
                        readOnlyStr = "readonly";
                    }
                    else
                    {
                        readOnlyStr = "standard";
                    }

                    xmlWriter.WriteStartElement("tr");
                    xmlWriter.WriteAttributeString("class", readOnlyStr);
                    xmlWriter.WriteStartElement("td");

                    // Insert little symbols for dirty and invalid values if the
                    // parameter has dirty or invalid values
                    if (curItem.StateImageIndex == (int)ImageIndex.Edited)
                    {
                        xmlWriter.WriteString("[*]");
                    }
                    else if (curItem.StateImageIndex == (int)ImageIndex.OutOfRange)
                    {
                        xmlWriter.WriteString("[!]");
                    }
                    xmlWriter.WriteString(curItem.Text);

                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteStartElement("td");
                    // WriteRaw is used because WriteString would escape the ampersand and print
                    // the entity text literally.
                    xmlWriter.WriteRaw("&nbsp;");
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteStartElement("td");
                    // Cells are read by column index, not by the name of the subitem.
                    xmlWriter.WriteString(curItem.SubItems[columnValue.Index].Text);
                    xmlWriter.WriteRaw("&nbsp;");
                    xmlWriter.WriteString(curItem.SubItems[columnUnits.Index].Text);

                    xmlWriter.WriteFullEndElement();
                    xmlWriter.WriteFullEndElement();
                }
            }
        }
        #endregion // HELPERS

        #region ISearchable //  

        /// <summary>
        /// Gets a value indicating whether this object 
        /// can be searched at this moment.
        /// </summary>
        [Browsable(false)]
        public bool CanSearch
        {
            get
            {
                InitializeParameters();

                // The list is filled first, so a search on a control that was never loaded still
                // finds parameters.
                return ((ISearchable)listView).CanSearch;
            }
        }

        /// <summary>
        /// Search the application for the specified text and shows the first 
        /// row of matching cell contents if a match is found
        /// </summary>
        /// <param name="searchText">The search string (RegEx pattern)</param>
        /// <param name="caseSensitive">A value indicating whether the search
        /// should be case sensitive or not</param>
        /// <param name="direction">A value that indicates the direction to search from
        /// the currently selected cell or row in whatever spreadsheet
        /// has focus.</param>
        /// <returns>
        /// true if <paramref name="searchText"/> could be found in any of
        /// the cell contents of the selected spreadsheet; otherwise false.
        /// </returns>
        public bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            InitializeParameters();

            return ((ISearchable)listView).Search(searchText, caseSensitive, direction);
        }

        #endregion

        #region ISupportEdit // 

        // undo stack of (dataitem, previousValue)
        private static Stack<KeyValuePair<DataItem, String>> undoItemStack = new Stack<KeyValuePair<DataItem, String>>();

        /// <summary>
        /// The undo stack is static, so every ListParameter instance shares it. A null item or an
        /// empty previous value is never pushed, so undo cannot restore a value to empty.
        /// RemoveChannel rebuilds the stack without that channel's entries. Enumerating a stack
        /// runs from top to bottom, and the Stack constructor pushes in enumeration order, so the
        /// Reverse keeps the top entry on top. With A on top of B on top of C, the filter yields A,
        /// B, C; the reverse gives C, B, A; and pushing that gives A on top again.
        /// </summary>
        internal static void AddUndoItem(DataItem item, string value)
        {
            if (item != null && !string.IsNullOrEmpty(value))
            {
                undoItemStack.Push(new KeyValuePair<DataItem, string>(item, value));
            }
        }

        #region Undo //  

        [Browsable(false)]
        public bool CanUndo
        {
            // A single entry is enough to allow undo. Entries are undone last in, first out, and
            // there is no redo.
            get { return undoItemStack.AtLeast(1); }
        }

        public void Undo()
        {
            if (CanUndo)
            {
                // The entry is popped before the old value is written back.
                KeyValuePair<DataItem, String> undoPair = undoItemStack.Pop();

                undoPair.Key.WriteValue(undoPair.Value);
            }
        }
        #endregion

        #region Copy //  

        [Browsable(false)]
        public bool CanCopy
        {
            get
            {
                // Edit commands go to whichever child control has focus. The target is set again
                // on every call because focus can change between a query and the command.
                editSupport.SetTarget(this.ActiveControl);

                return editSupport.CanCopy;
            }
        }

        public void Copy()
        {
            editSupport.SetTarget(this.ActiveControl);

            editSupport.Copy();
        }
        #endregion

        #region Delete //  

        [Browsable(false)]
        public bool CanDelete
        {
            get
            {
                editSupport.SetTarget(this.ActiveControl);

                return editSupport.CanDelete;
            }
        }
        #endregion

        #region Paste //  

        [Browsable(false)]
        public bool CanPaste
        {
            get
            {
                editSupport.SetTarget(this.ActiveControl);

                return editSupport.CanPaste;
            }
        }
        #endregion

        #region Cut // 

        [Browsable(false)]
        public bool CanCut
        {
            get
            {
                editSupport.SetTarget(this.ActiveControl);

                return editSupport.CanCut;
            }
        }

        public void Cut()
        {
            editSupport.SetTarget(this.ActiveControl);

            editSupport.Cut();
        }
        #endregion

        #region Select All // 

        [Browsable(false)]
        public bool CanSelectAll
        {
            get
            {
                // Delegate to the control that has focus (because that's 
                // the one that needs to verify whether it can select all)
                editSupport.SetTarget(this.ActiveControl);

                return editSupport.CanSelectAll;
            }
        }

        public void Delete()
        {
            editSupport.SetTarget(this.ActiveControl);

            editSupport.Delete();
        }
        #endregion

        #region Paste // 

        public void Paste()
        {
            editSupport.SetTarget(this.ActiveControl);

            editSupport.Paste();
        }

        public void SelectAll()
        {
            editSupport.SetTarget(this.ActiveControl);

            editSupport.SelectAll();
        }
        #endregion

        #endregion // ISupportEdit // 

        #region IProvideHtml // 

        /// <summary>
        /// Gets a value indicating whether data for printing can be obtained from this
        /// object now.
        /// </summary>
        /// <value>
        /// When the value is <b>true</b>, <see cref="ToHtml"/> will 
        /// succeed. Otherwise, <b>false</b>.
        /// </value>
        public bool CanProvideHtml
        {
            get
            {
                // This checks all Sapi channels, not only the active ones. With no channels at all
                // the answer is false.
                bool canProvideHtml = false;

                // Figure out if the parameter lists are filled
                // If we have no parameters, just return false
                if (SapiManager.GlobalInstance.Sapi.Channels.Count > 0)
                {
                    canProvideHtml = true;
                    foreach (SapiLayer1.Channel curChannel in SapiManager.GlobalInstance.Sapi.Channels)
                    {
                        if (curChannel.CommunicationsState == CommunicationsState.Disconnected ||
                            curChannel.CommunicationsState == CommunicationsState.Connecting ||
                            curChannel.CommunicationsState == CommunicationsState.Disconnecting)
                        {
                            // If the controls aren't connected, or are in the process of 
                            // connecting
                            canProvideHtml = false;
                            // A single channel that is disconnected or still connecting or
                            // disconnecting makes printing impossible, so the loop can stop.
                            break;
                        }
                        else if (curChannel.Parameters.Count > 0 &&
                            curChannel.CommunicationsState != CommunicationsState.Connected &&
                            !curChannel.Parameters.HaveBeenReadFromEcu)
                        {
                            // The parameters of this channel have not been read yet
                            canProvideHtml = false;
                        }
                    }
                }

                return canProvideHtml;
            }
        }

        /// <summary>
        /// Gets a string containing the HTML for this object
        /// for use with Print.
        /// </summary>
        /// <returns>The HTML for this object as far as Print is
        /// concerned.
        /// </returns>
        public string ToHtml()
        {
            StringBuilder builder = new StringBuilder();

            InitializeParameters();

            // When the data is not ready, an empty string is returned.
            if (CanProvideHtml)
            {
                // Create an XmlWriter for the StringBuilder
                XmlWriter xmlWriter = PrintHelper.CreateWriter(builder);

                // Go through our tree items
                foreach (ListViewExGroupItem curItem in this.listView.Items)
                {
                    // Only top-level items start a section. Deeper items are written by
                    // AddChildrenToHtml.
                    if (curItem.Level == 0)
                    {
                        // Recurse for each group, so the nesting depth
                        // is not limited here.

                        // Draw the table head            
                        xmlWriter.WriteStartElement("div");
                        xmlWriter.WriteStartAttribute("id");
                        xmlWriter.WriteString(curItem.Text);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("name");
                        xmlWriter.WriteString(curItem.Text);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartElement("table");

                        xmlWriter.WriteStartElement("tr");
                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("ecu");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteString(curItem.Text);
                        xmlWriter.WriteFullEndElement();

                        xmlWriter.WriteStartElement("td");
                        xmlWriter.WriteStartAttribute("valign");
                        xmlWriter.WriteString("bottom");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("class");
                        xmlWriter.WriteString("standard");
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteFullEndElement();
                        xmlWriter.WriteFullEndElement();

                        // This closes the header table; the parameters go into a second table.
                        xmlWriter.WriteFullEndElement();

                        // Gradient line to mimic the ListView line coloring
                        xmlWriter.WriteStartElement("div");
                        xmlWriter.WriteStartAttribute("class");
                        // The suffix cycles through 0, 1 and 2. For example, the item at index 4
                        // gets gradientline1.
                        xmlWriter.WriteString(string.Format(CultureInfo.InvariantCulture, "gradientline{0}", curItem.Index % 3));
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteFullEndElement();

                        // Write out its parameters and its children
                        xmlWriter.WriteStartElement("table");

                        AddChildrenToHtml(curItem, xmlWriter);

                        xmlWriter.WriteFullEndElement(); // </table>
                        xmlWriter.WriteFullEndElement(); // </div>
                    }
                }

                // Closing the writer flushes it into the builder, so it must come before ToString.
                xmlWriter.Close();
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets a value indicating the style sheet to
        /// use with the HTML provided from <see cref="ToHtml"/>.
        /// </summary>
        [Browsable(false)]
        public string StyleSheet
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion // IProvideHtml // 

        #region Dispose // 

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && parameterInitializationComplete)
            {
                SapiManager.GlobalInstance.ActiveChannelsChanged -= OnActiveChannelsChanged;
                SapiManager.GlobalInstance.AccessLevelFilterChanged -= OnAccessLevelFilterChanged;
                if (activeChannels != null)
                {
                    activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                    activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                }
            }
            base.Dispose(disposing);
        }
        #endregion // Dispose // 

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private ListViewEx listView;
        private System.Windows.Forms.ColumnHeader columnParameter;
        private System.Windows.Forms.ColumnHeader columnValue;
        private System.Windows.Forms.ColumnHeader columnMin;
        private System.Windows.Forms.ColumnHeader columnMax;
        private System.Windows.Forms.ColumnHeader columnUnits;
        private System.Windows.Forms.ColumnHeader columnDescription;
        private ImageList stateImages;
        private ColumnHeader columnPart;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListParameter));
            this.listView = new EvroRia.Windows.Forms.ListViewEx();
            this.columnParameter = new System.Windows.Forms.ColumnHeader();
            this.columnValue = new System.Windows.Forms.ColumnHeader();
            this.columnUnits = new System.Windows.Forms.ColumnHeader();
            this.columnMin = new System.Windows.Forms.ColumnHeader();
            this.columnMax = new System.Windows.Forms.ColumnHeader();
            this.columnDescription = new System.Windows.Forms.ColumnHeader();
            this.stateImages = new System.Windows.Forms.ImageList(this.components);
            this.columnPart = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.listView)).BeginInit();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.AllowItemEdit = true;
            this.listView.CanDelete = false;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnParameter,
            this.columnPart,
            this.columnValue,
            this.columnUnits,
            this.columnMin,
            this.columnMax,
            this.columnDescription});
            resources.ApplyResources(this.listView, "listView");
            this.listView.EditableColumn = 2;
            this.listView.GridLines = true;
            this.listView.Name = "listView";
            this.listView.ShowGlyphs = GlyphBehavior.Show;
            this.listView.ShowStateImages = ImageBehavior.Show;
            this.listView.StateImageList = this.stateImages;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.BeforeItemEdit += new System.EventHandler<EvroRia.Windows.Forms.ListViewExEditEventArgs>(this.OnBeforeItemEdit);
            this.listView.AfterItemEdit += new System.EventHandler<EvroRia.Windows.Forms.ListViewExEditEventArgs>(this.OnAfterItemEdit);
            this.listView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            // 
            // columnParameter
            // 
            resources.ApplyResources(this.columnParameter, "columnParameter");
            // 
            // columnValue
            // 
            resources.ApplyResources(this.columnValue, "columnValue");
            // 
            // columnUnits
            // 
            resources.ApplyResources(this.columnUnits, "columnUnits");
            // 
            // columnMin
            // 
            resources.ApplyResources(this.columnMin, "columnMin");
            // 
            // columnMax
            // 
            resources.ApplyResources(this.columnMax, "columnMax");
            // 
            // columnDescription
            // 
            resources.ApplyResources(this.columnDescription, "columnDescription");
            // 
            // stateImages
            // 
            this.stateImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.stateImages, "stateImages");
            this.stateImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // columnPart
            // 
            resources.ApplyResources(this.columnPart, "columnPart");
            // 
            // ListParameter
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Name = "ListParameter";
            ((System.ComponentModel.ISupportInitialize)(this.listView)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
