/*
 * Shows a live table of monitored instruments and records their readings in the report.
 * FirstDisplay starts a snapshot over the configured instruments and writes an Instrument element
 * for each one, with Value, MinValue and MaxValue children. It stores those children in
 * instrumentsValue by instrument id, then subscribes to the logic's DataUpdated event. PopulateUI
 * adds one list row per instrument, named by its key. Each update rewrites that row's cells and
 * appends the reading to the stored report nodes, and Dispose stops the snapshot.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using EvroRia.Common;


namespace EvroRia.Adr.SnapshotStep
{
    internal class Base : StatementUI<MonitorStep.PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        { }
    }

    internal class UIClass : Base
    {
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            // Required for Windows Form Designer support.
            InitializeComponent();
        }

        public Dictionary<string, List<ReporterNode>> InstrumentsValue { get { return instrumentsValue; } }
        /// <summary>
        /// Maps an instrument id to its report nodes in the fixed order Value, MinValue, MaxValue,
        /// which AddInstrumentValueToReporter reads as indexes 0, 1 and 2.
        /// </summary>
        private Dictionary<string, List<ReporterNode>> instrumentsValue = new Dictionary<string, List<ReporterNode>>();

        /// <summary>
        /// Display a Datalist allowing the user to view instrument data as it
        /// (hopefully) updates.
        /// </summary>
        /// <remarks>
        /// 1. Start a snapshot session.
        /// 2. Read the current data state from the executive.
        /// 3. Populate the datalist control with the initial data.
        /// 4. Watch for new data to come in, updating the controls as it
        ///    arrives.
        /// 5. Send the current data to the reporter.
        /// </remarks>
        public override void FirstDisplay()
        {
            base.FirstDisplay();

            ReporterNode instrumentsnode = ReporterNode.AddElement("Instruments");

            ExecutiveProvider.StartSnapshot(this, Properties.MonitorData.Instruments.Values);

            // Report nodes for every instrument are built before the DataUpdated handler is
            // attached below, so the handler finds each id already in instrumentsValue; a missing
            // id would make its dictionary lookup throw KeyNotFoundException.
            foreach (string instrumentKey in Properties.MonitorData.Instruments.Keys)
            {
                DataItem dataItem = DataProvider.GetData(Properties.MonitorData.Instruments[instrumentKey].Instrument);
                AddToReporter(instrumentsnode, dataItem);
            }

            Logic.DataUpdated += Logic_DataUpdated;

            Logic.ReadInstrumentDescriptors();
        }

        public override void PopulateUI()
        {

            foreach (string instrumentKey in Properties.MonitorData.Instruments.Keys)
            {
                InstrumentData instrumentData = Properties.MonitorData[instrumentKey];
                // The Value, MaxValue and MinValue cells start as the not-known text until
                // UpdateList fills them in; the sub-item order must match the column order set in
                // InitializeComponent.
                ListViewItem listItem = new ListViewItem(FormatInstrumentName(instrumentData.Instrument.Name));
                listItem.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
                listItem.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
                listItem.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);

                listItem.SubItems.Add(instrumentData.Unit);
                // The row's Name is the instrument key, which UpdateList passes to IndexOfKey to
                // find this row again.
                listItem.Name = instrumentKey;
                instrumentList.Items.Add(listItem);
            }
        }

        void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            UpdateDictionaryData data = e.Argument as UpdateDictionaryData;
            string value = data.Value.ToString();
            string maxValue = "";
            string minValue = "";
            // The max and min limits come from the configured properties for this key, not from
            // the update, and are formatted with the invariant culture.
            maxValue = Properties.MonitorData.Instruments[data.Key].MaxValue.ToString(CultureInfo.InvariantCulture);
            minValue = Properties.MonitorData.Instruments[data.Key].MinValue.ToString(CultureInfo.InvariantCulture);
            UpdateList(instrumentList, data.Key, value, maxValue, minValue);
            AddInstrumentValueToReporter(data.Key, data.Value.ToString(), data.Unit, maxValue, minValue);
        }

        //////////////////////////////////////////////////////////////////////////////
        // Support Methods.
        //////////////////////////////////////////////////////////////////////////////

        private static void UpdateList(ListView list, string key, string value, string maxValue, string minValue)
        {
            // IndexOfKey returns -1 when no row has this name, and indexing with -1 then throws
            // ArgumentOutOfRangeException; sub-items 1 to 3 are the Value, MaxValue and MinValue
            // columns.
            int index = list.Items.IndexOfKey(key);
            ListViewItem item = list.Items[index];

            item.SubItems[1].Text = value;
            item.SubItems[2].Text = maxValue;
            item.SubItems[3].Text = minValue;
        }

        private void AddToReporter(ReporterNode instrumentsnode, DataItem dataItem)
        {
            ReporterNode instrumentnode = Reporter.CreateElementForInstrument("Instrument", instrumentsnode, dataItem);

            string instrumentId = null;
            // The id is the key of the first configured instrument whose name equals the data
            // item's qualifier name. If none matches, the id stays null and the Add below throws
            // ArgumentNullException; a repeated id throws ArgumentException.
            foreach (KeyValuePair<string, InstrumentData> kvp in Properties.MonitorData.Instruments)
            {
                if (kvp.Value.Instrument.Name == dataItem.Qualifier.Name)
                {
                    instrumentId = kvp.Key;
                    break;
                }
            }
            instrumentnode.AddAttribute("id", instrumentId);

            List<ReporterNode> valueNodes = new List<ReporterNode>
            {
                instrumentnode.AddElement("Value"),
                instrumentnode.AddElement("MinValue"),
                instrumentnode.AddElement("MaxValue")
            };

            instrumentsValue.Add(instrumentId, valueNodes);
        }

        //Old instrument name -> sensor name (user friendly name)
        private static string FormatInstrumentName(string instrumentName)
        {
            // Underscores become spaces, the text up to and including the first space is dropped,
            // and a colon goes before the next space. For example, AB_Oil_Temp becomes AB Oil
            // Temp, then Oil Temp, then Oil: Temp. A name with no space after the first step is
            // returned as it stands, and if the name has no space at all, IndexOf gives -1 and
            // Remove drops nothing.
            instrumentName = instrumentName.Replace('_', ' ');
            instrumentName = instrumentName.Remove(0, instrumentName.IndexOf(' ') + 1);
            int indexOfSpace = instrumentName.IndexOf(' ');
            if (indexOfSpace < 0)
            {
                return instrumentName;
            }
            instrumentName = string.Format(CultureInfo.CurrentCulture, "{0}:{1}",
                instrumentName.Substring(0, indexOfSpace), instrumentName.Substring(indexOfSpace));

            return instrumentName;
        }
        
        private void AddInstrumentValueToReporter(string key, string value, string unit, string maxValue, string minValue)
        {
            // Each call appends one value-plus-unit text to the instrument's Value, MinValue and
            // MaxValue nodes; the key must already be in InstrumentsValue.
            InstrumentsValue[key][0].AddValue(value + " " + unit);
            InstrumentsValue[key][1].AddValue(minValue + " " + unit);
            InstrumentsValue[key][2].AddValue(maxValue + " " + unit);
        }

        public void UnsubscribeEventHandler()
        {
            Logic.UnsubscribeEventHandlers();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are released only when disposing, but the snapshot started in
            // FirstDisplay is stopped below on both paths.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            // Stop the snapshot here just in case
            ExecutiveProvider.StopSnapshot();

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.panel1 = new System.Windows.Forms.Panel();
            this.instrumentList = new System.Windows.Forms.ListView();
            this.InstrumentName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.Value = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.MaxValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.MinValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.Unit = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.panel2 = new System.Windows.Forms.Panel();
            this.statusLabel = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.instrumentList);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // instrumentList
            // 
            this.instrumentList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.InstrumentName,
            this.Value,
            this.MaxValue,
            this.MinValue,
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
            // MaxValue
            // 
            resources.ApplyResources(this.MaxValue, "MaxValue");
            // 
            // MinValue
            // 
            resources.ApplyResources(this.MinValue, "MinValue");
            // 
            // Unit
            // 
            resources.ApplyResources(this.Unit, "Unit");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.statusLabel);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // statusLabel
            // 
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "UIClass";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// These are the designer-created controls; the instrumentList columns run InstrumentName,
        /// Value, MaxValue, MinValue, Unit, matching the sub-item indexes used in PopulateUI and
        /// UpdateList.
        /// </summary>
        private IContainer components;
        private Panel panel1;
        private ListView instrumentList;
        private ColumnHeader InstrumentName;
        private ColumnHeader Value;
        private ColumnHeader Unit;
        private Panel panel2;
        private Label statusLabel;
        private ColumnHeader MaxValue;
        private ColumnHeader MinValue;
    }
}
