/*
 * Renders a themed, scrollable, multi-column list of items and expandable nested groups, and
 * handles its keyboard, mouse, tooltip, column-resize and clipboard interaction. Item, column and
 * theme changes all set a dirty flag and call CalculateScrollbarRequirement, which flattens the
 * item tree into rows and recomputes scroll lengths, ranges and offsets, raising ScrollbarChanged
 * once when any of them changes. The next OnPaint rebuilds the cached column, group, blob and
 * sub-item rectangles while the flag is set, draws, then clears the flag. Hit tests for selection,
 * tooltips, dividers and expand boxes read those cached rectangles and the flattened rows, so they
 * reflect the last dirty paint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using EvroRia.Common;

namespace EvroRia.Windows.Forms.Themed
{
    /// <summary>
    /// This control is used by the CustomListView control. Users of CustomListView do not see
    /// this class directly. It would be hard to separate the functionality of CustomListView from
    /// this control, but most of the custom list view is contained here.
    /// </summary>
    class CustomListViewInnerControl : UserControl, ICustomListViewItemParent
    {
        #region fields
        /// <summary>
        /// Smallest pixel width a column may reach during a divider drag; a drag step that would
        /// leave the column at or below this is ignored.
        /// </summary>
        private const int minColumnSize = 20;
        /// <summary>
        /// Half-width in pixels of the grab zone around each column divider, so the zone is 11
        /// pixels wide (5 on each side plus the divider itself).
        /// </summary>
        private static int columnHitTestTollerance = 5;

        private System.ComponentModel.IContainer components;
        private ToolTip tooltips;

        /// <summary>
        /// Header strip across the top of the client area, one line tall; rebuilt in OnPaint
        /// whenever the layout is dirty.
        /// </summary>
        private Rectangle columnArea = Rectangle.Empty;
        /// <summary>
        /// Pixel rectangles of each header cell in column order, already shifted left by the
        /// horizontal scroll offset; DrawItem offsets them vertically to get cell rectangles.
        /// </summary>
        private List<Rectangle> columnRectangles = new List<Rectangle>();
        /// <summary>
        /// Right-edge x coordinate of each column, in column order; used both to draw grid lines
        /// and to hit-test divider drags.
        /// </summary>
        private List<int> columnDivisions = new List<int>();
        /// <summary>
        /// Full-width row rectangles of the group rows on screen, filled by DrawItems and read by
        /// DrawGroups in the same order as visibleGroup.
        /// </summary>
        private List<Rectangle> visibleGroupRectangles = new List<Rectangle>();
        /// <summary>
        /// Expand/collapse box rectangles for drawn groups, filled by DrawGroups during a dirty
        /// paint; OnMouseClick uses an index into this list to pick the group in visibleGroup.
        /// </summary>
        private List<Rectangle> visibleGroupBlobRectangles = new List<Rectangle>();
        /// <summary>
        /// Row objects met by DrawItems during the last dirty paint; slots past the end of the rows
        /// hold null.
        /// </summary>
        private List<CustomListViewItem> visibleItems = new List<CustomListViewItem>();
        private List<CustomListViewGroup> visibleGroup = new List<CustomListViewGroup>();
        /// <summary>
        /// Screen rectangle of each drawn sub-item, used to repaint only one cell when its value
        /// changes and to position tooltips.
        /// </summary>
        private Dictionary<CustomListViewSubItem, Rectangle> visibleSubItemRectangles = new Dictionary<CustomListViewSubItem, Rectangle>();
        /// <summary>
        /// Dirty flag: while true, the next paint rebuilds all cached layout lists; OnPaint resets
        /// it only after every Draw method has run, because those methods append to the caches
        /// while it is set.
        /// </summary>
        private bool sizeOrScrollChanged = true;
        /// <summary>
        /// Index into columnDivisions of the divider being dragged, or -1 when no drag is in
        /// progress; set on mouse down and cleared on mouse up.
        /// </summary>
        private int columnDragIndex = -1;
        /// <summary>
        /// Mouse position at the previous drag step, so each move resizes by the difference since
        /// the last event rather than since the drag began.
        /// </summary>
        private Point lastMousePoint = Point.Empty;

        /// <summary>
        /// Flattened display order of the item tree: each root item, followed depth-first by the
        /// contents of every expanded group; rebuilt by UpdateRows.
        /// </summary>
        private List<CustomListViewItem> rows;
        /// <summary>
        /// Pixel height of one row and of the header strip, set from the theme font height plus 2
        /// in UpdateTheme.
        /// </summary>
        private int lineHeight;
        /// <summary>
        /// Row and column of the cell whose tooltip was last evaluated, so mouse moves within the
        /// same cell do not re-measure text or re-show the tooltip.
        /// </summary>
        private int previousrowIndex;
        private int previouscolIndex;
        private CustomListViewItem selectedItem;

        /// <summary>
        /// Vertical scrolling counts rows: length is the number of rows, index is the first row
        /// shown and range is how many rows fit.
        /// </summary>
        private int verticalScrollLength;
        private int verticalScrollIndex;
        private int verticalScrollRange;
        /// <summary>
        /// Horizontal scrolling counts pixels: length is the total column width, index is the pixel
        /// offset and range is the client width.
        /// </summary>
        private int horizontalScrollLength;
        private int horizontalScrollIndex;
        private int horizontalScrollRange;
        private bool verticalScrollbarRequired;
        private bool horizontalScrollbarRequired;

        private EventHandler scrollbarChanged;
        #endregion

        #region constructors

        /// <summary>
        /// Creates an instance of the CustomListViewInnerControl Class.
        /// </summary>
        public CustomListViewInnerControl()
        {
            // Together these styles make the control paint itself entirely in OnPaint into a back
            // buffer, and repaint fully on resize since column widths scale with the client width.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.Selectable, true);

            // Every structural change to the items or columns marks the layout dirty and
            // recomputes scrolling; value changes to items go to a narrower handler that repaints
            // only the affected cell.
            Items.ItemChanged += new EventHandler(OnItemsChanged);
            Items.ItemInserted += new EventHandler(OnItemsChanged);
            Items.ItemRemoved += new EventHandler(OnItemsChanged);
            Items.ItemsCleared += new EventHandler(OnItemsChanged);
            Items.ItemValueChanged += new EventHandler<ItemValueChangedEventArgs>(OnItemValueChanged);

            Columns.ItemChanged += new EventHandler(this.OnHeadersChanged);
            Columns.ItemInserted += new EventHandler(this.OnHeadersChanged);
            Columns.ItemRemoved += new EventHandler(this.OnHeadersChanged);
            Columns.ItemsCleared += new EventHandler(this.OnHeadersChanged);
            Columns.ItemValueChanged += new EventHandler(this.OnHeadersChanged);

            this.InitializeComponent();

            // The theme provider is a single global instance, so this subscription keeps the
            // control reachable from it until Dispose removes it.
            ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler(ThemeChanged);
        }

        /// <summary>
        /// Releases the components and detaches from theme changes.
        /// </summary>
        /// <param name="disposing">true to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // A new delegate with the same target and method compares equal to the one added
                // in the constructor, so this removes that subscription.
                ThemeProvider.GlobalInstance.ThemeChanged -= new EventHandler(ThemeChanged);
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new
                System.ComponentModel.ComponentResourceManager(typeof(CustomListViewInnerControl));

            // 
            // tooltips
            // 
            this.tooltips = new ToolTip(this.components);
            this.SuspendLayout();
            this.tooltips.AutomaticDelay = 0;
            this.tooltips.ShowAlways = true;
            // 
            // CustomListViewInnerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CustomListViewInnerControl";

            this.ResumeLayout(false);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the theme used to draw the control.
        /// </summary>
        static ThemeDefinition ActiveTheme
        {
            get { return ThemeProvider.GlobalInstance.ActiveTheme; }
        }

        /// <summary>
        /// Gets the columns of the listview control.
        /// </summary>
        public CustomListViewHeaderCollection Columns { get { return columns; } }
        private CustomListViewHeaderCollection columns = new CustomListViewHeaderCollection();

        /// <summary>
        /// Gets the items of the listview control.
        /// </summary>
        public CustomListViewItemCollection Items { get { return items; } }
        private CustomListViewItemCollection items = new CustomListViewItemCollection(null);

        /// <summary>
        /// Gets the current selected item of the listview control.
        /// </summary>
        public CustomListViewItem SelectedItem
        {
            // Setting a new item clears the Selected flag on the old one first and sets it on the
            // new one; assigning null simply clears the selection.
            get { return selectedItem; }
            set
            {
                if (selectedItem != null) 
                    selectedItem.Selected = false;
                selectedItem = value;
                if (selectedItem != null) 
                    selectedItem.Selected = true;
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Indicates whether the contents of the control can be copied to another location 
        /// by using the <see cref="Copy"/> method.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                // Depends on rows, which is first built by UpdateRows inside
                // CalculateScrollbarRequirement or OnPaint.
                return (rows.Count > 0 && columns.Count > 0);
            }
        }

        /// <summary>
        /// Copies the contents of the control to another location.
        /// </summary>
        public void Copy()
        {
            // Builds two formats in parallel: tab-separated text and CSV in which every field is
            // wrapped in double quotes with inner quotes doubled, for example a header He said
            // "hi" becomes "He said ""hi""".
            ClipboardData cd = new ClipboardData();
            for (int c = 0; c < columns.Count; c++)
            {
                CustomListViewHeader header = columns[c];
                string s = String.Format(CultureInfo.InvariantCulture, "\"{0}\"", (header.Text ?? String.Empty).Replace("\"", "\"\""));
                cd.Csv.Append(s);
                cd.Text.Append(header.Text);
                // The last header ends the line with CRLF; every other header is followed by a
                // comma in CSV and a tab in text.
                if (c == columns.Count - 1)
                {
                    cd.Csv.Append("\r\n");
                    cd.Text.Append("\r\n");
                }
                else
                {
                    cd.Csv.Append(",");
                    cd.Text.Append("\t");
                }
            }

            // Iterates the flattened rows, so group rows are copied as lines of their own and the
            // contents of collapsed groups are left out.
            foreach (CustomListViewItem row in rows)
            {
                bool first = true;
                foreach (CustomListViewSubItem subItem in row.SubItems)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        cd.Csv.Append(",");
                        cd.Text.Append("\t");
                    }

                    // The text copy keeps the raw cell text; only the CSV copy is quoted, and CRLF
                    // line breaks inside a cell become LF so a CSV record is not split by them.
                    string result = subItem.Text != null ? subItem.Text.ToString() : String.Empty;
                    cd.Text.Append(result);
                    result = String.Format(CultureInfo.InvariantCulture, "\"{0}\"", result.Replace("\"", "\"\""));
                    result = result.Replace("\r\n", "\n");
                    cd.Csv.Append(result);
                }
                cd.Csv.Append("\r\n");
                cd.Text.Append("\r\n");
            }
            // Both formats end with an extra empty line after the last row.
            cd.Csv.Append("\r\n");
            cd.Text.Append("\r\n");

            cd.SetDataToClipboard();
        }
        #endregion

        #region event handlers
        private void OnHeadersChanged(object sender, EventArgs e)
        {
            // Header changes alter column rectangles and total width, so both the cached layout
            // and the horizontal scroll values must be rebuilt.
            sizeOrScrollChanged = true;
            Invalidate();
            CalculateScrollbarRequirement();
        }

        private void OnItemsChanged(object sender, EventArgs e)
        {
            sizeOrScrollChanged = true;
            // The tooltip may describe a cell that no longer exists, so it is hidden before the
            // rows are rebuilt.
            tooltips.Hide(this);
            this.Invalidate();
            CalculateScrollbarRequirement();
        }

        /// <summary>
        /// Specialized call back method that removes an item from the listview.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        public void Remove(CustomListViewItem item)
        {
            // Besides removing the item, it marks the layout dirty and recalculates directly, so
            // the view updates without relying on the collection's change events.
            items.Remove(item);
            sizeOrScrollChanged = true;
            Invalidate();
            CalculateScrollbarRequirement();
        }

        private void OnItemValueChanged(object sender, ItemValueChangedEventArgs e)
        {
            // Only a sub-item drawn in the last dirty paint has a cached rectangle; a change to
            // any other sub-item causes no repaint here.
            if (visibleSubItemRectangles.ContainsKey(e.SubItem))
                Invalidate(visibleSubItemRectangles[e.SubItem]);
        }

        private void ThemeChanged(object sender, EventArgs e)
        {
            UpdateTheme();
        }
        #endregion

        #region overrides
        /// <summary>
        /// Overrides base to update theme.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // Line height must be known before the first layout, so the theme is applied before
            // the base load handling runs.
            UpdateTheme();
            base.OnLoad(e);
        }

        private void UpdateTheme()
        {
            sizeOrScrollChanged = true;
            // For example a 13-pixel font gives rows and a header strip 15 pixels tall; scroll
            // ranges depend on this value, hence the recalculation that follows.
            lineHeight = ActiveTheme.Font.Height + 2;
            CalculateScrollbarRequirement();
            this.Invalidate();
        }

        /// <summary>
        /// Returns the nesting depth of a group or item by walking up its Parent chain recursively:
        /// each parent other than this control adds one, and the walk stops when the parent is
        /// neither a group nor an item. An item directly under this control gives 0; an item in a
        /// group that sits under this control gives 1.
        /// </summary>
        private static int GetTabMultiplier(object obj)
        {
            int tabs = 0;
            ICustomListViewItemParent parent = null;
            CustomListViewGroup group = obj as CustomListViewGroup;
            if (group != null)
                parent = group.Parent;
            else
            {
                CustomListViewItem item = obj as CustomListViewItem;
                if (item != null)
                    parent = item.Parent;
            }

            if (parent != null)
            {
                if (!(parent is CustomListViewInnerControl))
                    tabs++;
                // The parent is passed back in as an object; if it is this control, neither cast
                // succeeds and the recursion ends with 0.
                tabs += GetTabMultiplier(parent);
            }

            return tabs;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A zero-sized client area is skipped entirely, which also leaves the dirty flag set
            // for the next paint with a real size.
            if (this.ClientSize.Width <= 0 || this.ClientSize.Height <= 0)
                return;

            Graphics g = e.Graphics;
            g.SetClip(e.ClipRectangle);
            g.ResetTransform();

            // Layout is rebuilt only when dirty: rows are re-flattened, all cached lists are
            // cleared, and column rectangles are laid out left to right from the negative
            // horizontal offset.
            if (sizeOrScrollChanged)
            {
                rows = UpdateRows();
                columnRectangles.Clear();
                columnDivisions.Clear();
                visibleGroupRectangles.Clear();
                visibleGroupBlobRectangles.Clear();
                visibleGroup.Clear();
                visibleItems.Clear();
                visibleSubItemRectangles.Clear();
                columnArea = new Rectangle(0, 0, ClientRectangle.Width, lineHeight);
                int curLeft = columnArea.Left - horizontalScrollIndex;
                foreach (CustomListViewHeader header in columns)
                {
                    // Column width is stored as a fraction of the client width; for example 0.25
                    // at a client width of 400 gives a 100-pixel column.
                    Rectangle cell = new Rectangle(curLeft, 0, (int)(ClientRectangle.Width * header.Width), columnArea.Height);
                    columnRectangles.Add(cell);
                    curLeft = cell.Left + cell.Width;
                    columnDivisions.Add(curLeft);
                }
            }

            // The indentation per nesting level equals the row height, so the expand box of a
            // group fits exactly in one indentation step.
            int tabspace = lineHeight;

            using (Brush backgroundBrush = new SolidBrush(ThemeProvider.GlobalInstance.ActiveTheme.BackgroundColor))
                g.FillRectangle(backgroundBrush, g.ClipBounds);

            Rectangle r = this.ClientRectangle;
            Rectangle boundRect = new Rectangle(r.Location, new Size(ClientRectangle.Size.Width, ClientRectangle.Size.Height));
            using (Pen borderPen = new Pen(ThemeProvider.GlobalInstance.ActiveTheme.ControlBorderColor))
            {
                // Order matters: DrawItems records the group rows that DrawGroups then paints,
                // grid lines go over item backgrounds, and groups are drawn last so their
                // highlight and box sit on top.
                DrawRectangle(g, borderPen, boundRect);
                DrawColumnHeaders(e, g, borderPen);
                DrawItems(e, g, tabspace, borderPen);
                DrawGridLines(g, borderPen);
                DrawGroups(e, g, tabspace);
            }

            // Cleared after all drawing because DrawItems, DrawItem and DrawGroups all append to
            // the caches only while the flag is set.
            sizeOrScrollChanged = false;
            base.OnPaint(e);
        }

        private void DrawColumnHeaders(PaintEventArgs e, Graphics g, Pen borderPen)
        {
            // Headers are painted only when the invalid area touches the header strip, so
            // repainting a single cell leaves them alone.
            if (e.ClipRectangle.IntersectsWith(columnArea))
            {
                ThemeDefinition.DrawLinearGradient(g, columnArea, ActiveTheme.LabelBackgroundColor, true);
                DrawRectangle(g, borderPen, columnArea);
                for (int i = 0; i < columns.Count; i++)
                {
                    TextRenderer.DrawText(g, columns[i].Text, ActiveTheme.Font, columnRectangles[i], ActiveTheme.PrimaryTextColor, TextFormatFlags.VerticalCenter);
                }
            }
        }

        /// <summary>
        /// Paints each group row recorded by DrawItems: selection gradient or highlight fill across
        /// the full row, then the plus or minus box indented by nesting depth, then the first
        /// sub-item's text one indent step to the right of the box.
        /// </summary>
        private void DrawGroups(PaintEventArgs e, Graphics g, int tabSpace)
        {
            for (int i = 0; i < visibleGroupRectangles.Count; i++)
            {
                Rectangle cell = visibleGroupRectangles[i];
                if (e.ClipRectangle.IntersectsWith(cell))
                {
                    if (visibleGroup[i].Selected)
                        ThemeDefinition.DrawLinearGradient(g, cell, ActiveTheme.ListSelectionColor, true);
                    else if (visibleGroup[i].Highlight)
                    {
                        using (Brush b = new SolidBrush(ActiveTheme.ControlBorderColor))
                            g.FillRectangle(b, cell);
                    }

                    // Shifts the box right by the nesting depth times the indent step, so a group
                    // nested one level deep has its box one row height further in.
                    cell.Offset(GetTabMultiplier(visibleGroup[i]) * tabSpace, 0);
                    Rectangle middleRectangle = Rectangle.Empty;
                    if (visibleGroup[i].Expanded)
                        middleRectangle = DrawMinus(g, cell);
                    else
                        middleRectangle = DrawPlus(g, cell);

                    // Box rectangles are collected only during the dirty paint; later partial
                    // paints redraw the boxes but keep the cached list unchanged.
                    if (sizeOrScrollChanged)
                        visibleGroupBlobRectangles.Add(middleRectangle);

                    Rectangle subItemRegion = new Rectangle(cell.Left + tabSpace, cell.Top, cell.Width - tabSpace, cell.Height);

                    if (visibleGroup[i].SubItems.Count > 0 && visibleGroup[i].SubItems[0].Text != null)
                        TextRenderer.DrawText(g, visibleGroup[i].SubItems[0].Text.ToString(), ActiveTheme.Font, subItemRegion, ActiveTheme.PrimaryTextColor, TextFormatFlags.VerticalCenter);
                }
            }
        }
        /// <summary>
        /// Each column's right edge gets a short separator inside the header, inset 3 pixels at the
        /// top and 4 at the bottom, and a full-height line from the header bottom to the client
        /// bottom; edges outside the clip bounds are skipped.
        /// </summary>
        private void DrawGridLines(Graphics g, Pen borderPen)
        {
            foreach (int divideSpot in columnDivisions)
            {
                if ((divideSpot >= g.ClipBounds.Left) && (divideSpot <= g.ClipBounds.Right))
                {
                    g.DrawLine(borderPen, divideSpot, 
                                          columnArea.Top + 3,
                                          divideSpot,
                                          columnArea.Bottom - 4);

                    g.DrawLine(borderPen, divideSpot, 
                                          columnArea.Bottom, 
                                          divideSpot, 
                                          ClientRectangle.Bottom);
                }
            }
        }

        /// <summary>
        /// Walks rows from the first scrolled-in row down to the bottom of the clip area, one line
        /// height per step, drawing a horizontal separator at the top of each slot, including empty
        /// slots past the last row.
        /// </summary>
        private void DrawItems(PaintEventArgs e, Graphics g, int tabSpace, Pen borderPen)
        {
            int index = VerticalScrollIndex;
            int itemTopPixel = columnArea.Bottom;
            while ((itemTopPixel <= g.ClipBounds.Bottom))
            {
                CustomListViewGroup group = null;
                CustomListViewItem item = null;
                // Past the end of the rows both locals stay null, so only the separator line is
                // drawn for that slot.
                if (index < rows.Count)
                {
                    group = rows[index] as CustomListViewGroup;
                    item = rows[index];
                }

                if (sizeOrScrollChanged)
                    visibleItems.Add(item);

                // Group rows are not drawn here; their rectangles span from the scrolled column
                // origin to the right edge and are drawn later by DrawGroups.
                if (group != null)
                {
                    if (sizeOrScrollChanged)
                    {
                        visibleGroup.Add(group);
                        Rectangle currentRectangle = new Rectangle(columnArea.Left - horizontalScrollIndex, itemTopPixel,
                            ClientRectangle.Right - (columnArea.Left - horizontalScrollIndex), lineHeight);
                        visibleGroupRectangles.Add(currentRectangle);
                    }
                }
                else if (item != null && rows.Count > index - 1)
                    DrawItem(g, e.ClipRectangle, tabSpace, itemTopPixel, item);
                index++;
                g.DrawLine(borderPen, ClientRectangle.Left, itemTopPixel, ClientRectangle.Right, itemTopPixel);
                itemTopPixel += lineHeight;
            }
        }

        /// <summary>
        /// Draws one non-group row cell by cell using the cached column rectangles moved down to
        /// the row's top; sub-items beyond the column count are not drawn and columns beyond the
        /// sub-item count stay blank.
        /// </summary>
        private void DrawItem(Graphics g, Rectangle clipRectangle, int tabSpace, int itemTopPixel, CustomListViewItem item)
        {
            for (int colIndex = 0; colIndex < columnRectangles.Count; colIndex++)
            {
                Rectangle cell = columnRectangles[colIndex];
                cell.Offset(0, itemTopPixel);

                Rectangle subItemRegion = Rectangle.Empty;
                // Only the first column is indented by nesting depth, for example depth 2 with
                // 15-pixel rows shifts the text 30 pixels right and narrows the cell by the same
                // amount.
                if (colIndex == 0 && item.Parent != null)
                {
                    int extraSpace = GetTabMultiplier(item) * tabSpace;
                    subItemRegion = new Rectangle(cell.Left + extraSpace, cell.Top, cell.Width - extraSpace, cell.Height);
                }
                else
                    subItemRegion = cell;

                if (colIndex < item.SubItems.Count)
                {
                    CustomListViewSubItem currentSubItem = item.SubItems[colIndex];

                    if (clipRectangle.IntersectsWith(subItemRegion))
                    {
                        // Selection takes priority over a sub-item's own background; a background
                        // equal to the theme background is skipped since the control already
                        // filled it.
                        if (item.Selected)
                            ThemeDefinition.DrawLinearGradient(g, subItemRegion, ActiveTheme.ListSelectionColor, true);
                        else if (currentSubItem.BackColor != null && currentSubItem.BackColor != ActiveTheme.BackgroundColor)
                            ThemeDefinition.DrawLinearGradient(g, subItemRegion, currentSubItem.BackColor.Value, true);

                        if (currentSubItem.Text != null)
                        {
                            Color textColor = currentSubItem.ForeColor != null ?
                                currentSubItem.ForeColor.Value : ThemeProvider.GlobalInstance.ActiveTheme.PrimaryTextColor;
                            // Uses the sub-item's foreground colour when set, otherwise the theme
                            // text colour; a sub-item with null text gets the theme's no-data
                            // drawing instead.
                            TextRenderer.DrawText(g, currentSubItem.Text.ToString(), ActiveTheme.Font,
                                subItemRegion, textColor, TextFormatFlags.VerticalCenter);
                        }
                        else
                            ThemeProvider.GlobalInstance.ActiveTheme.DrawNoDataState(g, subItemRegion, StringAlignment.Near, false);
                    }

                    // The rectangle is cached whether or not the cell was inside the clip area, so
                    // value-change repaints and tooltips can find it.
                    if(sizeOrScrollChanged)
                        visibleSubItemRectangles.Add(currentSubItem, subItemRegion);
                }
            }
        }

        /// <summary>
        /// Arrow keys are normally consumed by dialog-key processing for focus navigation, so they
        /// are handled here instead of in OnKeyDown; with no selection they fall through to the
        /// base.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool handled = false;
            if (selectedItem != null)
            {
                int currentItemRow = rows.IndexOf(selectedItem);
                if (keyData == Keys.Down)
                {
                    // Up and Down move the selection by one flattened row and stop at the first
                    // and last row; the key still counts as handled at the ends.
                    if (currentItemRow < rows.Count - 1)
                    {
                        selectedItem.Selected = false;
                        selectedItem = rows[currentItemRow + 1];
                        selectedItem.Selected = true;
                    }
                    handled = true;
                }
                else if (keyData == Keys.Up)
                {
                    if (currentItemRow > 0)
                    {
                        selectedItem.Selected = false;
                        selectedItem = rows[currentItemRow - 1];
                        selectedItem.Selected = true;
                    }
                    handled = true;
                }
                else if (keyData == Keys.Left)
                {
                    // Left collapses and Right expands the selected row when it is a group; on a
                    // plain item the key is still consumed.
                    CustomListViewGroup group = selectedItem as CustomListViewGroup;
                    if (group != null)
                        group.Expanded = false;

                    handled = true;
                }
                else if (keyData == Keys.Right)
                {
                    CustomListViewGroup group = selectedItem as CustomListViewGroup;
                    if (group != null)
                        group.Expanded = true;

                    handled = true;
                }

            }

            if (handled)
            {
                // Every handled arrow key scrolls the selected row into view, even when the
                // selection did not move.
                EnsureVisible(selectedItem);
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Page keys, Home and End move the selection within the flattened rows and scroll it into
        /// view; they need both a current selection and at least one row.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (selectedItem != null && rows.Count > 0)
            {
                int currentItemRow = rows.IndexOf(selectedItem);
                if (e.KeyCode == Keys.Next)
                {
                    selectedItem.Selected = false;
                    // Page Down jumps ahead by one less than a page; for example from row 3 with
                    // 12 rows per page it selects row 14, or the last row when row 15 would be
                    // past the end.
                    if (currentItemRow + verticalScrollRange < rows.Count)
                        selectedItem = rows[currentItemRow + verticalScrollRange - 1];
                    else
                        selectedItem = rows[rows.Count - 1];

                    selectedItem.Selected = true;
                    EnsureVisible(selectedItem);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Prior)
                {
                    selectedItem.Selected = false;
                    // Page Up moves back by one less than a page; for example from row 20 with 12
                    // rows per page it selects row 9, and from row 11 or earlier it selects row 0.
                    if (currentItemRow - verticalScrollRange + 1 > 0)
                        selectedItem = rows[currentItemRow - verticalScrollRange + 1];
                    else
                        selectedItem = rows[0];

                    selectedItem.Selected = true;
                    EnsureVisible(selectedItem);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Home)
                {
                    selectedItem.Selected = false;
                    selectedItem = rows[0];
                    selectedItem.Selected = true;
                    EnsureVisible(selectedItem);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.End)
                {
                    selectedItem.Selected = false;
                    selectedItem = rows[rows.Count - 1];
                    selectedItem.Selected = true;
                    EnsureVisible(selectedItem);
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // A wheel notch is 120 units and a positive delta means rolling away from the user, so
            // one notch up gives -1 and one notch down gives +1 row.
            int scrollClicks = e.Delta / -120;
            int newIndex = VerticalScrollIndex + scrollClicks;
            if (newIndex < 0)
                newIndex = 0;
            // Keeps the last page full: for example 50 rows with 12 per page caps the first
            // visible row at 38.
            if ((newIndex + VerticalScrollRange) > rows.Count)
                newIndex = rows.Count - VerticalScrollRange;
            VerticalScrollIndex = newIndex;
            // ScrollbarChanged is raised on every wheel event, and the tooltip is re-evaluated
            // because a different cell is now under the mouse.
            if (scrollbarChanged != null)
                scrollbarChanged(this, new EventArgs());
            ShowToolTipText(e.Location);
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Scrolls the least amount needed to bring the row into view: a row above the view becomes
        /// the top row, a row below becomes the bottom row. For example with 12 rows per page, top
        /// row 0 and target row 15, the top row becomes 4. Items not in the flattened rows, such as
        /// those in collapsed groups, cause no scrolling.
        /// </summary>
        public void EnsureVisible(CustomListViewItem item)
        {
            bool change = false;
            int rowIndex = rows.IndexOf(item);
            if (rowIndex >= 0)
            {
                if (rowIndex < VerticalScrollIndex)
                {
                    VerticalScrollIndex = rowIndex;
                    change = true;
                }
                else if (rowIndex >= VerticalScrollIndex + VerticalScrollRange)
                {
                    VerticalScrollIndex = rowIndex - VerticalScrollRange + 1;
                    change = true;
                }
            }

            if (change && scrollbarChanged != null)
                scrollbarChanged(this, new EventArgs());
        }

        /// <summary>
        /// Graphics.DrawRectangle outlines one pixel beyond the given width and height, so both are
        /// reduced by one to keep the border inside the rectangle.
        /// </summary>
        private static void DrawRectangle(Graphics graphics, Pen pen, Rectangle rectangle)
        {
            graphics.DrawRectangle(pen, rectangle.Left, rectangle.Top, rectangle.Width - 1, rectangle.Height - 1);
        }

        private static void FillRectangle(Graphics graphics, Brush brush, Rectangle rectangle)
        {
            graphics.FillRectangle(brush, rectangle.Left, rectangle.Top, rectangle.Width - 1, rectangle.Height - 1);
        }

        /// <summary>
        /// Column pixel widths and the number of rows per page both depend on the client size, so
        /// resizing requires a fresh layout and scroll calculation.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            sizeOrScrollChanged = true;
            CalculateScrollbarRequirement();

            base.OnSizeChanged(e);
        }
        #endregion

        #region scrollbar calculations
        public int VerticalScrollLength
        {
            get { return verticalScrollLength; }
        }
        public int VerticalScrollIndex
        {
            get { return verticalScrollIndex; }
            // Setting a new first row marks the layout dirty and recalculates, which may clamp the
            // value back so the last page stays full; setting the current value does nothing.
            set
            {
                if (verticalScrollIndex != value)
                {
                    sizeOrScrollChanged = true;
                    verticalScrollIndex = value;
                    CalculateScrollbarRequirement();
                    Invalidate();
                }
            }
        }
        public int VerticalScrollRange
        {
            get { return verticalScrollRange; }
        }

        public int HorizontalScrollLength
        {
            get { return horizontalScrollLength; }
        }
        public int HorizontalScrollIndex
        {
            get { return horizontalScrollIndex; }
            // Same pattern as the vertical index, in pixels; recalculation clamps the offset so
            // the right end of the columns is not scrolled past.
            set
            {
                if (horizontalScrollIndex != value)
                {
                    sizeOrScrollChanged = true;
                    horizontalScrollIndex = value;
                    CalculateScrollbarRequirement();
                    Invalidate();
                }
            }
        }
        public int HorizontalScrollRange
        {
            get { return horizontalScrollRange; }
        }
        public bool VerticalScrollbarRequired
        {
            get { return verticalScrollbarRequired; }
        }
        public bool HorizontalScrollbarRequired
        {
            get { return horizontalScrollbarRequired; }
        }

        /// <summary>
        /// Add and remove use a compare-exchange loop: the new delegate is built from a snapshot
        /// and stored only if the field still holds that snapshot, otherwise the loop retries with
        /// the newer value, so concurrent subscriptions are not lost.
        /// </summary>
        public event EventHandler ScrollbarChanged
        {
            add
            {
                EventHandler temp = scrollbarChanged;
                EventHandler comparand;
                do
                {
                    comparand = temp;
                    temp = System.Threading.Interlocked.CompareExchange(ref scrollbarChanged, (EventHandler)Delegate.Combine(comparand, value), comparand);
                }
                while (temp != comparand);
            }
            remove
            {
                EventHandler temp = scrollbarChanged;
                EventHandler comparand;
                do
                {
                    comparand = temp;
                    temp = System.Threading.Interlocked.CompareExchange(ref scrollbarChanged, (EventHandler)Delegate.Remove(comparand, value), comparand);
                }
                while (temp != comparand);
            }
        }

        /// <summary>
        /// Recomputes, from the flattened rows, the column widths and the client size, whether each
        /// scrollbar is needed together with its length, range and index, and raises
        /// ScrollbarChanged once if any of them changed. Called after every change that affects
        /// layout.
        /// </summary>
        private void CalculateScrollbarRequirement()
        {
            tooltips.Hide(this);

            // With no client area there is nothing to measure; earlier values are kept until the
            // control has a real size.
            if (ClientRectangle.Height <= 0 || ClientRectangle.Width <= 0)
                return;

            bool change = false;

            rows = UpdateRows();

            // The extra line height accounts for the header strip; for example 10 rows of 15
            // pixels need 165 pixels in total.
            int itemsHeight = lineHeight * rows.Count + lineHeight;
            bool vertScroll = (itemsHeight > ClientRectangle.Height);
            if (verticalScrollbarRequired != vertScroll)
            {
                verticalScrollbarRequired = vertScroll;
                change = true;
            }

            int itemsWidth = 0;
            foreach (CustomListViewHeader column in columns)
                itemsWidth += (int)(ClientRectangle.Width * column.Width);

            bool horiScroll = (itemsWidth > ClientRectangle.Width);
            if (horiScroll != horizontalScrollbarRequired)
            {
                horizontalScrollbarRequired = horiScroll;
                change = true;
            }

            if (verticalScrollLength != rows.Count)
            {
                verticalScrollLength = rows.Count;
                change = true;
            }

            if (verticalScrollbarRequired)
            {
                // Rows per page exclude the header and round down; for example a height of 200
                // with 15-pixel rows gives (200-15)/15 = 12.
                int newVertRange = (ClientRectangle.Height - lineHeight) / lineHeight;
                if (newVertRange != verticalScrollRange)
                {
                    verticalScrollRange = newVertRange;
                    change = true;
                }

                // Pulls the first row back so the page ends at the last row; for example 50 rows,
                // 12 per page and top row 45 becomes top row 38.
                if (verticalScrollRange + verticalScrollIndex > verticalScrollLength)
                {
                    verticalScrollIndex = verticalScrollLength - verticalScrollRange;
                    change = true;
                }
            }
            else
            {
                // When everything fits, the range equals the number of rows and scrolling resets
                // to the top.
                if (verticalScrollRange != verticalScrollLength)
                {
                    verticalScrollRange = verticalScrollLength;
                    change = true;
                }
                if (verticalScrollIndex != 0)
                {
                    verticalScrollIndex = 0;
                    change = true;
                }
            }

            // Total column width in pixels, the sum of each column's fraction of the client width;
            // fractions summing above 1.0 make the columns wider than the client.
            if (horizontalScrollLength != itemsWidth)
            {
                horizontalScrollLength = itemsWidth;
                change = true;
            }

            if (horizontalScrollbarRequired)
            {
                if (horizontalScrollRange != ClientRectangle.Width)
                {
                    horizontalScrollRange = ClientRectangle.Width;
                    change = true;
                }

                // For example 600 pixels of columns in a 400-pixel client allow an offset of at
                // most 200.
                if (horizontalScrollRange + horizontalScrollIndex > horizontalScrollLength)
                {
                    horizontalScrollIndex = horizontalScrollLength - horizontalScrollRange;
                    change = true;
                }
            }
            else
            {
                if (horizontalScrollIndex != 0)
                {
                    horizontalScrollIndex = 0;
                    change = true;
                }
                if (horizontalScrollRange != horizontalScrollLength)
                {
                    horizontalScrollRange = horizontalScrollLength;
                    change = true;
                }
            }

            if (change && scrollbarChanged != null)
                scrollbarChanged(this, new EventArgs());
        }
        #endregion
        #region mouse methods and control calculations

        /// <summary>
        /// Returns the index of the first column whose right edge lies within the tolerance of the
        /// point, or -1; only points inside the header strip count, so dividers cannot be grabbed
        /// in the item area.
        /// </summary>
        private int HitTestColumnDividers(Point point)
        {
            int dragIndex = -1;
            if (columnArea.Contains(point))
            {
                for (int i = 0; i < columnDivisions.Count; i++)
                {
                    if (point.X >= columnDivisions[i] - columnHitTestTollerance &&
                        point.X <= columnDivisions[i] + columnHitTestTollerance)
                    {
                        dragIndex = i;
                        break;
                    }
                }
            }

            return dragIndex;
        }

        /// <summary>
        /// Returns the index of the cached column rectangle whose x span strictly contains the
        /// point, ignoring y; a point exactly on a column's left edge matches none.
        /// </summary>
        private int HitTestColumn(Point point)
        {
            int index = -1;
            for (int i = 0; i < columnRectangles.Count; i++)
            {
                Rectangle cell = columnRectangles[i];
                if (cell.Left < point.X && columnRectangles[i].Left + columnRectangles[i].Width > point.X)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Converts a y coordinate to a flattened row index, subtracting one line for the header
        /// and adding the first visible row. For example with 15-pixel rows, y = 40 is screen row
        /// 1, and with top row 10 it maps to row 11; the header and the empty space below the last
        /// row give -1.
        /// </summary>
        private int HitTestRows(Point point)
        {
            int index = -1;
            int row = point.Y / lineHeight - 1;
            if (row >= 0)
            {
                int realRowNo = row + verticalScrollIndex;
                if (realRowNo >= 0 && realRowNo < rows.Count)
                    index = realRowNo;
            }

            return index;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Outside a drag the cursor shows the split shape over a divider and the tooltip
            // follows the cell under the mouse.
            if (columnDragIndex == -1)
            {
                int mouseOverColumnSplitter = HitTestColumnDividers(e.Location);
                if (mouseOverColumnSplitter != -1)
                    Cursor.Current = Cursors.VSplit;
                else
                    Cursor.Current = Cursors.Default;

                ShowToolTipText(e.Location);
            }
            else
            {
                // During a drag the width changes by the horizontal movement since the last event;
                // a move left larger than the current width is limited to that width.
                int xDif = e.Location.X - lastMousePoint.X;

                int origwidth = (int)(ClientRectangle.Width * columns[columnDragIndex].Width);
                if ((xDif < 0) && (-xDif > origwidth))
                    xDif = -origwidth;
                lastMousePoint = e.Location;
                if (xDif != 0)
                {
                    // For example at a client width of 400, a 100-pixel column dragged 8 pixels
                    // right gains 8/400 = 0.02 of the width; the step is ignored if the result
                    // would be 20 pixels or less.
                    if ((origwidth + xDif) > minColumnSize)
                    {
                        columns[columnDragIndex].Width += (1.0 * xDif) / ClientRectangle.Width;
                        CalculateScrollbarRequirement();
                        Invalidate();
                        // Update forces the repaint right away so the column follows the mouse
                        // during the drag rather than after it.
                        Update();
                    }
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Shows a tooltip for the cell under the point: the sub-item's own tooltip text if any,
        /// otherwise its full text when that text is wider than the column. Nothing happens over
        /// the header, over empty space, or while the pointer stays in the same cell.
        /// </summary>
        private void ShowToolTipText(Point point)
        {
            int i = HitTestRows(point);
            if (i != -1)
            {
                CustomListViewItem currentItem = rows[i];
                int j = HitTestColumn(point);

                if ( (i == previousrowIndex) && (j == previouscolIndex) )
                    return;

                if (j != -1)
                {
                    if (j < currentItem.SubItems.Count)
                    {
                        previousrowIndex = i;
                        previouscolIndex = j;
                        CustomListViewSubItem currentSubItem = currentItem.SubItems[j];

                        string theToolTip = null;
                        if (!string.IsNullOrEmpty(currentSubItem.ToolTipText))
                            theToolTip = currentSubItem.ToolTipText;
                        else
                        {
                            if (!string.IsNullOrEmpty(currentSubItem.Text))
                            {
                                // Text width is measured with the theme font on a temporary
                                // graphics object that is disposed right after measuring.
                                Graphics g = this.CreateGraphics();
                                SizeF strSize = TextRenderer.MeasureText(g, currentSubItem.Text, ActiveTheme.Font);
                                g.Dispose();
                                if ((int)strSize.Width > columnRectangles[j].Width)
                                    theToolTip = currentSubItem.Text;
                            }
                        }

                        if (!string.IsNullOrEmpty(theToolTip))
                        {
                            Rectangle region;
                            // If the sub-item was not drawn in the last dirty paint, TryGetValue
                            // leaves an empty rectangle and the tooltip appears at the control's
                            // top-left corner.
                            visibleSubItemRectangles.TryGetValue(currentSubItem, out region);
                            tooltips.Show(theToolTip, this, region.Location);
                        }
                        else
                            tooltips.Hide(this);
                    }
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // The tooltip is hidden only when the pointer is really outside the client area,
            // comparing in screen coordinates.
            if (!RectangleToScreen(this.ClientRectangle).Contains(Control.MousePosition))
                tooltips.Hide(this);

            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press on a divider starts a resize and captures the mouse so moves keep arriving
            // outside the control; any other press selects the row under it, while presses on the
            // header or empty space leave the selection as it is.
            columnDragIndex = HitTestColumnDividers(e.Location);
            if (columnDragIndex != -1)
            {
                Capture = true;
                lastMousePoint = e.Location;
                Cursor.Current = Cursors.VSplit;
            }
            else
            {
                int newSelectedIndex = HitTestRows(e.Location);
                if (newSelectedIndex != -1)
                {
                    if (selectedItem != null)
                        selectedItem.Selected = false;

                    selectedItem = rows[newSelectedIndex];
                    selectedItem.Selected = true;
                }
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any button release ends a drag and releases capture, whether or not a drag was in
            // progress.
            columnDragIndex = -1;
            Capture = false;
            lastMousePoint = Point.Empty;
            Cursor.Current = Cursors.Default;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Flattens the item tree depth-first into display order, including a group's children only
        /// while it is expanded, with the same rule applied recursively.
        /// </summary>
        private List<CustomListViewItem> UpdateRows()
        {
            List<CustomListViewItem> newRows = new List<CustomListViewItem>();
            foreach (CustomListViewItem rootItem in items)
            {
                // Root items without a parent are given this control as parent, which is where
                // GetTabMultiplier stops counting, so root items are not indented.
                if (rootItem.Parent == null)
                    rootItem.Parent = this;

                newRows.Add(rootItem);
                CustomListViewGroup group = rootItem as CustomListViewGroup;
                if (group != null && group.Expanded)
                    newRows.AddRange(UpdateRows(group));
            }

            return newRows;
        }

        private List<CustomListViewItem> UpdateRows(CustomListViewGroup group)
        {
            List<CustomListViewItem> list = new List<CustomListViewItem>();

            foreach (CustomListViewItem item in group.Items)
            {
                list.Add(item);
                CustomListViewGroup subGroup = item as CustomListViewGroup;
                if (subGroup != null && subGroup.Expanded)
                    list.AddRange(UpdateRows(subGroup));
            }

            return list;
        }

        /// <summary>
        /// Draws a plus box in the top-left of a row: a square inset 2 pixels with a side of the
        /// height minus 4, rounded down to an even number. For example a 17-pixel row gives a
        /// 12-pixel square with strokes at offset 6. Returns the square for hit testing.
        /// </summary>
        private static Rectangle DrawPlus(Graphics graphics, Rectangle subitem)
        {
            Rectangle clickBlob = new Rectangle(subitem.Left + 2, subitem.Top + 2,
                                                subitem.Height - 4 - subitem.Height % 2,
                                                subitem.Height - 4 - subitem.Height % 2);

            using (Pen blackPen = new Pen(ActiveTheme.PrimaryTextColor))
            {
                graphics.DrawRectangle(blackPen, clickBlob);
                int middle = clickBlob.Height / 2;
                graphics.DrawLine(blackPen, clickBlob.Left + middle, clickBlob.Top + 2, clickBlob.Left + middle, clickBlob.Bottom - 2);
                graphics.DrawLine(blackPen, clickBlob.Left + 2, clickBlob.Top + middle, clickBlob.Right - 2, clickBlob.Top + middle);
            }

            return clickBlob;
        }

        /// <summary>
        /// Same square as the plus box but with only the horizontal stroke, marking an expanded
        /// group.
        /// </summary>
        private static Rectangle DrawMinus(Graphics graphics, Rectangle subitem)
        {
            Rectangle clickBlob = new Rectangle(subitem.Left + 2, subitem.Top + 2,
                                    subitem.Height - 4 - subitem.Height % 2,
                                    subitem.Height - 4 - subitem.Height % 2);

            using (Pen blackPen = new Pen(ActiveTheme.PrimaryTextColor))
            {
                graphics.DrawRectangle(blackPen, clickBlob);
                int middle = clickBlob.Height / 2;
                graphics.DrawLine(blackPen, clickBlob.Left + 2, clickBlob.Top + middle, clickBlob.Right - 2, clickBlob.Top + middle);
            }

            return clickBlob;
        }

        /// <summary>
        /// Returns the index of the first cached expand box containing the point, or -1; the index
        /// is used directly against visibleGroup, which was filled in the same drawing pass.
        /// </summary>
        private int HitTestGroupBlobs(Point point)
        {
            int result = -1;
            for (int i = 0; i < visibleGroupBlobRectangles.Count; i++)
            {
                if (visibleGroupBlobRectangles[i].Contains(point))
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// A click on a group's box toggles its expansion, then repaints and re-flattens the rows
        /// so its children appear or disappear.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            int index = HitTestGroupBlobs(e.Location);
            if (index != -1)
            {
                visibleGroup[index].Expanded = !visibleGroup[index].Expanded;
                this.Invalidate();
                CalculateScrollbarRequirement();
            }

            base.OnMouseClick(e);
        }

        #endregion
    }
}
