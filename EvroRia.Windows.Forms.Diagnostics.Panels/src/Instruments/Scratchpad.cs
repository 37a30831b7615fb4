using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Design;
using EvroRia.Interfaces;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms;
using EvroRia.Windows.Forms.Themed;

using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Shows one instrument control per displayable qualifier, packed into a square grid of cells.
    /// Changes only set dirty flags; the rebuild and layout run on the next pass through WndProc.
    /// </summary>
    public class Scratchpad : UserControl
    {
        // Members Variables
        // -----------------

        #region Members

        private IContainer components = null;

        private const int DefaultBorderWidth = 1;

        /// <summary>
        /// Null until OnLoad, or whenever the manager reports none.
        /// </summary>
        private ChannelBaseCollection activeChannels;

        /// <summary>
        /// Each descriptor's control is also a child in Controls, and the item handlers keep the
        /// two in step.
        /// </summary>
        private NotifyCollection<ScratchpadDescriptor> descriptors = new NotifyCollection<ScratchpadDescriptor>();

        private QualifierCollection qualifierCollection = new QualifierCollection(QualifierTypes.Instrument | QualifierTypes.EcuInformation | QualifierTypes.Parameter | QualifierTypes.FakeInstrument | QualifierTypes.ServiceRoutineOutput);

        /// <summary>
        /// Set when the shown instruments may no longer match the qualifiers and channels. Cleared
        /// at the start of UpdateDescriptors.
        /// </summary>
        private bool descriptorsDirty;

        /// <summary>
        /// Set when child bounds need recomputing. Cleared by UpdateDisplay.
        /// </summary>
        private bool displayDirty;

        private bool freezeValues;

        private bool showBorder = true;

        /// <summary>
        /// Cells per side as last returned by Arrange. The inner area is split into sideLength by
        /// sideLength cells.
        /// </summary>
        private int sideLength = 1;

        #endregion

        #region Public Properties

        /// <summary>
        /// When true, the control has a border.
        /// </summary>
        [Description("When true, the control has a border.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Localizable(false), Category("Appearance"), DefaultValue(true)]
        public bool ShowBorder
        {
            get { return showBorder; }
            set
            {
                if (showBorder != value)
                {
                    showBorder = value;
                    // Border width offsets every child, so child bounds are recomputed, not just
                    // repainted.
                    InvalidateDisplay();
                }
            }
        }

        #endregion

        #region Private Properties

        private int BorderWidth
        {
            // With no border, tiles reach the control's edges.
            get { return (showBorder) ? DefaultBorderWidth : 0; }
        }

        #endregion

        // Constructor
        // -----------

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Scratchpad"/> class.
        /// </summary>
        public Scratchpad()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ContainerControl, true);
            SetStyle(ControlStyles.Selectable, false);

            InitializeComponent();

            descriptors.CollectionCleared += OnDescriptorsCollectionCleared;
            descriptors.ItemAdded += OnDescriptorsItemAdded;
            descriptors.ItemRemoved += OnDescriptorsItemRemoved;

            qualifierCollection.CollectionCleared += OnQualifierCollectionCollectionCleared;
            qualifierCollection.ItemAdded += OnQualifierCollectionItemAdded;
            qualifierCollection.ItemChanged += OnQualifierCollectionItemChanged;
            qualifierCollection.ItemRemoved += OnQualifierCollectionItemRemoved;

            SapiManager.GlobalInstance.ActiveChannelsChanged += OnActiveChannelsChanged;
            ThemeProvider.GlobalInstance.ThemeChanged += OnThemeChanged;
        }

        #endregion

        private static ThemeDefinition ActiveTheme
        {
            get { return ThemeProvider.GlobalInstance.ActiveTheme; }
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            // Only this control's background and border colors are read from the theme here, so a
            // repaint is enough.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Brush brush = new SolidBrush(ActiveTheme.BackgroundColor))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }

            if (showBorder)
            {
                Rectangle r = ClientRectangle;
                // DrawRectangle covers one pixel beyond the given width and height, so the
                // rectangle is one smaller to keep the right and bottom edges inside the client
                // area.
                Rectangle borderRect = new Rectangle(r.Location, new Size(ClientRectangle.Size.Width - 1, ClientRectangle.Size.Height - 1));
                using (Pen borderPen = new Pen(ActiveTheme.ControlBorderColor, BorderWidth))
                {
                    borderPen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                    e.Graphics.DrawRectangle(borderPen, borderRect);
                }
            }

            base.OnPaint(e);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // Work deferred by the dirty flags is done here, before the base handler processes the
            // message. Descriptors go first because rebuilding them sets sideLength and
            // displayDirty, which UpdateDisplay then uses in the same pass.
            if (m.Msg == 0xf)
            {
                UpdateDescriptors();
                UpdateDisplay();
            }

            base.WndProc(ref m);
        }

        #region Design-Time Properties

        /// <summary>
        /// The collection of instruments created for this scratch pad. 
        /// This is a lazy collection. The grid contains
        /// instruments to the extent possible given the active channels.
        /// </summary>
        /// <value>The instruments.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public QualifierCollection Instruments
        {
            // The same collection is kept for the control's lifetime, and the designer serializes
            // its items. Qualifiers with no matching active channel stay here but are not shown.
            get { return qualifierCollection; }
        }

        #endregion

        #region Qualifier Collection Events
        /// <summary>
        /// Called after the item is removed from the associate collection.
        /// </summary>
        private void OnQualifierCollectionItemRemoved(object sender, CollectionChangedEventArgs<Qualifier> e)
        {
            // Each change only marks descriptors dirty. Several edits in a row are rebuilt once,
            // on the next pass through WndProc.
            InvalidateDescriptors();
        }

        /// <summary>
        /// Called after the item is changed in the associated collection.
        /// </summary>
        private void OnQualifierCollectionItemChanged(object sender, ItemChangedEventArgs<Qualifier> e)
        {
            InvalidateDescriptors();
        }

        /// <summary>
        /// Called after the item is added to the associate collection.
        /// </summary>
        private void OnQualifierCollectionItemAdded(object sender, CollectionChangedEventArgs<Qualifier> e)
        {
            InvalidateDescriptors();
        }

        /// <summary>
        /// Called after the associate collection is cleared.
        /// </summary>
        private void OnQualifierCollectionCollectionCleared(object sender, EventArgs e)
        {
            InvalidateDescriptors();
        }
        #endregion

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The grid arrangement is unchanged, so only the pixel bounds are recomputed.
            InvalidateDisplay();
        }

        // Arranger
        // --------

        #region Arranger

        // Results should be sorted by Height*Width, then Height, then Width.
        // All items must be integer >= 0, with zero-sized items sorted last.
        private static int CompareDescriptors(ScratchpadDescriptor x, ScratchpadDescriptor y)
        {
            // Null descriptors sort after all others.
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            if (y == null)
            {
                return -1;
            }

            if (x.Size.Height * x.Size.Width > y.Size.Height * y.Size.Width)
            {
                return -1;
            }
            else if (x.Size.Height * x.Size.Width < y.Size.Height * y.Size.Width)
            {
                return 1;
            }
            else if (x.Size.Height > y.Size.Height)
            {
                return -1;
            }
            else if (x.Size.Height < y.Size.Height)
            {
                return 1;
            }
            else if (x.Size.Width > y.Size.Width)
            {
                return -1;
            }
            else if (x.Size.Width < y.Size.Width)
            {
                return 1;
            }

            return 0;
        }

        private int Arrange()
        {
            int area = 0;
            foreach (ScratchpadDescriptor descriptor in descriptors)
            {
                area += descriptor.Size.Height * descriptor.Size.Width;
            }

            // The starting side is the smallest square whose cell count covers the total tile
            // area. Tiles 3x1, 1x3, 2x2 and 1x1 give area 11, so the first try is ceil(3.32) = 4.
            // An empty set gives 0, which arranges with nothing to place.
            int sideLength = (int)Math.Ceiling(Math.Pow(area, 0.5));

            // Sorting by largest area first lets big tiles claim space before small ones fill the
            // gaps.
            descriptors.Sort(CompareDescriptors);

            bool arranged = false;

            // Packing is first-fit, so a square with enough area can still fail, and the side then
            // grows by one until everything fits. A single 3x1 bar has area 3 and fails at side 2
            // because it is wider than the grid. It fits at side 3.
            while (arranged == false)
            {
                arranged = Arrange(sideLength);
                if (arranged == false)
                {
                    sideLength++;
                }
            }

            return sideLength;
        }

        /// <summary>
        /// One first-fit pass at a fixed side, returning false at the first tile with no free spot.
        /// Every descriptor's Grid is reassigned on each pass, so positions left by a failed pass
        /// are overwritten by the next attempt.
        /// </summary>
        private bool Arrange(int sideLength)
        {
            object[][] grid = new object[sideLength][];
            for (int i=0; i<sideLength; i++)
            {
                grid[i] = new object[sideLength];
            }

            foreach (ScratchpadDescriptor descriptor in descriptors)
            {
                bool isAllocated = false;

                // For each tile, from top to bottom, left to right

                for (int y = 0; (y <= (sideLength - descriptor.Size.Height)) && (!isAllocated); y++)
                {
                    for (int x = 0; (x <= (sideLength - descriptor.Size.Width)) && (!isAllocated); x++)
                    {
                        // if tile is available, then tile each cell in region

                        if (CanAllocate(grid, x, y, descriptor.Size.Width, descriptor.Size.Height))
                        {
                            descriptor.Grid = new Point(x, y);
                            for (int tileX = x; tileX < (x + descriptor.Size.Width); tileX++)
                            {
                                for (int tileY = y; tileY < (y + descriptor.Size.Height); tileY++)
                                {
                                    // The grid is indexed [x][y]; this only works because it is
                                    // square.
                                    grid[tileX][tileY] = descriptor;
                                }
                            }

                            isAllocated = true;
                        }
                    }
                }

                if (isAllocated == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when no cell of the region is taken. A zero-sized region is always free and
        /// occupies no cells.
        /// </summary>
        private static bool CanAllocate(object[][] grid, int x, int y, int width, int height)
        {
            for (int tileX = x; tileX < (x + width); tileX++)
            {
                for (int tileY = y; tileY < (y + height); tileY++)
                {
                    if (grid[tileX][tileY] != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        // Update Display
        // --------------

        #region Update Display

        private void UpdateDisplay()
        {
            if (displayDirty)
            {
                displayDirty = false;

                SuspendLayout();

                int innerWidth = Width - 2 * BorderWidth;
                int innerHeight = Height - 2 * BorderWidth;

                foreach (ScratchpadDescriptor descriptor in descriptors)
                {
                    // Grid cells scale to pixels by integer division of the inner area. sideLength
                    // is zero only when there are no descriptors, and then this loop does not run.
                    int x = descriptor.Grid.X * innerWidth / sideLength;
                    int y = descriptor.Grid.Y * innerHeight / sideLength;

                    // Width is the end edge minus the start edge, and both are rounded down, so
                    // adjacent tiles meet exactly with no gap or overlap. With innerWidth 100 and
                    // sideLength 3, columns start at 0, 33 and 66 and are 33, 33 and 34 wide.
                    int w = (descriptor.Grid.X + descriptor.Size.Width) * innerWidth / sideLength - x;
                    int h = (descriptor.Grid.Y + descriptor.Size.Height) * innerHeight / sideLength - y;

                    descriptor.Control.SetBounds(x + BorderWidth, y + BorderWidth, w, h);
                }

                ResumeLayout();
            }
        }

        #endregion

        private void OnDescriptorsItemRemoved(object sender, CollectionChangedEventArgs<ScratchpadDescriptor> e)
        {
            Controls.Remove(e.Item.Control);
            InvalidateDisplay();
        }

        private void OnDescriptorsItemAdded(object sender, CollectionChangedEventArgs<ScratchpadDescriptor> e)
        {
            // Controls mirrors descriptors one for one. Positioning waits for the next
            // UpdateDisplay.
            Controls.Add(e.Item.Control);
            InvalidateDisplay();
        }

        private void OnDescriptorsCollectionCleared(object sender, EventArgs e)
        {
            // The cleared notification carries no items, so their controls could not be taken out
            // of Controls. Removing items one at a time keeps Controls and descriptors in step.
            throw new InvalidOperationException("Cannot directly clear the descriptors collection. Items must be removed individually.");
        }

        // Invalidation
        // ------------

        #region Invalidation

        private void InvalidateDescriptors()
        {
            InvalidateDescriptors(false);
        }

        /// <summary>
        /// With forceUpdate false the rebuild waits for the next pass through WndProc, and with
        /// true it runs at once.
        /// </summary>
        private void InvalidateDescriptors(bool forceUpdate)
        {
            descriptorsDirty = true;

            if (forceUpdate)
            {
                UpdateDescriptors();
            }
            else
            {
                Invalidate();
            }
        }

        private void InvalidateDisplay()
        {
            displayDirty = true;
            Invalidate();
        }

        private void UpdateDescriptors()
        {
            if (descriptorsDirty)
            {
                descriptorsDirty = false;

                Collection<Qualifier> foundQualifiers = new Collection<Qualifier>();

                // Walks backwards so RemoveAt does not shift entries not yet visited.
                for (int i = descriptors.Count - 1; i >= 0; i--)
                {
                    Qualifier qualifier = descriptors[i].Control.Instrument;

                    // if no longer in the qualifier collection or its channel is no longer active

                    if (qualifierCollection.Contains(qualifier) == false 
                        || CanDisplayQualifier(qualifier) == false)
                    {
                        ScratchpadDescriptor descriptor = descriptors[i];
                        // Removing first fires ItemRemoved, which takes the control out of
                        // Controls before the descriptor is disposed.
                        descriptors.RemoveAt(i);
                        descriptor.Dispose();
                    }
                    else
                    {
                        // Surviving instruments take the current freeze flag here. This is how a
                        // FreezeValues change reaches existing instruments.
                        descriptors[i].Control.FreezeValue = freezeValues;
                        foundQualifiers.Add(qualifier);
                    }
                }

                // For each qualifier in qualifier list not associated 
                // with an instrument

                foreach (Qualifier qualifier in qualifierCollection)
                {
                    // Only qualifiers whose channel and instrument are present get a descriptor.
                    // The rest stay in the collection and are shown on a later rebuild once a
                    // matching channel is active.
                    if (foundQualifiers.Contains(qualifier) == false &&
                        CanDisplayQualifier(qualifier))
                    {
                        descriptors.Add(CreateDescriptor(qualifier));
                    }
                }

                // Descriptors are re-sorted and placed from scratch on every rebuild, so positions
                // can move whenever any instrument comes or goes.
                sideLength = Arrange();

                InvalidateDisplay();
            }
        }

        private bool CanDisplayQualifier(Qualifier qualifier)
        {
            // Before OnLoad, or when the manager reports no channels, nothing is displayable, and
            // every descriptor is dropped on the next rebuild.
            if (activeChannels == null)
            {
                return false;
            }

            foreach (Channel channel in activeChannels)
            {
                // Only the first channel whose Ecu string matches is checked. The break ends the
                // search even when that channel lacks the instrument.
                if (channel.Ecu.ToString() == qualifier.Ecu)
                {
                    Instrument instrument = channel.Instruments[qualifier.Name];
                    if (instrument != null)
                    {
                        return true;
                    }

                    break;
                }
            }

            return false;
        }


        /// <summary>
        /// Picks the control and its footprint in grid cells (width x height) from the dimension
        /// type: a 3x1 horizontal bar, a 1x3 thermometer, a 2x2 dial, or a 1x1 readout for anything
        /// else.
        /// </summary>
        private ScratchpadDescriptor CreateDescriptor(Qualifier qualifier)
        {
            // look at dimension type. If bar instrument show a bar, if quantity
            // show a dial

            string dimension = GetDimensionType(qualifier);

            switch (dimension)
            {
                case "Percentage":
                case "Voltage":
                case "Pressure":
                    BarInstrument bar = new BarInstrument();
                    bar.SuspendLayout();
                    bar.Instrument = qualifier;
                    bar.BarOrientation = BarControl.ControlOrientation.Horizontal;
                    // New controls are not visited by the survivor loop in UpdateDescriptors, so
                    // they take the freeze flag here.
                    bar.FreezeValue = freezeValues;
                    bar.ResumeLayout(false);
                    return new ScratchpadDescriptor(bar, new Size(3, 1));

                case "Temperature":
                    BarInstrument verticalBar = new BarInstrument();
                    verticalBar.SuspendLayout();
                    verticalBar.Instrument = qualifier;
                    verticalBar.BarOrientation = BarControl.ControlOrientation.Vertical;
                    verticalBar.BarStyle = BarControl.ControlStyle.Thermometer;
                    verticalBar.FreezeValue = freezeValues;
                    verticalBar.ResumeLayout();
                    return new ScratchpadDescriptor(verticalBar, new Size(1, 3));
                
                case "Speed":
                case "Angular Speed":
                    DialInstrument gauge = new DialInstrument();
                    gauge.SuspendLayout();
                    gauge.Instrument = qualifier;
                    gauge.AngleStart = -135;
                    gauge.AngleRange = 90;
                    gauge.FreezeValue = freezeValues;
                    gauge.ResumeLayout();
                    return new ScratchpadDescriptor(gauge, new Size(2, 2));

                // These names are listed only for reading. They take the same path as any
                // unmatched type.
                case "Distance":
                case "Torque":
                case "Flow":
                case "Mass":
                case "Volume":
                case "Conductance":
                case "Resistance":
                default:
                    DigitalReadoutInstrument readout = new DigitalReadoutInstrument();
                    readout.FontGroup = "UserInstrument";
                    readout.SuspendLayout();
                    readout.Instrument = qualifier;
                    readout.FreezeValue = freezeValues;
                    readout.ResumeLayout();
                    return new ScratchpadDescriptor(readout, new Size(1, 1));
            }
        }

        private string GetDimensionType(Qualifier qualifier)
        {
            // There is no null check on activeChannels because this is only reached through
            // CreateDescriptor after CanDisplayQualifier returned true, which requires a non-null
            // set.
            foreach (Channel channel in activeChannels)
            {
                if (channel.Ecu.ToString() == qualifier.Ecu)
                {
                    Instrument instrument = channel.Instruments[qualifier.Name];
                    if (instrument != null)
                    {
                        return Converter.GlobalInstance.DimensionType(instrument.Units);
                    }

                    break;
                }
            }

            // An empty result falls to the default case, a 1x1 readout.
            return string.Empty;
        }

        #endregion

        #region Component overrides

        protected override void OnLoad(EventArgs e)
        {
            // Channels are first read here. Until then activeChannels is null and no descriptors
            // are created.
            UpdateActiveChannels();
            base.OnLoad(e);
        }

        #endregion

        #region Event Handlers

        private void OnActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        private void OnConnectCompleteEvent(object sender, ResultEventArgs e)
        {
            InvalidateDescriptors();
        }

        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            InvalidateDescriptors();
        }

        #endregion

        private void UpdateActiveChannels()
        {
            // The old set is unhooked before it is replaced so its connect and disconnect events
            // stop reaching this control.
            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                activeChannels = null;
            }

            // This can be null. The hooks below are then skipped and nothing is displayed.
            activeChannels = SapiManager.GlobalInstance.AllActiveChannels;

            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent += OnConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent += OnDisconnectCompleteEvent;
            }

            // The instruments shown depend on the channel set, so descriptors are rebuilt against
            // the new one.
            InvalidateDescriptors();
        }

        #region Public Properties

        /// <summary>
        /// Freezes the values shown by controls in this scratchpad.
        /// </summary>
        /// <remarks>When enabled the controls do not update their value when
        /// the underlying instrument updates its value.</remarks>
        [Description("Freezes the values shown by controls in this scratchpad.")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false), Category("Behavior")]
        public bool FreezeValues
        {
            get { return freezeValues; }
            set
            {
                // The rebuild runs now instead of on the next pass through WndProc. Because every
                // descriptor is revisited, the new flag reaches each instrument that is still
                // displayable.
                if (freezeValues != value)
                {
                    freezeValues = value;

                    // if no channels are connected, then this should happen
                    // immediately.

                    InvalidateDescriptors(true);
                }
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Scratchpad));
            SuspendLayout();
            // 
            // ScratchPad
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            Name = "ScratchPad";
            ResumeLayout(false);
        }

        #endregion

        #region Hidden Control Properties

        /// <summary>
        /// Gets or sets an <see cref="System.Windows.Forms.ImageLayout"/> value.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
            set { base.BackgroundImageLayout = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the wait cursor is used for all controls in the current 
        /// <see cref="System.Windows.Forms.ContainerControl"></see>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool UseWaitCursor
        {
            get { return base.UseWaitCursor; }
            set { base.UseWaitCursor = value; }
        }

        /// <summary>
        /// Gets or sets an <see cref="System.Windows.Forms.AutoValidate"/> value, indicating whether the 
        /// controls that do not have an explicit setting for <see cref="System.Windows.Forms.Control.CausesValidation"/> 
        /// automatically set this property to false during validation or set this property to true and that all the 
        /// controls receive validation events.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoValidate AutoValidate
        {
            get { return base.AutoValidate; }
            set { base.AutoValidate = value; }
        }

        /// <summary>
        /// The <see cref="System.Windows.Forms.ContextMenuStrip"/> associated with this control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ContextMenuStrip ContextMenuStrip
        {
            get { return base.ContextMenuStrip; }
            set { base.ContextMenuStrip = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control automatically resizes to fit its contents.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool AutoSize
        {
            get { return base.AutoSize; }
            set { base.AutoSize = value; }
        }

        /// <summary>
        /// Gets or sets which AutoSizeMode to use.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoSizeMode AutoSizeMode
        {
            get { return base.AutoSizeMode; }
            set { base.AutoSizeMode = value; }
        }

        /// <summary>
        /// Gets or sets the border style for the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        /// <summary>
        /// Gets the collection of data-binding objects for this control.
        /// </summary>
        /// <returns>A <see cref="System.Windows.Forms.ControlBindingsCollection"/> 
        /// that contains <see cref="System.Windows.Forms.Binding"/> objects.</returns>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ControlBindingsCollection DataBindings
        {
            get { return base.DataBindings; }
        }

        /// <summary>
        /// Gets or sets the margin around a control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Margin
        {
            get { return base.Margin; }
            set { base.Margin = value; }
        }

        /// <summary>
        /// Specifies the height and width, in pixels, that is specified as the maximum
        /// size for a <see cref="System.Windows.Forms.Control"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MaximumSize
        {
            get { return base.MaximumSize; }
            set { base.MaximumSize = value; }
        }

        /// <summary>
        /// Gets or sets the minimum size the control can be resized to.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MinimumSize
        {
            get { return base.MinimumSize; }
            set { base.MinimumSize = value; }
        }

        /// <summary>
        /// Gets or sets the padding within the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Padding
        {
            get { return base.Padding; }
            set { base.Padding = value; }
        }

        /// <summary>
        /// Gets or sets the font of the text displayed by the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        /// <summary>
        /// Gets or sets the foreground color of the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        /// <summary>
        /// Gets or sets the background color for the control.
        /// </summary>
        /// <returns>
        /// The background <see cref="System.Drawing.Color"/> of the control. The default is the value of the 
        /// <see cref="System.Windows.Forms.Control.DefaultBackColor"/>property.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">The assigned value is 
        /// <see cref="Color.Transparent"/>. </exception>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        /// <summary>
        /// Gets or sets a string that describes the contents of this <see cref="System.Windows.Forms.Control"/> 
        /// for Microsoft Active Accessibility (MSAA) clients.
        /// </summary>
        [Browsable(false)]
        public new string AccessibleDescription
        {
            get { return base.AccessibleDescription; }
            set { base.AccessibleDescription = value; }
        }

        /// <summary>
        /// Gets or sets the name of the control for use by accessibility client 
        /// applications.
        /// </summary>
        [Browsable(false)]
        public new string AccessibleName
        {
            get { return base.AccessibleName; }
            set { base.AccessibleName = value; }
        }

        /// <summary>
        /// Gets or sets the accessible role of the control, which specifies how Microsoft 
        /// Active Accessibility (MSAA) treats the control.
        /// </summary>
        [Browsable(false)]
        public new AccessibleRole AccessibleRole
        {
            get { return base.AccessibleRole; }
            set { base.AccessibleRole = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control's elements are aligned
        /// to support right-to-left fonts.
        /// </summary>
        [Browsable(false)]
        public new RightToLeft RightToLeft
        {
            get { return base.RightToLeft; }
            set { base.RightToLeft = value; }
        }

        /// <summary>
        /// Gets or sets the background image displayed in the control.
        /// </summary>
        [Browsable(false)]
        public new Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        /// <summary>
        /// Gets or sets the cursor that is displayed when the mouse pointer is over this control.
        /// </summary>
        [Browsable(false)]
        public new Cursor Cursor
        {
            get { return base.Cursor; }
            set { base.Cursor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control can
        /// accept data that the user drags onto it.
        /// </summary>
        [Browsable(false)]
        public new bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; }
        }

        /// <summary>
        /// Gets or sets the context menu associated with the control.
        /// </summary>
        [Browsable(false)]
        public new ContextMenu ContextMenu
        {
            get { return base.ContextMenu; }
            set { base.ContextMenu = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control can
        /// respond to user interaction.
        /// </summary>
        /// <returns>true if the control can respond to user interaction; otherwise, false. The default is true. </returns>
        [Browsable(false)]
        public new bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets the IME (Input Method Editor) mode of the control.
        /// </summary>
        [Browsable(false)]
        public new ImeMode ImeMode
        {
            get { return base.ImeMode; }
            set { base.ImeMode = value; }
        }

        /// <summary>
        /// Gets or sets the tab order of the control within its container.
        /// </summary>
        [Browsable(false)]
        public new int TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can give the focus to this control
        /// using the TAB key.
        /// </summary>
        [Browsable(false)]
        public new bool TabStop
        {
            get { return base.TabStop; }
            set { base.TabStop = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control and all its child
        /// controls are displayed.
        /// </summary>
        [Browsable(false)]
        public new bool Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        /// <summary>
        /// Gets or sets the object that contains data about the control.
        /// </summary>
        [Browsable(false)]
        public new object Tag
        {
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control causes validation to be performed on any controls that
        /// require validation when it receives focus.
        /// </summary>
        /// <returns>true if the control causes validation to be performed on any controls requiring validation 
        /// when it receives focus; otherwise, false. The default is true.</returns>
        [Browsable(false)]
        public new bool CausesValidation
        {
            get { return base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the container enables the user to scroll
        /// to any controls placed outside of its visible boundaries.
        /// </summary>
        [Browsable(false)]
        public new bool AutoScroll
        {
            get { return base.AutoScroll; }
            set { base.AutoScroll = value; }
        }

        /// <summary>
        /// Gets or sets the size of the auto-scroll margin.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(typeof(Size), "0, 0")]
        public new Size AutoScrollMargin
        {
            get { return base.AutoScrollMargin; }
            set { base.AutoScrollMargin = value; }
        }

        /// <summary>
        /// Gets or sets the size of the auto-scroll minimum size.
        /// </summary>
        [Browsable(false), DefaultValue(typeof(Size), "0, 0")]
        public new Size AutoScrollMinSize
        {
            get { return base.AutoScrollMinSize; }
            set { base.AutoScrollMinSize = value; }
        }

        /// <summary>
        /// Gets the dock padding settings for all edges of the control.
        /// </summary>
        [Browsable(false)]
        public new DockPaddingEdges DockPadding
        {
            get { return base.DockPadding; }
        }

        #endregion

        #region Dispose Handler

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Scratchpad"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The global providers hold this control through these handlers. Without
                // unhooking, it would stay reachable and keep receiving events after disposal.
                ThemeProvider.GlobalInstance.ThemeChanged -= OnThemeChanged;
                SapiManager.GlobalInstance.ActiveChannelsChanged -= OnActiveChannelsChanged;

                if (activeChannels != null)
                {
                    activeChannels.ConnectCompleteEvent -= OnConnectCompleteEvent;
                    activeChannels.DisconnectCompleteEvent -= OnDisconnectCompleteEvent;
                    activeChannels = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
