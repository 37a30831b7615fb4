using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Common.Properties;
using EvroRia.Settings;

namespace EvroRia.Common
{
   /// <summary>
   /// A specialized message box for informing the user about an execution paths consequences. 
   /// Usually called before a potential destructive action.
   /// Is never shown when it is NEVER supposed to be shown to an enduser. 
   /// </summary>
   [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
   public partial class WarningMessageBox : CustomMessageBox
   {
      /// <summary>
      /// The base constructor runs first, with the warning icon, Button1 as default and word wrap
      /// on. The print button stays hidden.
      /// </summary>
      private WarningMessageBox(string message, string title, MessageBoxButtons buttons)
         : base(message, title, buttons, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, CustomMessageBoxOptions.WordWrap)
      {
         InitializeComponent();
         // Set again because applying this form's own resources to "$this" can replace the title
         // set by the base constructor.
         Text = title;

         // Add the optional MessageBoxDontShowAgain checkbox in the layout.
         tableLayoutPanel.Controls.Add(checkBoxDontShow, 1, 1);
         // Cell (1,1) is in the button row, left of the print button in column 2.
         checkBoxDontShow.Dock = DockStyle.Fill;
         RecalculateTableLayout();
      }   

      /// <summary>
      /// Shows a specialized message with a warning icon and localized
      /// OK and Cancel Buttons. Designed to ask if it is really ok to execute
      /// an action or operation.
      /// </summary>
      /// <param name="parent">Parent Window</param>
      /// <param name="title">Title of the message box</param>
      /// <param name="message">The text</param>
      /// <param name="warningSettingName">Setting of this warning</param>
      /// <returns>True, if execution should be continued</returns>
      public static bool Show(IWin32Window parent, string message, string title, string warningSettingName)
      {
         return Show(parent, message, title, MessageBoxButtons.OKCancel, warningSettingName);
      }

      /// <summary>
      /// Shows a specialized message with a warning icon and localized
      /// Buttons defined by the buttons parameter
      /// </summary>
      /// <param name="parent">Parent Window</param>
      /// <param name="title">Title of the message box</param>
      /// <param name="message">The text</param>
      /// <param name="buttons">MessageBoxButtons</param>
      /// <param name="warningSettingName">Setting of this warning</param>
      /// <returns>True, if "OK" or "Yes", otherwise false</returns>
      public static bool Show(IWin32Window parent, string message, string title, MessageBoxButtons buttons,
         string warningSettingName)
      {
         // A null or empty setting name always shows the box, with the checkbox hidden. Otherwise
         // the flag is read from the "Warnings" section and defaults to true. False means the user
         // opted out, and the action counts as confirmed without the box being shown.
         if (!string.IsNullOrEmpty(warningSettingName))
         {
            if (!SettingsManager.GlobalInstance.GetValue<bool>(warningSettingName, "Warnings", true))
               return true;
         }
         using (WarningMessageBox warningMessageBox = new WarningMessageBox(message, title, buttons))
         {
            // visible if a setting is there
            warningMessageBox.checkBoxDontShow.Visible = !string.IsNullOrEmpty(warningSettingName);
            DialogResult result = warningMessageBox.ShowDialog(parent);
            if (!string.IsNullOrEmpty(warningSettingName))
            {
               // The opt-out is saved only when the result differs from the cancel button's
               // result. Cancel, No or Ignore, depending on the buttons, never suppresses the
               // warning, and neither does closing the window, which returns Cancel.
               if (warningMessageBox.checkBoxDontShow.Checked && result != warningMessageBox.CancelButton.DialogResult)
               {
                  SettingsManager.GlobalInstance.SetValue(warningSettingName, "Warnings", false, false);
               }
            }
            // DialogResult.OK or DialogResult.Yes yields true.
            return (result == DialogResult.OK || result == DialogResult.Yes);
         }
      }

      /// <summary>
      /// Warns to close logfile.
      /// </summary>
      /// <param name="parent">The parent.</param>
      /// <param name="title">The title.</param>
      /// <returns><b>true</b> if user has confirmed this warning was closed.</returns>
      public static bool WarnCloseLogFile(IWin32Window parent, string title)
      {
         // The setting name is the key under "Warnings"; renaming it brings back warnings that
         // users already turned off.
         return Show(parent, Resources.WarningCloseLogFile, title, "WarningCloseLogFile");
      }

      /// <summary>
      /// Warns during many subscriptions.
      /// </summary>
      /// <param name="parent">The parent.</param>
      /// <param name="title">The title.</param>
      /// <returns><b>true</b> if user has confirmed this warning was closed.</returns>
      public static bool WarnCloseConnections(IWin32Window parent, string title)
      {
         return Show(parent, Resources.WarningCloseConnections, title, "WarningCloseConnections");
      }

      public static bool WarnLanguageChangeNeedsRestart(IWin32Window parent, string title)
      {
         return Show(parent, Resources.WarningLanguageChangeNeedsRestart, title, "WarningLanguageChangeNeedsRestart");
      }

      /// <summary>
      /// Warns the minimum required ram.
      /// </summary>
      /// <param name="parent">The parent.</param>
      /// <param name="title">The title.</param>
      public static void WarnMinimumRequiredRam(IWin32Window parent, string title)
      {
         // The stored value is divided by 1024 to give megabytes, e.g. 4194304 becomes 4096.
         // Integer division drops any remainder.
         ulong ramInMb = ApplicationInformation.ProductMinimumRequiredRam / 1024;
         // The format receives the title as {0} and the megabyte figure as {1}.
         string message = string.Format(CultureInfo.CurrentUICulture, Resources.FormatWarningMinimumRequiredRam, title, ramInMb);
         // With only an OK button, ticking the checkbox and pressing OK turns this warning off for
         // good. The result is not used.
         Show(parent, message, title, MessageBoxButtons.OK, "WarningMinimumRequiredRam");
      }
   }
}
