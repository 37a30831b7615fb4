/*
 * Internal two-value glyph state; Opened is 0, so it is the default.
 */
namespace EvroRia.Windows.Forms
{
    internal enum GlyphState
    {
        Opened,
        Closed,
    }
}
