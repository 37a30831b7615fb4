using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A user control to display title and unit of a Instrument.
    /// </summary>
    [Browsable(false)]
    public class InstrumentTitle : UserControl
    {
        #region Fields

        /// <summary>
        /// Can be assigned only once. Until it is set, OnPaint draws only the background and
        /// OnMouseEnter does nothing.
        /// </summary>
        private IInstrumentTitleCallback callback;
        private StringAlignment titleAlignment;
        private StringAlignment unitAlignment;
        private int titleLengthPercentOfControl;
        /// <summary>
        /// Used only by GetPreferredSize, as the base width for a left or right docked title.
        /// </summary>
        private Size sizeOfDerivedControl;
        private bool titleWordWrap;
        private bool useShortName;
        private string customTitle;
        private bool useThemeProviderBackgroundColor;
        private IContainer components;
        private ToolTip toolTip;
        /// <summary>
        /// Added to each measured unit width and to the preferred one-line height.
        /// </summary>
        private static int textPadding = 2;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.InstrumentTitle" /> class.
        /// </summary>
        public InstrumentTitle()
        {
            // ResizeRedraw repaints on every size change, because where the unit and title go
            // depends on the client size. DoubleBuffer with AllPaintingInWmPaint and UserPaint
            // keeps all drawing, background included, inside OnPaint.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            // Not selectable, so the strip never takes keyboard focus from the instrument it
            // labels.
            SetStyle(ControlStyles.Selectable, false);

            InitializeComponent();
            // The default of 25 percent is used only when the title is docked left or right (see
            // GetPreferredSize).
            titleLengthPercentOfControl = 25;
            useThemeProviderBackgroundColor = true;
            //Subscribe to the ThemeChanged event
            ThemeProvider.GlobalInstance.ThemeChanged += ThemeChanged;
        }

        #endregion

        #region Protected/Private Methods

        /// <summary>
        /// Builds a new StringFormat on every call. When twoRows is false, NoWrap keeps the text on
        /// one line so the ellipsis trims it. HotkeyPrefix None draws '&amp;' literally instead of
        /// treating it as a mnemonic.
        /// </summary>
        private static StringFormat GetTextFormat(StringAlignment alignment, Label.TextOrientation orientation, bool twoRows)
        {
            StringFormat format = new StringFormat(StringFormat.GenericDefault);
            if (orientation == Label.TextOrientation.Vertical)
            {
                // Vertical orientation sets the vertical direction flag here, and PaintLabel
                // applies a transform for the same orientation. Change the two together.
                format.FormatFlags |= StringFormatFlags.DirectionVertical;
            }
            format.Alignment = alignment;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.EllipsisCharacter;
            if (!twoRows)
            {
                format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            return format;
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Gets the active theme.
        /// </summary>
        /// <value>The active theme.</value>
        private static ThemeDefinition ActiveTheme
        {
            get { return ThemeProvider.GlobalInstance.ActiveTheme; }
        }

        private void ThemeChanged(object sender, EventArgs e)
        {
            //Inval. the instrument title on theme chnages
            Invalidate();
        }

        /// <summary>
        /// Gets the height of the text in pixels
        /// </summary>
        public static int TextHeight
        {
            // Rounded up so the last partial pixel row of the theme font is not clipped. The value
            // follows the active theme, so it can change after a theme switch.
            get { return (int)Math.Ceiling(ActiveTheme.Font.GetHeight()); }
        }
        
        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        /// <value>The callback.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IInstrumentTitleCallback Callback
        {
            get { return callback; }
            set
            {
                // A second assignment is rejected. This keeps exactly one pair of TitleChanged and
                // UnitChanged handlers subscribed.
                if (callback != null)
                {
                    throw new InvalidOperationException("Callback already set");
                }
                callback = value;
                callback.TitleChanged += OnCallbackTitleChanged;
                callback.UnitChanged += OnCallbackUnitChanged;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the percentage of control that is allocated for the title
        /// </summary>
        public int TitleLengthPercentOfControl
        {
            get { return titleLengthPercentOfControl; }
            set
            {
                // Accepts 0 to 100 inclusive.
                if (0 > value || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Please enter a value between 0 and 100.");
                }
                titleLengthPercentOfControl = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the size of parent control.
        /// </summary>
        /// <value>The size of the parent</value>
        public Size SizeOfDerivedControl
        {
            get { return sizeOfDerivedControl; }
            // Does not invalidate. The new size is only picked up the next time the preferred size
            // is queried.
            set { sizeOfDerivedControl = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether when true the title will wrap if required.
        /// </summary>
        /// <value><c>true</c> if the title will wrap if required; otherwise, <c>false</c>.</value>
        public bool TitleWordWrap
        {
            get { return titleWordWrap; }
            set
            {
                titleWordWrap = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use short name].
        /// </summary>
        /// <value><c>true</c> if [use short name]; otherwise, <c>false</c>.</value>
        public bool UseShortName
        {
            get { return useShortName; }
            set
            {
                useShortName = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the custom title.
        /// </summary>
        /// <value>The custom title.</value>
        public string CustomTitle
        {
            get { return customTitle; }
            set
            {
                customTitle = value;
                Invalidate();
            }
        }

        private bool showUnits = true;

        /// <summary>
        /// Gets or sets a value indicating whether [show units].
        /// </summary>
        /// <value><c>true</c> if [show units]; otherwise, <c>false</c>.</value>
        public bool ShowUnits
        {
            get { return showUnits; }
            set
            {
                showUnits = value;
                Invalidate();
            }
        }

        private bool showBorder = true;

        /// <summary>
        /// Gets or sets a value indicating whether [show border].
        /// </summary>
        /// <value><c>true</c> if [show border]; otherwise, <c>false</c>.</value>
        public bool ShowBorder
        {
            get { return showBorder; }
            set
            {
                showBorder = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the title alignment.
        /// </summary>
        /// <value>The title alignment.</value>
        public StringAlignment TitleAlignment
        {
            get { return titleAlignment; }
            set
            {
                titleAlignment = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the unit alignment.
        /// </summary>
        /// <value>The unit alignment.</value>
        public StringAlignment UnitAlignment
        {
            get { return unitAlignment; }
            set
            {
                unitAlignment = value;
                Invalidate();
            }
        }

        private LabelPosition titlePosition = LabelPosition.Top;

        /// <summary>
        /// Gets or sets the title position.
        /// </summary>
        /// <value>The title position.</value>
        public LabelPosition TitlePosition
        {
            get { return titlePosition; }
            set
            {
                titlePosition = value;
                // Resetting to a square of one text height before docking lets the dock stretch
                // the strip along one axis only.
                Size = new Size(TextHeight, TextHeight);
                switch (titlePosition)
                {
                    case LabelPosition.Top:
                        Dock = DockStyle.Top;
                        // Top and Bottom strips are one text line high, so wrapping is forced off.
                        // Left and Right keep the current wrap setting.
                        TitleWordWrap = false;
                        Visible = true;
                        break;
                    case LabelPosition.Bottom:
                        Dock = DockStyle.Bottom;
                        TitleWordWrap = false;
                        Visible = true;
                        break;
                    case LabelPosition.Left:
                        Dock = DockStyle.Left;
                        Visible = true;
                        break;
                    case LabelPosition.Right:
                        Dock = DockStyle.Right;
                        Visible = true;
                        break;
                    default:
                        // Any other position hides the title entirely.
                        Visible = false;
                        break;
                }
                Invalidate();
            }
        }

        private Label.TextOrientation titleOrientation = Label.TextOrientation.Horizontal;

        /// <summary>
        /// Gets or sets the title orientation.
        /// </summary>
        /// <value>The title orientation.</value>
        public Label.TextOrientation TitleOrientation
        {
            get { return titleOrientation; }
            set
            {
                titleOrientation = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use theme provider background color].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [use theme provider background color]; otherwise, <c>false</c>.
        /// </value>
        public bool UseThemeProviderBackgroundColor
        {
            get { return useThemeProviderBackgroundColor; }
            set
            {
                useThemeProviderBackgroundColor = value;
                Invalidate();
            }
        }

        private void OnCallbackUnitChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void OnCallbackTitleChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private Size titleSize = Size.Empty;

        /// <summary>
        /// Draws one text cell. Empty or negative rectangles are skipped; a unit wider than the
        /// control can leave the title rectangle with a negative width.
        /// </summary>
        private void PaintLabel(Graphics graphics, Rectangle drawingSpace, string text, StringAlignment alignment, Label.TextOrientation orientation)
        {
            if (drawingSpace.Width > 0 && drawingSpace.Height > 0)
            {
                //Draw border if required
                if (showBorder && useThemeProviderBackgroundColor)
                {
                    //Draw border around the drawing space.
                    Rectangle borderRectangle = new Rectangle(drawingSpace.Location, new Size(drawingSpace.Size.Width - 1, drawingSpace.Size.Height - 1));
                    using (Pen borderPen = new Pen(ActiveTheme.ControlBorderColor, 1))
                    {
                        graphics.DrawRectangle(borderPen, borderRectangle);
                    }
                    drawingSpace = borderRectangle;
                }
                Point location = drawingSpace.Location;
                // The text area is inset by one pixel from the top left, whether or not a border
                // was drawn.
                drawingSpace = new Rectangle(new Point(location.X + 1, drawingSpace.Location.Y + 1), new Size(drawingSpace.Width - 1, drawingSpace.Height - 1));
                //Stash the current graphics state
                GraphicsState state = graphics.Save();
                if (titleOrientation == Label.TextOrientation.Vertical)
                {
                    graphics.Transform = new Matrix(drawingSpace, new[] { new Point(drawingSpace.Right, drawingSpace.Bottom), new Point(drawingSpace.Left, drawingSpace.Bottom), new Point(drawingSpace.Right, drawingSpace.Top) });
                }
                StringFormat format = GetTextFormat(alignment, orientation, titleWordWrap);
                graphics.DrawString(text, ActiveTheme.Font, new SolidBrush(ActiveTheme.PrimaryTextColor), drawingSpace, format);
                graphics.Restore(state);//Restore to original state
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (ClientSize.Width > 0 && ClientSize.Height > 0)
            {
                Graphics graphics = e.Graphics;

                //Clear background
                if (useThemeProviderBackgroundColor)
                {
                    // The gradient runs along the title orientation.
                    ThemeDefinition.DrawLinearGradient(graphics, ClientRectangle, ActiveTheme.LabelBackgroundColor, titleOrientation == Label.TextOrientation.Horizontal);
                }
                else
                {
                    using (Brush backgroundBrush = new SolidBrush(Color.Empty))
                    {
                        graphics.FillRectangle(backgroundBrush, ClientRectangle);
                    }
                }

                if (callback != null)
                {
                    string unit = callback.Unit;
                    Rectangle rectangle = ClientRectangle;
                    //Draw unit
                    if (showUnits && !string.IsNullOrEmpty(unit))
                    {
                        //Attempt to display unit
                        Size unitSize = new Size(GetWidthOfText(graphics, unit), 0);
                        Rectangle rectangle2 = Rectangle.Empty;
                        switch (titleOrientation)
                        {
                            case Label.TextOrientation.Horizontal:
                                // Horizontal: the unit takes a strip at the right edge and the
                                // title gets the rest of the width.
                                rectangle2 = new Rectangle(ClientRectangle.Right - unitSize.Width, ClientRectangle.Top, unitSize.Width, ClientRectangle.Height);
                                rectangle = new Rectangle(ClientRectangle.Location, new Size(ClientRectangle.Width - unitSize.Width, ClientRectangle.Height));
                                break;
                            case Label.TextOrientation.Vertical:
                                // Vertical: the unit takes a band at the top, as tall as its
                                // measured width, and the title gets the space below it.
                                rectangle2 = new Rectangle(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, unitSize.Width);
                                rectangle = new Rectangle(ClientRectangle.Left, ClientRectangle.Top + unitSize.Width, ClientRectangle.Width, ClientRectangle.Height - unitSize.Width);
                                break;
                        }
                        PaintLabel(graphics, rectangle2, unit, unitAlignment, titleOrientation);
                    }
                    // Precedence is a non-empty CustomTitle first, then ShortTitle when
                    // UseShortName is set, otherwise Title.
                    string text = !string.IsNullOrEmpty(customTitle) ? customTitle : (useShortName ? callback.ShortTitle : callback.Title);
                    PaintLabel(graphics, rectangle, text, titleAlignment, titleOrientation);
                    // Cached for OnMouseEnter. It stays Size.Empty until the first paint with a
                    // callback attached.
                    titleSize = rectangle.Size;
                }
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseEnter"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            if (callback != null)
            {
                int charactersFitted, linesFilled;
                using (Graphics graphics = CreateGraphics())
                {
                    // Measures the full callback Title, not the custom or short title, in the last
                    // painted title area. It uses the same format as painting, so wrapping and
                    // trimming match.
                    graphics.MeasureString(callback.Title, ActiveTheme.Font, titleSize, GetTextFormat(titleAlignment, titleOrientation, titleWordWrap), out charactersFitted, out linesFilled);
                }
                // Shows the full Title as a tooltip under this condition. Otherwise any existing
                // tooltip is removed.
                if (callback.Title.Length >= charactersFitted)
                {
                    toolTip.SetToolTip(this, callback.Title);
                }
                else
                {
                    toolTip.RemoveAll();
                }
            }
            base.OnMouseEnter(e);
        }


        private static int GetWidthOfText(Graphics graphics, string text)
        {
            if (graphics != null && !string.IsNullOrEmpty(text))
            {
                // Rounded up, plus padding. Returns 0 for null graphics or empty text, and the
                // caller then skips the unit.
                return (int)Math.Ceiling(graphics.MeasureString(text, ActiveTheme.Font).Width) + textPadding;
            }
            return 0;
        }

        /// <summary>
        /// When overridden in a derived class, retrieves the size of a rectangular area into which a control can be fitted.
        /// </summary>
        /// <param name="proposedSize">The custom-sized area for a control.</param>
        /// <returns>
        /// An ordered pair of type <see cref="T:System.Drawing.Size"/> representing the width and height of a rectangle.
        /// </returns>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size size = proposedSize;
            // Without an active theme, the proposed size is returned unchanged.
            if (ActiveTheme != null)
            {
                int height = (int)Math.Ceiling(ActiveTheme.Font.GetHeight());
                switch (titleOrientation)
                {
                    case Label.TextOrientation.Horizontal:
                        if (titlePosition == LabelPosition.Left || titlePosition == LabelPosition.Right)
                        {
                            // Example: a 400 pixel wide parent at 25 percent gives a 100 pixel
                            // wide title. The height of 0 is left to docking.
                            int candidateWidth = (int)(SizeOfDerivedControl.Width * (titleLengthPercentOfControl * 0.01));
                            size = new Size(candidateWidth, 0);
                        }
                        else
                        {
                            // One text line plus padding. Example: a font height of 13.3 becomes
                            // 14 + 2 = 16 pixels.
                            size = new Size(proposedSize.Width, height + textPadding);
                        }
                        break;
                    case Label.TextOrientation.Vertical:
                        size = new Size(height + textPadding, proposedSize.Height);
                        break;
                }
            }
            return size;
        }

        /// <summary>
        /// Releases the resources used by the control and unsubscribes from theme changes.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // ThemeProvider.GlobalInstance is static, so its event keeps this control
                // reachable until the handler is removed here.
                ThemeProvider.GlobalInstance.ThemeChanged -= ThemeChanged;
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InstrumentTitle));
            toolTip = new ToolTip(components);
            SuspendLayout();
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Name = "InstrumentTitle";
            ResumeLayout(false);
        }
    }
}
