using System;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Design;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>Fault conditions and gradients edited in their editors and judged against the simulated vehicle.</summary>
    public class ConditionTests : IDisposable
    {
        public void Dispose()
        {
            // Connections are global, so each test ends with them closed.
            TestForms.CloseConnections();
        }

        [Fact]
        public void AFaultConditionEditedInItsControlMatchesWhileTheEngineReportsTheFault()
        {
            FaultCondition condition;
            using (Form host = new Form())
            using (FaultConditionEditorControl editor = new FaultConditionEditorControl())
            {
                host.Controls.Add(editor);
                editor.Start(null, new FaultCondition());
                host.Show();
                ((RadioButton)editor.Controls.Find("radioAnySelected", true)[0]).Checked = true;
                CheckedListBox faults = (CheckedListBox)editor.Controls.Find("checkedListBoxAny", true)[0];
                // An item is found by "qualifier plus space", so a longer qualifier with the same
                // beginning does not match. If the fault is missing from the list, FindIndex gives
                // -1 and SetItemChecked throws.
                faults.SetItemChecked(faults.Items.Cast<object>().Select(item => item.ToString()).ToList().FindIndex(text => text.StartsWith("MCM21T.P0118-00 ")), true);
                // The value is taken before End, since the editor is started again below for
                // another condition.
                condition = (FaultCondition)editor.Value;

                // Started again for a new condition, the editor shows none of the last one's ticks.
                editor.End();
                editor.Start(null, new FaultCondition());
                ((RadioButton)editor.Controls.Find("radioAnySelected", true)[0]).Checked = true;
                // This is the list found before End. The editor keeps that control, so Start
                // itself must clear the last condition's ticks.
                Assert.Empty(faults.CheckedIndices);
                faults.SetItemChecked(faults.Items.Cast<object>().Select(item => item.ToString()).ToList().FindIndex(text => text.StartsWith("MCM21T.P0401-00 ")), true);
                Assert.Equal(new[] { new Qualifier("MCM21T", "P0401-00") }, ((FaultCondition)editor.Value).Faults);
            }

            Assert.Equal(FaultConditionType.WhenAnySpecifiedFaultsArePresent, condition.Type);
            Assert.Equal(new[] { new Qualifier("MCM21T", "P0118-00") }, condition.Faults);
            // No channels are connected yet, so nothing reports P0118-00.
            Assert.False(condition.Match(SapiManager.GlobalInstance.ActiveChannels));

            SapiManager.GlobalInstance.RefreshAutoConnect();
            Assert.True(condition.Match(SapiManager.GlobalInstance.ActiveChannels));
            // Same type, but a fault the engine does not report: the match depends on the listed
            // faults, not the type alone.
            Assert.False(new FaultCondition(condition.Type, new[] { new Qualifier("MCM21T", "P0401-00") }).Match(SapiManager.GlobalInstance.ActiveChannels));
        }

        [Fact]
        public void AGradientEditedInItsFormKeepsItsTextAndGivesTheStateOfAValue()
        {
            Gradient gradient = Gradient.FromString("(Fault),(600,Ok),(1800.5,Warning),rpm");
            Assert.Equal("(Fault),(600,Ok),(1800.5,Warning),rpm", gradient.ToString());

            Gradient edited;
            using (GradientEditorForm form = new GradientEditorForm(gradient, true))
            {
                form.Show();
                TestForms.Find<ToolStrip>(form).Items["toolStripButtonAdd"].PerformClick();
                edited = form.Gradient;
            }

            // Add appends a Default cell one above the highest boundary: 1800.5 + 1 = 1801.5.
            Assert.Equal("(Fault),(600,Ok),(1800.5,Warning),(1801.5,Default),rpm", edited.ToString());
            // The text form parses back to an equal gradient.
            Assert.Equal(edited, Gradient.FromString(edited.ToString()));
            // The form's added cell did not reach the gradient it was given, which still has three
            // cells.
            Assert.Equal(3, gradient.Cells.Count);
            // 1800 is below 1800.5, so it falls in the Ok cell at index 1. Index 0 is the
            // open-ended Fault cell.
            Assert.Equal(1, edited.GetCellIndexContainingValue(1800));
            // Below the first boundary, 600, the leading Fault cell applies.
            Assert.Equal(ValueState.Fault, edited.GetState(599.9, false));
            // Anything above 1801.5 lands in the added Default cell.
            Assert.Equal(ValueState.Default, edited.GetState(5000, false));
        }

        [Fact]
        public void AGradientConvertedToAnotherUnitKeepsItsBoundariesInOrderAndItsTexts()
        {
            Gradient gradient = Gradient.FromString("(Default),(0,Ok,Cold),(10,Warning,Warm),(20,Fault,Hot),degC");
            Gradient converted = Gradient.CreateConversion(gradient, "degF");
            // F = C × 9/5 + 32, so 0, 10 and 20 degC become 32, 50 and 68. The values are rounded
            // to 6 places because the conversion is floating point.
            Assert.Equal(new[] { 32.0, 50.0, 68.0 }, converted.Cells.Skip(1).Select(c => Math.Round(c.LowerBoundary, 6)));
            Assert.Equal(new[] { "Cold", "Warm", "Hot" }, converted.Cells.Skip(1).Select(c => c.DisplayText));

            // An instrument in degC shown in the English units: converting a boundary pushes the next one up, which is
            // then converted from its own value, not from the pushed one.
            UnitsSystemSelection before = Converter.GlobalInstance.SelectedUnitSystem;
            // The selected unit system is global and is restored in finally.
            Converter.GlobalInstance.SelectedUnitSystem = UnitsSystemSelection.Standard;
            try
            {
                using (DataItem coolant = DataItem.CreateOffline(new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS014_Coolant_Temperature")))
                {
                    // Converting for a data item takes the units that item shows under the
                    // selected system, here degF.
                    Gradient shown = Gradient.CreateConversion(gradient, coolant);
                    Assert.Equal("degF", shown.Units);
                    Assert.Equal(new[] { 32.0, 50.0, 68.0 }, shown.Cells.Skip(1).Select(c => Math.Round(c.LowerBoundary, 6)));
                }
            }
            finally
            {
                Converter.GlobalInstance.SelectedUnitSystem = before;
            }
        }

        [Fact]
        public void AConditionMonitorsAnInstrumentAgainstItsGradient()
        {
            Qualifier engineSpeed = new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS010_Engine_Speed");
            using (DataItemCondition condition = new DataItemCondition(engineSpeed, Gradient.FromString("(Fault),(600,Ok),(1800.5,Warning),rpm")))
            {
                // Channels are connected before monitoring starts so the condition can find its
                // data item.
                SapiManager.GlobalInstance.RefreshAutoConnect();
                condition.Monitoring = true;
                Assert.Equal("Engine Speed", condition.DataItem.Name);
                Instrument instrument = condition.DataItem.Channel.Instruments["DT_AS010_Engine_Speed"];
                instrument.Marked = true;
                // The instrument is sampled only while marked. The pump waits until a value inside
                // 600 to 1800.5 has arrived.
                Assert.True(TestForms.Pump(() => condition.ValueState == ValueState.Ok));
                instrument.Marked = false;

                // Once the engine is gone there is no data item, and that counts as a fault.
                TestForms.CloseConnections();
                Assert.Null(condition.DataItem);
                Assert.Equal(ValueState.Fault, condition.ValueState);
                condition.Monitoring = false;
            }
        }
    }
}
