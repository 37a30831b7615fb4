namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// A dedicated form for viewing a help document/entry.
    /// </summary>
    /// <remarks>
    /// 	<para>Use the <see cref="ShowTopic" /> method to display a topic. If a viewer 
    /// alreadys exists for the topic's document, it will be brought forward and the topic displayed within.</para>
    /// </remarks>
    internal class HelpViewerForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelContent;
        /// <summary>
        /// One viewer per document, keyed by the document reference. Entries are added in the
        /// constructor and removed in OnClosing, so a key is present only while its form is open.
        /// </summary>
        private static Dictionary<IDocument, HelpViewerForm> viewers = new Dictionary<IDocument, HelpViewerForm>();
        private readonly IDocument document;
        private CollectionBrowser browser = null;
        private FormWindowState lastWindowState = FormWindowState.Normal;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Type.InvokeMember(System.String,System.Reflection.BindingFlags,System.Reflection.Binder,System.Object,System.Object[])", Justification = "System.Windows.Forms.Form.WindowState")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpViewerForm));
            this.panelContent = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelContent
            // 
            resources.ApplyResources(this.panelContent, "panelContent");
            this.panelContent.Name = "panelContent";
            // 
            // HelpViewerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelContent);
            this.Name = "HelpViewerForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);

        }

        #endregion

        #region private

        private HelpViewerForm(ITopic topic)
        {
            if (topic == null)
            {
                throw new ArgumentNullException("topic", "topic must be valid");
            }

            InitializeComponent();
            this.document = topic.Document;
            this.Icon = Resources.help;
            // Every document must also implement IHelpLibrary for the title; any other document
            // type fails this cast with InvalidCastException.
            EvroRia.Interfaces.IHelpLibrary iHelpLib = (EvroRia.Interfaces.IHelpLibrary)topic.Document;
            this.Text = iHelpLib.Name + " - " + iHelpLib.Description;
            this.browser = new CollectionBrowser(topic);
            this.browser.Dock = DockStyle.Fill;
            this.panelContent.Controls.Add(this.browser);

            // Dictionary.Add throws on a duplicate key. GetView constructs a form only after the
            // lookup misses, which keeps one form per document on that path.
            viewers.Add(document, this);
        }

        /// <summary>
        /// Removes the viewer of this form's document from the list of open viewers.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs"/> that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The entry goes before base raises Closing, so the next ShowTopic for this document
            // builds a new form instead of returning this one.
            viewers.Remove(this.document);
            base.OnClosing(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Seeds the restore target from the starting state, which the designer sets to
            // Maximized.
            this.lastWindowState = this.WindowState;
            this.BringToFront();
            base.OnLoad(e);
        }

        /// <summary>
        /// Remembers the last Normal or Maximized state and ignores Minimized, so Restore can bring
        /// a minimized window back the way it was.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (this.lastWindowState != this.WindowState)
            {
                switch (this.WindowState)
                {
                    case FormWindowState.Normal:
                    case FormWindowState.Maximized:
                        this.lastWindowState = this.WindowState;
                        break;
                }
            }

            base.OnLayout(levent);
        }

        /// <summary>
        /// From Minimized this returns to the remembered state. From Maximized it drops to Normal.
        /// GetView calls it only for minimized viewers.
        /// </summary>
        private void Restore()
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = this.lastWindowState;
            }
            else if (this.WindowState == FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
            }
        }
        #endregion

        #region public
        /// <summary>
        /// Displays the topic in a help viewer.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <remarks>If a viewer already exists for the topic's document, then the topic will 
        /// be displayed in that viewer.</remarks>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "System.Object.VerifyPublicInstanceMethod(System.Object,System.String)")]
        public static void ShowTopic(ITopic topic)
        {

            Form viewer = GetView(topic);
            if (viewer != null)
            {
                // A new form from GetView is not yet visible. Show raises OnLoad, which builds the
                // contents and navigates to the first topic.
                if (viewer.Visible)
                {
                    viewer.BringToFront();
                }
                else
                {
                    viewer.Show();
                }
            }
        }

        /// <summary>
        /// Returns the open viewer for the topic's document, restored and showing the topic, or a
        /// new hidden form. A null topic fails at topic.Document.
        /// </summary>
        public static Form GetView(ITopic topic)
        {
            HelpViewerForm viewer = null;
            if (viewers.TryGetValue(topic.Document, out viewer))
            {
                if (viewer.WindowState == FormWindowState.Minimized)
                {
                    viewer.Restore();
                }
                viewer.browser.ViewTopic(topic);
            }
            else
            {
                viewer = new HelpViewerForm(topic);
            }
            return viewer;
        }
        #endregion

    }
}
