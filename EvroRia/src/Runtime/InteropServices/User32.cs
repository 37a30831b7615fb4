using System;
using System.Runtime.InteropServices;

namespace EvroRia.Runtime.InteropServices.Win32.User32
{
    /// <summary>
    /// WM_* (winuser.h): window messages.
    /// </summary>
    public static class MessageID
    {
        public const int WM_ERASEBKGND = 0x0014;
        public const int WM_NOTIFY = 0x004E;
        public const int WM_HSCROLL = 0x0114;
        public const int WM_VSCROLL = 0x0115;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_THEMECHANGED = 0x031A;
        /// <summary>
        /// WM_USER + 0x1C00: added to a message that Windows Forms reflects back to the control
        /// that sent it.
        /// </summary>
        public const int WM_REFLECT = 0x0400 + 0x1C00;
    }

    public static class NativeMethods
    {
        // Notification codes (commctrl.h), as NotifyMessageHeader.Code holds them.
        public const int NM_CUSTOMDRAW = 0 - 12;            // NM_FIRST - 12
        public const int LVN_ITEMCHANGING = -100 - 0;       // LVN_FIRST - 0
        public const int LVN_ITEMCHANGED = -100 - 1;
        public const int LVN_INSERTITEM = -100 - 2;
        public const int LVN_DELETEITEM = -100 - 3;
        public const int LVN_DELETEALLITEMS = -100 - 4;
        public const int LVN_BEGINDRAG = -100 - 9;
        public const int HDN_DIVIDERDBLCLICKW = -300 - 25;   // HDN_DIVIDERDBLCLICKW: HDN_FIRST - 25

        private const int HDM_GETBITMAPMARGIN = 0x1200 + 21; // HDM_FIRST + 21

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// GetKeyState: the high bit (a negative result) is set while the key is down.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetKeyState")]
        public static extern short NativeGetKeyState(int virtualKey);

        /// <summary>
        /// Header_GetBitmapMargin: the width in pixels of the margin around a header's bitmap.
        /// </summary>
        public static int HeaderGetBitmapMargin(IntPtr header)
        {
            return (int)SendMessage(header, HDM_GETBITMAPMARGIN, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
