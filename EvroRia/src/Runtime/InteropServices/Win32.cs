using System;
using System.Runtime.InteropServices;

namespace EvroRia.Runtime.InteropServices.Win32
{
    /// <summary>
    /// NMHDR (winuser.h): the header that starts every WM_NOTIFY message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NotifyMessageHeader
    {
        public IntPtr WindowHandle;     // hwndFrom
        public IntPtr ControlId;        // idFrom
        public int Code;                // code: an NM_*, LVN_* or HDN_* value (User32.NativeMethods)
    }

    /// <summary>
    /// NMCUSTOMDRAW (commctrl.h), sent with NM_CUSTOMDRAW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NotifyMessageCustomDraw
    {
        public NotifyMessageHeader Header;          // hdr
        public CustomDrawDrawStages DrawStage;      // dwDrawStage
        public IntPtr DeviceContext;                // hdc
        public Gdi32.Win32Rectangle Bounds;         // rc
        public IntPtr ItemSpec;                     // dwItemSpec: the row index for a list view
        public uint ItemState;                      // uItemState
        public IntPtr ItemLParam;                   // lItemlParam
    }

    /// <summary>
    /// NMLVCUSTOMDRAW (commctrl.h): a list view's NM_CUSTOMDRAW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NotifyMessageListViewCustomDraw
    {
        public NotifyMessageCustomDraw NotifyMessage;   // nmcd
        public int TextColor;                           // clrText
        public int TextBackColor;                       // clrTextBk
        public int SubItem;                             // iSubItem
        public uint ItemType;                           // dwItemType
        public int FaceColor;                           // clrFace
        public int IconEffect;                          // iIconEffect
        public int IconPhase;                           // iIconPhase
        public int PartId;                              // iPartId
        public int StateId;                             // iStateId
        public Gdi32.Win32Rectangle TextBounds;         // rcText
        public uint Align;                              // uAlign
    }

    /// <summary>
    /// CDDS_* (commctrl.h): the stage of a custom-draw cycle.
    /// </summary>
    [Flags]
    public enum CustomDrawDrawStages
    {
        CDDS_PREPAINT = 0x00000001,
        CDDS_ITEMPREPAINT = 0x00010001,     // CDDS_ITEM | CDDS_PREPAINT
        CDDS_SUBITEM = 0x00020000,
    }

    /// <summary>
    /// CDRF_* (commctrl.h): answers to NM_CUSTOMDRAW, returned as the message result.
    /// </summary>
    public static class CustomDrawReturnValues
    {
        public const int CDRF_DODEFAULT = 0x00000000;
        public const int CDRF_NOTIFYITEMDRAW = 0x00000020;
        public const int CDRF_NOTIFYSUBITEMDRAW = 0x00000020;
        public const int CDRF_SKIPPOSTPAINT = 0x00000100;
    }
}
