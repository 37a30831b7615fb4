/*
 * Marks a track bar change as from a user event (0) or code (1).
 */
namespace EvroRia.Windows.Forms
{
    public enum TrackBarAction
    {
        ByUserEvent = 0,
        ByCode = 1
    }
}
