using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
  /// <summary>
  /// Presents a Dialog box for accepting a name
  /// </summary>
  public class LabelDialog : Form
	{
		/// <summary>
		/// The public Label property returns this text box's text, not this control's text.
		/// </summary>
		private Label label;
		private TextBox textBox;
		private Button buttonCancel;
		private Button buttonOK;

    #region Properties
    /// <summary>
    /// Get's the string the user entered
    /// </summary>
    public string Label { get { return textBox.Text; } }
    #endregion

    #region Construction
    /// <summary>
    /// Prevents autocreation
    /// </summary>
    private LabelDialog()
    {
      // Set before InitializeComponent, so the font-based auto-scaling there measures the layout
      // against the message box font.
      Font = SystemFonts.MessageBoxFont;

      // Required for Windows Form Designer support
      InitializeComponent();
    }

    /// <summary>
    /// Constructs a dialog box with a default string.
    /// </summary>
    /// <param name="defaultName">The default string of the dialog</param>
    public LabelDialog(string defaultName)
      : this()
    {
      // We want the default name to be selected by default so
      // that typeing over it clears it out.
      textBox.Text = defaultName;
	  }

    /// <summary>
    /// Constructs a dialog box with a default string and a custom title.
    /// </summary>
    /// <param name="defaultName">The default string of the dialog</param>
    /// <param name="title">The title of the dialog</param>
    public LabelDialog(string defaultName, string title)
      : this(defaultName)
    {
      // Set the title
      Text = title;
    }
    #endregion

    #region Destruction
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
		protected override void Dispose(bool disposing)
		{
			// components stays null unless the designer adds non-visual components.
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
    #endregion

    /// <summary>
    /// Required designer variable.
    /// </summary>
		private System.ComponentModel.Container components = null;

    #region Windows Form Designer generated code
    
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelDialog));
      this.label = new System.Windows.Forms.Label();
      this.textBox = new System.Windows.Forms.TextBox();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label
      // 
      resources.ApplyResources(this.label, "label");
      this.label.Name = "label";
      // 
      // textBox
      // 
      resources.ApplyResources(this.textBox, "textBox");
      this.textBox.Name = "textBox";
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // buttonOK
      // 
      resources.ApplyResources(this.buttonOK, "buttonOK");
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // LabelDialog
      // 
      this.AcceptButton = this.buttonOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.textBox);
      this.Controls.Add(this.label);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "LabelDialog";
      this.ShowInTaskbar = false;
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Handles the OK button click, sets the dialog result to OK
    /// </summary>
    private void buttonOK_Click(object sender, EventArgs e)
    {
      // The designer gives OK no DialogResult, so it is set here; callers read the entered text
      // through Label once the dialog has closed.
      DialogResult = DialogResult.OK;
      Close();
    }

    /// <summary>
    /// Handles the Cancel button click, sets the dialog result to cancel
    /// </summary>
    private void buttonCancel_Click(object sender, EventArgs e)
    {
      // Also reached through Escape, because this button is the form's CancelButton.
      DialogResult = DialogResult.Cancel;
      Close();
    }
    #endregion

  }
}
