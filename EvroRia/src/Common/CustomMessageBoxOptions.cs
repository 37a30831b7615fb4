/*
 * Bit flags for optional message box behaviour, combinable with bitwise OR.
 */
using System;

namespace EvroRia.Common
{
    [Flags]
    public enum CustomMessageBoxOptions
    {
        None = 0,
        WordWrap = 1 << 0,
        AllowPrinting = 1 << 1,
    }
}
