using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms;

namespace EvroRia.Common
{
   /// <summary>
   /// CustomMessageBox mimics Win32 API MessageBox by providing similar features and behavior.
   /// While Windows Forms offers a similar class, MessageBox, is useless when it comes down to customization.
   /// This class can be totally customized and work with applications localized to different languages. 
   /// Most importantly, CustomMessageBox provides an option so that you can customize your buttons.
   /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms645505%28v=vs.85%29.aspx
   /// <example>
   /// CustomMessageBox.Show(this);
   /// CustomMessageBox.Show(this, "My message", "My title");
   /// CustomMessageBox.Show(this, "My message", "My title", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
   /// </example>
   /// </summary>
   [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
   public partial class CustomMessageBox : Form, IProvideHtml
   {
      /// <summary>
      /// The order matters: the width check reads the text box ClientSize only after
      /// SetMessageBoxButtons has reassigned the text box size. Moving the check earlier changes
      /// the width it compares against.
      /// </summary>
      internal CustomMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon,
         MessageBoxDefaultButton defaultButton, CustomMessageBoxOptions options)
         : this()
      {
         // Each option is its own flag and they can be combined; any set bit of a flag turns that
         // feature on.
         this.textBoxMessage.WordWrap = (options & CustomMessageBoxOptions.WordWrap) > 0;
         this.buttonPrint.Visible = (options & CustomMessageBoxOptions.AllowPrinting) > 0;
         Text = title;

         // because message may include newlines not in the usual Windows newline (\r\n) format (e.g. on UNIX 
         // platforms, where the newline character is just \n), fix the new string to have all newlines in one format
         StringBuilder stringBuilder = new StringBuilder(message);
         // Collapsing \r\n to \n first stops the second replace from producing \r\r\n. Example:
         // "a\r\nb\nc" becomes "a\nb\nc", then "a\r\nb\r\nc". A lone \r is left as it is.
         stringBuilder.Replace("\r\n", "\n");
         stringBuilder.Replace("\n", "\r\n");
         textBoxMessage.Text = stringBuilder.ToString();
         SetMessageBoxIcon(icon);
         SetMessageBoxButtons(buttons, defaultButton);
         // Words are split on spaces only, so text joined by a newline counts as one word.
         string[] words = message.Split(' ');
         string longestWord = words.OrderBy(w => { return w.Length; }).LastOrDefault();
         if (longestWord != null)
         {
            Size actual = TextRenderer.MeasureText(longestWord, Font);
            // Two scroll bar widths are kept free as a margin inside the text box.
            int possibleWidth = textBoxMessage.ClientSize.Width - SystemInformation.VerticalScrollBarWidth * 2;
            if (actual.Width > possibleWidth)
            {
               // The overflow is added to both width and height. Example: a 420 px word against
               // 380 px of room grows the form by 40 x 40 px.
               Size += new Size(actual.Width - possibleWidth, actual.Width - possibleWidth);
            }
         }
      }

      /// <summary>
      /// Starts at Hand, which has the same value as Error and Stop and matches the designer's
      /// ErrorImage. SetMessageBoxIcon skips those values, so the designer image stays.
      /// </summary>
      MessageBoxIcon icon = MessageBoxIcon.Hand;

      /// <summary>Initializes a new instance of the <see cref="CustomMessageBox"/> class.</summary>
      CustomMessageBox()
      {
         // Set before InitializeComponent so the controls it creates inherit the system message
         // box font, unless their resources set another.
         Font = SystemFonts.MessageBoxFont;
         InitializeComponent();
      }

      /// <summary>Raises the Shown event.</summary>
      /// <param name="e">
      /// A System.EventArgs that contains the event data.
      /// </param>
      protected override void OnShown(EventArgs e)
      {
         // MessageBoxIcon values are the Win32 icon flags, so they pass straight to MessageBeep.
         // The sound plays when the form appears, not when it is built. Outside Windows there is no such sound.
         if (Environment.OSVersion.Platform == PlatformID.Win32NT) NativeMethods.MessageBeep(icon);
         base.OnShown(e);
      }

      /// <summary>Applies the specified icon on the message box UI.</summary>
      /// <param name="value">
      /// One of the <b>MessageBoxIcon</b> values.
      /// </param>
      void SetMessageBoxIcon(MessageBoxIcon value)
      {
         // An unchanged value keeps the current image; the icon field's initial value relies on
         // this for Error, Hand and Stop.
         if (icon != value)
         {
            icon = value;
            switch (icon)
            {
               case MessageBoxIcon.Information:
                  pictureBoxImage.Image = Properties.Resources.InformationImage;
                  break;

               case MessageBoxIcon.Error:
                  pictureBoxImage.Image = Properties.Resources.ErrorImage;
                  break;

               case MessageBoxIcon.Warning:
                  pictureBoxImage.Image = Properties.Resources.WarningImage;
                  break;

               case MessageBoxIcon.Question:
                  pictureBoxImage.Image = Properties.Resources.QuestionImage;
                  break;
               // None and any unlisted value leave the box without an image.
               case MessageBoxIcon.None:
               default:
                  pictureBoxImage.Image = null;
                  break;
            }
         }
      }

      /// <summary>
      /// Designer layout of this Form does not work correct (labels don't resize), 
      /// so force a new relayout to recalcuate sizes correctly.
      /// </summary>
      internal void RecalculateTableLayout()
      {
         // WarningMessageBox calls this again after it adds its checkbox to the table.
         textBoxMessage.Size = new System.Drawing.Size(100, 100);
      }

      /// <summary>
      /// Sets the visibility and label of the buttons based on the buttons defined in the <b>MessageBoxButtons</b> enum.
      /// </summary>
      /// <param name="buttons">
      /// One of the <b>MessageBoxButtons</b> values that defines which buttons to display on the message box.
      /// </param>
      private void SetMessageBoxButtons(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
      {
         RecalculateTableLayout();
         switch (buttons)
         {
            // Abort, Retry, and Ignore buttons enabled in message box
            case MessageBoxButtons.AbortRetryIgnore:
               buttonYes.Visible = false;
               buttonNo.Visible = false;
               buttonOK.Visible = false;
               buttonCancel.Visible = false;
               buttonAbort.Visible = true;
               buttonRetry.Visible = true;
               buttonIgnore.Visible = true;
               // Default buttons count from the left of the visible set. A value outside these
               // cases keeps AcceptButton at the designer's buttonOK.
               switch (defaultButton)
               {
                  case MessageBoxDefaultButton.Button1:
                     AcceptButton = buttonAbort;
                     break;
                  case MessageBoxDefaultButton.Button2:
                     AcceptButton = buttonRetry;
                     break;
                  case MessageBoxDefaultButton.Button3:
                     AcceptButton = buttonIgnore;
                     break;
               }
               // Escape maps to Ignore here, and WarningMessageBox treats the cancel button's
               // result as a refusal when it decides whether to save "don't show again".
               CancelButton = buttonIgnore;
               break;

            // OK button enabled in message box
            case MessageBoxButtons.OK:
               buttonYes.Visible = false;
               buttonNo.Visible = false;
               buttonOK.Visible = true;
               buttonCancel.Visible = false;
               buttonAbort.Visible = false;
               buttonRetry.Visible = false;
               buttonIgnore.Visible = false;
               buttonOK.DialogResult = DialogResult.OK;
               // AcceptButton stays the designer's buttonOK. CancelButton is the hidden Cancel
               // button, whose result is Cancel.
               CancelButton = buttonCancel;
               break;

            // OK, and Cancel buttons enabled in message box
            case MessageBoxButtons.OKCancel:
               buttonYes.Visible = false;
               buttonNo.Visible = false;
               buttonOK.Visible = true;
               buttonCancel.Visible = true;
               buttonAbort.Visible = false;
               buttonRetry.Visible = false;
               buttonIgnore.Visible = false;
               switch (defaultButton)
               {
                  case MessageBoxDefaultButton.Button1:
                     AcceptButton = buttonOK;
                     break;
                  case MessageBoxDefaultButton.Button2:
                  // There is no third button here, so Button3 falls back to the second one, as in
                  // the other two-button cases.
                  case MessageBoxDefaultButton.Button3:
                     AcceptButton = buttonCancel;
                     break;
               }
               buttonOK.DialogResult = DialogResult.OK;
               CancelButton = buttonCancel;
               break;

            // Retry, and Cancel buttons enabled in message box
            case MessageBoxButtons.RetryCancel:
               buttonYes.Visible = false;
               buttonNo.Visible = false;
               buttonOK.Visible = false;
               buttonCancel.Visible = true;
               buttonAbort.Visible = false;
               buttonRetry.Visible = true;
               buttonIgnore.Visible = false;
               switch (defaultButton)
               {
                  case MessageBoxDefaultButton.Button1:
                     AcceptButton = buttonRetry;
                     break;
                  case MessageBoxDefaultButton.Button2:
                  case MessageBoxDefaultButton.Button3:
                     AcceptButton = buttonCancel;
                     break;
               }
               CancelButton = buttonCancel;
               break;

            // Yes, and No buttons enabled in message box
            case MessageBoxButtons.YesNo:
               buttonYes.Visible = true;
               buttonNo.Visible = true;
               buttonOK.Visible = false;
               buttonCancel.Visible = false;
               buttonAbort.Visible = false;
               buttonRetry.Visible = false;
               buttonIgnore.Visible = false;
               switch (defaultButton)
               {
                  case MessageBoxDefaultButton.Button1:
                     AcceptButton = buttonYes;
                     break;
                  case MessageBoxDefaultButton.Button2:
                  case MessageBoxDefaultButton.Button3:
                     AcceptButton = buttonNo;
                     break;
               }
               // Escape maps to No, so WarningMessageBox handles No like Cancel.
               CancelButton = buttonNo;
               break;

            // Yes, No, and Cancel buttons enabled in message box
            case MessageBoxButtons.YesNoCancel:
               buttonYes.Visible = true;
               buttonNo.Visible = true;
               buttonOK.Visible = false;
               buttonCancel.Visible = true;
               buttonAbort.Visible = false;
               buttonRetry.Visible = false;
               buttonIgnore.Visible = false;
               switch (defaultButton)
               {
                  case MessageBoxDefaultButton.Button1:
                     AcceptButton = buttonYes;
                     break;
                  case MessageBoxDefaultButton.Button2:
                     AcceptButton = buttonNo;
                     break;
                  case MessageBoxDefaultButton.Button3:
                     AcceptButton = buttonCancel;
                     break;
               }
               CancelButton = buttonCancel;
               break;
         }
      }

      /// <summary>
      /// Native methods for CustomMessageBox
      /// </summary>
      private static class NativeMethods
      {
         /// <summary>
         /// Plays the system sound that belongs to the given message box icon.
         /// </summary>
         /// <param name="icon">The icon whose sound is played.</param>
         [DllImport("User32.dll", EntryPoint = "MessageBeep", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
         public static extern void MessageBeep(MessageBoxIcon icon);
      }

      /// <summary>
      /// Shows a message box with specified text, caption, buttons, icon, default button, and options.
      /// </summary>
      /// <returns>One of the <b>DialogResult</b> values.</returns>
      public static DialogResult Show(IWin32Window parent, string message, string title, MessageBoxButtons buttons,
         MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, CustomMessageBoxOptions options)
      {
         // even though show dialog won't actually recreate the form, make sure it gets disposed of whenever we leave this method (form.dispose() is safe to call repeatedly)
         using (var form = new CustomMessageBox(message, title, buttons, icon, defaultButton, options))
         {            
            return form.ShowDialog(parent);
         }
      }

      #region printing
      /// <summary>
      /// Printing is offered only while PrintHelper is idle and the message is not empty.
      /// </summary>
      private bool CanPrint { get { return !PrintHelper.Busy && CanProvideHtml; } }

      private void buttonPrint_Click(object sender, EventArgs e)
      {
         if (CanPrint)
            PrintHelper.ShowPrintDialog(string.Empty, this, IncludeInfo.None);
      }

      /// <summary>gets a value indicating whether this instance can provide HTML</summary>
      public bool CanProvideHtml
      {
         get { return textBoxMessage.TextLength > 0; }
      }

      /// <summary>returns html data</summary>
      public string ToHtml()
      {
         StringBuilder sb = new StringBuilder();
         if (CanProvideHtml)
         {
            System.Xml.XmlWriter xmlWriter = PrintHelper.CreateWriter(sb);
            sb.Append("<div class=\"standard\">");
            sb.Append("<p class=\"standard\">");
            string linkCorrected = string.Empty;
            // Lines are split at \r\n, which the constructor made the only newline form. Each line
            // ends with a <br/>.
            foreach (string s in textBoxMessage.Lines)
            {
               // Angle brackets become parentheses so message text cannot open or close tags in
               // the generated HTML. Example: "<ECU>" prints as "(ECU)".
               linkCorrected = s.Replace('<', '(');
               linkCorrected = linkCorrected.Replace('>', ')');
               sb.AppendFormat("{0}<br/>", linkCorrected);
            }
            sb.Append("</p></div>");
            xmlWriter.Close();
         }
         return sb.ToString();
      }
      /// <summary>gets a css stylesheet which is used for the html</summary>
      public string StyleSheet
      {
         // The "standard" classes used in ToHtml get no rules from this empty stylesheet.
         get { return string.Empty; }
      }
      #endregion printing
   }
}
