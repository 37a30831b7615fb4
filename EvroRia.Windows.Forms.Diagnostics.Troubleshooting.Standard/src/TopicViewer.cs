namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    using EvroRia.Help;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;
    using EvroRia.Common.Status;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

    #region Public enumerations

    /// <summary>
    /// Contains values for specifying where <see cref="TopicViewer"/> navigation should be allowed in IN-TOPIC LINKS.
    /// </summary>
    /// <remarks>
    /// The default value is set to <see cref="InWindowNavigation.SameDocumentOnly" />.
    /// </remarks>
    internal enum InWindowNavigation
    {
        /// <summary>
        /// In-topic links are not followed at all. Instead, a new <see cref="HelpViewerForm"/> window is brought up for the topic.
        /// </summary>
        None = 0,

        /// <summary>
        /// <para>In-topic links are followed only when the document of the current topic and the target topic are the same. 
        /// If the documents are different, a completely new <see cref="HelpViewerForm"/> window is brought up for the target topic.</para>
        /// </summary>
        SameDocumentOnly = 1,

        /// <summary>All links are always followed in the same window.</summary>
        All = 2,
    }

    #endregion

    /// <summary>
    /// Defines a viewer intrinsic to a troubleshooting help <see cref="ITopic"/>.
    /// </summary>
    /// <remarks>All navigation and history functionality is dependant upon topics not the actual URIs.</remarks>
    internal class TopicViewer : EvroRia.Help.HtmlViewer
    {
        private static readonly object EventTopicNavigating = new object();

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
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
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TopicViewer));
            this.SuspendLayout();
            // 
            // TopicViewer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TopicViewer";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TopicViewer"/> class.
        /// </summary>
        public TopicViewer()
        {
            // Matches the DefaultValue attribute so designer serialization treats this value as
            // unchanged.
            this.AllowNavigationInSameWindow = InWindowNavigation.SameDocumentOnly;
            InitializeComponent();
        }

        #region Public properties

        /// <summary>
        /// Gets whether in-topic navigation should be allowed in the same window or not when the containing document is the same.
        /// </summary>
        /// <remarks>The default value is set to <see cref="InWindowNavigation.SameDocumentOnly" />.</remarks>
        [Category("Behavior")]
        [DefaultValue(InWindowNavigation.SameDocumentOnly)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Controls how in-topic links are followed depending on where they are.")]
        public InWindowNavigation AllowNavigationInSameWindow { get; set; }



        /// <summary>
        /// Gets the page in the viewer.
        /// </summary>
        /// <value>The page.</value>
        public ITopic Topic
        {
            get
            {
                return this.CurrentPage as ITopic;
            }
        }

        #endregion

        #region Public events


        /// <summary>
        /// History is kept per document. Moving to a non-topic page or another document clears it,
        /// unless the move is cancelled or is itself a back or forward step.
        /// </summary>
        protected override void OnPageChanging(PageChangingEventArgs args)
        {
            base.OnPageChanging(args);
            ITopic newTopic = args.Target as ITopic;
            if (!args.Cancel && !args.IsHistoryNavigation && ((newTopic == null) || (this.Topic == null) || (newTopic.Document != this.Topic.Document)))
            {
                this.ClearHistory();
            }
        }

        [Category("Behavior")]
        [Description("Indicates that topic navigation is being requested internally.")]
        public event EventHandler<TopicNavigatingEventArgs> TopicNavigating
        {
            add
            {
                Events.AddHandler(EventTopicNavigating, value);
            }
            remove
            {
                Events.RemoveHandler(EventTopicNavigating, value);
            }

        }

        /// <summary>
        /// Raises the <see cref="TopicNavigating"/> event.
        /// </summary>
        /// <param name="args">A <see cref="TopicNavigatingEventArgs"/> that contains the event data.</param>
        protected virtual void OnTopicNavigating(TopicNavigatingEventArgs args)
        {
            EventHandler<TopicNavigatingEventArgs> handler = Events[EventTopicNavigating] as EventHandler<TopicNavigatingEventArgs>;
            if (handler != null)
            {
                handler(this, args);
            }
        }


        /// <summary>
        /// Every link is cancelled here and handled by hand, so the browser never follows a link
        /// itself.
        /// </summary>
        protected override void OnPageNavigating(PageNavigatingEventArgs args)
        {
            base.OnPageNavigating(args);
            if (!args.Cancel)
            {
                args.Cancel = true;
                if (args.Target.StartsWith("uri:", StringComparison.Ordinal))
                {
                    // The part after the last colon names the target; "uri:a:b" gives "b", while
                    // the document lookup below uses "a:b".
                    string[] splitTarget = args.Target.Split(':');
                    string targetName = splitTarget[splitTarget.Length - 1];
                    // "doctop" or the current topic's own identifier scrolls to the top of the
                    // page, where there is a document (Mono's browser has none).
                    if ((targetName == "doctop") || ((this.Topic != null) && (targetName == this.Topic.Identifier)))
                    {
                        if (this.Document != null)
                        {
                            this.Document.Body.FirstChild.ScrollIntoView(true);
                        }
                    }
                    else
                    {
                        // Anchors inside the current page are found by id or name and scrolled to
                        // without navigating.
                        HtmlElement targetElement = this.Document == null ? null : this.Document.All[targetName];
                        if (targetElement != null)
                        {
                            targetElement.ScrollIntoView(true);
                        }
                        else
                        {
                            ITopic target = (this.Topic != null) ? this.Topic.Document.GetTopicFromId(args.Target.Substring(4)) : null;
                            if (target != null)
                            {
                                TopicNavigatingEventArgs eventArgs = new TopicNavigatingEventArgs(target);
                                // Handlers may cancel the navigation; the topic shown is the
                                // event's Target.
                                OnTopicNavigating(eventArgs);
                                if (!eventArgs.Cancel)
                                {
                                    switch (this.AllowNavigationInSameWindow)
                                    {
                                        case InWindowNavigation.None:
                                            HelpViewerForm.ShowTopic(eventArgs.Target);
                                            break;
                                        case InWindowNavigation.SameDocumentOnly:
                                            if (this.Topic.Document == eventArgs.Target.Document)
                                            {
                                                // Stays in this window and keeps the original link
                                                // string along with the topic.
                                                NavigateTo(eventArgs.Target, args.Target);
                                            }
                                            else
                                            {
                                                HelpViewerForm.ShowTopic(eventArgs.Target);
                                            }
                                            break;
                                        case InWindowNavigation.All:
                                            NavigateTo(eventArgs.Target, args.Target);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // An unresolved identifier is logged and the page stays as it is.
                                StatusLog.Add(new StatusMessage(String.Format(CultureInfo.InvariantCulture, "Could not find link target ({0}) - Navigation failed.", args.Target), StatusMessageType.Error, this));
                            }
                        }
                    }
                }
                else if (args.Target.StartsWith("graphic:", StringComparison.Ordinal))
                {
                    // "graphic:" is 8 characters, and the rest is the image name. The window is
                    // named after the file name without extension; "graphic:p/a.png" opens a
                    // window named "a".
                    string image = args.Target.Substring(8);

                    string windowName = System.IO.Path.GetFileNameWithoutExtension(image);
                    this.ShowInNewWindow(windowName, GraphicsFinder.GetPath(image));
                }
                else
                {
                    StatusLog.Add(new StatusMessage(String.Format(CultureInfo.InvariantCulture, "Invalid or unsupported link target ({0}) - Navigation failed.", args.Target), StatusMessageType.Error, this));
                }
            }
        }


        #endregion
    }
}
