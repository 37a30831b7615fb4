/*
 * Shows signal values as traces on a zoomable time chart, with a legend list and an events list in
 * a side tab control. Callers fill the Instruments qualifier collection, and changes to it, to the
 * global set of active channels, or to their connect state end by marking the traces dirty and
 * invalidating the control. The next OnPaint rebuilds traces and legend rows in UpdateTraces, then
 * UpdateState sets the chart's current time from the clock or the first log file. A one-second
 * timer marks the state dirty so that time keeps moving, while the update flag keeps legend and
 * chart selection from re-triggering each other. A static helper reuses one instance with its side
 * panels hidden to show a single item in a modal tool window.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using EvroRia.Interfaces;
using EvroRia.Common;

using SapiLayer1;
using System.Globalization;
using EvroRia.Collections;
using System.Linq;
using EvroRia.Windows.Forms;
using EvroRia.Windows.Forms.Themed;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>Chart Instrument Display</summary>
    public class ChartInstrument : UserControl, ISearchable
    {
        #region Designer Overrides
        #region Backing Fields
        /// <summary>
        /// Both flags start true because InitializeComponent puts both tab pages on the tab
        /// control. The ShowLegend and ShowEvents setters compare against these flags to decide
        /// whether to add or remove a page.
        /// </summary>
        private bool showLegend = true;
        private bool showEvents = true;
        #endregion

        #region BackgroundImageLayout Property
        /// <summary>Defines the image layout to be used when displaying the background image on the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ImageLayout BackgroundImageLayout { get { return base.BackgroundImageLayout; } set { base.BackgroundImageLayout = value; } }
        #endregion

        #region UseWaitCursor Property
        /// <summary>Gets or sets a value indicating whether the wait cursor is displayed for the current control and all its child controls.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool UseWaitCursor { get { return base.UseWaitCursor; } set { base.UseWaitCursor = value; } }
        #endregion

        #region AutoValidate Property
        /// <summary>Gets or sets a value indicating whether the control causes validation to be performed on any controls that require validation when it receives focus.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoValidate AutoValidate { get { return base.AutoValidate; } set { base.AutoValidate = value; } }
        #endregion

        #region ContextMenuStrip Property
        /// <summary>Gets or sets the shortcut menu associated with the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ContextMenuStrip ContextMenuStrip { get { return base.ContextMenuStrip; } set { base.ContextMenuStrip = value; } }
        #endregion

        #region AutoSize Property
        /// <summary>Gets or sets a value indicating whether the control will adjust its size to fit the height of the font used on the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool AutoSize { get { return base.AutoSize; } set { base.AutoSize = value; } }
        #endregion

        #region AutoSizeMode Property
        /// <summary>Gets or sets a value indicating how a control will behave when its AutoSize property is enabled.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoSizeMode AutoSizeMode { get { return base.AutoSizeMode; } set { base.AutoSizeMode = value; } }
        #endregion

        #region BorderStyle Property
        /// <summary>Indicates the border style for the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new BorderStyle BorderStyle { get { return base.BorderStyle; } set { base.BorderStyle = value; } }
        #endregion

        #region DataBindings Property
        /// <summary>Gets the data bindings for the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ControlBindingsCollection DataBindings { get { return base.DataBindings; } }
        #endregion

        #region Margin Property
        /// <summary>Gets or sets the space between controls.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Margin { get { return base.Margin; } set { base.Margin = value; } }
        #endregion

        #region MaximumSize Property
        /// <summary>Gets or sets the maximum size the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MaximumSize
        {
            // Like every property in this region, this one is redeclared with new only to hide it
            // from the property grid and designer serialization. The value itself lives in the
            // base control.
            get { return base.MaximumSize; }
            set { base.MaximumSize = value; }
        }
        #endregion

        #region MinimumSize Property
        /// <summary>Gets or sets the minimum size the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MinimumSize
        {
            get { return base.MinimumSize; }
            set { base.MinimumSize = value; }
        }
        #endregion

        #region Padding Property
        /// <summary>Gets or sets an area between controls.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Padding { get { return base.Padding; } set { base.Padding = value; } }
        #endregion

        #region Font Property
        /// <summary>Gets or sets the font of the text displayed by the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Font Font { get { return base.Font; } set { base.Font = value; } }
        #endregion

        #region ForeColor Property
        /// <summary>Gets or sets the foreground color of the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color ForeColor { get { return base.ForeColor; } set { base.ForeColor = value; } }
        #endregion

        #region BackColor Property
        /// <summary>Gets or sets the back color of the control.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color BackColor { get { return base.BackColor; } set { base.BackColor = value; } }
        #endregion

        #region AccessibleDescription Property
        /// <summary>Gets or sets the description that will be reported to accessibility client applications.</summary>
        [Browsable(false)]
        public new string AccessibleDescription { get { return base.AccessibleDescription; } set { base.AccessibleDescription = value; } }
        #endregion

        #region AccessibleName Property
        /// <summary>Gets or sets the name of the control that is reported to accessibility client applications.</summary>
        [Browsable(false)]
        public new string AccessibleName { get { return base.AccessibleName; } set { base.AccessibleName = value; } }
        #endregion

        #region AccessibleRole Property
        /// <summary>Gets or sets the accessible role of the control.</summary>
        [Browsable(false)]
        public new AccessibleRole AccessibleRole { get { return base.AccessibleRole; } set { base.AccessibleRole = value; } }
        #endregion

        #region RightToLeft Property
        /// <summary>Gets or sets a value indicating whether control's elements are aligned to support locales using right-to-left fonts.</summary>
        [Browsable(false)]
        public new RightToLeft RightToLeft { get { return base.RightToLeft; } set { base.RightToLeft = value; } }
        #endregion

        #region BackgroundImage Property
        /// <summary>Gets or sets the background image displayed in the control.</summary>
        [Browsable(false)]
        public new Image BackgroundImage { get { return base.BackgroundImage; } set { base.BackgroundImage = value; } }
        #endregion

        #region Cursor Property
        /// <summary>Gets or sets the cursor that is displayed when the mouse pointer is over the control.</summary>
        [Browsable(false)]
        public new Cursor Cursor { get { return base.Cursor; } set { base.Cursor = value; } }
        #endregion

        #region AllowDrop Property
        /// <summary>Gets or sets a value indicating whether the control can accept data that the user drags onto it.</summary>
        [Browsable(false)]
        public new bool AllowDrop { get { return base.AllowDrop; } set { base.AllowDrop = value; } }
        #endregion

        #region ContextMenu Property
        /// <summary>Gets or sets the shortcut menu associated with the control.</summary>
        [Browsable(false)]
        public new ContextMenu ContextMenu { get { return base.ContextMenu; } set { base.ContextMenu = value; } }
        #endregion

        #region Enabled Property
        /// <summary>Gets or sets a value indicating whether the control can respond to user interaction.</summary>
        [Browsable(false)]
        public new bool Enabled { get { return base.Enabled; } set { base.Enabled = value; } }
        #endregion

        #region ImeMode Property
        /// <summary>Gets or sets the Input Method Editor (IME) mode supported by the control.</summary>
        [Browsable(false)]
        public new ImeMode ImeMode { get { return base.ImeMode; } set { base.ImeMode = value; } }
        #endregion

        #region TabIndex Property
        /// <summary>Gets or sets the tab order of the control within its container.</summary>
        [Browsable(false)]
        public new int TabIndex { get { return base.TabIndex; } set { base.TabIndex = value; } }
        #endregion

        #region TabStop Property
        /// <summary>Gets or sets a value indicating whether the user can give the focus to this control using the TAB key.</summary>
        [Browsable(false)]
        public new bool TabStop { get { return base.TabStop; } set { base.TabStop = value; } }
        #endregion

        #region Visible Property
        /// <summary>Gets or sets a value indicating whether the control and all its child controls are displayed.</summary>
        [Browsable(false)]
        public new bool Visible { get { return base.Visible; } set { base.Visible = value; } }
        #endregion

        #region Tag Property
        /// <summary>Gets or sets the object that contains data about the control.</summary>
        [Browsable(false)]
        public new object Tag { get { return base.Tag; } set { base.Tag = value; } }
        #endregion

        #region CausesValidation Property
        /// <summary>Gets or sets a value indicating whether entering this control causes validation on the controls requiring validation.</summary>
        [Browsable(false)]
        public new bool CausesValidation { get { return base.CausesValidation; } set { base.CausesValidation = value; } }
        #endregion

        #region AutoScroll Property
        /// <summary>Gets or sets a value indicating whether the control implements automatically scrolling.</summary>
        [Browsable(false)]
        public new bool AutoScroll { get { return base.AutoScroll; } set { base.AutoScroll = value; } }
        #endregion

        #region AutoScrollMargin Property
        /// <summary>Gets or sets automatically scrolling for the margin size.</summary>
        [Browsable(false)]
        [DefaultValue(typeof(Size), "0, 0")]
        public new Size AutoScrollMargin { get { return base.AutoScrollMargin; } set { base.AutoScrollMargin = value; } }
        #endregion

        #region AutoScrollMinSize Property
        /// <summary>Gets/Sets automatically scrolling for the minimize size.</summary>
        [Browsable(false)]
        [DefaultValue(typeof(Size), "0, 0")]
        public new Size AutoScrollMinSize { get { return base.AutoScrollMinSize; } set { base.AutoScrollMinSize = value; } }
        #endregion

        #region DockPadding Property
        /// <summary>Gets the scrollable control's dock padding.</summary>
        [Browsable(false)]
        public new DockPaddingEdges DockPadding { get { return base.DockPadding; } }
        #endregion
        #endregion

        #region IDisposable Implementation
        /// <summary>Releases the resources used by the UserControl.</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The container owns the tick timer, which InitializeComponent created with it, so
            // disposing the container also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The global theme and channel-manager events live longer than this control.
            // Unsubscribing here keeps them from holding a reference to it after disposal. The
            // channel collection handlers are removed the same way as in UpdateActiveChannels.
            if (disposing)
            {
                ThemeProvider.GlobalInstance.ThemeChanged -= OnThemeChanged;
                SapiManager.GlobalInstance.ActiveChannelsChanged -= GlobalInstance_ActiveChannelsChanged;
                if (this.activeChannels != null)
                {
                    this.activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                    this.activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                }
            }

            // Without ShowEvents the events page is off the tab control: its list leaves the channels with it.
            if (disposing && !showEvents)
            {
                tabPageEvents.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer Implementation
        /// <summary>
        /// Holds the components created with it, here only the tick timer, so that Dispose can
        /// release them together.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This is the chart itself. Most public properties pass straight through to it or to its
        /// InnerControl, which holds the trace list, the selected trace, the selected time and the
        /// current time.
        /// </summary>
        private ZoomTimeValueChart graphPanel;
        private System.Windows.Forms.Splitter splitter1;
        /// <summary>
        /// Has one row per trace, with the Trace kept in Tag. The columns are name, device, value,
        /// units, observed min, observed max, then min and max.
        /// </summary>
        private EvroRia.Windows.Forms.ListViewEx listLegend;
        private System.Windows.Forms.ColumnHeader traceDescription;
        private System.Windows.Forms.ColumnHeader traceValue;
        private System.Windows.Forms.ColumnHeader traceUnits;
        private System.Windows.Forms.ColumnHeader traceObservedMin;
        private System.Windows.Forms.ColumnHeader traceObservedMax;
        private System.Windows.Forms.ColumnHeader traceMin;
        private System.Windows.Forms.ColumnHeader traceMax;
        /// <summary>
        /// Fires every 1000 ms once ChartInstrument_Load has started it. Each tick only marks the
        /// state dirty.
        /// </summary>
        private System.Windows.Forms.Timer tick;
        /// <summary>
        /// Hosts the legend and events pages. The ShowLegend and ShowEvents setters add and remove
        /// pages here, and hide the tab control along with the splitter when neither page is shown.
        /// </summary>
        private TabControl tabControlLegend;
        private System.Windows.Forms.TabPage tabPageLegend;
        private System.Windows.Forms.TabPage tabPageEvents;
        /// <summary>
        /// Its selected time drives SelectedTime, and activating an entry seeks the open log file
        /// to that time.
        /// </summary>
        private EvroRia.Common.SeekTimeListView seekTimeListView;
        private System.Windows.Forms.ColumnHeader traceDevice;

        /// <summary>Initializes the component contained by this instance.</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartInstrument));
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tick = new System.Windows.Forms.Timer(this.components);
            this.tabControlLegend = new TabControl();
            this.tabPageLegend = new System.Windows.Forms.TabPage();
            this.listLegend = new ListViewEx();
            this.traceDescription = new System.Windows.Forms.ColumnHeader();
            this.traceDevice = new System.Windows.Forms.ColumnHeader();
            this.traceValue = new System.Windows.Forms.ColumnHeader();
            this.traceUnits = new System.Windows.Forms.ColumnHeader();
            this.traceObservedMin = new System.Windows.Forms.ColumnHeader();
            this.traceObservedMax = new System.Windows.Forms.ColumnHeader();
            this.traceMin = new System.Windows.Forms.ColumnHeader();
            this.traceMax = new System.Windows.Forms.ColumnHeader();
            this.tabPageEvents = new System.Windows.Forms.TabPage();
            this.seekTimeListView = new EvroRia.Common.SeekTimeListView();
            this.graphPanel = new ZoomTimeValueChart();
            this.tabControlLegend.SuspendLayout();
            this.tabPageLegend.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listLegend)).BeginInit();
            this.tabPageEvents.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            this.tick.Interval = 1000;
            this.tick.Tick += new System.EventHandler(this.tick_Tick);
            resources.ApplyResources(this.tabControlLegend, "tabControlLegend");
            this.tabControlLegend.Controls.Add(this.tabPageLegend);
            this.tabControlLegend.Controls.Add(this.tabPageEvents);
            this.tabControlLegend.Name = "tabControlLegend";
            this.tabControlLegend.SelectedIndex = 0;
            this.tabPageLegend.Controls.Add(this.listLegend);
            resources.ApplyResources(this.tabPageLegend, "tabPageLegend");
            this.tabPageLegend.Name = "tabPageLegend";
            this.tabPageLegend.UseVisualStyleBackColor = true;
            this.listLegend.CanDelete = false;
            this.listLegend.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.traceDescription,
            this.traceDevice,
            this.traceValue,
            this.traceUnits,
            this.traceObservedMin,
            this.traceObservedMax,
            this.traceMin,
            this.traceMax});
            resources.ApplyResources(this.listLegend, "listLegend");
            this.listLegend.EditableColumn = -1;
            this.listLegend.Name = "listLegend";
            this.listLegend.PreserveRowColors = true;
            this.listLegend.ShowGlyphs = GlyphBehavior.ShowWithChildrenOnly;
            this.listLegend.UseCompatibleStateImageBehavior = false;
            this.listLegend.SelectedIndexChanged += new System.EventHandler(this.listLegend_SelectedIndexChanged);
            resources.ApplyResources(this.traceDescription, "traceDescription");
            resources.ApplyResources(this.traceDevice, "traceDevice");
            resources.ApplyResources(this.traceValue, "traceValue");
            resources.ApplyResources(this.traceUnits, "traceUnits");
            resources.ApplyResources(this.traceObservedMin, "traceObservedMin");
            resources.ApplyResources(this.traceObservedMax, "traceObservedMax");
            resources.ApplyResources(this.traceMin, "traceMin");
            resources.ApplyResources(this.traceMax, "traceMax");
            this.tabPageEvents.Controls.Add(this.seekTimeListView);
            resources.ApplyResources(this.tabPageEvents, "tabPageEvents");
            this.tabPageEvents.Name = "tabPageEvents";
            this.tabPageEvents.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.seekTimeListView, "seekTimeListView");
            this.seekTimeListView.Name = "seekTimeListView";
            this.seekTimeListView.SelectedTime = new System.Nullable<System.DateTime>();
            this.seekTimeListView.SelectedTimeChanged += new System.EventHandler(this.seekTimeListView_SelectedTimeChanged);
            this.seekTimeListView.TimeActivate += new System.EventHandler(this.seekTimeListView_TimeActivate);
            resources.ApplyResources(this.graphPanel, "graphPanel");
            this.graphPanel.Name = "graphPanel";
            this.Controls.Add(this.graphPanel);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.tabControlLegend);
            this.Name = "ChartInstrument";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.ChartInstrument_Load);
            this.tabControlLegend.ResumeLayout(false);
            this.tabPageLegend.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listLegend)).EndInit();
            this.tabPageEvents.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Control Properties
        /// <summary>
        /// Passes through to the chart's selected time and is hidden from the property grid. The
        /// events list sets it whenever its own selection changes.
        /// </summary>
        [Browsable(false)]
        public DateTime? SelectedTime
        {
            get { return graphPanel.InnerControl.SelectedTime; }
            set { graphPanel.InnerControl.SelectedTime = value; }
        }

        #region Appearance Category
        /// <summary>
        /// ShowBorder, ShowFaults, ShowButtonPanel and ShowLabels pass through to the chart panel,
        /// and ShowInfoArea to its InnerControl. No value is kept in this control, and DefaultValue
        /// only tells the designer when to skip serializing.
        /// </summary>
        [Category("Appearance")]
        [Description("Show a border?")]
        [DefaultValue(true)]
        public bool ShowBorder { get { return graphPanel.ShowBorder; } set { graphPanel.ShowBorder = value; } }

        [Category("Appearance")]
        [Description("Show the fault display panel?")]
        [DefaultValue(false)]
        public bool ShowFaults { get { return graphPanel.ShowFaults; } set { graphPanel.ShowFaults = value; } }

        [Category("Appearance")]
        [Description("Show the button panel?")]
        [DefaultValue(true)]
        public bool ShowButtonPanel { get { return graphPanel.ShowButtonPanel; } set { graphPanel.ShowButtonPanel = value; } }

        [Category("Appearance")]
        [Description("Show the information area?")]
        [DefaultValue(true)]
        public bool ShowInfoArea { get { return graphPanel.InnerControl.ShowInfoArea; } set { graphPanel.InnerControl.ShowInfoArea = value; } }

        [Category("Appearance")]
        [Description("Show the labels?")]
        [DefaultValue(true)]
        public bool ShowLabels { get { return graphPanel.ShowLabels; } set { graphPanel.ShowLabels = value; } }

        /// <summary>
        /// Passes through to the chart panel; the default of None is again only designer metadata.
        /// </summary>
        [Category("Appearance")]
        [Description("Show known sample points?")]
        [DefaultValue(SamplePointVisibility.None)]
        public SamplePointVisibility ShowSamplePoints { get { return graphPanel.ShowSamplePoints; } set { graphPanel.ShowSamplePoints = value; } }
        #endregion

        #region Data Category
        /// <summary>
        /// Content visibility makes the designer serialize the qualifiers inside the collection
        /// instead of assigning a new collection, which suits a property with no setter. Editing
        /// the collection fires the handlers attached in the constructor, which rebuild the traces
        /// on the next paint.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public QualifierCollection Instruments
        {
            get { return this.qualifiers; }
        }
        #endregion

        #region Appearance Category
        [Category("Appearance")]
        [Description("Show the legend.")]
        [DefaultValue(true)]
        public bool ShowLegend
        {
            get 
            { 
                return (showLegend); 
            } 
            // Only a real change does anything, so setting the same value twice never adds a
            // second page. TabPages.Add appends, so page order can change. For example, hiding the
            // legend and showing it again while events stay on leaves the order as events, then
            // legend.
            set 
            { 
                if (value != showLegend)
                {
                    showLegend = value;
                    if (showLegend)
                    {
                        tabControlLegend.TabPages.Add(tabPageLegend);
                    }
                    else
                    {
                        tabControlLegend.TabPages.Remove(tabPageLegend);
                    }   
                    // The tab control and splitter stay visible if either page is shown. With both
                    // pages off, the chart takes the whole control.
                    tabControlLegend.Visible = splitter1.Visible = (showLegend || showEvents);
                }
            }
        }

        [Category("Appearance")]
        [Description("Show the events.")]
        [DefaultValue(true)]
        public bool ShowEvents
        {
            get
            {
                return (showEvents);
            }
            // Mirrors ShowLegend for the events page, with the same append-at-end behavior when
            // the page comes back.
            set
            {
                if (value!=showEvents)
                {
                    showEvents=value;
                    if (showEvents)
                    {
                        tabControlLegend.TabPages.Add(tabPageEvents);
                    }
                    else
                    {
                        tabControlLegend.TabPages.Remove(tabPageEvents);
                    }
                    tabControlLegend.Visible = splitter1.Visible = (showLegend || showEvents);
                }
            }
        }
        #endregion

        #region Behavior Category
        /// <summary>
        /// Passes through to the chart. The two-minute DefaultValue describes the designer default
        /// and does not itself set the span.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(typeof(TimeSpan), "00:02:00")]
        [Description("Defines the initial view span of the chart.")]
        public TimeSpan SpanOfView
        {
            get { return this.graphPanel.InnerControl.SpanOfView; }
            set { this.graphPanel.InnerControl.SpanOfView = value; }
        }
        #endregion
        #endregion

        #region Private Data
        /// <summary>
        /// Created as an Instrument collection. Qualifiers added without a type are swapped for
        /// Instrument copies by OnInstrumentDescriptorInsert. When the collection is empty, the
        /// chart shows its no-data indication.
        /// </summary>
        private QualifierCollection qualifiers = new QualifierCollection(QualifierTypes.Instrument);
        /// <summary>
        /// Holds the current set of active channels from the global manager. It is null until
        /// ChartInstrument_Load runs, and can stay null if the manager returns none. UpdateTraces
        /// matches trace channels against data items built from it.
        /// </summary>
        private SapiLayer1.ChannelBaseCollection activeChannels;
        /// <summary>
        /// Set by InvalidateTraces and cleared by UpdateTraces, so any number of changes between
        /// paints causes a single rebuild.
        /// </summary>
        private bool tracesDirty = false;
        /// <summary>
        /// Set by InvalidateState and cleared by UpdateState on the next paint.
        /// </summary>
        private bool stateDirty = false;
        /// <summary>
        /// Is false while ProcessSelection or listLegend_SelectedIndexChanged is changing
        /// selection. During that time, listLegend_SelectedIndexChanged ignores the
        /// SelectedIndexChanged events it causes.
        /// </summary>
        private bool update = true;
        #endregion

        #region Construction
        /// <summary>Construct an instance of a ChartInstrument</summary>
        public ChartInstrument()
        {
            // The child controls must exist before the handlers below reach into graphPanel.
            InitializeComponent();

            // All four collection events lead to InvalidateTraces. The trace list itself is only
            // rebuilt on the next paint.
            qualifiers.CollectionCleared += new EventHandler(OnInstrumentDescriptorCollectionClear);
            qualifiers.ItemChanged += new EventHandler<ItemChangedEventArgs<Qualifier>>(OnInstrumentDescriptorChange);
            qualifiers.ItemAdded += new EventHandler<CollectionChangedEventArgs<Qualifier>>(OnInstrumentDescriptorInsert);
            qualifiers.ItemRemoved += new EventHandler<CollectionChangedEventArgs<Qualifier>>(OnInstrumentDescriptorRemove);

            // A trace picked in the chart is copied to the legend selection by ProcessSelection.
            graphPanel.InnerControl.TraceSelected += new EventHandler(InnerControlTraceSelected);

            ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler(OnThemeChanged);

            // Sets the no-data indication at once for the empty collection and marks the traces
            // dirty, so the first paint runs UpdateTraces.
            InvalidateTraces();
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            SynchronizeLegendToTraceColors();
        }

        /// <summary>
        /// Reapplies each trace's current Color to its legend row, and is called on every theme
        /// change. Rows whose Tag is not a Trace keep their color.
        /// </summary>
        private void SynchronizeLegendToTraceColors()
        {
            foreach (ListViewItem item in listLegend.Items)
            {
                Trace trace = item.Tag as Trace;
                if (trace != null)
                {
                    item.BackColor = trace.Color;
                }
            }
        }
        #endregion
         
        #region Methods
        /// <summary>
        /// Builds the legend row for a new trace. The item text is the trace name, and the subitems
        /// follow the column order; device, value, observed min and observed max start blank and
        /// are not filled here. The row is stored on the trace and the trace in the row's Tag.
        /// ProcessSelection, SynchronizeLegendToTraceColors and the removal in UpdateTraces all
        /// depend on that link.
        /// </summary>
        private void AddInstrumentListItem(Trace trace)
        {
            ListViewExGroupItem listItem = new ListViewExGroupItem(trace.Name);

            listItem.BackColor = trace.Color;
            // The text is white on the trace-colored background. Only BackColor is refreshed on a
            // theme change.
            listItem.ForeColor = Color.White;

            listItem.SubItems.Add(string.Empty);
            listItem.SubItems.Add(string.Empty);
            listItem.SubItems.Add(trace.Units);
            listItem.SubItems.Add(string.Empty);
            listItem.SubItems.Add(string.Empty);
            listItem.SubItems.Add(trace.Min.ToString(CultureInfo.CurrentCulture));
            listItem.SubItems.Add(trace.Max.ToString(CultureInfo.CurrentCulture));

            listItem.Tag = trace;

            listLegend.Items.Add(listItem);

            trace.ListViewItem = listItem;
            trace.UpdateListLegendRowAll();
        }

        /// <summary>
        /// Copies each trace's Selected flag to its legend row. The update flag stays false
        /// throughout, so the SelectedIndexChanged events raised by setting Selected do not write
        /// back into the chart's SelectedTrace. Every row's Tag must be a Trace for the cast to
        /// work. BeginUpdate and EndUpdate keep the list from redrawing once per row.
        /// </summary>
        public void ProcessSelection()
        {
            listLegend.BeginUpdate();
            update = false; 
                for (int i = 0; i < listLegend.Items.Count; i++)
                {
                    listLegend.Items[i].Selected = ((Trace)listLegend.Items[i].Tag).Selected;
                }
            update = true; 
            listLegend.EndUpdate();
            listLegend.Invalidate();
            this.graphPanel.InnerControl.InvalidateContents(false); 
        }
        #endregion
 
        #region Event Handlers
        /// <summary>
        /// Sends the first selected legend row's trace to the chart as its SelectedTrace. With no
        /// row selected, the chart's selection is left as it is, but the chart is still redrawn.
        /// The update check drops events raised while ProcessSelection is syncing rows.
        /// </summary>
        private void listLegend_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (update)
            {
                update = false;

                if (listLegend.SelectedItems.Count > 0)
                {
                    graphPanel.InnerControl.SelectedTrace = listLegend.SelectedItems[0].Tag as Trace;
                }

                this.graphPanel.InnerControl.InvalidateContents(false);

                update = true; 
            }
        }
        
        /// <summary>
        /// Clearing the collection only marks the traces dirty. The next UpdateTraces then removes
        /// every trace, since none of their qualifiers remain.
        /// </summary>
        private void OnInstrumentDescriptorCollectionClear(object sender, EventArgs e)
        {
            InvalidateTraces();
        }

        /// <summary>
        /// A changed qualifier is handled by rebuilding. Its old traces are kept or dropped by the
        /// usual qualifier and channel match in UpdateTraces.
        /// </summary>
        private void OnInstrumentDescriptorChange(object sender, ItemChangedEventArgs<Qualifier> e)
        {
            InvalidateTraces();
        }

        private void OnInstrumentDescriptorInsert(object sender, CollectionChangedEventArgs<Qualifier> e)
        {
            // Untyped qualifiers are replaced by an Instrument copy. Removing first and then
            // adding raises ItemRemoved and then ItemAdded again for the copy, and that second
            // pass takes the else branch, so the traces are invalidated without doing it here.
            if (e.Item.Type == QualifierTypes.None)
            {
                qualifiers.Remove(e.Item);
                qualifiers.Add(Qualifier.ChangeType(e.Item, QualifierTypes.Instrument));
            }
            else
            {
                InvalidateTraces();
            }
        }

        /// <summary>
        /// Removal only marks the traces dirty. The removed qualifier's traces are dropped on the
        /// next UpdateTraces because Contains no longer finds it.
        /// </summary>
        private void OnInstrumentDescriptorRemove(object sender, CollectionChangedEventArgs<Qualifier> e)
        {
            InvalidateTraces();
        }

        /// <summary>
        /// Sets the no-data indication at once from the qualifier count, but defers the rebuild.
        /// Only the first call while tracesDirty is false invalidates the control; later calls
        /// before the next paint do nothing more.
        /// </summary>
        private void InvalidateTraces()
        {
            graphPanel.InnerControl.ShowNoDataIndication = (qualifiers.Count == 0);

            if (tracesDirty == false)
            {
                tracesDirty = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Unlike InvalidateTraces, this invalidates on every call. It is reached from each timer
        /// tick and after each trace rebuild.
        /// </summary>
        private void InvalidateState()
        {
            stateDirty = true;
            Invalidate();
        }
 
        /// <summary>Raised to perform custom painting operations on a control.</summary>
        /// <param name="e">A PaintEventArgs that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // UpdateTraces ends by calling InvalidateState, so running it first lets UpdateState
            // handle that in the same paint. Both run before base painting so the frame shows
            // their result. Each checks its own dirty flag, so a plain repaint does no extra work.
            UpdateTraces();
            UpdateState(); 
            base.OnPaint(e);
        }

        /// <summary>
        /// Rebuilds the chart's traces and legend rows from the qualifiers and active channels. It
        /// runs only when dirty, outside design mode and before disposal; in design mode the flag
        /// simply stays set. Extra properties are detached from all traces first and reattached
        /// from the qualifiers at the end, so new traces and changed qualifiers both get current
        /// values.
        /// </summary>
        private void UpdateTraces()
        {
            if ((tracesDirty == true) && (this.DesignMode == false) && (this.IsDisposed == false))
            {
                tracesDirty = false;

                foreach (Trace trace in this.graphPanel.InnerControl.Traces)
                {
                    trace.AdditionalProperties = null;
                }

                listLegend.BeginUpdate();
                {
                    // Gathers the traces that survive the first pass. The second pass compares
                    // channels only against these, so a surviving trace's channel is not given
                    // another trace.
                    Collection<Trace> traces = new Collection<Trace>(); 

                    {
                        {
                            {
                                {
                                    // make sure we ain't got no stale extras 
                                    for (int m = graphPanel.InnerControl.Traces.Count - 1; m >= 0 && m < graphPanel.InnerControl.Traces.Count; m--)
                                    {
                                        {
                                            // The loop runs backwards so that RemoveAt does not
                                            // shift the traces still to be visited, and the upper
                                            // bound check stops it if the list shrinks. For traces
                                            // A, B, C where B's qualifier was removed: m=2 keeps
                                            // C, m=1 removes B, m=0 keeps A, leaving traces as C,
                                            // A.
                                            Trace trace = graphPanel.InnerControl.Traces[m];
                                            bool delete = true;

                                            // A trace stays only if its qualifier is still listed
                                            // and a data item built for that qualifier over the
                                            // active channels has the trace's channel. Losing
                                            // either the qualifier or the channel deletes the
                                            // trace, its legend row, and disposes it.
                                            if (qualifiers.Contains(trace.Instrument.Qualifier))
                                            {
                                                // make sure our channel is contained in our active set
                                                IEnumerable<DataItem> dataItems =
                                                    DataItem.CreateMultiple(
                                                        trace.Instrument.Qualifier,
                                                        activeChannels);

                                                if (dataItems.Where(
                                                        x => x.Channel == trace.Instrument.Channel)
                                                        .Any() == true)
                                                {
                                                    delete = false;
                                                }
                                            }

                                            if (delete == true)
                                            {
                                                graphPanel.InnerControl.Traces.RemoveAt(m);
                                                listLegend.Items.Remove(trace.ListViewItem);
                                                trace.Dispose();
                                            }
                                            else
                                            {
                                                traces.Add(trace);
                                            }
                                        }
                                    }

                                    // look for any new guys
                                    {
                                        {
                                            {
                                                // For each qualifier, data items are built from the
                                                // qualifier and the active channels. Any item whose
                                                // channel has no surviving trace for that qualifier
                                                // gets a new trace and legend row.
                                                foreach (Qualifier qualifier in qualifiers)
                                                {
                                                    {
                                                        {
                                                            {
                                                                {
                                                                    // select traces for this instrument 
                                                                    IEnumerable<Trace> render =
                                                                        traces.Where(
                                                                            x => x.Instrument.Qualifier == qualifier);

                                                                    // create data items for our channels 
                                                                    IEnumerable<DataItem> dataItems =
                                                                        DataItem.CreateMultiple(
                                                                            qualifier,
                                                                            activeChannels);

                                                                    foreach (InstrumentDataItem dataItem in dataItems)
                                                                    {
                                                                        // The render query is re-evaluated each time, but
                                                                        // only over surviving traces, so traces created in
                                                                        // this loop are not seen here.
                                                                        bool got = render.Where(
                                                                            x => x.Instrument.Channel
                                                                                == dataItem.Channel).Any();

                                                                        if (got == false)
                                                                        {
                                                                            Trace trace;

                                                                            // Items with a non-empty Choices list get a digital
                                                                            // trace. All others, including those where Choices
                                                                            // is null, get an analog trace.
                                                                            if (dataItem.Choices != null
                                                                                && dataItem.Choices.Count > 0)
                                                                            {
                                                                                trace = new TraceDigital(dataItem);
                                                                            }
                                                                            else
                                                                            {
                                                                                trace = new TraceAnalog(dataItem);
                                                                            }

                                                                            // The trace is added to the chart first, then its
                                                                            // legend row is made, which also links the row to
                                                                            // the trace.
                                                                            graphPanel.InnerControl.Traces.Add(trace);

                                                                            AddInstrumentListItem(trace);

                                                                            graphPanel.InnerControl.InvalidateContents(false);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Ends the batch started above, so the legend redraws once for all removals and
                // additions.
                listLegend.EndUpdate();

                // Marks the state dirty so the time extents are recomputed for the changed trace
                // set.
                InvalidateState();

                foreach (Trace trace in this.graphPanel.InnerControl.Traces)
                {
                    trace.AdditionalProperties =
                        this.qualifiers.GetProperties(trace.Instrument.Qualifier);
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Subscribing and starting the timer happen on Load rather than in the constructor, and
        /// are skipped in design mode. A designer-hosted control therefore never subscribes to the
        /// channel manager or starts the timer.
        /// </summary>
        private void ChartInstrument_Load(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                SapiManager.GlobalInstance.ActiveChannelsChanged += new EventHandler(GlobalInstance_ActiveChannelsChanged);
                UpdateActiveChannels();

                tick.Start();
            }
        }

        private void GlobalInstance_ActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        /// <summary>
        /// Swaps the channel collection the control listens to. The old collection's handlers are
        /// removed first, so a replaced collection no longer triggers rebuilds and a repeated call
        /// does not double the handlers. The chart receives the collection too, null included, and
        /// the traces are marked dirty so the next paint matches them to the new channels.
        /// </summary>
        private void UpdateActiveChannels()
        {
            // remove event handlers 
            if (this.activeChannels != null)
            {
                this.activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                this.activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
            }

            // get new channels 
            this.activeChannels =
                SapiManager.GlobalInstance.AllActiveChannels;

            // add event handlers again 
            if (this.activeChannels != null)
            {
                this.activeChannels.ConnectCompleteEvent += OnConnectCompleteEvent;
                this.activeChannels.DisconnectCompleteEvent += OnDisconnectCompleteEvent;
            }

            // notify tick graph of active channels 
            this.graphPanel.InnerControl.SetActiveChannels(this.activeChannels);

            // invalidate 
            InvalidateTraces();
        }

        /// <summary>
        /// Connecting or disconnecting a channel changes which data items exist, so both events
        /// lead to a trace rebuild on the next paint.
        /// </summary>
        private void OnConnectCompleteEvent(object sender, ResultEventArgs e)
        {
            InvalidateTraces();
        }

        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            InvalidateTraces();
        }

        /// <summary>
        /// Runs on paint when the state is dirty. Time extents are recalculated, then the chart's
        /// current time is set to the clock when the manager is online, or otherwise to the first
        /// log file's current time. With no Sapi or no log files, the current time is left
        /// unchanged.
        /// </summary>
        private void UpdateState()
        {
            if (stateDirty == true)
            {
                stateDirty = false;

                this.graphPanel.InnerControl.InvalidateTimeExtents();

                if (SapiManager.GlobalInstance.Online == true)
                {
                    this.graphPanel.InnerControl.CurrentTime = System.DateTime.Now;
                }
                else
                {
                    SapiLayer1.Sapi sapi = SapiManager.GlobalInstance.Sapi;

                    if (sapi != null)
                        if (sapi.LogFiles != null)
                            if (sapi.LogFiles.Count > 0)
                                this.graphPanel.InnerControl.CurrentTime = sapi.LogFiles[0].CurrentTime;
                }
            }
        }

        /// <summary>
        /// Each second the state is marked dirty, which repaints the control and, while online,
        /// moves the chart's current time forward.
        /// </summary>
        private void tick_Tick(object sender, EventArgs e)
        {
            InvalidateState();
        }

        /// <summary>
        /// Selecting an event moves the chart's selected time; a null selection passes through as
        /// null.
        /// </summary>
        private void seekTimeListView_SelectedTimeChanged(object sender, EventArgs e)
        {
            SelectedTime = seekTimeListView.SelectedTime;
        }

        /// <summary>
        /// Activating an event seeks the open log file to that event's time. With no log file open
        /// or no selected time, nothing changes.
        /// </summary>
        private void seekTimeListView_TimeActivate(object sender, EventArgs e)
        {
            if (SapiManager.GlobalInstance.LogFileIsOpen)
            {
                DateTime? selectedTime = seekTimeListView.SelectedTime;
                if (selectedTime.HasValue)
                {
                    SapiManager.GlobalInstance.LogFileChannels.LogFile.CurrentTime = selectedTime.Value;
                }
            }
        }
        #endregion
        #endregion

        #region ISearchable Implementation
        /// <summary>Returns true if the object has been armed for searching.</summary>
        public bool CanSearch
        {
            // Searching is offered only while the legend list reports itself visible. Otherwise
            // both CanSearch and Search return false.
            get { return (listLegend.Visible == true) && listLegend.CanSearch; }
        }

        /// <summary>Search the object for the text.</summary>
        /// <param name="searchText">Text to search for.</param>
        /// <param name="caseSensitive">Determines if the search is to be case sensitive.</param>
        /// <param name="direction">Identifies the direction to begin searching.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return (listLegend.Visible == true) && listLegend.Search(searchText, caseSensitive, direction);
        }
        #endregion

        /// <summary>
        /// Chart selection changes are mirrored into the legend.
        /// </summary>
        private void InnerControlTraceSelected(object sender, EventArgs e)
        {
            ProcessSelection();
        }

        /// <summary>
        /// One shared instance serves every quickview call. It is created on first use with the
        /// legend, events, faults, border and labels hidden.
        /// </summary>
        private static ChartInstrument quickviewChartInstrument = null;
        /// <summary>
        /// Shows one data item in a modal tool window; a null item or one with an invalid qualifier
        /// returns at once. Later calls clear the shared instance's instruments and add the new
        /// qualifier, marking the traces dirty so old ones are dropped on the next paint. A new
        /// form is built on each call, and adding the shared control to it moves the control out of
        /// any earlier form's Controls. ShowDialog blocks until the window is closed.
        /// </summary>
        public static void DisplayQuickviewGraph(DataItem dataItem)
        {
            if ((dataItem == null) || (dataItem.Qualifier.IsValid == false))
                return;

            if (ChartInstrument.quickviewChartInstrument == null)
            {
                ChartInstrument.quickviewChartInstrument = new ChartInstrument();
                ChartInstrument.quickviewChartInstrument.Instruments.Add(dataItem.Qualifier);
                ChartInstrument.quickviewChartInstrument.Dock = DockStyle.Fill;
                ChartInstrument.quickviewChartInstrument.ShowLegend = false;
                ChartInstrument.quickviewChartInstrument.ShowFaults = false;
                ChartInstrument.quickviewChartInstrument.ShowEvents = false;
                ChartInstrument.quickviewChartInstrument.ShowBorder = false;
                ChartInstrument.quickviewChartInstrument.ShowLabels = false;
            }
            else
            {
                ChartInstrument.quickviewChartInstrument.Instruments.Clear();
                ChartInstrument.quickviewChartInstrument.Instruments.Add(dataItem.Qualifier);
            }

            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // The window opens at 650 by 350 pixels and cannot be sized below 300 by 200. It stays
            // on top and out of the taskbar.
            form.Size = new System.Drawing.Size(650, 350);
            form.MinimumSize = new System.Drawing.Size(300, 200);
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.StartPosition = FormStartPosition.WindowsDefaultLocation;
            form.Controls.Add(ChartInstrument.quickviewChartInstrument);
            // The title is the item name, with the units in parentheses when there are any. For
            // example, name Speed with units km/h gives Speed (km/h).
            if (string.IsNullOrEmpty(dataItem.Units))
                form.Text = string.Format(CultureInfo.CurrentCulture, "{0}", new object[]{ dataItem.Name });
            else
                form.Text = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", new object[] { dataItem.Name, dataItem.Units });
            form.ShowDialog();
        }
    }
}
