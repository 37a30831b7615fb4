using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using System.Text;
using System.Xml;

namespace EvroRia.Adr
{
    /// <summary>
    /// Control that displays its children, formatted according to formatting rules.
    /// </summary>
    public class FormattedDisplay : UserControl
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormattedDisplay));
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.webBrowser, "webBrowser");
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // FormattedDisplay
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "FormattedDisplay";
            this.ResumeLayout(false);

        }

        private IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedDisplay"/> class.
        /// </summary>
        public FormattedDisplay()
        {
            InitializeComponent();
            
            // Loading about:blank gives the browser a document to write the stylesheet and
            // sections into.
            Uri blank = new Uri("about:blank");
            webBrowser.Navigate(blank);

            // The stylesheet is written first so the section divs written later pick up their
            // class styles.
            string cssTag = "<style type='text/css'>" + ManageResources.GetResourceString("FormattedDisplay.css") + "</style>";
            webBrowser.Document?.Write(cssTag);
        }
        /// <summary>
        /// Sets the title.
        /// </summary>
        /// <param name="title">The title.</param>
        public void SetTitle(string title)
        {
            WriteElement("Title", title);
            // An empty Gradientline div follows the title. On later calls it already exists and is
            // left empty.
            WriteElement("Gradientline", null);
        }

        /// <summary>
        /// Sets the notes.
        /// </summary>
        /// <param name="notes">The notes.</param>
        public void SetNotes(string notes)
        {
            WriteElement("Notes", notes);
        }

        /// <summary>
        /// Sets the comments.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        public void SetComments(string annotation)
        {
            WriteElement("Comments", annotation);
        }

        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void SetMessage(string message)
        {
            WriteElement("Message", message);
        }

        private void WriteElement(string className, string text)
        {
            // Each section's id equals its class name, so it is written once and later calls only
            // replace its content.
            HtmlElement element = webBrowser.Document?.GetElementById(className);
            if (element != null)
            {
                element.InnerHtml = text;
                return;
            }
            // Build a string that looks like this:
            // <div class='className' id='className'>text</div>
            StringBuilder sb = new StringBuilder();
            XmlWriter xw = PrintHelper.CreateWriter(sb);
            xw.WriteStartElement("div");
            xw.WriteAttributeString("class", className);
            xw.WriteAttributeString("id", className);
            // With null text the div is written empty, for example <div class='Notes'
            // id='Notes'></div>.
            if (text != null)
            {
                xw.WriteString(text);
            }
            xw.WriteFullEndElement();
            xw.Close();
            // Appends to the end of the document, so sections appear in the order they are first
            // set.
            webBrowser.Document?.Write(sb.ToString());
        }
    }
}
