using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvroRia.Design
{
	public class DropDownEditorControlBase : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The base setter throws, so subclasses must override Value with a working setter, because
		/// Start and End both assign it.
		/// </summary>
		public virtual object Value { get { return null; } protected set { throw new NotSupportedException(); } }
		
		protected DropDownEditorControlBase()
		{
			InitializeComponent();
		}

		// Called after instantiation when activating the dropdown.
		public void Start(System.Windows.Forms.Design.IWindowsFormsEditorService editorService, object value)
		{
			// The service is stored before Value and InternalStart run, so overrides may call
			// Teardown from there.
			this.editorService = editorService;
			this.Value = value;

			this.InternalStart();
		}

		protected virtual void InternalStart() { }

		public void End()
		{
			// After End, Teardown throws NullReferenceException until Start is called again.
			this.editorService = null;
			this.Value = null;
			
			this.InternalEnd();
		}

		protected virtual void InternalEnd() { }

		protected void Teardown()
		{
			this.editorService.CloseDropDown();
		}

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvroRia.Design.DropDownEditorControlBase));
			this.SuspendLayout();
			// 
			// DropDownEditorControlBase
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "DropDownEditorControlBase";
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		private System.Windows.Forms.Design.IWindowsFormsEditorService editorService;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

	}
}
