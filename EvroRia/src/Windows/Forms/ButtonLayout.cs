/*
 * ImageBeforeText is 4, not 2, and Default is an alias of it.
 */
namespace EvroRia.Windows.Forms
{
    public enum ButtonLayout
    {
        None,
        ImageAboveText,
        ImageBeforeText = 4,
        Default = ImageBeforeText
    }
}
