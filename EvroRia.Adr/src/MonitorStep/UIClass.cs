/*
 * Runs a monitoring step that lists the monitored instruments with live values, shows engine speed
 * on a dial and plots the instruments on a scratchpad. PopulateUI builds the list rows and
 * scratchpad entries from Properties.MonitorData and sizes the display-text row. FirstDisplay then
 * creates an Instruments report element with one Value node per instrument, subscribes to three
 * logic events and passes this control to the logic's ReadInstrumentDescriptors. DataUpdated
 * refreshes one list row and TimeDataUpdated updates the waiting-time text. ReadingStopped
 * unsubscribes, greys the list, copies final values into the executive's troubleshooting data and
 * the report, and freezes the dial and scratchpad.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using System.Drawing;
using System.Globalization;

namespace EvroRia.Adr.MonitorStep
{
    partial class UIClass : Base
    {
        /// <summary>
        /// Height of the display-text row, saved when the row is collapsed so that a later
        /// PopulateUI with text can restore it. It stays zero until then.
        /// </summary>
        private float rowHeight;

        /// <summary>
        /// One report Value node per MonitorData key, created in AddToReporter and written in
        /// UpdateTroubleshootingData.
        /// </summary>
        private Dictionary<string, ReporterNode> instrumentsValue = new Dictionary<string, ReporterNode>();
        Dictionary<string, ReporterNode> InstrumentsValue
        {
            get
            {
                return instrumentsValue;
            }
        }

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
            this.instrumentList.BackColor = Colors.ControlBackground;
            monitorLabel.BackColor = Colors.ControlBackground;
        }

        /// <summary>
        /// Add the instruments that are being measured to the scratchPad
        /// </summary>
        public override void PopulateUI()
        {
            if (!Executive.DesignerMode)
            {
                // Outside designer mode the dial is bound to the engine speed qualifier for the
                // active channels. In designer mode it keeps the placeholder qualifier set by
                // InitializeComponent.
                this.dialSpeed.Instrument = Settings.GetEngineSpeedQualifier(Connections.ActiveChannels);
            }

            // The label is only made visible here, and its text is set later by
            // Logic_TimeDataUpdated.
            if (Properties.WaitFor > 0)
            {
                //Add Waiting time message.
                this.waitingTime.Visible = true;
            }

            // Non-empty text shows the row and restores the saved height if one was stored. Empty
            // text saves the current height and sets it to 0, so the row takes no space.
            if (Properties.DisplayText.Length > 0)
            {
                displayText.Text = Properties.DisplayText;
                displayText.Visible = true;
                if (rowHeight > 0)
                {
                    tableLayoutPanel.RowStyles[tableLayoutPanel.GetRow(displayText)].Height = rowHeight;
                }
            }
            else
            {
                rowHeight = tableLayoutPanel.RowStyles[tableLayoutPanel.GetRow(displayText)].Height;
                //To display relevant instrument values, collapse the display text.
                displayText.Visible = false;
                tableLayoutPanel.RowStyles[tableLayoutPanel.GetRow(displayText)].Height = 0;
            }

            // Each key becomes a list row whose Name is the key, so Logic_DataUpdated can find it
            // with IndexOfKey. The value column shows the not-known text until then, and the
            // instrument's qualifier is also added to the scratchpad.
            foreach (string key in Properties.MonitorData.Instruments.Keys)
            {
                //Populate list
                InstrumentData instrumentData = Properties.MonitorData[key];

                ListViewItem item = new ListViewItem(instrumentData.InstrumentName);
                item.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
                item.SubItems.Add(instrumentData.Unit);
                item.Name = key;

                this.instrumentList.Items.Add(item);

                Qualifier qualifier = Properties.MonitorData.Instruments[key].Instrument;
                scratchPad.Instruments.Add(qualifier);
            }
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();

            // The report nodes are built before the handlers are attached, because ReadingStopped
            // writes into them through InstrumentsValue.
            ReporterNode instrumentsnode = this.ReporterNode.AddElement("Instruments");

            foreach (string key in Properties.MonitorData.Instruments.Keys)
            {
                Qualifier instrument = Properties.MonitorData.Instruments[key].Instrument;
                DataItem dataInstrument = this.DataProvider.GetData(instrument);
                AddToReporter(instrumentsnode, dataInstrument);
            }

            Logic.DataUpdated += new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            Logic.ReadingStopped += new EventHandler(Logic_ReadingStopped);
            Logic.TimeDataUpdated += new EventHandler<UpdateEventArgs>(Logic_TimeDataUpdated);
            Logic.ReadInstrumentDescriptors(this);
        }

        private void Logic_TimeDataUpdated(object sender, UpdateEventArgs e)
        {
            // Re-enters this handler on the UI thread before any control is touched.
            if (InvokeRequired)
            {
                Invoke(new EventHandler<UpdateEventArgs>(Logic_TimeDataUpdated), new object[] { sender, e });
                return;
            }

            // The format receives the instrument names joined with ", " and the argument's text.
            // For example, instruments named A and B with argument 12 give "A, B" and "12".
            waitingTime.Text = String.Format(CultureInfo.CurrentCulture, EvroRia.Adr.Properties.Resources.MonitorStatment_WaitTime_Message,
                String.Join(", ", System.Linq.Enumerable.Select(Properties.MonitorData.Instruments.Values, instrument => instrument.InstrumentName)), e.Argument.ToString());

            // The label hides only when the argument's text is exactly "0". A text such as "0.0"
            // does not match.
            if (String.Equals(e.Argument.ToString(), "0"))
            {
                waitingTime.Visible = false;
            }
        }

        private void Logic_ReadingStopped(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(Logic_ReadingStopped), new object[] { sender, e });
                return;
            }

            // All three handlers are detached before the values are frozen, so no later event
            // changes the list or the waiting-time label.
            Logic.DataUpdated -= new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
            Logic.ReadingStopped -= new EventHandler(Logic_ReadingStopped);
            Logic.TimeDataUpdated -= new EventHandler<UpdateEventArgs>(Logic_TimeDataUpdated);

            instrumentList.BackColor = SystemColors.ControlDarkDark;
            instrumentList.ForeColor = SystemColors.ActiveCaptionText;

            UpdateTroubleshootingData();

            this.dialSpeed.FreezeValue = true;
            scratchPad.FreezeValues = true;
        }

        /// <summary>
        /// Finds the row by the key used as the item name in PopulateUI, and an unknown key changes
        /// nothing. Unlike the other two handlers, it does not switch to the UI thread.
        /// </summary>
        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            MonitorUpdateData data = e.Argument as MonitorUpdateData;

            int index = instrumentList.Items.IndexOfKey(data.Key);
            if (index >= 0 && index < instrumentList.Items.Count)
            {
                ListViewItem item = instrumentList.Items[index];
                item.SubItems[1].Text = data.DataItem.ValueAsString(data.DataItem.Value); 
            }
        }

        /// <summary>
        /// Only instruments with a non-null Value are used. New keys are added to the executive's
        /// troubleshooting data and existing keys are overwritten. The display value and unit are
        /// also written to that key's report node, so a value of 850 with unit rpm becomes "850
        /// rpm".
        /// </summary>
        private void UpdateTroubleshootingData()
        {
            foreach (string key in Properties.MonitorData.Instruments.Keys)
            {
                InstrumentData instrumentData = Properties.MonitorData[key];
                if (instrumentData.Value != null)
                {
                    if (!Executive.CurrentTroubleshootingData.ContainsKey(key))
                    {
                        Executive.CurrentTroubleshootingData.Add(key, instrumentData);
                    }
                    else
                    {
                        Executive.CurrentTroubleshootingData[key] = instrumentData;
                    }
                    AddInstrumentValueToReporter(key, instrumentData.DisplayValue.ToString(), instrumentData.Unit);
                }
            }
        }

        private void AddToReporter(ReporterNode instrumentsnode, DataItem dataItem)
        {
            ReporterNode instrumentNode = Reporter.CreateElementForInstrument("Instrument", instrumentsnode, dataItem);

            string id = null;
            // Finds the MonitorData key whose qualifier name matches the data item's. The first
            // match wins, and id stays null if nothing matches.
            foreach (KeyValuePair<string, InstrumentData> pair in Properties.MonitorData.Instruments)
            {
                Qualifier qualifier = pair.Value.Instrument;

                if (qualifier.Name == dataItem.Qualifier.Name)
                {
                    id = pair.Key;
                    break;
                }
            }

            instrumentNode.AddAttribute("id", id);

            {
                ReporterNode valueNode = instrumentNode.AddElement("Value");
                // The node is stored by id so UpdateTroubleshootingData can find it.
                // Dictionary.Add throws if the id is null or already present.
                instrumentsValue.Add(id, valueNode);
                valueNode.AddValue(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException if no Value node was created for the key.
        /// </summary>
        private void AddInstrumentValueToReporter(string key, string value, string unit)
        {
            InstrumentsValue[key].AddValue(value + " " + unit);
        }
    }
}
