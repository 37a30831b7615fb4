namespace EvroRia.Help.Design
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    partial class LinkEditorControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox listBoxLinks;
        private System.Windows.Forms.ToolTip toolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LinkEditorControl));
            this.listBoxLinks = new System.Windows.Forms.ListBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // listBoxLinks
            // 
            resources.ApplyResources(this.listBoxLinks, "listBoxLinks");
            this.listBoxLinks.Name = "listBoxLinks";
            this.listBoxLinks.Sorted = true;
            this.listBoxLinks.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.listBoxLinks.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            // 
            // toolTip
            // 
            this.toolTip.AutomaticDelay = 0;
            // 
            // LinkEditorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBoxLinks);
            this.Name = "LinkEditorControl";
            this.ResumeLayout(false);
        }
    }
}
