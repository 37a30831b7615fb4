/*
 * A topic viewer that intercepts every navigation and handles it itself, based on the target's
 * prefix. "graphic:" targets open the located file in a new window. "xlink:" targets load a
 * concept or task page from DitaCache in Language. "link:" targets are handed to Link.ShowTarget.
 * "internal:" targets scroll to the element with that id in the current document. Any other
 * target, and any xlink that cannot be loaded, is written to the status log as a failed navigation
 * rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using EvroRia.Help;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;
using EvroRia.Common.Status;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    public class DitaTopicViewer : HtmlViewer
    {
        private IContainer components;

        public DitaTopicViewer()
        {
            InitializeComponent();
        }

        internal CultureInfo Language { get; set; }

        protected override void OnPageNavigating(PageNavigatingEventArgs args)
        {
            // If the base handler has already cancelled the navigation, nothing further is done.
            base.OnPageNavigating(args);

            if (args.Cancel)
            {
                return;
            }

            // Every navigation that reaches this point is cancelled, so the browser never follows
            // a target itself; each branch below performs the navigation by hand.
            args.Cancel = true; // Javascript navigation not currently supported.

            // Prefixes match case-insensitively, and the name is cut by prefix length, e.g.
            // "GRAPHIC:wiring.png" gives "wiring.png".
            if (args.Target.StartsWith("graphic:", StringComparison.OrdinalIgnoreCase))
            {
                string graphicsName = args.Target.Substring("graphic:".Length);
                string graphicsPath = GraphicsFinder.GetPath(graphicsName);

                // The window caption drops the extension, e.g. "wiring.png" is shown as "wiring".
                ShowInNewWindow(Path.GetFileNameWithoutExtension(graphicsName), graphicsPath);
            }
            else if (args.Target.StartsWith("xlink:", StringComparison.OrdinalIgnoreCase))
            {
                string id = args.Target.Substring("xlink:".Length);

                // this is a link to a task or concept outside of our provider AND provider context
                IHtmlPage newHtmlPage = DitaCache.LoadConceptOrTaskPage(id, Language);
                // A null page means the id was not found. That case is logged as ErrorDetail and
                // the current page stays in place.
                if (newHtmlPage != null)
                {
                    NavigateTo(newHtmlPage);
                }
                else
                {
                    // Log that navigation to an unknown/non-existant location was attempted.
                    StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture,
                        "Could not find cross-referenced task or concept ({0}) - Navigation failed.", id),
                        StatusMessageType.ErrorDetail, this));
                }
            }
            else if (args.Target.StartsWith("link:", StringComparison.OrdinalIgnoreCase))
            {
                string targetId = args.Target.Substring("link:".Length);
                Link.ShowTarget(targetId);
            }
            else if (args.Target.StartsWith("internal:", StringComparison.OrdinalIgnoreCase))
            {
                string anchorId = args.Target.Substring("internal:".Length);
                HtmlElement element = Document.All[anchorId];
                // A missing anchor is ignored silently, without a log entry.
                if (element != null)
                {
                    element.ScrollIntoView(true);
                }
            }
            else
            {
                // Log that navigation to an unknown/non-existant location was attempted.
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture,
                        "Invalid or unsupported link target ({0}) - Navigation failed.", args.Target),
                        StatusMessageType.ErrorDetail, this));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies the resources stored under the "$this" key to the control. Layout is suspended
        /// around the change so it is applied once.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DitaTopicViewer));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.Name = "DitaTopicViewer";
            this.ResumeLayout(false);
        }
    }
}
