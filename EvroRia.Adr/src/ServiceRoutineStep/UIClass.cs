/*
 * Shows the progress and results of a service routine step. PopulateUI gets the routine from
 * DataProvider, sets the title and the in-progress note, and builds one output row per output
 * value keyed by name, with a not-known placeholder in the Value column. FirstDisplay records the
 * routine name and ECU. NextEnabled records a Complete status with a time, switches the note to
 * the after-prompt, and fills Value cells by name from Logic.ServiceRoutine. That means rows built
 * by PopulateUI are matched again in NextEnabled through item.Name.
 */
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Adr.Properties;

namespace EvroRia.Adr.ServiceRoutineStep
{
    internal partial class UIClass : Base
    {
        /// <summary>
        /// Used for the name and the prebuilt rows; the results are read from Logic.ServiceRoutine
        /// instead.
        /// </summary>
        SapiLayer1.Service serviceRoutine;
        string status;

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
            this.listViewOutputs.BackColor = Colors.ControlBackground;
        }

        public override void PopulateUI()
        {
            // With an empty Ecu nothing is looked up, so no rows exist and the panels keep their
            // designer layout.
            if (string.IsNullOrEmpty(this.Properties.Item.Ecu))
            {
                return;
            }

            this.serviceRoutine = this.DataProvider.GetService(this.Properties.Item);
            this.statusDisplay.SetTitle(Resources.TitleServiceRoutineStep);

            // A configured PromptDuring replaces the default prompt, which is formatted with the
            // routine name.
            if (!string.IsNullOrEmpty(this.Properties.PromptDuring))
            {
                this.status = this.Properties.PromptDuring;
            }
            else
            {
                this.status = string.Format(CultureInfo.CurrentCulture,
                    Resources.FormatServiceRoutineStepDefaultInProgressPrompt,
                    this.serviceRoutine.Name);
            }
            this.statusDisplay.SetNotes(this.status);

            // Rows are built only when the routine has outputs and ShowOutputList is set;
            // otherwise the output panel is hidden and the status panel fills the control.
            if (this.serviceRoutine.OutputValues.Count > 0 && this.Properties.ShowOutputList)
            {
                foreach (SapiLayer1.ServiceOutputValue outputValue in this.serviceRoutine.OutputValues)
                {
                    ListViewItem item = new ListViewItem(outputValue.Name);
                    // The item's Name is the key used by Items[...] in NextEnabled; with duplicate
                    // output names, that lookup finds the first row.
                    item.Name = outputValue.Name;
                    item.SubItems.Add(Resources.TextValueNotKnown);
                    item.SubItems.Add(outputValue.Units.ToString());
                    this.listViewOutputs.Items.Add(item);
                }
                this.panelOutput.Visible = true;
                return;
            }

            this.panelOutput.Visible = false;
            this.panel1.Dock = DockStyle.Fill;
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            // Item.Name is written both as the element text and as the qualifier attribute.
            ReporterNode routineNode = this.ReporterNode.AddElement("RoutineName", this.Properties.Item.Name);
            routineNode.AddAttribute("qualifier", this.Properties.Item.Name);
            routineNode.AddAttribute("ecu", this.Properties.Item.Ecu);
        }

        protected override void NextEnabled()
        {
            // A new Status element is added each time NextEnabled runs.
            ReporterNode statusNode = this.ReporterNode.AddElement("Status", "Complete");
            statusNode.AddTimeAttribute("Time");

            if (!string.IsNullOrEmpty(this.Properties.PromptAfter))
            {
                this.status = this.Properties.PromptAfter;
            }
            else
            {
                this.status = string.Format(CultureInfo.CurrentCulture,
                    Resources.FormatServiceRoutineStep_ServiceCompleted,
                    Logic.ServiceRoutine.Name);
            }
            this.statusDisplay.SetNotes(this.status);

            if (Logic.ServiceRoutine.OutputValues.Count > 0 && this.Properties.ShowOutputList)
            {
                foreach (SapiLayer1.ServiceOutputValue outputValue in Logic.ServiceRoutine.OutputValues)
                {
                    // The key lookup returns null for an output with no prebuilt row, for example
                    // when PopulateUI returned early because Ecu was empty.
                    ListViewItem item = this.listViewOutputs.Items[outputValue.Name];
                    if (item != null)
                    {
                        // Sub-item 1 is the Value column; 0 is the name and 2 is the unit.
                        item.SubItems[1].Text = outputValue.Value.ToString();
                    }
                }
                this.panelOutput.Visible = true;
            }
            else
            {
                // Visible is not changed on this path, so the output panel keeps whatever state
                // PopulateUI left.
                this.panel1.Dock = DockStyle.Fill;
            }

            // The base call comes after the report and UI updates.
            base.NextEnabled();
        }
    }
}
