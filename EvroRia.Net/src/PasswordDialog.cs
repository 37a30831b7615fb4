/*
 * Modal Windows Forms dialog that asks for a user name and password, and optionally a new
 * password, with an optional help link. The constructor's two flags decide whether the user name
 * box is editable, whether the new-password fields are shown, and which of four captions appears.
 * The OK button stays disabled until both the user name and the password boxes hold text, and this
 * is rechecked whenever either box changes. The three string properties read and write the boxes
 * directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Help;


namespace EvroRia.Net
{
    public class PasswordDialog : Form
    {
        private Label labelCaption;
        private Label userNameLabel;
        private Label passwordLabel;
        private Button cancelButton;
        private Button okButton;
        private TextBox userNameTextBox;
        private Label newPasswordLabel;
        private TextBox passwordTextBox;
        private TextBox newPasswordTextBox;
        /// <summary>
        /// Set from the constructor's enterNew flag.
        /// </summary>
        private bool newPasswordDialog;
        private LinkLabel linkLabelLogOnHelp;

        private Container components = null;

        public string UserName
        {
            get { return userNameTextBox.Text; }
            // A null value becomes an empty string and surrounding whitespace is trimmed; text
            // typed by the user is returned as typed.
            set { userNameTextBox.Text = value?.Trim() ?? String.Empty; }
        }

        public string Password
        {
            get { return passwordTextBox.Text; }
            set { passwordTextBox.Text = value; }
        }

        public string NewPassword
        {
            get { return newPasswordTextBox.Text; }
            set { newPasswordTextBox.Text = value; }
        }

        public PasswordDialog(bool editUserName, bool enterNew, Link helpLink)
        {
            this.Font = SystemFonts.MessageBoxFont;
            InitializeComponent();

            newPasswordDialog = enterNew;
            if (!newPasswordDialog)
            {
                newPasswordLabel.Visible = false;
                newPasswordTextBox.Visible = false;
            }

            // When disabled, the box can only be filled through UserName, and OK stays off while
            // it is empty.
            userNameTextBox.Enabled = editUserName;
            // The four branches cover every combination of editUserName and enterNew.
            if (editUserName && enterNew != false)
            {
                labelCaption.Text = Properties.Resources.PasswordDialog_EnterUsernameCurrentAndNewPasswords;
            }
            else if (editUserName)
            {
                labelCaption.Text = Properties.Resources.PasswordDialog_EnterUsernameAndPassword;
            }
            else if (enterNew)
            {
                labelCaption.Text = Properties.Resources.PasswordDialog_EnterCurrentAndNewPasswords;
            }
            else
            {
                labelCaption.Text = Properties.Resources.PasswordDialog_EnterPassword;
            }

            if (!helpLink.IsEmpty && !helpLink.IsBroken)
            {
                // The link spans the whole label text and carries the Link object as its data,
                // which the click handler reads back.
                linkLabelLogOnHelp.Links.Add(0, helpLink.ToString().Length, helpLink);
                linkLabelLogOnHelp.LinkClicked += linkLabelLogOnHelpLinkClicked;
                linkLabelLogOnHelp.Visible = true;
            }
            else
            {
                linkLabelLogOnHelp.Visible = false;
            }

            // Sets the starting OK state here, because no TextChanged event has yet fired for the
            // initial text.
            UpdateOkButtonState();
        }

        /// <summary>
        /// Opens the Link stored in the clicked link's data, then marks the label visited.
        /// </summary>
        private void linkLabelLogOnHelpLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Link.ShowTarget((Link)e.Link.LinkData);
            linkLabelLogOnHelp.LinkVisited = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordDialog));
            this.userNameLabel = new System.Windows.Forms.Label();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.newPasswordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.newPasswordTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.labelCaption = new System.Windows.Forms.Label();
            this.linkLabelLogOnHelp = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // userNameLabel
            // 
            resources.ApplyResources(this.userNameLabel, "userNameLabel");
            this.userNameLabel.Name = "userNameLabel";
            // 
            // userNameTextBox
            // 
            resources.ApplyResources(this.userNameTextBox, "userNameTextBox");
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.TextChanged += new System.EventHandler(this.userNameTextBoxTextChanged);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // newPasswordLabel
            // 
            resources.ApplyResources(this.newPasswordLabel, "newPasswordLabel");
            this.newPasswordLabel.Name = "newPasswordLabel";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.TextChanged += new System.EventHandler(this.passwordTextBoxTextChanged);
            // 
            // newPasswordTextBox
            // 
            resources.ApplyResources(this.newPasswordTextBox, "newPasswordTextBox");
            this.newPasswordTextBox.Name = "newPasswordTextBox";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            // 
            // labelCaption
            // 
            resources.ApplyResources(this.labelCaption, "labelCaption");
            this.labelCaption.Name = "labelCaption";
            // 
            // linkLabelLogOnHelp
            // 
            resources.ApplyResources(this.linkLabelLogOnHelp, "linkLabelLogOnHelp");
            this.linkLabelLogOnHelp.Name = "linkLabelLogOnHelp";
            this.linkLabelLogOnHelp.TabStop = true;
            // 
            // PasswordDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.linkLabelLogOnHelp);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.newPasswordTextBox);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.userNameTextBox);
            this.Controls.Add(this.newPasswordLabel);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.labelCaption);
            this.Controls.Add(this.userNameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// NewPassword is not checked, so OK can be enabled while the new-password box is empty.
        /// </summary>
        private void UpdateOkButtonState()
        {
            okButton.Enabled = !String.IsNullOrEmpty(userNameTextBox.Text) && !String.IsNullOrEmpty(passwordTextBox.Text);
        }

        private void userNameTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateOkButtonState();
        }

        private void passwordTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateOkButtonState();
        }

    }
}
