using System;
using System.Windows.Forms;

namespace EvroRia.SOASecurity
{
    public class BytesEventArgs : EventArgs
    {
        public BytesEventArgs(long count)
        {
            Count = count;
        }

        public long Count { get; private set; }
    }

    /// <summary>
    /// Reports the bytes of the broker's replies as they are read: ContentSizeChanged with the size
    /// of a reply, then ReadBytes with each part read. The events are raised on MarshalControl's
    /// thread when it has a window.
    /// </summary>
    public static class Progress
    {
        public static event EventHandler<BytesEventArgs> ReadBytes;

        public static event EventHandler<BytesEventArgs> ContentSizeChanged;

        public static Control MarshalControl { get; set; }

        internal static void OnContentSizeChanged(long size)
        {
            Raise(ContentSizeChanged, size);
        }

        internal static void OnReadBytes(long count)
        {
            Raise(ReadBytes, count);
        }

        private static void Raise(EventHandler<BytesEventArgs> handler, long count)
        {
            if (handler == null)
            {
                return;
            }

            Control control = MarshalControl;
            if (control != null && control.IsHandleCreated && control.InvokeRequired)
            {
                control.BeginInvoke(handler, null, new BytesEventArgs(count));
            }
            else
            {
                handler(null, new BytesEventArgs(count));
            }
        }
    }
}
