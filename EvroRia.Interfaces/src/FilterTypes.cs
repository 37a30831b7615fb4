using System;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Used to indicate what type of filters a Panel supports.
    /// </summary>
    [Flags]
    public enum FilterTypes
    {
        General         = 0x01,
        Engine          = 0x02,
        Transmission    = 0x04,
        Vehicle         = 0x08,
        OBD             = 0x10,
        Aftertreatment  = 0x20,
        FIS             = 0x40,
        Hvac            = 0x80,
        ExteriorLighting= 0x100,
        InteriorLighting =0x200,
        /// <summary>
        /// 0xFFFF has every bit from 0x01 to 0x8000 set, so it contains each filter defined above.
        /// </summary>
        AlwaysVisible   = 0xFFFF,           // Pseudo-filter...always visible.
    }
}
