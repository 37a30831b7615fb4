namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using EvroRia.Collections;
    using EvroRia.Common;
    using EvroRia.UnitConversion;
	using SapiLayer1;
    using Instruments.Design;
    using Properties;

	/// <summary>
	///  Tree view that lists the qualifiers of the active channels.
	/// </summary>
	public class QualifiersTreeView : QualifiersTreeViewBase
	{
		#region Fields

		private System.ComponentModel.Container components;
		private SapiLayer1.ChannelBaseCollection activeChannels;
		private string filterText = String.Empty;
		private bool includeOfflineConnections = false;
		private bool includeDiscrete = false;
		private bool includeDump = false;
		private bool showHidden = false;
		private QualifierTypes qualifierType = QualifierTypes.Instrument;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifiersTreeView"/> class.
		/// </summary>
		/// <param name="container">The container.</param>
		public QualifiersTreeView(IContainer container) : base(container)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifiersTreeView"/> class.
		/// </summary>
		public QualifiersTreeView()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Properties (8)

		/// <summary>
		/// Gets or sets the text used to filter the tree items.
		/// </summary>
		/// <value>The filter text.</value>
		[Localizable(true)]
		[Browsable(true)]
		[Category("Behavior")]
		[Description("The text used to filter the tree items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("")]
		public string FilterText
		{
			get { return filterText; }
			set
			{
				// Each setter rebuilds the tree only when the value actually changes.
				// ShowCheckedOnly does not rebuild on its own, so the tree must be refreshed after
				// setting it.
				if (filterText != value) {
					filterText = value;
					RefreshTree();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the tree is being filtered.
		/// </summary>
		/// <value><c>true</c> if the tree is filtered; otherwise, <c>false</c>.</value>
		[Browsable(false)]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsFiltered
		{
			// A null filter text counts as not filtered, the same as an empty one.
			get { return filterText != null && filterText.Length > 0; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tree shows only the items that are currently checked.
		/// This property applies only when checkboxes are being used.
		/// </summary>
		/// <value><c>true</c> if only checked items are displayed; otherwise, <c>false</c>.</value>
		[DefaultValue(false)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowCheckedOnly { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include offline connections in the list.
		/// </summary>
		/// <value><see langword="true"/> if offline connections are included; otherwise <see langword="false"/>.</value>
		/// <remarks>Default is <see langword="false"/></remarks>
		[DefaultValue(false)]
		[Browsable(true)]
		[Category("Behavior")]
		[Description("When true, offline connections are also included when populating the tree; otherwise, only online connections are used.")]
		[Localizable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IncludeOfflineConnections
		{
			get { return includeOfflineConnections; }
			set
			{
				if (value != includeOfflineConnections)
				{
					includeOfflineConnections = value;
					RefreshTree();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to include items described as discrete in the list.
		/// </summary>
		/// <value><see langword="true"/> if items described as discrete are included; otherwise <see langword="false"/>.</value>
		/// <remarks>Default is <see langword="false"/></remarks>
		[Browsable(true)]
		[Category("Behavior")]
		[Description("When true, items that use discrete enumerated values are shown in the list; otherwise, they are not.")]
		[Localizable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(false)]
		public bool IncludeDiscreteQualifiers
		{
			get { return includeDiscrete; }
			set
			{
				if (value != includeDiscrete)
				{
					includeDiscrete = value;
					RefreshTree();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to include items described as dump in the list.
		/// </summary>
		/// <value><see langword="true"/> if items described as dump are included; otherwise <see langword="false"/>.</value>
		/// <remarks>Default is <see langword="false"/></remarks>
		[Category("Behavior")]
		[Browsable(true)]
		[Description("When true, items that use dumps are shown in the list; otherwise, they are not.")]
		[Localizable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(false)]
		public bool IncludeDumpQualifiers
		{
			get { return includeDump; }
			set
			{
				if (value != includeDump)
				{
					includeDump = value;
					RefreshTree();
				}
			}
		}

		/// <summary>
		/// Gets or sets the qualifier types to be listed.
		/// </summary>
		/// <value>The qualifier types.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("Behavior")]
		[Description("The qualifier types to be listed.")]
		[Localizable(false)]
		public QualifierTypes QualifierTypes
		{
			get { return qualifierType; }
			set
			{
				if (qualifierType != value)
				{
					qualifierType = value;
					RefreshTree();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to include hidden items in the list.
		/// </summary>
		/// <value><see langword="true"/> if hidden items are included; otherwise <see langword="false"/>.</value>
		/// <remarks>Default is <see langword="false"/></remarks>
		[Category("Behavior")]
		[Browsable(true)]
		[DefaultValue(false)]
		[Description("When true, hidden items are shown in the list; otherwise, they are not.")]
		[Localizable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowHidden
		{
			get { return showHidden; }
			set
			{
				if (value != showHidden)
				{
					showHidden = value;
					RefreshTree();
				}
			}
		}

		#endregion Properties

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			ResumeLayout(false);
		}

		#endregion Component Designer generated code

		#region Methods

		#region QualifiersTreeViewBase Implementation

		/// <summary>
		/// Called when it is time to build the tree.
		/// </summary>
		protected override void OnBuildTree()
		{
			var ecuCollection = Nodes;

			TreeNode filterNode = null;
			// When a filter or checked-only mode is active, all channel nodes go under a bold
			// header node. Its text is the search-results name, the separator and the show-checked
			// name, with either part left out when its mode is off.
			if (IsFiltered || ShowCheckedOnly) {
				string filterName = String.Empty;
				if (IsFiltered) {
					filterName = Resources.NodeNameSearchResults;
					if (ShowCheckedOnly) {
						filterName += Resources.NodeNameSeparator;
					}
				}
				if (ShowCheckedOnly) {
					filterName += Resources.NodeNameShowChecked;
				}
				filterNode = new TreeNode(filterName);
				filterNode.NodeFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);
                filterNode.BackColor = System.Drawing.SystemColors.Control;
				AddListItem(filterNode);
				ecuCollection = filterNode.Nodes;
			}

			if (activeChannels != null) {
                // Channels are ordered by ECU priority. LINQ orderby is stable, so channels with
                // equal priority keep their collection order.
                var orderedActiveChannels = from c in (IEnumerable<Channel>)activeChannels
                                            orderby c.Ecu.Priority
                                            select c;
                foreach (var channel in orderedActiveChannels)
                {
					// A channel is listed when it has a connection resource or a log file, so
					// log-file channels count as connected; all others appear only when offline
					// connections are included.
					if (includeOfflineConnections || channel.ConnectionResource != null || channel.LogFile != null) {
						AddChannelListItem(channel, ecuCollection);
					}
				}
			}
			if (filterNode != null)
			{
				// Only the header itself is expanded here, because each channel node is expanded
				// as it is added.
				filterNode.Expand();
			}
		}

		#endregion QualifiersTreeViewBase Implementation

		private void AddQualifierListItem(IDiogenesDataItem dataItem, TreeNodeCollection parentCollection, QualifierTypes type)
		{
			if (IsQualifierListable(dataItem, type)) {
                var qual = new Qualifier(type, dataItem.Channel.Ecu.Name, dataItem.Qualifier);
				// In checked-only mode, only qualifiers already in SelectedItems are added.
				// Contains must match this newly built Qualifier, so the result depends on how
				// Qualifier compares ECU name, type and qualifier.
				if (!ShowCheckedOnly || ((ICollection<Qualifier>)SelectedItems).Contains(qual))
				{
					string qualifierDisplay = dataItem.Name;
                    if (SapiManager.GlobalInstance.ListBy == ListByType.Message && type == QualifierTypes.Instrument)
					{
                        qualifierDisplay = ((Instrument)dataItem).ByMessageDisplayName();
					}
                    AddListItem(qualifierDisplay, qual, parentCollection);
				}
			}
		}

		private void AddQualifierGroupListItem(Group group, TreeNodeCollection parentCollection, QualifierTypes type)
		{
			var groupItem = new TreeNode(group.Name);
			foreach (IDiogenesDataItem item in group.Items) {
				AddQualifierListItem(item, groupItem.Nodes, type);
			}
			// Groups with no listable items are dropped, so no empty group nodes appear.
			if (groupItem.Nodes.Count > 0) {
				AddListItem(groupItem, parentCollection);
			}
		}

		private void AddChannelListItem(Channel channel, TreeNodeCollection parentCollection)
		{
			if (channel != null) {
				var channelItem = new TreeNode(String.Format(CultureInfo.CurrentCulture,
					Resources.MessageFormatQualifierTreeViewEcuVariant,
					channel.Ecu.DisplayName, channel.DiagnosisVariant.Name));
				channelItem.NodeFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);
                channelItem.BackColor = System.Drawing.SystemColors.Control;
				// QualifierTypes is treated as flags. Each set bit adds its own section of groups
				// to the channel node, always in this fixed order.
				if ((qualifierType & QualifierTypes.Instrument) != 0)
				{
                    if (SapiManager.GlobalInstance.ListBy == ListByType.Unit)
					{
						AddQualifiers(channelItem, channel.Instruments, QualifierTypes.Instrument);
					}
					else
					{
						AddMessages(channelItem, channel.Instruments.ByVisibleMessage());
					}
				}
				if ((qualifierType & QualifierTypes.EcuInformation) != 0)
				{
					AddQualifiers(channelItem, channel.EcuInfos, QualifierTypes.EcuInformation);
				}
				if ((qualifierType & QualifierTypes.Parameter) != 0)
				{
					AddQualifiers(channelItem, channel.Parameters, QualifierTypes.Parameter);
				}
				if ((qualifierType & QualifierTypes.ServiceRoutine) != 0)
				{
					AddQualifiers(channelItem, channel.Services, QualifierTypes.ServiceRoutine);
				}
				// Channels with no listable items are left out entirely, so filtering can remove
				// whole ECUs from the tree.
				if (channelItem.Nodes.Count > 0) {
					AddListItem(channelItem, parentCollection);
					channelItem.ExpandAll();
				}
			}
		}

		#region Used By Group by = Unit Support

        /// <summary>
        /// Builds the group name for the specified <see cref="IDiogenesDataItem"/> based on its unit.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <returns>The dimension type of the unit if there is one; otherwise the default no unit group.</returns>
        internal static string UnitDisplayGroup(IDiogenesDataItem dataItem)
        {
            // Items with units are grouped by the unit's dimension type. Items without units but
            // with at least one choice go to the enum group, and everything else goes to the
            // no-unit group.
            if (!String.IsNullOrEmpty(dataItem.Units))
            {
                return Converter.GlobalInstance.DimensionType(dataItem.Units);
            }
            if (dataItem.Choices != null && dataItem.Choices.Count > 0)
            {
                return Resources.Group_NoUnitEnum;
            }
            return Resources.Group_NoUnit;
        }

		#endregion Used By Group by = Unit Support

		private void AddMessages(TreeNode ecuItem, IEnumerable<IGrouping<string, Instrument>> messageList)
		{
			var messageGroup = new GroupCollection();
			foreach (var message in messageList)
			{
				foreach (Instrument item in message.ToList())
				{
					// Each instrument chooses its group name from the message key, so instruments
					// from different messages can share a group.
					messageGroup.Add(item.ByMessageGroupName(message.Key), item);
				}
			}
			foreach (Group group in messageGroup)
			{
                AddQualifierGroupListItem(group, ecuItem.Nodes, QualifierTypes.Instrument);
			}
		}

		private void AddQualifiers(TreeNode ecuItem, ICollection collection, QualifierTypes type)
		{
			var list = new GroupCollection();
			foreach (IDiogenesDataItem item in collection)
			{
				// Routine controls are grouped by their own GroupName. All other types are grouped
				// by the unit dimension from UnitDisplayGroup.
				var name = type == QualifierTypes.ServiceRoutine
					? item.GroupName
                    : UnitDisplayGroup(item);
				list.Add(name, item);
			}
			foreach (Group group in list)
			{
				AddQualifierGroupListItem(group, ecuItem.Nodes, type);
			}
		}

		private void UpdateActiveChannels()
		{
			// Unsubscribe from the previous collection before replacing it, so a stale collection
			// can no longer trigger refreshes of this tree.
			if (activeChannels != null) {
				activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
				activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
				activeChannels = null;
			}
			activeChannels = SapiManager.GlobalInstance.AllActiveChannels;
			if (activeChannels != null) {
				activeChannels.ConnectCompleteEvent += OnConnectCompleteEvent;
				activeChannels.DisconnectCompleteEvent += OnDisconnectCompleteEvent;
			}
			RefreshTree();
		}

		private bool IsQualifierListable(IDiogenesDataItem dataItem, QualifierTypes type)
		{
			bool isListable = false;
			// Hidden items are rejected before the type check, so the None and unknown-type
			// exceptions are only thrown for visible items or when hidden ones are shown.
			if (dataItem.Visible || showHidden) {
				switch (type) {
					case QualifierTypes.Instrument:
						var param = dataItem as Instrument;
						isListable = IsListableType(param.Type);
						break;
					case QualifierTypes.Parameter:
						var meas = dataItem as Parameter;
						isListable = IsListableType(meas.Type);
						break;
					case QualifierTypes.ServiceRoutine:
					case QualifierTypes.EcuInformation:
						isListable = true;
						break;
					case QualifierTypes.None:
						throw new InvalidOperationException("No qualifier type selected");
					default:
						throw new InvalidOperationException("unknown qualifier type");
				}
				if (isListable) {
					isListable = false;
					// The text filter always matches the data item's Name, even when message
					// listing shows a different display name. A null or empty filter lets every
					// item through.
					if (!IsFiltered || StringFilter.Match(dataItem.Name, filterText, MatchMode.Contains)) {
						isListable = true;
					}
				}
			}
			return isListable;
		}

		private bool IsListableType(Type type)
		{
			// Types are compared exactly, so only Choice and Dump themselves are gated by the
			// discrete and dump settings. Every other type is always listable.
			if (type == typeof(Choice)) 
			{
				return includeDiscrete;
			} 
			if (type == typeof(Dump)) 
			{
				return includeDump;
			}
			return true;
		}

		private void OnActiveChannelsChanged(object sender, EventArgs e)
		{
			UpdateActiveChannels();
		}

		private void OnListByChanged(object sender, EventArgs e)
		{
			RefreshTree();
		}

		private void OnConnectCompleteEvent(object sender, ResultEventArgs e)
		{
			// A failed connect leaves the tree as it is. A disconnect always rebuilds it.
			if (e.Succeeded) {
				RefreshTree();
			}
		}

		private void OnDisconnectCompleteEvent(object sender, EventArgs e)
		{
			RefreshTree();
		}

		#endregion Methods

		#region UserControl Implementation

		/// <summary>
		/// Raises the <see cref="Control.HandleCreated" /> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs" /> that contains the event data.</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			// Subscriptions to the global manager are made only at run time, so the designer never
			// touches the diagnostic layer.
			if (!DesignMode) {
				SapiManager.GlobalInstance.ActiveChannelsChanged += OnActiveChannelsChanged;
				SapiManager.GlobalInstance.ListByChanged += OnListByChanged;
				UpdateActiveChannels();
			}
			base.OnHandleCreated(e);
		}

		/// <summary>
		/// Raises the <see cref="Control.HandleDestroyed" /> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs" /> that contains the event data.</param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (!DesignMode) {
				SapiManager.GlobalInstance.ActiveChannelsChanged -= OnActiveChannelsChanged;
				SapiManager.GlobalInstance.ListByChanged -= OnListByChanged;
				if (activeChannels != null) {
					activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
					activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
				}
			}
			base.OnHandleDestroyed(e);
		}
		#endregion UserControl Implementation
	}
}
