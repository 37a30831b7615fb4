using System;
using System.Collections;
using System.ComponentModel;

namespace EvroRia.Windows.Forms
{
	/// <summary>Hosts a sequence of wizard pages with back and next/finish buttons.</summary>
	public class WizardControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button nextButton;
		private EtchedLine etchedLine;
		private WizardPage activePage;
		private System.Windows.Forms.Panel panelButtons;
		private Placeholder holder;
		private IList pages = new ArrayList();

		/// <summary>Initializes a new instance of the <see cref="WizardControl"/> class.</summary>
		public WizardControl()
		{
			InitializeComponent();
			SetWizardButtons(WizardButtons.None);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardControl));
			this.backButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.etchedLine = new EtchedLine();
			this.holder = new Placeholder();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// backButton
			// 
			resources.ApplyResources(this.backButton, "backButton");
			this.backButton.Name = "backButton";
			this.backButton.Click += new System.EventHandler(this.OnBackClick);
			// 
			// nextButton
			// 
			resources.ApplyResources(this.nextButton, "nextButton");
			this.nextButton.Name = "nextButton";
			this.nextButton.Click += new System.EventHandler(this.OnNextClick);
			// 
			// etchedLine
			// 
			resources.ApplyResources(this.etchedLine, "etchedLine");
			this.etchedLine.Name = "etchedLine";
			// 
			// holder
			// 
			resources.ApplyResources(this.holder, "holder");
			this.holder.Name = "holder";
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.backButton);
			this.panelButtons.Controls.Add(this.nextButton);
			this.panelButtons.Controls.Add(this.etchedLine);
			resources.ApplyResources(this.panelButtons, "panelButtons");
			this.panelButtons.Name = "panelButtons";
			// 
			// WizardControl
			// 
			this.Controls.Add(this.holder);
			this.Controls.Add(this.panelButtons);
			this.Name = "WizardControl";
			resources.ApplyResources(this, "$this");
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>Gets the pages hosted by the wizard.</summary>
		public IList Pages
		{
			get { return this.pages; }
		}

		/// <summary>Gets the currently active page.</summary>
		public WizardPage ActivePage
		{
			get { return this.activePage; }
		}

		/// <summary>Activates the page at the given index.</summary>
		/// <param name="pageIndex">Index of the page to activate.</param>
		/// <returns>True if the page asked to be skipped.</returns>
		public bool SetActivePage(int pageIndex)
		{
			if (pageIndex < 0 || pageIndex >= this.pages.Count)
			{
				throw new ArgumentOutOfRangeException("pageIndex");
			}
			WizardPage page = (WizardPage)this.pages[pageIndex];
			return SetActivePage(page);
		}

		/// <summary>Activates the given page.</summary>
		/// <param name="newPage">Page to activate.</param>
		/// <returns>True if the page asked to be skipped.</returns>
		public bool SetActivePage(WizardPage newPage)
		{
			bool skip = false;
			WizardPage oldPage = this.activePage;
			CancelEventArgs inactiveArgs = new CancelEventArgs();
			if (oldPage != null)
			{
				oldPage.OnSetInactive(inactiveArgs);
			}
			if (!inactiveArgs.Cancel)
			{
				if (!this.holder.Controls.Contains(newPage))
				{
					this.holder.Controls.Add(newPage);
				}
				newPage.Visible = true;
				newPage.Dock = System.Windows.Forms.DockStyle.Fill;
				this.activePage = newPage;
				WizardPageActivateEventArgs activateArgs = new WizardPageActivateEventArgs();
				newPage.OnSetActive(activateArgs);
				if (activateArgs.Cancel)
				{
					newPage.Visible = false;
					this.activePage = oldPage;
				}
				if (activateArgs.Skip)
				{
					skip = true;
				}
				else
				{
					foreach (WizardPage page in this.pages)
					{
						if (page != this.activePage)
						{
							page.Visible = false;
						}
					}
				}
			}
			return skip;
		}

		/// <summary>Returns the wizard to its first page.</summary>
		public void ResetWizard()
		{
			SetActivePage(0);
			SetWizardButtons(WizardButtons.None);
		}

		/// <summary>Sets which wizard buttons are enabled.</summary>
		/// <param name="buttons">Buttons to enable.</param>
		public void SetWizardButtons(WizardButtons buttons)
		{
			this.backButton.Enabled = (buttons & WizardButtons.Back) != 0;
			if ((buttons & WizardButtons.Next) != 0 && (buttons & WizardButtons.Finish) != 0)
			{
				throw new ArgumentException("Can set both Next and Finish buttons.", "buttons");
			}
			if ((buttons & WizardButtons.Next) != 0)
			{
				this.nextButton.Text = EvroRia.Common.Properties.Resources.CommandNext;
			}
			else if ((buttons & WizardButtons.Finish) != 0)
			{
				this.nextButton.Text = EvroRia.Common.Properties.Resources.CommandFinish;
			}
			this.nextButton.Enabled = (buttons & WizardButtons.Next) != 0 || (buttons & WizardButtons.Finish) != 0;
		}

		/// <summary>Gets the index of the active page.</summary>
		/// <returns>Index of the active page, or -1 if none.</returns>
		private int GetActiveIndex()
		{
			for (int index = 0; index < this.pages.Count; index++)
			{
				if (this.activePage == this.pages[index])
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>Prepares the arguments for a page change.</summary>
		/// <param name="delta">Offset of the target page from the active page.</param>
		/// <returns>Arguments describing the move.</returns>
		private WizardPageMoveEventArgs PreChangePage(int delta)
		{
			int activeIndex = GetActiveIndex();
			int newIndex = activeIndex + delta;
			if (newIndex < 0 || newIndex >= this.pages.Count)
			{
				newIndex = activeIndex;
			}
			WizardPage newPage = (WizardPage)this.pages[newIndex];
			return new WizardPageMoveEventArgs() { NewPage = newPage, Cancel = false };
		}

		/// <summary>Completes a page change.</summary>
		/// <param name="e">Arguments describing the move.</param>
		/// <returns>True if the new page asked to be skipped.</returns>
		private bool PostChangePage(WizardPageMoveEventArgs e)
		{
			bool skip = false;
			if (!e.Cancel)
			{
				skip = SetActivePage(e.NewPage);
			}
			return skip;
		}

		private void OnNextClick(object sender, EventArgs e)
		{
			MoveNext();
		}

		/// <summary>Moves to the next page.</summary>
		public void MoveNext()
		{
			WizardPageMoveEventArgs args = PreChangePage(1);
			WizardPage oldPage = this.activePage;
			this.activePage.OnWizardNext(args);
			if (PostChangePage(args) && args.NewPage != oldPage)
			{
				MoveNext();
			}
		}

		private void OnBackClick(object sender, EventArgs e)
		{
			MoveBack();
		}

		/// <summary>Moves to the previous page.</summary>
		public void MoveBack()
		{
			WizardPageMoveEventArgs args = PreChangePage(-1);
			WizardPage oldPage = this.activePage;
			this.activePage.OnWizardBack(args);
			if (PostChangePage(args) && args.NewPage != oldPage)
			{
				MoveBack();
			}
		}

		/// <summary>Releases resources used by the control and its pages.</summary>
		/// <param name="disposing">True if explicit.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (WizardPage page in this.pages)
				{
					page.Dispose();
				}
				this.pages.Clear();
			}
			base.Dispose(disposing);
		}

		/// <summary>Buttons that can be enabled on the wizard.</summary>
		[Flags]
		public enum WizardButtons
		{
			None = 0,
			Back = 1,
			Next = 2,
			Finish = 4,
		}
	}
}
