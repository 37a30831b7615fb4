using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Common.Properties;
using EvroRia.Security;

namespace EvroRia.Windows.Forms
{
	/// <summary>
	/// Provides a dialog to prompt for a password backdoor.
	/// </summary>
	public class PasswordBackdoorDialog : Form
	{
		/// <summary>
		/// Negative response code that, when the module rejects the key, turns the dialog result
		/// into Abort instead of allowing another try.
		/// </summary>
		private const byte tooManyAttempts = 0x24;
		private PasswordManager passwordManager;
		private Action helpCallback;
		private bool configuring;

		private System.ComponentModel.IContainer components;
		private Label labelPassword;
		private TextBox newPasswordTextBox;
		private ListViewEx seedInfoListView;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ContextMenuStrip contextMenuList;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem copyAllToolStripMenuItem;
		private Label labelInstructionConfigure;
		private Label labelInstructionEnter;

		/// <summary>
		/// Initializes the new instance of the PasswordBackdoorDialog class.
		/// </summary>
		/// <param name="passwordManager">An PasswordManager object.</param>
		/// <param name="seed">The seed value used to generate the password backdoor.</param>
		/// <param name="helpCallback">The method to invoke when the help button is clicked.</param>
		/// <param name="configuring">
		/// Specify true if this dialog is being shown to configure the password backdoor
		/// feature and false if this dialog is being show to unlock the control module.
		/// </param>
		public PasswordBackdoorDialog(PasswordManager passwordManager, string seed, Action helpCallback, bool configuring)
		{
			this.helpCallback = helpCallback;
			this.configuring = configuring;

			// Set before InitializeComponent so the controls created there inherit the message box
			// font.
			Font = SystemFonts.MessageBoxFont;

			InitializeComponent();

			this.passwordManager = passwordManager;

			// Show the seed information list.
			ListViewExGroupItem groupHeaderDevice = new ListViewExGroupItem(Resources.ColumnHeaderDevice);
			ListViewExGroupItem groupHeaderVIN = new ListViewExGroupItem(Resources.ColumnHeaderVIN);
			ListViewExGroupItem groupHeaderSeed = new ListViewExGroupItem(Resources.ColumnHeaderSeed);

			// The password manager must already hold a channel with an ECU. The seed is shown
			// exactly as passed in.
			groupHeaderDevice.SubItems.Add(this.passwordManager.Channel.Ecu.Name);
			groupHeaderVIN.SubItems.Add(SapiManager.GetVehicleIdentificationNumber(this.passwordManager.Channel));
			groupHeaderSeed.SubItems.Add(seed);

			this.seedInfoListView.Items.AddRange(new ListViewExGroupItem[] 
				{ groupHeaderDevice, groupHeaderVIN, groupHeaderSeed });

			// Show the correct label for the current mode.
			if (this.configuring)
			{
				this.labelInstructionConfigure.Visible = true;
				this.labelInstructionEnter.Visible = false;
			}
			else
			{
				this.labelInstructionConfigure.Visible = false;
				this.labelInstructionEnter.Visible = true;
			}
		}

		/// <summary>
		/// Raises the <see cref="Form.FormClosing"/> event.
		/// </summary>
		/// <param name="e">A <see cref="FormClosingEventArgs"/> that contains the event data.</param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Check to see if OK was clicked.
			if (this.DialogResult == DialogResult.OK)
			{
				// An empty message means the key was accepted and the dialog closes with OK. Only
				// the OK result is checked here; Cancel and the title-bar close never contact the
				// module.
				string message = string.Empty;

				// Verify the user entered something.
				if (this.newPasswordTextBox.Text.Length > 0)
				{
					// The dialog should only close when the proper information has
					// been entered and the backdoor password was successfully test.
					bool success = false;

					try
					{
						// Only CaesarException and FormatException become messages; any other
						// exception leaves this handler and the dialog's state is not changed.
						this.passwordManager.UnlockWithBackdoorKey(this.newPasswordTextBox.Text);

						success = true;
					}
					catch (SapiLayer1.CaesarException ex)
					{
						message = ex.Message;

						// If the maximum number of attempts was reached, the caller should prevent the
						// use of the feature during the remainder of the programming session.
						if (ex.NegativeResponseCode == tooManyAttempts)
						{
							this.DialogResult = DialogResult.Abort;
						}

						this.newPasswordTextBox.Focus();
					}
					catch (FormatException ex)
					{
						message = ex.Message;
						this.newPasswordTextBox.Focus();
					}

					// Unlock mode closes without a notice; only configure mode confirms the reset.
					if (success && this.configuring)
					{
						ControlHelpers.ShowMessageBox(this, Resources.MessageSuccessfulReset, MessageBoxButtons.OK, MessageBoxIcon.Hand,
							MessageBoxDefaultButton.Button1);
					}
				}
				else
				{
					message = Resources.MessageMustEnterPassword;
				}

				if (!string.IsNullOrEmpty(message))
				{
					// Build the message to show.
					string noticeMessage;

					// Abort lets the close go ahead so the caller receives the Abort result; every
					// other failure cancels the close and keeps the dialog open for another entry.
					if (this.DialogResult == DialogResult.Abort)
					{
						noticeMessage =
							string.Format(CultureInfo.CurrentCulture, Resources.FormatMessageAborted, message);
					}
					else
					{
						noticeMessage =
							string.Format(CultureInfo.CurrentCulture, Resources.FormatMessageOtherError, message);
						e.Cancel = true;
					}

					ControlHelpers.ShowMessageBox(this, noticeMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand,
						MessageBoxDefaultButton.Button1);
				}
			}

			base.OnFormClosing(e);
		}

		/// <summary>
		/// Handles the Opening event for the contextMenuList object.
		/// </summary>
		/// <param name="sender">Standard event parameter.</param>
		/// <param name="e">Standard event parameter.</param>
		private void OnListContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Adjust the state of the options before the menu is displayed.
			this.copyToolStripMenuItem.Enabled = this.seedInfoListView.SelectedItems.Count == 1;
			// Copy needs exactly one selected row; Copy All needs at least one row.
			this.copyAllToolStripMenuItem.Enabled = this.seedInfoListView.Items.Count > 0;
		}

		/// <summary>
		/// Handles the Click event for the copyAllToolStripMenuItem object.
		/// </summary>
		/// <param name="sender">Standard event parameter.</param>
		/// <param name="e">Standard event parameter.</param>
		private void OnListCopyAllClicked(object sender, EventArgs e)
		{
			if (this.seedInfoListView.Items.Count > 0)
			{
				this.seedInfoListView.CopyList(CopyMethod.Full);
			}
		}

		/// <summary>
		/// Handles the Click event for the copyToolStripMenuItem object.
		/// </summary>
		/// <param name="sender">Standard event parameter.</param>
		/// <param name="e">Standard event parameter.</param>
		private void OnListCopyClicked(object sender, EventArgs e)
		{
			if (this.seedInfoListView.SelectedItems.Count == 1)
			{
				// SelectedIndices[0] is read only when exactly one row is selected.
				this.seedInfoListView.CopyItem(this.seedInfoListView.SelectedIndices[0], CopyMethod.Full);
			}
		}

		/// <summary>
		/// Handles the HelpButtonClicked event for the form object.
		/// </summary>
		/// <param name="sender">Standard event parameter.</param>
		/// <param name="e">Standard event parameter.</param>
		private void OnHelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Prevent the dialog from closing.
			e.Cancel = true;

			// Call back to the user of this dialog to handle help display.
			this.helpCallback();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out the controls of the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Button okButton;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordBackdoorDialog));
			this.labelPassword = new Label();
			this.newPasswordTextBox = new TextBox();
			this.contextMenuList = new ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new ToolStripMenuItem();
			this.copyAllToolStripMenuItem = new ToolStripMenuItem();
			this.seedInfoListView = new ListViewEx();
			this.columnHeader1 = new ColumnHeader();
			this.columnHeader2 = new ColumnHeader();
			okButton = new Button();
			Button cancelButton = new Button();
			Label labelHeader = new Label();
			Label labelSupport = new Label();
			this.labelInstructionConfigure = new Label();
			this.labelInstructionEnter = new Label();
			this.contextMenuList.SuspendLayout();
			this.SuspendLayout();

			okButton.DialogResult = DialogResult.OK;
			resources.ApplyResources(okButton, "okButton");
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;

			cancelButton.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;

			resources.ApplyResources(labelHeader, "labelHeader");
			labelHeader.Name = "labelHeader";

			resources.ApplyResources(labelSupport, "labelSupport");
			labelSupport.Name = "labelSupport";

			resources.ApplyResources(this.labelInstructionConfigure, "labelInstructionConfigure");
			this.labelInstructionConfigure.Name = "labelInstructionConfigure";

			resources.ApplyResources(this.labelPassword, "labelPassword");
			this.labelPassword.Name = "labelPassword";

			resources.ApplyResources(this.newPasswordTextBox, "newPasswordTextBox");
			this.newPasswordTextBox.Name = "newPasswordTextBox";

			this.contextMenuList.Items.AddRange(new ToolStripItem[] {
				this.copyToolStripMenuItem,
				this.copyAllToolStripMenuItem});
			this.contextMenuList.Name = "contextMenuList";
			this.contextMenuList.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuList, "contextMenuList");
			this.contextMenuList.Opening += new System.ComponentModel.CancelEventHandler(this.OnListContextMenuOpening);

			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
			this.copyToolStripMenuItem.Click += new EventHandler(this.OnListCopyClicked);

			this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
			resources.ApplyResources(this.copyAllToolStripMenuItem, "copyAllToolStripMenuItem");
			this.copyAllToolStripMenuItem.Click += new EventHandler(this.OnListCopyAllClicked);

			this.seedInfoListView.Columns.AddRange(new ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader2});
			this.seedInfoListView.ContextMenuStrip = this.contextMenuList;
			this.seedInfoListView.EditableColumn = -1;
			resources.ApplyResources(this.seedInfoListView, "seedInfoListView");
			this.seedInfoListView.Name = "seedInfoListView";
			this.seedInfoListView.UseCompatibleStateImageBehavior = false;

			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			resources.ApplyResources(this.columnHeader2, "columnHeader2");

			resources.ApplyResources(this.labelInstructionEnter, "labelInstructionEnter");
			this.labelInstructionEnter.Name = "labelInstructionEnter";

			this.AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = cancelButton;
			this.Controls.Add(this.labelInstructionEnter);
			this.Controls.Add(labelSupport);
			this.Controls.Add(labelHeader);
			this.Controls.Add(this.labelInstructionConfigure);
			this.Controls.Add(this.seedInfoListView);
			this.Controls.Add(this.newPasswordTextBox);
			this.Controls.Add(cancelButton);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordBackdoorDialog";
			this.ShowInTaskbar = false;
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.OnHelpButtonClicked);
			this.contextMenuList.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
