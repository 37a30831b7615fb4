/*
 * Shows a step that clears fault codes and records what was cleared. The constructor builds the
 * designer layout and then sets the label background. FirstDisplay asks the step's logic to clear
 * codes and writes a ClearedCodes report element, adding each configured code only when ClearAll
 * is false. PopulateUI makes the same choice on screen: either a list with code, SPN and FMI
 * columns, or a centred label that fills the control.
 */
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

using EvroRia.Interfaces;
using System.Collections.Generic;

 

namespace EvroRia.Adr.ClearCodesStep
{
    /// <summary>
    /// Types the StatementUI base with this step's properties and logic classes, and only passes
    /// the container and XML node on.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {

        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {

        }
    }
    internal class UIClass : Base
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label text;

        private System.Windows.Forms.ListView FaultCodeList;
        private System.Windows.Forms.ColumnHeader FaultCodeName;
        private System.Windows.Forms.ColumnHeader Spn;
        private System.Windows.Forms.ColumnHeader Fmi;


        /// <summary>
        /// The designer component container is disposed only on explicit disposal, before control
        /// passes to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing)
                if (components != null)
                    components.Dispose();
            
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.text = new System.Windows.Forms.Label();
            this.FaultCodeList = new System.Windows.Forms.ListView();
            this.FaultCodeName = new System.Windows.Forms.ColumnHeader();
            this.Spn = new System.Windows.Forms.ColumnHeader();
            this.Fmi = new System.Windows.Forms.ColumnHeader();

            this.SuspendLayout();

 

            // 
            // text
            // 
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            // 
            // FaultCodeList
            // 
            this.FaultCodeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FaultCodeName,
            this.Spn,
            this.Fmi});
            resources.ApplyResources(this.FaultCodeList, "FaultCodeList");
            this.FaultCodeList.GridLines = true;            
            this.FaultCodeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.FaultCodeList.Name = "FaultCodeList";
            this.FaultCodeList.UseCompatibleStateImageBehavior = false;
            this.FaultCodeList.View = System.Windows.Forms.View.Details;
            // 
            // FaultCodeName
            // 
            resources.ApplyResources(this.FaultCodeName, "FaultCodeName");
            // 
            // Spn
            // 
            resources.ApplyResources(this.Spn, "Spn");
            // 
            // Fmi
            // 
            resources.ApplyResources(this.Fmi, "Fmi");

            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.FaultCodeList);
            this.Controls.Add(this.text);
            this.Name = "UIClass";
            this.ResumeLayout(false);
        }

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            // The controls must exist before the colour is set, and setting it afterwards
            // overrides any value applied from resources.
            this.InitializeComponent();
            this.text.BackColor = Colors.ControlBackground;
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            // Codes are cleared before anything is reported, so the report is written only if
            // ClearCodes returns without throwing.
            Logic.ClearCodes();

            // The ClearedCodes element is added even when ClearAll is true, and then it has no
            // code children.
            ReporterNode node = ReporterNode.AddElement("ClearedCodes");
            if (!this.Properties.ClearAll)
            {
                foreach (EvroRia.Adr.Code item in this.Properties.Codes)
                {
                    Reporter.ReporterAddCodes(node, item);
                }
            }
        }
        public override void PopulateUI()
        {            
            if (!this.Properties.ClearAll)
            {
                FaultCodeList.Visible = true;
                foreach (EvroRia.Adr.Code item in this.Properties.Codes)
                {
                    // Each row shows the fault code first and then SPN and FMI, matching the
                    // column order set in InitializeComponent.
                    System.Windows.Forms.ListViewItem list = new System.Windows.Forms.ListViewItem(item.FaultCode);
                    list.SubItems.Add(item.Spn);
                    list.SubItems.Add(item.Fmi);
                    this.FaultCodeList.Items.Add(list);
                }
            }
            else
            {                
                // For the clear-all case the list is not made visible here, and the label is
                // stretched across the control to carry one centred message.
                this.text.Dock = System.Windows.Forms.DockStyle.Fill;                
                this.text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                this.text.Text = "Cleared all codes";                
            }
        }
    }
}
