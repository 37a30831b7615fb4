/*
 * Three glyph behaviors; Always and Default alias Show, Sorted aliases ShowWithChildrenOnly.
 */
namespace EvroRia.Windows.Forms
{
    public enum GlyphBehavior
    {
        Show,
        Hide,
        ShowWithChildrenOnly,
        Always = Show,
        Default = Show,
        Sorted = ShowWithChildrenOnly
    }
}
