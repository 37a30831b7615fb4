using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Help
{
    /// <summary>
    /// Base Context Help User Control
    /// </summary>
    public class ContextHelpControl : UserControl, IContextHelp
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ContextHelpControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// set the preferred context link to be returned
        /// </summary>
        /// <param name="value">Link object</param>
        protected void SetLink(Link value)
        {
            // Raises ContextLinkChanged only when the value differs by !=, so setting the same
            // link again raises nothing.
            if (link != value)
            {
                link = value;
                RaiseContextLinkChanged();
            }
        }

        /// <summary>
        /// Set the alternate context link to be returned
        /// </summary>
        /// <param name="value">Link object</param>
        protected void SetAlternateLink(Link value)
        {
            // Same rule as SetLink; both links share one change event.
            if (alternateLink != value)
            {
                alternateLink = value;
                RaiseContextLinkChanged();
            }
        }

        /// <summary>
        /// raise the ContextLinkChanged event
        /// </summary>
        private void RaiseContextLinkChanged()
        {
            // Handlers get no hint which link changed and must read both properties.
            var eh = Events[EventContextLinkChanged] as EventHandler;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }

        #region IContextHelp Implementation

        /// <summary>
        /// preferred context link
        /// </summary>
        public Link ContextLink
        {
            get
            {
                return link;
            }
        }

        /// <summary>
        /// alternate context link
        /// </summary>
        public Link AlternateContextLink
        {
            get
            {
                return alternateLink;
            }
        }

        /// <summary>
        /// raised when the ContextLink or AlternateContextLink changes
        /// </summary>
        public event EventHandler ContextLinkChanged
        {
            add
            {
                Events.AddHandler(EventContextLinkChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventContextLinkChanged, value);
            }
        }

        #endregion


        /// <summary>
        /// Key for the handler in the control's Events list.
        /// </summary>
        private static readonly object EventContextLinkChanged = new object();

        private Link link;
        private Link alternateLink;
        private IContainer components;

        /// <summary>
        /// dispose of resources
        /// </summary>
        /// <param name="disposing">true if called when disposing, otherwise false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvroRia.Help.ContextHelpControl));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ContextHelpControl";
            this.ResumeLayout(false);

        }
    }
}
