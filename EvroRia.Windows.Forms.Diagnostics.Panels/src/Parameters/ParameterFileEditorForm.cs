using System;
using System.IO;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    /// <summary>
    /// Edits the text of a parameter file (lines ECU=, FORMAT=, qualifier=value), typed in or loaded from a file.
    /// </summary>
    public sealed class ParameterFileEditorForm : Form
    {
        private readonly TextBox textBox = new TextBox();

        public ParameterFileEditorForm(string fileContents)
        {
            Text = "Parameter File";
            ClientSize = new System.Drawing.Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Both;
            textBox.WordWrap = false;
            textBox.AcceptsReturn = true;
            textBox.Dock = DockStyle.Fill;
            // Null contents show as empty text.
            textBox.Text = fileContents ?? string.Empty;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var load = new Button { Text = "Load..." };
            load.Click += OnLoadClick;
            // With right-to-left flow, the first control added sits rightmost: Cancel, then OK,
            // then Load.
            buttons.Controls.AddRange(new Control[] { cancel, ok, load });

            // Docking is applied from the end of the collection, so the panel takes the bottom
            // first and the fill box gets what is left.
            Controls.Add(textBox);
            Controls.Add(buttons);
            // Enter and Escape press OK and Cancel. Their DialogResult closes the form.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The edited text.
        /// </summary>
        public string FileContents
        {
            get { return textBox.Text; }
        }

        private void OnLoadClick(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Replaces the whole text. A cancelled dialog leaves it as it was.
                    textBox.Text = File.ReadAllText(dialog.FileName);
                }
            }
        }
    }
}
