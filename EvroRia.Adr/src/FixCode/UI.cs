/*
 * Lets the user choose one active fault code to work on. FirstDisplay lists the codes from the
 * current troubleshooting data, and each item carries its Code object in Tag. Selecting an item
 * sets SelectedCode, records the code in the reporter and calls Logic.SetNext; clearing the
 * selection disables Next.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Interfaces;

namespace EvroRia.Adr.FixCode
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }

    internal partial class UIClass : Base
    {
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();

            foreach (Code code in this.Executive.CurrentTroubleshootingData.Codes.Keys)
            {
                ListViewItem item = new ListViewItem(code.FaultCode);
                // The selection handler reads the Code back from Tag instead of looking it up by
                // text.
                item.Tag = code;
                item.SubItems.Add(code.Spn);
                item.SubItems.Add(code.Fmi);
                this.faultList.Items.Add(item);
            }
        }

        public override bool IsTrivial
        {
            get { return false; }
        }

        private void faultList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when a selection is cleared, which is why the empty
            // case disables Next. Because MultiSelect is false, index 0 is the only selected item.
            if (this.faultList.SelectedIndices.Count > 0)
            {
                Logic.SetNext();
                ListViewItem item = this.faultList.SelectedItems[0];
                Code code = (Code)item.Tag;
                this.Executive.CurrentTroubleshootingData.SelectedCode = code;
                // Runs on every selection change that leaves an item selected.
                Reporter.ReporterAddCodes(this.ReporterNode, code);
                return;
            }
            TControls.SetNext(false);
        }
    }
}
