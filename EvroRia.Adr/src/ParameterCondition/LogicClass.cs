/*
 * Evaluates a set of parameter comparisons and answers Yes or No. Initialize demands a connection
 * before Next can be enabled. StartReading then has ReadParameters read every parameter the
 * comparisons use, and its ReadComplete event runs ReadAndExecuteParameterCondition. That method
 * fills each comparison's operands from DataProvider, combines the comparison results with And or
 * Or, and enables Next with the answer. Unsubscribe drops the ReadComplete handler.
 */
using System;
using System.Collections.Generic;
using EvroRia.Adr.ParameterCondition;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr.ParameterCondition
{
    internal sealed class LogicClass : StatementLogic<ExpressionConditionLive.PropertiesClass>
    {
        public override void Initialize(ExpressionConditionLive.PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            Executive.RequireConnection(NeedConnection.EnableNext);
        }

        private ReadParameters readParameters;
        public void StartReading()
        {
            readParameters = new ReadParameters(GetParameterList());
            readParameters.ReadComplete += new EventHandler(readParameters_ReadComplete);
            readParameters.Initialize();
        }

        private IList<Parameter> GetParameterList()
        {
            // The first operand's parameter is always listed and the second only when the
            // comparison has one; duplicates are kept, so a parameter shared by two comparisons
            // appears twice.
            IList<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (Comparison comparison in Properties.Comparisons)
            {
                parameter = DataProvider.GetParameter(comparison.InstrumentData1.Instrument);
                parameters.Add(parameter);

                if (comparison.InstrumentOrParameter2 != null)
                {
                    parameter = DataProvider.GetParameter(comparison.InstrumentData2.Instrument);
                    parameters.Add(parameter);
                }
            }
            return parameters;
        }

        void readParameters_ReadComplete(object sender, EventArgs e)
        {
            ReadAndExecuteParameterCondition();
        }

        private bool allDone;
        public bool AllDone
        {
            get { return allDone; }
        }

        public void ReadAndExecuteParameterCondition()
        {
            allDone = true;
            // Seeded with true for And and false otherwise, so an empty list gives Yes under And
            // and No otherwise; with And and results true then false, the value goes true, true,
            // false and gives No.
            bool conditionResult = Properties.Type == OperationType.And;
            foreach (Comparison comparison in Properties.Comparisons)
            {
                DataItem dataItem = DataProvider.GetData(comparison.InstrumentData1.Instrument);
                comparison.InstrumentData1.SetParameterInfo(dataItem);
                comparison.UpdateConstValueUsingRawValue();

                if (comparison.InstrumentOrParameter2 != null)
                {
                    dataItem = DataProvider.GetData(comparison.InstrumentData2.Instrument);
                    comparison.InstrumentData2.SetParameterInfo(dataItem);
                }

                if (Properties.Type == OperationType.And)
                {
                    // The non-short-circuit &= and |= still run ExecuteComparison for every
                    // comparison, even after the outcome is settled.
                    conditionResult &= comparison.ExecuteComparison();
                }
                else
                {
                    conditionResult |= comparison.ExecuteComparison();
                }
            }
            StatementResult result = conditionResult ? StatementResult.Yes : StatementResult.No;
            OnEnableNext(result);
            OnDataUpdated(this, null);
        }

        public override void Unsubscribe()
        {
            if (readParameters != null)
                readParameters.ReadComplete -= new EventHandler(readParameters_ReadComplete);
            base.Unsubscribe();
        }

    }
}
