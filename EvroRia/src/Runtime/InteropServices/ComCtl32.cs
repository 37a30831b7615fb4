using System;
using System.Runtime.InteropServices;
using EvroRia.Runtime.InteropServices.Win32.Gdi32;

namespace EvroRia.Runtime.InteropServices.Win32.ComCtl32
{
    /// <summary>
    /// LVM_* (commctrl.h): list-view messages.
    /// </summary>
    public static class ListViewMessages
    {
        private const int LVM_FIRST = 0x1000;
        public const int LVM_SCROLL = LVM_FIRST + 20;
        public const int LVM_GETHEADER = LVM_FIRST + 31;
        public const int LVM_GETSUBITEMRECT = LVM_FIRST + 56;
        public const int LVM_SUBITEMHITTEST = LVM_FIRST + 57;
    }

    /// <summary>
    /// LVIS_* (commctrl.h): list-view item states.
    /// </summary>
    [Flags]
    public enum ListViewItemStates
    {
        LVIS_FOCUSED = 0x0001,
        LVIS_DROPHILITED = 0x0008,
    }

    /// <summary>
    /// LVHT_* (commctrl.h): where a list-view hit test landed.
    /// </summary>
    [Flags]
    public enum ListViewHitTestFlags
    {
        LVHT_ONITEMICON = 0x0002,
        LVHT_ONITEMLABEL = 0x0004,
        LVHT_ONITEM = 0x000E,       // LVHT_ONITEMICON | LVHT_ONITEMLABEL | LVHT_ONITEMSTATEICON
    }

    /// <summary>
    /// LVHITTESTINFO (commctrl.h), filled in by LVM_SUBITEMHITTEST.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ListViewHitTestInfo
    {
        public Win32Point Point;            // pt
        public ListViewHitTestFlags Flags;  // flags
        public int Item;                    // iItem
        public int SubItem;                 // iSubItem
        public int Group;                   // iGroup
    }

    /// <summary>
    /// NMHEADER (commctrl.h), sent with the HDN_* notifications.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NotifyMessageListHeader
    {
        public NotifyMessageHeader Header;  // hdr
        public int Item;                    // iItem: the column
        public int MouseButton;             // iButton: 0 left, 1 right, 2 middle
        public IntPtr HeaderItem;           // pitem
    }

    /// <summary>
    /// NMLISTVIEW (commctrl.h), sent with the LVN_* notifications.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NotifyMessageListView
    {
        public NotifyMessageHeader Header;      // hdr
        public int Item;                        // iItem
        public int SubItem;                     // iSubItem
        public ListViewItemStates NewState;     // uNewState
        public ListViewItemStates OldState;     // uOldState
        public ListViewItemStates ChangedMask;  // uChanged
        public Win32Point Action;               // ptAction
        public IntPtr LParam;                   // lParam
    }
}
