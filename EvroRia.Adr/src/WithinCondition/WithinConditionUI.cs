/*
 * Displays a tolerance result message and a table of instrument readings for the within-condition
 * step, and records the same data in the report. The constructor builds the layout and, in
 * designer mode, shows only the message panel with placeholder text. FirstDisplay lets the shared
 * base initialize the logic, then writes instruments, tolerance and result to the reporter node,
 * and finally fills the label and list from the same instrument keys.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Adr.Properties;
using EvroRia.Interfaces;
using System.Globalization;
using System.Xml;

namespace EvroRia.Adr.WithinCondition 
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }

    internal class UIClass : Base
    {
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
            // Set BackColor to a constant background color.
            this.withinLable.BackColor = Colors.ControlBackground;

            // Designer mode has no live readings, so the list panel is hidden and undocked and the
            // message panel is docked to fill the whole control.
            if (container.Executive.DesignerMode)
            {
                this.monitorPanel.Dock = DockStyle.None;
                this.monitorPanel.Visible = false;
                this.instrumentPanel.Dock = DockStyle.Fill;
                this.withinLable.Text = Resources.MessageResultTextForDesigner;
            }
        }

        /// <summary>
        /// Shows the statement for the first time.
        /// </summary>
        public override void FirstDisplay()
        {
            // The base call initializes the logic; a result it reports through EnableNext before
            // returning is already in Result when the message is chosen below.
            base.FirstDisplay();
            AddToReporter();

            // Only No selects the not-within text; any other value, None included, shows the
            // within-tolerance text, with tolerance value and unit as format arguments.
            string withinResultLabelFormat = (this.Result == StatementResult.No) ?
                Resources.FormatResultNotWithinToleranceOfEachOther : Resources.FormatResultAreWithinToleranceOfEachOther;
            Tolerance properyTolerance = this.Properties.Tolerance;
            this.withinLable.Text = string.Format(CultureInfo.CurrentCulture, withinResultLabelFormat, properyTolerance.Value, properyTolerance.Unit);

            foreach (string instrument in this.Properties.LocalTroubleshootingData.Instruments.Keys)
            {
                // One row per instrument key; its subitems follow the column order Value,
                // MinValue, MaxValue, Unit set up in InitializeComponent.
                ListViewItem instrumentItem = new ListViewItem(this.Properties.LocalTroubleshootingData[instrument].InstrumentName);
                instrumentItem.SubItems.Add(this.Properties.LocalTroubleshootingData[instrument].DisplayValue.ToString());
                instrumentItem.SubItems.Add(this.Properties.LocalTroubleshootingData[instrument].MinValue.ToString(CultureInfo.CurrentCulture));
                instrumentItem.SubItems.Add(this.Properties.LocalTroubleshootingData[instrument].MaxValue.ToString(CultureInfo.CurrentCulture));
                instrumentItem.SubItems.Add(this.Properties.LocalTroubleshootingData[instrument].Unit);
                this.instrumentList.Items.Add(instrumentItem);
            }
        }

        /// <summary>
        /// Adds the elements to the reporter node.
        /// </summary>
        private void AddToReporter()
        {
            ReporterNode instruments = this.ReporterNode.AddElement("Instruments");
            foreach (string instrument in this.Properties.LocalTroubleshootingData.Instruments.Keys)
            {
                instruments.AddElement("InstrumentRef", instrument);
            }

            // Written as value, a space, then unit, so a value of 2 with unit V is recorded as "2
            // V".
            this.ReporterNode.AddElement("Tolerance", this.Properties.Tolerance.Value.ToString() + " " + this.Properties.Tolerance.Unit.ToString());
            // The recorded result is the one held at first display.
            this.ReporterNode.AddResultElement(this.Result);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UIClass));
            this.Value = new ColumnHeader();
            this.Unit = new ColumnHeader();
            this.instrumentPanel = new System.Windows.Forms.Panel();
            this.withinLable = new Label();
            this.InstrumentName = new ColumnHeader();
            this.monitorPanel = new System.Windows.Forms.Panel();
            this.instrumentList = new ListView();
            this.MinValue = new ColumnHeader();
            this.MaxValue = new ColumnHeader();
            this.instrumentPanel.SuspendLayout();
            this.monitorPanel.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.Value, "Value");
            resources.ApplyResources(this.Unit, "Unit");
            this.instrumentPanel.Controls.Add(this.withinLable);
            resources.ApplyResources(this.instrumentPanel, "instrumentPanel");
            this.instrumentPanel.Name = "instrumentPanel";
            resources.ApplyResources(this.withinLable, "withinLable");
            this.withinLable.Name = "withinLable";
            resources.ApplyResources(this.InstrumentName, "InstrumentName");
            this.monitorPanel.Controls.Add(this.instrumentList);
            resources.ApplyResources(this.monitorPanel, "monitorPanel");
            this.monitorPanel.Name = "monitorPanel";
            this.instrumentList.Columns.AddRange(new ColumnHeader[] { this.InstrumentName, this.Value, this.MinValue, this.MaxValue, this.Unit });
            resources.ApplyResources(this.instrumentList, "instrumentList");
            this.instrumentList.GridLines = true;
            this.instrumentList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.instrumentList.Name = "instrumentList";
            this.instrumentList.UseCompatibleStateImageBehavior = false;
            this.instrumentList.View = View.Details;
            resources.ApplyResources(this.MinValue, "MinValue");
            resources.ApplyResources(this.MaxValue, "MaxValue");
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.monitorPanel);
            this.Controls.Add(this.instrumentPanel);
            this.Name = "UIClass";
            this.instrumentPanel.ResumeLayout(false);
            this.monitorPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private IContainer components;
        private ColumnHeader Value;
        private ColumnHeader Unit;
        private System.Windows.Forms.Panel instrumentPanel;
        private Label withinLable;
        private ColumnHeader InstrumentName;
        /// <summary>
        /// Holds the instrument list; undocked and hidden in designer mode.
        /// </summary>
        private System.Windows.Forms.Panel monitorPanel;
        private ListView instrumentList;
        private ColumnHeader MinValue;
        private ColumnHeader MaxValue;
    }
}
