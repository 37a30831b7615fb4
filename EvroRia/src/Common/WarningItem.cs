/*
 * A user control showing one notice: an icon, a bold title and a wrapping message stacked
 * vertically, plus a close button. The chosen MessageBoxIcon selects the image, the colour scheme
 * and whether the button appears. Title and message changes re-measure the labels so the text
 * label sits just under the title. Clicks on either label raise ItemClicked, and when a handler is
 * set, hovering highlights the item; the button raises CloseClicked. SuppressWarning is only
 * stored here for the owning panel to read.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using EvroRia.Common.Properties;

namespace EvroRia.Common
{
    public partial class WarningItem : UserControl
    {
        #region Data Members

        /// <summary>
        /// Starts at None, so the image set by InitializeComponent stays until an icon other than
        /// None is assigned.
        /// </summary>
        private MessageBoxIcon icon = MessageBoxIcon.None;

        [Category("Behavior")]
        [Description("Specifies whether or not to display the Warning Panel.")]
        [Browsable(false)]
        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        bool suppressWarning = false;

        #endregion


        #region Identity

        public WarningItem()
        {
            InitializeComponent();
            // Set after InitializeComponent so it replaces whatever font the resources applied.
            this.titleLabel.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold);
        }

        #endregion


        #region Public Design-Time Interface

        /// <summary>
        /// Hides Control.Text so the message lives in the text label; an assignment that does not
        /// change the text skips the re-layout.
        /// </summary>
        [Category("Appearance")]
        [Description("The text shown in the warning item")]
        [Localizable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new string Text
        {
            get { return this.textLabel.Text; }
            set 
            {
                if (value != this.textLabel.Text)
                {
                    this.textLabel.Text = value;
                    CalculateLayout();
                }
            }
        }

        [Category("Appearance")]
        [Description("The title shown (in bold) in the warning item")]
        [Localizable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public string Title
        {
            get { return this.titleLabel.Text; }
            set 
            {
                if (value != this.titleLabel.Text)
                {
                    this.titleLabel.Text = value;
                    CalculateLayout();
                }
            }
        }

        [Category("Appearance")]
        [Description("The icon shown in the warning item, also used to determine the color scheme")]
        [Localizable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public MessageBoxIcon Icon
        {
            get { return this.icon; }
            set
            {
                if (this.icon != value)
                {
                    this.icon = value;
                    // MessageBoxIcon.Stop shares its value with Error and Hand, so an error item
                    // gets the error image, the white-on-red scheme and no close button;
                    // Information, equal to Asterisk, also hides the button, while Warning,
                    // Question and None show it.
                    switch (this.icon)
                    {
                        case MessageBoxIcon.Information:
                            this.pictureBoxImage.Image = Resources.InformationImage;
                            break;
                        case MessageBoxIcon.Error:
                            this.pictureBoxImage.Image = Resources.ErrorImage;
                            break;
                        case MessageBoxIcon.Warning:
                            this.pictureBoxImage.Image = Resources.WarningImage;
                            break;
                        case MessageBoxIcon.Question:
                            this.pictureBoxImage.Image = Resources.QuestionImage;
                            break;
                        default:
                            this.pictureBoxImage.Image = null;
                            break;
                    }
                    ApplyColorScheme();
                    this.button.Visible = ((this.icon != MessageBoxIcon.Stop) && (this.icon != MessageBoxIcon.Information));
                }
            }
        }

        public bool SuppressWarning
        {
            get { return this.suppressWarning; }
            set { this.suppressWarning = value; }
        }


        #region Events

        public event EventHandler CloseClicked;

        private void OnCloseClicked()
        {
            if (CloseClicked != null)
            {
                this.CloseClicked(this, new EventArgs());
            }
        }

        public event EventHandler ItemClicked;

        private void OnItemClicked()
        {
            if (this.ItemClicked != null)
            {
                this.ItemClicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// Assigns rather than adds, so any earlier handler is replaced on each call; passing null
        /// turns off both the click event and the hover highlight.
        /// </summary>
        internal void SetItemClickedHandler(EventHandler handler)
        {
            this.ItemClicked = handler;
        }
        #endregion Events
        #endregion


        #region Private Implementation

        static private int GetHeight(Label label)
        {
            // Empty text gives height 0, collapsing the label; otherwise the text is measured
            // wrapped to the label's current width and 8 pixels are added, e.g. a measured height
            // of 30.6 becomes 30 + 8 = 38.
            if (label.Text.Length > 0)
            {
                Graphics graphics = Graphics.FromHwnd(label.Handle);
                SizeF size = graphics.MeasureString(label.Text, label.Font, label.Width);
                graphics.Dispose();

                return (int)size.Height + 8;
            }
            return 0;
        }

        /// <summary>
        /// Guards CalculateLayout against re-entry: a nested call made while a pass is running
        /// returns without doing anything.
        /// </summary>
        private bool inLayout = false;
        private void CalculateLayout()
        {
            if (!this.inLayout)
            {
                this.inLayout = true;
                // The title height is set first because the text label's top is taken from the
                // title's bottom.
                this.titleLabel.Height = GetHeight(this.titleLabel);
                this.textLabel.Top = this.titleLabel.Bottom;
                this.textLabel.Height = GetHeight(this.textLabel);
                this.inLayout = false;
            }
        }

        private void ApplyColorScheme()
        {
            // Stop, which equals Error, gives white on red; every other icon uses the system Info
            // and InfoText colours.
            this.ForeColor = (this.icon == MessageBoxIcon.Stop) ? Color.White : Color.FromKnownColor(KnownColor.InfoText);
            this.BackColor = (this.icon == MessageBoxIcon.Stop) ? Color.Red : Color.FromKnownColor(KnownColor.Info);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // A width change alters wrapping, so both label heights are re-measured.
            CalculateLayout();
        }

        private void titleLabel_Click(object sender, EventArgs e)
        {
            OnItemClicked();
        }

        private void titleLabel_MouseEnter(object sender, EventArgs e)
        {
            // The highlight appears only when a click handler exists, marking the item as
            // clickable; MouseLeave restores the icon's scheme under the same condition.
            if (this.ItemClicked != null)
            {
                this.ForeColor = Color.FromKnownColor(KnownColor.HighlightText);
                this.BackColor = Color.FromKnownColor(KnownColor.Highlight);
            }
        }

        private void titleLabel_MouseLeave(object sender, EventArgs e)
        {
            if (this.ItemClicked != null)
            {
                ApplyColorScheme();
            }
        }

        private void textLabel_Click(object sender, EventArgs e)
        {
            OnItemClicked();
        }

        private void textLabel_MouseEnter(object sender, EventArgs e)
        {
            if (this.ItemClicked != null)
            {
                this.ForeColor = Color.FromKnownColor(KnownColor.HighlightText);
                this.BackColor = Color.FromKnownColor(KnownColor.Highlight);
            }
        }

        private void textLabel_MouseLeave(object sender, EventArgs e)
        {
            if (this.ItemClicked != null)
            {
                ApplyColorScheme();
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            OnCloseClicked();
        }

        #endregion Private Implementation
    }
}
