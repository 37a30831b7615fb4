/*
 * Provides a details-view list control with tree-like group rows, in-place cell editing,
 * truncated-text tooltips, proportional column scaling and clipboard export. View, selection and
 * label-edit settings are fixed in the constructor, and the base members that would change them
 * are hidden behind read-only properties. Editing runs from StartEdit, triggered by activation, F2
 * or a single click, through a child edit control to EndEdit; the editedItem, editedSubItem,
 * editControl and endingEdit fields carry that state between them. WndProc intercepts native
 * notifications: it routes custom draw to the group items, cancels or commits edits when the list
 * changes or scrolls, and erases only the background not covered by rows. Resizes pass through
 * SetBoundsCore to ScaleColumns, which keeps each column's share of the width.
 */
namespace EvroRia.Windows.Forms {
    using System;
    using System.Collections;
    using System.Globalization;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Design;
    using System.Text;
    using System.Security;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Windows.Forms.VisualStyles;
    using EvroRia.Common;
    using EvroRia.Interfaces;
    using EvroRia.Runtime.InteropServices.Win32;
    using EvroRia.Runtime.InteropServices.Win32.ComCtl32;
    using EvroRia.Runtime.InteropServices.Win32.Gdi32;
    using EvroRia.Runtime.InteropServices.Win32.User32;
    using User32 = EvroRia.Runtime.InteropServices.Win32.User32;
    using ListViewHitTestInfo = EvroRia.Runtime.InteropServices.Win32.ComCtl32.ListViewHitTestInfo;
    using ListViewItemStates = EvroRia.Runtime.InteropServices.Win32.ComCtl32.ListViewItemStates;

    /// <summary>
    /// Single-selection, full-row list in Details view whose rows may be ListViewExGroupItem nodes;
    /// it also implements searching, the ISupportEdit clipboard and delete commands, and deferral
    /// of column scaling during designer initialization.
    /// </summary>
    public class ListViewEx : ListView, ISearchable, ISupportEdit, ISupportInitialize
    {
        /// <summary>
        /// Widths at or below this many pixels never trigger column scaling.
        /// </summary>
        private const int minimumWidthForResize = 100;
        
        private IContainer components;
        private ImageList standardGlyphs;
        private ImageList glyphs;
        /// <summary>
        /// The control hosting the current edit; it is non-null only between StartEdit and EndEdit.
        /// </summary>
        private Control editControl;
        /// <summary>
        /// Client-coordinate point where the current info tooltip was shown, reused by
        /// UpdateTooltip to show it again in the same place.
        /// </summary>
        private Point currentToolTipLocation;

        private GlyphBehavior showGlyphs;
        private ImageBehavior showStateImages;
        private ImageBehavior showItemImages;
        private bool preserveRowColors;

        /// <summary>
        /// Re-entrancy guard for EndEdit: hiding, removing and disposing the editor can raise
        /// LostFocus or DropDownClosed, and those handlers call EndEdit again.
        /// </summary>
        private bool endingEdit;
        /// <summary>
        /// Control width at the last column scaling; zero until the first scaling pass, which then
        /// only records the width.
        /// </summary>
        private int previousBoundsWidth;
        /// <summary>
        /// True while ScaleColumns is changing widths; custom drawing skips sub-item painting
        /// during that time.
        /// </summary>
        private bool resizingColumns;
        /// <summary>
        /// Sorter and sort order saved by the first LockSorting call and restored when the lock
        /// count returns to zero.
        /// </summary>
        private IComparer savedCompareDuringExpand;
        private SortOrder savedSortOrderDuringExpand;
        /// <summary>
        /// Nesting count of LockSorting calls that have not yet been matched by UnlockSorting.
        /// </summary>
        private int sortingLock;
        private InPlaceToolTip tooltips;

        /// <summary>
        /// False until the first SetBoundsCore call, so the initial bounds never trigger column
        /// scaling.
        /// </summary>
        private bool coreSizeSet;

        #region Properties

        [Description("Specifies the column that will be edited during edit operations.")]
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [DefaultValue(0)]
        public int EditableColumn {
            get { return editableColumn; }
            set {
                // Any open edit is cancelled first, so the editor is never left on a column that
                // is no longer the editable one.
                if (InEdit) EndEdit(true);
                editableColumn = value;
            }
        }
        /// <summary>
        /// A negative value means editing is off; AllowItemEdit and InEdit both test this field's
        /// sign.
        /// </summary>
        private int editableColumn = -1;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("Specifies whether editing of items is permitted.")]
        public bool AllowItemEdit
        {
            // Editing is allowed exactly when a non-negative column is set.
            get { return editableColumn >= 0; }
            set
            {
                if (InEdit) EndEdit(true);
                // Setting true always selects column 0, replacing any other editable column chosen
                // earlier.
                editableColumn = (value) ? 0 : -1;
            }
        }

        [Browsable(false)]
        public bool InEdit {
            // editedItem stays -1 except between a successful StartEdit and the matching EndEdit.
            get { return editedItem >= 0; }
        }

        [Browsable(false)]
        public ImageList GlyphImageList {
            get { return glyphs; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("This ListView component only supports the Details view.")]
        public new System.Windows.Forms.View View {
            get { return base.View; }
        }

        [DefaultValue(ColumnHeaderStyle.Nonclickable)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new ColumnHeaderStyle HeaderStyle {
            get { return base.HeaderStyle; }
            set { base.HeaderStyle = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public new bool HideSelection {
            get { return base.HideSelection; }
            set { base.HideSelection = value; }
        }

        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new bool AllowColumnReorder {
            get { return base.AllowColumnReorder; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("This ListView component always uses full row selection.")]
        [DefaultValue(true)]
        public new bool FullRowSelect
        {
            get { return base.FullRowSelect; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(false)]
        [Description("This ListView component only supports single selection of items.")]
        public new bool MultiSelect {
            get { return base.MultiSelect; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [DefaultValue(false)]
        public new bool LabelEdit {
            get { return base.LabelEdit; }
        }

        [Browsable(true)]
        public new SortOrder Sorting {
            get { return base.Sorting; }
            // Each new order also installs a fresh ListViewExItemComparer for that order, so the
            // sorter and the Sorting value always agree.
            set {
                base.Sorting = value;
                ListViewItemSorter = new ListViewExItemComparer(value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Rectangle WorkArea {
            get {
                Rectangle info = Rectangle.Empty;

                if (Items.Count > 0) {
                    Rectangle client = ClientRectangle;

                    ListViewItem lvi = null;
                    // Scans from the last item backwards and stops at the first one whose bounds
                    // overlap the client area, which is the lowest visible row.
                    for (int index = Items.Count - 1; index >= 0 && lvi == null ; index--) {
                        ListViewItem candidate = Items[index];
                        if (candidate != null) {
                            Rectangle r = candidate.Bounds;
                            if (r.IntersectsWith(client)) {
                                lvi = candidate;
                            }
                        }
                    }

                    if (lvi != null) {
                        Rectangle r = lvi.Bounds;
                        // Example: with client top 0 and a last visible row ending at 230, the
                        // height is 230, so the rows cover the client area from 0 to 230.
                        info.Height = r.Bottom - client.Top;
                        info.Width = lvi.Bounds.Right - client.Left;
                    }
                }
                return info;
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        [Description("Gets or sets how glyphs are shown for group items.")]
        [DefaultValue(GlyphBehavior.Show)]
        public GlyphBehavior ShowGlyphs {
            // Each of the appearance setters below invalidates only when the value actually
            // changes, so redundant assignments cause no repaint.
            get { return showGlyphs; }
            set {
                if (value != showGlyphs) {
                    showGlyphs = value;
                    Invalidate();
                }
            }
        }

        [Description("Gets or sets how state images are shown.")]
        [Category("Appearance")]
        [Browsable(true)]
        [DefaultValue(ImageBehavior.Show)]
        public ImageBehavior ShowStateImages
        {
            get { return showStateImages; }
            
            set {
                if (value != showStateImages) {
                    showStateImages = value;
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [DefaultValue(ImageBehavior.Show)]
        [Category("Appearance")]
        [Description("Gets or sets how item images are shown.")]
        public ImageBehavior ShowItemImages
        {
            get { return showItemImages; }

            set
            {
                if (value != showItemImages)
                {
                    showItemImages = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(false)]
        [Category("Appearance")]
        [Browsable(true)]
        [Description("Highlight rows using the row's foreground and background colors (true) or use system highlight color (false). Used when the row colors are relevant, e.g. the chart legend.")]
        public bool PreserveRowColors {
            get { return preserveRowColors; }
            
            set {
                if (value != preserveRowColors)
                {
                    preserveRowColors = value;
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        public bool GridLines
        {
            // Plain storage; nothing in this type reads it.
            get; set;
        }
        #endregion

        #region Events

        /// <summary>
        /// The handler may set Cancel, redirect Item or SubItem, or supply its own EditControl;
        /// StartEdit then hosts that control instead of a TextBox.
        /// </summary>
        [Category("Behavior")]
        [Browsable(true)]
        [Description("Occurs when a sub-item is about to be edited.")]
        public event EventHandler<ListViewExEditEventArgs> BeforeItemEdit;

        /// <summary>
        /// Each of these raisers invokes its event only when a handler is attached.
        /// </summary>
        protected virtual void OnBeforeItemEdit(ListViewExEditEventArgs e) {
            if(BeforeItemEdit != null) {
                BeforeItemEdit(this, e);
            }
        }

        /// <summary>
        /// Raised by EndEdit on commit; the handler can set Cancel to discard the value, and
        /// otherwise ValueAsText becomes the cell's new text.
        /// </summary>
        [Browsable(true)]
        [Category("Behavior")]
        [Description("Occurs when a sub-item has been edited.")]
        public event EventHandler<ListViewExEditEventArgs> AfterItemEdit;

        protected virtual void OnAfterItemEdit(ListViewExEditEventArgs e) {
            if(AfterItemEdit != null) {
                AfterItemEdit(this, e);
            }
        }

        /// <summary>
        /// Raised by Delete with the focused row's index and text; setting Cancel keeps the row.
        /// </summary>
        [Description("Occurs when an item is about to be deleted.")]
        [Browsable(true)]
        [Category("Behavior")]
        public event EventHandler<ListViewExEditEventArgs> BeforeItemDelete;

        protected virtual void OnBeforeItemDelete(ListViewExEditEventArgs e) {
            if(BeforeItemDelete != null) {
                BeforeItemDelete(this, e);
            }
        }

        /// <summary>
        /// Raised after removal with index -1, because the row is no longer in the list, and with
        /// the text that was saved before removal.
        /// </summary>
        [Category("Behavior")]
        [Browsable(true)]
        [Description("Occurs when an item has been deleted.")]
        public event EventHandler<ListViewExEditEventArgs> AfterItemDelete;

        protected virtual void OnAfterItemDelete(ListViewExEditEventArgs e) {
            if(AfterItemDelete != null) {
                AfterItemDelete(this, e);
            }
        }

        #endregion

        #region Implement inherited events

        [Browsable(false)]
        public new event LabelEditEventHandler AfterLabelEdit;
        /// <summary>
        /// The label-edit events are forwarded only when LabelEdit is true.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e) {
            if(LabelEdit && AfterLabelEdit != null) {
                AfterLabelEdit(this, e);
            }
        }

        [Browsable(false)]
        public new event LabelEditEventHandler BeforeLabelEdit;
        protected override void OnBeforeLabelEdit(LabelEditEventArgs e) {
            if(LabelEdit && BeforeLabelEdit != null) {
                BeforeLabelEdit(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Set between BeginInit and EndInit; while set, ScaleColumns does nothing, not even record
        /// the width.
        /// </summary>
        private bool initializing = false;

        #region Construction and cleanup

        /// <summary>
        /// Row and column of the cell under edit; both are -1 when no edit is open.
        /// </summary>
        private int editedItem = -1;
        private int editedSubItem = -1;
        /// <summary>
        /// Row and column whose text the info tooltip is showing; both are -1 when no tooltip is
        /// up.
        /// </summary>
        private int infoItem = -1;
        private int infoSubItem = -1;

        /// <summary>
        /// Base settings are fixed here, after the components are created, because UpdateGlyphs may
        /// draw from standardGlyphs.
        /// </summary>
        public ListViewEx() {
            InitializeComponent();
            base.View = System.Windows.Forms.View.Details;
            base.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            base.FullRowSelect = true;
            base.HideSelection = false;
            base.MultiSelect = false;
            base.LabelEdit = false;
            base.AllowColumnReorder = false;
            // The sorter is created from the current order so sorting works even if Sorting is
            // never assigned.
            ListViewItemSorter = new ListViewExItemComparer(Sorting);
            UpdateGlyphs();
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                // An open edit is cancelled before the components go, so the hosted editor is
                // unhooked and disposed first.
                if(InEdit) EndEdit(true);
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ListViewEx));
            this.standardGlyphs = new System.Windows.Forms.ImageList(this.components);
            this.tooltips = new EvroRia.Windows.Forms.InPlaceToolTip(this.components);
            this.SuspendLayout();
            // 
            // standardGlyphs
            // 
            this.standardGlyphs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("standardGlyphs.ImageStream")));
            this.standardGlyphs.TransparentColor = System.Drawing.Color.Transparent;
            this.standardGlyphs.Images.SetKeyName(0, "");
            this.standardGlyphs.Images.SetKeyName(1, "");
            // 
            // tooltips
            // 
            this.tooltips.AutomaticDelay = 0;
            this.tooltips.ShowAlways = true;
            this.ResumeLayout(false);

        }

        #endregion

        #region Position of items, columns and subitems

        /// <summary>
        /// Asks the native list view for a cell rectangle using LVM_GETSUBITEMRECT. The RECT's top
        /// carries the column index and its left the portion code (0 bounds, 1 icon, 2 label, 3
        /// selection bounds). Out-of-range rows give Rectangle.Empty.
        /// </summary>
        internal Rectangle InternalGetSubItemRect(int row, int col, ItemBoundsPortion portion) {
            Rectangle info = Rectangle.Empty;

            if(row >= 0 && row < Items.Count) {
                unsafe {
                    Win32Rectangle r = default(Win32Rectangle);
                    r.Top = col;

                    switch(portion) {
                        case ItemBoundsPortion.Entire: r.Left = 0; break;
                        case ItemBoundsPortion.Icon: r.Left = 1; break;
                        case ItemBoundsPortion.ItemOnly: r.Left = 3; break;
                        case ItemBoundsPortion.Label: r.Left = 2; break;
                    }

                    Win32Rectangle* pRect = &r;
                    Message m = Message.Create(Handle, ListViewMessages.LVM_GETSUBITEMRECT, new IntPtr(row), new IntPtr(pRect));
                    // The message goes to the base procedure directly, so this class's own WndProc
                    // handling is bypassed.
                    base.WndProc(ref m);
                    // No answer (Mono's list view): the list view's own bounds of the cell. It has them only for
                    // the rows it has laid out; rows added between BeginUpdate and EndUpdate get theirs at EndUpdate.
                    if(m.Result != IntPtr.Zero || col >= Items[row].SubItems.Count) {
                        info = r.ToRectangle();
                    } else {
                        // If the managed cell bounds cannot be read, the exception is swallowed
                        // and the result stays Empty.
                        try {
                            info = Items[row].SubItems[col].Bounds;
                        } catch(IndexOutOfRangeException) {
                        }
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Public cell geometry. For column 0 of a group row, every portion except Entire comes
        /// from the item's own layout, which also knows the state image and glyph. Every other cell
        /// maps Label, Icon and Entire to the native query. Rows out of range return
        /// Rectangle.Empty.
        /// </summary>
        public Rectangle GetSubItemRect(int row, int col, ListViewExItemBoundsPortion portion) {
            Rectangle info = Rectangle.Empty;

            if(row >= 0 && row < Items.Count) {
                if(col == 0 && Items[row] is ListViewExGroupItem && portion != ListViewExItemBoundsPortion.Entire) {
                    ListViewExGroupItem item = (ListViewExGroupItem)Items[row];
                    switch(portion) {
                        case ListViewExItemBoundsPortion.Label:
                            info = item.LabelBounds;
                            break;
                        case ListViewExItemBoundsPortion.Icon:
                            info = item.IconBounds;
                            break;
                        case ListViewExItemBoundsPortion.State:
                            info = item.StateBounds;
                            break;
                        case ListViewExItemBoundsPortion.Glyph:
                            info = item.GlyphBounds;
                            break;
                    }
                } else {
                    switch(portion) {
                        case ListViewExItemBoundsPortion.Label: info = InternalGetSubItemRect(row, col, ItemBoundsPortion.Label); break;
                        case ListViewExItemBoundsPortion.Icon: info = InternalGetSubItemRect(row, col, ItemBoundsPortion.Icon); break;
                        case ListViewExItemBoundsPortion.Entire: info = InternalGetSubItemRect(row, col, ItemBoundsPortion.Entire); break;
                        // State and Glyph exist only for column 0 of group rows, and any other
                        // cell throws for them.
                        default: throw new ArgumentException("portion must only be Label, Icon or Entire for sub-items other than zero", "portion");
                    }
                }
            }

            return info;
        }

        #endregion

        #region Scrolling content

        /// <summary>
        /// Scrolls the content by the given pixel amounts with LVM_SCROLL and returns whether the
        /// native control reported success.
        /// </summary>
        public bool Scroll(int x, int y) {
            Message m = Message.Create(Handle, ListViewMessages.LVM_SCROLL, new IntPtr(x), new IntPtr(y));
            base.WndProc(ref m);
            return m.Result != IntPtr.Zero;
        }

        /// <summary>
        /// Measures the column from row 0, so with no rows (an empty rectangle) it does nothing.
        /// Example: a label spanning 320 to 520 in a 400-pixel client scrolls right by 120; one
        /// starting at -50 scrolls left by 50.
        /// </summary>
        public void EnsureColumnVisible(int column) {
            Rectangle item = InternalGetSubItemRect(0, column, ItemBoundsPortion.Label);
            if(item.Width > 0 && item.Height > 0) {
                if(item.Right > ClientRectangle.Right) {
                    Scroll(item.Right - ClientRectangle.Right, 0);
                } else if(item.Left < ClientRectangle.Left) {
                    Scroll(item.Left - ClientRectangle.Left, 0);
                }
            }
        }

        /// <summary>
        /// The row is brought into view vertically first, then the column horizontally.
        /// </summary>
        public void EnsureSubItemVisible(int item, int subItem) {
            EnsureVisible(item);
            EnsureColumnVisible(subItem);
        }
        #endregion

        #region Tree structure management

        /// <summary>
        /// Reference-counted suspension of sorting. Only the outermost lock saves and clears the
        /// sorter and order, so nested expand operations do not re-sort rows while they are
        /// inserted. Every call must be paired with UnlockSorting.
        /// </summary>
        public void LockSorting() {
            sortingLock++;
            if(sortingLock == 1) {
                savedCompareDuringExpand = ListViewItemSorter;
                savedSortOrderDuringExpand = base.Sorting;
                ListViewItemSorter = null;
                base.Sorting = SortOrder.None;
            }
        }

        public void UnlockSorting() {
            sortingLock--;
            if(sortingLock < 0) {
                throw new InvalidOperationException("Sorting was unlocked when it hadn't been locked.");
            }
            // The saved sorter and order come back only when the last lock is released, which
            // re-enables sorting through the base setters.
            if(sortingLock == 0) {
                ListViewItemSorter = savedCompareDuringExpand;
                base.Sorting = savedSortOrderDuringExpand;
            }
        }

        /// <summary>
        /// The foreach casts every item to ListViewExGroupItem, so every row must be a group item.
        /// Only level-0 roots are expanded recursively, with sorting locked for the whole pass.
        /// </summary>
        public void ExpandAll() {
            LockSorting();
            foreach(ListViewExGroupItem item in Items) {
                if (item.Level == 0) item.ExpandAll();
            }
            UnlockSorting();
        }

        /// <summary>
        /// Mirrors ExpandAll: sorting is locked while each root collapses its subtree, and every
        /// row must be a group item.
        /// </summary>
        public void CollapseAll() {
            LockSorting();
            foreach(ListViewExGroupItem item in Items) {
                if (item.Level == 0) item.CollapseAll();
            }
            UnlockSorting();
        }

        #endregion

        #region Column sizing

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification="No need to dispose of the return font of g.Font")]
        private static Size MeasureText(Graphics g, ListViewItem item, int subItem) {
            if(item == null) {
                throw new ArgumentNullException("item", "item must be a valid ListViewItem");
            }

            if(subItem < 0) {
                throw new ArgumentOutOfRangeException("subItem", "subItem must be a valid zero-based index");
            }

            if(g == null) {
                throw new ArgumentNullException("g", "a valid Graphics object must be included");
            }

            Font font = item.Font;
            if(!item.UseItemStyleForSubItems && subItem < item.SubItems.Count) {
                font = item.SubItems[subItem].Font;
            }
            Size s = Size.Empty;
            if(subItem < item.SubItems.Count) {
                s = TextRenderer.MeasureText(g, item.SubItems[subItem].Text, font);
            }
            return s;
        }

        /// <summary>
        /// Sets a column to its widest cell text. For column 0 the label's offset from the cell's
        /// left edge (indent, glyph, images) is added to each width. If every measured width is
        /// zero, for example when there are no items, the header text width is used instead.
        /// </summary>
        private void AutoSizeColumn(int column) {
            Graphics g = CreateGraphics();
            int maxWidth = 0;

            foreach(ListViewItem item in Items) {
                int width = MeasureText(g, item, column).Width;
                if(column == 0) {
                    Rectangle rl = GetSubItemRect(item.Index, column, ListViewExItemBoundsPortion.Label);
                    Rectangle ri = GetSubItemRect(item.Index, column, ListViewExItemBoundsPortion.Entire);
                    width += rl.Left - ri.Left;
                }
                if(maxWidth < width) maxWidth = width;
            }
            if(maxWidth <= 0) {
                maxWidth = MeasureHeader(g, column);
            }

            g.Dispose();
            Columns[column].Width = maxWidth;
        }

        /// <summary>
        /// Header width needed for a column: the text width plus 1, plus 4, plus the header
        /// control's bitmap margin. The header's handle is obtained with LVM_GETHEADER.
        /// </summary>
        private int MeasureHeader(Graphics g, int column) {
            if(g == null) {
                throw new ArgumentNullException("g", "a valid Graphics object must be included");
            }
            
            if(column < 0) {
                throw new ArgumentOutOfRangeException("column", "column must be a valid zero-based index");
            }

            if(column >= Columns.Count) {
                throw new ArgumentException("column index must be within range of collection", "column");
            }
            SizeF s = TextRenderer.MeasureText(g, Columns[column].Text, Font);
            Message m = Message.Create(Handle, ListViewMessages.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            base.WndProc(ref m);
            // Example: a 60-pixel header text with a 3-pixel bitmap margin gives 4 + 3 + 61 = 68.
            return 4 + User32.NativeMethods.HeaderGetBitmapMargin(m.Result) + ((int)s.Width + 1);
        }

        #endregion

        #region Editing

        /// <summary>
        /// Opens an editor over a cell. Any current edit is cancelled first, and nothing happens
        /// unless editing is allowed and the row has that sub-item; Items[item] throws for a row
        /// index out of range. After BeforeItemEdit, the handler's Item and SubItem values, not the
        /// arguments, decide which cell is edited.
        /// </summary>
        public void StartEdit(int item, int subItem) {
            if(InEdit) EndEdit(true);
            if(AllowItemEdit && subItem < Items[item].SubItems.Count) {
                ListViewExEditEventArgs e = new ListViewExEditEventArgs(item, subItem, Items[item].SubItems[subItem].Text);
                OnBeforeItemEdit(e);
                if(!e.Cancel) {
                    EnsureSubItemVisible(item, subItem);

                    editedItem = e.Item;
                    editedSubItem = e.SubItem;
                    // Without a handler-supplied control, a TextBox preloaded with the cell text
                    // is used.
                    if(e.EditControl == null) {
                        e.EditControl = new System.Windows.Forms.TextBox();
                        e.EditControl.Text = Items[editedItem].SubItems[editedSubItem].Text;
                    }

                    editControl = e.EditControl;
                    // Parenting the editor to the list makes it scroll and clip with the list and
                    // lets dialog keys reach ProcessDialogKey.
                    editControl.Parent = this;
                    Rectangle r = GetSubItemRect(editedItem, editedSubItem, ListViewExItemBoundsPortion.Label);
                    ComboBox combo = e.EditControl as ComboBox;
                    if(combo != null) {
                        // The offsets line the combo box and text box edges up with the cell's
                        // label text.
                        r.Offset(-1, -3);

                        // ensure that the drop-down is wide enough to show all items
                        int maxWidth = combo.DropDownWidth;
                        // Widens the drop-down to the longest item text, keeping it at least its
                        // current width.
                        foreach(Object o in combo.Items) {
                            string itemStr = combo.GetItemText(o);
                            Size s = TextRenderer.MeasureText(itemStr, combo.Font);
                            if(s.Width > maxWidth) maxWidth = s.Width;
                        }
                        combo.DropDownWidth = maxWidth;

                        // ensure that the maximum number of items that can show on the screen are visible
                        // but not more than there are available
                        int maxDrop = combo.Items.Count;
                        Screen currentScreen = Screen.FromRectangle(RectangleToScreen(r));
                        // Example: 30 items of 20 pixels need 600 pixels; with a 500-pixel working
                        // area, 25 items are shown at once.
                        if(combo.Items.Count * combo.ItemHeight > currentScreen.WorkingArea.Height) {
                            maxDrop = currentScreen.WorkingArea.Height / combo.ItemHeight;
                        }
                        combo.IntegralHeight = true;
                        combo.MaxDropDownItems = maxDrop;
                    } else {
                        TextBoxBase textBox = e.EditControl as TextBoxBase;
                        if(textBox != null) {
                            r.Offset(-1, -1);
                            textBox.SelectAll();
                        }
                    }

                    editControl.Bounds = r;
                    editControl.Show();
                    editControl.BringToFront();
                    editControl.Focus();

                    // Combo handlers are attached only after the editor is shown and dropped down,
                    // so opening it does not trigger them.
                    if(combo != null) {
                        combo.DroppedDown = true;
                        combo.SelectionChangeCommitted += new EventHandler(OnComboSelectionCommitted);
                        combo.DropDownClosed += new EventHandler(OnDropDownClosed);
                    }
                    // Attached last; losing focus commits the edit unless focus is still inside
                    // the editor.
                    editControl.LostFocus += new EventHandler(EditControl_LostFocus);
                }
            }
        }

        /// <summary>
        /// Closing the drop-down cancels the edit; a committed selection has normally ended the
        /// edit already, and the handlers are detached by then.
        /// </summary>
        private void OnDropDownClosed(object sender, System.EventArgs e) {
            EndEdit(true);
        }

        private void OnComboSelectionCommitted(object sender, System.EventArgs e) {
            EndEdit(false);
        }

        /// <summary>
        /// Closes the editor, committing when cancel is false and AfterItemEdit does not cancel.
        /// The edit state is cleared before the new text is written, so the Sort that follows runs
        /// with no edit open. It returns at once when no edit is open or one is already closing.
        /// </summary>
        public void EndEdit(bool cancel) {
            if(InEdit && !endingEdit) {
                endingEdit = true;

                ListViewItem.ListViewSubItem item = null;
                string subItemText = string.Empty;
                if(!cancel) {
                    ListViewExEditEventArgs e = new ListViewExEditEventArgs(editedItem, editedSubItem, editControl);
                    OnAfterItemEdit(e);
                    if(!e.Cancel) {
                        // The target cell and its text are captured here and applied only after
                        // the editor is torn down.
                        item = Items[editedItem].SubItems[editedSubItem];
                        subItemText = e.ValueAsText;
                    }
                }

                ComboBox combo = editControl as ComboBox;
                if(combo != null)
                {
                    // Fresh delegates remove the earlier subscriptions because delegate equality
                    // compares target and method.
                    combo.SelectionChangeCommitted -= new EventHandler(OnComboSelectionCommitted);
                    combo.DropDownClosed -= new EventHandler(OnDropDownClosed);
                }

                editControl.LostFocus -= new EventHandler(EditControl_LostFocus);
                editControl.Hide();
                Controls.Remove(editControl);
                editControl.Dispose();
                editControl = null;
                editedItem = -1;
                editedSubItem = -1;

                if(item != null) {
                    item.Text = subItemText;
                    // The changed text may change the row's sort position, so the list is
                    // re-sorted.
                    Sort();
                }
                // Focus returns to the list so keyboard navigation continues after the editor
                // disappears.
                Focus();
                endingEdit = false;
            }
        }

        private void EditControl_LostFocus(object sender, EventArgs e) {
            // A composite editor such as a combo box can move focus between its own parts; only
            // focus leaving the editor entirely commits the edit.
            if(!editControl.ContainsFocus) {
                EndEdit(false);
            }
        }

        #endregion

        #region Message and event handling

        /// <summary>
        /// Intercepts native messages: some are consumed and the rest go on to the base procedure,
        /// unless forward is cleared.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
        protected override void WndProc(ref Message m) {
            bool forward = true;

            switch(m.Msg) {
                // Paints only the client area outside the rows' work area with the back color and
                // leaves the rows to custom drawing. The message is answered with zero and not
                // forwarded.
                case MessageID.WM_ERASEBKGND: {
                    forward = false;
                    // Updates the cached bounds so ClientRectangle reflects the current size
                    // before the region is built.
                    UpdateBounds();
                    Region r = new Region(WorkArea);
                    r.Complement(ClientRectangle);

                    Graphics g = Graphics.FromHdc(m.WParam);
                    g.IntersectClip(r);
                    if(!g.IsVisibleClipEmpty) {
                        Brush b = new SolidBrush(BackColor);
                        g.FillRegion(b, r);
                        b.Dispose();
                    }
                    g.Dispose();
                    r.Dispose();
                    m.Result = IntPtr.Zero;
                    break;
                }
                case MessageID.WM_NOTIFY:
                // Notifications come both directly from the header child and reflected from the
                // parent, so both forms get the same handling.
                case MessageID.WM_REFLECT + MessageID.WM_NOTIFY: {
                    NotifyMessageHeader hdr = (NotifyMessageHeader)m.GetLParam(typeof(NotifyMessageHeader));
                    switch(hdr.Code) {
                        case NativeMethods.NM_CUSTOMDRAW: {
                            forward = false;
                            // Drawing is fully answered by CustomDraw, which sets the result, so
                            // the base procedure must not overwrite it.
                            CustomDraw(ref m);
                            break;
                        }
                        case NativeMethods.HDN_DIVIDERDBLCLICKW: {
                            NotifyMessageListHeader lh = (NotifyMessageListHeader)m.GetLParam(typeof(NotifyMessageListHeader));
                            // Only a left-button divider double-click autosizes the column; the
                            // default header sizing is then suppressed.
                            if(lh.MouseButton == 0) { // iButton 0 is the left button
                                AutoSizeColumn(lh.Item);
                                forward = false;
                            }
                            break;
                        }
                        case NativeMethods.LVN_BEGINDRAG:
                        // Inserts, deletes and drags can shift row indices, so an open edit is
                        // cancelled rather than written to a different row.
                        case NativeMethods.LVN_DELETEALLITEMS:
                        case NativeMethods.LVN_DELETEITEM:
                        case NativeMethods.LVN_INSERTITEM: {
                            if(InEdit) EndEdit(true);
                            break;
                        }
                        case NativeMethods.LVN_ITEMCHANGING: {
                            // ignore notifications that do not change the state of an item
                            NotifyMessageListView info = (NotifyMessageListView)m.GetLParam(typeof(NotifyMessageListView));
                            // A notification that touches only the drop-highlight bit without
                            // changing the state leaves the edit open; any other pending change
                            // cancels it.
                            if(((info.ChangedMask & ListViewItemStates.LVIS_DROPHILITED) == ListViewItemStates.LVIS_DROPHILITED)
                               && info.OldState == info.NewState) {
                                break;
                            }
                            if(InEdit) EndEdit(true);
                            break;
                        }
                        case NativeMethods.LVN_ITEMCHANGED: {
                            NotifyMessageListView info = (NotifyMessageListView)m.GetLParam(typeof(NotifyMessageListView));
                            // A focus change on the row showing a tooltip re-shows the tooltip at
                            // its stored place; any other valid row is repainted so its
                            // custom-drawn state stays current.
                            if(info.Item == infoItem && (info.ChangedMask & ListViewItemStates.LVIS_FOCUSED) == ListViewItemStates.LVIS_FOCUSED) {
                                UpdateTooltip();
                            } else if(info.Item >= 0 && info.Item < Items.Count) {
                                ListViewItem item = Items[info.Item];
                                Invalidate(item.Bounds);
                            }
                            break;
                        }
                    }
                    break;
                }

                case MessageID.WM_HSCROLL:
                case MessageID.WM_VSCROLL: {
                    // Scrolling would move the cell out from under the editor, so the edit is
                    // committed first.
                    if(InEdit) EndEdit(false);
                    break;
                }

                case MessageID.WM_MOUSEWHEEL: {
                    // While editing, the wheel is swallowed so the list does not scroll away from
                    // the editor.
                    if(InEdit) {
                        forward = false;
                        m.Result = IntPtr.Zero;
                    }
                    break;
                }

                case MessageID.WM_THEMECHANGED: {
                    // Rebuilds the glyph bitmaps so they match the new visual style.
                    UpdateGlyphs();
                    break;
                }
            }
            if(forward) base.WndProc(ref m);
        }
        #endregion

        #region Sizing

        /// <summary>
        /// After the first call, every bounds change passes the new width to ScaleColumns; the very
        /// first bounds only set coreSizeSet.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
            base.SetBoundsCore(x, y, width, height, specified);
            if(coreSizeSet) {
                ScaleColumns(width);
            } else {
                coreSizeSet = true;
            }
        }
        #endregion

        #region Honour standard keyboard activation, navigation and manipulation

        /// <summary>
        /// Activation opens an editor on the focused row in the editable column; StartEdit ignores
        /// it when editing is off.
        /// </summary>
        protected override void OnItemActivate(EventArgs e) {
            if(FocusedItem != null) {
                StartEdit(FocusedItem.Index, editableColumn);
            }
            base.OnItemActivate(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            switch(e.KeyCode) {
                // Left collapses an expanded parent and marks the key handled. Otherwise it moves
                // focus to the previous row, or to the first row when nothing has focus.
                case Keys.Left: {
                    ListViewExGroupItem item = FocusedItem as ListViewExGroupItem;
                    if(item != null && item.HasChildren && item.Expanded) {
                        item.Collapse();
                        e.Handled = true;
                        break;
                    } else if(FocusedItem == null && Items.Count > 0) {
                        Items[0].Focused = true;
                        break;
                    } else if(FocusedItem != null && FocusedItem.Index > 0) {
                        Items[FocusedItem.Index - 1].Focused = true;
                        break;
                    }
                    break;
                }
                // Right expands a collapsed parent. Otherwise it moves focus to the next row, or
                // to the last row when nothing has focus.
                case Keys.Right: {
                    ListViewExGroupItem item = FocusedItem as ListViewExGroupItem;
                    if(item != null && item.HasChildren && !item.Expanded) {
                        item.Expand();
                        e.Handled = true;
                        break;
                    } else if(FocusedItem == null && Items.Count > 0) {
                        Items[Items.Count - 1].Focused = true;
                        break;
                    } else if(FocusedItem != null && FocusedItem.Index < Items.Count - 1) {
                        Items[FocusedItem.Index + 1].Focused = true;
                        break;
                    }
                    break;
                }
                case Keys.Delete: {
                    // Delete does nothing unless CanDelete is set.
                    Delete();
                    break;
                }
                // Numeric keypad minus, plus and multiply collapse, expand and recursively expand
                // the focused group row.
                case Keys.Subtract: {
                    ListViewExGroupItem item = FocusedItem as ListViewExGroupItem;
                    if(item != null) {
                        item.Collapse();
                        e.Handled = true;
                    }
                    break;
                }
                case Keys.Add: {
                    ListViewExGroupItem item = FocusedItem as ListViewExGroupItem;
                    if(item != null) {
                        item.Expand();
                        e.Handled = true;
                    }
                    break;
                }
                case Keys.Multiply: {
                    ListViewExGroupItem item = FocusedItem as ListViewExGroupItem;
                    if(item != null) {
                        item.ExpandAll();
                        e.Handled = true;
                    }
                    break;
                }
                case Keys.F2: {
                    // Plain F2 starts editing the focused row; F2 with any modifier is left to the
                    // base handling.
                    if(e.Modifiers == Keys.None && FocusedItem != null) {
                        StartEdit(FocusedItem.Index, editableColumn);
                        e.Handled = true;
                    }
                    break;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// These keys are claimed as input so they reach OnKeyDown instead of being used for dialog
        /// navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {
            bool inputOk = false;
            switch(keyData) {
                case Keys.Return:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.F2:
                case Keys.Subtract:
                case Keys.Add:
                case Keys.Multiply:
                    inputOk = true;
                    break;
            }
            return  inputOk || base.IsInputKey(keyData);
        }

        /// <summary>
        /// While editing, Escape cancels and Return commits; marking them handled keeps the form
        /// from acting on them, for example through its accept or cancel buttons.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            bool handled = false;
            if(InEdit) {
                if(keyData == Keys.Escape || keyData == Keys.Return) {
                    EndEdit(keyData == Keys.Escape);
                    handled = true;
                }

            }
            return handled || base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Row whose editable label received a left press; OnMouseUp starts the edit on it, and -1
        /// means none is pending.
        /// </summary>
        private int singleClickEditIndex = -1;

        protected override void OnMouseDown(MouseEventArgs e) {
            singleClickEditIndex = -1;
            if(e.Button == MouseButtons.Left) {
                ListViewItem itemUnderPointer = GetItemAt(e.X, e.Y);
                if(itemUnderPointer is ListViewExGroupItem) {
                    // A press on the expand glyph, or a double-click anywhere on a group row,
                    // toggles expansion and never arms single-click editing.
                    if(((ListViewExGroupItem)itemUnderPointer).GlyphBounds.Contains(e.X, e.Y) || e.Clicks > 1) {
                        ((ListViewExGroupItem)itemUnderPointer).Expanded = !((ListViewExGroupItem)itemUnderPointer).Expanded;
                    } else if(editableColumn > -1) {
                        // Single-click editing is armed only when the press falls inside the label
                        // of the editable column of a group row.
                        Rectangle r = GetSubItemRect(itemUnderPointer.Index, editableColumn, ListViewExItemBoundsPortion.Label);
                        if(r.Width > 0 && r.Height > 0) {
                            if(r.Contains(e.Location)) {
                                singleClickEditIndex = itemUnderPointer.Index;
                            }
                        }
                    }
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            // The edit starts on release, so a press that turns into a drag or double-click on
            // another row does not edit.
            if(e.Button == MouseButtons.Left && singleClickEditIndex > -1 && EditableColumn > -1) {
                StartEdit(singleClickEditIndex, editableColumn);
            }
            singleClickEditIndex = -1;
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e) {
            ChangeInfoTip(-1, -1);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(EventArgs e) {
            // Entering with the left button up clears any pending click edit from a press that was
            // released outside the control.
            if((Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left) {
                singleClickEditIndex = -1;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            // Both mouse movement and wheel scrolling re-evaluate which cell, if any, needs a
            // tooltip.
            UpdateInfoTip(e.X, e.Y);
            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            UpdateInfoTip(e.X, e.Y);
            base.OnMouseWheel(e);
        }

        #endregion

        #region Glyph and image cache

        /// <summary>
        /// Draws a 16x16 expand glyph: the theme's tree-view glyph when both the opened and closed
        /// parts are defined, otherwise image 0 (opened) or 1 (closed) from standardGlyphs,
        /// centred. Example: a 9x9 fallback image is drawn at (3, 3).
        /// </summary>
        private Bitmap GetGlyphBitmap(GlyphState state) {
            Bitmap glyph = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(glyph);
            if(VisualStyleRenderer.IsSupported && VisualStyleRenderer.IsElementDefined(VisualStyleElement.TreeView.Glyph.Opened) && VisualStyleRenderer.IsElementDefined(VisualStyleElement.TreeView.Glyph.Closed)) {
                VisualStyleRenderer r = null;
                switch(state) {
                    case GlyphState.Opened: r = new VisualStyleRenderer(VisualStyleElement.TreeView.Glyph.Opened); break;
                    case GlyphState.Closed: r = new VisualStyleRenderer(VisualStyleElement.TreeView.Glyph.Closed); break;
                    // Only the themed path rejects unknown states; the fallback path uses the
                    // closed image for any state other than Opened.
                    default: throw new ArgumentException("Unknown glyph state", "state");
                }
                Rectangle area = new Rectangle(0, 0, 16, 16);
                r.DrawBackground(g, area);
            } else {
                Image img = standardGlyphs.Images[state == GlyphState.Opened ? 0 : 1];
                g.DrawImageUnscaled(img, (16 - img.Size.Width) / 2, (16 - img.Size.Height) / 2);
            }

            return glyph;
        }

        /// <summary>
        /// Keeps a fixed order in the glyph list, index 0 opened and index 1 closed, reusing the
        /// existing list when there is one.
        /// </summary>
        private void UpdateGlyphs() {
            if(glyphs == null) {
                glyphs = new ImageList();
            } else {
                glyphs.Images.Clear();
            }
            glyphs.Images.Add(GetGlyphBitmap(GlyphState.Opened));
            glyphs.Images.Add(GetGlyphBitmap(GlyphState.Closed));
        }
        #endregion

        #region Custom drawing

        /// <summary>
        /// Handles NM_CUSTOMDRAW by reading the native custom-draw structure in place, so group
        /// items can both read and write it. Each stage's return code asks the control for the
        /// next, finer stage.
        /// </summary>
        private unsafe void CustomDraw(ref Message m) {
            NotifyMessageListViewCustomDraw* cd = (NotifyMessageListViewCustomDraw*)m.LParam.ToPointer();

            switch(cd->NotifyMessage.DrawStage) {
                case CustomDrawDrawStages.CDDS_PREPAINT: {
                    m.Result = (IntPtr)(CustomDrawReturnValues.CDRF_NOTIFYITEMDRAW | CustomDrawReturnValues.CDRF_NOTIFYSUBITEMDRAW);
                    break;
                }
                case CustomDrawDrawStages.CDDS_ITEMPREPAINT: {
                    m.Result = (IntPtr)(CustomDrawReturnValues.CDRF_NOTIFYSUBITEMDRAW);
                    break;
                }
                // The sub-item stage is skipped while columns are being rescaled. Group rows draw
                // themselves and return their own code, and other rows get default drawing.
                // ItemSpec is the row index.
                case CustomDrawDrawStages.CDDS_ITEMPREPAINT | CustomDrawDrawStages.CDDS_SUBITEM: {
                    if(resizingColumns) {
                        m.Result = (IntPtr)CustomDrawReturnValues.CDRF_SKIPPOSTPAINT;
                        break;
                    }
                    ListViewExGroupItem item = Items[(int)cd->NotifyMessage.ItemSpec] as ListViewExGroupItem;
                    if(item != null) {
                        m.Result = item.Draw(cd, ShowFocusCues);

                    } else {
                        m.Result = (IntPtr)CustomDrawReturnValues.CDRF_DODEFAULT;
                    }
                    break;
                }
                default: {
                    m.Result = (IntPtr)CustomDrawReturnValues.CDRF_DODEFAULT;
                    break;
                }
            }
        }
        #endregion

        #region Copy implementation

        /// <summary>
        /// Copies every row in Items together with a header row.
        /// </summary>
        public void CopyList(CopyMethod method) {
            CopyCollectionToClipboard(method, Items);
        }
        
        /// <summary>
        /// Out-of-range indices throw before anything touches the clipboard.
        /// </summary>
        public void CopyItem(int index, CopyMethod method) {
            if(index < 0) {
                throw new ArgumentOutOfRangeException("index", index, "index must be zero-based");
            }
            if(index >= Items.Count) {
                throw new ArgumentException("index must be valid", "index");
            }
            CopyItem(Items[index], method);
        }

        public void CopyItem(ListViewItem item, CopyMethod method) {
            CopyItemToClipboard(method, item);
        }

        /// <summary>
        /// Builds CSV, tab-separated text and symbolic-link data side by side, then places them on
        /// the clipboard together. A header row comes first when headers are shown, and a blank
        /// line follows the rows.
        /// </summary>
        private void CopyCollectionToClipboard(CopyMethod method, IList list) {
            ClipboardData data = new ClipboardData();

            if(HeaderStyle != ColumnHeaderStyle.None) {
                string csvText;

                foreach(ColumnHeader header in Columns) {
                    // Example: the header He said "hi" becomes "He said ""hi""" in the CSV text.
                    csvText = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", (header.Text ?? string.Empty).Replace("\"", "\"\""));
                    
                    data.Csv.Append(csvText);
                    data.Text.Append(header.Text);
                    data.SymbolicLink.AppendCellData(header.Text);

                    // The last column ends the row; every other column is followed by a separator
                    // in each format.
                    if(header.Index == Columns.Count - 1) {
                        data.Csv.Append("\r\n");
                        data.Text.Append("\r\n");
                        data.SymbolicLink.AdvanceRow();
                    } else {
                        data.Csv.Append(",");
                        data.Text.Append("\t");
                        data.SymbolicLink.AdvanceColumn();
                    }
                }
            }

            foreach(ListViewItem item in list) {
                // optimize is true here, so expanded groups contribute only their own row and
                // their children are not appended.
                CopyItemToClipboardData(method, item, data, true);
            }

            data.Csv.Append("\r\n");
            data.Text.Append("\r\n");

            data.SetDataToClipboard();
        }

        /// <summary>
        /// A single copied item always includes its children under CopyMethod.Full, because
        /// optimize is false.
        /// </summary>
        private void CopyItemToClipboard(CopyMethod method, ListViewItem item) {
            ClipboardData data = new ClipboardData();

            CopyItemToClipboardData(method, item, data, false);

            data.SetDataToClipboard();
        }

        /// <summary>
        /// Appends one row to all three formats, then recurses into children when the method is
        /// Full. The plain text is indented two spaces per level plus one, so a root row gets two
        /// spaces and a level-1 child four.
        /// </summary>
        private void CopyItemToClipboardData(CopyMethod method, ListViewItem item, ClipboardData data, bool optimize) {
            ListViewExGroupItem groupItem = item as ListViewExGroupItem;
            int level = 1;
            if(groupItem != null) level = groupItem.Level + 1;
            // Post-decrement: a level value of 2 runs the loop twice.
            while(level --> 0) {
                data.Text.Append("  ");
            }
 
            bool delim = true;
            foreach(ListViewItem.ListViewSubItem subItem in item.SubItems) {
                if(delim) {
                    delim = false;
                } else {
                    data.Csv.Append(",");
                    data.Text.Append("\t");
                    data.SymbolicLink.AdvanceColumn();
                }
                data.Text.Append(subItem.Text);
                StringBuilder text = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "\"{0}\"", subItem.Text.Replace("\"", "\"\"")));
                // CRLF line breaks inside a cell become bare LF so they do not read as row ends in
                // the CSV.
                text.Replace("\r\n", "\n");
                data.Csv.Append(text.ToString());
                data.SymbolicLink.AppendCellData(subItem.Text);
            }

            data.Csv.Append("\r\n");
            data.Text.Append("\r\n");
            data.SymbolicLink.AdvanceRow();

            if(method == CopyMethod.Full && groupItem != null && groupItem.HasChildren) {
                // Children are added when not optimizing or when the group is collapsed.
                if(!optimize || !groupItem.Expanded) {
                    foreach(ListViewItem child in groupItem.Children) {
                        CopyItemToClipboardData(method, child, data, optimize);
                    }
                }
            }
        }
        #endregion

        #region Tooltips

        /// <summary>
        /// Finds the cell under the pointer that may need a tooltip. Only group rows count: their
        /// column-0 label is tested directly, and other columns are found with LVM_SUBITEMHITTEST.
        /// Sub-item 0 from the hit test is ignored, so column 0 counts only over its label.
        /// </summary>
        private unsafe void UpdateInfoTip(int x, int y) {
            int item = -1;
            int subItem = -1;

            ListViewExGroupItem hit = GetItemAt(x, y) as ListViewExGroupItem;
            if(hit != null) {
                if(hit.LabelBounds.Contains(x, y)) {
                    item = hit.Index;
                    subItem = 0;
                } else {
                    ListViewHitTestInfo info = default(ListViewHitTestInfo);
                    info.Point = new Win32Point(x, y);
                    ListViewHitTestInfo* pInfo = &info;

                    Message msg = Message.Create(Handle, ListViewMessages.LVM_SUBITEMHITTEST, IntPtr.Zero, new IntPtr(pInfo));
                    base.WndProc(ref msg);

                    if((info.Flags & (ListViewHitTestFlags.LVHT_ONITEM | ListViewHitTestFlags.LVHT_ONITEMICON | ListViewHitTestFlags.LVHT_ONITEMLABEL)) > 0 && info.SubItem != 0) {
                        item = info.Item;
                        subItem = info.SubItem;
                    }
                }
            }
            ChangeInfoTip(item, subItem);
        }

        /// <summary>
        /// Acts only when the pointed cell changes: the old tip is hidden, and a new one is shown
        /// at the label's client location only if TooltipSubItem reports truncated text. Passing
        /// -1, -1 just hides the tip.
        /// </summary>
        private void ChangeInfoTip(int item, int subItem) {
            if(item != infoItem || subItem != infoSubItem) {
                tooltips.Hide(this);
                infoItem = -1;
                infoSubItem = -1;

                if(TooltipSubItem(item, subItem)) {
                    Rectangle r = GetSubItemRect(item, subItem, ListViewExItemBoundsPortion.Label);
                    PointToScreen(r.Location);
                    currentToolTipLocation = r.Location;
                    tooltips.Show(Items[item].SubItems[subItem].Text, this, r.Location);

                    infoItem = item;
                    infoSubItem = subItem;
                }
            }
        }

        /// <summary>
        /// Re-shows the current tip text after a focus change redraws the row, after checking that
        /// the stored cell still exists.
        /// </summary>
        private void UpdateTooltip() {
            if(infoSubItem >= 0 && infoItem >= 0 && infoItem < Items.Count && infoSubItem < Items[infoItem].SubItems.Count) {
                tooltips.Show(Items[infoItem].SubItems[infoSubItem].Text, this, currentToolTipLocation);
            }
        }

        /// <summary>
        /// Reports whether a cell's text is not fully visible: either it is larger than the label
        /// bounds, or the label is partly scrolled out of the client area and the text crosses the
        /// visible edge.
        /// </summary>
        private bool TooltipSubItem(int item, int subItem) {
            bool needed = false;
            if(item >= 0 && subItem >= 0 && item < Items.Count && subItem < Items[item].SubItems.Count) {
                Rectangle itemBounds = GetSubItemRect(item, subItem, ListViewExItemBoundsPortion.Label);
                Graphics g = CreateGraphics();
                Size textSize = MeasureText(g, Items[item], subItem);
                g.Dispose();

                Rectangle visibleBounds = Rectangle.Intersect(itemBounds, ClientRectangle);

                bool truncatedV = itemBounds.Width < textSize.Width || itemBounds.Height < textSize.Height;
                bool truncatedH = false;
                if(visibleBounds.Width > 0 && visibleBounds.Height > 0 && visibleBounds != itemBounds) {
                    int right = itemBounds.Left + textSize.Width;
                    // Example: a label starting at 350 with 80 pixels of text and the visible part
                    // ending at 400 reaches 430, so the text is cut off.
                    if(right > visibleBounds.Right || (itemBounds.Left < ClientRectangle.Left && right > visibleBounds.Left)) truncatedH = true;
                }
                needed = truncatedV || truncatedH;

            }
            return needed;
        }

        #endregion

        #region Column scaling

        /// <summary>
        /// Keeps each column's share of the control width. The exact fractional width is stored in
        /// the column's Tag and reused when it still rounds to the current width, so repeated
        /// resizes do not drift through rounding. Zero-width columns stay hidden.
        /// </summary>
        private void ScaleColumns(int width) {
            bool layoutChange = false;
            if(!resizingColumns && !initializing && previousBoundsWidth != width && width > minimumWidthForResize) {
                if(previousBoundsWidth != 0) {
                    resizingColumns = true;
                    foreach(ColumnHeader column in Columns) {
                        if(column.Width != 0) {
                            double original = Convert.ToDouble(column.Width);
                            if(column.Tag != null) {
                                // Tag must hold a double when it is non-null; any other tag type
                                // makes this cast throw.
                                double tag = (double)column.Tag;
                                if(Convert.ToInt32(tag) == column.Width) {
                                    original = tag;
                                }
                            }
                            double p = Convert.ToDouble(previousBoundsWidth) / original;
                            // Example: 300 to 400 pixels with a 100-pixel column: the Tag holds
                            // 33.33 from an earlier 100-pixel pass, and since it rounds to 33 it
                            // is used, p = 9, and the new width is 44.44, rounded to 44.
                            double n = Convert.ToDouble(width) / p;
                            // The Tag is not written at design time, so it is not changed in the
                            // designer.
                            if(!DesignMode) column.Tag = n;
                            int newWidth = Convert.ToInt32(n);
                            if(newWidth != column.Width) {
                                column.Width = newWidth;
                                layoutChange = true;
                            }
                        }
                    }
                    resizingColumns = false;
                    if(layoutChange) Invalidate();
                }
                // Recorded even on the first pass, which is the only thing that pass does.
                previousBoundsWidth = width;
            }
        }

        #endregion

        #region ISearchable implementation

        /// <summary>
        /// Cancels any edit, then searches from the focused row, which must be null or a group item
        /// for the cast. A match is scrolled into view, focused and selected; a miss removes focus.
        /// Returns whether a match was found.
        /// </summary>
        public bool Search(string searchText, bool caseSensitive, FindMode direction) {
            EndEdit(true);
            SearchState outerSearchState = SearchState.WaitingToStart;
            ListViewItem item = ListViewExGroupItem.AdvanceFind(true, Items, (ListViewExGroupItem)FocusedItem, ref outerSearchState, searchText, caseSensitive, direction);
            if(item != null) {
                item.EnsureVisible();
                item.Focused = true;
                item.Selected = true;
            } else {
                if(FocusedItem != null) FocusedItem.Focused = false;
            }
            return !(item == null);
        }
        #endregion

        #region ISupportEdit implementation

        public bool CanSearch {
            // Searching is offered only when there are rows and no edit is open.
            get { return Items.Count > 0 && !InEdit; }
        }

        public virtual bool CanUndo {
            get { return false; }
        }

        public virtual void Undo() {
            throw new NotSupportedException("The ListViewEx type does not directly support list modification.");
        }

        public virtual bool CanCopy {
            get { return Items.Count > 0 && Columns.Count > 0; }
        }

        public virtual void Copy() {
            // Copy writes the whole list, with children of collapsed groups, and does nothing when
            // there are no rows or columns.
            if(CanCopy) CopyList(CopyMethod.Full);
        }

        /// <summary>
        /// Off by default; it gates both the Delete key and the Cut command.
        /// </summary>
        public virtual bool CanDelete { get; set; }
        public virtual void Delete() {
            if(CanDelete) {
                if(FocusedItem == null) return;
                // The text is saved before removal because the row is gone by the time
                // AfterItemDelete is raised.
                string focusedText = FocusedItem.Text;
                ListViewExEditEventArgs e = new ListViewExEditEventArgs(FocusedItem.Index, -1, FocusedItem.Text);
                OnBeforeItemDelete(e);
                if(e.Cancel) return;
                Items.Remove(FocusedItem);
                OnAfterItemDelete(new ListViewExEditEventArgs(-1, -1, focusedText));
            }
        }

        public virtual bool CanPaste {
            get { return false; }
        }

        public virtual void Paste() {
            throw new NotSupportedException("The ListViewEx type does not directly support the addition of items from the clipboard.");
        }

        public virtual bool CanCut {
            get { return CanDelete && CanCopy; }
        }

        /// <summary>
        /// Copies the whole list, but then deletes only the focused row; each step checks its own
        /// Can property.
        /// </summary>
        public virtual void Cut() {
            Copy();
            Delete();
        }

        public virtual bool CanSelectAll {
            get { return false; }
        }

        public virtual void SelectAll() {
            throw new NotSupportedException("The ListViewEx type does not support multiple selection.");
        }
        #endregion

        #region ISupportInitialize implementation

        /// <summary>
        /// Between BeginInit and EndInit, bounds changes neither scale columns nor update the
        /// recorded width.
        /// </summary>
        public void BeginInit() {
            initializing = true;
        }

        public void EndInit() {
            initializing = false;
        }
        #endregion
    }
}
