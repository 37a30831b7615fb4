/*
 * Indices into an image list for parameter rows; -1 means no image.
 */
namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    internal enum ImageIndex
    {
        NoImage = -1,
        Edited = 0,
        OutOfRange = 1,
        Group = 2,
        GroupEdited = 3,
        GroupWarning = 4,
        Normal = 5
    }
}
