using System.ComponentModel;
namespace EvroRia.Adr.RecordParametersStep
{
	partial class UIClass
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvroRia.Adr.RecordParametersStep.UIClass));
			this.parameterLabel = new System.Windows.Forms.Label();
			this.parameterList = new System.Windows.Forms.ListView();
			this.ParameterName = new System.Windows.Forms.ColumnHeader();
			this.Value = new System.Windows.Forms.ColumnHeader();
			this.Unit = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// parameterLabel
			// 
			resources.ApplyResources(this.parameterLabel, "parameterLabel");
			this.parameterLabel.Name = "parameterLabel";
			// 
			// parameterList
			// 
			this.parameterList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ParameterName,
            this.Value,
            this.Unit});
			resources.ApplyResources(this.parameterList, "parameterList");
			this.parameterList.GridLines = true;
			this.parameterList.Name = "parameterList";
			this.parameterList.UseCompatibleStateImageBehavior = false;
			this.parameterList.View = System.Windows.Forms.View.Details;
			// 
			// ParameterName
			// 
			resources.ApplyResources(this.ParameterName, "ParameterName");
			// 
			// Value
			// 
			resources.ApplyResources(this.Value, "Value");
			// 
			// Unit
			// 
			resources.ApplyResources(this.Unit, "Unit");
			// 
			// UIClass
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.parameterList);
			this.Controls.Add(this.parameterLabel);
			this.Name = "UIClass";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label parameterLabel;
		private System.Windows.Forms.ListView parameterList;
		private System.Windows.Forms.ColumnHeader ParameterName;
		private System.Windows.Forms.ColumnHeader Value;
		private System.Windows.Forms.ColumnHeader Unit;

	}
}
