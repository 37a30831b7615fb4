using System.Collections.Generic;
using System.Windows.Forms;

namespace EvroRia.Adr.WithinConditionLive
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.panel1 = new System.Windows.Forms.Panel();
            this.text = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.instrumentList = new System.Windows.Forms.ListView();
            this.InstrumentName = new System.Windows.Forms.ColumnHeader();
            this.Value = new System.Windows.Forms.ColumnHeader();
            this.Unit = new System.Windows.Forms.ColumnHeader();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.text);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // text
            // 
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.instrumentList);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // instrumentList
            // 
            this.instrumentList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.InstrumentName,
            this.Value,
            this.Unit});
            resources.ApplyResources(this.instrumentList, "instrumentList");
            this.instrumentList.GridLines = true;
            this.instrumentList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.instrumentList.Name = "instrumentList";
            this.instrumentList.UseCompatibleStateImageBehavior = false;
            this.instrumentList.View = System.Windows.Forms.View.Details;
            // 
            // InstrumentName
            // 
            resources.ApplyResources(this.InstrumentName, "InstrumentName");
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
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "UIClass";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Panel panel1;
        private Panel panel2;
        private ListView instrumentList;
        private ColumnHeader InstrumentName;
        private ColumnHeader Value;
        private ColumnHeader Unit;
        private Label text;
    }
}
