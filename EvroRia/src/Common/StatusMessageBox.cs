using System.Windows.Forms;
using EvroRia.Common.Status;

namespace EvroRia.Common
{
    /// <summary>
    /// Emits status messages and shows a message box simultaneously.
    /// </summary>
    public static class StatusMessageBox
    {
        /// <summary>
        /// Emits a status message and shows a <see cref="MessageBox"/> with the
        /// message and an icon representing the <paramref name="type"/>.
        /// </summary>
        /// <param name="parent">The parent control for thread safety and to
        /// properly associate the message with its source.</param>
        /// <param name="message">The message to show and emit.</param>
        /// <param name="type">The <see cref="StatusMessageType"/> to associate
        /// the message emittance.</param>
        public static void Report(Control parent, string message, StatusMessageType type)
        {
            Report(parent, message, type, false);
        }

        /// <summary>
        /// Emits a status message and shows a <see cref="MessageBox"/> with the
        /// message and an icon representing the <paramref name="type"/>.
        /// </summary>
        /// <param name="parent">The parent control for thread safety and to
        /// properly associate the message with its source.</param>
        /// <param name="message">The message to show and emit.</param>
        /// <param name="type">The <see cref="StatusMessageType"/> to associate
        /// the message emittance.</param>
        /// <param name="wordWrap">if set to <c>true</c> [word wrap].</param>
        public static void Report(Control parent, string message, StatusMessageType type, bool wordWrap)
        {
            // Both shorter overloads use the Error icon, whatever the type.
            Report(parent, message, type, MessageBoxIcon.Error, wordWrap);
        }

        /// <summary>
        /// Emits a status message and shows a <see cref="MessageBox"/> with the
        /// message and an icon representing the <paramref name="type"/>.
        /// </summary>
        /// <param name="parent">The parent control for thread safety and to
        /// properly associate the message with its source.</param>
        /// <param name="message">The message to show and emit.</param>
        /// <param name="type">The <see cref="StatusMessageType"/> to associate
        /// the message emittance.</param>
        /// <param name="icon">One of the
        /// <see cref="MessageBoxIcon"/> values that specifies which
        /// icon to display in the message box. </param>
        /// <param name="wordWrap">if set to <c>true</c> [word wrap].</param>
        public static void Report(Control parent, string message,
            StatusMessageType type, MessageBoxIcon icon, bool wordWrap)
        {
            StatusMessage statusMessage = new StatusMessage(message, type, parent);

            // The message is logged before any box is shown, so the log entry exists even when the
            // box is skipped.
            StatusLog.Add(statusMessage);

            // A parent that exists but is hidden gets no box, only the log entry. A null parent
            // still shows an unowned box.
            if (parent == null || parent.Visible)
            {
                // Printing is always allowed. Word wrap is added only when requested.
                CustomMessageBox.Show(parent, message, ApplicationInformation.ProductName,
                    MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1,
                    CustomMessageBoxOptions.AllowPrinting |
                    (wordWrap ? CustomMessageBoxOptions.WordWrap :
                    CustomMessageBoxOptions.None));
            }
        }
    }
}
