/*
 * Shows and records a set of parameters. PopulateUI lists one row per instrument with value and
 * unit marked unknown, and DisplayAfterCreate starts LogicClass reading. The first DataUpdated
 * from the logic fills each row and writes a Parameters element with one Parameter per instrument
 * to the report. It then unsubscribes, so recording happens once.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Common;
using EvroRia.Adr.RecordParametersStep;

namespace EvroRia.Adr.RecordParametersStep
{
    /// <summary>
    /// Binds the generic statement UI to this step's PropertiesClass and LogicClass, so UIClass
    /// works with typed Properties and Logic.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }

    #region User Interface
    internal partial class UIClass : Base
    {
        public UIClass(StatementContainer container, XmlNode node) : base(container, node) 
        {
            InitializeComponent();
            parameterLabel.BackColor = Colors.ControlBackground;
            parameterList.BackColor = Colors.ControlBackground;
            parameterLabel.Text = EvroRia.Adr.Properties.Resources.MessageRecordParametersStepRecordingFollowingParameters;
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            Logic.DataUpdated += new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
        }

        public override void PopulateUI()
        {
            foreach (string key in Properties.ParameterData.Instruments.Keys)
            {
                InstrumentData instrumentData = Properties.ParameterData[key];

                ListViewItem lvi = new ListViewItem(instrumentData.Instrument.Name);
                lvi.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
                lvi.SubItems.Add(EvroRia.Adr.Properties.Resources.TextValueNotKnown);
                // The row name holds the instrument key, which Logic_DataUpdated uses to find the
                // instrument again.
                lvi.Name = key;
                parameterList.Items.Add(lvi);
            }
        }

        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            parameterLabel.Text = EvroRia.Adr.Properties.Resources.MessageRecordParametersStepRecordedFollowingParameters;
            ReporterNode parameterNode = ReporterNode.AddElement("Parameters");
            for (int i = 0; i < parameterList.Items.Count; i++)
            {
                ListViewItem lvi = parameterList.Items[i];
                string key = lvi.Name;
                InstrumentData instrumentData = Properties.ParameterData.Instruments[key];
                // SubItems[0] is the row's own first column, so indexes 0, 1 and 2 map to the
                // name, value and unit columns.
                lvi.SubItems[0].Text = instrumentData.InstrumentName;
                lvi.SubItems[1].Text = instrumentData.Value.ToString();
                lvi.SubItems[2].Text = instrumentData.Unit;

                Qualifier instrumentQualifier = Properties.ParameterData.Instruments[key].Instrument;
                ReporterNode parameterElementNode = Reporter.CreateElementForQualifier("Parameter", parameterNode, instrumentQualifier.Name, Properties.ParameterData.Instruments[key].InstrumentName, instrumentQualifier.Ecu);
                ReporterNode valueNode = parameterElementNode.AddElement("Value");
                // Value and unit are joined by one space; for example, a value of 12.5 with unit V
                // becomes 12.5 V.
                string value = instrumentData.Value.ToString() + " " + instrumentData.Unit;
                valueNode.AddValue(value);
            }
            Logic.DataUpdated -= new EventHandler<UpdateEventArgs>(Logic_DataUpdated);
        }

        public override void DisplayAfterCreate()
        {
            base.DisplayAfterCreate();
            // In StatementContainer, FirstDisplay runs before DisplayAfterCreate, so the
            // DataUpdated handler is in place before reading starts.
            Logic.StartReading();
        }
    }
    #endregion
}
