/*
 * Holds the colours, pen widths, font settings and trace-colour palette that themed controls draw
 * with, and raises ThemeChanged from its property setters (WindowScale only when the value
 * changes) so listeners can repaint. The Font is built lazily from the face and the two scale
 * factors, and it is cached until a font-related setter or Dispose discards it. Value states are
 * mapped to fore and back colours and to blink and disabled flags, while static and instance
 * helpers paint glossy gradients, backgrounds and a no-data sign. A shared one-second timer,
 * created by the first BlinkEvent subscriber, drives blinking for every subscriber. EndInit must
 * run before GetColorForTrace so the palette is not empty. ThemeXmlDocument.Deserialize reads a
 * theme file and only accepts a "theme" class document at schema version 1 holding exactly one
 * object node.
 */
#region Namespaces
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
#endregion Namespaces

// We want the documentation compiler to ignore this file
/// <exclude/>

namespace EvroRia.Windows.Forms.Themed
{
    /// <summary>
    /// Implements ISupportInitialize so EndInit can supply the default trace palette once the
    /// designer or loader has filled the properties. It implements IDisposable because it owns a
    /// cached Font and, once anything subscribes to BlinkEvent, a timer.
    /// </summary>
    public class ThemeDefinition : ISupportInitialize, IDisposable
    {
        #region Public Event
        /// <summary>
        /// Raised synchronously from OnThemeChanged on every property set, including sets that
        /// store the same value again (only WindowScale checks for a change); adding or removing
        /// TraceColors entries does not raise it.
        /// </summary>
        public event EventHandler ThemeChanged;
        #endregion Public Event

        #region Public Properties
        /// <summary>
        /// The pen widths are plain floats with no range check; zero or negative values are stored
        /// as given, since nothing in this class clamps them.
        /// </summary>
        [Category("Appearance"),
		Description("The width of the label marker pen."),
        DefaultValue(2f)]
        public float MarkerPenWidth { get { return markerPenWidth; } set { markerPenWidth = value; OnThemeChanged(); } }
        float markerPenWidth = 2f;

        [Category("Appearance"),
		Description("The width of the selected trace pen."),
        DefaultValue(3f)]
        public float SelectedTracePenWidth { get { return selectedTracePenWidth; } set { selectedTracePenWidth = value; OnThemeChanged(); } }
        float selectedTracePenWidth = 3f;

        [Category("Appearance"),
		Description("The width of the trace pen."),
        DefaultValue(2f)]
        public float TracePenWidth { get { return tracePenWidth; } set { tracePenWidth = value; OnThemeChanged(); } }
        float tracePenWidth = 2f;

        [Category("Appearance"),
        Description("The width of the needle pen."),
        DefaultValue(2f)]
        public float NeedlePenWidth { get { return needlePenWidth; } set { needlePenWidth = value; OnThemeChanged(); } }
        float needlePenWidth = 2f;

        [Category("Appearance"),
        Description("The width of the minor axis tick mark's pen."),
        DefaultValue(1f)]
        public float AxisMinorPenWidth { get { return axisMinorPenWidth; } set { axisMinorPenWidth = value; OnThemeChanged(); } }
        float axisMinorPenWidth = 1f;

        [Category("Appearance"),
        Description("The width of the major axis tick mark's pen."),
        DefaultValue(2f)]
        public float AxisMajorPenWidth { get { return axisMajorPenWidth; } set { axisMajorPenWidth = value; OnThemeChanged(); } }
        float axisMajorPenWidth = 2f;

        [Category("Appearance"),
        Description("The width of the minor grid tick mark's pen."),
        DefaultValue(1f)]
        public float GridMinorPenWidth { get { return gridMinorPenWidth; } set { gridMinorPenWidth = value; OnThemeChanged(); } }
        float gridMinorPenWidth = 1f;

        [Category("Appearance"),
        Description("The width of the major grid tick mark's pen."),
        DefaultValue(2f)]
        public float GridMajorPenWidth { get { return gridMajorPenWidth; } set { gridMajorPenWidth = value; OnThemeChanged(); } }
        float gridMajorPenWidth = 2f;

        /// <summary>
        /// Each ValueState text and background pair is read through GetStateForeColor and
        /// GetStateBackColor, which also reuse the OK and Warning pairs for the readiness, Off, On
        /// and WarningDisabled states, so changing one pair recolours several states.
        /// </summary>
        [Category("Appearance"),
        Description("The text color to use for a value that has a ValueState.OK status."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color OkColor { get { return okColor; } set { okColor = value; OnThemeChanged(); } }
        Color okColor = Color.Black;

        [Category("Appearance"),
        Description("The background color to use for a value that has a ValueState.OK status."),
        DefaultValue(typeof(System.Drawing.Color), "LimeGreen")]
        public Color OkBackgroundColor { get { return okBackColor; } set { okBackColor = value; OnThemeChanged(); } }
        Color okBackColor = Color.LimeGreen;

        [Category("Appearance"),
        Description("The text color to use for a value that has a ValueState.Warning status."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color WarningColor { get { return warningColor; } set { warningColor = value; OnThemeChanged(); } }
        Color warningColor = Color.Black;

        [Category("Appearance"),
        Description("The background color to use for a value that has a ValueState.Warning status."),
        DefaultValue(typeof(System.Drawing.Color), "Gold")]
        public Color WarningBackgroundColor { get { return warningBackColor; } set { warningBackColor = value; OnThemeChanged(); } }
        Color warningBackColor = Color.Gold;

        [Category("Appearance"),
        Description("The text color to use for a value that has a ValueState.SevereWarning status."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color SevereWarningColor { get { return severeWarningColor; } set { severeWarningColor = value; OnThemeChanged(); } }
        Color severeWarningColor = Color.Black;

        [Category("Appearance"),
        Description("The background color to use for a value that has a ValueState.SevereWarning status."),
        DefaultValue(typeof(System.Drawing.Color), "Orange")]
        public Color SevereWarningBackgroundColor { get { return severeWarningBackColor; } set { severeWarningBackColor = value; OnThemeChanged(); } }
        Color severeWarningBackColor = Color.Orange;

        [Category("Appearance"),
        Description("The text color to use for a value that has a ValueState.Cool status."),
        DefaultValue(typeof(System.Drawing.Color), "White")]
        public Color CoolColor { get { return coolColor; } set { coolColor = value; OnThemeChanged(); } }
        Color coolColor = Color.White;

        [Category("Appearance"),
        Description("The background color to use for a value that has a ValueState.Cool status."),
        DefaultValue(typeof(System.Drawing.Color), "Navy")]
        public Color CoolBackgroundColor { get { return coolBackColor; } set { coolBackColor = value; OnThemeChanged(); } }
        Color coolBackColor = Color.Navy;

        [Category("Appearance"),
        Description("The text color to use for a value that has a ValueState.Fault status."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color FaultColor { get { return faultColor; } set { faultColor = value; OnThemeChanged(); } }
        Color faultColor = Color.Black;

        [Category("Appearance"),
        Description("The background color to use for a value that has a ValueState.Fault status."),
        DefaultValue(typeof(System.Drawing.Color), "255, 192, 192")]
        public Color FaultBackgroundColor { get { return faultBackColor; } set { faultBackColor = value; OnThemeChanged(); } }
        Color faultBackColor = Color.Red;

        [Category("Appearance"),
        Description("The color of a un-highlighted marker."),
        DefaultValue(typeof(System.Drawing.Color), "Gray")]
        public Color MarkerInactiveColor { get { return markerInactiveColor; } set { markerInactiveColor = value; OnThemeChanged(); } }
        Color markerInactiveColor = Color.Gray;

        [Category("Appearance"),
        Description("The color of a highlighted marker."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color MarkerActiveColor { get { return markerActiveColor; } set { markerActiveColor = value; OnThemeChanged(); } }
        Color markerActiveColor = Color.Black;

        [Category("Appearance"),
        Description("The color of a border on a control."),
        DefaultValue(typeof(System.Drawing.Color), "InactiveBorder")]
        public Color ControlBorderColor { get { return controlBorderColor; } set { controlBorderColor = value; OnThemeChanged(); } }
        /// <summary>
        /// Starts from SystemColors.InactiveBorder, a system colour that follows the current
        /// Windows colour scheme rather than fixed RGB values.
        /// </summary>
        Color controlBorderColor = SystemColors.InactiveBorder;

        [Category("Appearance"),
        Description("The color of the background of a label control."),
        DefaultValue(typeof(System.Drawing.Color), "255, 255, 223")]
        public Color LabelBackgroundColor { get { return labelBackgroundColor; } set { labelBackgroundColor = value; OnThemeChanged(); } }
        /// <summary>
        /// Color.FromArgb with three arguments gives a fully opaque colour (alpha 255).
        /// </summary>
        Color labelBackgroundColor = Color.FromArgb(255, 255, 223);

        [Category("Appearance"),
        Description("1 of 2 colors (Bottom Color) use in the LinearGradientBrush which colors the permanent Fault graphic on the chart."),
        DefaultValue(typeof(System.Drawing.Color), "LemonChiffon")]
        public Color PermanentFaultDisplayColor { get { return permanentFaultDisplayColor; } set { permanentFaultDisplayColor = value; OnThemeChanged(); } }
        Color permanentFaultDisplayColor = Color.LemonChiffon;

        [Category("Appearance"),
        Description("1 of 2 colors (Top Color) use in the LinearGradientBrush which colors the Active Fault graphic on the chart."),
        DefaultValue(typeof(System.Drawing.Color), "WhiteSmoke")]
        public Color ActiveFaultTopColor { get { return activeFaultTopColor; } set { activeFaultTopColor = value; OnThemeChanged(); } }
        Color activeFaultTopColor = Color.WhiteSmoke;

        [Category("Appearance"),
        Description("1 of 2 colors (Bottom Color) use in the LinearGradientBrush which colors the Active Fault graphic on the chart."),
        DefaultValue(typeof(System.Drawing.Color), "Red")]
        public Color ActiveFaultBottomColor { get { return activeFaultBottomColor; } set { activeFaultBottomColor = value; OnThemeChanged(); } }
        Color activeFaultBottomColor = Color.Red;

        [Category("Appearance"),
        Description("1 of 2 colors (Top Color) use in the LinearGradientBrush which colors the Inactive Fault graphic on the chart."),
        DefaultValue(typeof(System.Drawing.Color), "WhiteSmoke")]
        public Color InactiveFaultTopColor { get { return inactiveFaultTopColor; } set { inactiveFaultTopColor = value; OnThemeChanged(); } }
        Color inactiveFaultTopColor = Color.WhiteSmoke;

        [Category("Appearance"),
        Description("1 of 2 colors (Bottom Color) use in the LinearGradientBrush which colors the Inactive Fault graphic on the chart."),
        DefaultValue(typeof(System.Drawing.Color), "Gray")]
        public Color InactiveFaultBottomColor { get { return inactiveFaultBottomColor; } set { inactiveFaultBottomColor = value; OnThemeChanged(); } }
        Color inactiveFaultBottomColor = Color.Gray;
        
        [Category("Appearance"),
        Description("The color of the needle."),
        DefaultValue(typeof(System.Drawing.Color), "Red")]
        public Color NeedleColor { get { return needleColor; } set { needleColor = value; OnThemeChanged(); } }
        Color needleColor = Color.Red;

        [Category("Appearance"),
        Description("The color of a selected list item."),
        DefaultValue(typeof(System.Drawing.Color), "LightBlue")]
        public Color ListSelectionColor { get { return listSelectionColor; } set { listSelectionColor = value; OnThemeChanged(); } }
        Color listSelectionColor = Color.LightBlue;

        [Category("Appearance"),
        Description("The color of the gauge's background. This is the top color used to fill with a gradient."),
        DefaultValue(typeof(System.Drawing.Color), "LightBlue")]
        public Color GraphGradientTop { get { return graphGradientTop; } set { graphGradientTop = value; OnThemeChanged(); } }
        Color graphGradientTop = Color.LightBlue;

        [Category("Appearance"),
        Description("The color of the gauge's background. This is the bottom color used to fill with a gradient."),
        DefaultValue(typeof(System.Drawing.Color), "White")]
        public Color GraphGradientBottom { get { return graphGradientBottom; } set { graphGradientBottom = value; OnThemeChanged(); } }
        Color graphGradientBottom = Color.White;

        [Category("Appearance"),
        Description("The color of the center."),
        DefaultValue(typeof(System.Drawing.Color), "LightBlue")]
        public Color CenterColor { get { return centerColor; } set { centerColor = value; OnThemeChanged(); } }
        Color centerColor = Color.LightBlue;

        [Category("Appearance"),
        Description("The color of the axis text."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color AxisTextColor { get { return axisTextColor; } set { axisTextColor = value; OnThemeChanged(); } }
        Color axisTextColor = Color.Black;

        /// <summary>
        /// AxisColor also sets the border colour that DrawBackground draws, at alpha 64.
        /// </summary>
        [Category("Appearance"),
        Description("The color of an axis."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color AxisColor { get { return axisColor; } set { axisColor = value; OnThemeChanged(); } }
        Color axisColor = Color.Black;

        /// <summary>
        /// BackgroundColor is the back colour for Default, Missing, NotSupported and Disabled, the
        /// text colour for Disabled, and the base of the half-transparent wash in DrawNoDataState.
        /// </summary>
        [Category("Appearance"),
        Description("The color of the background."),
        DefaultValue(typeof(System.Drawing.Color), "White")]
        public Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; OnThemeChanged(); } }
        Color backgroundColor = Color.White;

        /// <summary>
        /// PrimaryTextColor is the text colour GetStateForeColor returns for Default, Missing and
        /// NotSupported.
        /// </summary>
        [Category("Appearance"),
        Description("The color of text."),
        DefaultValue(typeof(System.Drawing.Color), "Black")]
        public Color PrimaryTextColor { get { return primaryTextColor; } set { primaryTextColor = value; OnThemeChanged(); } }
        Color primaryTextColor = Color.Black;

        [Category("Appearance"),
        Description("The color of the grid."),
        DefaultValue(typeof(System.Drawing.Color), "LightGray")]
        public Color GridColor { get { return gridColor; } set { gridColor = value; OnThemeChanged(); } }
        Color gridColor = Color.FromArgb(180, 180, 180);

        [Category("Appearance"),
        Description("The color of the selection."),
        DefaultValue(typeof(System.Drawing.Color), "127, 127, 127, 127")]
        public Color SelectionColor { get { return selectionColor; } set { selectionColor = value; OnThemeChanged(); } }
        /// <summary>
        /// Alpha 63 of 255 makes the default selection roughly a quarter opaque, so content under
        /// it stays visible.
        /// </summary>
        Color selectionColor = Color.FromArgb(63, 127, 127, 127);

        [Category("Appearance"),
        Description("The color of the limits."),
        DefaultValue(typeof(System.Drawing.Color), "red")]
        public Color LimitsColor { get { return limitsColor; } set { limitsColor = value; OnThemeChanged(); } }
        Color limitsColor = Color.Red;

        /// <summary>
        /// Exposes the live list with no setter. Callers and the designer change its contents in
        /// place, and DesignerSerializationVisibility.Content makes the designer serialize the
        /// items rather than the reference. None of those changes raises ThemeChanged.
        /// </summary>
        [Category("Appearance"),
        Description("The color of the traces."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IList<Color> TraceColors { get { return traceColors; } }
        /// <summary>
        /// Starts empty, and EndInit fills it with defaults only while it is still empty.
        /// GetColorForTrace takes a modulo by its count, so it must hold at least one colour before
        /// trace colours are requested.
        /// </summary>
        List<Color> traceColors = new List<Color>();

        /// <summary>
        /// Name is what ToString returns, so an unnamed theme shows as an empty string wherever it
        /// is displayed through ToString.
        /// </summary>
        [Category("Appearance"),
        Description("The name of the definition.")]
        public string Name { get { return name; } set { name = value; OnThemeChanged(); } }
        string name = string.Empty;

        [Category("Appearance"),
        Description("The font.")]
        public string FontFace { get { return fontFace; } set { DisposeFont(); fontFace = value; OnThemeChanged(); } }
        /// <summary>
        /// The default face is the name of the system message-box font at the time the instance is
        /// created.
        /// </summary>
        string fontFace = SystemFonts.MessageBoxFont.Name;

        /// <summary>
        /// A byte keeps the value within 0 to 255; the default of 16 is about 6 percent opacity.
        /// </summary>
        [DefaultValue(16),
        Category("Appearance"),
        Description("The transparancy of the range of the trace")]
        public byte SelectedTraceBackgroundOpaqueness { get { return selectedTraceBackgroundOpaqueness; } set { selectedTraceBackgroundOpaqueness = value; OnThemeChanged(); } }
        byte selectedTraceBackgroundOpaqueness = 16;

        /// <summary>
        /// Multiplies into the font size and is hidden from the property grid. Unlike WindowScale,
        /// this setter disposes the font and raises ThemeChanged even when the new value equals the
        /// old one.
        /// </summary>
        [Browsable(false)]
        public double FontScale { get { return fontScale; } set { DisposeFont(); fontScale = value; OnThemeChanged(); } }
        double fontScale = 1.0;

        [Browsable(false)]
        public double WindowScale { get { return windowScale; } set { if (windowScale != value) { DisposeFont(); windowScale = value; OnThemeChanged(); } } }
        double windowScale = 1.0;

        /// <summary>
        /// Built on first read and cached in font. The same instance is returned until FontFace,
        /// FontScale, WindowScale or Dispose discards it, so callers should not dispose it
        /// themselves.
        /// </summary>
        public Font Font
        {
            get
            {
                if (font == null)
                {
                    // The size in points is 9 times both scales; for example, fontScale 1.5 and
                    // windowScale 1.0 give 13.5 pt.
                    float fontSize = (float)(fontScale * windowScale * 9);
                    // Sizes below 9 pt are raised to 9, so shrinking scales never go below the
                    // base size: fontScale 0.8 gives 7.2, which becomes 9.
                    fontSize = (fontSize < 9f) ? 9f : fontSize;
                    // GraphicsUnit.Point keeps the size in points regardless of device resolution;
                    // the final 0 is the GDI character set argument.
                    font = new Font(fontFace, fontSize, FontStyle.Regular, GraphicsUnit.Point, 0);
                }
                return font;
            }
        }
        Font font;

        /// <summary>
        /// Custom accessors forward handlers to BlinkPrivateEvent and create the shared timer
        /// lazily, so a theme that nobody subscribes to for blinking never allocates one.
        /// </summary>
        public event EventHandler<BlinkEventArgs> BlinkEvent
        {
            add
            {
                BlinkPrivateEvent += value;
                // Only the first subscription creates the timer; later subscribers share its ticks
                // and its on/off phase.
                if (blinkTimer == null)
                {
                    blinkTimer = new Timer();
                    // Interval is set after Start and the timer accepts that; ticks then come 1000
                    // ms apart, giving one second on and one second off.
                    blinkTimer.Start();
                    blinkTimer.Interval = 1000;
                    blinkTimer.Tick += blinkTimer_Tick;
                }
            }
            // Removing a handler leaves the timer running even when no subscribers remain. Ticks
            // then only flip blinkOn, and only Dispose stops the timer.
            remove
            {
                BlinkPrivateEvent -= value;
            }
        }
        #endregion Public Properties

        #region Private Events
        /// <summary>
        /// Backing event for BlinkEvent, kept private so every subscription goes through the
        /// accessors that start the timer.
        /// </summary>
        private event EventHandler<BlinkEventArgs> BlinkPrivateEvent;
        #endregion Private Events

        #region Private Members
        /// <summary>
        /// Flips the shared phase and passes the new value to every subscriber. Because blinkOn
        /// starts false, the first tick reports true, the next false, and so on.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            blinkOn = !blinkOn;
            // The null check skips raising the event when no handler is attached, which is the
            // case after every subscriber has been removed.
            if (BlinkPrivateEvent != null)
            {
                BlinkPrivateEvent(this, new BlinkEventArgs(blinkOn));
            }
        }
        /// <summary>
        /// Null until the first BlinkEvent subscription, and null again after Dispose(true).
        /// </summary>
        private Timer blinkTimer;
        private bool blinkOn = false;
        #endregion Private Members

        #region Public Methods
        /// <summary>
        /// Maps a state to its background colour. The Off and Disabled variants reuse the OK,
        /// Warning or general background colours, and so do the readiness states (ready, not ready,
        /// not supported). Any value not listed throws, so a new ValueState member needs a case here
        /// and in the three methods below.
        /// </summary>
        public Color GetStateBackColor(ValueState state)
        {
            // Each listed case overwrites this starting value and unlisted values throw, so it is
            // never returned.
            Color retVal = SystemColors.Control;
            switch (state)
            {
                case ValueState.Default:
                case ValueState.Missing:
                case ValueState.NotSupported:
                    retVal = BackgroundColor;
                    break;
                case ValueState.Ok:
                case ValueState.ReadyNotEnabled:
                case ValueState.ReadyEnabled:
                case ValueState.ReadyCompleted:
                    retVal = OkBackgroundColor;
                    break;
                case ValueState.Warning:
                case ValueState.NotReadyNotEnabled:
                case ValueState.NotReadyEnabled:
                case ValueState.NotReadyCompleted:
                    retVal = WarningBackgroundColor;
                    break;
                case ValueState.Fault:
                    retVal = FaultBackgroundColor;
                    break;
                case ValueState.SevereWarning:
                    retVal = SevereWarningBackgroundColor;
                    break;
                case ValueState.Cool:
                    retVal = CoolBackgroundColor;
                    break;
                case ValueState.Disabled:
                    retVal = BackgroundColor;
                    break;
                case ValueState.WarningDisabled:
                    retVal = WarningBackgroundColor;
                    break;
                case ValueState.SevereWarningOff:
                    retVal = WarningBackgroundColor;
                    break;
                case ValueState.FaultOff:
                    retVal = WarningBackgroundColor;
                    break;
                case ValueState.OKOn:
                    retVal = OkBackgroundColor;
                    break;
                case ValueState.OKOff:
                    retVal = OkBackgroundColor;
                    break;
                case ValueState.CoolOff:
                    retVal = OkBackgroundColor;
                    break;
                default:
                    throw new InvalidOperationException("Unknown state");
            }
            return retVal;
        }
        /// <summary>
        /// Text-colour counterpart of GetStateBackColor, grouped the same way. Default, Missing and
        /// NotSupported use PrimaryTextColor, the readiness states use the OK or Warning text
        /// colours, and any unlisted value throws InvalidOperationException.
        /// </summary>
        public Color GetStateForeColor(ValueState state)
        {
            Color retVal = SystemColors.ControlText;
            switch (state)
            {
                case ValueState.Default:
                case ValueState.Missing:
                case ValueState.NotSupported:
                    retVal = PrimaryTextColor;
                    break;
                case ValueState.Ok:
                case ValueState.ReadyNotEnabled:
                case ValueState.ReadyEnabled:
                case ValueState.ReadyCompleted:
                    retVal = OkColor;
                    break;
                case ValueState.Warning:
                case ValueState.NotReadyNotEnabled:
                case ValueState.NotReadyEnabled:
                case ValueState.NotReadyCompleted:
                    retVal = WarningColor;
                    break;
                case ValueState.Fault:
                    retVal = FaultColor;
                    break;
                case ValueState.SevereWarning:
                    retVal = SevereWarningColor;
                    break;
                case ValueState.Cool:
                    retVal = CoolColor;
                    break;
                case ValueState.Disabled:
                    // Disabled returns BackgroundColor as its text colour, so such text takes the
                    // same colour as a BackgroundColor fill behind it.
                    retVal = BackgroundColor;
                    break;
                case ValueState.WarningDisabled:
                    retVal = WarningColor;
                    break;
                // SevereWarningOff and FaultOff use the Warning text colour here, matching the
                // Warning background GetStateBackColor chooses for them.
                case ValueState.SevereWarningOff:
                    retVal = WarningColor;
                    break;
                case ValueState.FaultOff:
                    retVal = WarningColor;
                    break;
                case ValueState.OKOn:
                    retVal = OkColor;
                    break;
                case ValueState.OKOff:
                    retVal = OkColor;
                    break;
                // CoolOff takes the OK text colour rather than CoolColor, in line with the OK
                // background GetStateBackColor gives it.
                case ValueState.CoolOff:
                    retVal = OkColor;
                    break;
                default:
                    throw new InvalidOperationException("Unknown state");
            }
            return retVal;
        }
        /// <summary>
        /// Returns true only for SevereWarningOff and OKOff; the other listed states return false.
        /// Default, NotSupported and the Ready and NotReady states are not listed here, so unlike
        /// in the colour methods they reach default and throw.
        /// </summary>
        public static bool GetStateBlinking(ValueState state)
        {
            bool blinking = false;
            switch (state)
            {
                case ValueState.Missing:
                    break;
                case ValueState.Ok:
                    break;
                case ValueState.Warning:
                    break;                
                case ValueState.Fault:
                    break;
                case ValueState.SevereWarning:
                    break;
                case ValueState.Cool:
                    break;
                case ValueState.Disabled:
                    break;
                case ValueState.WarningDisabled:
                    break;
                case ValueState.SevereWarningOff:
                    blinking = true;
                    // After the flag is set, the jump to the Missing case just reaches its break,
                    // so this is a plain exit from the switch.
                    goto case ValueState.Missing;
                case ValueState.FaultOff:
                    break;
                case ValueState.OKOff:
                    blinking = true;
                    goto case ValueState.Missing;
                case ValueState.OKOn:
                    break;
                case ValueState.CoolOff:
                    break;
                default:
                    throw new InvalidOperationException("Unknown state");
            }
            return blinking;
        }
        /// <summary>
        /// Returns true only for WarningDisabled and OKOn; Disabled itself returns false. As in
        /// GetStateBlinking, Default, NotSupported and the Ready and NotReady states throw.
        /// </summary>
        public static bool GetStateDisabled(ValueState state)
        {
            bool disabled = false;
            switch (state)
            {
                case ValueState.Missing:
                    break;
                case ValueState.Ok:
                    break;
                case ValueState.Warning:
                    break;
                case ValueState.Fault:
                    break;
                case ValueState.SevereWarning:
                    break;
                case ValueState.Cool:
                    break;
                case ValueState.Disabled:
                    break;
                case ValueState.WarningDisabled:
                    disabled = true;
                    goto case ValueState.Missing;
                case ValueState.SevereWarningOff:
                    break;
                case ValueState.FaultOff:
                    break;
                case ValueState.OKOn:
                    disabled = true;
                    goto case ValueState.Missing;
                case ValueState.OKOff:
                    break;
                case ValueState.CoolOff:
                    break;
                default:
                    throw new InvalidOperationException("Unknown state");
            }
            return disabled;
        }
        #endregion Public Methods

        #region Constructors
        /// <summary>
        /// Fields take their initializer values, and the trace palette stays empty until EndInit
        /// runs.
        /// </summary>
        public ThemeDefinition()
        {
        }
        /// <summary>
        /// Copies each stored setting straight into the fields, so no ThemeChanged is raised. The
        /// cached Font, the blink timer and event subscribers are not carried over, and an empty
        /// source palette stays empty because EndInit is not called. A null original throws
        /// NullReferenceException on the first assignment.
        /// </summary>
        public ThemeDefinition(ThemeDefinition original)
        {
            activeFaultBottomColor = original.activeFaultBottomColor;
            activeFaultTopColor = original.activeFaultTopColor;
            axisColor = original.axisColor;
            axisMinorPenWidth = original.axisMinorPenWidth;
            axisMajorPenWidth = original.axisMajorPenWidth;
            axisTextColor = original.axisTextColor;
            backgroundColor = original.backgroundColor;
            centerColor = original.centerColor;
            coolBackColor = original.coolBackColor;
            coolColor = original.coolColor;
            controlBorderColor = original.controlBorderColor;
            faultBackColor = original.faultBackColor;
            faultColor = original.faultColor;
            fontFace = original.fontFace;
            fontScale = original.fontScale;
            graphGradientBottom = original.graphGradientBottom;
            graphGradientTop = original.graphGradientTop;
            gridColor = original.gridColor;
            gridMajorPenWidth = original.gridMajorPenWidth;
            gridMinorPenWidth = original.gridMinorPenWidth;
            inactiveFaultBottomColor = original.inactiveFaultBottomColor;
            inactiveFaultTopColor = original.inactiveFaultTopColor;
            labelBackgroundColor = original.labelBackgroundColor;
            limitsColor = original.limitsColor;
            listSelectionColor = original.listSelectionColor;
            markerActiveColor = original.markerActiveColor;
            markerInactiveColor = original.markerInactiveColor;
            markerPenWidth = original.markerPenWidth;
            name = original.name;
            needleColor = original.needleColor;
            needlePenWidth = original.needlePenWidth;
            okBackColor = original.okBackColor;
            okColor = original.okColor;
            permanentFaultDisplayColor = original.permanentFaultDisplayColor;
            primaryTextColor = original.primaryTextColor;
            selectedTraceBackgroundOpaqueness = original.selectedTraceBackgroundOpaqueness;
            selectedTracePenWidth = original.selectedTracePenWidth;
            selectionColor = original.selectionColor;
            severeWarningBackColor = original.severeWarningBackColor;
            severeWarningColor = original.severeWarningColor;
            tracePenWidth = original.tracePenWidth;
            warningBackColor = original.warningBackColor;
            warningColor = original.warningColor;
            windowScale = original.windowScale;
            // Adds the colours one by one into this instance's own list, the one TraceColors hands
            // out, so later edits to either palette do not affect the other.
            foreach (Color traceColor in original.traceColors)
                traceColors.Add(traceColor);
        }
        #endregion Constructors

        #region Destructors
        /// <summary>
        /// The finalizer path passes false, which releases nothing; the font and timer are released
        /// only through Dispose().
        /// </summary>
        ~ThemeDefinition()
        {
            Dispose(false);
        }
        #endregion Destructors

        #region Private Members
        /// <summary>
        /// With disposing true, it releases the cached font and stops, disposes and clears the
        /// timer. A second call finds both null and does nothing more, and after disposal the Font
        /// getter can still build a new font.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeFont();
                if (blinkTimer != null)
                {
                    // Stopping before disposing ends the ticks, so this theme raises no further
                    // BlinkEvent.
                    blinkTimer.Stop();
                    blinkTimer.Dispose();
                    blinkTimer = null;
                }
            }
        }
        #endregion Private Members

        #region Private Members
        /// <summary>
        /// Runs before any font setting changes. When a font is cached, it is disposed, cleared so
        /// the Font getter rebuilds it, and the disposal is recorded in the status log; with
        /// nothing cached, it does nothing and logs nothing.
        /// </summary>
        private void DisposeFont()
        {
            if (font != null)
            {
                font.Dispose();
                font = null;
                EvroRia.Common.Status.StatusLog.Add(new EvroRia.Common.Status.StatusMessage("Theme font disposed", EvroRia.Common.Status.StatusMessageType.Information, this));
            }
        }
        #endregion Private Members

        #region Object Overrides
        /// <summary>
        /// Returns the name field, which is empty for an unnamed theme and null only if a caller
        /// sets Name to null.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
        #endregion Object Overrides

        #region Public Methods
        /// <summary>
        /// Picks a palette colour for a trace in three steps. It starts with a preferred colour
        /// from the name's hash; if that is in use, it takes the first palette colour nobody uses;
        /// and if every palette colour is taken, it takes the one used least often. traceName must
        /// be non-null, and the palette must be non-empty, because the modulo by Count otherwise
        /// divides by zero.
        /// </summary>
        public Color GetColorForTrace(string traceName, IEnumerable<Color> inUseColors)
        {
            // Hash codes can be negative, so Math.Abs keeps the index non-negative for the modulo
            // below.
            int number = Math.Abs(traceName.GetHashCode());
            // The same name gives the same preferred colour within a run. For example, a hash of
            // 45 with the 19 default colours picks index 45 % 19 = 7, which is Coral.
            Color retVal = traceColors[number % traceColors.Count];
            // inUseColors may hold the same colour several times, once per trace using it;
            // duplicates matter only to the least-used fallback.
            if (inUseColors.Contains(retVal))
            {
                // Except yields the palette colours not in use, in palette order and without
                // duplicates; FirstOrDefault gives Color.Empty when none is left.
                retVal = traceColors.Except(inUseColors).FirstOrDefault();
                // Color.Empty here means every palette colour is already in use.
                if (retVal == Color.Empty)
                {
                    // Groups the colours in use, orders the groups by count with a stable sort so
                    // ties keep their first appearance, and keeps the first one that is also in
                    // the palette. The result cannot be empty, because this branch runs only when
                    // every palette colour is in use. Example: palette Blue, Purple with Blue,
                    // Blue, Purple in use gives Purple.
                    retVal = inUseColors.GroupBy(i => i).OrderBy(x => x.Count()).Select(x => x.Key).Intersect(traceColors).First();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Convenience overload that washes the area and centres the icon.
        /// </summary>
        public void DrawNoDataState(Graphics graphics, Rectangle rect)
        {
            DrawNoDataState(graphics, rect, true);
        }
        /// <summary>
        /// Centres the icon; colorWash chooses whether the area is dimmed first.
        /// </summary>
        public void DrawNoDataState(Graphics graphics, Rectangle rect, bool colorWash)
        {
            DrawNoDataState(graphics, rect, StringAlignment.Center, colorWash);
        }
        /// <summary>
        /// Optionally covers rect with a half-transparent layer of BackgroundColor, then draws the
        /// system exclamation icon centred vertically and placed horizontally according to
        /// alignment.
        /// </summary>
        internal void DrawNoDataState(Graphics graphics, Rectangle rect, StringAlignment alignment, bool colorWash)
        {
            // Add a colored wash over the top
            if (colorWash)
            {
                // Alpha 128 of 255 lets about half of what is already drawn show through the
                // BackgroundColor layer.
                using (Brush alphaBrush = new SolidBrush(Color.FromArgb(128, BackgroundColor)))
                {
                    graphics.FillRectangle(alphaBrush, rect);
                }
            }
            // Draw a sign that we haven't got any data
            using (Icon exclamation = SystemIcons.Exclamation)
            {
                // Starts from the icon's own size and shrinks it only when it does not fit.
                Size imageSize = exclamation.Size;
                // If the icon is taller or wider than rect, it becomes a square of rect's smaller
                // side; for example, a 32x32 icon in a 100x20 area is drawn at 20x20.
                if (exclamation.Height > rect.Height || exclamation.Width > rect.Width)
                {
                    int dimen = Math.Min(rect.Width, rect.Height);
                    imageSize = new Size(dimen, dimen);
                }
                // Vertical centring uses integer division: rect.Top 10, height 50 and an icon
                // height of 32 give y = 10 + (50 - 32) / 2 = 19.
                Point imagePoint = new Point(0, rect.Top + ((rect.Height - imageSize.Height) / 2));
                // StringAlignment has only Center, Near and Far, so one of these cases always sets
                // X.
                switch (alignment)
                {
                    case StringAlignment.Center:
                        imagePoint.X = rect.Left + ((rect.Width - imageSize.Width) / 2);
                        break;
                    case StringAlignment.Near:
                        imagePoint.X = rect.Left;
                        break;
                    case StringAlignment.Far:
                        // Far aligns the icon's right edge with rect's right edge.
                        imagePoint.X = rect.Left + rect.Width - imageSize.Width;
                        break;
                }
                // DrawIcon with a destination rectangle scales the icon to imageSize, which is how
                // the shrunk square takes effect.
                graphics.DrawIcon(SystemIcons.Exclamation, new Rectangle(imagePoint, imageSize));
            }
        }
        /// <summary>
        /// Same as the five-argument overload with shade set to true.
        /// </summary>
        public void DrawBackground(Graphics graphics, Rectangle rect, Color color, bool showBorder)
        {
            DrawBackground(graphics, rect, color, showBorder, true);
        }
        /// <summary>
        /// Fills rect with color, glossed by the gradient overlay when shade is true or flat
        /// otherwise, then optionally outlines it with a faint AxisColor border.
        /// </summary>
        public void DrawBackground(Graphics graphics, Rectangle rect, Color color, bool showBorder, bool shade)
        {
            // Draw background color
            if (shade)
            {
                // Passing horizontal as true selects the vertical gradient mode, so the gloss runs
                // from top to bottom.
                DrawLinearGradient(graphics, rect, color, true);
            }
            else
            {
                using (Brush colorBrush = new SolidBrush(color))
                {
                    graphics.FillRectangle(colorBrush, rect);
                }
            }
            // Draw a border around the control
            if (showBorder)
            {
                // Alpha 64 of 255 draws the border at about a quarter of AxisColor's strength.
                using (Pen controlBackgroundBorderPen = new Pen(Color.FromArgb(64, AxisColor)))
                {
                    // GDI+ DrawRectangle covers width plus one pixels, so one is taken off each
                    // side length to keep the outline inside rect.
                    graphics.DrawRectangle(controlBackgroundBorderPen, new Rectangle(rect.Location, new Size(rect.Width - 1, rect.Height - 1)));
                }
            }
        }
        /// <summary>
        /// Fills rect with color, then paints the translucent gloss from CreateLinearGradientBrush
        /// over it. horizontal true picks LinearGradientMode.Vertical and false picks Horizontal.
        /// </summary>
        public static void DrawLinearGradient(Graphics graphics, Rectangle rect, Color color, bool horizontal)
        {
            using (Brush colorBrush = new SolidBrush(color))
            {
                graphics.FillRectangle(colorBrush, rect);
            }
            // The brush is disposed here because CreateLinearGradientBrush leaves ownership with
            // its caller.
            using (LinearGradientBrush gb = CreateLinearGradientBrush(rect, horizontal ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal))
            {
                graphics.FillRectangle(gb, rect);
            }
        }
        /// <summary>
        /// Builds a brush whose colours come entirely from the four-stop blend below; the caller
        /// owns the returned brush and must dispose it.
        /// </summary>
        public static LinearGradientBrush CreateLinearGradientBrush(Rectangle rect, LinearGradientMode mode)
        {
            // The two white end colours are replaced by the InterpolationColors assignment below.
            LinearGradientBrush gb = new LinearGradientBrush(rect, Color.White, Color.White, mode);
            // The length along the gradient: the width for horizontal mode and the height for
            // every other mode.
            float dimen = (mode == LinearGradientMode.Horizontal) ? rect.Width : rect.Height;
            // Places the highlight edge about 20 pixels in, as a fraction clamped to 0.15–0.45. A
            // height of 100 gives 0.2, 40 gives 0.5 clamped to 0.45, and 200 gives 0.1 raised to
            // 0.15.
            float pos = Math.Max(0.15f, Math.Min(0.45f, 20f / dimen));
            // Four stops run from 0 to 1, as ColorBlend requires. A bright translucent white fades
            // to light grey at pos, steps almost instantly 0.001 later to a faint dark tone, then
            // ends in a nearly transparent white, giving a glossy band over the base fill.
            gb.InterpolationColors = new ColorBlend
            {
                Positions = new[] { 0, pos, pos + 0.001f, 1f },
                Colors = new[] { Color.FromArgb(160, 255, 255, 255), Color.FromArgb(90, 200, 200, 200), Color.FromArgb(35, 32, 32, 32), Color.FromArgb(25, 255, 255, 255) }
            };
            return gb;
        }
        #endregion Public Methods

        #region Interface Methods
        /// <summary>
        /// Nothing is deferred during initialization; only EndInit does any work.
        /// </summary>
        public void BeginInit()
        {
        }
        /// <summary>
        /// Supplies 19 default trace colours when none were set, so a loaded or copied palette is
        /// kept as it is. Once the palette is filled, calling it again does nothing, and it raises
        /// no ThemeChanged.
        /// </summary>
        public void EndInit()
        {
            // Defaults will be hard coded
            if (traceColors.Count == 0)
            {
                // The order matters: GetColorForTrace indexes this list by hash, and its fallback
                // takes the first free colour in this order.
                traceColors.AddRange(new List<Color>
                {
                    Color.Blue,
                    Color.Purple,
                    Color.Green,
                    Color.Black,
                    Color.Maroon,
                    Color.Goldenrod,
                    Color.Fuchsia,
                    Color.Coral,
                    Color.Teal,
                    Color.Gray,
                    Color.Red,
                    Color.DarkOliveGreen,
                    Color.SaddleBrown,
                    Color.DarkSlateBlue,
                    Color.SteelBlue,
                    Color.Crimson,
                    Color.Firebrick,
                    Color.OrangeRed,
                    Color.Olive
                });
            }
        }
        /// <summary>
        /// Releases the cached font and the blink timer and keeps the finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Interface Methods

        #region Private Members
        /// <summary>
        /// Raises ThemeChanged with empty arguments; the null check avoids invoking the event when
        /// nobody has subscribed.
        /// </summary>
        private void OnThemeChanged()
        {
            if (ThemeChanged != null)
                ThemeChanged(this, new EventArgs());
        }
        #endregion Private Members
    }
}

namespace EvroRia.Windows.Forms.Themed
{
  using System;
  using System.Collections;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows.Forms;
  using System.Xml;
  using EvroRia.Common;

  /// <summary>
  /// Reads theme files through the XML object-document base class; the private constructor leaves
  /// Deserialize as the only way to create one.
  /// </summary>
  internal sealed class ThemeXmlDocument : BaseObjectXmlDocument
  {
    // XML document definitions for the theme asset
    // ClassName    : theme
    // Version      : 1.0

    private const int Version1_0 = 1;
    /// <summary>
    /// Deserialize accepts only this schema version and reports an error for any other.
    /// </summary>
    private const int CurrentVersion = Version1_0;
    /// <summary>
    /// The document class name that both InternalLoad and Deserialize require.
    /// </summary>
    private const string SupportedDocumentClass = "theme";

    /// <summary>
    /// Passes null and this namespace's name as a string to the base constructor.
    /// </summary>
    private ThemeXmlDocument()
      : base(null, "EvroRia.Windows.Forms.Themed")
    {
    }

    /// <summary>
    /// Runs the base load steps, then reports an error when the document class is not "theme".
    /// </summary>
    protected override void InternalLoad()
    {
      base.InternalLoad();

      if (DocumentClass != SupportedDocumentClass)
      {
        ReportError(new NotSupportedException("XML data is of an incorrect class"));
      }
    }

    // Return null and set variable to load errors on failure
    public static ThemeDefinition Deserialize(string path, out ArrayList loadErrors)
    {
      // def is assigned only when the class, version and node count all check out; every other
      // path leaves it null.
      ThemeDefinition def = null;

      ThemeXmlDocument doc = new ThemeXmlDocument();

      // Loads the document from path before its class and version are read.
      doc.Load(path);

      // A wrong document class stops here, before any object is read.
      if (doc.DocumentClass != SupportedDocumentClass)
      {
        doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
      }
      else
      {
        switch (doc.SchemaVersion)
        {
          case CurrentVersion:
            {
              // Selects the object nodes under the root; a theme file must have exactly one.
              XmlNodeList nodes = doc.SelectNodesFromRoot(ObjectNodeTag);

              if (nodes.Count == 1)
              {
                // ReadObject builds the object from the node, and the cast requires it to be a
                // ThemeDefinition; any other type throws InvalidCastException.
                def = (ThemeDefinition)doc.ReadObject(nodes.Item(0));
              }
              else
              {
                // Zero or several object nodes are reported as an invalid theme, and null is
                // returned.
                doc.ReportError(new InvalidOperationException("not a valid theme definition"));
              }
            }
            break;

          default:
            doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
            break;
        }
      }

      // loadErrors is set on every path that reaches here, so callers should read it together with
      // a null result to learn why loading failed.
      loadErrors = doc.LoadErrors;
      return def;
    }
  }

  /// <summary>
  /// Internal contract with one member, Remove, which takes a CustomListViewItem; only this
  /// assembly can implement or call it.
  /// </summary>
  internal interface ICustomListViewItemParent
  {
    void Remove(CustomListViewItem item);
  }
}
