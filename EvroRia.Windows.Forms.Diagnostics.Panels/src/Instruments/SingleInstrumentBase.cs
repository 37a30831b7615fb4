/*
 * A user control base class that shows one diagnostic value, chosen by a Qualifier, under an
 * embedded InstrumentTitle, and forwards most title appearance settings to that title. Setting
 * Instrument calls OnQualifierChanged, which calls UpdateInstrument. UpdateInstrument resolves the
 * qualifier to a DataItem from the active SAPI channels, or builds an offline item in design mode.
 * When the item changes, the UpdateEvent subscription moves to the new item, and TitleChanged,
 * UnitChanged and then DataChanged are raised. Each data update refreshes a tooltip that explains
 * why no value can be shown. Resolution runs again on load and whenever the global active channel
 * list changes, and Dispose removes both global event subscriptions.
 */
namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    using EvroRia.Common;
    using EvroRia.Windows.Forms;
    using EvroRia.Windows.Forms.Themed;
    using SapiLayer1;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

    /// <summary>
    /// Lists the qualifier types this instrument accepts. The context menu below still opens only
    /// for Instrument qualifiers.
    /// </summary>
    [InstrumentType(QualifierTypes.Instrument | QualifierTypes.EcuInformation | QualifierTypes.FaultCode | QualifierTypes.Parameter | QualifierTypes.FakeInstrument)]
    public class SingleInstrumentBase : UserControl, IInstrumentTitleCallback
    {
        /// <summary>
        /// Menu that InitializeComponent assigns as this control's ContextMenuStrip;
        /// OnContextMenuStripOpening decides whether it may open and which items it shows.
        /// </summary>
        private ContextMenuStrip contextMenuStrip;
        /// <summary>
        /// Designer container that owns the context menu; Dispose disposes it.
        /// </summary>
        private IContainer components;
        private ToolStripMenuItem quickviewGraphToolStripMenuItem;
        private InstrumentTitle instrumentTitle;
        private ToolStripMenuItem manipulationToolStripMenuItem;
        /// <summary>
        /// Starts true to match the DefaultValue(true) on ShowValueReadout, so the designer does
        /// not serialize the default.
        /// </summary>
        private bool showValueReadout = true;


        /// <summary>
        /// Paints with double buffering and user drawing, and repaints on every resize; not being
        /// selectable keeps the control from taking focus.
        /// </summary>
        protected SingleInstrumentBase()
        {
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.Selectable, false);
            // This global subscription and the one below are removed in Dispose.
            ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler(themeProvider_ThemeChanged);
            // Must run before the next line, because instrumentTitle is created inside
            // InitializeComponent and would still be null here otherwise.
            this.InitializeComponent();
            instrumentTitle.Callback = this;
            this.Resize += new EventHandler(SingleInstrumentBase_Resize);
            SapiManager.GlobalInstance.ActiveChannelsListChanged += new EventHandler(this.OnActiveChannelsListChanged);
        }

        #region Properties

        /// <summary>
        /// Each member from here through AutoScrollMinSize re-exposes the base property unchanged
        /// and only adds attributes that keep it out of the property grid. Members in this first
        /// group are also kept out of designer serialization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Windows.Forms.ImageLayout BackgroundImageLayout
        {
            get
            {
                return base.BackgroundImageLayout;
            }
            set
            {
                base.BackgroundImageLayout = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseWaitCursor
        {
            get
            {
                return base.UseWaitCursor;
            }
            set
            {
                base.UseWaitCursor = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Windows.Forms.AutoValidate AutoValidate
        {
            get
            {
                return base.AutoValidate;
            }
            set
            {
                base.AutoValidate = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContextMenuStrip ContextMenuStrip
        {
            get
            {
                return base.ContextMenuStrip;
            }
            set
            {
                base.ContextMenuStrip = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AutoSizeMode AutoSizeMode
        {
            get
            {
                return base.AutoSizeMode;
            }
            set
            {
                base.AutoSizeMode = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BorderStyle BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
            set
            {
                base.BorderStyle = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlBindingsCollection DataBindings
        {
            get
            {
                return base.DataBindings;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size MaximumSize
        {
            get
            {
                return base.MaximumSize;
            }
            set
            {
                base.MaximumSize = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// From here on, the members are hidden from the property grid, but the designer still
        /// serializes them.
        /// </summary>
        [Browsable(false)]
        public string AccessibleDescription
        {
            get
            {
                return base.AccessibleDescription;
            }
            set
            {
                base.AccessibleDescription = value;
            }
        }

        [Browsable(false)]
        public string AccessibleName
        {
            get
            {
                return base.AccessibleName;
            }
            set
            {
                base.AccessibleName = value;
            }
        }

        [Browsable(false)]
        public AccessibleRole AccessibleRole
        {
            get
            {
                return base.AccessibleRole;
            }
            set
            {
                base.AccessibleRole = value;
            }
        }

        [Browsable(false)]
        public RightToLeft RightToLeft
        {
            get
            {
                return base.RightToLeft;
            }
            set
            {
                base.RightToLeft = value;
            }
        }

        [Browsable(false)]
        public Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
            }
        }

        [Browsable(false)]
        public Cursor Cursor
        {
            get
            {
                return base.Cursor;
            }
            set
            {
                base.Cursor = value;
            }
        }

        [Browsable(false)]
        public bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
            }
        }

        [Browsable(false)]
        public ContextMenu ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }
            set
            {
                base.ContextMenu = value;
            }
        }

        [Browsable(false)]
        public ImeMode ImeMode
        {
            get
            {
                return base.ImeMode;
            }
            set
            {
                base.ImeMode = value;
            }
        }

        [Browsable(false)]
        public bool CausesValidation
        {
            get
            {
                return base.CausesValidation;
            }
            set
            {
                base.CausesValidation = value;
            }
        }

        [Browsable(false)]
        public bool AutoScroll
        {
            get
            {
                return base.AutoScroll;
            }
            set
            {
                base.AutoScroll = value;
            }
        }

        /// <summary>
        /// The "0, 0" default keeps the designer from writing an empty size into the form code.
        /// </summary>
        [Browsable(false), DefaultValue(typeof(System.Drawing.Size), "0, 0")]
        public Size AutoScrollMargin
        {
            get
            {
                return base.AutoScrollMargin;
            }
            set
            {
                base.AutoScrollMargin = value;
            }
        }

        [Browsable(false), DefaultValue(typeof(System.Drawing.Size), "0, 0")]
        public Size AutoScrollMinSize
        {
            get
            {
                return base.AutoScrollMinSize;
            }
            set
            {
                base.AutoScrollMinSize = value;
            }
        }

        /// <summary>
        /// TitleChanged and UnitChanged are raised only when the resolved data item is replaced.
        /// DataChanged is raised then, and also on every update the current item reports.
        /// </summary>
        public event EventHandler TitleChanged;
        public event EventHandler UnitChanged;
        public event EventHandler DataChanged;

        /// <summary>
        /// The setter only replaces the field, so all forwarding properties below then read and
        /// write the new object.
        /// </summary>
        public InstrumentTitle InstrumentTitle
        {
            get { return instrumentTitle; }
            set { instrumentTitle = value; }
        }

        [Category("Appearance")]
        [Description("Sets the percentage, of the whole control’s width, that the title will span. The TitleLengthPercentOfControl is only applicable if the title’s position is set to Left or Right. ")]
        [DefaultValue(typeof(int), "25")]
        public int TitleLengthPercentOfControl
        {
            get { return instrumentTitle.TitleLengthPercentOfControl; }
            set { instrumentTitle.TitleLengthPercentOfControl = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(typeof(bool), "false")]
        public bool UseTitleThemeProviderBackgroundColor
        {
            get { return instrumentTitle.UseThemeProviderBackgroundColor; }
            set { instrumentTitle.UseThemeProviderBackgroundColor = value; }
        }

        [Category("Appearance")]
        [Description("TitleWordWrap is only applicable when the title position is set to Left or Right.When true, the title will wrap if it is longer than the length of the title's box. When false the title will not wrap.")]
        [DefaultValue(typeof(bool), "false")]
        public bool TitleWordWrap
        {
            get { return instrumentTitle.TitleWordWrap; }
            // The requested value is kept only while the title sits Left or Right, so the stored
            // result depends on TitlePosition at the moment of assignment. For example, setting
            // true while the position is Top stores false.
            set
            {
                if ((instrumentTitle.TitlePosition == LabelPosition.Left) || (instrumentTitle.TitlePosition == LabelPosition.Right))
                {
                    instrumentTitle.TitleWordWrap = value;
                }
                else
                {
                    instrumentTitle.TitleWordWrap = false;
                }
            }
        }

        [Description("Display the concise Candela title.")]
        [DefaultValue(typeof(bool), "true")]
        [Category("Appearance")]
        public bool UseShortName
        {
            get { return instrumentTitle.UseShortName; }
            set { instrumentTitle.UseShortName = value; }
        }

        [Category("Appearance")]
        [Description("A custom title used to override any title reported by the CBF.")]
        [DefaultValue(null)]
        public string CustomTitle
        {
            get { return instrumentTitle.CustomTitle; }
            set { instrumentTitle.CustomTitle = value; }
        }

        [Category("Appearance")]
        [Description("Defines whether the units (if available) are shown in the title of the control.")]
        [DefaultValue(true)]
        public bool ShowUnits
        {
            get { return instrumentTitle.ShowUnits; }
            set { instrumentTitle.ShowUnits = value; }
        }

        [Category("Appearance")]
        [Description("Defines whether the value readout part of the control is shown (if applicable). ")]
        [DefaultValue(true)]
        public bool ShowValueReadout
        {
            get { return showValueReadout; }
            // UpdateLayout runs only on a real change, so assigning the current value again does
            // no layout work.
            set
            {
                if (showValueReadout != value)
                {
                    showValueReadout = value;
                    UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Empty hook that derived instruments override to rearrange themselves, for example when
        /// ShowValueReadout changes.
        /// </summary>
        protected virtual void UpdateLayout()
        {
        }

        /// <summary>
        /// A resolved data item's Name takes priority. The qualifier's name is used only in the
        /// designer, where no live item exists. At run time an unresolved qualifier therefore shows
        /// the placeholder, even though it has a name.
        /// </summary>
        public string Title
        {
            get
            {
                if (dataItem != null)
                {
                    return dataItem.Name;
                }
                else if (this.DesignMode && qualifier.IsValid)
                {
                    return qualifier.Name;
                }
                else
                {
                    return "<no instrument>";
                }
            }
        }

        /// <summary>
        /// Same order of precedence as Title. The design-mode fallback uses the qualifier's Name
        /// because there is no item to supply a short name.
        /// </summary>
        public string ShortTitle
        {
            get
            {
                if (dataItem != null)
                {
                    return dataItem.ShortName;
                }
                else if (this.DesignMode && qualifier.IsValid)
                {
                    return qualifier.Name;
                }
                else
                {
                    return "<no instrument>";
                }
            }
        }

        /// <summary>
        /// Returns an empty string instead of null when there is no item or the item has no units,
        /// so callers can use the result directly.
        /// </summary>
        public string Unit
        {
            get
            {
                if (dataItem == null || string.IsNullOrEmpty(dataItem.Units))
                {
                    return string.Empty;
                }
                else
                {
                    return dataItem.Units;
                }
            }
        }

        [Category("Appearance")]
        [Description("Position of the title.")]
        [DefaultValue(typeof(LabelPosition), "Top")]
        public LabelPosition TitlePosition
        {
            get
            {
                return instrumentTitle.TitlePosition;
            }
            set
            {
                instrumentTitle.TitlePosition = value;
            }
        }

        [Category("Appearance")]
        [Description("Show a border?")]
        [DefaultValue(true)]
        public bool ShowBorder
        {
            get { return instrumentTitle.ShowBorder; }
            set { instrumentTitle.ShowBorder = value; }
        }

        [Category("Appearance")]
        [Description("Alignment of the title's text.")]
        [DefaultValue(typeof(StringAlignment), "Near")]
        public StringAlignment TitleAlignment
        {
            get
            {
                return instrumentTitle.TitleAlignment;
            }
            set
            {
                instrumentTitle.TitleAlignment = value;
            }
        }

        [Category("Appearance")]
        [Description("Alignment of the title's unit text.")]
        [DefaultValue(typeof(StringAlignment), "Center")]
        public StringAlignment UnitAlignment
        {
            get
            {
                return instrumentTitle.UnitAlignment;
            }
            set
            {
                instrumentTitle.UnitAlignment = value;
            }
        }

        [Category("Appearance")]
        [Description("Orientation of the title's text label.")]
        [DefaultValue(typeof(Label.TextOrientation), "Horizontal")]
        public Label.TextOrientation TitleOrientation
        {
            get
            {
                return instrumentTitle.TitleOrientation;
            }
            set
            {
                instrumentTitle.TitleOrientation = value;
            }
        }

        /// <summary>
        /// The setter acts only when the new qualifier compares unequal to the current one. An
        /// untyped qualifier (QualifierTypes.None) is converted to an Instrument qualifier before
        /// it is stored. OnQualifierChanged then resolves the new data item.
        /// </summary>
        public Qualifier Instrument
        {
            get
            {
                return qualifier;
            }
            set
            {
                if (qualifier != value)
                {
                    if (value.Type == QualifierTypes.None)
                    {
                        value = Qualifier.ChangeType(value, QualifierTypes.Instrument);
                    }

                    qualifier = value;
                    this.OnQualifierChanged();
                }
            }
        }

        /// <summary>
        /// Null until the qualifier resolves against a channel, or an offline item is built in
        /// design mode.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataItem DataItem
        {
            get
            {
                return dataItem;
            }
        }

        /// <summary>
        /// Gives each instrument a one-pixel margin on every side when placed in a layout
        /// container.
        /// </summary>
        protected override System.Windows.Forms.Padding DefaultMargin
        {
            get
            {
                return new Padding(1, 1, 1, 1);
            }
        }
        #endregion


        #region Implementation

        /// <summary>
        /// Keeps the title informed of this control's current size on every resize.
        /// </summary>
        private void SingleInstrumentBase_Resize(object sender, EventArgs e)
        {
            instrumentTitle.SizeOfDerivedControl = this.Size;
        
        }

        /// <summary>
        /// Builds the context menu with its Quickview graph and Manipulation items and creates the
        /// title. It then applies the localized resources and wires the menu's Opening and Click
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleInstrumentBase));
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.quickviewGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manipulationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.instrumentTitle = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.InstrumentTitle();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // contextMenuStrip
            //
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
this.quickviewGraphToolStripMenuItem,
this.manipulationToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.ShowImageMargin = false;
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuStripOpening);
            //
            // quickviewGraphToolStripMenuItem
            //
            this.quickviewGraphToolStripMenuItem.Name = "quickviewGraphToolStripMenuItem";
            resources.ApplyResources(this.quickviewGraphToolStripMenuItem, "quickviewGraphToolStripMenuItem");
            this.quickviewGraphToolStripMenuItem.Click += new System.EventHandler(this.OnQuickviewGraphToolStripMenuItemClick);
            //
            // manipulationToolStripMenuItem
            //
            this.manipulationToolStripMenuItem.Name = "manipulationToolStripMenuItem";
            resources.ApplyResources(this.manipulationToolStripMenuItem, "manipulationToolStripMenuItem");
            this.manipulationToolStripMenuItem.Click += new System.EventHandler(this.manipulationToolStripMenuItem_Click);
            //
            // instrumentTitle
            //
            resources.ApplyResources(this.instrumentTitle, "instrumentTitle");
            this.instrumentTitle.Name = "instrumentTitle";
            this.instrumentTitle.ShowBorder = true;
            this.instrumentTitle.UseShortName = true;
            this.instrumentTitle.TitleAlignment = System.Drawing.StringAlignment.Near;
            this.instrumentTitle.TitleOrientation = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Label.TextOrientation.Horizontal;
            this.instrumentTitle.UnitAlignment = System.Drawing.StringAlignment.Near;
            //
            // SingleInstrumentBase
            //
            this.ContextMenuStrip = this.contextMenuStrip;
            this.Controls.Add(this.instrumentTitle);
            resources.ApplyResources(this, "$this");
            this.Name = "SingleInstrumentBase";
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// UpdateToolTip is called explicitly because UpdateInstrument reaches OnDataChanged only
        /// when the item changes. If the qualifier still resolves to no item, the explanatory
        /// tooltip would otherwise never be set.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.UpdateInstrument();
            this.UpdateToolTip();

            base.OnLoad(e);
        }


        /// <summary>
        /// When a channel connects or disconnects, the qualifier may now resolve to a different
        /// item or to none, so resolution runs again.
        /// </summary>
        void OnActiveChannelsListChanged(object sender, EventArgs e)
        {
            this.UpdateInstrument();
        }

        /// <summary>
        /// Null or empty text does nothing. The title and table layout panels are skipped together
        /// with all of their children, because the recursion does not go into them.
        /// </summary>
        void SetToolTip(Control target, string text)
        {
            // Do not add tool tip if target is instrument title or layout panel
            if (String.IsNullOrEmpty(text) == false && !(target is InstrumentTitle) && !(target is TableLayoutPanel))
            {
                toolTip.SetToolTip(target, text);

                // Recurses to all child controls. This is by design.
                foreach (Control c in target.Controls)
                {
                    SetToolTip(c, text);
                }
            }
        }
        /// <summary>
        /// Chooses one explanation. With no item, it reports a virtual ECU, an active channel
        /// lacking the data, or a missing channel. With an item whose Value is null, it reports
        /// that there is no content. Otherwise the text is null and all tooltips are removed. The
        /// controls are touched only when the text differs from the one last applied.
        /// </summary>
        void UpdateToolTip()
        {
            string newToolTipText = null;

            if (dataItem == null)
            {
                // Qualifiers whose ECU is the literal "virtual" get their own message and skip the
                // channel search.
                if (qualifier.Ecu == "virtual")
                {
                    newToolTipText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormat_CouldNotLinkToVirtual, qualifier.Ecu, qualifier.Name);
                }
                else
                {
                    // Matches the qualifier's ECU name against each active channel with ordinal
                    // string equality and takes the first match.
                    var channel = SapiManager.GlobalInstance.ActiveChannels.FirstOrDefault(c => c.Ecu.Name == qualifier.Ecu);

                    // A matching channel means the ECU is connected but the named item could not
                    // be linked, so the message uses the channel's short ECU description.
                    if (channel != null)
                    {
                        newToolTipText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormat_CouldNotLinkToData, channel.Ecu.ShortDescription, qualifier.Name);

                    }
                    else
                    {
                        newToolTipText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormat_CouldNotLinkToChannel, qualifier.Ecu, qualifier.Name);
                    }
                }
            }
            else if (dataItem.Value == null)
            {
                // The item exists but has not reported a value yet.
                newToolTipText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MessageFormat_NoDataContent, dataItem.Channel.Ecu.ShortDescription, dataItem.Name);
            }

            if (newToolTipText != toolTipText)
            {
                if (newToolTipText != null)
                {
                    // Calling SetToolTip again with the new text overwrites the old text on each
                    // control it reaches.
                    SetToolTip(this, newToolTipText);
                }
                else
                {
                    this.toolTip.RemoveAll();
                }
                // Remembered so the next call can skip work when nothing changed.
                toolTipText = newToolTipText;
            }
        }

        /// <summary>
        /// An invalid qualifier resolves to null. Design mode builds an offline item so no live
        /// channel is needed. The subscription is moved and OnDataItemChanged is raised only when
        /// the result compares unequal to the current item.
        /// </summary>
        void UpdateInstrument()
        {
            DataItem newDataItem = null;

            // Update instrument
            if (qualifier.IsValid)
            {
                if (this.DesignMode)
                {
                    newDataItem = DataItem.CreateOffline(qualifier);
                }
                else
                {
                    newDataItem = DataItem.Create(qualifier, SapiManager.GlobalInstance.ActiveChannels);
                }
            }
            if (dataItem != newDataItem)
            {
                // Unsubscribing first stops the old item from calling back into this control after
                // it has been replaced.
                if (dataItem != null)
                {
                    dataItem.UpdateEvent -= dataItem_DataChanged;
                    dataItem = null;
                }
                dataItem = newDataItem;
                if (dataItem != null)
                {
                    dataItem.UpdateEvent += dataItem_DataChanged;
                }

                // Runs when the item becomes null too, so titles and the tooltip fall back to
                // their no-instrument state.
                this.OnDataItemChanged();
            }
        }


        /// <summary>
        /// Theme changes come from the global ThemeProvider and are passed to the overridable hook.
        /// </summary>
        private void themeProvider_ThemeChanged(object sender, EventArgs e)
        {
            OnThemeChanged();
        }

        /// <summary>
        /// The ResultEventArgs are ignored; every update is treated as a data change.
        /// </summary>
        private void dataItem_DataChanged(object sender, ResultEventArgs e)
        {
            this.OnDataChanged();
        }

        /// <summary>
        /// The base implementation resizes the title to its preferred size after a theme change.
        /// Overrides should call it to keep that behavior.
        /// </summary>
        protected virtual void OnThemeChanged()
        {
            instrumentTitle.Size = instrumentTitle.PreferredSize;
        }


        /// <summary>
        /// Raises TitleChanged, then UnitChanged, then runs the data change path, so listeners see
        /// the new title and unit before the new data.
        /// </summary>
        protected virtual void OnDataItemChanged()
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, new EventArgs());
            }
            if (UnitChanged != null)
            {
                UnitChanged(this, new EventArgs());
            }
            this.OnDataChanged();
        }

        /// <summary>
        /// Virtual so derived instruments can react to a new qualifier. Overrides that skip the
        /// base call also skip resolving the data item.
        /// </summary>
        protected virtual void OnQualifierChanged()
        {
            this.UpdateInstrument();
        }

        /// <summary>
        /// The tooltip is updated before DataChanged is raised, so handlers see a tooltip that
        /// matches the current item.
        /// </summary>
        protected virtual void OnDataChanged()
        {
            this.UpdateToolTip();

            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stored and reported to OnFreezeValueChanged only on a real change; the base class does
        /// nothing else with it.
        /// </summary>
        [Browsable(false)]
        public bool FreezeValue
        {
            get
            {
                return freezeValue;
            }
            set
            {
                if (freezeValue != value)
                {
                    freezeValue = value;

                    OnFreezeValueChanged();
                }
            }
        }

        /// <summary>
        /// Empty hook for derived instruments that stop showing new values while frozen.
        /// </summary>
        protected virtual void OnFreezeValueChanged()
        {

        }

        /// <summary>
        /// Only on an explicit dispose: detaches from the data item and from both global events,
        /// then disposes the designer components, including the context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (dataItem != null)
                {
                    dataItem.UpdateEvent -= dataItem_DataChanged;
                    dataItem = null;
                }
                SapiManager.GlobalInstance.ActiveChannelsListChanged -= this.OnActiveChannelsListChanged;
                ThemeProvider.GlobalInstance.ThemeChanged -= themeProvider_ThemeChanged;
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The context menu opens only when a data item exists, so the menu handlers receive a
        /// non-null item.
        /// </summary>
        private void OnQuickviewGraphToolStripMenuItemClick(object sender, EventArgs e)
        {
            ChartInstrument.DisplayQuickviewGraph(dataItem);
        }

        private void manipulationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ManipulationForm.Show(dataItem);
        }

        /// <summary>
        /// Cancels the menu when no item is linked or the qualifier type is anything but
        /// Instrument. EcuInformation, FaultCode, Parameter and FakeInstrument instruments
        /// therefore get no menu. Otherwise the Manipulation item is shown only for items that
        /// ManipulationForm can change.
        /// </summary>
        void OnContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (dataItem == null || Instrument.Type != QualifierTypes.Instrument)
            {
                e.Cancel = true;
            }
            else
            {
                manipulationToolStripMenuItem.Visible = ManipulationForm.CanManipulate(dataItem);
            }
        }

        #endregion

           #region Data

        /// <summary>
        /// One tooltip component shared by this control and the child controls that SetToolTip
        /// reaches.
        /// </summary>
        ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Assigned only through the Instrument setter, which normalizes untyped qualifiers.
        /// </summary>
        Qualifier qualifier;
        DataItem dataItem;
        /// <summary>
        /// The tooltip text last applied, or null when none is set. UpdateToolTip compares against
        /// it to skip redundant work.
        /// </summary>
        string toolTipText;
		/// <summary>
		/// Backing field for FreezeValue; derived classes read it through that property.
		/// </summary>
		bool freezeValue;

        #endregion

    }

}
