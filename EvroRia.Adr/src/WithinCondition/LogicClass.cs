using System;
using EvroRia.Common;
using System.Windows.Forms;

namespace EvroRia.Adr.WithinCondition
{
    // @doc
    /// <summary ALink="GetDataWithinCondition">
    ///    <para />
    ///    This statement reads a list of instruments and verifies that they are within supplied tolerances.
    ///    <p />
    /// </summary>
    /// <attrlist>
    ///    <Required>
    ///        <item>
    ///            <name>name</name>
    ///            <content>
    ///                A name to uniquely identify this statement or a group of statements to which it belongs.
    ///            </content>
    ///        </item>
    ///    </Required>
    /// </attrlist>
    /// <ExampleDefinition>
    ///    <p><font face="Courier New" size="-1">
    ///    &lt;WithinCondition name=&quot;CheckOilTemp&quot;&gt;<br />
    ///      &lt;TimeMs/&gt;<br />
    ///      &lt;Coolant_Temperature/&gt;<br />
    ///      &lt;Oil_Temperature/&gt;<br />
    ///      &lt;Tolerance unit="C"&gt;<br />
    ///        &lt;MaxValue&gt;30&lt;/MaxValue&gt;<br />
    ///        &lt;MinValue&gt;25&lt;/MinValue&gt;<br />
    ///      &lt;/Tolerance&gt;<br />
    ///      &lt;Fail next="Next"&gt;<br />
    ///          &lt;UserMessage id="Failed"/&gt;<br />
    ///      &lt;/Fail&gt;<br />
    ///      &lt;Pass next="Next" /&gt;<br />
    ///      &lt;Cancel next="Next" /&gt;<br />
    ///    &lt;/WithinCondition&gt;</font></p>
    /// </ExampleDefinition>
    /// <remarks><seealso ALink="ADRStatements.xml">ADR Configuration File</seealso></remarks>
    internal sealed class LogicClass : StatementLogic<PropertiesClass> // @IGNORE
    {
        /// <summary>
        /// Runs the whole check during initialization and passes the result to OnEnableNext with no
        /// user input in between.
        /// </summary>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            bool restartCache = false;
            base.Initialize(properties, container);

            // A snapshot in progress is stopped before the check, and restartCache tells
            // CheckWithinTolerance that this happened.
            if (container.ExecutiveProvider.IsSnapshotBeingRecorded == true)
            {
                restartCache = true;
                container.ExecutiveProvider.StopSnapshot();
            }

            // The local data must be filled before the check, because the check reads
            // Properties.LocalTroubleshootingData.
            FillLocalData(container.Executive.CurrentTroubleshootingData);

            StatementResult result = Properties.Tolerance.CheckWithinTolerance(Properties.LocalTroubleshootingData, restartCache);

            OnEnableNext(result);
        }

        /// <summary>
        /// Copies only instruments already listed in the local data; other keys in data are
        /// ignored.
        /// </summary>
        private void FillLocalData(TroubleshootingData data)
        {
            string tolerancetUnit = Properties.Tolerance.Unit;

            foreach (string key in data.Instruments.Keys)
            {
                if (Properties.LocalTroubleshootingData.Instruments.ContainsKey(key))
                {
                    Properties.LocalTroubleshootingData[key] = data[key];

                    // Each match overwrites the unit, so the last matched instrument in key order
                    // decides any conversion. With no match, the tolerance keeps its own unit.
                    tolerancetUnit = Properties.LocalTroubleshootingData[key].Unit;

                    if (Properties.LocalTroubleshootingData[key].Value == null)
                    {
                        // A matched instrument with no value aborts Initialize before any result
                        // is reported.
                        throw new InvalidOperationException();
                    }
                }
            }

            if (Properties.Tolerance.Unit != tolerancetUnit)
            {
                Properties.Tolerance.ConvertToleranceValue(tolerancetUnit);
            }
        }
    }
}
