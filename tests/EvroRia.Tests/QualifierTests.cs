using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Common.Design;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>Qualifiers and service calls chosen in their editors from the simulated vehicle's description.</summary>
    public class QualifierTests
    {
        private sealed class Procedure
        {
            public ServiceCall StartCall { get; set; }
        }

        /// <summary>Shows the editor's form, selects the qualifier in its tree, lets act give the rest, and closes it with OK.</summary>
        private static DialogResult Choose(Form form, Qualifier qualifier, System.Action act)
        {
            form.Show();
            QualifierEditorControl tree = TestForms.Find<QualifierEditorControl>(form);
            tree.SelectItem(qualifier);
            Assert.True(TestForms.Pump(() => tree.SelectedItem == qualifier));
            act();
            form.DialogResult = DialogResult.OK;
            form.Close();
            return DialogResult.OK;
        }

        [Fact]
        public void AQualifierChosenInTheEditorBecomesTheConditionsQualifier()
        {
            Qualifier engineSpeed = new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS010_Engine_Speed");
            Qualifier hiddenInfo = new Qualifier(QualifierTypes.EcuInformation, "MCM21T", "CO_EngineState");
            Qualifier? hiddenSelected = null;
            using (DataItemCondition condition = new DataItemCondition())
            {
                EditorService editing = new EditorService(condition, "Qualifier", form => Choose(form, engineSpeed, () =>
                {
                    // An item the description marks invisible is not offered.
                    QualifierEditorControl tree = TestForms.Find<QualifierEditorControl>(form);
                    tree.SelectItem(hiddenInfo);
                    Application.DoEvents();
                    hiddenSelected = tree.SelectedItem;
                }));

                object chosen = new QualifierEditor().EditValue(editing, editing, condition.Qualifier);

                Assert.Equal(engineSpeed, chosen);
                Assert.Equal(engineSpeed, hiddenSelected);
            }
        }

        [Fact]
        public void TheEditorsTreeFillsWhenItOpens()
        {
            bool filled = false;
            using (DataItemCondition condition = new DataItemCondition())
            {
                EditorService editing = new EditorService(condition, "Qualifier", form =>
                {
                    form.Show();
                    TreeView tree = TestForms.Find<TreeView>(TestForms.Find<QualifierEditorControl>(form));
                    filled = TestForms.Pump(() => tree.Nodes.Count > 0);
                    form.Close();
                    return DialogResult.Cancel;
                });
                new QualifierEditor().EditValue(editing, editing, condition.Qualifier);
            }
            Assert.True(filled);
        }

        [Fact]
        public void AServiceCallChosenInItsEditorCarriesTheInputsGivenAndShowsThemAgain()
        {
            Procedure procedure = new Procedure();
            Qualifier setSpeed = new Qualifier(QualifierTypes.ServiceRoutine, "MCM21T", "RT_Set_Engine_Speed");
            EditorService editing = new EditorService(procedure, "StartCall", form => Choose(form, setSpeed, () =>
            {
                DataGridView inputs = TestForms.Find<DataGridView>(form);
                Assert.Equal(2, inputs.Rows.Count);
                inputs.Rows[0].Cells[1].Value = "1200";
                inputs.Rows[1].Cells[1].Value = "Hold";
            }));
            ServiceCallEditor editor = new ServiceCallEditor();

            procedure.StartCall = (ServiceCall)editor.EditValue(editing, editing, procedure.StartCall);
            Assert.Equal(new ServiceCall("MCM21T", "RT_Set_Engine_Speed", new[] { "Speed=1200", "Hold=1" }), procedure.StartCall);

            string[] shown = null;
            EditorService again = new EditorService(procedure, "StartCall", form => Choose(form, setSpeed, () =>
            {
                DataGridView inputs = TestForms.Find<DataGridView>(form);
                shown = new[] { (string)inputs.Rows[0].Cells[1].Value, (string)inputs.Rows[1].Cells[1].Value };
            }));
            Assert.Equal(procedure.StartCall, editor.EditValue(again, again, procedure.StartCall));
            Assert.Equal(new[] { "1200", "Hold" }, shown);
        }
    }
}
