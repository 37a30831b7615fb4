using System;
using System.Drawing;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Interface used by custom instruments that require the usability of having a text title
    /// and associated units of measure.
    /// </summary>
    public interface IInstrumentTitleCallback
    {
        /// <summary>
        /// Gets a <see cref="String"/> describing this instrument.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets a short <see cref="String"/> describing this instrument.
        /// </summary>
        string ShortTitle { get; }

        /// <summary>
        /// Gets a <see cref="String"/> corresponding to the units of measure associated with
        /// this instrument.
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// Gets or sets an <see cref="Int32"/> specifying the percentage of the total control height/width
        /// that the displayed text will occupy.
        /// </summary>
        int TitleLengthPercentOfControl { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="Boolean"/> indicating whether or not the "title context" backeground color
        /// should be invoked (true) or let the instrument's Leds theme take over (false).
        /// </summary>
        bool UseTitleThemeProviderBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="Boolean"/> indicating whether or not the title and/or unit strings
        /// will break over multiple lines if needed, or force the instrument to a larger size.
        /// </summary>
        bool TitleWordWrap { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="LabelPosition"/> specifying where the title string will appear in the instrument.
        /// </summary>
        LabelPosition TitlePosition { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="StringAlignment"/> specifying where the title string will be precisely placed
        /// within its footprint.
        /// </summary>
        StringAlignment TitleAlignment { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="StringAlignment"/> specifying where the unit string will be precisely placed
        /// within its footprint.
        /// </summary>
        StringAlignment UnitAlignment { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="Label.TextOrientation"/> controlling how the title string will be oriented on the instrument.
        /// </summary>
        Label.TextOrientation TitleOrientation { get; set; }

        /// <summary>
        /// Bubbled event indicating that a change to the title string has ocurred, and that the representation control
        /// should be invalidated.
        /// </summary>
        event EventHandler TitleChanged;

        /// <summary>
        /// Bubbled event indicating that a change to the unit string has ocurred, and that the representation control
        /// should be invalidated.
        /// </summary>
        event EventHandler UnitChanged;

    }

    /// <summary>
    /// Enum specifying where a text label should appear on an edge of an instrument.
    /// </summary>
    public enum LabelPosition
    {
        /// <summary>
        /// Indicates that no label should be displayed on the instrument.
        /// </summary>
        None,
        /// <summary>
        /// Indicates that a label should be displayed at the top edge of an instrument.
        /// </summary>
        Top,
        /// <summary>
        /// Indicates that a label should be displayed at the bottom edge of an instrument. 
        /// </summary>
        Bottom,
        /// <summary>
        /// Indicates that a label should be displayed at the left edge of an instrument.
        /// </summary>
        Left,
        /// <summary>
        /// Indicates that a label should be displayed at the right edge of an instrument.
        /// </summary>
        Right,
        /// <summary>
        /// Indicates that a label should be displayed over the instrument, taking none of its space.
        /// </summary>
        Overlay
    }
}
