using System.Drawing;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Extensions;
using EvroRia.Interfaces;

namespace EvroRia.ContainerApplication
{
    /// <summary>The host's start-up step behind the licence gate: the extensions are brought up to date while this shows their progress.</summary>
    public sealed class StartupProgressForm : Form, IProgressBar
    {
        private readonly Label status = new Label();
        private readonly ProgressBar bar = new ProgressBar();

        public StartupProgressForm()
        {
            Text = ApplicationInformation.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 70);
            status.SetBounds(12, 10, 336, 20);
            bar.SetBounds(12, 36, 336, 20);
            // Marquee ignores Value and Maximum for display, so the IProgressBar numbers below are
            // kept but do not move the bar.
            bar.Style = ProgressBarStyle.Marquee;
            Controls.Add(status);
            Controls.Add(bar);
        }

        /// <summary>Compiles the extensions that need it (ExtensionLibrary.UpdateExtensions), showing which one it is at.</summary>
        public static void UpdateExtensions()
        {
            // The using block closes and disposes the window even when UpdateExtensions throws.
            using (StartupProgressForm progress = new StartupProgressForm())
            {
                progress.Show();
                // No message loop runs yet when this is called from Main, so the form is painted
                // here explicitly.
                progress.Update();
                ExtensionLibrary.UpdateExtensions(progress);
            }
        }

        public int Maximum
        {
            get { return bar.Maximum; }
            set { bar.Maximum = value; }
        }

        public int Value
        {
            get { return bar.Value; }
            set { bar.Value = value; }
        }

        public string OverallStatusText
        {
            get { return status.Text; }
            set
            {
                status.Text = value;
                // Repaints at once for the same reason: without a message loop the new text would
                // not otherwise appear.
                status.Update();
            }
        }

        /// <summary>
        /// Stored only. This form shows no per-component text.
        /// </summary>
        public string ComponentStatusText { get; set; }

        public Control MarshalControl
        {
            get { return this; }
        }

        public void AllDone(bool success, bool canceled, string message)
        {
            // Closes whatever the outcome. The success flag, the cancel flag and the message are
            // not shown.
            Close();
        }
    }
}
