/*
 * Shows a time-ordered list of entries gathered from the channels that SapiManager.GlobalInstance
 * reports as active: session starts and ends, communications state changes, and channel, user and
 * navigation labels. The user can pick an entry to select or activate a time. Each entry is
 * wrapped in a DrumrollLabel and kept in cachedLabels; CanAdd decides which cached entries become
 * list items, and CreateItem builds each item with its label stored in the Tag. When the active
 * channels change, UpdateActiveChannels unhooks the old events, clears the cache and the list, and
 * refills both from the new channels and the global labels. Changing a filter property rebuilds
 * the list from the cache through RebuildFromCache, and during log file playback the item at the
 * current playback time is drawn in red.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EvroRia.Common
{
    public class SeekTimeListView : UserControl
    {
        #region Private Members

        /// <summary>
        /// The channel collection whose events are currently hooked. It is compared by reference
        /// with LogFileAllChannels: connect, disconnect and label-change events are used for live
        /// channels, and playback updates for the log file.
        /// </summary>
        private SapiLayer1.ChannelBaseCollection    activeChannels;
        /// <summary>
        /// Running index given to each communications state entry, so entries at the same time keep
        /// their arrival order in LabelComparer. It is reset to zero whenever the active channels
        /// change.
        /// </summary>
        private int                                 counter = 0;
        /// <summary>
        /// Time of the single selected item, or null when no item or several items are selected.
        /// OnSelectedIndexChanged keeps it current, and RebuildFromCache restores it.
        /// </summary>
        private DateTime?                           selectedTime = null;
        /// <summary>
        /// Every entry received since the last channel change, whether shown or filtered out, so
        /// filters can change without asking the channels again.
        /// </summary>
        private List<DrumrollLabel>                 cachedLabels = new List<DrumrollLabel>();
        private string                              requiredUserLabelPrefix = "Not Specified";
        private bool                                showCommunicationsState = true;
        private bool                                showUserLabels = true;
        private bool                                showChannelLabels = true;
        private bool                                showNavigationLabels = false;
        private string                              timeFormat = "MM.dd.yyyy HH:mm:ss.fff";
        private bool                                showControlPanel = true;
        private bool                                showDeviceColumn = true;
        private bool                                filterUserLabels = false;
        /// <summary>
        /// Item last drawn red by playback updates. It is reset whenever the items are replaced, so
        /// a removed item is never recolored.
        /// </summary>
        private ListViewItem                        lastLogFilePlaybackUpdateItem = null;

        #endregion

        #region Public Members

        public SeekTimeListView()
        {
            SapiManager.GlobalInstance.ActiveChannelsChanged += new EventHandler( GlobalInstance_ActiveChannelsChanged );
            InitializeComponent();

            // The sorter orders items by LabelComparer. GetCurrentAtTime stops at the first item
            // later than the wanted time, so it relies on the items being in time order.
            listViewLabels.ListViewItemSorter = new LabelComparer();
        }

        [Browsable( false )]
        public DateTime? SelectedTime
        {
            get
            {
                return selectedTime;
            }
            set
            {
                selectedTime = value;

                // If an item was selected, clearing raises SelectedIndexChanged, which also fires
                // SelectedTimeChanged.
                listViewLabels.SelectedItems.Clear();
                if ( value.HasValue )
                {
                    // value, not selectedTime: clearing the selection above nulls the field.
                    var currentItem = GetCurrentAtTime( value.Value );
                    // No item is found when the time is earlier than the first entry, and the
                    // selection then stays empty. Selecting the found item sets selectedTime to
                    // that item's time, which can be earlier than the requested value. Example:
                    // with entries at 10:00 and 10:05 and a value of 10:03, the 10:00 item is
                    // selected and selectedTime becomes 10:00.
                    if ( currentItem != null )
                    {
                        currentItem.Selected = true;
                        currentItem.EnsureVisible();
                    }
                }
            }
        }

        /// <summary>
        /// Hides Control.Text with a plain-text dump of the shown items in list order, one line
        /// each: the time, the device in parentheses when that column is shown, then the name.
        /// Filtered-out entries are left out.
        /// </summary>
        [Browsable( false )]
        public new string Text
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                foreach ( ListViewItem item in listViewLabels.Items )
                {
                    DrumrollLabel drumrollLabel = (DrumrollLabel)item.Tag;
                    sb.AppendFormat( "{0}: ", drumrollLabel.Time.ToString( timeFormat, System.Globalization.CultureInfo.CurrentCulture ) );
                    if ( showDeviceColumn )
                    {
                        sb.AppendFormat( "({0}) ", drumrollLabel.Ecu );
                    }
                    sb.Append( drumrollLabel.Name );
                    sb.Append( Environment.NewLine );
                }
                return sb.ToString();
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised from OnSelectedIndexChanged after selectedTime is updated, including when the
        /// selection becomes empty.
        /// </summary>
        [Description( "Occurs when a time is selected." )]
        [Browsable( true )]
        [Category( "Behavior" )]
        public event EventHandler SelectedTimeChanged;

        /// <summary>
        /// Carries no time itself; SelectedTime holds the current selection.
        /// </summary>
        [Description( "Occurs when a time is activated (double-clicked)." )]
        [Browsable( true )]
        [Category( "Behavior" )]
        public event EventHandler TimeActivate;

        #endregion

        #region Public Properties

        /// <summary>
        /// CanAdd compares this value with each label's LabelPrefix using ordinal string equality.
        /// It only has an effect while FilterUserLabels is true, although changing it always
        /// rebuilds the list.
        /// </summary>
        [Description( "When FilterUserLabels is true, defines the prefix that is used to filter user labels. Only user labels containing the specified prefix will be shown." )]
        [Category( "Appearance" )]
        [DefaultValue( "Not Specified" )]
        public string RequiredUserLabelPrefix
        {
            get
            {
                return requiredUserLabelPrefix;
            }
            set
            {
                if ( value != requiredUserLabelPrefix )
                {
                    requiredUserLabelPrefix = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "Show the communications state in the list." )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool ShowCommunicationsState
        {
            get
            {
                return showCommunicationsState;
            }
            // Like the other filter setters, this returns early on an unchanged value, keeps the
            // matching toolbar button's check mark in step, and rebuilds the list from the cache.
            set
            {
                if ( value != showCommunicationsState )
                {
                    showCommunicationsState = value;
                    toolStripButtonShowCommunicationsState.Checked = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "Show user labels in the list." )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool ShowUserLabels
        {
            get
            {
                return showUserLabels;
            }
            set
            {
                if ( value != showUserLabels )
                {
                    showUserLabels = value;
                    toolStripButtonShowUserLabels.Checked = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "Show navigation labels in the list." )]
        [Category( "Appearance" )]
        [DefaultValue( false )]
        public bool ShowNavigationLabels
        {
            get
            {
                return showNavigationLabels;
            }
            set
            {
                if ( value != showNavigationLabels )
                {
                    showNavigationLabels = value;
                    toolStripButtonShowNavigationLabels.Checked = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "Determines if user labels are to be filtered." )]
        [Category( "Appearance" )]
        [DefaultValue( false )]
        public bool FilterUserLabels
        {
            get
            {
                return filterUserLabels;
            }
            set
            {
                // No toolbar button mirrors this filter, so it can only be set in code.
                if ( value != filterUserLabels )
                {
                    filterUserLabels = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "Show channel labels in the list." )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool ShowChannelLabels
        {
            get
            {
                return showChannelLabels;
            }
            set
            {
                if ( value != showChannelLabels )
                {
                    showChannelLabels = value;
                    toolStripButtonShowChannelLabels.Checked = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "The time format for the list." )]
        [Category( "Appearance" )]
        [DefaultValue( "MM.dd.yyyy HH:mm:ss.fff" )]
        public string TimeFormat
        {
            get
            {
                return timeFormat;
            }
            set
            {
                // The formatted time is stored in each item's subitem, so every item is rebuilt to
                // apply the new format. Text uses the same format with the current culture.
                if ( value != timeFormat )
                {
                    timeFormat = value;
                    RebuildFromCache();
                }
            }
        }

        [Description( "Show the user control panel controlling which labels are shown." )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool ShowControlPanel
        {
            get
            {
                return showControlPanel;
            }
            set
            {
                if ( value != showControlPanel )
                {
                    // Only hides the toolbar; the filter properties can still be set in code.
                    toolStrip.Visible = showControlPanel = value;
                }
            }
        }

        [Description( "Show the device column" )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        public bool ShowDeviceColumn
        {
            get
            {
                return showDeviceColumn;
            }
            set
            {
                // Hiding the column means ResizeColumns gives it zero width; the items still carry
                // the device text.
                if ( value != showDeviceColumn )
                {
                    showDeviceColumn = value;
                    ResizeColumns();
                }
            }
        }

        #endregion

        #region Private methods

        private void GlobalInstance_ActiveChannelsChanged( object sender, EventArgs e )
        {
            UpdateActiveChannels();
        }

        /// <summary>
        /// Swaps the hooked collection in three steps. First, everything is unhooked from the old
        /// collection using the same reference test used when hooking, and its channels are
        /// removed. Next, all list state is reset. Finally, the new collection is hooked and
        /// loaded. The reset sits between the two halves so that entries left over from
        /// RemoveChannel's rebuilds are discarded before the new channels add theirs.
        /// </summary>
        private void UpdateActiveChannels()
        {
            // Channel changes can still arrive after the control is closed, and the list must not
            // be touched then.
            if ( IsDisposed )
            {
                return;
            }

            if ( activeChannels != null )
            {
                if ( activeChannels != SapiManager.GlobalInstance.LogFileAllChannels )
                {
                    activeChannels.ConnectCompleteEvent -= new SapiLayer1.ConnectCompleteEventHandler( OnConnectCompleteEvent );
                    activeChannels.DisconnectCompleteEvent -= new SapiLayer1.DisconnectCompleteEventHandler( OnDisconnectCompleteEvent );
                    if ( SapiManager.GlobalInstance.Sapi != null )
                    {
                        SapiManager.GlobalInstance.Sapi.LogFiles.LogFileLabelsChangedEvent -= new EventHandler( LogFiles_LogFileLabelsChangedEvent );
                    }
                }
                else
                {
                    SapiManager.GlobalInstance.LogFileChannels.LogFile.LogFilePlaybackUpdateEvent -= LogFile_LogFilePlaybackUpdateEvent;
                }

                // RemoveChannel acts only on live channels; a log file channel has nothing to
                // undo.
                foreach ( SapiLayer1.Channel channel in activeChannels )
                {
                    RemoveChannel( channel );
                }
            }

            activeChannels = SapiManager.GlobalInstance.AllActiveChannels;

            // Before the new channels load, the counter restarts at zero and the old items, the
            // cache and the red marker are all dropped.
            lastLogFilePlaybackUpdateItem = null;
            listViewLabels.Items.Clear();
            cachedLabels.Clear();
            counter = 0;

            if ( activeChannels != null )
            {
                if ( activeChannels != SapiManager.GlobalInstance.LogFileAllChannels )
                {
                    activeChannels.ConnectCompleteEvent += new SapiLayer1.ConnectCompleteEventHandler( OnConnectCompleteEvent );
                    activeChannels.DisconnectCompleteEvent += new SapiLayer1.DisconnectCompleteEventHandler( OnDisconnectCompleteEvent );
                    if ( SapiManager.GlobalInstance.Sapi != null )
                    {
                        SapiManager.GlobalInstance.Sapi.LogFiles.LogFileLabelsChangedEvent += new EventHandler( LogFiles_LogFileLabelsChangedEvent );
                    }
                }
                else
                {
                    SapiManager.GlobalInstance.LogFileChannels.LogFile.LogFilePlaybackUpdateEvent += LogFile_LogFilePlaybackUpdateEvent;
                }

                foreach ( SapiLayer1.Channel channel in activeChannels )
                {
                    AddChannel( channel );
                }

                if ( SapiManager.GlobalInstance.Labels != null )
                {
                    // Global labels are added after the channel entries; the sorter still places
                    // them by time.
                    AddRange(SapiManager.GlobalInstance.Labels.Select( label => new DrumrollLabel( label ) ) );
                }
            }
        }

        /// <summary>
        /// Walks the sorted items and returns the last one whose time is at or before source. It
        /// returns null if the list is empty or the first item is later. Example: with items at
        /// 10:00, 10:05 and 10:10 and a source of 10:07, the 10:05 item is returned. Among items
        /// with equal times, the last one wins.
        /// </summary>
        private ListViewItem GetCurrentAtTime( DateTime source )
        {
            ListViewItem retVal = null;
            foreach ( ListViewItem item in listViewLabels.Items )
            {
                var drumrollLabel = (DrumrollLabel)item.Tag;
                if ( drumrollLabel.Time > source )
                {
                    break;
                }
                retVal = item;
            }
            return retVal;
        }

        private void LogFiles_LogFileLabelsChangedEvent( object sender, EventArgs e )
        {
            if ( SapiManager.GlobalInstance.Labels != null )
            {
                // Only labels not yet cached are added, found by comparing the cached Source
                // objects with SapiManager's labels. OfType skips session and communications state
                // entries, whose Source is not a Label. ToList computes the difference once,
                // against the cache as it was before this call adds to it.
                var labels = SapiManager.GlobalInstance.Labels.Except( cachedLabels.Select( cachedLabel => cachedLabel.Source ).OfType<SapiLayer1.Label>() ).ToList();
                AddRange( labels.Select( labelToAdd => new DrumrollLabel( labelToAdd ) ) );
            }
        }

        /// <summary>
        /// Moves the red marker to the item at the log file's current time. The previous item gets
        /// back its normal color, WindowText for priority entries and GrayText otherwise, as in
        /// CreateItem. Nothing changes when no item is at or before that time or the marker is
        /// already on it.
        /// </summary>
        private void LogFile_LogFilePlaybackUpdateEvent( object sender, EventArgs e )
        {
            var logFile = sender as SapiLayer1.LogFile;
            if ( sender != null )
            {
                var current = GetCurrentAtTime( logFile.CurrentTime );
                if ( current != null && current != lastLogFilePlaybackUpdateItem )
                {
                    if ( lastLogFilePlaybackUpdateItem != null )
                    {
                        var priority = ((SeekTimeListView.DrumrollLabel)lastLogFilePlaybackUpdateItem.Tag).Priority;
                        lastLogFilePlaybackUpdateItem.ForeColor = priority ? System.Drawing.SystemColors.WindowText : System.Drawing.SystemColors.GrayText;
                    }

                    current.EnsureVisible();
                    current.ForeColor = System.Drawing.Color.Red;
                    lastLogFilePlaybackUpdateItem = current;
                }
            }
        }

        private void OnConnectCompleteEvent(object sender, SapiLayer1.ResultEventArgs e)
        {
            if ( IsDisposed )
            {
                return;
            }

            var channel = sender as SapiLayer1.Channel;
            // A failed connection adds nothing; a successful one loads the channel's entries and
            // hooks its state updates.
            if ( channel != null && e.Succeeded )
            {
                AddChannel( channel );
            }
        }

        /// <summary>
        /// A log file channel is recorded data: it adds a Session Start and a Session End entry per
        /// session, plus its stored communications state values. A live channel has its update
        /// event hooked before its existing values are added, and later values arrive through
        /// channel_CommunicationsStateValueUpdateEvent. Session entries are non-priority with index
        /// zero.
        /// </summary>
        private void AddChannel( SapiLayer1.Channel channel )
        {
            if ( channel.LogFile != null )
            {
                AddRange( channel.Sessions.SelectMany( session => new[] { new DrumrollLabel( session.StartTime, "Session Start", channel.Ecu.Name ),
                                                                          new DrumrollLabel( session.EndTime, "Session End", channel.Ecu.Name ) } ) );
            }
            else
            {
                channel.CommunicationsStateValueUpdateEvent += new SapiLayer1.CommunicationsStateValueUpdateEventHandler( channel_CommunicationsStateValueUpdateEvent );
            }
            AddRange( channel.CommunicationsStateValues.Select( csv => new DrumrollLabel( csv, counter++ ) ) );
        }

        private void channel_CommunicationsStateValueUpdateEvent( object sender, SapiLayer1.CommunicationsStateValueEventArgs e )
        {
            // Each new value takes the next counter value, so values at the same time keep their
            // arrival order.
            AddRange( new[] { new DrumrollLabel( e.CommunicationsStateValue, counter++ ) } );
        }

        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            RemoveChannel( sender as SapiLayer1.Channel );
        }

        /// <summary>
        /// Acts on live channels only. It unhooks state updates and drops cached entries whose
        /// device is this channel's device and whose time lies within the channel's start and end
        /// times, then rebuilds the list. Entries of that device outside the span, and entries of
        /// other devices, stay.
        /// </summary>
        private void RemoveChannel( SapiLayer1.Channel channel )
        {
            if ( channel.LogFile == null )
            {
                channel.CommunicationsStateValueUpdateEvent -= new SapiLayer1.CommunicationsStateValueUpdateEventHandler( channel_CommunicationsStateValueUpdateEvent );
                cachedLabels = cachedLabels.Where( label => label.Ecu != channel.Ecu.Name || label.Time < channel.StartTime || label.Time > channel.EndTime ).ToList();
                RebuildFromCache();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Columns are sized from the list's width, and the channels are first loaded here
            // rather than in the constructor.
            ResizeColumns();
            UpdateActiveChannels();
            base.OnLoad(e);
        }

        /// <summary>
        /// Splits the width left after the image column and a 30 pixel margin: a quarter goes to
        /// time, a sixth to the device when shown, and the rest to the name. Example: a client
        /// width of 530 with 16 pixel images leaves 484, so time gets 121, device 80 (integer
        /// division) and name 283.
        /// </summary>
        private void ResizeColumns()
        {
            columnHeaderImageSpacing.Width = imageList.ImageSize.Width;
            int totalRemainingWidth = listViewLabels.ClientSize.Width - imageList.ImageSize.Width - 30;
            columnTime.Width = totalRemainingWidth / 4;
            columnEcu.Width = (showDeviceColumn ? (totalRemainingWidth / 6) : 0 );
            columnName.Width = totalRemainingWidth - columnTime.Width - columnEcu.Width;
        }

        /// <summary>
        /// Orders entries by time, with fixed tie rules so equal times always come out in the same
        /// order.
        /// </summary>
        private sealed class LabelComparer : IComparer, IComparer<DrumrollLabel>
        {
            #region IComparer<DrumrollLabel> Members

            public int Compare( DrumrollLabel x, DrumrollLabel y )
            {
                // At equal times, Log File Start goes first and Log File End last. Otherwise
                // non-priority entries come before priority ones, then lower Index comes first,
                // and finally names are compared case-sensitively in the current culture.
                if (x.Time == y.Time)
                {
                    if( string.Equals( x.Name, "Log File End" ) || string.Equals( y.Name, "Log File Start" ) )
                    {
                        return 1;
                    }
                    else if( string.Equals( x.Name, "Log File Start" ) || string.Equals( y.Name, "Log File End" ) )
                    {
                        return -1;
                    }
                    else if (x.Priority != y.Priority)
                    {
                        return x.Priority ? 1 : -1;
                    }
                    else if (x.Index != y.Index)
                    {
                        return x.Index <= y.Index ? -1 : 1;
                    }
                    else
                    {
                        // comparing two user events.  sort by name
                        return string.Compare(x.Name, y.Name, false, System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
                else
                {
                    return DateTime.Compare( x.Time, y.Time );
                }
            }

            #endregion

            #region IComparer Members

            /// <summary>
            /// Used by the list's sorter. It unwraps ListViewItem tags, places a DrumrollLabel
            /// after anything else, and throws when neither side is a DrumrollLabel.
            /// </summary>
            public int Compare( object x, object y )
            {
                var lvItem = x as ListViewItem;
                if (lvItem != null)
                {
                    x = lvItem.Tag;
                }

                lvItem = y as ListViewItem;
                if (lvItem != null)
                {
                    y = lvItem.Tag;
                }

                if( x is DrumrollLabel )
                {
                    if ( y is DrumrollLabel)
                    {
                        return Compare( (DrumrollLabel)x, (DrumrollLabel)y );
                    }
                    return 1;
                }
                else if( y is DrumrollLabel )
                {
                    return -1;
                }
                else
                {
                    throw new ArgumentException("Neither source is a DrumrollLabel");
                }
            }

            #endregion
        }

        /// <summary>
        /// Value holding one row: time, shown name, device name, prefix, priority, index and the
        /// object it was built from. Each constructor chains to this(), so fields it does not set
        /// keep their defaults of null, false or zero.
        /// </summary>
        private struct DrumrollLabel
        {
            #region Private Members

            private readonly DateTime time;
            private readonly string   name;
            private readonly string   labelPrefix;
            private readonly bool     priority;
            private readonly string   ecu;
            private readonly int      index;
            private readonly object   source;

            #endregion

            #region Public Members

            /// <summary>
            /// Text entry such as a session start or end. Its Source is the text itself, so CanAdd
            /// and GetImageIndex treat it only by its device name.
            /// </summary>
            public DrumrollLabel( DateTime time, string text, string ecu ) : this()
            {
                this.time   = time;
                this.name   = text;
                this.ecu    = ecu;
                this.source = text;
            }

            /// <summary>
            /// Label entries are the only priority entries, so they are drawn in WindowText and
            /// sort after other entries at the same time. A label without a device gets an empty
            /// device name, which CanAdd and GetImageIndex treat as a user label.
            /// </summary>
            public DrumrollLabel( SapiLayer1.Label label ) : this()
            {
                this.time           = label.Time;
                this.labelPrefix    = label.GetLabelPrefix();
                this.name           = label.DecodedName();
                this.ecu            = label.Ecu != null ? label.Ecu.Name : string.Empty;
                this.priority       = true;
                this.source         = label;
            }

            public DrumrollLabel( SapiLayer1.CommunicationsStateValue csv, int index ) : this()
            {
                this.time   = csv.Time;
                // FormatDisplayString(true) provides the shown text, and index records the arrival
                // order used for ties.
                this.name   = csv.FormatDisplayString( true );
                this.ecu    = csv.Channel.Ecu.Name;
                this.index  = index;
                this.source = csv;
            }

            public DateTime Time
            {
                get
                {
                    return time;
                }
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public string LabelPrefix
            {
                get 
                { 
                    return labelPrefix; 
                }
            }

            public bool Priority
            {
                get
                {
                    return this.priority;
                }
            }

            public string Ecu
            {
                get
                {
                    return ecu;
                }
            }

            public int Index
            {
                get
                {
                    return index;
                }
            }

            /// <summary>
            /// Its runtime type picks the image and the filter rule. For labels it is also matched
            /// against SapiManager's labels to find new ones.
            /// </summary>
            public object Source
            {
                get
                {
                    return source;
                }
            }
            #endregion
        }

        /// <summary>
        /// Replaces every item from the cache through CanAdd and CreateItem, then reapplies the
        /// time saved beforehand, because the old items and their selection are gone. The red
        /// playback marker is dropped along with the old items.
        /// </summary>
        private void RebuildFromCache()
        {
            var lastSelectedTime = selectedTime;
            lastLogFilePlaybackUpdateItem = null;
            listViewLabels.Items.Clear();
            var listViewItems = cachedLabels.Where( cachedLabel => CanAdd( cachedLabel ) ).Select( cachedLabel => CreateItem( cachedLabel ) );
            listViewLabels.Items.AddRange( listViewItems.ToArray() );
            SelectedTime = lastSelectedTime;
        }

        /// <summary>
        /// Every entry goes into the cache, but only those passing CanAdd become items. Scrolling
        /// to the last item is queued with BeginInvoke, which needs a window handle, so it runs on
        /// the UI thread after the current work. The IsDisposed check covers a control closed
        /// before the queued call runs.
        /// </summary>
        private void AddRange( IEnumerable<DrumrollLabel> labels )
        {
            this.cachedLabels.AddRange( labels );
            var items = labels.Where( newLabel => CanAdd( newLabel ) ).Select( newLabel => CreateItem( newLabel ) );
            listViewLabels.Items.AddRange( items.ToArray() );

            if (this.IsHandleCreated )
            {
                this.BeginInvoke(
                new Action( () =>
                {
                    if (!IsDisposed && listViewLabels.Items.Count > 0)
                    {
                        listViewLabels.Items[listViewLabels.Items.Count-1].EnsureVisible();
                    }
                } ) );
            }
        }

        private ListViewItem CreateItem( DrumrollLabel label )
        {
            // The first column has empty text and shows only the image; the subitems follow the
            // column order of time, device and name. The label in Tag is what the comparer, Text,
            // the selection and the playback code read back.
            ListViewItem retVal = new EvroRia.Windows.Forms.ListViewExGroupItem( string.Empty );
            retVal.SubItems.Add( label.Time.ToString( timeFormat, System.Globalization.CultureInfo.CurrentCulture ) );
            retVal.SubItems.Add( label.Ecu );
            retVal.SubItems.Add( label.Name );
            retVal.Tag = label;
            retVal.ImageIndex = GetImageIndex(label);
            retVal.ForeColor = label.Priority ? System.Drawing.SystemColors.WindowText : SystemColors.GrayText;
            return retVal;
        }

        /// <summary>
        /// Chooses the image index: 2 for communications state values, 3 for navigation labels
        /// without a device, 0 for other entries without a device, and 1 for any other entry with a
        /// device.
        /// </summary>
        private static int GetImageIndex(DrumrollLabel label)
        {
            if (label.Source is SapiLayer1.CommunicationsStateValue)
            {
                return 2;
            }
            else if (string.IsNullOrEmpty(label.Ecu))
            {
                if (label.Source is SapiLayer1.Label && (label.Source as SapiLayer1.Label).IsNavigation())
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Picks a rule by source. Communications state values follow ShowCommunicationsState and
        /// navigation labels follow ShowNavigationLabels. Other entries follow ShowChannelLabels
        /// when they have a device, or ShowUserLabels plus the prefix filter when they do not.
        /// Navigation labels are tested before the device, so a navigation label with a device is
        /// governed only by ShowNavigationLabels.
        /// </summary>
        private bool CanAdd( DrumrollLabel label )
        {
            if ( label.Source is SapiLayer1.CommunicationsStateValue )
            {
                if ( showCommunicationsState )
                {
                    return true;
                }
            }
            else if (label.Source is SapiLayer1.Label && (label.Source as SapiLayer1.Label).IsNavigation())
            {
                if ( showNavigationLabels )
                {
                    return true;
                }
            }
            else
            {
                if ( !string.IsNullOrEmpty ( label.Ecu ) && showChannelLabels )
                {
                    return true;
                }
                else if ( string.IsNullOrEmpty ( label.Ecu ) && showUserLabels )
                {
                    if ( !filterUserLabels )
                    {
                        return true;
                    }
                    else
                    {
                        // With filtering on, a user label with no prefix always passes, and a
                        // prefixed one passes only on an exact match. A text entry without a
                        // device reaches the prefix test with a null LabelPrefix, which fails
                        // unless RequiredUserLabelPrefix is null.
                        if (label.Source is SapiLayer1.Label && !(label.Source as SapiLayer1.Label).HasPrefix())
                        {
                            return true;
                        }

                        if ( string.Equals( label.LabelPrefix, requiredUserLabelPrefix ) )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void OnSelectedIndexChanged( object sender, EventArgs e )
        {
            // Only a single selection yields a time. The event fires on every selection change,
            // including those caused by SelectedTime and by rebuilds.
            if ( listViewLabels.SelectedItems.Count == 1 )
            {
                DrumrollLabel label = (DrumrollLabel)listViewLabels.SelectedItems[0].Tag;
                this.selectedTime = label.Time;
            }
            else
            {
                this.selectedTime = null;
            }

            if ( SelectedTimeChanged != null )
            {
                SelectedTimeChanged( this, new EventArgs() );
            }
        }

        private void OnItemActivate( object sender, EventArgs e )
        {
            if ( TimeActivate != null )
            {
                TimeActivate( this, new EventArgs() );
            }
        }

        private void toolStripButtonShowUserLabels_Click( object sender, EventArgs e )
        {
            // Toolbar clicks go through the properties, so the check mark and the list update
            // together.
            ShowUserLabels = !ShowUserLabels;
        }

        private void toolStripButtonShowChannelLabels_Click( object sender, EventArgs e )
        {
            ShowChannelLabels = !ShowChannelLabels;
        }

        private void toolStripButtonShowCommunicationsState_Click( object sender, EventArgs e )
        {
            ShowCommunicationsState = !ShowCommunicationsState;
        }

        private void toolStripButtonShowNavigationLabels_Click(object sender, EventArgs e)
        {
            ShowNavigationLabels = !ShowNavigationLabels;
        }

        #endregion

        #region IDispose
        /// <summary>
        /// The global event is always unhooked. The channel and log file events are unhooked only
        /// when disposing, using the same reference test as UpdateActiveChannels.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }

            SapiManager.GlobalInstance.ActiveChannelsChanged -= new EventHandler( GlobalInstance_ActiveChannelsChanged );
            // A closed list no longer follows the connections, nor the log file's playback.
            if ( disposing && activeChannels != null && activeChannels != SapiManager.GlobalInstance.LogFileAllChannels )
            {
                activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                // Every channel in the collection is unhooked from state updates, including log
                // file channels.
                foreach ( SapiLayer1.Channel channel in activeChannels )
                {
                    channel.CommunicationsStateValueUpdateEvent -= channel_CommunicationsStateValueUpdateEvent;
                }
                if ( SapiManager.GlobalInstance.Sapi != null )
                {
                    SapiManager.GlobalInstance.Sapi.LogFiles.LogFileLabelsChangedEvent -= LogFiles_LogFileLabelsChangedEvent;
                }
            }
            else if ( disposing && activeChannels != null )
            {
                SapiManager.GlobalInstance.LogFileChannels.LogFile.LogFilePlaybackUpdateEvent -= LogFile_LogFilePlaybackUpdateEvent;
            }

            base.Dispose( disposing );
        }
        #endregion

        #region Designer Code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private EvroRia.Windows.Forms.ListViewEx listViewLabels;
        private System.Windows.Forms.ColumnHeader columnTime;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnEcu;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowUserLabels;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowChannelLabels;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowCommunicationsState;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ColumnHeader columnHeaderImageSpacing;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowNavigationLabels;

        /// <summary>
        /// Designer layout: four columns (image spacing, time, device, name) and four toggle
        /// buttons. The buttons all start checked except navigation, matching the field defaults.
        /// The selection and activation handlers are wired to the list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SeekTimeListView));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonShowUserLabels = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowChannelLabels = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowCommunicationsState = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowNavigationLabels = new System.Windows.Forms.ToolStripButton();
            this.listViewLabels = new EvroRia.Windows.Forms.ListViewEx();
            this.columnHeaderImageSpacing = new System.Windows.Forms.ColumnHeader();
            this.columnTime = new System.Windows.Forms.ColumnHeader();
            this.columnEcu = new System.Windows.Forms.ColumnHeader();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewLabels)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "add_user_event.png");
            this.imageList.Images.SetKeyName(1, "Labels.png");
            this.imageList.Images.SetKeyName(2, "autoconnect_on.png");
            this.imageList.Images.SetKeyName(3, "navigation_label.png");
            // 
            // toolStrip
            // 
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonShowUserLabels,
            this.toolStripButtonShowChannelLabels,
            this.toolStripButtonShowCommunicationsState,
            this.toolStripButtonShowNavigationLabels});
            this.toolStrip.Name = "toolStrip";
            // 
            // toolStripButtonShowUserLabels
            // 
            this.toolStripButtonShowUserLabels.Checked = true;
            this.toolStripButtonShowUserLabels.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonShowUserLabels.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowUserLabels.Image = global::EvroRia.Common.Properties.Resources.add_user_event;
            resources.ApplyResources(this.toolStripButtonShowUserLabels, "toolStripButtonShowUserLabels");
            this.toolStripButtonShowUserLabels.Name = "toolStripButtonShowUserLabels";
            this.toolStripButtonShowUserLabels.Click += new System.EventHandler(this.toolStripButtonShowUserLabels_Click);
            // 
            // toolStripButtonShowChannelLabels
            // 
            this.toolStripButtonShowChannelLabels.Checked = true;
            this.toolStripButtonShowChannelLabels.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonShowChannelLabels.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowChannelLabels.Image = global::EvroRia.Common.Properties.Resources.Labels;
            resources.ApplyResources(this.toolStripButtonShowChannelLabels, "toolStripButtonShowChannelLabels");
            this.toolStripButtonShowChannelLabels.Name = "toolStripButtonShowChannelLabels";
            this.toolStripButtonShowChannelLabels.Click += new System.EventHandler(this.toolStripButtonShowChannelLabels_Click);
            // 
            // toolStripButtonShowCommunicationsState
            // 
            this.toolStripButtonShowCommunicationsState.Checked = true;
            this.toolStripButtonShowCommunicationsState.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonShowCommunicationsState.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowCommunicationsState.Image = global::EvroRia.Common.Properties.Resources.autoconnect_on;
            resources.ApplyResources(this.toolStripButtonShowCommunicationsState, "toolStripButtonShowCommunicationsState");
            this.toolStripButtonShowCommunicationsState.Name = "toolStripButtonShowCommunicationsState";
            this.toolStripButtonShowCommunicationsState.Click += new System.EventHandler(this.toolStripButtonShowCommunicationsState_Click);
            // 
            // toolStripButtonShowNavigationLabels
            // 
            this.toolStripButtonShowNavigationLabels.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowNavigationLabels.Image = global::EvroRia.Common.Properties.Resources.navigation_label;
            resources.ApplyResources(this.toolStripButtonShowNavigationLabels, "toolStripButtonShowNavigationLabels");
            this.toolStripButtonShowNavigationLabels.Name = "toolStripButtonShowNavigationLabels";
            this.toolStripButtonShowNavigationLabels.Click += new System.EventHandler(this.toolStripButtonShowNavigationLabels_Click);
            // 
            // listViewLabels
            // 
            this.listViewLabels.CanDelete = false;
            this.listViewLabels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderImageSpacing,
            this.columnTime,
            this.columnEcu,
            this.columnName});
            resources.ApplyResources(this.listViewLabels, "listViewLabels");
            this.listViewLabels.EditableColumn = -1;
            this.listViewLabels.Name = "listViewLabels";
            this.listViewLabels.ShowGlyphs = EvroRia.Windows.Forms.GlyphBehavior.Hide;
            this.listViewLabels.ShowStateImages = EvroRia.Windows.Forms.ImageBehavior.Hide;
            this.listViewLabels.SmallImageList = this.imageList;
            this.listViewLabels.UseCompatibleStateImageBehavior = false;
            this.listViewLabels.ItemActivate += new System.EventHandler(this.OnItemActivate);
            this.listViewLabels.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            // 
            // columnHeaderImageSpacing
            // 
            resources.ApplyResources(this.columnHeaderImageSpacing, "columnHeaderImageSpacing");
            // 
            // columnTime
            // 
            resources.ApplyResources(this.columnTime, "columnTime");
            // 
            // columnEcu
            // 
            resources.ApplyResources(this.columnEcu, "columnEcu");
            // 
            // columnName
            // 
            resources.ApplyResources(this.columnName, "columnName");
            // 
            // SeekTimeListView
            // 
            this.Controls.Add(this.listViewLabels);
            this.Controls.Add(this.toolStrip);
            this.Name = "SeekTimeListView";
            resources.ApplyResources(this, "$this");
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewLabels)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
