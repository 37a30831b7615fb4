using System;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Settings;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>The program's message boxes, answered by pressing one of their buttons once they are shown.</summary>
    public class MessageBoxTests
    {
        /// <summary>Presses the button press picks in the next message box shown, as the user would.</summary>
        private static Timer Answer(Func<CustomMessageBox, IButtonControl> press)
        {
            // The box is modal, so its question is answered from a Windows Forms timer that ticks
            // on the box's own message loop every 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                CustomMessageBox box = Application.OpenForms.OfType<CustomMessageBox>().FirstOrDefault(f => f.Visible);
                if (box != null)
                {
                    // Stopped before the click, so the box is answered only once.
                    timer.Stop();
                    press(box).PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void TheDefaultButtonAnswersAQuestion()
        {
            using (Answer(box => box.AcceptButton))
            {
                // Button2 of YesNo is No. The accept button presses that default.
                Assert.Equal(DialogResult.No, CustomMessageBox.Show(null, "Clear all fault codes?", "Fault codes",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, CustomMessageBoxOptions.None));
            }
        }

        [Fact]
        public void AWarningConfirmedWithDoNotShowAgainIsConfirmedWithoutAskingNextTime()
        {
            const string warning = "WarningTestCloseLogFile";
            // Reset to true so the box is shown. The finally block resets it again, so a later run
            // asks too.
            SettingsManager.GlobalInstance.SetValue(warning, "Warnings", true, false);
            try
            {
                using (Answer(box => { TestForms.Find<CheckBox>(box).Checked = true; return box.AcceptButton; }))
                {
                    Assert.True(WarningMessageBox.Show(null, "The log file will be closed.", "Log file", warning));
                }

                // Checking "do not show again" stores false for this warning.
                Assert.False(SettingsManager.GlobalInstance.GetValue<bool>(warning, "Warnings", true));
                // Were the box shown again, cancelling it would answer false.
                using (Answer(box => box.CancelButton))
                {
                    Assert.True(WarningMessageBox.Show(null, "The log file will be closed.", "Log file", warning));
                }
            }
            finally
            {
                SettingsManager.GlobalInstance.SetValue(warning, "Warnings", true, false);
            }
        }
    }
}
