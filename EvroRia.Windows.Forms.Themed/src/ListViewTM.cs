/*
 * Implements a themed list view whose data is a tree: plain items hold sub-item texts, and groups
 * are items that also hold child items. Changes travel upward by events: any change to an item's
 * sub-item collection becomes the item's ItemChanged, a sub-item value change becomes
 * ItemValueChanged carrying that sub-item, and a group re-raises its children's events as its own.
 * The UserControl hosts an inner drawing control and two scrollbars, forwards Columns, Items and
 * SelectedItem to that inner control, and keeps the scrollbars' ranges and the layout in step
 * through the inner control's ScrollbarChanged event. It also provides text search, an edit
 * interface where only copy can work, and a repaint on every global theme change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms.Themed
{
    /// <summary>
    /// Carries the item whose sub-item value changed, plus that sub-item; when a group relays these
    /// args, Item still names the child item, not the group.
    /// </summary>
    public class ItemValueChangedEventArgs: EventArgs
    {
        private CustomListViewItem item;
        private CustomListViewSubItem subItem;

        public CustomListViewItem Item
        {
            get { return item; }
        }

        public CustomListViewSubItem SubItem
        {
            get { return subItem; }
        }

        public ItemValueChangedEventArgs(CustomListViewItem item, CustomListViewSubItem subItem)
        {
            this.item = item;
            this.subItem = subItem;
        }
    }

    /// <summary>
    /// A row whose texts live in SubItems; the setters of Parent, Selected and Tag raise
    /// ItemChanged even when the new value equals the old one.
    /// </summary>
    [TypeConverter(typeof(CustomListViewItemTypeConverter))]
    public class CustomListViewItem
    {
        /// <summary>
        /// Remove() delegates to this container; while it is null the item counts as detached and
        /// Remove() does nothing.
        /// </summary>
        private ICustomListViewItemParent parent;
        private bool selected;
        private object tag;
        [Browsable(false)]
        internal ICustomListViewItemParent Parent
        {
            get { return parent; }
            set { parent = value; OnItemChanged(); }
        }

        [Browsable(false)]
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnItemChanged(); }
        }

        /// <summary>
        /// Chains with an empty array, so the item starts with no sub-items.
        /// </summary>
        public CustomListViewItem()
            : this(new string[0])
        {
        }

        public CustomListViewItem(string text)
            : this(new string[] { text })
        {
        }
        /// <summary>
        /// The field initializer runs before any constructor body, so the collection already exists
        /// when the array constructor fills it.
        /// </summary>
        CustomListViewSubItemCollection subItems = new CustomListViewSubItemCollection();
        /// <summary>
        /// The parameter shadows the field, hence this.subItems below; a null or empty array leaves
        /// the collection empty, and because handlers are attached only after the initial texts are
        /// added, filling it raises no ItemChanged.
        /// </summary>
        public CustomListViewItem(string[] subItems)
        {
            if (subItems != null)
                if (subItems.Length > 0)
                    foreach (string subItemText in subItems)
                        this.subItems.Add(subItemText);

            this.subItems.ItemChanged += new EventHandler(OnSubItemsChanged);
            this.subItems.ItemInserted += new EventHandler(OnSubItemsChanged);
            this.subItems.ItemRemoved += new EventHandler(OnSubItemsChanged);
            this.subItems.ItemsCleared += new EventHandler(OnSubItemsChanged);

            this.subItems.ItemValueChanged += new EventHandler<SubItemValueChangedEventArgs>(OnSubItemValueChanged);
        }

        /// <summary>
        /// Inserts, removes, clears and item changes in the sub-item collection are all folded into
        /// the single ItemChanged event.
        /// </summary>
        void OnSubItemsChanged(object sender, EventArgs e)
        {
            OnItemChanged();
        }

        /// <summary>
        /// Re-raises the value change with this item attached so listeners know which row the
        /// sub-item belongs to.
        /// </summary>
        void OnSubItemValueChanged(object sender, SubItemValueChangedEventArgs e)
        {
            OnItemValueChanged(e.SubItem);
        }

        [Localizable(true)]
        public CustomListViewSubItemCollection SubItems
        {
            get { return subItems; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public object Tag
        {
            get { return tag; }
            set { tag = value; OnItemChanged(); }
        }

        public void Remove()
        {
            if (Parent!=null)
            {
                Parent.Remove(this);
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void OnItemChanged()
        {
            if (ItemChanged != null)
                ItemChanged(this, new EventArgs());
        }

        void OnItemValueChanged(CustomListViewSubItem subItem)
        {
            if (ItemValueChanged != null)
                ItemValueChanged(this, new ItemValueChangedEventArgs(this, subItem));
        }

        /// <summary>
        /// Lets a derived group forward a child's args unchanged instead of wrapping them again.
        /// </summary>
        protected void OnItemValueChanged(ItemValueChangedEventArgs e)
        {
            if (ItemValueChanged != null)
                ItemValueChanged(this, e);
        }

        #region Events

        public event EventHandler ItemChanged;
        public event EventHandler<ItemValueChangedEventArgs> ItemValueChanged;

        #endregion
    }

    /// <summary>
    /// A group is itself an item, so its own sub-items give its text, and it passes itself to its
    /// child collection as the parent through ICustomListViewItemParent.
    /// </summary>
    [TypeConverter(typeof(CustomListViewGroupTypeConverter))]
    public class CustomListViewGroup : CustomListViewItem, ICustomListViewItemParent
    {
        private CustomListViewItemCollection items;

        public CustomListViewItemCollection Items
        {
            get { return items; }
        }

        public bool Expanded
        {
            get { return expanded; }
            set { expanded = value; OnItemChanged(); }
        }

        public bool Highlight
        {
            get { return highlight; }
            set { highlight = value; OnItemChanged(); }
        }

        public bool HasChildren
        {
            get { return items.Count > 0; }
        }

        /// <summary>
        /// Chains through the array constructor with an empty array.
        /// </summary>
        public CustomListViewGroup()
            : this(new CustomListViewItem[0])
        {
            items = new CustomListViewItemCollection(this);

            items.ItemChanged += new EventHandler(OnChildItemChanged);
            items.ItemInserted += new EventHandler(OnChildItemChanged);
            items.ItemRemoved += new EventHandler(OnChildItemChanged);
            items.ItemsCleared += new EventHandler(OnChildItemChanged);

            items.ItemValueChanged += new EventHandler<ItemValueChangedEventArgs>(OnChildItemValueChanged);
        }

        /// <summary>
        /// base(text) makes the text the group's first sub-item.
        /// </summary>
        public CustomListViewGroup(string text)
            : this(text, new CustomListViewItem[0])
        {
        }

        /// <summary>
        /// New groups start expanded and highlighted.
        /// </summary>
        bool expanded = true;
        bool highlight = true;
        /// <summary>
        /// Children are added before the handlers are attached, so the initial AddRange raises no
        /// ItemChanged on the group.
        /// </summary>
        public CustomListViewGroup(string text, CustomListViewItem[] children)
            : base(text)
        {
            items = new CustomListViewItemCollection(this);

            if (children != null)
                if (children.Length > 0)
                    items.AddRange(children);

            items.ItemChanged += new EventHandler(OnChildItemChanged);
            items.ItemInserted += new EventHandler(OnChildItemChanged);
            items.ItemRemoved += new EventHandler(OnChildItemChanged);
            items.ItemsCleared += new EventHandler(OnChildItemChanged);

            items.ItemValueChanged += new EventHandler<ItemValueChangedEventArgs>(OnChildItemValueChanged);
        }

        /// <summary>
        /// Implicitly calls the parameterless base constructor, so a group built this way has no
        /// sub-items of its own.
        /// </summary>
        public CustomListViewGroup(CustomListViewItem[] children)
        {
            items = new CustomListViewItemCollection(this);

            if (children != null)
                if (children.Length > 0)
                    items.AddRange(children);

            items.ItemChanged += new EventHandler(OnChildItemChanged);
            items.ItemInserted += new EventHandler(OnChildItemChanged);
            items.ItemRemoved += new EventHandler(OnChildItemChanged);
            items.ItemsCleared += new EventHandler(OnChildItemChanged);

            items.ItemValueChanged += new EventHandler<ItemValueChangedEventArgs>(OnChildItemValueChanged);
        }

        void OnChildItemChanged(object sender, EventArgs e)
        {
            OnItemChanged();
        }

        /// <summary>
        /// Passes e through unchanged, so the sender is this group while e.Item is the child that
        /// changed.
        /// </summary>
        void OnChildItemValueChanged(object sender, ItemValueChangedEventArgs e)
        {
            OnItemValueChanged(e);
        }

        /// <summary>
        /// ItemChanged is raised explicitly after the collection call, in addition to anything the
        /// collection's own events relay.
        /// </summary>
        public void Add(CustomListViewItem item)
        {
            items.Add(item);
            OnItemChanged();
        }

        public void Remove(CustomListViewItem item)
        {
            items.Remove(item);
            OnItemChanged();
        }

        public void RemoveAll()
        {
            items.Clear();
            OnItemChanged();
        }
    }
    /// <summary>
    /// Layout wrapper around the inner control: it owns the scrollbars, their placement and the
    /// themed background, and delegates item storage, drawing and selection to the inner control.
    /// </summary>
    public class CustomListView : UserControl, ISearchable , ISupportEdit
    {
        private System.ComponentModel.IContainer components;
        private CustomListViewInnerControl innerControl;
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.HScrollBar hScrollBar1;

        /// <summary>
        /// Read on each paint, so the background always follows the global provider's current
        /// theme.
        /// </summary>
        private static ThemeDefinition ActiveTheme
        {
            get { return ThemeProvider.GlobalInstance.ActiveTheme;}
        }

        #region Collections

        [Category("Behavior")]
        [Localizable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CustomListViewHeaderCollection Columns
        {
            get { return innerControl.Columns; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Localizable(true)]
        [Category("Behavior")]
        public CustomListViewItemCollection Items
        {
            get { return innerControl.Items; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public CustomListViewItem SelectedItem
        {
            get
            {
                return innerControl.SelectedItem;
            }
            set
            {
                innerControl.SelectedItem = value;
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Flattens groups into a list by inserting each group's children right after it; since the
        /// loop keeps running over inserted entries, nested groups expand too. For example,
        /// [G1(a,b), c] becomes [G1,a,b,c], and Previous reverses it to [c,b,a,G1]. Groups are
        /// candidates through their own sub-items. The scan starts after the selected item and does
        /// not wrap around.
        /// </summary>
        public bool Search(string searchText, bool caseSensitive, Interfaces.FindMode direction)
        {
            List<CustomListViewItem> allItems = new List<CustomListViewItem>(Items);
            for (int i = 0; i < allItems.Count; i++)
            {
                CustomListViewItem item = allItems[i];
                CustomListViewGroup group = item as CustomListViewGroup;
                if (group != null)
                {
                    int j = i + 1;
                    foreach (CustomListViewItem child in group.Items)
                    {
                        allItems.Insert(j, child);
                        j++;
                    }
                }
            }

            if (direction==Interfaces.FindMode.Previous)
                allItems.Reverse();

            int startIndex = 0;

            // IndexOf returns -1 for an item not in the flattened list, so the start falls back to
            // 0.
            if (SelectedItem != null)
            {
                startIndex = allItems.IndexOf(SelectedItem) + 1;
            }

            int loc;

            for (loc = startIndex; loc < allItems.Count; loc++)
            {
                if (ItemContainsText(allItems[loc], searchText, caseSensitive))
                {
                    SelectedItem = allItems[loc];
                    innerControl.EnsureVisible(SelectedItem);
                    return true;
                }
            }

            // Clearing the selection on failure makes the next call start again at the first
            // entry, the last one for Previous.
            SelectedItem = null;
            return false;
        }

        [Browsable(false)]
        public bool CanSearch
        {
            get { return Items.Count > 0; }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Matches when any sub-item contains the text, using the current culture with or without
        /// case; an item with no sub-items never matches, and an empty search text matches any item
        /// that has at least one sub-item.
        /// </summary>
        public static bool ItemContainsText(CustomListViewItem item, string text, bool caseSensitive)
        {
            foreach (CustomListViewSubItem subItem in item.SubItems)
            {
                // A null Text is treated as an empty string so IndexOf can run.
                string itemText = subItem.Text == null ? string.Empty : subItem.Text.ToString();

                if (itemText.IndexOf(text, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        #endregion

        #region ISupportEdit Members

        /// <summary>
        /// Of the edit operations only Copy can work: every other Can* returns false and its action
        /// throws NotSupportedException, so callers must check Can* first.
        /// </summary>
        [Browsable(false)]
        public bool CanUndo
        {
            get { return false; }
        }

        public void Undo()
        {
            throw new NotSupportedException();
        }

        [Browsable(false)]
        public bool CanCopy
        {
            get { return innerControl.CanCopy; }
        }

        /// <summary>
        /// Does nothing when the inner control reports it cannot copy.
        /// </summary>
        public void Copy()
        {
            if (CanCopy)
                innerControl.Copy();
        }

        [Browsable(false)]
        public bool CanDelete
        {
            get { return false; }
        }

        public void Delete()
        {
            throw new NotSupportedException();
        }

        [Browsable(false)]
        public bool CanCut
        {
            get { return false; }
        }

        public void Cut()
        {
            throw new NotSupportedException();
        }

        [Browsable(false)]
        public bool CanPaste
        {
            get { return false; }
        }

        public void Paste()
        {
            throw new NotSupportedException();
        }

        [Browsable(false)]
        public bool CanSelectAll
        {
            get { return false; }
        }

        public void SelectAll()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// InitializeComponent must run before the subscriptions because it creates the inner
        /// control and scrollbars; UpdateScrollbars runs before the ValueChanged handlers are
        /// attached, so setting the initial values does not echo back into the inner control.
        /// </summary>
        public CustomListView()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            InitializeComponent();

            innerControl.ScrollbarChanged += new EventHandler(innerControl_ScrollbarChanged);
            UpdateScrollbars();

            hScrollBar1.ValueChanged += new EventHandler(hScrollBar1_ValueChanged);
            vScrollBar1.ValueChanged += new EventHandler(vScrollBar1_ValueChanged);

            ThemeProvider.GlobalInstance.ThemeChanged += ThemeChanged;
        }

        /// <summary>
        /// Layout is recomputed on load and on every resize, because the inner control's size
        /// depends on the client area.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            UpdateScrollbarsPositions();
            base.OnLoad(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            UpdateScrollbarsPositions();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Skips painting while the client area is empty, for example when minimized; otherwise it
        /// fills the themed background before the base class raises Paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return;

            Graphics g = e.Graphics;
            using (Brush brush = new SolidBrush(ActiveTheme.BackgroundColor))
            {
                g.FillRectangle(brush, ClientRectangle);
            }


            base.OnPaint(e);

        }

        private void ThemeChanged(object sender, EventArgs e)
        {
            UpdateTheme();
        }

        private void UpdateTheme()
        {
            Invalidate();
        }

        /// <summary>
        /// Scrollbar to inner control; the reverse direction goes through ScrollbarChanged and
        /// UpdateScrollbars.
        /// </summary>
        void vScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            innerControl.VerticalScrollIndex = vScrollBar1.Value;
        }

        void hScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            innerControl.HorizontalScrollIndex = hScrollBar1.Value;
        }

        void innerControl_ScrollbarChanged(object sender, EventArgs e)
        {
            UpdateScrollbars();
        }

        /// <summary>
        /// With Minimum 0 and Maximum length-1 there are length positions, and LargeChange is the
        /// visible range; for length 100 and range 20 the user can reach Value 80 at most. Setting
        /// Value here raises ValueChanged, which writes the same index back to the inner control.
        /// </summary>
        void UpdateScrollbars()
        {
            hScrollBar1.SuspendLayout();
            hScrollBar1.Visible = innerControl.HorizontalScrollbarRequired;
            if (innerControl.HorizontalScrollbarRequired)
            {
                hScrollBar1.Minimum = 0;
                hScrollBar1.Maximum = innerControl.HorizontalScrollLength - 1;
                hScrollBar1.Value = innerControl.HorizontalScrollIndex;
                hScrollBar1.LargeChange = innerControl.HorizontalScrollRange;
            }
            hScrollBar1.ResumeLayout();

            vScrollBar1.SuspendLayout();
            vScrollBar1.Visible = innerControl.VerticalScrollbarRequired;
            if (innerControl.VerticalScrollbarRequired)
            {
                vScrollBar1.Minimum = 0;
                vScrollBar1.Maximum = innerControl.VerticalScrollLength - 1;
                vScrollBar1.Value = innerControl.VerticalScrollIndex;
                vScrollBar1.LargeChange = innerControl.VerticalScrollRange;
            }
            vScrollBar1.ResumeLayout();

            UpdateScrollbarsPositions();
        }

        /// <summary>
        /// The inner control shrinks by each required scrollbar's thickness. For a 300x200 client
        /// area with 17-pixel bars and both bars required, the inner control is 283x183, the
        /// vertical bar sits at x=283 with height 183, and the horizontal bar at y=183 with width
        /// 283, leaving the corner empty. The bars are positioned whether or not they are visible.
        /// </summary>
        void UpdateScrollbarsPositions()
        {
            SuspendLayout();
            innerControl.SuspendLayout();
            vScrollBar1.SuspendLayout();
            hScrollBar1.SuspendLayout();

            //horz scrollbar
            if (innerControl.HorizontalScrollbarRequired)
            {
                innerControl.Height = ClientRectangle.Height - hScrollBar1.Height;
            }
            else
            {
                innerControl.Height = ClientRectangle.Height;
            }

            //vert scrollbar
            if (innerControl.VerticalScrollbarRequired)
            {
                innerControl.Width = ClientRectangle.Width - vScrollBar1.Width;
            }
            else
            {
                innerControl.Width = ClientRectangle.Width;
            }

            vScrollBar1.Height = innerControl.Height;
            vScrollBar1.Location = new Point(ClientRectangle.Right - vScrollBar1.Width, 0);

            hScrollBar1.Width = innerControl.Width;
            hScrollBar1.Location = new Point(0, ClientRectangle.Bottom - hScrollBar1.Height);

            ResumeLayout();
            innerControl.ResumeLayout();
            vScrollBar1.ResumeLayout();
            hScrollBar1.ResumeLayout();
        }

        /// <summary>
        /// Unsubscribing matters because the global provider would otherwise keep a reference to
        /// this control and keep calling ThemeChanged after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                ThemeProvider.GlobalInstance.ThemeChanged -= ThemeChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes and positions come from the resource file through ApplyResources;
        /// UpdateScrollbarsPositions recomputes them afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomListView));
            this.innerControl = new EvroRia.Windows.Forms.Themed.CustomListViewInnerControl();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.SuspendLayout();
            // 
            // innerControl
            // 
            this.innerControl.HorizontalScrollIndex = 0;
            resources.ApplyResources(this.innerControl, "innerControl");
            this.innerControl.Name = "innerControl";
            this.innerControl.SelectedItem = null;
            this.innerControl.VerticalScrollIndex = 0;
            // 
            // vScrollBar1
            // 
            resources.ApplyResources(this.vScrollBar1, "vScrollBar1");
            this.vScrollBar1.Name = "vScrollBar1";
            // 
            // hScrollBar1
            // 
            resources.ApplyResources(this.hScrollBar1, "hScrollBar1");
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.SmallChange = 10;
            // 
            // CustomListView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.innerControl);
            this.Name = "CustomListView";
            this.ResumeLayout(false);
        }

    }

    /// <summary>
    /// Carries a single flag; the internal constructor means only this assembly can create
    /// instances.
    /// </summary>
    public class BlinkEventArgs : EventArgs
    {
        private bool blink;

        public bool Blink
        {
            get { return blink; }
        }

        internal BlinkEventArgs(bool blink)
        {
            this.blink = blink;
        }
    }

}
