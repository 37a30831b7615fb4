using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    partial class SelectCollectionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Button buttonCancel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectCollectionForm));
            System.Windows.Forms.Label labelSelect;
            this.buttonView = new System.Windows.Forms.Button();
            this.listGuides = new EvroRia.Windows.Forms.ListViewEx();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnDescription = new System.Windows.Forms.ColumnHeader();
            this.columnLanguage = new System.Windows.Forms.ColumnHeader();
            buttonCancel = new System.Windows.Forms.Button();
            labelSelect = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.listGuides)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(buttonCancel, "buttonCancel");
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelSelect
            // 
            resources.ApplyResources(labelSelect, "labelSelect");
            labelSelect.AutoEllipsis = true;
            labelSelect.Name = "labelSelect";
            // 
            // buttonView
            // 
            resources.ApplyResources(this.buttonView, "buttonView");
            this.buttonView.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonView.Name = "buttonView";
            this.buttonView.UseVisualStyleBackColor = true;
            // 
            // listGuides
            // 
            resources.ApplyResources(this.listGuides, "listGuides");
            this.listGuides.CanDelete = false;
            this.listGuides.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnDescription,
            this.columnLanguage});
            this.listGuides.EditableColumn = -1;
            this.listGuides.GridLines = true;
            this.listGuides.Name = "listGuides";
            this.listGuides.ShowGlyphs = GlyphBehavior.Sorted;
            this.listGuides.ShowItemImages = ImageBehavior.Never;
            this.listGuides.ShowStateImages = ImageBehavior.Never;
            this.listGuides.UseCompatibleStateImageBehavior = false;
            this.listGuides.ItemActivate += new System.EventHandler(this.OnItemActivate);
            this.listGuides.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            // 
            // columnName
            // 
            resources.ApplyResources(this.columnName, "columnName");
            // 
            // columnDescription
            // 
            resources.ApplyResources(this.columnDescription, "columnDescription");
            // 
            // columnLanguage
            // 
            resources.ApplyResources(this.columnLanguage, "columnLanguage");
            // 
            // SelectCollectionForm
            // 
            this.AcceptButton = this.buttonView;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = buttonCancel;
            this.Controls.Add(this.listGuides);
            this.Controls.Add(labelSelect);
            this.Controls.Add(this.buttonView);
            this.Controls.Add(buttonCancel);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectCollectionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.OnHelpButtonClicked);
            ((System.ComponentModel.ISupportInitialize)(this.listGuides)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Button buttonView;
        private EvroRia.Windows.Forms.ListViewEx listGuides;
        private ColumnHeader columnName;
        private ColumnHeader columnDescription;
        private ColumnHeader columnLanguage;


    }
}
