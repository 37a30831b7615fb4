/*
 * Shows a live list of instruments and their current values while waiting for them to fall within
 * tolerance, and mirrors each update into the report. The constructor sets a plain wait message.
 * FirstDisplay subscribes to Logic.DataUpdated, rewrites the message with the tolerance, and
 * creates one report Value node per instrument. PopulateUI adds one list row per instrument, named
 * by its data key. Each update rewrites that row's value column and appends to the matching report
 * node, and OnEnd writes the result and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EvroRia.Common;
using System.Xml;
using EvroRia.Adr.WithinConditionLive;
using System.Globalization;

namespace EvroRia.Adr.WithinConditionLive
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }
    internal partial class UIClass : WithinConditionLive.Base
    {
        private Dictionary<string, ReporterNode> InstrumentsValue
        {
            get { return instrumentsValue; }
        }
        /// <summary>
        /// Maps each instrument's qualifier name to its report Value node. It is filled in
        /// FirstDisplay and appended to on every update; a repeated qualifier name throws
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, ReporterNode> instrumentsValue = new Dictionary<string, ReporterNode>();
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
		{
            InitializeComponent();

            // Uses a colour that contrasts with the system control text colour.
            text.BackColor = Colors.ControlBackground;
            text.Text = string.Format(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.FormatWithinConditionLivePleaseWaitDefaultText, this.Properties.WaitType);
		}
        public override void FirstDisplay()
        {
            base.FirstDisplay();

            // Subscribed here and removed in OnEnd, so updates reach the list only while the
            // statement is shown.
            Logic.DataUpdated += new EventHandler<UpdateEventArgs>(Logic_DataUpdated);

            text.Text = string.Format(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.FormatWithinConditionLivePleaseWaitValuesAreWithinGivenTolerance, this.Properties.WaitType.ToString()
                , this.Properties.Tolerance.Value, this.Properties.Tolerance.Unit, this.Properties.WaitType.ToString());

            var node = this.ReporterNode.AddElement("Instruments");
            foreach (string key in this.Properties.LocalTroubleshootingData.Instruments.Keys)
            {
                var dataItem = this.DataProvider.GetData(this.Properties.LocalTroubleshootingData.Instruments[key].Instrument);
                AddToReporter(node, dataItem);
            }
            // The tolerance is recorded once, as "value unit".
            this.ReporterNode.AddElement("Tolerance", this.Properties.Tolerance.Value.ToString() + " " + this.Properties.Tolerance.Unit.ToString());
        }
        public override void PopulateUI()
        {
            foreach (string key in this.Properties.LocalTroubleshootingData.Instruments.Keys)
            {
                var instrumentData = this.Properties.LocalTroubleshootingData[key];
                string instrumentName = instrumentData.InstrumentName ?? instrumentData.Instrument.Name;
                var item = new ListViewItem(instrumentName);
                // Rows without a valid current value show the not-known text. The third column
                // always holds the unit.
                if (instrumentData.CurrentValueValid == true)
                {
                    item.SubItems.Add(instrumentData.DisplayValue.ToString());
                }
                else
                {
                    item.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
                }
                item.SubItems.Add(instrumentData.Unit);
                // Naming the row by its key lets Logic_DataUpdated find it with IndexOfKey.
                item.Name = key;
                instrumentList.Items.Add(item);
            }
        }

        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            // The update's Key must name a list row, or IndexOfKey returns -1 and the indexer
            // throws. The same key must also match a qualifier name stored by AddToReporter.
            UpdateDictionaryData data = e.Argument as UpdateDictionaryData;
            int itemindex = instrumentList.Items.IndexOfKey(data.Key);
            ListViewItem item = instrumentList.Items[itemindex];
            // SubItems[1] is the Value column; index 0 is the instrument name.
            item.SubItems[1].Text = data.Value.ToString();
            AddInstrumentValueToReporter(data.Key, data.Value.ToString(), data.Unit);
        }

        #region Reporter

        private void AddToReporter(ReporterNode instrumentsnode, DataItem dataItem)
        {
            var instrumentNode = Reporter.CreateElementForInstrument("Instrument", instrumentsnode, dataItem);
            var valueNode = instrumentNode.AddElement("Value");
            // Keyed by qualifier name, which later updates must use as their key.
            instrumentsValue.Add(dataItem.Qualifier.Name, valueNode);
        }

        private void AddInstrumentValueToReporter(string key, string value, string unit)
        {
            // Each update appends another "value unit" entry, e.g. "12.5 V", so the report keeps
            // the history of values.
            InstrumentsValue[key].AddValue(value + " " + unit);
        }

        #endregion
        public override void OnEnd()
        {
            // The result is written before unsubscribing and before base.OnEnd runs.
            this.ReporterNode.AddResultElement(this.Result);

            Logic.DataUpdated -= Logic_DataUpdated;

            base.OnEnd();
        }
    }
}
