using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// A window of its own showing a page or picture that a help or procedure page links to. Other
    /// kinds of file are left to the shell by the callers.
    /// </summary>
    public class ExternalUrlForm : Form
    {
        private static readonly string[] displayableExtensions = { ".htm", ".html", ".xhtml", ".xml", ".txt", ".bmp", ".gif", ".jpg", ".jpeg", ".png" };

        private readonly WebBrowser browser = new WebBrowser();

        public ExternalUrlForm()
        {
            browser.Dock = DockStyle.Fill;
            Controls.Add(browser);
            Size = new Size(800, 600);
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>True for the pages and pictures this form shows itself.</summary>
        public static bool CanDisplay(string path)
        {
            return !string.IsNullOrEmpty(path)
                && displayableExtensions.Contains(Path.GetExtension(path.Split('?', '#')[0]), StringComparer.OrdinalIgnoreCase);
        }

        public void Show(Uri url, string title)
        {
            Text = title;
            browser.Navigate(url);
            Show();
            Activate();
        }

        public void Show(string path, string title)
        {
            Show(new Uri(Path.GetFullPath(path)), title);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The callers keep one form and show it again: closing only hides it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
