/*
 * Implements a vertical bar of selectable places between an up and a down scroll entry, with
 * scrolling, keyboard and mouse handling, tooltips and a context menu. All entries live in one
 * SortedList keyed by position identifier. The scroll entries are added with keys -2 and -1, and
 * the code treats positions 0 and 1 as those two entries, which holds while every place key is
 * above -1. startIndex, selectedIndex, hotIndex and pressedIndex are all positions in that list.
 * Settings changes and scrolling only call MarkLayoutDirty; RecalcLayout does the real layout at
 * the start of OnPaint, giving every button its bounds before it draws. Selection goes through
 * SelectPlaceByTrueIndex, which raises the cancellable SelectionChanging and then SelectionChange
 * or SelectionClick.
 */
namespace EvroRia.Windows.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Resources;
    using System.Security.Permissions;
    using System.Text;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using Common;
    using Common.Status;
    using Interfaces;
    using Reflection;
    using Runtime.InteropServices.Win32.User32;
    using Settings;
    using LicenseManager = EvroRia.Settings.LicenseManager;
    using ContentAlignment = System.Drawing.ContentAlignment;

    public sealed partial class PlacesBar : UserControl
    {
        /// <summary>
        /// Titles of the two scroll entries, drawn in updownFont; the constructor repeats the same
        /// literals.
        /// </summary>
        private const string upTitle = "5"; 
        private const string downTitle = "6"; 
        /// <summary>
        /// Pixels a pressed or selected button's image and text shift right and down; the same
        /// amount is reserved in the margins and the button height.
        /// </summary>
        private const int IndentWhenDepressed = 2;
        private const int AdditionalBorder = 2;
        /// <summary>
        /// Images are always drawn in a square of this size, so layout never depends on an image's
        /// own size.
        /// </summary>
        private const int ImageRenderEdgeLength = 32;
        /// <summary>
        /// When the inner button area is this wide or narrower, TextAndImages is shown as images
        /// only (see EffectiveView).
        /// </summary>
        private const int TextDisappearWidth = 64;

        private static readonly Font updownFont = new Font("Marlett", 10);
        private static readonly Size ImageRenderSize = new Size(ImageRenderEdgeLength, ImageRenderEdgeLength);

        #region Members for Layout
        /// <summary>
        /// Number of slots the layout fits, including one extra slot that lies only partly inside
        /// the area; -1 until the first layout.
        /// </summary>
        private int numberOfPlacePositions = -1;
        /// <summary>
        /// Position of the first place drawn; -1 until the first place is added, then FirstPlace or
        /// more.
        /// </summary>
        private int startIndex = -1;
        /// <summary>
        /// selectedIndex, hotIndex and pressedIndex are sorted-list positions with -1 for none; hot
        /// and pressed may also be 0 or 1 for the scroll entries.
        /// </summary>
        private int selectedIndex = -1;
        private int hotIndex = -1;
        private int pressedIndex = -1;
        /// <summary>
        /// Position whose tooltip text is currently set, so moving within the same button does not
        /// rebuild the text.
        /// </summary>
        private int infoIndex = -1;
        /// <summary>
        /// Hot position captured when the context menu opens; its Select item uses it later.
        /// </summary>
        private int contextIndex = -1;
        /// <summary>
        /// placesRectangle is the area between the scroll entries, border included.
        /// buttonsRectangle is that area shrunk by BorderThickness, and places draw and hit-test
        /// only inside it.
        /// </summary>
        private Rectangle placesRectangle = Rectangle.Empty;
        private Rectangle buttonsRectangle = Rectangle.Empty; 
        #endregion

        /// <summary>
        /// Set by MarkLayoutDirty and cleared by RecalcLayout; button bounds are only current after
        /// a recalculation.
        /// </summary>
        private bool layoutDirty;
        /// <summary>
        /// Width that fits the widest title measured so far; Add grows it and nothing shrinks it.
        /// </summary>
        private int idealWidth;
        /// <summary>
        /// True while the pressed button is under the pointer. It makes PlaceButton.Pressed true,
        /// and it lets a drag off the button drop the pressed look without releasing the press.
        /// </summary>
        private bool mouseDownOverPressedButton;
        private ToolTip buttonTooltips;
        private ContextMenu contextMenu;
        /// <summary>
        /// Holds the scroll entries and every place; the order of its Values is the position order
        /// that all index fields refer to.
        /// </summary>
        private readonly SortedList<int, IPlace> placeButtons =
            new SortedList<int, IPlace>();
        private readonly PlaceCollection placesWrapper;
        private Color watermarkForeColor;
        private Color watermarkBackColor;
        private Image watermark;
        private ContentAlignment watermarkAlignment = ContentAlignment.BottomRight;
        private ViewTypes viewType = ViewTypes.TextAndImages;
        private ButtonLayout buttonTextImageLayout = ButtonLayout.ImageBeforeText;

        public PlacesBar()
        {
            this.placesWrapper = new PlaceCollection(this);

            InitializeComponent();

            // All painting happens in OnPaint into an off-screen buffer.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            PlaceButton scrollUpButton = new PlaceButton(this, "5", "Scroll up");
            PlaceButton scrollDownButton = new PlaceButton(this, "6", "Scroll down");
            // Keys -2 and -1 put the scroll entries before every place key above -1, giving them
            // positions 0 (Up) and 1 (Down).
            this.placeButtons.Add((int)PlacePositions.Up - 2, scrollUpButton);
            this.placeButtons.Add((int)PlacePositions.Down - 2, scrollDownButton);
            // The watermark colours start as the control's own colours, so buttons look the same
            // until a watermark colour is set.
            this.watermarkBackColor = this.BackColor;
            this.watermarkForeColor = this.ForeColor;
            this.idealWidth = TextRenderer.MeasureText(upTitle, updownFont).Width +
                2 * PlacesBar.BorderThickness;

            // Subscribes to license changes only at run time, not in the designer.
            if (System.ComponentModel.LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                LicenseManager.GlobalInstance.KeysChanged += this.LicenseKeysChanged;
            }
        }

        /// <summary>
        /// A license change can disable the selected place, so the selection moves to the next
        /// enabled one. The whole bar is repainted either way, since Enabled of any button may have
        /// changed.
        /// </summary>
        private void LicenseKeysChanged(object sender, EventArgs e)
        {
            if (!this.GetButton(this.SelectedIndex + (int)PlacePositions.FirstPlace).Enabled)
            {
                this.SelectNext();
            }

            this.Invalidate();
        }

        /// <summary>
        /// Layout is recalculated first so every button has current bounds. The scroll entries draw
        /// outside the clip. Places are then clipped to buttonsRectangle, which cuts the partial
        /// last slot at the border. The loop stops at the last slot or the last entry, whichever
        /// comes first.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.RecalcLayout();
            Rectangle clipRect = e.ClipRectangle;

            if (clipRect.Width > 0 && e.ClipRectangle.Height > 0)
            {
                this.DrawBorder(e.Graphics);
                this.DrawBackground(e.Graphics);
                this.GetButton((int)PlacePositions.Up).Draw(e.Graphics);
                this.GetButton((int)PlacePositions.Down).Draw(e.Graphics);

                GraphicsState gState = e.Graphics.Save();
                e.Graphics.SetClip(this.buttonsRectangle);

                for (int i = this.startIndex;
                    i >= (int)PlacePositions.FirstPlace &&
                    i < this.startIndex + this.numberOfPlacePositions &&
                    i < this.placeButtons.Count;
                    i++)
                {
                    this.GetButton(i).Draw(e.Graphics);
                }

                e.Graphics.Restore(gState);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Places the watermark image at its natural size at one of nine positions in
        /// buttonsRectangle and clips it to that area. With buttonsRectangle at x 2, width 100 and
        /// a watermark 40 pixels wide, centred alignments put it at x 32 and right alignments at x
        /// 62; an image larger than the area is cut.
        /// </summary>
        private void DrawWatermark(Graphics graphics)
        {
            if (this.watermark != null)
            {
                GraphicsState gState = graphics.Save();
                graphics.SetClip(this.buttonsRectangle);
                Rectangle rect = new Rectangle(this.buttonsRectangle.Location,
                    this.watermark.Size);

                switch (this.watermarkAlignment)
                {
                    case ContentAlignment.TopLeft:
                        {
                            rect.X = this.buttonsRectangle.X;
                            rect.Y = this.buttonsRectangle.Y;
                            break;
                        }
                    case ContentAlignment.TopCenter:
                        {
                            rect.X = this.buttonsRectangle.X +
                                (this.buttonsRectangle.Width - this.watermark.Width) / 2;
                            rect.Y = this.buttonsRectangle.Y;
                            break;
                        }
                    case ContentAlignment.TopRight:
                        {
                            rect.X = this.buttonsRectangle.Right - this.watermark.Width;
                            rect.Y = this.buttonsRectangle.Y;
                            break;
                        }
                    case ContentAlignment.MiddleLeft:
                        {
                            rect.X = this.buttonsRectangle.X;
                            rect.Y = this.buttonsRectangle.Y +
                                (this.buttonsRectangle.Height - this.watermark.Height) / 2;
                            break;
                        }
                    case ContentAlignment.MiddleCenter:
                        {
                            rect.X = this.buttonsRectangle.X +
                                (this.buttonsRectangle.Width - this.watermark.Width) / 2;
                            rect.Y = this.buttonsRectangle.Y +
                                (this.buttonsRectangle.Height - this.watermark.Height) / 2;
                            break;
                        }
                    case ContentAlignment.MiddleRight:
                        {
                            rect.X = this.buttonsRectangle.Right - this.watermark.Width;
                            rect.Y = this.buttonsRectangle.Y +
                                (this.buttonsRectangle.Height - this.watermark.Height) / 2;
                            break;
                        }
                    case ContentAlignment.BottomLeft:
                        {
                            rect.X = this.buttonsRectangle.X;
                            rect.Y = this.buttonsRectangle.Bottom - this.watermark.Height;
                            break;
                        }
                    case ContentAlignment.BottomCenter:
                        {
                            rect.X = this.buttonsRectangle.X +
                                (this.buttonsRectangle.Width - this.watermark.Width) / 2;
                            rect.Y = this.buttonsRectangle.Bottom - this.watermark.Height;
                            break;
                        }
                    case ContentAlignment.BottomRight:
                        {
                            rect.X = this.buttonsRectangle.Right - this.watermark.Width;
                            rect.Y = this.buttonsRectangle.Bottom - this.watermark.Height;
                            break;
                        }
                }

                graphics.DrawImage(this.watermark, rect);
                graphics.Restore(gState);
            }
        }

        /// <summary>
        /// Without a watermark, the fill takes the theme's rebar band colour when available, else
        /// BackColor; with a watermark it uses watermarkBackColor. The watermark is drawn after the
        /// fill and before the buttons, which OnPaint draws afterwards.
        /// </summary>
        private void DrawBackground(Graphics graphics)
        {
            Color backBrushColor = this.BackColor;

            if (this.watermark == null)
            {
                if (VisualStyleRenderer.IsSupported &&
                    VisualStyleRenderer.IsElementDefined(VisualStyleElement.Rebar.Band.Normal))
                {
                    VisualStyleRenderer rebarRenderer = new VisualStyleRenderer(
                        VisualStyleElement.Rebar.Band.Normal);
                    backBrushColor = rebarRenderer.GetColor(ColorProperty.FillColorHint);
                }
            }
            else
            {
                backBrushColor = this.watermarkBackColor;
            }           

            using (SolidBrush backBrush = new SolidBrush(backBrushColor))
            {
                graphics.FillRectangle(backBrush, this.buttonsRectangle);
            }

            this.DrawWatermark(graphics);
        }

        /// <summary>
        /// Frames placesRectangle only, so the scroll entries sit outside the frame. The themed
        /// path draws a flat line in the text box border colour, and the fallback draws a sunken 3D
        /// border.
        /// </summary>
        private void DrawBorder(Graphics graphics)
        {
            Color borderColor = ControlPaint.Dark(this.BackColor);
            VisualStyleElement visualStyle = VisualStyleElement.TextBox.TextEdit.Normal;

            if (!this.Enabled)
            {
                visualStyle = VisualStyleElement.TextBox.TextEdit.Disabled;
            }

            if (VisualStyleRenderer.IsSupported && 
                VisualStyleRenderer.IsElementDefined(visualStyle))
            {
                VisualStyleRenderer renderer = new VisualStyleRenderer(visualStyle);
                borderColor = renderer.GetColor(ColorProperty.BorderColor);
                ControlPaint.DrawBorder(graphics, this.placesRectangle, borderColor,
                    ButtonBorderStyle.Solid);
            }
            else
            {
                ControlPaint.DrawBorder3D(graphics, this.placesRectangle, Border3DStyle.Sunken);
            }
        }

        /// <summary>
        /// Scrolling up is possible when earlier places exist or when the first shown place is only
        /// partly visible.
        /// </summary>
        private bool CanScrollUp()
        {
            bool scrollUpEnabled = false;

            if ((this.startIndex > (int)PlacePositions.FirstPlace) ||
                (this.NumberOfVisiblePlaces > 0 && 
                this.GetButton(this.startIndex).Visibility == ButtonVisibility.Partial))
            {
                scrollUpEnabled = true;
            }

            return scrollUpEnabled;
        }

        /// <summary>
        /// Scrolling down is possible while the slots (partial slot included) do not reach the end
        /// of the list, or while the last shown place is partly visible. With 8 entries, startIndex
        /// 2 and 5 slots, 7 &lt; 8, so scrolling down is allowed.
        /// </summary>
        private bool CanScrollDown()
        {
            bool scrollDownEnabled = false;

            if ((this.startIndex + this.numberOfPlacePositions < this.placeButtons.Count) ||
                (this.NumberOfVisiblePlaces > 0 &&
                this.GetButton(this.LastVisiblePlaceIndex).Visibility == ButtonVisibility.Partial))
            {
                scrollDownEnabled = true;
            }

            return scrollDownEnabled;
        }

        /// <summary>
        /// Moves the hot highlight to index, and -1 clears it. A disabled button can only become
        /// hot while the bar is unfocused, so mouse hover still highlights it but keyboard
        /// navigation does not land on it. The current hot button is cleared and repainted before
        /// the new one is set; asking for the current hot index clears it and sets it again.
        /// </summary>
        private void TrackHotButton(int index)
        {
            if ((index < 0) || this.GetButton(index).Enabled || !this.Focused)
            {
                if (index < this.placeButtons.Count)
                {
                    if ((this.hotIndex != index && index < 0) || this.hotIndex >= 0)
                    {
                        Rectangle oldRect = this.GetButton(this.hotIndex).Bounds;
                        this.hotIndex = -1;
                        this.Invalidate(oldRect);
                    }

                    if (this.hotIndex != index && index >= 0)
                    {
                        this.hotIndex = index;
                        Rectangle newRect = this.GetButton(this.hotIndex).Bounds;
                        this.Invalidate(newRect);
                    }
                }
            }
        }

        /// <summary>
        /// Records index as pressed, with -1 releasing; a disabled target is ignored. The previous
        /// pressed button is released and repainted before the new one is set, and
        /// mouseDownOverPressedButton is set with it so Pressed reads true at once.
        /// </summary>
        private void PressButton(int index)
        {
            PlaceButton button = this.GetButton(index);

            if (button == null || button.Enabled)
            {
                if (this.pressedIndex != index)
                {
                    if (index < 0 || this.pressedIndex >= 0)
                    {
                        this.mouseDownOverPressedButton = false;
                        PlaceButton oldButton = this.GetButton(this.pressedIndex);
                        this.pressedIndex = -1;
                        this.Invalidate(oldButton.Bounds);
                    }
                }

                if (index >= 0 && this.pressedIndex != index)
                {
                    this.pressedIndex = index;
                    this.mouseDownOverPressedButton = true;
                    Rectangle newRect = this.GetButton(this.pressedIndex).Bounds;
                    this.Invalidate(newRect);
                }
            }
        }

        /// <summary>
        /// Walks forward from the current selection, wrapping from the last place to the first, and
        /// selects the first enabled place, trying each place once. With 4 places and place 3
        /// selected, it tries 0, 1, 2 and then 3. With nothing selected it starts at 0.
        /// </summary>
        public void SelectNext()
        {
            int newIndex = this.SelectedIndex;

            for (int i = 0; i < this.placesWrapper.Count; i++)
            {
                if ((newIndex + 1) >= this.placesWrapper.Count)
                {
                    newIndex = 0;
                }
                else
                {
                    newIndex++;
                }

                if (this.GetButton(newIndex + (int)PlacePositions.FirstPlace).Enabled)
                {
                    this.SelectedIndex = newIndex;
                    break;
                }
            }
        }

        /// <summary>
        /// Same walk backwards, wrapping from the first place to the last.
        /// </summary>
        public void SelectPrevious()
        {
            int newIndex = this.SelectedIndex;

            for (int i = 0; i < this.placesWrapper.Count; i++)
            {
                if ((newIndex - 1) < 0)
                {
                    newIndex = this.placesWrapper.Count - 1;
                }
                else
                {
                    newIndex--;
                }

                if (this.GetButton(newIndex + (int)PlacePositions.FirstPlace).Enabled)
                {
                    this.SelectedIndex = newIndex;
                    break;
                }
            }
        }

        /// <summary>
        /// Takes a list index from Places; out-of-range values are ignored without error.
        /// </summary>
        public void SelectPlace(int index)
        {
            if (index >= 0 && index < this.Places.Count)
            {
                this.SelectPlaceByTrueIndex(index + (int)PlacePositions.FirstPlace);
            }
        }

        /// <summary>
        /// Only a different, enabled target changes the selection. SelectionChanging can cancel it;
        /// otherwise the old button is repainted unselected, the new one is scrolled into view and
        /// repainted, and SelectionChange fires. Reselecting the current place, or aiming at a
        /// disabled one, raises SelectionClick for the current selection instead.
        /// </summary>
        private void SelectPlaceByTrueIndex(int index)
        {
            int oldIndex = this.selectedIndex;
            int newIndex = index;

            if (oldIndex != newIndex &&
                this.GetButton(newIndex).Enabled)
            {
                PlacesBarCancelEventArgs e = new PlacesBarCancelEventArgs(this.GetButton(newIndex));
                this.OnSelectionChanging(e);

                if (!e.Cancel)
                {
                    if ((oldIndex >= (int)PlacePositions.FirstPlace) &&
                        (this.GetButton(oldIndex).Visibility != ButtonVisibility.NotVisible))
                    {
                        this.selectedIndex = -1;
                        this.Invalidate(this.GetButton(oldIndex).Bounds);
                    }

                    this.selectedIndex = newIndex;
                    // EnsureVisible may scroll, which marks the layout dirty and repaints the
                    // whole bar.
                    this.EnsureVisible(this.selectedIndex);

                    if (this.GetButton(this.selectedIndex).Visibility != ButtonVisibility.NotVisible)
                    {
                        this.Invalidate(this.GetButton(this.selectedIndex).Bounds);
                    }

                    this.OnSelectionChanged(new PlacesBarEventArgs(
                        this.GetButton(this.selectedIndex)));
                }
            }
            else
            {
                this.OnSelectionClicked(new PlacesBarEventArgs(
                    this.GetButton(this.selectedIndex)));
            }
        }

        /// <summary>
        /// Keyboard step upward for the hot highlight. From the first shown place it scrolls up one
        /// and stays on the new first place, and from the up entry it goes to the first shown
        /// place. With no hot place, or the down entry hot, it starts one above the selection, or
        /// at the last shown place when nothing is selected. Otherwise it moves one position up.
        /// </summary>
        private void MoveUp()
        {
            if (this.placeButtons.Count > 0)
            {
                int index = this.hotIndex;

                if (this.hotIndex == this.startIndex)
                {
                    this.ScrollUp(1);
                    index = this.startIndex;
                }
                else if (index < (int)PlacePositions.FirstPlace)
                {
                    if (index == (int)PlacePositions.Up)
                    {
                        index = this.startIndex;
                    }
                    else
                    {
                        if (this.selectedIndex < 0)
                        {
                            index = this.LastVisiblePlaceIndex;
                        }
                        else
                        {
                            if (this.selectedIndex == (int)PlacePositions.FirstPlace)
                            {
                                index = this.selectedIndex;
                            }
                            else
                            {
                                index = this.selectedIndex - 1;
                            }
                        }
                    }
                }
                else
                {
                    index--;
                }

                this.TrackHotButton(index);
            }
        }

        /// <summary>
        /// Mirror of MoveUp. From the last shown place it scrolls down one, and from the down entry
        /// it goes to the last shown place. With no hot place it starts after the selection,
        /// staying on it when it is the last entry, or at the first shown place when nothing is
        /// selected. If the target is only partly visible, the bar scrolls down one more.
        /// </summary>
        private void MoveDown()
        {
            if (this.placeButtons.Count > 0)
            {
                int index = this.hotIndex;

                if (this.hotIndex == this.LastVisiblePlaceIndex)
                {
                    this.ScrollDown(1);
                    index = this.LastVisiblePlaceIndex;
                }
                else if (index < (int)PlacePositions.FirstPlace)
                {
                    if (index == (int)PlacePositions.Down)
                    {
                        index = this.LastVisiblePlaceIndex;
                    }
                    else
                    {
                        if (this.selectedIndex < 0)
                        {
                            index = this.startIndex;
                        }
                        else if (this.selectedIndex == this.placeButtons.Count - 1)
                        {
                            index = this.selectedIndex;
                        }
                        else
                        {
                            index = this.selectedIndex + 1;
                        }
                    }
                }
                else
                {
                    index++;
                }

                if (this.GetButton(index).Visibility == ButtonVisibility.Partial)
                {
                    this.ScrollDown(1);
                }

                this.TrackHotButton(index);
            }
        }

        /// <summary>
        /// Scrolls until a place is fully visible; scroll entries, out-of-range positions and fully
        /// visible places are left alone. The distance is the gap to the shown range, plus one when
        /// the edge place is partial: with startIndex 6 partly visible and index 4, it scrolls up
        /// 3.
        /// </summary>
        private void EnsureVisible(int index)
        {
            if (index >= (int)PlacePositions.FirstPlace &&
                index < this.placeButtons.Count &&
                this.GetButton(index).Visibility != ButtonVisibility.Full)
            {
                if (index < this.startIndex)
                {
                    uint increment = (uint)(this.startIndex - index);

                    if (this.GetButton(this.startIndex).Visibility == ButtonVisibility.Partial)
                    {
                        increment++;
                    }

                    this.ScrollUp(increment);
                }
                else if (index > this.LastVisiblePlaceIndex)
                {
                    uint increment = (uint)(index - this.LastVisiblePlaceIndex);

                    if (this.GetButton(this.LastVisiblePlaceIndex).Visibility == ButtonVisibility.Partial)
                    {
                        increment++;
                    }

                    this.ScrollDown(increment);
                }

                this.MarkLayoutDirty();
            }
        }

        /// <summary>
        /// Moves the first shown place up by places, with 0 meaning to the top, and clamps at
        /// FirstPlace. int minus uint is evaluated as long, so startIndex 3 with places 5 gives -2
        /// and clamps to 2 instead of wrapping. Nothing happens when CanScrollUp is false.
        /// </summary>
        private void ScrollUp(uint places)
        {
            if (this.CanScrollUp())
            {
                if (places == 0 || this.startIndex - places < (int)PlacePositions.FirstPlace)
                {
                    this.startIndex = (int)PlacePositions.FirstPlace;
                }
                else
                {
                    this.startIndex -= (int)places;
                }

                this.MarkLayoutDirty();
            }
        }

        /// <summary>
        /// Moves down by places, with 0 meaning to the end. The end is Count minus the number of
        /// shown places, one further when the last shown place at that start is partial. With 10
        /// entries, 5 shown and startIndex 3, asking for 4 gives 7 &gt; 5, so startIndex becomes 5
        /// before the partial check.
        /// </summary>
        private void ScrollDown(uint places)
        {
            if (this.CanScrollDown())
            {
                if (places == 0 || this.startIndex + places >
                    this.placeButtons.Count - this.NumberOfVisiblePlaces)
                {
                    this.startIndex = this.placeButtons.Count - this.NumberOfVisiblePlaces;

                    if (this.GetButton(this.LastVisiblePlaceIndex).Visibility == ButtonVisibility.Partial)
                    {
                        this.startIndex++;
                    }
                }
                else
                {
                    this.startIndex += (int)places;
                }

                this.MarkLayoutDirty();
            }
        }

        /// <summary>
        /// Returns the position under (x, y), or -1. Inside buttonsRectangle only shown places are
        /// tested, and outside it only the two scroll entries, so a point on the border between
        /// them hits nothing.
        /// </summary>
        private int HitTest(int x, int y)
        {
            int index = -1;

            if (this.buttonsRectangle.Contains(x, y))
            {
                for (int i = this.startIndex; 
                     i >= (int)PlacePositions.FirstPlace && i <= this.LastVisiblePlaceIndex; 
                     i++)
                {
                    PlaceButton button = this.GetButton(i);
                    Rectangle bounds = button.Bounds;

                    if (bounds.Contains(x, y))
                    {
                        index = i;
                        break;
                    }
                }
            }
            else
            {
                Rectangle bounds = this.GetButton((int)PlacePositions.Up).Bounds;

                if (bounds.Contains(x, y))
                {
                    index = (int)PlacePositions.Up;
                }
                else
                {
                    bounds = this.GetButton((int)PlacePositions.Down).Bounds;

                    if (bounds.Contains(x, y))
                    {
                        index = (int)PlacePositions.Down;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Invalidates only on the first call after a layout, so repeated changes cost one repaint.
        /// </summary>
        private void MarkLayoutDirty()
        {
            if (!this.layoutDirty)
            {
                this.layoutDirty = true;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Runs from OnPaint. The scroll entries take full-width strips at the top and bottom,
        /// sized from the arrow text plus margins. The places area fills the rest, with
        /// buttonsRectangle inside its border. Slots stack from startIndex at one button height
        /// each, and places outside the slots get empty bounds so hit tests and visibility skip
        /// them.
        /// </summary>
        private void RecalcLayout()
        {
            if (this.layoutDirty && this.placeButtons.Count > 0)
            {
                int buttonHeight;

                using (Graphics graphics = this.CreateGraphics())
                {
                    Size standardButtonsSize = TextRenderer.MeasureText(upTitle + downTitle, PlacesBar.updownFont);

                    // With arrow text 13 pixels high and BorderThickness 2, each scroll strip is
                    // 13 + 2*(2+2) = 21 pixels.
                    int upDownHeight = standardButtonsSize.Height +
                        (PlacesBar.BorderThickness + AdditionalBorder) * 2;

                    Rectangle upRectColumn = new Rectangle(0, 0, 0, 0);
                    upRectColumn.Height = upDownHeight;
                    upRectColumn.Width = this.ClientRectangle.Width;
                    upRectColumn.X = this.ClientRectangle.X;
                    upRectColumn.Y = this.ClientRectangle.Y;
                    PlaceButton upButton = this.placeButtons.Values[(int)PlacePositions.Up] as PlaceButton;
                    upButton.Bounds = upRectColumn;

                    Rectangle downRectColumn = new Rectangle(0, 0, 0, 0);
                    downRectColumn.Height = upDownHeight;
                    downRectColumn.Width = this.ClientRectangle.Width;
                    downRectColumn.X = this.ClientRectangle.X;
                    downRectColumn.Y = this.ClientRectangle.Bottom - upDownHeight;
                    PlaceButton downButton = this.placeButtons.Values[(int)PlacePositions.Down] as PlaceButton;
                    downButton.Bounds = downRectColumn;

                    this.placesRectangle.Height = this.ClientRectangle.Height - (2 * upDownHeight);
                    this.placesRectangle.Width = this.ClientRectangle.Width;
                    this.placesRectangle.X = this.ClientRectangle.X;
                    this.placesRectangle.Y = upRectColumn.Bottom;

                    this.buttonsRectangle = this.placesRectangle;
                    this.buttonsRectangle.Inflate(-PlacesBar.BorderThickness, -PlacesBar.BorderThickness);

                    buttonHeight = this.GetButtonHeight(graphics);

                    // The + 1 adds a slot that is only partly inside the area. With a 300-pixel
                    // places area, BorderThickness 2 and 48-pixel buttons: (300 - 4) / 48 = 6.17,
                    // truncated to 6, plus 1 gives 7.
                    this.numberOfPlacePositions = (int)((this.placesRectangle.Height - 2.0 *
                        PlacesBar.BorderThickness) / buttonHeight) + 1;

                    // The minimum size fits one image with margins across, and both scroll strips
                    // plus one button down.
                    this.MinimumSize = new Size(
                        ImageRenderSize.Width + 2 * (PlacesBar.BorderThickness + AdditionalBorder),
                        (upDownHeight + PlacesBar.BorderThickness) * 2 + buttonHeight);

                    Rectangle buttonRect = this.buttonsRectangle;
                    buttonRect.Height = buttonHeight;

                    for (int i = (int)PlacePositions.FirstPlace; i < this.placeButtons.Count; i++)
                    {
                        PlaceButton button = this.placeButtons.Values[i] as PlaceButton;

                        if ((i >= this.startIndex) &&
                            (i < this.startIndex + this.numberOfPlacePositions))
                        {
                            button.Bounds = buttonRect;
                            buttonRect.Offset(0, buttonHeight);
                        }
                        else
                        {
                            button.Bounds = Rectangle.Empty;
                        }
                    }
                }

                // Cleared before the fill-up check below, so the ScrollUp there can mark the
                // layout dirty again and the nested call redoes it.
                this.layoutDirty = false;

                // When the list ends above the bottom with room for at least one more button, it
                // scrolls up to fill the gap and lays out again. A 100-pixel gap with 48-pixel
                // buttons scrolls 100 / 48 + 0.5 = 2.58, truncated to 2. If ScrollUp cannot move,
                // layoutDirty stays false and the nested call does nothing.
                if (this.GetButton(this.placeButtons.Count - 1).Visibility == ButtonVisibility.Full ||
                    this.NumberOfVisiblePlaces == 0)
                {
                    if (this.NumberOfVisiblePlaces < this.numberOfPlacePositions &&
                        this.placeButtons.Count - (int)PlacePositions.FirstPlace >= this.NumberOfVisiblePlaces)
                    {
                        if (this.buttonsRectangle.Bottom - this.GetButton(this.placeButtons.Count - 1).Bounds.Bottom >= buttonHeight)
                        {
                            this.ScrollUp((uint)(
                                (this.buttonsRectangle.Bottom - this.GetButton(
                                this.placeButtons.Count - 1).Bounds.Bottom) /
                                buttonHeight + 0.5));
                            this.RecalcLayout();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The height is the margins on both sides (BorderThickness + 4, twice) plus the content.
        /// Text alone reserves two lines and images 32 pixels; when both are shown they are stacked
        /// or side by side depending on the layout. With BorderThickness 2, text 15 high,
        /// ImageBeforeText and both shown: 12 + max(32, 30) = 44.
        /// </summary>
        private int GetButtonHeight(Graphics graphics)
        {
            int buttonHeight = (PlacesBar.BorderThickness + AdditionalBorder + IndentWhenDepressed) * 2;
            int standardTextHeight = this.GetStandardTextHeight(graphics);

            switch (this.buttonTextImageLayout)
            {
                case ButtonLayout.ImageAboveText:
                    {
                        switch (this.EffectiveView)
                        {
                            case ViewTypes.TextAndImages:
                                {
                                    buttonHeight += PlacesBar.ImageRenderSize.Height + 
                                        standardTextHeight + 2;
                                    break;
                                }
                            case ViewTypes.Text:
                                {
                                    buttonHeight += standardTextHeight * 2;
                                    break;
                                }
                            case ViewTypes.Images:
                                {
                                    buttonHeight += PlacesBar.ImageRenderSize.Height;
                                    break;
                                }
                        }

                        break;
                    }
                case ButtonLayout.ImageBeforeText:
                    {
                        switch (this.EffectiveView)
                        {
                            case ViewTypes.TextAndImages:
                                {
                                    buttonHeight += Math.Max(PlacesBar.ImageRenderSize.Height, 
                                        standardTextHeight * 2);
                                    break;
                                }
                            case ViewTypes.Text:
                                {
                                    buttonHeight += standardTextHeight * 2;
                                    break;
                                }
                            case ViewTypes.Images:
                                {
                                    buttonHeight += PlacesBar.ImageRenderSize.Height;
                                    break;
                                }
                        }

                        break;
                    }
            }

            return buttonHeight;
        }

        private int GetStandardTextHeight(Graphics graphics)
        {
            // Font height at the device's vertical resolution, rounded up.
            return (int)Math.Ceiling(this.Font.GetHeight(graphics.DpiY));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.MarkLayoutDirty();
        }

        /// <summary>
        /// A theme change can alter BorderThickness and the renderers' colours, so the layout is
        /// redone.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            const int WM_THEMECHANGED = 0x31a; 

            switch (m.Msg)
            {
                case WM_THEMECHANGED:
                    {
                        this.MarkLayoutDirty();
                        break;
                    }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Finds a place through Equals and selects it. Update first paints any pending changes, so
        /// layout and bounds are current before the selection invalidates them.
        /// </summary>
        public void SelectMatch(IPlace place)
        {
            if (place == null)
            {
                throw new ArgumentNullException("place");
            }

            int index = this.placeButtons.IndexOfValue(place);

            if (index >= (int)PlacePositions.FirstPlace)
            {
                this.Update();
                this.SelectPlaceByTrueIndex(index);
            }
        }

        /// <summary>
        /// Looks the place up by its identifier key instead of by value; unknown identifiers give
        /// -1 and are ignored.
        /// </summary>
        public void SelectMatch(PanelIdentifier panelIdentifier)
        {
            int index = this.placeButtons.IndexOfKey((int)panelIdentifier);

            if (index >= (int)PlacePositions.FirstPlace)
            {
                this.Update();
                this.SelectPlaceByTrueIndex(index);
            }
        }

        /// <summary>
        /// Constructing the button applies the view visibility check, which throws for hidden
        /// views. Identifier keys must be unique, so a second place with the same identifier throws
        /// ArgumentException. The first place added becomes both the first shown and the selected
        /// place, without raising selection events.
        /// </summary>
        public IPlace Add(PanelAttribute panelInfo)
        {
            PlaceButton button = new PlaceButton(this, panelInfo);

            if (this.placeButtons.ContainsKey((int)panelInfo.PositionIdentifier))
            {
                throw new ArgumentException(
                    "Cannot of more that one panel with a specific position hint value",
                    "panelInfo");
            }

            this.placeButtons.Add((int)panelInfo.PositionIdentifier, button);

            if (this.placeButtons.Count > (int)PlacePositions.FirstPlace)
            {
                if (this.startIndex < (int)PlacePositions.FirstPlace)
                {
                    this.startIndex = (int)PlacePositions.FirstPlace;
                }

                if (this.selectedIndex < (int)PlacePositions.FirstPlace)
                {
                    this.selectedIndex = (int)PlacePositions.FirstPlace;
                }
            }

            // idealWidth grows to the widest title plus the border on both sides.
            SizeF measuredSize = TextRenderer.MeasureText(button.Title, this.Font);

            if (measuredSize.Width > this.idealWidth)
            {
                this.idealWidth = (int)(measuredSize.Width + 0.5) +
                    2 * PlacesBar.BorderThickness;
            }

            this.MarkLayoutDirty();

            return button;
        }

        /// <summary>
        /// Returns null for any position outside the list, -1 included.
        /// </summary>
        private PlaceButton GetButton(int index)
        {
            PlaceButton button = null;

            if (index >= 0 && index < this.placeButtons.Count)
            {
                button = this.placeButtons.Values[index] as PlaceButton;
            }

            return button;
        }

        /// <summary>
        /// While the left button is held and the space key state is non-negative, only the pressed
        /// look follows the pointer on and off the pressed button. Otherwise the pointer updates
        /// the tooltip and the hot highlight.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            const int VK_SPACE = 0x20;
            int index = this.HitTest(e.X, e.Y);

            if ((e.Button == MouseButtons.Left) &&
                (NativeMethods.NativeGetKeyState(VK_SPACE) >= 0))
            {
                if (this.pressedIndex >= 0)
                {
                    if (index == pressedIndex)
                    {
                        if (!this.mouseDownOverPressedButton)
                        {
                            this.mouseDownOverPressedButton = true;
                            this.Invalidate(this.GetButton(this.pressedIndex).Bounds);
                        }
                    }
                    else
                    {
                        if (this.mouseDownOverPressedButton)
                        {
                            this.mouseDownOverPressedButton = false;
                            this.Invalidate(this.GetButton(this.pressedIndex).Bounds);
                        }
                    }
                }
            }
            else
            {
                this.StartInfoTip(index);
                this.TrackHotButton(index);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Leaving the bar clears both the tooltip and the hot highlight.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            this.StartInfoTip(-1);
            this.TrackHotButton(-1);
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Scrolls by the system's wheel line count per event, whatever the size of the delta.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (e.Delta != 0)
            {
                if (e.Delta > 0)
                {
                    this.ScrollUp((uint)SystemInformation.MouseWheelScrollLines);
                }
                else if (e.Delta < 0)
                {
                    this.ScrollDown((uint)SystemInformation.MouseWheelScrollLines);
                }
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events coming after the pointer leaves the bar. A
        /// press on a scroll entry scrolls one step at once and starts the repeat timer.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Capture = true;
                int index = this.HitTest(e.X, e.Y);
                this.PressButton(index);

                if (index == (int)PlacePositions.Up && this.CanScrollUp())
                {
                    this.ScrollUp(1);
                    SetScrollTimer(this.scrollUpTimer, ScrollTimerSetting.Start);
                }
                else if (index == (int)PlacePositions.Down && this.CanScrollDown())
                {
                    this.ScrollDown(1);
                    SetScrollTimer(this.scrollDownTimer, ScrollTimerSetting.Start);
                }
            }
        }

        /// <summary>
        /// Selection happens only when the button is released over the same place it was pressed
        /// on; the press is released in every case.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.Capture = false;
            int index = this.HitTest(e.X, e.Y);

            if ((index >= 0) &&
                (index == this.pressedIndex) &&
                (index >= (int)PlacePositions.FirstPlace) &&
                (index <= this.placeButtons.Count))
            {
                this.SelectPlaceByTrueIndex(index);
            }

            this.PressButton(-1);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Start waits 250 ms per KeyboardDelay step plus one, which is 250 to 1000 ms for delays 0
        /// to 3. Continue repeats faster as KeyboardSpeed rises: speed 31 gives 33 ms and speed 0
        /// gives 405 ms. Stop, or any other value, disables the timer.
        /// </summary>
        private static void SetScrollTimer(
            System.Windows.Forms.Timer timer,
            ScrollTimerSetting setting)
        {
            int interval = 0;

            switch (setting)
            {
                case ScrollTimerSetting.Start:
                    {
                        interval = 250 * (SystemInformation.KeyboardDelay + 1);
                        break;
                    }
                case ScrollTimerSetting.Continue:
                    {
                        interval = (31 - SystemInformation.KeyboardSpeed) * 12 + 33;
                        break;
                    }
                case ScrollTimerSetting.Stop:
                default:
                    {
                        interval = 0;
                        break;
                    }
            }

            if (interval > 0)
            {
                timer.Interval = interval;
                timer.Enabled = true;
            }
            else
            {
                timer.Enabled = false;
            }
        }

        /// <summary>
        /// Repeats only while the up entry still reads as pressed; once the pointer leaves it the
        /// timer stops and does not restart if the pointer comes back.
        /// </summary>
        private void scrollUpTimer_Tick(object sender, EventArgs e)
        {
            if (this.GetButton((int)PlacePositions.Up).Pressed)
            {
                this.ScrollUp(1);
                SetScrollTimer(this.scrollUpTimer, ScrollTimerSetting.Continue);
            }
            else
            {
                SetScrollTimer(this.scrollUpTimer, ScrollTimerSetting.Stop);
            }
        }

        /// <summary>
        /// Same repeat rule for the down entry.
        /// </summary>
        private void scrollDownTimer_Tick(object sender, EventArgs e)
        {
            if (this.GetButton((int)PlacePositions.Down).Pressed)
            {
                this.ScrollDown(1);
                SetScrollTimer(this.scrollDownTimer, ScrollTimerSetting.Continue);
            }
            else
            {
                SetScrollTimer(this.scrollDownTimer, ScrollTimerSetting.Stop);
            }
        }

        /// <summary>
        /// On focus, the hot highlight goes to the selection, or to the first shown place when
        /// nothing is selected. Update paints first so EnsureVisible works with current bounds.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (this.hotIndex < 0)
            {
                if (this.selectedIndex < 0)
                {
                    this.TrackHotButton(this.startIndex);
                }
                else
                {
                    this.TrackHotButton(this.selectedIndex);
                }

                this.Update();
                this.EnsureVisible(this.hotIndex);
            }

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.TrackHotButton(-1);
            base.OnLostFocus(e);
        }

        /// <summary>
        /// These keys are claimed so they reach OnKeyDown instead of moving focus between controls.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            bool isInputKey = false;

            switch (keyData)
            {
                case Keys.Space:
                case Keys.Prior:
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    {
                        isInputKey = true;
                        break;
                    }
                default:
                    {
                        isInputKey = base.IsInputKey(keyData);
                        break;
                    }
            }

            return isInputKey;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                case Keys.Up:
                    {
                        this.MoveUp();
                        break;
                    }
                case Keys.Right:
                case Keys.Down:
                    {
                        this.MoveDown();
                        break;
                    }
                // Page keys scroll by the number of shown places and move the hot highlight to the
                // new first shown place.
                case Keys.Prior:
                    {
                        this.ScrollUp((uint)this.NumberOfVisiblePlaces);
                        this.TrackHotButton(this.startIndex);
                        break;
                    }
                case Keys.Next:
                    {
                        this.ScrollDown((uint)this.NumberOfVisiblePlaces);
                        this.TrackHotButton(this.startIndex);
                        break;
                    }
                // Home and End scroll to the ends (0 meaning all the way) and put the hot
                // highlight on the first or last entry.
                case Keys.Home:
                    {
                        this.ScrollUp(0);
                        this.TrackHotButton((int)PlacePositions.FirstPlace);
                        break;
                    }
                case Keys.End:
                    {
                        this.ScrollDown(0);
                        this.TrackHotButton(this.placeButtons.Count - 1);
                        break;
                    }
                // Space on a scroll entry presses it and scrolls one step, and on a place it
                // selects the place; OnKeyUp releases the press.
                case Keys.Space:
                    {
                        switch (this.hotIndex)
                        {
                            case (int)PlacePositions.Up:
                                {
                                    this.PressButton(this.hotIndex);
                                    this.ScrollUp(1);
                                    break;
                                }
                            case (int)PlacePositions.Down:
                                {
                                    this.PressButton(this.hotIndex);
                                    this.ScrollDown(1);
                                    break;
                                }
                            default:
                                {
                                    if (this.hotIndex >= (int)PlacePositions.FirstPlace)
                                    {
                                        this.SelectPlaceByTrueIndex(this.hotIndex);
                                    }

                                    break;
                                }
                        }

                        break;
                    }
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // The press is kept while the left mouse button is down, so releasing space does
                // not cancel a mouse press.
                case Keys.Space:
                    {
                        if ((Control.MouseButtons & MouseButtons.Left) != 
                            MouseButtons.Left)
                        {
                            this.PressButton(-1);
                        }

                        break;
                    }
                // Opens the context menu at the hot button, or at the selected one when nothing is
                // hot, after scrolling it into view and painting so its bounds are current; with
                // neither it opens at the control's corner.
                case Keys.Apps:
                    {
                        e.Handled = true;
                        Point contextMenuPoint = new Point(0, 0);

                        if (this.hotIndex == -1 && this.selectedIndex != -1)
                        {
                            this.EnsureVisible(this.selectedIndex);
                            this.Update();
                            Rectangle tabRectangle = this.GetButton(this.selectedIndex).Bounds;
                            contextMenuPoint = tabRectangle.Location;
                        }
                        else if (this.hotIndex != -1)
                        {
                            this.EnsureVisible(this.hotIndex);
                            this.Update();
                            contextMenuPoint = this.GetButton(this.hotIndex).Bounds.Location;
                        }

                        this.ContextMenu.Show(this, contextMenuPoint);
                        break;
                    }
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// One tooltip serves the whole control, and its text is swapped per button. The text is
        /// the description with the shortcut in parentheses, preceded by the title on its own line
        /// when the last paint cut the title off or text is hidden. For a cut-off title "Orders",
        /// description "Open list" and shortcut F5, it reads "Orders", a line break, then "Open
        /// list (F5)". An empty description puts the title directly before the shortcut.
        /// </summary>
        private void StartInfoTip(int index)
        {
            if (index != this.infoIndex)
            {
                PlaceButton button = this.GetButton(index);
                IPlace v = button;

                if (v == null)
                {
                    this.buttonTooltips.SetToolTip(this, "");
                    this.buttonTooltips.Active = false;
                    this.infoIndex = -1;
                }
                else
                {
                    StringBuilder infoText = new StringBuilder(v.Description);

                    if (button.Shortcut != Keys.None)
                    {
                        infoText.Append(" (");

                        infoText.Append(
                            TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(
                            button.Shortcut));

                        infoText.Append(")");
                    }

                    if (button.IncludeTitleInTooltip)
                    {
                        // Insert at the beginning.
                        if (v.Description.Length > 0)
                        {
                            infoText.Insert(0, "\n");
                        }

                        infoText.Insert(0, v.Title);
                    }

                    this.buttonTooltips.SetToolTip(this, infoText.ToString());
                    this.buttonTooltips.Active = true;
                    this.infoIndex = index;
                }
            }
        }

        /// <summary>
        /// Uses the position saved when the menu opened, not the current hot index.
        /// </summary>
        private void OnSelectClick(Object sender, EventArgs e)
        {
            this.SelectPlaceByTrueIndex(this.contextIndex);
        }

        /// <summary>
        /// Each Go To item's Index equals its place's list index, because the popup adds the items
        /// in order.
        /// </summary>
        private void OnChildClick(Object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            if (menuItem != null)
            {
                this.SelectPlace(menuItem.Index);
            }
        }

        /// <summary>
        /// Prepares the menu each time it opens. Select is enabled only for a hot place that is not
        /// selected, and the scroll items follow CanScrollUp and CanScrollDown. The Go To submenu
        /// is rebuilt from the places, with items enabled by access level alone; it keeps its
        /// designer item when there are no places. Check marks follow the view and layout, and an
        /// unset view is logged and reset to TextAndImages.
        /// </summary>
        private void OnPopupContextMenu(Object sender, EventArgs e)
        {
            this.contextIndex = this.hotIndex;

            this.selectMenu.Enabled =
                this.contextIndex >= (int)PlacePositions.FirstPlace &&
                this.contextIndex != this.selectedIndex;

            this.scrollupMenu.Enabled = this.CanScrollUp();
            this.scrolldownMenu.Enabled = this.CanScrollDown();
            this.homeMenu.Enabled = this.CanScrollUp();
            this.endMenu.Enabled = this.CanScrollDown();

            if (this.placeButtons.Count > (int)PlacePositions.FirstPlace)
            {
                this.gotoMenu.MenuItems.Clear();

                for (int i = 0; i < this.Places.Count; i++)
                {
                    MenuItem menuItem = new MenuItem(this.Places[i].Title, this.OnChildClick);
                    menuItem.RadioCheck = true;
                    menuItem.Checked = i == this.SelectedIndex;
                    menuItem.Enabled = LicenseManager.GlobalInstance.AccessLevel >= this.Places[i].MinAccessLevel;
                    this.gotoMenu.MenuItems.Add(i, menuItem);
                }
            }

            switch (this.viewType)
            {
                case ViewTypes.TextAndImages:
                    {
                        this.bothMenu.Checked = true;
                        this.textOnlyMenu.Checked = false;
                        this.imagesOnlyMenu.Checked = false;
                        break;
                    }
                case ViewTypes.Text:
                    {
                        this.bothMenu.Checked = false;
                        this.textOnlyMenu.Checked = true;
                        this.imagesOnlyMenu.Checked = false;
                        break;
                    }
                case ViewTypes.Images:
                    {
                        this.bothMenu.Checked = false;
                        this.textOnlyMenu.Checked = false;
                        this.imagesOnlyMenu.Checked = true;
                        break;
                    }
                case ViewTypes.None:
                    {
                        StatusLog.Add(new StatusMessage(
                            "View type not set.",
                            StatusMessageType.Exception, this));

                        this.View = ViewTypes.TextAndImages;
                        goto case ViewTypes.TextAndImages;
                    }
                default:
                    {
                        throw new InvalidOperationException("Unknown view type.");
                    }
            }

            switch (this.buttonTextImageLayout)
            {
                case ButtonLayout.ImageBeforeText:
                    {
                        this.horizontalMenu.Checked = true;
                        this.verticalMenu.Checked = false;
                        break;
                    }
                case ButtonLayout.ImageAboveText:
                    {
                        this.horizontalMenu.Checked = false;
                        this.verticalMenu.Checked = true;
                        break;
                    }
            }
        }

        private void OnClickScrollUp(Object sender, EventArgs e)
        {
            this.ScrollUp(1);
        }

        private void OnClickScrollDown(Object sender, EventArgs e)
        {
            this.ScrollDown(1);
        }

        private void OnClickHome(Object sender, EventArgs e)
        {
            this.ScrollUp(0);
        }

        private void OnClickEnd(Object sender, EventArgs e)
        {
            this.ScrollDown(0);
        }

        private void OnClickTextOnly(Object sender, EventArgs e)
        {
            this.View = ViewTypes.Text;
        }

        private void OnClickImagesOnly(Object sender, EventArgs e)
        {
            this.View = ViewTypes.Images;
        }

        private void OnClickBoth(Object sender, EventArgs e)
        {
            this.View = ViewTypes.TextAndImages;
        }

        private void OnClickHorizontal(Object sender, EventArgs e)
        {
            this.ButtonTextImageLayout = ButtonLayout.ImageBeforeText;
        }

        private void OnClickVertical(Object sender, EventArgs e)
        {
            this.ButtonTextImageLayout = ButtonLayout.ImageAboveText;
        }

        /// <summary>
        /// Positions in the sorted list: 0 and 1 are the scroll entries and places start at 2. Many
        /// offsets and tests use FirstPlace, so these values must stay in step with the
        /// constructor's keys.
        /// </summary>
        private enum PlacePositions
        {
            Up,
            Down,
            FirstPlace
        }

        /// <summary>
        /// Result of PlaceButton.Visibility; Partial marks a place that is shown but cut by the
        /// edge of the area.
        /// </summary>
        private enum ButtonVisibility
        {
            NotVisible,
            Partial,
            Full
        }

        private enum ScrollTimerSetting
        {
            Start,
            Continue,
            Stop
        }
    }
}
