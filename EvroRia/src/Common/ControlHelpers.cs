using System;
using System.Windows.Forms;

namespace EvroRia.Common
{
    /// <summary>
    /// Provides control property helpers.
    /// </summary>
    public static class ControlHelpers
    {
        #region Methods

        /// <summary>
        /// Determines if a specified <see cref="T:Control"/> is right to left.
        /// </summary>
        /// <param name="control">The control to check.</param>
        /// <returns>true if right-to-left, otherwise false.</returns>
        public static bool IsRightToLeft(Control control)
        {
            bool isRightToLeft = false;

            if (control == null)
                throw new ArgumentNullException("control", "this method requires a valid control");

            // Inherit defers to the parent chain, so a top-level control set to Inherit counts as
            // left-to-right.
            switch (control.RightToLeft)
            {
                case RightToLeft.Inherit:
                    if (control.Parent != null)
                        isRightToLeft = IsRightToLeft(control.Parent);
                    break;

                case RightToLeft.Yes:
                    isRightToLeft = true;
                    break;

                case RightToLeft.No:
                    isRightToLeft = false;
                    break;
            }
            return isRightToLeft;
        }

        /// <summary>
        /// Gets the message box options necessary for a specified <see cref="T:Control"/> 
        /// if it is hosted on an RTL operating system.
        /// </summary>
        /// <param name="control">The <see cref="T:Control"/> to check.</param>
        /// <returns>
        /// <see cref="E:RightAlign"/> and <see cref="E:RightToLeftReading"/>, if 
        /// <paramref name="control"/> is right-to-left; otherwise <see cref="F:None"/>.
        /// </returns>
        public static MessageBoxOptions GetRightToLeftOptions(Control control)
        {
            // (MessageBoxOptions)0 means no options. Both flags are set so the text is
            // right-aligned and read right to left.
            return !IsRightToLeft(control) ? (MessageBoxOptions)0 :
                (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
        }

        /// <summary>
        /// Displays a message box in front of the specified object and with the specified text, 
        /// caption, buttons, icon, and default button options.
        /// </summary>
        /// <param name="owner">A <see cref="T:Control"/> that represents the owner window.</param>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="buttons">One of the <see cref="T:MessageBoxButtons"/> values specifying which buttons to display in the message box.</param>
        /// <param name="icon">One of the <see cref="T:MessageBoxIcon"/> values specifying which icon to display within the message box.</param>
        /// <param name="defaultButton">One of the <see cref="T:MessageBoxDefaultButton"/> values specifying which is the default button for the message box.</param>
        /// <returns>A <see cref="T:DialogResult"/> value specifying in which manner the user 
        /// closed the message box.</returns>
        public static DialogResult ShowMessageBox(Control owner, string text,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // owner must not be null, since IsRightToLeft throws on null. The caption is always
            // the product name.
            return MessageBox.Show(owner, text, ApplicationInformation.ProductName, buttons,
                icon, defaultButton, GetRightToLeftOptions(owner));
        }

        /// <summary>
        /// Displays a message box in front of the specified object and with the specified text, 
        /// caption, buttons, icon, and default button options.
        /// </summary>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="buttons">One of the <see cref="T:MessageBoxButtons"/> values specifying which buttons to display in the message box.</param>
        /// <param name="icon">One of the <see cref="T:MessageBoxIcon"/> values specifying which icon to display within the message box.</param>
        /// <param name="defaultButton">One of the <see cref="T:MessageBoxDefaultButton"/> values specifying which is the default button for the message box.</param>
        /// <returns>A <see cref="T:DialogResult"/> value specifying in which manner the user 
        /// closed the message box.</returns>
        public static DialogResult ShowMessageBox(string text, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // The owner is the open form named "MainForm", if there is one. When none is open, a
            // null owner is passed and no right-to-left options are applied.
            Control owner = (Control)Application.OpenForms["MainForm"];
            MessageBoxOptions options = (MessageBoxOptions)0;
            // Skips the right-to-left check for a null owner, which IsRightToLeft would reject.
            if (owner != null)
                options = GetRightToLeftOptions(owner);

            return MessageBox.Show((IWin32Window)owner, text, ApplicationInformation.ProductName,
                buttons, icon, defaultButton, options);
        }

        /// <summary>
        /// Determines whether the specified control is null or is Disposed.
        /// </summary>
        /// <param name="control">The control to check.</param>
        /// <returns>true if the control is null or is disposed; otherwise false.</returns>
        public static bool IsNullOrDisposed(Control control)
        {
            // The short-circuit keeps IsDisposed from being read on null.
            return control == null || control.IsDisposed;
        }

        #endregion Methods
    }
}
