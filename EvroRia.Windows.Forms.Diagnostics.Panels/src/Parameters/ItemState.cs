/*
 * Bit flags for a parameter item's state; the values may be combined.
 */
using System;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    [Flags]
    internal enum ItemState
    {
        Normal = 0,
        Edited = 1,
        OutOfRange = 2,
        ReadOnly = 4
    }
}
