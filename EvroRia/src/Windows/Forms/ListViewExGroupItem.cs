using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using EvroRia.Common;
using EvroRia.Interfaces;
using Win32 = EvroRia.Runtime.InteropServices.Win32;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Represents an item in a ListView that creates a tree hierarchy.
    /// </summary>
    /// <remarks>
    /// The <b>ListViewExGroupItem</b> is a special case in the ListViewEx's tree hierarchy. It is 
    /// only valid at level zero (e.g. its parent is null). By providing this group item, we allow 
    /// tree hierarchy (e.g. the ability to utilize children) without invalidating old code.
    /// </remarks>
    public class ListViewExGroupItem : ListViewItem, IComparable
    {
        #region Fields

        /// <summary>
        /// Defines the initial (e.g. invalidated) value of the <see cref="P:Level"/> property.
        /// </summary>
        public const int InvalidLevel = -1;

        // Custom draw return codes
        private const int CustomDrawDoDefault = 0x0;
        /// <summary>
        /// Returned from Draw when this item painted the cell itself, so the native list view skips
        /// its own painting. CustomDrawDoDefault leaves painting to the control.
        /// </summary>
        private const int CustomDrawSkipDefault = 0x4;

        /// <summary>
        /// Cached depth, recomputed by the Level getter whenever it holds InvalidLevel. The Parent
        /// setter resets it on every parent change.
        /// </summary>
        private int level = InvalidLevel;  // Level zero= Root. Level one+ = Children

        private ListViewExGroupItem parent;
        /// <summary>
        /// Child items in display order. Every loop casts entries to ListViewExGroupItem, so only
        /// that type may be stored here.
        /// </summary>
        private ArrayList items = new ArrayList();

        /// <summary>
        /// Starts expanded. ChildAdd clears this when a child arrives while this item isn't in a
        /// list view.
        /// </summary>
        private bool expanded = true;
        private bool collapsible = true;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> class.
        /// </summary>
        public ListViewExGroupItem()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> 
        /// class with specific subitems.
        /// </summary>
        /// <param name="subItems">An array of subitems for the item.</param>
        /// <param name="imageIndex">The image index for the subitem.</param>
        public ListViewExGroupItem(System.Windows.Forms.ListViewItem.ListViewSubItem[] subItems,
            int imageIndex)
            : base(subItems, imageIndex)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> class 
        /// with specific text, image and colors.
        /// </summary>
        /// <param name="items">Text for subitems.</param>
        /// <param name="imageIndex">The image index for the subitem.</param>
        /// <param name="foreColor"><see cref="P:ForeColor"/></param>
        /// <param name="backColor"><see cref="P:BackColor"/></param> 
        /// <param name="font"><see cref="P:Font"/></param>
        public ListViewExGroupItem(string[] items, int imageIndex, Color foreColor,
            Color backColor, Font font)
            : base(items, imageIndex, foreColor, backColor, font)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> class with 
        /// specific text, subitems, and image.
        /// </summary>
        /// <param name="items">Text for subitems.</param>
        /// <param name="imageIndex">The image index for the subitem.</param>
        public ListViewExGroupItem(string[] items, int imageIndex)
            : base(items, imageIndex)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> class with specific 
        /// text and subitems.
        /// </summary>
        /// <param name="items">Text for subitems.</param>
        public ListViewExGroupItem(string[] items)
            : base(items)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> class with 
        /// specific text and an image.
        /// </summary>
        /// <param name="text">Text for subitems.</param>
        /// <param name="imageIndex">The image index for the subitem.</param>
        public ListViewExGroupItem(string text, int imageIndex)
            : base(text, imageIndex)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewExGroupItem"/> class with specific text.
        /// </summary>
        /// <param name="text">Text for subitems.</param>
        public ListViewExGroupItem(string text)
            : base(text)
        { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Determines whether the specified <see cref="T:ListViewItem"/> instance 
        /// contains the specified text.
        /// </summary>
        /// <param name="item">The <see cref="T:ListViewItem"/> to search in.</param>
        /// <param name="text">The text to search for.</param>
        /// <param name="caseSensitive">
        /// <c>true</c> to consider letter casing, otherwise <c>false</c>.
        /// </param>
        /// <returns>true if the text exists within the item, otherwise false</returns>
        public static bool ItemContainsText(ListViewItem item, string text, bool caseSensitive)
        {
            if (item == null)
                throw new ArgumentNullException("item", "Must be a valid ListViewItem instance.");

            // An empty needle would match every item, because IndexOf returns 0 for an empty
            // string.
            if (text == null || text.Length == 0)
                throw new ArgumentException("Must be a valid string", "text");

            bool foundMatch = false;

            if (item.Text.IndexOf(text,
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
            {
                foundMatch = true;
            }
            else
            {
                // SubItems includes the first column, whose text is Text itself, so the first pass
                // repeats the check above. The loop stops at the first match.
                foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                {
                    if (subItem.Text.IndexOf(text, caseSensitive ?
                        StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        foundMatch = true;
                        break;
                    }
                }
            }

            return foundMatch;
        }

        /// <summary>
        /// Updates the glyph associated with this node once it's valid.
        /// </summary>
        public void UpdateGlyph()
        {
            // Update the glyph image
            if (ListView != null)
                ListView.Invalidate(Rectangle.Round(GlyphBounds));
        }

        /// <summary>
        /// Walks one level of the tree in the given direction, starting just past startItem, and
        /// returns the first item whose text matches, or null. state is shared by reference across
        /// the recursive calls. It becomes SearchStarted when startItem is met at any depth, or at
        /// once when the root loop has no startItem, and SearchStarted lets every following item be
        /// tested. Only the root loop sets
        /// SearchEnded, when it runs off either end, so the search never wraps around. Children are
        /// searched only when they are not rows of their own in the list view, that is, when the
        /// group is collapsed or not in a list view.
        /// </summary>
        internal static ListViewExGroupItem AdvanceFind(bool rootLoop, IList items,
            ListViewExGroupItem startItem, ref SearchState state, string searchText,
            bool caseSensitive, FindMode direction)
        {
            // If there are no items in this tree, then bail
            if (items.Count == 0)
            {
                // An empty root list ends the whole search. An empty nested list returns without
                // touching state, so the caller continues with its next sibling.
                if (rootLoop) state = SearchState.SearchEnded;
                return null;
            }

            // Sanity check; 
            if (startItem == null && !rootLoop && state != SearchState.SearchStarted)
                throw new InvalidOperationException("Only the root loop can start with a null start item.");

            // A non-null result stops this loop and, through the foundItem checks, every loop
            // above it.
            ListViewExGroupItem foundItem = null;

            // Create a loop iterator depending on the search direction...
            int loopIterator = direction == FindMode.Next ? 0 : (items.Count - 1);

            // If we are the root loop and we don't have a start item, every item is searched from the first or
            // last item in the root, since startItem will only null out when rootLoop == true.
            if (startItem == null && rootLoop)
                state = SearchState.SearchStarted;

            // Enter loop...
            while (loopIterator >= 0 && loopIterator < items.Count && foundItem == null &&
                state != SearchState.SearchEnded)
            {
                // Get current item...
                ListViewExGroupItem currentItem = (ListViewExGroupItem)items[loopIterator];

                // Check to see wether the search should begin next iteration.
                if (currentItem == startItem)
                {
                    switch (state)
                    {
                        case SearchState.WaitingToStart:
                            state = SearchState.SearchStarted; // Start the search

                            // The start item itself isn't searched, but in a forward search its children are, 
                            // provided they aren't listed separately (e.g. the group is collapsed or has no ListView).
                            if (direction == FindMode.Next && currentItem.HasChildren &&
                                (currentItem.ListView == null || !currentItem.Expanded) &&
                                (state == SearchState.SearchStarted || currentItem.Contains(startItem)))
                            {
                                // state is already SearchStarted here, so every child of the start
                                // item is a candidate and the search moves into its hidden subtree
                                // first.
                                foundItem = AdvanceFind(false, currentItem.items, startItem,
                                    ref state, searchText, caseSensitive, direction);
                            }

                            break;
                        // The start item is reached only once per search; meeting it again would
                        // mean it appears twice in the tree.
                        case SearchState.SearchStarted:
                            throw new InvalidOperationException(
                                "Shouldn't reach start item after search started.");
                        case SearchState.SearchEnded:
                            throw new InvalidOperationException(
                                "Shouldn't reach start item after search complete.");
                        default:
                            throw new InvalidEnumArgumentException("state", (int)state, typeof(SearchState));
                    }
                }
                // Search for the item...
                else if (state == SearchState.SearchStarted)
                {
                    // If this is a backward search, check children before searching 
                    // this item...(since control is reversed in a backward search)
                    if (direction == FindMode.Previous && foundItem == null && currentItem.HasChildren)
                    {
                        // Only search children that aren't listed separately (collapsed, or not assigned to a list view)...
                        if (currentItem.ListView == null || !currentItem.Expanded)
                        {
                            // But wait, we don't want to go searching children when the start item is not
                            // a child of this group.
                            if (state == SearchState.SearchStarted || currentItem.Contains(startItem))
                            {
                                // In display order a group's children follow it, so walking
                                // backwards they come before the group and are tested first.
                                // Example: rows G, C1, C2 searched backwards from below are tested
                                // as C2, C1, then G.
                                foundItem = AdvanceFind(false, currentItem.items, startItem,
                                    ref state, searchText, caseSensitive, direction);
                            }
                        }
                    }

                    // If, at this point, we don't have an item, search for the needle...
                    if (foundItem == null)
                    {
                        if (ItemContainsText(currentItem, searchText, caseSensitive))
                            foundItem = currentItem;
                    }

                    // If this is a forward search, check children after searching 
                    // this item...(since control is reversed in a backward search)
                    if (direction == FindMode.Next && foundItem == null && currentItem.HasChildren)
                    {
                        // Only search children that aren't listed separately (collapsed, or not assigned to a list view)...
                        if (currentItem.ListView == null || !currentItem.Expanded)
                        {
                            // But wait, we don't want to go searching children when the start item is not
                            // a child of this group.
                            if (state == SearchState.SearchStarted || currentItem.Contains(startItem))
                            {
                                // Children follow the group in display order, so a forward search
                                // tests G, then C1 and C2, before moving on to G's next sibling.
                                foundItem = AdvanceFind(false, currentItem.items, startItem,
                                    ref state, searchText, caseSensitive, direction);
                            }
                        }
                    }
                }

                // Update the loop iterator...
                if (state != SearchState.SearchEnded)   // Don't advance if we're done...
                {
                    // Nested loops need no end handling here. The while condition drops them out
                    // once the index leaves the range, and state is left as it is, so the
                    // enclosing loop resumes with its next item.
                    switch (direction)
                    {
                        case FindMode.Next:
                            loopIterator++;

                            // Handle "root level" searches for starting and ending searches...
                            if (rootLoop && loopIterator == items.Count)
                            {
                                switch (state)
                                {
                                    // The start item never appeared in the root list or in any
                                    // subtree that was searched, so nothing could be tested and
                                    // the search ends with null.
                                    case SearchState.WaitingToStart:
                                        state = SearchState.SearchEnded;
                                        break;
                                    case SearchState.SearchStarted:
                                        state = SearchState.SearchEnded;    // End the search
                                        break;
                                    case SearchState.SearchEnded:
                                        throw new InvalidOperationException(
                                            "Unreachable code has been reached.");
                                    default:
                                        throw new InvalidEnumArgumentException("state", (int)state,
                                            typeof(SearchState));
                                }
                            }
                            break;
                        case FindMode.Previous:
                            loopIterator--;

                            // Handle "root level" searches for starting and ending searches...
                            if (rootLoop && loopIterator < 0)
                            {
                                switch (state)
                                {
                                    case SearchState.WaitingToStart:
                                        state = SearchState.SearchEnded;
                                        break;
                                    case SearchState.SearchStarted:
                                        state = SearchState.SearchEnded;    // End the search
                                        break;
                                    case SearchState.SearchEnded:
                                        throw new InvalidOperationException(
                                            "Unreachable code has been reached.");
                                    default:
                                        throw new InvalidEnumArgumentException("state", (int)state,
                                            typeof(SearchState));
                                }
                            }
                            break;
                        default:
                            throw new InvalidEnumArgumentException("direction", (int)direction,
                                typeof(FindMode));
                    }
                }
            }

            return foundItem;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:ListViewItem"/> is contained within this item.
        /// </summary>
        /// <param name="item">The item or sub item to search for.</param>
        /// <returns>true if this item contains the specifed item or sub item, otherwise false.</returns>
        public bool Contains(ListViewItem item)
        {
            // Only group items can be children, so any other ListViewItem yields false. The whole
            // subtree is searched depth-first, whether or not its groups are expanded.
            bool foundItem = false;

            if (item is ListViewExGroupItem)
            {
                if (items.Contains(item))
                    foundItem = true;
                else
                {
                    foreach (ListViewExGroupItem i in items)
                    {
                        if (i.Contains(item))
                        {
                            foundItem = true;
                            break;
                        }
                    }
                }
            }

            return foundItem;
        }

        /// <summary>
        /// Returns Rectangle.Empty when the item isn't on a ListViewEx; callers test Width and
        /// Height before using it.
        /// </summary>
        private Rectangle InternalGetSubItemRect(int subItem, ItemBoundsPortion portion)
        {
            Rectangle rect = Rectangle.Empty;
            ListViewEx listView = ListView as ListViewEx;
            if (listView != null)
            {
                rect = listView.InternalGetSubItemRect(Index, subItem, portion);
            }

            return rect;
        }

        /// <summary>
        /// Draws a ListViewExGroupItem on an <see cref="P:ListViewEx"/> control.
        /// </summary>
        public unsafe IntPtr Draw(Win32.NotifyMessageListViewCustomDraw* customDrawPointer,
            bool showFocusCues)
        {
            // Items not on a ListViewEx leave painting to the native control. Once this item
            // paints, SkipDefault is returned, even for cells it leaves blank.
            IntPtr drawReturnCode = (IntPtr)CustomDrawDoDefault;
            if (customDrawPointer == null)
                throw new ArgumentNullException("customDrawPointer", "customDrawPointer point to a valid object");

            ListViewEx listView = ListView as ListViewEx;
            if (listView != null)
            {
                drawReturnCode = (IntPtr)CustomDrawSkipDefault;

                Rectangle subItemRect, drawBounds;

                // Calculate draw bounds
                if (customDrawPointer->SubItem == 0)
                {
                    // The first column's text starts after the indent, glyph, state image and item
                    // icon, while the cell fill covers the column up to the label's right edge.
                    drawBounds = LabelBounds;
                    subItemRect = FirstColumn;
                }
                else
                {
                    // Columns past the last subitem have no text. They are covered by the widened
                    // last subitem below, so nothing is drawn for them.
                    if (customDrawPointer->SubItem >= SubItems.Count)
                        return drawReturnCode;

                    drawBounds = listView.InternalGetSubItemRect(Index, customDrawPointer->SubItem,
                        ItemBoundsPortion.Entire);
                    subItemRect = drawBounds;
                }

                // Extend the last drawn rectangle's right edge since it'll be truncated by 
                // WM_PAINT's PaintEventArgs.ClipRectangle if it has preceeding subitems...
                if (SubItems.Count < listView.Columns.Count &&
                    customDrawPointer->SubItem == SubItems.Count - 1)
                {
                    // Example: 4 columns and 2 subitems, with subitem 1 starting at x=100 and the
                    // last column ending at x=400, give a width of 300, so the row's fill and text
                    // reach the last column.
                    Rectangle lastColumnRect = listView.InternalGetSubItemRect(Index,
                        listView.Columns.Count - 1, ItemBoundsPortion.Entire);

                    drawBounds.Width = lastColumnRect.Right - drawBounds.Left;
                    subItemRect.Width = lastColumnRect.Right - subItemRect.Left;
                }

                // Create the graphics object
                Graphics g = Graphics.FromHdc(customDrawPointer->NotifyMessage.DeviceContext);
                // The clip set next is undone by Restore before the Graphics is disposed.
                GraphicsState gfxState = g.Save(); // Save GraphicsState

                g.IntersectClip(subItemRect);

                // Only draw in the clip area...
                if (!g.IsVisibleClipEmpty)
                {
                    // Create color objects
                    Color textBackgroundColor = Color.FromArgb(255, BackColor);
                    Color textForegroundColor = ForeColor;

                    // Setup subitem colors...
                    bool isItemSelected = listView.SelectedItems.Contains(this);

                    // Draw the background
                    if (isItemSelected && (listView.Focused || !listView.HideSelection))
                    {
                        // With PreserveRowColors a selected row keeps its own colours, swapped
                        // while the list is focused. When unfocused the colours stay unchanged and
                        // only the border below marks the selection.
                        if (!listView.PreserveRowColors)
                        {
                            // Use highlight colors to signify selection...
                            if (listView.Focused)
                            {
                                textBackgroundColor = SystemColors.Highlight;
                                textForegroundColor = SystemColors.HighlightText;
                            }
                            else
                            {
                                textBackgroundColor = SystemColors.ControlLight;
                                textForegroundColor = SystemColors.ControlDark;
                            }
                        }
                        else
                        {
                            // Use swapped colors to signify selection...
                            if (listView.Focused)
                            {
                                textForegroundColor = BackColor;
                                textBackgroundColor = ForeColor;
                            }
                        }
                    }
                    else
                    {
                        // Use custom subitem colors...
                        if (!UseItemStyleForSubItems && customDrawPointer->SubItem < SubItems.Count)
                        {
                            // Per-subitem colours apply only to unselected rows, and only when the
                            // item style isn't shared.
                            textBackgroundColor = SubItems[customDrawPointer->SubItem].BackColor;
                            textForegroundColor = SubItems[customDrawPointer->SubItem].ForeColor;
                        }
                    }

                    // Paint background...
                    SolidBrush backgroundBrush = new SolidBrush(textBackgroundColor);
                    g.FillRectangle(backgroundBrush, subItemRect);

                    // Draw explicit selection border...
                    if (listView.PreserveRowColors && isItemSelected)
                    {
                        // Bounds spans the whole row, but drawing is clipped to the current cell,
                        // so each subitem pass draws its own piece of the border.
                        g.DrawRectangle(new Pen(textForegroundColor, 2), Bounds);
                    }

                    // Dispose background resources...
                    backgroundBrush.Dispose();

                    // Headless draw...
                    if (customDrawPointer->SubItem == 0)
                    {
                        // GlyphImageList must hold at least two images: index 0 for an expanded
                        // group and index 1 for a collapsed one.
                        if (HasChildren && Collapsible && listView.ShowGlyphs != GlyphBehavior.Hide)
                        {
                            if (expanded == true)
                                g.DrawImageUnscaled(listView.GlyphImageList.Images[0], GlyphBounds);
                            else
                                g.DrawImageUnscaled(listView.GlyphImageList.Images[1], GlyphBounds);
                        }

                        // Draw the state icon...
                        if (StateImageIndex > -1 && listView.StateImageList != null &&
                            StateImageIndex < listView.StateImageList.Images.Count &&
                            listView.ShowStateImages != ImageBehavior.Hide)
                        {
                            listView.StateImageList.Draw(g, StateBounds.Location, StateImageIndex);
                        }

                        // Draw the item icon...
                        if (ImageIndex > -1 && listView.SmallImageList != null &&
                            ImageIndex < listView.SmallImageList.Images.Count &&
                            listView.ShowItemImages != ImageBehavior.Hide)
                        {
                            listView.SmallImageList.Draw(g, IconBounds.Location, ImageIndex);
                        }
                    }

                    // Draw text...
                    if (customDrawPointer->SubItem < SubItems.Count)
                    {
                        Font drawableFont = Font;
                        if (!UseItemStyleForSubItems && customDrawPointer->SubItem < SubItems.Count)
                        {
                            drawableFont = SubItems[customDrawPointer->SubItem].Font;
                        }

                        string drawableText = SubItems[customDrawPointer->SubItem].Text;

                        // Translate multi-line strings to a single-line representation...
                        int firstCrLfLocation = drawableText.IndexOfAny(new char[] { '\r', '\n' });
                        if (firstCrLfLocation != -1)
                        {
                            drawableText = drawableText.Substring(0, firstCrLfLocation);
                            drawableText += '…';    // Add an ellipsis to signify the multi-line's continuance
                        }

                        // NoPrefix draws '&' literally instead of as a mnemonic underline.
                        // EndEllipsis truncates text that is wider than drawBounds.
                        TextRenderer.DrawText(g, drawableText, drawableFont, drawBounds, textForegroundColor,
                            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    }

                    // Note: We do not include item.ImageList drawing since it's obsolete and there's limited subitem
                    // support anyway.

                    // Draw focus rectangle...
                    if (showFocusCues && listView.Focused && Focused)
                    {
                        Rectangle focusRect = listView.InternalGetSubItemRect(Index, 0,
                            ItemBoundsPortion.Entire);
                        // Keeps the dotted rectangle off the bottom pixel row, where the grid line
                        // is drawn.
                        if (listView.GridLines)
                            focusRect.Height -= 1;

                        if (focusRect.Width > 0 && focusRect.Height > 0)
                        {
                            ControlPaint.DrawFocusRectangle(g, focusRect);
                        }
                    }

                    // Draw grid lines
                    if (listView.GridLines)
                    {
                        // Right and Bottom are exclusive, hence the -1: the lines run along the
                        // last pixel row and column inside the cell.
                        using (Pen gridLines = new Pen(SystemColors.Control, 1))
                            g.DrawLines(gridLines, new Point[] {
                    new Point(subItemRect.Left, subItemRect.Bottom - 1),
                    new Point(subItemRect.Right - 1, subItemRect.Bottom - 1),
                    new Point(subItemRect.Right - 1, subItemRect.Top) });
                    }
                }

                // Restore and dispose GraphicsState
                g.Restore(gfxState);
                g.Dispose();
            }

            return drawReturnCode;
        }

        /// <summary>
        /// Expands all the children of this group (recursively) and allows them to be visible.
        /// </summary>
        public void ExpandAll()
        {
            // Sorting is locked so that rows inserted during expansion keep their tree positions.
            // This group expands before its children, so each child already has a row to insert
            // its own children beneath.
            if (HasChildren == true)
            {
                ListViewEx listView = ListView as ListViewEx;
                if (listView != null)
                    listView.LockSorting();

                Expand();

                // Expand each child...
                foreach (ListViewExGroupItem item in items)
                    item.ExpandAll();

                if (listView != null)
                    listView.UnlockSorting();
            }
        }

        /// <summary>
        /// Collapses all the children of this group (recursively) and forces them to be invisible.
        /// </summary>
        public void CollapseAll()
        {
            // Children collapse before this group, so each one removes its own descendants' rows
            // first. This group's Collapse then only has its direct children to remove.
            if (HasChildren == true)
            {
                // Prevent sorting when adding items...
                ListViewEx listView = ListView as ListViewEx;
                if (listView != null)
                    listView.LockSorting();

                // Collapse each child...
                foreach (ListViewExGroupItem item in items)
                    item.CollapseAll();

                Collapse();

                if (listView != null)
                    listView.UnlockSorting();
            }
        }

        /// <summary>
        /// Expands the tree node to show all children.
        /// </summary>
        public void Expand()
        {
            // Update all the parents
            if (Parent != null)
                Parent.Expand();

            // Expand children
            if (expanded == false && HasChildren && ListView != null)
            {
                // Notify external components 
                ListViewExGroupItemExpandEventArgs e = new ListViewExGroupItemExpandEventArgs(true);
                // The event fires before anything changes. A handler that sets Cancel leaves the
                // group collapsed, and the glyph is repainted either way.
                OnExpandCollapseItem(e);

                if (e.Cancel == false)
                {
                    // Set before Restore, which only inserts rows while expanded is true. Parents
                    // were expanded first, so this item is already listed and its Index is valid.
                    expanded = true;
                    Restore();
                }

                UpdateGlyph();
            }
        }

        /// <summary>
        /// Collapses the tree node, so all children are hidden.
        /// </summary>
        public void Collapse()
        {
            // A non-collapsible group never collapses.
            if (collapsible == true && expanded == true && HasChildren == true)
            {
                // Notify external components 
                ListViewExGroupItemExpandEventArgs e = new ListViewExGroupItemExpandEventArgs(false);
                OnExpandCollapseItem(e);

                if (e.Cancel == false)
                {
                    // Hide runs while expanded is still true, because Hide does nothing for a
                    // collapsed group.
                    Hide();
                    expanded = false;
                }

                UpdateGlyph();
            }
        }

        /// <summary>
        /// Shows a group that was hidden by the Hide() method...
        /// </summary>
        protected internal void Restore()
        {
            // Hide() doesn't imply expanded == false the way Collapse does, so only restore
            // children when this group is actually expanded.
            if (expanded == true && HasChildren == true && ListView != null)
            {
                // Children are only listed as rows when this item is in a list view.
                ListView.BeginUpdate();

                // Prevent sorting when adding items...
                ListViewEx listView = ListView as ListViewEx;
                if (listView != null)
                    listView.LockSorting();

                // Each child is inserted directly below this group, so inserting them in reverse
                // keeps their order: C goes in, then B above it, then A above both, giving A, B,
                // C. Each child's Restore runs right after its insert, which places its
                // descendants below it before the next sibling is inserted above.
                items.Reverse();    // Rearrange the items, since they're getting inserted recursively.
                foreach (ListViewExGroupItem item in items)
                {
                    ListView.Items.Insert(Index + 1, item);
                    item.Restore();
                }
                // Puts items back in display order, which ChildAdd relies on when it picks the
                // previous sibling.
                items.Reverse();    // Restore order back to normal...

                if (listView != null)
                    listView.UnlockSorting();

                ListView.EndUpdate();
            }
        }

        /// <summary>
        /// Hides a group and all of its children so that it is completely invisible...
        /// </summary>
        protected internal void Hide()
        {
            if (expanded == true && HasChildren == true && ListView != null)
            {
                ListView.BeginUpdate();

                // Prevent sorting when adding items...
                ListViewEx listView = ListView as ListViewEx;
                if (listView != null)
                    listView.LockSorting();

                // Holding list...
                ArrayList toRemove = new ArrayList();

                // Check for child's expanded state...
                bool hasFocus, isSelected;
                foreach (ListViewExGroupItem item in items)
                {
                    if (item.ListView != null)
                    {
                        // The child hides its own descendants first, while it is still listed.
                        item.Hide();

                        // Move focus and selection from the hidden child to this group
                        hasFocus = item.Focused;
                        isSelected = item.Selected;
                        // Focus and selection move to this group before the child's row
                        // disappears, so they are not lost with it.
                        if (hasFocus)
                            Focused = true;
                        if (isSelected)
                            Selected = isSelected;

                        // Actually remove sub items (not non-ListView group items)
                        item.Remove();
                    }
                    else
                    {
                        toRemove.Add(item);
                    }
                }

                // Enumerate remove list to avoid "collection modified" exceptions...
                foreach (ListViewExGroupItem item in toRemove)
                    ChildRemove(item);


                if (listView != null)
                    listView.UnlockSorting();

                ListView.EndUpdate();
            }
        }

        /// <summary>
        /// Ensures that this group is visible by going up the hierarchy to it's root parent and 
        /// expanding each item below so that all lower child items are visible (expanded).
        /// </summary>
        public override void EnsureVisible()
        {
            // Update all the parents
            if (Parent != null)
            {
                Parent.Expand();
            }

            base.EnsureVisible();
        }

        /// <summary>
        /// Adds a child to this group.
        /// </summary>
        /// <param name="item">The child to add.</param>
        public void Add(ListViewExGroupItem item)
        {
            // Goes through the Parent setter, which detaches the item from any previous parent and
            // calls ChildAdd. Adding an item to its current parent does nothing.
            item.Parent = this;
        }

        /// <summary>
        /// Removes a child from this group.
        /// </summary>
        /// <param name="item">The group to remove.</param>
        public void Remove(ListViewExGroupItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item", "Cannot be null");
            // Only direct children may be removed here; passing a grandchild throws.
            if (items.Contains(item) == false)
                throw new ArgumentOutOfRangeException("item",
                  "Item must be a child of the item from which it is being removed");
            // Else...
            item.Parent = null;
        }

        /// <summary>
        /// Removes all children from this group (recursively).
        /// </summary>
        public void RemoveAll()
        {
            if (ListView != null)
                ListView.BeginUpdate();

            // Enter recursion so we may remove all the child sub items...
            while (items.Count > 0)
            {
                // Remove shrinks items through ChildRemove, so index 0 is always the next child
                // and the loop ends when the list is empty. Each child's subtree is emptied before
                // the child itself is detached.
                ListViewExGroupItem item = items[0] as ListViewExGroupItem;
                item.RemoveAll();
                Remove(item);
            }

            if (ListView != null)
                ListView.EndUpdate();
        }

        /// <summary>
        /// Maintains the list of groups which are underneath this group and handles the automatic
        /// expanding of children when attached to a <see cref="P:ListView"/> control.
        /// </summary>
        /// <param name="item">The list view item to add to the group.</param>
        protected internal void ChildAdd(ListViewItem item)
        {
            // item.Remove takes the item off any list view it was on before it is reinserted at
            // its tree position.
            items.Add(item);
            if (item.ListView != null)
                item.Remove();

            // Insert it into the list at the correct location?
            if (ListView == null)
                expanded = false;
            else
            {
                if (expanded == true)
                {
                    // Calculate optimal insert location...
                    int insertLocation = Index;
                    // The new child goes below the last existing sibling and its listed descendants.
                    // Example: a group at row 4 whose last child is at row 5 puts the new child at
                    // row 6. The first child goes directly below the group.
                    if (items.Count > 1)
                    {
                        ListViewExGroupItem previousItem = items[items.Count - 2] as ListViewExGroupItem;
                        while (previousItem != null && previousItem.HasChildren &&
                            ((ListViewItem)previousItem.items[previousItem.items.Count - 1]).ListView != null)
                        {
                            previousItem = previousItem.items[previousItem.items.Count - 1] as ListViewExGroupItem;
                        }
                        if (previousItem != null)
                        {
                            insertLocation = previousItem.Index;
                        }
                    }

                    ListView.Items.Insert(insertLocation + 1, item);
                }
            }

            UpdateGlyph();
        }

        /// <summary>
        /// Maintains the list of groups which are underneath this group and handles the removal of 
        /// children from a <see cref="E:ListView"/> control.
        /// </summary>
        /// <param name="item">The list view item to remove from the group.</param>
        protected internal void ChildRemove(ListViewItem item)
        {
            items.Remove(item);
            // A collapsed group's children are not rows in the list view, so only the child list
            // changes.
            if (expanded == true && ListView != null)
                ListView.Items.Remove(item);

            UpdateGlyph();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:ListViewItem"/> instance
        /// contains the specified text.
        /// </summary>
        /// <param name="text">The text to search for.</param>
        /// <param name="caseSensitive">
        /// <c>true</c> to consider letter casing, otherwise <c>false</c>.
        /// </param>
        /// <returns>true if the text exists within the item, otherwise false</returns>
        public bool ContainsText(string text, bool caseSensitive)
        {
            return ItemContainsText(this, text, caseSensitive);
        }

        /// <summary>
        /// Searches the current item's child items for a list item that contains the specified text value.
        /// </summary>
        /// <param name="searchText">The text to search for.</param>
        /// <param name="caseSensitive"><b>true</b> to suggest whether the search should be case-sensitive; otherwise, <b>false</b>.</param>
        /// <param name="direction">The <see cref="T:FindMode"/> direction to search in.</param>
        /// <returns>
        /// The first <see cref="T:ListViewExGroupItem"/> that contains the specified text; 
        /// otherwise, null if no matching item is found.
        /// </returns>
        public ListViewExGroupItem Find(string searchText, bool caseSensitive, FindMode direction)
        {
            SearchState searchState = SearchState.WaitingToStart;
            return ListViewExGroupItem.AdvanceFind(true, items, null, ref searchState,
                searchText, caseSensitive, direction);
        }

        #endregion Methods

        #region Events

        /// <summary>
        /// Occurs when a <see cref="T:ListViewExGroupItem"/> is expanded or collapsed.
        /// </summary>
        [Browsable(true), CategoryAttribute("Behavior"), DescriptionAttribute(
          "Occurs when a group item is expanded.")]
        public event EventHandler<ListViewExGroupItemExpandEventArgs> ExpandCollapseItem;

        /// <summary>
        /// Raises the <see cref="P:ExpandCollapseItem"/> event.
        /// </summary>
        /// <param name="e">An <see cref="P:EventArgs"/> that contains the event data.</param>
        protected void OnExpandCollapseItem(ListViewExGroupItemExpandEventArgs e)
        {
            if (ExpandCollapseItem != null)
                ExpandCollapseItem(this, e);
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the <b>ListViewExGroupItem</b> parent of this group.
        /// </summary>
        public ListViewExGroupItem Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Assigning the current parent again is a no-op.
                if (value != parent)
                {
                    // Invalidate any previous level information
                    level = InvalidLevel;

                    // Remove this item from the old parent's list...
                    if (parent != null)
                    {
                        // Hide runs while this item is still listed and still a child, so its
                        // descendants' rows are removed first.
                        Hide();
                        parent.ChildRemove(this);
                    }

                    // Set the new owner...
                    parent = value;
                    InvalidateLevels();
                    if (value != null)
                    {
                        // The new parent then lists this item if that parent is expanded and in a
                        // list view.
                        parent.ChildAdd(this);
                    }
                }
            }
        }

        private void InvalidateLevels()
        {
            level = InvalidLevel;
            foreach (ListViewExGroupItem item in items)
                item.InvalidateLevels();
        }

        /// <summary>
        /// Gets a read-only value computed which represents the nested level of this group.
        /// </summary>
        public int Level
        {
            get
            {
                // Computed on first read and cached. Example: a root is 0, its child 1, and a
                // grandchild 2.
                if (level == InvalidLevel)
                {
                    level = 0;  // Zero with a null owner

                    if (parent != null)
                        level = parent.Level + 1;
                }
                return level;
            }
        }

        /// <summary>
        /// Gets a read-only collection of children defined by this group.
        /// </summary>
        public IList Children
        {
            get
            {
                // A read-only wrapper over the live list, so callers see later changes but cannot
                // modify it.
                return ArrayList.ReadOnly(items);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this group has children.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return items.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this group has children, and those children themselves have children.
        /// </summary>
        public bool HasGrandchildren
        {
            get
            {
                if (HasChildren)
                {
                    foreach (ListViewExGroupItem item in this.Children)
                    {
                        if (item.HasChildren)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this group is visible or invisible. Visiblity can include 
        /// or exclude all the child nodes underneath this group.
        /// </summary>
        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set
            {
                // Routed through Collapse and Expand so the event fires and rows are inserted or
                // removed. The value can stay unchanged if a handler cancels or the group isn't
                // collapsible.
                if (value != expanded)
                {
                    if (expanded == true)
                    {
                        // We are going to hide the child items...
                        Collapse();
                    }
                    else
                    {
                        // Show the items...
                        Expand();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this group can be collapsed. A group that is not 
        /// collapsible is expanded.
        /// </summary>
        public bool Collapsible
        {
            get
            {
                return collapsible;
            }

            set
            {
                // Making a collapsed group non-collapsible expands it, so a non-collapsible group
                // always shows its children.
                collapsible = value;

                // Force collapsibility holder
                if (collapsible == false && expanded == false)
                    Expand();
            }
        }

        /// <summary>
        /// Gets a read-only value indicating the amount of space to indent this tree node so that it 
        /// shows an appropriate amount of children, and is generally straightforward for users to use.
        /// </summary>
        public int Indent
        {
            get
            {
                // One row height of indent per level. Example: rows 16 pixels high at Level 2 give
                // 32 pixels.
                Rectangle gb = InternalGetSubItemRect(0, ItemBoundsPortion.Entire);
                return gb.Height * Level;
            }
        }

        /// <summary>
        /// Gets the bounding <see cref="T:Rectangle"/> for this node's expand/collapse glyph.
        /// </summary>
        public Rectangle GlyphBounds
        {
            get
            {
                ListViewEx listView = ListView as ListViewEx;
                Rectangle bounds = Rectangle.Empty;
                if (listView != null)
                {
                    if ((listView.ShowGlyphs == GlyphBehavior.Show) ||
                        (listView.ShowGlyphs == GlyphBehavior.ShowWithChildrenOnly && HasChildren))
                    {
                        // The glyph is a square as tall as the row, placed after the indent.
                        // Example: a row at x=0 with height 16 at Level 1 gives a 16×16 glyph at
                        // x=16. When glyphs are not shown the bounds stay Empty, so they add no
                        // width to the bounds that follow.
                        bounds = listView.InternalGetSubItemRect(
                            Index, 0, ItemBoundsPortion.Entire);
                        bounds.Width = bounds.Height;  // Make it square
                        bounds.Offset(Indent, 0);
                    }
                }

                return bounds;
            }
        }

        /// <summary>
        /// Gets the bounding <see cref="T:Rectangle"/> for this node's state image.
        /// </summary>
        public Rectangle StateBounds
        {
            get
            {
                ListViewEx listView = ListView as ListViewEx;
                Rectangle bounds = Rectangle.Empty;
                if (listView != null && listView.StateImageList != null)
                {
                    if ((listView.ShowStateImages == ImageBehavior.Show) ||
                       (listView.ShowStateImages == ImageBehavior.ShowWhenValidOnly && StateImageIndex > -1))
                    {
                        // Placed after the glyph. The bounds stay Empty, and so zero width, when
                        // state images are hidden or absent.
                        bounds = listView.InternalGetSubItemRect(
                            Index, 0, ItemBoundsPortion.Entire);
                        bounds.Width = bounds.Height;  // Make it square
                        bounds.Offset(Indent + GlyphBounds.Width, 0);
                    }
                }

                return bounds;
            }
        }

        /// <summary>
        /// Gets the bounding <see cref="T:Rectangle"/> for this node's image icon.
        /// </summary>
        public Rectangle IconBounds
        {
            get
            {
                ListViewEx listView = ListView as ListViewEx;
                Rectangle bounds = Rectangle.Empty;
                if (listView != null && listView.SmallImageList != null)
                {
                    if ((listView.ShowItemImages == ImageBehavior.Show) ||
                        (listView.ShowItemImages == ImageBehavior.ShowWhenValidOnly && ImageIndex > -1))
                    {
                        // Placed after the glyph and the state image.
                        bounds = listView.InternalGetSubItemRect(
                            Index, 0, ItemBoundsPortion.Entire);
                        bounds.Width = bounds.Height;  // Make it square
                        bounds.Offset(Indent + GlyphBounds.Width + StateBounds.Width, 0);
                    }
                }

                return bounds;
            }
        }

        /// <summary>
        /// Gets the bounding <see cref="T:Rectangle"/> for this node's text label.
        /// </summary>
        public Rectangle LabelBounds
        {
            get
            {
                Rectangle result = Rectangle.Empty, subItemRect = InternalGetSubItemRect(
                    0, ItemBoundsPortion.Entire);
                // The bounds are Rectangle.Empty when the item isn't on a ListViewEx, and the
                // label then stays Empty too.
                if (subItemRect.Width > 0 && subItemRect.Height > 0)
                {
                    int indentWidth = Indent + GlyphBounds.Width;
                    Rectangle iconBounds = IconBounds;
                    int iconWidth = iconBounds.Width + StateBounds.Width;
                    Rectangle labelRect = InternalGetSubItemRect(0, ItemBoundsPortion.Label);

                    result = labelRect;
                    // The label keeps the native label's right edge and starts after the indent,
                    // glyph and icons. Example: cell left at 0, native label from 20 to 120,
                    // indent plus glyph 32, icons 32: the label sits at x=64 with width 56 and
                    // ends at 120.
                    result.Location = new Point(subItemRect.X + indentWidth +
                        iconWidth, subItemRect.Y);
                    result.Width = (labelRect.Width - indentWidth) + labelRect.Left -
                        subItemRect.Left - iconWidth;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the bounding <see cref="T:Rectangle"/> for the first column since it uses different 
        /// logic from regular subitems.
        /// </summary>
        public Rectangle FirstColumn
        {
            get
            {
                // Create subitem rect
                ListViewEx listView = ListView as ListViewEx;
                Rectangle subRect = Rectangle.Empty;

                if (listView != null)
                {
                    Rectangle subItemRect = InternalGetSubItemRect(0, ItemBoundsPortion.Entire);
                    Rectangle labelRect = InternalGetSubItemRect(0, ItemBoundsPortion.Label);

                    subRect.Location = subItemRect.Location;
                    // The right edge is moved in to the label's right edge. Example: a cell from 0
                    // to 300 with the label ending at 120 gives a width of 120.
                    subRect.Width = subItemRect.Width - (subItemRect.Right - labelRect.Right);  // Trunc subitem to text size
                    subRect.Height = subItemRect.Height;
                }

                return subRect;
            }
        }
        #endregion Properties
        #region IComparable Members
        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the 
        /// instances. The integer returned has the following meanings:
        /// Value
        /// Meaning
        /// Less than 0 - This instance is less than value. 
        /// 0 - This instance is equal to value.
        /// Greater than 0 - This instance is greater than value.
        /// </returns>
        /// <remarks>
        /// This compareTo method includes code to handle comparisons across levels
        /// of the tree hierarchy and various validation checks.
        /// </remarks>
        public int CompareTo(object obj)
        {
            int result = 0;                            // -1 (obj goes before this object),
            // 0 (obj is equal to this object),
            // 1 (obj goes after this object)

            ListViewExGroupItem rhsGroup = obj as ListViewExGroupItem;
            ListViewItem item = obj as ListViewItem;
            // Anything that isn't a ListViewItem, null included, throws.
            if (item == null)
                throw new InvalidOperationException();

            // Parents might be null, so correct for that (to a level of zero, or root)
            int rhsGroupLevel = rhsGroup == null ? 0 : rhsGroup.Level;

            // Since we're dealing with relative heights, checking to make
            // sure that they belong to the same parent shouldn't be required since
            // they will share the same level. This also allows for proper sorting
            // throughout the tree hierarchy.
            if (rhsGroupLevel == this.Level)
            {
                // Items at the same level compare by ordinal text, so uppercase sorts before
                // lowercase: "Zeta" comes before "alpha". A plain ListViewItem counts as level 0.
                result = string.CompareOrdinal(this.Text, item.Text);
            }
            // Validate comparison is between the same levels (but not to compare to null in this level)
            else if (rhsGroup == null)
            {
                // Reached only when this item is deeper than level 0 and obj is a plain
                // ListViewItem, so Parent is non-null. The comparison climbs until the levels
                // meet.
                result = this.Parent.CompareTo(item);
            }
            // item is below this lhsGroup
            else if (this.Parent == rhsGroup)
            {
                // A child sorts after its direct parent and a parent before its child. Other pairs
                // at different levels compare as 0.
                result = 1;
            }
            // item is above this lhsGroup
            else if (rhsGroup.Parent == this)
            {
                result = -1;
            }

            return result;
        }
        #endregion
    }
}
