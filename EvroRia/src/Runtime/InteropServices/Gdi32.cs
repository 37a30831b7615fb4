using System.Drawing;
using System.Runtime.InteropServices;

namespace EvroRia.Runtime.InteropServices.Win32.Gdi32
{
    /// <summary>
    /// RECT (windef.h).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Rectangle
    {
        /// <summary>
        /// Sequential layout keeps this field order, which matches the native struct for
        /// marshalling.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rectangle ToRectangle()
        {
            // Width is Right − Left: (10, 20, 110, 70) gives 100×50 at (10, 20).
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }

    /// <summary>
    /// POINT (windef.h).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Point
    {
        public int X;
        public int Y;

        public Win32Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
