using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Resources = EvroRia.Adr.Properties.Resources;

namespace EvroRia.Adr.ExpressionConditionLive
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }

    /// <summary>
    /// A wait step's expression condition: says what it waits for and shows the live values of its
    /// operands until the condition lets the step go on.
    /// </summary>
    internal class UIClass : Base
    {
        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private Panel panel2;
        private Label text;
        private ListView instrumentList;
        private ColumnHeader InstrumentName;
        private ColumnHeader Value;
        private ColumnHeader Unit;

        private Dictionary<string, ReporterNode> instrumentsValue = new Dictionary<string, ReporterNode>();

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();

            text.BackColor = Colors.ControlBackground;
            instrumentList.Visible = !this.Properties.IsHidden;
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();

            text.Text = ConditionText();
            this.ReporterNode.AddElement("ConditionText", text.Text);
            var node = this.ReporterNode.AddElement("Instruments");
            foreach (Comparison comparison in this.Properties.Comparisons)
            {
                AddToReporter(node, comparison.InstrumentData1);
                if (comparison.InstrumentData2 != null)
                {
                    AddToReporter(node, comparison.InstrumentData2);
                }
            }

            Logic.DataUpdated += Logic_DataUpdated;
            Logic.ReadInstrumentData();
        }

        public override void PopulateUI()
        {
            foreach (Comparison comparison in this.Properties.Comparisons)
            {
                AddToList(comparison.InstrumentOrParameter1, comparison.InstrumentData1);
                if (comparison.InstrumentData2 != null)
                {
                    AddToList(comparison.InstrumentOrParameter2, comparison.InstrumentData2);
                }
            }
        }

        public override void OnEnd()
        {
            this.ReporterNode.AddResultElement(this.Result);

            Logic.DataUpdated -= Logic_DataUpdated;

            base.OnEnd();
        }

        /// <summary>
        /// What the step waits for, then each comparison: "wait until all are true", "the value of
        /// Engine Speed &gt; 1000", ", and the value of ...".
        /// </summary>
        private string ConditionText()
        {
            bool all = this.Properties.Type == OperationType.And;
            StringBuilder builder = new StringBuilder(this.Properties.WaitType == WaitProperties.WaitType.Until
                ? (all ? Resources.ExpressionConditionLive_WaitUntilAllAreTrue : Resources.ExpressionConditionLive_WaitUntilAnyAreTrue)
                : (all ? Resources.ExpressionConditionLive_WaitWhileAllAreTrue : Resources.ExpressionConditionLive_WaitWhileAnyAreTrue));
            builder.AppendLine();

            for (int i = 0; i < this.Properties.Comparisons.Count; i++)
            {
                string comparison = ComparisonText(this.Properties.Comparisons[i]);
                builder.Append(i == 0 ? comparison : string.Format(CultureInfo.CurrentCulture, Resources.ExpressionConditionLive_ConditionSeparator, comparison));
            }
            return builder.ToString();
        }

        private static string ComparisonText(Comparison comparison)
        {
            string name1 = DisplayName(comparison.InstrumentData1, comparison.InstrumentOrParameter1);
            if (comparison.InstrumentOrParameter2 == null)
            {
                string format = comparison.Operator == "=" ? Resources.ExpressionConditionLive_Format_IsEqual
                    : comparison.Operator == "!=" ? Resources.ExpressionConditionLive_Format_IsNotEqual
                    : null;
                return format != null
                    ? string.Format(CultureInfo.CurrentCulture, format, name1, comparison.ConstantValue)
                    : string.Format(CultureInfo.CurrentCulture, Resources.ExpressionConditionLive_Format_Data1OperatorConstant, name1, comparison.Operator, comparison.ConstantValue);
            }

            string name2 = DisplayName(comparison.InstrumentData2, comparison.InstrumentOrParameter2);
            return string.IsNullOrEmpty(comparison.ConstantValue)
                ? string.Format(CultureInfo.CurrentCulture, Resources.ExpressionConditionLive_Format_Data1OperatorData2, name1, comparison.Operator, name2)
                : string.Format(CultureInfo.CurrentCulture, Resources.ExpressionConditionLive_Format_Data1OperatorData2PlusConstant, name1, comparison.Operator, name2, comparison.ConstantValue);
        }

        private static string DisplayName(InstrumentData instrumentData, string qualifier)
        {
            return instrumentData == null ? qualifier : instrumentData.InstrumentName ?? instrumentData.Instrument.Name;
        }

        private void AddToList(string key, InstrumentData instrumentData)
        {
            if (instrumentList.Items.ContainsKey(key))
            {
                return;
            }

            var item = new ListViewItem(DisplayName(instrumentData, key));
            item.SubItems.Add(Resources.TextValueNotKnown);
            item.SubItems.Add(instrumentData.Unit);
            item.Name = key;
            instrumentList.Items.Add(item);
        }

        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            UpdateDictionaryData data = e.Argument as UpdateDictionaryData;
            int itemIndex = instrumentList.Items.IndexOfKey(data.Key);
            if (itemIndex >= 0)
            {
                instrumentList.Items[itemIndex].SubItems[1].Text = data.Value.ToString();
            }
            ReporterNode valueNode;
            if (instrumentsValue.TryGetValue(data.Key, out valueNode))
            {
                valueNode.AddValue(data.Value + " " + data.Unit);
            }
        }

        private void AddToReporter(ReporterNode instrumentsNode, InstrumentData instrumentData)
        {
            string key = instrumentData.Instrument.Name;
            if (!instrumentsValue.ContainsKey(key))
            {
                var instrumentNode = Reporter.CreateElementForInstrument("Instrument", instrumentsNode, this.DataProvider.GetData(instrumentData.Instrument));
                instrumentsValue.Add(key, instrumentNode.AddElement("Value"));
            }
        }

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
            this.panel1 = new Panel();
            this.text = new Label();
            this.panel2 = new Panel();
            this.instrumentList = new ListView();
            this.InstrumentName = new ColumnHeader();
            this.Value = new ColumnHeader();
            this.Unit = new ColumnHeader();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.text);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Height = 80;
            this.panel1.Name = "panel1";
            // 
            // text
            // 
            this.text.Dock = DockStyle.Fill;
            this.text.Name = "text";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.instrumentList);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Name = "panel2";
            // 
            // instrumentList
            // 
            this.instrumentList.Columns.AddRange(new ColumnHeader[] { this.InstrumentName, this.Value, this.Unit });
            this.instrumentList.Dock = DockStyle.Fill;
            this.instrumentList.GridLines = true;
            this.instrumentList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.instrumentList.Name = "instrumentList";
            this.instrumentList.UseCompatibleStateImageBehavior = false;
            this.instrumentList.View = View.Details;
            this.InstrumentName.Text = "Instrument";
            this.InstrumentName.Width = 200;
            this.Value.Text = "Value";
            this.Value.Width = 100;
            this.Unit.Text = "Unit";
            this.Unit.Width = 80;
            // 
            // UIClass
            // 
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "UIClass";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
