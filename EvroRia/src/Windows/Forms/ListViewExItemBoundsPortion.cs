/*
 * Five list item bounds portions; Entire is 0, the default.
 */
namespace EvroRia.Windows.Forms
{
    public enum ListViewExItemBoundsPortion
    {
        Entire,
        Label,
        Icon,
        State,
        Glyph,
    }
}
