/*
 * Hosts one help button that opens a help link taken from an IContextHelp source. Setting Context
 * moves the change subscription from the old source to the new one and re-evaluates the state, and
 * each change notification does the same. UpdateState enables the button only while the chosen
 * link is not broken; UseAlternateContext picks the main or the alternate link. OnClick, wired in
 * the designer code, rechecks this before calling Link.ShowTarget. Most appearance properties pass
 * straight through to the inner button, while the image is rebuilt from ImageSource.
 */
namespace EvroRia.Help
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using EvroRia.Common;
    using EvroRia.Utilities;

    public sealed partial class ContextLinkButton : UserControl
    {
        /// <summary>
        /// Chooses which bitmap SetButtonImage puts on the inner button. Standard is the first
        /// member, so it is the field's initial value, which matches its DefaultValue.
        /// </summary>
        public enum ButtonImageSource
        {
            /// <summary>
            /// Standard
            /// </summary>
            Standard,
            /// <summary>
            /// Static System
            /// </summary>
            Static,
            /// <summary>
            /// Large Static System
            /// </summary>
            StaticLarge
        }

        public ContextLinkButton()
        {
            InitializeComponent();
        }

        #region Properties

        [DefaultValue(true)]
        [Category("Layout")]
        [Description("Specifies whether a control will automatically size itself to fit its contents.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }

            // Both the control and the inner button are updated so they size together, and each is
            // written only when its value differs.
            set
            {
                if (base.AutoSize != value)
                {
                    base.AutoSize = value;
                }

                if (this.buttonHelp.AutoSize != value)
                {
                    this.buttonHelp.AutoSize = value;
                }
            }
        }

        /// <summary>
        /// The text lives only on the inner button; this control keeps none of its own.
        /// </summary>
        [DefaultValue("Help")]
        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The text associated with the control.")]
        public override string Text
        {
            get
            {
                return this.buttonHelp.Text;
            }

            set
            {
                this.buttonHelp.Text = value;
            }
        }

        /// <summary>
        /// Maps the current source to a bitmap. Only the three enum members are handled, so any
        /// other value leaves the image as it was.
        /// </summary>
        private void SetButtonImage()
        {
            switch (this.source)
            {
                case ButtonImageSource.Static:
                    this.buttonHelp.Image = FaultListIcons.Static;
                    break;

                case ButtonImageSource.StaticLarge:
                    this.buttonHelp.Image = FaultListIcons.StaticLarge;
                    break;

                case ButtonImageSource.Standard:
                    this.buttonHelp.Image = Properties.Resources.Help;
                    break;
            }
        }

        /// <summary>
        /// There is no separate flag: the image is shown exactly when the inner button has one, so
        /// hiding it means setting the image to null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Appearance")]
        public bool ShowImage
        {
            get
            {
                return (this.buttonHelp.Image != null);
            }

            // Turning the image on rebuilds it from ImageSource, because hiding it set the image
            // to null and kept nothing to restore.
            set
            {
                if (this.ShowImage != value)
                {
                    if (value)
                    {
                        this.SetButtonImage();
                    }
                    else
                    {
                        this.buttonHelp.Image = null;
                    }
                }
            }
        }

        private ButtonImageSource source;

        [DefaultValue(ButtonImageSource.Standard)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [Browsable(true)]
        public ButtonImageSource ImageSource
        {
            get
            {
                return this.source;
            }

            // A new source replaces the bitmap only while an image is showing. When the image is
            // hidden, the source is just stored and is applied the next time ShowImage is set to
            // true.
            set
            {
                if (this.source != value)
                {
                    this.source = value;
                    if (this.ShowImage)
                    {
                        this.SetButtonImage();
                    }
                }
            }
        }

        [Browsable(true)]
        [DefaultValue(TextImageRelation.ImageBeforeText)]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The position of text and image relative to each other.")]
        public TextImageRelation TextImageRelation
        {
            get
            {
                return this.buttonHelp.TextImageRelation;
            }

            set
            {
                this.buttonHelp.TextImageRelation = value;
            }
        }

        [DefaultValue(ContentAlignment.MiddleCenter)]
        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The alignment of the text on the button.")]
        public ContentAlignment TextAlign
        {
            get
            {
                return this.buttonHelp.TextAlign;
            }

            set
            {
                this.buttonHelp.TextAlign = value;
            }
        }

        [DefaultValue(ContentAlignment.MiddleLeft)]
        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The alignment of the image on the button.")]
        public ContentAlignment ImageAlign
        {
            get
            {
                return this.buttonHelp.ImageAlign;
            }

            set
            {
                this.buttonHelp.ImageAlign = value;
            }
        }

        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Determines the appearance of the control when a user moves the mouse over the control and clicks.")]
        public FlatStyle FlatStyle
        {
            get
            {
                return this.buttonHelp.FlatStyle;
            }

            set
            {
                this.buttonHelp.FlatStyle = value;
            }
        }

        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("For buttons whose FlatStyle is FlatStyle.Flat, determines the appearance of the border and and the colors used to indicate check state and mouse state.")]
        public FlatButtonAppearance FlatAppearance
        {
            get
            {
                return this.buttonHelp.FlatAppearance;
            }
        }

        /// <summary>
        /// The source of the link. It is null until assigned, and while it is null ContextLink
        /// reads as Link.Empty.
        /// </summary>
        private IContextHelp context;

        [Browsable(true)]
        [DefaultValue(null)]
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The control that will provide the link.")]
        public IContextHelp Context
        {
            get
            {
                return this.context;
            }

            // The handler is removed from the old source before the field changes and added to the
            // new one after, so only the current source can trigger UpdateState. Assigning the
            // same instance does nothing.
            set
            {
                if (!ReferenceEquals(this.context, value))
                {
                    LinkSupport.UnsubscribeChanges(this.context, OnContextLinkChanged);
                    this.context = value;
                    LinkSupport.SubscribeChanges(this.context, OnContextLinkChanged);

                    this.UpdateState();
                }
            }
        }

        private bool useAlternateContext;

        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("If deferring to another control for context, use the alternate link.")]
        public bool UseAlternateContext
        {
            get
            {
                return this.useAlternateContext;
            }

            set
            {
                // Switching between the main and alternate link changes which one CanShowLink
                // tests, so the enabled state is recomputed.
                if (this.useAlternateContext != value)
                {
                    this.useAlternateContext = value;
                    this.UpdateState();
                }
            }
        }

        [DefaultValue(null)]
        [Browsable(true)]
        [Category("Help")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("The link to display when the button is clicked.")]
        public Link ContextLink
        {
            get
            {
                return (this.Context == null) ? Link.Empty : this.Context.ContextLink;
            }

            // A plain link is stored as a chain with no parent, whose fallback is the given link.
            // Such a chain forwards no change events, so the state is refreshed only by this
            // assignment.
            set
            {
                this.Context = new ContextHelpChain(null, value);
            }
        }

        #endregion

        #region Event Handlers

        private void OnContextLinkChanged(object sender, EventArgs args)
        {
            this.UpdateState();
        }

        #endregion

        #region Private

        /// <summary>
        /// Tests only the link selected by UseAlternateContext; the other link may be broken
        /// without affecting the result.
        /// </summary>
        private bool CanShowLink
        {
            get
            {
                if (this.useAlternateContext)
                {
                    return !LinkSupport.GetAlternateContextHelpLink(this.context).IsBroken;
                }

                return !LinkSupport.GetContextHelpLink(this.context).IsBroken;
            }
        }

        /// <summary>
        /// The check is repeated here because the enabled state is recomputed only on assignments
        /// and change events, not on each click.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {
            if (this.CanShowLink)
            {
                if (!this.useAlternateContext)
                {
                    Link.ShowTarget(LinkSupport.GetContextHelpLink(this.context));
                }
                else
                {
                    Link.ShowTarget(LinkSupport.GetAlternateContextHelpLink(this.context));
                }
            }
        }

        /// <summary>
        /// Enabled is written only when it would change. This is never called before a Context or
        /// UseAlternateContext assignment, so until then the button keeps its initial Enabled
        /// value.
        /// </summary>
        private void UpdateState()
        {
            if (this.CanShowLink && !this.buttonHelp.Enabled)
            {
                this.buttonHelp.Enabled = true;
            }
            else if (!this.CanShowLink && this.buttonHelp.Enabled)
            {
                this.buttonHelp.Enabled = false;
            }
        }

        #endregion
    }
}
