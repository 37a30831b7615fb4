using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Common;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Runs a piece of work on a background worker while showing its progress and status, with a
    /// Cancel button where the work may be cancelled; closes when the work ends.
    /// </summary>
    public class LongOperationForm : Form
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly ProgressBar progress = new ProgressBar();
        private readonly Label status = new Label();
        private readonly Button cancel = new Button();
        private readonly object argument;

        public LongOperationForm(string title, Action<BackgroundWorker, DoWorkEventArgs> work, object argument, bool canCancel)
        {
            this.argument = argument;
            Text = title;
            ClientSize = new Size(400, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;

            status.SetBounds(12, 12, 376, 20);
            progress.SetBounds(12, 36, 376, 20);
            cancel.SetBounds(313, 66, 75, 23);
            cancel.Text = "Cancel";
            cancel.Enabled = canCancel;
            // CancelAsync only sets CancellationPending, and the work has to check that flag. The
            // form closes once the work returns, not on this click. The button is enabled only
            // when canCancel is set, and CancelAsync would throw if cancellation were not
            // supported.
            cancel.Click += (sender, e) => { worker.CancelAsync(); cancel.Enabled = false; };
            Controls.AddRange(new Control[] { status, progress, cancel });

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = canCancel;
            // The work gets the worker so that it can report progress and poll
            // CancellationPending. An exception it throws reaches RunWorkerCompleted as e.Error.
            worker.DoWork += (sender, e) => work(worker, e);
            worker.ProgressChanged += (sender, e) =>
            {
                // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped. With
                // the default 0..100, 150 shows as 100 and -5 shows as 0.
                progress.Value = Math.Max(progress.Minimum, Math.Min(progress.Maximum, e.ProgressPercentage));
                if (e.UserState != null)
                {
                    status.Text = e.UserState.ToString();
                }
            };
            // IsBusy is already false when this handler runs, so the Close below is not cancelled
            // by OnFormClosing. A cancelled run without an error closes silently.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    ControlHelpers.ShowMessageBox(this, e.Error.Message, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                Close();
            };
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Starting here rather than in the constructor means progress only arrives once the
            // form's handle exists and it is on screen. The argument reaches the work as
            // e.Argument.
            worker.RunWorkerAsync(argument);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The window stays until the work has ended.
            e.Cancel = worker.IsBusy;
            base.OnFormClosing(e);
        }
    }
}
