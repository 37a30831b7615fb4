using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    partial class ChooseSymptomPage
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label labelSelect;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseSymptomPage));
            this.panelSelectSymptom = new System.Windows.Forms.Panel();
            this.listSymptoms = new EvroRia.Windows.Forms.ListViewEx();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.iconTypes = new System.Windows.Forms.ImageList(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            labelSelect = new System.Windows.Forms.Label();
            this.panelSelectSymptom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listSymptoms)).BeginInit();
            this.SuspendLayout();
            // 
            // labelSelect
            // 
            resources.ApplyResources(labelSelect, "labelSelect");
            labelSelect.AutoEllipsis = true;
            labelSelect.Name = "labelSelect";
            // 
            // panelSelectSymptom
            // 
            this.panelSelectSymptom.Controls.Add(this.listSymptoms);
            this.panelSelectSymptom.Controls.Add(labelSelect);
            resources.ApplyResources(this.panelSelectSymptom, "panelSelectSymptom");
            this.panelSelectSymptom.Name = "panelSelectSymptom";
            // 
            // listSymptoms
            // 
            resources.ApplyResources(this.listSymptoms, "listSymptoms");
            this.listSymptoms.CanDelete = false;
            this.listSymptoms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumn});
            this.listSymptoms.EditableColumn = -1;
            this.listSymptoms.GridLines = true;
            this.listSymptoms.Name = "listSymptoms";
            this.listSymptoms.ShowGlyphs = GlyphBehavior.Sorted;
            this.listSymptoms.ShowItemImages = ImageBehavior.Defined;
            this.listSymptoms.SmallImageList = this.imageList1;
            this.listSymptoms.UseCompatibleStateImageBehavior = false;
            this.listSymptoms.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            // 
            // nameColumn
            // 
            resources.ApplyResources(this.nameColumn, "nameColumn");
            // 
            // iconTypes
            // 
            this.iconTypes.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.iconTypes, "iconTypes");
            this.iconTypes.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList1, "imageList1");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ChooseSymptomPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelSelectSymptom);
            this.Name = "ChooseSymptomPage";
            this.panelSelectSymptom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listSymptoms)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Panel panelSelectSymptom;
        private ListViewEx listSymptoms;
        private ColumnHeader nameColumn;
        private ImageList iconTypes;
        private ImageList imageList1;
    }
}
