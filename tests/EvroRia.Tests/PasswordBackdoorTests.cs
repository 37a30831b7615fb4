using System;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Security;
using EvroRia.Windows.Forms;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>The password backdoor of the simulated engine ECU, unlocked through the program's dialog.</summary>
    public class PasswordBackdoorTests : IDisposable
    {
        public void Dispose()
        {
            TestForms.CloseConnections();
        }

        // One test: the simulated ECU keeps counting refused keys for as long as the process runs.
        [Fact]
        public void TheBackdoorKeyUnlocksTheEngineAndAfterThreeWrongKeysNoKeyDoes()
        {
            SapiManager.GlobalInstance.RefreshAutoConnect();
            Channel engine = SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T");
            PasswordManager passwordManager = new PasswordManager(engine);

            // The right key closes the dialog without a message.
            using (PasswordBackdoorDialog dialog = new PasswordBackdoorDialog(passwordManager, "7F41", () => { }, false))
            {
                dialog.Show();
                ListViewEx seedInformation = TestForms.Find<ListViewEx>(dialog);
                Assert.Equal(new[] { "MCM21T", "1FUJGLDR5CLBP8834", "7F41" }, seedInformation.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));

                TestForms.Find<TextBox>(dialog).Text = "5a 3c 96 e1";
                dialog.DialogResult = DialogResult.OK;
                dialog.Close();
                Assert.True(dialog.IsDisposed);
                Assert.Empty(Application.OpenForms.Cast<Form>().Where(f => f.Visible));
            }
            Assert.Throws<FormatException>(() => passwordManager.UnlockWithBackdoorKey("5A3C96E"));
            Assert.Equal(0x35, Assert.Throws<CaesarException>(() => passwordManager.UnlockWithBackdoorKey("00000000")).NegativeResponseCode);
            Assert.Equal(0x35, Assert.Throws<CaesarException>(() => passwordManager.UnlockWithBackdoorKey("5A3C96E2")).NegativeResponseCode);
            Assert.Equal(0x24, Assert.Throws<CaesarException>(() => passwordManager.UnlockWithBackdoorKey("FFFFFFFF")).NegativeResponseCode);
            Assert.Equal(0x24, Assert.Throws<CaesarException>(() => passwordManager.UnlockWithBackdoorKey("5A3C96E1")).NegativeResponseCode);
        }
    }
}
