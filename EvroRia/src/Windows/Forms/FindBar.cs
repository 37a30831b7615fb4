/*
 * Tool strip for typing text and searching the top-level form backward or forward. The buttons,
 * Return in the text box and outside callers all go through Find. Find asks the form to search
 * only when it is ISearchable and can search, and shows a message box when nothing is found. The
 * host must call UpdateUIStatus to keep the text box and buttons enabled in step with the form and
 * the typed text. Edit commands are passed to a helper that wraps the text box.
 */
using System;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
	public class FindBar : ToolStrip, Interfaces.ISupportEdit
	{
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ImageList findImages;
	private System.Windows.Forms.ToolStripLabel findLabel;
	private System.Windows.Forms.ToolStripButton previousButton;
	private System.Windows.Forms.ToolStripButton nextButton;
	private System.Windows.Forms.ToolStripTextBox findText;
	private EditSupportHelper editSupport;

		public FindBar()
		{
			InitializeComponent();
			// Mono's tool strip lays a text box out at its minimum width only.
			findText.TextBox.MinimumSize = new System.Drawing.Size(findText.Width, 0);

			ImageList = findImages;

		System.IO.Stream smallImage = GetType().Assembly.GetManifestResourceStream("EvroRia.Common.find_previous.ico");
		System.IO.Stream largeImage = GetType().Assembly.GetManifestResourceStream("EvroRia.Common.find_next.ico");
		findImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
		// The add order fixes the indexes used below: the previous icon goes in at 0 and the next
		// icon at 1.
		findImages.Images.Add(new System.Drawing.Icon(smallImage));
		findImages.Images.Add(new System.Drawing.Icon(largeImage));

			previousButton.ImageIndex = 0;
			nextButton.ImageIndex = 1;

			editSupport = new EditSupportHelper(findText);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
	private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindBar));
      this.findLabel = new System.Windows.Forms.ToolStripLabel();
      this.previousButton = new System.Windows.Forms.ToolStripButton();
      this.nextButton = new System.Windows.Forms.ToolStripButton();
      this.findText = new System.Windows.Forms.ToolStripTextBox();
      this.findImages = new System.Windows.Forms.ImageList(this.components);
      this.SuspendLayout();
      // 
      // findLabel
      // 
      this.findLabel.Dock = System.Windows.Forms.DockStyle.Left;
      this.findLabel.Name = "findLabel";
      resources.ApplyResources(this.findLabel, "findLabel");
      // 
      // previousButton
      // 
      this.previousButton.Name = "previousButton";
      resources.ApplyResources(this.previousButton, "previousButton");
      this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
      // 
      // nextButton
      // 
      this.nextButton.Name = "nextButton";
      resources.ApplyResources(this.nextButton, "nextButton");
      this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
      // 
      // findText
      // 
      this.findText.AcceptsReturn = true;
      this.findText.Name = "findText";
      resources.ApplyResources(this.findText, "findText");
      this.findText.Enter += new System.EventHandler(this.findText_Enter);
      this.findText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.findText_KeyPress);
      // 
      // findImages
      // 
      this.findImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      resources.ApplyResources(this.findImages, "findImages");
      this.findImages.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // FindBar
      // 
      this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.findLabel,
            this.findText,
            this.previousButton,
            this.nextButton});
      this.MinimumSize = new System.Drawing.Size(0, 28);
      resources.ApplyResources(this, "$this");
      this.ResumeLayout(false);
      this.PerformLayout();

		}
		#endregion

		private void previousButton_Click(object sender, EventArgs e)
		{
			Find(Interfaces.FindMode.Previous);
		}

		private void nextButton_Click(object sender, EventArgs e)
		{
			Find(Interfaces.FindMode.Next);
		}

		public void Find(Interfaces.FindMode direction)
		{
			// Empty text skips the search entirely, with no message shown.
			if (findText.Text != null && findText.TextLength > 0)
			{
				// The target is the top-level form; if it isn't ISearchable or can't search now,
				// nothing happens.
				Interfaces.ISearchable searchable = TopLevelControl as Interfaces.ISearchable;
				if (searchable != null && searchable.CanSearch)
				{
					if (searchable.Search(findText.Text, false, direction) == false)
					{
			// Right-to-left reading and alignment are turned on when this control is laid out
			// right to left.
			MessageBox.Show(
				TopLevelControl,
				Common.Properties.Resources.MessageTextNotFound,
				Common.ApplicationInformation.ProductName,
				MessageBoxButtons.OK, 
				MessageBoxIcon.None, 
				MessageBoxDefaultButton.Button1,
				Common.ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0);
				}
				}
			}
		}

		private void findText_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Return acts like Next; marking it handled keeps the text box from processing the key
			// itself.
			if (e.KeyChar == '\r' || e.KeyChar == '\n')
			{
				Find(Interfaces.FindMode.Next);
				e.Handled = true;
			}
		}
		
		private void findText_Enter(object sender, EventArgs e)
		{
			// Selecting everything on entry lets a new search term replace the old one.
			findText.SelectAll();
		}

		public void UpdateUIStatus()
		{
			bool enabled = false;

			Interfaces.ISearchable searchable = TopLevelControl as Interfaces.ISearchable;
			// The text box needs only a searchable form, while the buttons also need non-empty
			// text.
			findText.Enabled = (searchable != null && searchable.CanSearch);
			if (findText.TextLength > 0)
			{
				enabled = findText.Enabled;
			}
			nextButton.Enabled = previousButton.Enabled = enabled;

		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus on the strip is passed to the text box so the user can type a term at once.
			findText.Focus();
		}

		//
		// ISupportEdit
		public bool CanUndo
		{
		// Each ISupportEdit member forwards to editSupport, so the edit state follows the search
		// text box.
		get { return editSupport.CanUndo; }
		}

		public void Undo()
		{
			editSupport.Undo();
		}

		public bool CanCopy
		{
		get { return editSupport.CanCopy; }
		}

		public void Copy()
		{
			editSupport.Copy();
		}

		public bool CanDelete
		{
		get { return editSupport.CanDelete; }
		}

		public bool CanPaste
		{
		get { return editSupport.CanPaste; }
		}

		public void Cut()
		{
			editSupport.Cut();
		}

		public bool CanSelectAll
		{
		get { return editSupport.CanSelectAll; }
		}

		public void Delete()
		{
			editSupport.Delete();
		}

		public bool CanCut
		{
		get { return editSupport.CanCut; }
		}

		public void Paste()
		{
			editSupport.Paste();
		}

		public void SelectAll()
		{
			editSupport.SelectAll();
		}
	}
}
