/*
 * Defines the entries of the PlacesBar control. Place holds the fixed description of one entry and
 * decides equality between entries. PlaceButton adds drawing and state queries that read the
 * owning bar's private fields. A button finds its own position by searching the bar's sorted list
 * for itself. Its selected, hot, pressed, enabled and visible states all come from comparing that
 * position with the bar's index fields, so a button stores only its bounds, a notification count
 * and a tooltip flag. The bar assigns Bounds during layout and then calls Draw, which paints
 * background, image and title in that order; DrawTitle also records whether the title was cut off,
 * which the bar's tooltip code reads afterwards.
 */
namespace EvroRia.Windows.Forms
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using Common;
    using Common.Status;
    using EvroRia.Interfaces;
    using Reflection;
    using Settings;

    public sealed partial class PlacesBar : UserControl
    {
        /// <summary>
        /// Describes one entry, and only Data can change after construction. Equality and hashing
        /// use title, description and Data, so two entries built from attributes with the same
        /// title, description and type compare equal even when their identifiers differ.
        /// </summary>
        private abstract class Place : IPlace, IEquatable<Place>
        {
            private readonly int minAccessLevel;
            private readonly string title;
            private readonly string description;
            private readonly Keys shortcut;
            private readonly Image image;
            private readonly PanelIdentifier identifier;
            /// <summary>
            /// Holds the attribute's Type for entries built from a PanelAttribute and stays null
            /// for the scroll entries; it takes part in equality and the hash code.
            /// </summary>
            private Object data;

            public Place(PanelAttribute panelInfo)
            {
                // Visibility is checked before any field is set, so an entry whose view is hidden
                // is never constructed; the bar's Add lets this exception reach its caller.
                bool isVisible = ApplicationInformation.IsViewVisible(panelInfo.PositionIdentifier);

                if (!isVisible)
                {
                    throw new InvalidOperationException("Access level is too low to perform the operation.");
                }
                
                this.minAccessLevel = panelInfo.MinAccessLevel;
                this.title = panelInfo.Title;
                this.description = panelInfo.Description;
                this.data = panelInfo.Type;
                this.shortcut = panelInfo.Shortcut;
                this.image = panelInfo.Image;
                this.identifier = panelInfo.PositionIdentifier;
            }

            /// <summary>
            /// Used for the two scroll entries: identifier, image and data keep their defaults and
            /// MinAccessLevel stays 0.
            /// </summary>
            protected Place(string title, string description)
            {
                this.title = title;
                this.description = description;
                this.shortcut = Keys.None;
            }

            /// <summary>
            /// Routes to the typed Equals; an object that is not a Place becomes null there and
            /// compares unequal.
            /// </summary>
            public override bool Equals(Object obj)
            {
                bool equals = false;

                if (obj != null)
                {
                    Place other = obj as Place;
                    equals = this.Equals(other);
                }

                return equals;
            }

            /// <summary>
            /// Combines the same three fields that Equals compares, so equal entries hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return this.title.GetHashCode() ^ 
                    this.description.GetHashCode() ^ 
                    this.data.GetHashCode();
            }

            public abstract void Notify(int notificationCount);

            public int MinAccessLevel
            {
                get
                {
                    return this.minAccessLevel;
                }
            }

            public String Title
            {
                get
                {
                    return this.title;
                }
            }

            public String Description
            {
                get
                {
                    return this.description;
                }
            }

            public Object Data
            {
                get
                {
                    return this.data;
                }

                set
                {
                    this.data = value;
                }
            }

            public Keys Shortcut
            {
                get
                {
                    return this.shortcut;
                }
            }

            public Image Image
            {
                get
                {
                    return this.image;
                }
            }

            public PanelIdentifier Identifier
            {
                get
                {
                    return this.identifier;
                }
            }

            #region IEquatable<Place> Members

            /// <summary>
            /// Compares title, description and Data in turn, each pair either both null or equal by
            /// its own Equals; MinAccessLevel, shortcut, image and identifier are ignored. The
            /// bar's SortedList lookups by value go through Equals, so an entry equal to an earlier
            /// one reports that earlier one's position.
            /// </summary>
            public virtual bool Equals(Place other)
            {
                bool equals = false;

                if (other != null)
                {
                    if ((this.title != null && this.title.Equals(other.title)) ||
                        (this.title == null && other.title == null))
                    {
                        if ((this.description != null && this.description.Equals(other.description)) ||
                            (this.description == null && other.description == null))
                        {
                            if ((this.data != null && this.data.Equals(other.data)) ||
                                (this.data == null && other.data == null))
                            {
                                equals = true;
                            }
                        }
                    }
                }

                return equals;
            }
            #endregion
        }

        /// <summary>
        /// Adds position-dependent state and painting to a Place. It keeps a reference to its bar
        /// and reads the bar's private index fields directly, so it only works inside that bar.
        /// </summary>
        private class PlaceButton : Place
        {
            /// <summary>
            /// Written by DrawTitle on each paint and read by the bar when it builds a tooltip, so
            /// it reflects the most recent paint of this button.
            /// </summary>
            private bool includeTitleInTooltip;
            /// <summary>
            /// Shared by every button and created on first use by the properties below; both stay
            /// null until then.
            /// </summary>
            private static ImageAttributes disabledImageAttr;
            private static ImageAttributes coldImageAttr;
            private enum ImageDrawState
            {
                Disabled,
                Hot,
                Cold
            }

            /// <summary>
            /// Used for the scroll entries and for ImageAboveText: text is centred both ways and
            /// cut with an ellipsis when it is too long.
            /// </summary>
            private static TextFormatFlags StringFormatVertical =
                TextFormatFlags.EndEllipsis |
                TextFormatFlags.HorizontalCenter |
                TextFormatFlags.VerticalCenter |
                TextFormatFlags.PreserveGraphicsClipping;

            private static TextFormatFlags StringFormatHorizontal =
                TextFormatFlags.EndEllipsis |
                TextFormatFlags.VerticalCenter |
                TextFormatFlags.PreserveGraphicsClipping;

            private readonly PlacesBar parent;
            /// <summary>
            /// Empty until the bar's layout assigns it; buttons outside the shown range get
            /// Rectangle.Empty again.
            /// </summary>
            private Rectangle bounds = new Rectangle(0, 0, 0, 0);
            /// <summary>
            /// Count painted as a badge over the image; only values above zero draw it.
            /// </summary>
            private int notificationCount;

            public PlaceButton(PlacesBar parent, PanelAttribute source)
                : base(source)
            {
                if (parent == null)
                {
                    throw new ArgumentNullException("parent", "Parent cannot be null.");
                }

                this.parent = parent;
            }

            public PlaceButton(PlacesBar parent, string title, string description)
                : base(title, description)
            {
                if (parent == null)
                {
                    throw new ArgumentNullException("parent", "Parent cannot be null.");
                }

                this.parent = parent;
            }

            public Rectangle Bounds
            {
                get
                {
                    return this.bounds;
                }

                set
                {
                    this.bounds = value;
                }
            }

            public bool IncludeTitleInTooltip
            {
                get
                {
                    return this.includeTitleInTooltip;
                }
            }

            /// <summary>
            /// Position of this button in the bar's sorted list, the index every bar field uses: 0
            /// and 1 for the scroll entries, 2 onwards for places. It is found by a linear search
            /// that matches through Equals, so each call costs time in proportion to the number of
            /// entries.
            /// </summary>
            private int Index
            {
                get
                {
                    return this.parent.placeButtons.IndexOfValue(this);
                }
            }

            private bool IsUpDownArrow
            {
                get
                {
                    int index = this.Index;
                    return (index == (int)PlacePositions.Up) ||
                        (index == (int)PlacePositions.Down);
                }
            }

            /// <summary>
            /// A place counts as selected only when the bar's selectedIndex is a place position; a
            /// scroll entry is never selected.
            /// </summary>
            private bool Selected
            {
                get
                {
                    return this.parent.selectedIndex >= (int)PlacePositions.FirstPlace && 
                        this.parent.selectedIndex == this.Index;
                }
            }

            private bool Hot
            {
                get
                {
                    return this.parent.hotIndex > -1 && 
                        this.parent.hotIndex == this.Index;
                }
            }

            /// <summary>
            /// True only while this is the pressed button and mouseDownOverPressedButton is set;
            /// dragging the pointer off the button makes this false without clearing pressedIndex.
            /// </summary>
            public bool Pressed
            {
                get
                {
                    if (this.parent.pressedIndex > -1 &&
                        this.parent.pressedIndex == this.Index)
                    {
                        return this.parent.mouseDownOverPressedButton;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Always false while the bar is disabled. The up entry also needs CanScrollUp and the
            /// down entry CanScrollDown. Every entry needs the license access level to reach
            /// MinAccessLevel and its view to be visible, so the result can change when license
            /// keys change without any call here.
            /// </summary>
            public bool Enabled
            {
                get
                {
                    if (this.parent.Enabled)
                    {
                        int index = this.Index;

                        if (index != (int)PlacePositions.Up || this.parent.CanScrollUp())
                        {
                            if (index != (int)PlacePositions.Down || this.parent.CanScrollDown())
                            {
                                return LicenseManager.GlobalInstance.AccessLevel >= this.MinAccessLevel &&
                                    ApplicationInformation.IsViewVisible(this.Identifier);
                            }
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Scroll entries are always Full. A place is NotVisible outside
            /// startIndex..LastVisiblePlaceIndex. Inside that range it is Full when its bounds fit
            /// inside the bar's buttonsRectangle, and Partial otherwise; the extra slot that layout
            /// adds at the bottom is Partial because clipping cuts it off.
            /// </summary>
            public ButtonVisibility Visibility
            {
                get
                {
                    ButtonVisibility tabVisibility = ButtonVisibility.NotVisible;

                    if (this.IsUpDownArrow)
                    {
                        tabVisibility = ButtonVisibility.Full;
                    }
                    else
                    {
                        int index = this.Index;

                        if (index >= this.parent.startIndex && index <= this.parent.LastVisiblePlaceIndex)
                        {
                            if (this.parent.buttonsRectangle.Contains(this.Bounds))
                            {
                                tabVisibility = ButtonVisibility.Full;
                            }
                            else
                            {
                                tabVisibility = ButtonVisibility.Partial;
                            }
                        }
                    }

                    return tabVisibility;
                }
            }

            /// <summary>
            /// Stores the count and repaints just this button's area; the badge appears on the next
            /// paint.
            /// </summary>
            public override void Notify(int notificationCount)
            {
                this.notificationCount = notificationCount;
                this.parent.Invalidate(this.Bounds);
            }

            /// <summary>
            /// Maps the state to a toolbar button element. Pressed gives Pressed, unless the button
            /// is also selected and not hot. Selected without hot gives Checked, hot without
            /// selected gives Hot, and selected and hot gives HotChecked; anything else gives
            /// Normal. A disabled button shows Pressed if selected and Disabled otherwise. Null
            /// means there are no visual styles or the element is undefined, and the draw methods
            /// then fall back to ControlPaint.
            /// </summary>
            private VisualStyleRenderer GetRenderer()
            {
                if (VisualStyleRenderer.IsSupported)
                {                    
                    VisualStyleElement element = VisualStyleElement.ToolBar.Button.Normal;

                    if (this.Enabled)
                    {
                        if (this.Pressed && (!this.Selected || this.Hot))
                        {
                            element = VisualStyleElement.ToolBar.Button.Pressed;
                        }
                        else if (this.Selected && (!this.Hot || !VisualStyleRenderer.IsSupported))
                        {
                            element = VisualStyleElement.ToolBar.Button.Checked;
                        }
                        else if (this.Hot && (!this.Selected || !VisualStyleRenderer.IsSupported))
                        {
                            element = VisualStyleElement.ToolBar.Button.Hot;
                        }
                        else if (!this.Pressed)
                        {
                            if (this.Selected && this.Hot)
                            {
                                element = VisualStyleElement.ToolBar.Button.HotChecked;
                            }
                            else
                            {
                                element = VisualStyleElement.ToolBar.Button.Normal;
                            }
                        }
                    }
                    else
                    {
                        if (this.Selected)
                        {
                            element = VisualStyleElement.ToolBar.Button.Pressed;
                        }
                        else
                        {
                            element = VisualStyleElement.ToolBar.Button.Disabled;
                        }
                    }

                    if (VisualStyleRenderer.IsElementDefined(element))
                    {
                        return new VisualStyleRenderer(element);
                    }
                }

                return null;
            }

            /// <summary>
            /// Scroll entries always use the vertical flags; an unknown layout value is logged and
            /// treated like ImageBeforeText.
            /// </summary>
            private TextFormatFlags StringFormat
            {
                get
                {
                    if (this.IsUpDownArrow)
                    {
                        return PlaceButton.StringFormatVertical;
                    }

                    switch (this.parent.buttonTextImageLayout)
                    {
                        case ButtonLayout.ImageAboveText:
                            {
                                return PlaceButton.StringFormatVertical;
                            }
                        case ButtonLayout.ImageBeforeText:
                            {
                                return PlaceButton.StringFormatHorizontal;
                            }
                        default:
                            {
                                StatusLog.Add(new StatusMessage(
                                    "Unknown layout.",
                                    StatusMessageType.Exception, this));

                                goto case ButtonLayout.ImageBeforeText;
                            }
                    }
                }
            }

            /// <summary>
            /// The background is painted first so image and text land on top. The renderer is
            /// fetched once, so background and title colours come from the same element.
            /// </summary>
            public void Draw(Graphics graphics)
            {
                VisualStyleRenderer renderer = this.GetRenderer();

                this.DrawBackground(graphics, renderer);
                this.DrawImage(graphics);
                this.DrawTitle(graphics, renderer);
            }

            /// <summary>
            /// Draws the count right-aligned at the bottom of the image rectangle. For a 32x32
            /// image at (10,10) and a text size of 14x13, the red box spans x 28 to 42 and y 29 to
            /// 42.
            /// </summary>
            private void DrawNotification(Graphics graphics, Rectangle imageRect)
            {
                string text = this.notificationCount.ToString(CultureInfo.CurrentCulture);
                Size size = TextRenderer.MeasureText(text, this.Font);
                Rectangle rect = new Rectangle(imageRect.Right - size.Width, 
                    imageRect.Bottom - size.Height, size.Width, size.Height);
                graphics.FillRectangle(Brushes.Red, rect);
                TextFormatFlags format = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                TextRenderer.DrawText(graphics, text, this.Font, rect, Color.White, format);
            }

            /// <summary>
            /// With a renderer, every state gets its themed background, and the scroll entries
            /// first take the bar's background behind them. Without one, only an enabled button
            /// that is hot, selected or pressed gets a ControlPaint button, with Pushed and Checked
            /// added as they apply; idle or disabled buttons stay flat.
            /// </summary>
            private void DrawBackground(Graphics graphics, 
                VisualStyleRenderer renderer)
            {
                if (renderer != null)
                {
                    if (this.IsUpDownArrow)
                    {
                        renderer.DrawParentBackground(graphics, this.Bounds, this.parent);
                    }

                    renderer.DrawBackground(graphics, this.Bounds);
                }
                else if (this.Enabled)
                {
                    if (this.Hot || this.Selected || this.Pressed)
                    {
                        ButtonState state = ButtonState.Normal;

                        if (this.Pressed)
                        {
                            state |= ButtonState.Pushed;
                        }

                        if (this.Selected)
                        {
                            state |= ButtonState.Checked;
                        }

                        ControlPaint.DrawButton(graphics, this.Bounds, state);
                    }
                }
            }

            /// <summary>
            /// Draws only when the view includes images, the entry is a place and it has an image.
            /// The 32x32 target starts at the button's corner. ImageAboveText centres it
            /// horizontally and ImageBeforeText vertically; the other axis is inset by
            /// BorderThickness plus 4. A 100x48 button with BorderThickness 2 and ImageBeforeText
            /// puts the image at offset (6, 8).
            /// </summary>
            private void DrawImage(Graphics graphics)
            {
                if (((this.parent.EffectiveView & ViewTypes.Images) > 0) &&
                    !this.IsUpDownArrow && this.Image != null)
                {
                    Rectangle rectangle;

                    {
                        rectangle = new Rectangle(this.Bounds.Location, PlacesBar.ImageRenderSize);

                        switch (this.parent.buttonTextImageLayout)
                        {
                            case ButtonLayout.ImageAboveText:
                                {
                                    rectangle.X += (this.Bounds.Width - rectangle.Width) / 2;
                                    rectangle.Y += PlacesBar.BorderThickness + AdditionalBorder + IndentWhenDepressed;
                                    break;
                                }
                            case ButtonLayout.ImageBeforeText:
                                {
                                    rectangle.X += PlacesBar.BorderThickness + AdditionalBorder + IndentWhenDepressed;
                                    rectangle.Y += (this.Bounds.Height - rectangle.Height) / 2;
                                    break;
                                }
                        }

                        // The extra 2,2 shift for pressed or selected buttons matches the shift
                        // DrawTitle applies to the text.
                        if (this.Pressed || this.Selected)
                        {
                            rectangle.Offset(IndentWhenDepressed, IndentWhenDepressed);
                        }
                    }

                    // Disabled is the default; an enabled button is Hot when it is hot, selected
                    // or pressed, and Cold otherwise.
                    ImageDrawState state = ImageDrawState.Disabled;

                    if (this.Enabled)
                    {
                        if (this.Hot || this.Selected || this.Pressed)
                        {
                            state = ImageDrawState.Hot;
                        }
                        else
                        {
                            state = ImageDrawState.Cold;
                        }
                    }

                    PlaceButton.DrawImageState(graphics, this.Image, rectangle, state);

                    if (this.notificationCount > 0)
                    {
                        this.DrawNotification(graphics, rectangle);
                    }
                }
            }

            /// <summary>
            /// Lays out the text rectangle inside the bounds and records whether the title needed
            /// more width than it got. Places get top and bottom margins of BorderThickness plus 4,
            /// and scroll entries of BorderThickness plus 2. When images are shown, ImageAboveText
            /// moves the text below the image and ImageBeforeText moves it to the right of it. When
            /// text is not drawn at all, the title always goes into the tooltip.
            /// </summary>
            private void DrawTitle(Graphics graphics, VisualStyleRenderer renderer)
            {
                if (this.IsUpDownArrow ||
                    (this.parent.EffectiveView & ViewTypes.Text) > 0)
                {
                    Rectangle textRectangle = this.Bounds;

                    int verticalMargin = PlacesBar.BorderThickness +
                        AdditionalBorder;

                    if (!this.IsUpDownArrow)
                    {
                        verticalMargin += AdditionalBorder;
                    }

                    textRectangle.Y += verticalMargin;
                    textRectangle.Height -= 2 * verticalMargin;

                    if ((this.parent.EffectiveView & ViewTypes.Images) > 0 && 
                        !IsUpDownArrow)
                    {
                        switch (this.parent.buttonTextImageLayout)
                        {
                            case ButtonLayout.ImageAboveText:
                                {
                                    textRectangle.Height -= PlacesBar.ImageRenderSize.Height + IndentWhenDepressed;
                                    textRectangle.Y += PlacesBar.ImageRenderSize.Height + IndentWhenDepressed;
                                    break;
                                }
                            case ButtonLayout.ImageBeforeText:
                                {
                                    // With BorderThickness 2 the text starts 38 pixels in
                                    // (2+2+2+32) and loses 40 pixels of width (2*(2+2)+32).
                                    textRectangle.X += PlacesBar.BorderThickness + AdditionalBorder +
                                        IndentWhenDepressed + PlacesBar.ImageRenderSize.Width;

                                    textRectangle.Width -= 2 * (PlacesBar.BorderThickness + AdditionalBorder) +
                                        PlacesBar.ImageRenderSize.Width;
                                    break;
                                }
                        }
                    }

                    if (this.Pressed || this.Selected)
                    {
                        textRectangle.Offset(IndentWhenDepressed, IndentWhenDepressed);
                    }

                    // Measured on a single line with the button's font; any excess over the text
                    // rectangle's width marks the title for the tooltip.
                    float size = TextRenderer.MeasureText(this.Title, this.Font).Width;
                    this.includeTitleInTooltip = size > textRectangle.Width;

                    if (this.Enabled)
                    {
                        TextRenderer.DrawText(graphics, this.Title, this.Font, textRectangle,
                            this.GetForeColor(renderer), this.StringFormat);
                    }
                    else
                    {
                        // Disabled text is drawn embossed against the background colour that
                        // GetBackColor picks for the same state.
                        ControlPaint.DrawStringDisabled(graphics, this.Title, this.Font, 
                            this.GetBackColor(renderer), textRectangle, this.StringFormat);
                    }
                }
                else
                {
                    this.includeTitleInTooltip = true;
                }
            }

            private Font Font
            {
                get
                {
                    if (this.IsUpDownArrow)
                    {
                        return PlacesBar.updownFont;
                    }

                    return this.parent.Font;
                }
            }

            /// <summary>
            /// Active buttons take the theme text colour, or ControlText without a theme. Otherwise
            /// places use watermarkForeColor unless it is Color.Empty, and scroll entries use the
            /// bar's ForeColor.
            /// </summary>
            private Color GetForeColor(VisualStyleRenderer renderer)
            {
                if (this.Enabled && 
                    (this.Pressed || this.Hot || this.Selected))
                {
                    if (renderer == null)
                    {
                        return SystemColors.ControlText;
                    }

                    return renderer.GetColor(ColorProperty.TextColor);
                }
                else if (this.parent.watermarkForeColor != Color.Empty && !this.IsUpDownArrow)
                {
                    return this.parent.watermarkForeColor;
                }

                return this.parent.ForeColor;
            }

            /// <summary>
            /// Mirrors GetForeColor with the fill colour, ButtonFace and the watermark back colour;
            /// it only feeds the disabled-text drawing.
            /// </summary>
            private Color GetBackColor(VisualStyleRenderer renderer)
            {
                if (this.Enabled &&
                    (this.Pressed || this.Hot || this.Selected))
                {
                    if (renderer == null)
                    {
                        return SystemColors.ButtonFace;
                    }

                    return renderer.GetColor(ColorProperty.FillColor);
                }
                else if (this.parent.watermarkBackColor != Color.Empty && !this.IsUpDownArrow)
                {
                    return this.parent.watermarkBackColor;
                }

                return this.parent.BackColor;
            }

            /// <summary>
            /// Built once and cached. Its first three columns are identical, so the output red,
            /// green and blue are the same weighted sum of the input and the image turns gray. The
            /// last row adds 0.5 to every channel, and alpha passes through unchanged.
            /// </summary>
            private static ImageAttributes DisabledImageAttributes
            {
                get
                {
                    if (disabledImageAttr == null)
                    {
                        float[][] colorMatrixElements = {
                            new float[] {0.2125f, 0.2125f, 0.2125f, 0.0f, 0.0f},
                            new float[] {0.2577f, 0.2577f, 0.2577f, 0.0f, 0.0f},
                            new float[] {0.0361f, 0.0361f, 0.0361f, 0.0f, 0.0f},
                            new float[] {0, 0, 0, 1.0f, 0},
                            new float[] {0.5f, 0.5f, 0.5f, 0.0f, 1}};

                        disabledImageAttr = PlaceButton.CreateImageAttributeFromMatrix(
                            colorMatrixElements);
                    }

                    return disabledImageAttr;
                }
            }

            /// <summary>
            /// Cached like the disabled attributes. Alpha is scaled by 0.6. Each of red, green and
            /// blue keeps 0.75 of its own channel, takes fixed parts of the other two, and has
            /// 0.075 added.
            /// </summary>
            private static ImageAttributes ColdImageAttributes
            {
                get
                {
                    if (coldImageAttr == null)
                    {
                        float[][] colorMatrixElements = {
                            new float[] {0.75f, 0.2125f, 0.2125f, 0.0f,  0.0f},
                            new float[] {0.2577f,  0.75f, 0.2577f,  0.0f,  0.0f},
                            new float[] {0.0361f, 0.0361f,  0.75f,  0.0f,  0.0f},
                            new float[] {0.0f,  0.0f,  0.0f, 0.6f,  0.0f},
                            new float[] {0.075f,  0.075f,  0.075f,  0.0f, 1.0f}};

                        coldImageAttr = PlaceButton.CreateImageAttributeFromMatrix(
                            colorMatrixElements);
                    }

                    return coldImageAttr;
                }
            }

            /// <summary>
            /// ClearColorKey leaves no transparency key in place, so only the matrix changes
            /// colours.
            /// </summary>
            private static ImageAttributes CreateImageAttributeFromMatrix(
                float[][] colorMatrix)
            {
                ColorMatrix matrix = new ColorMatrix(colorMatrix);
                ImageAttributes attr = new ImageAttributes();
                attr.ClearColorKey();
                attr.SetColorMatrix(matrix);
                return attr;
            }

            /// <summary>
            /// Disabled and Cold copy a pixel region of the rectangle's size from the image's
            /// top-left corner, so an image larger than 32x32 is cropped there; Hot scales the
            /// whole image into the rectangle.
            /// </summary>
            private static void DrawImageState(Graphics graphics, Image image, Rectangle rectangle,
                ImageDrawState drawState)
            {
                switch (drawState)
                {
                    case ImageDrawState.Disabled:
                        {
                            graphics.DrawImage(image, rectangle, 0, 0, rectangle.Width, rectangle.Height,
                                GraphicsUnit.Pixel, DisabledImageAttributes);
                            break;
                        }
                    case ImageDrawState.Cold:
                        {
                            graphics.DrawImage(image, rectangle, 0, 0, rectangle.Width, rectangle.Height,
                                GraphicsUnit.Pixel, ColdImageAttributes); 
                            break;
                        }
                    case ImageDrawState.Hot:
                        {
                            graphics.DrawImage(image, rectangle);
                            break;
                        }
                }
            }
        }
    }
}
