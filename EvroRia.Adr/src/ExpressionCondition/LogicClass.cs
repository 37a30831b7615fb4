using System;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr.ExpressionCondition
{
    /// <summary>
    /// Contains the logic for the ExpressionCondition statement.
    /// </summary>
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// This function is used to initialize the the PropertiesClass varible properties and the StatementContainer variable container
        /// </summary>
        /// <param name="properties">properties class containing all the attributes of Expression Condition statement</param>
        /// <param name="container">All the statements to be executed in the logic</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            // The condition is evaluated once, against values already stored in the
            // troubleshooting data. Nothing is subscribed, and the step completes at once with Yes
            // or No.
            StatementResult result = ReadAndExecuteCondition();
            OnEnableNext(result);
        }

        /// <summary>
        /// This Function is used to read the different condition and then execute the condition to return all possible outcomes
        /// </summary>
        /// <returns>StatementResult is the return type of the function and its a time bounding attribute</returns>
        StatementResult ReadAndExecuteCondition()
        {
            // All starts true and Any starts false, so an empty list gives Yes for All and No for
            // Any. & and | evaluate every comparison.
            bool result = (Properties.Type == OperationType.And) ? true : false;

            StatementResult returnResult = StatementResult.No;

            for (int index = 0; index < Properties.Comparisons.Count; index++)
            {
                Comparison comp = Properties.Comparisons[index];
                // The dictionary indexer throws KeyNotFoundException when an operand was never
                // stored by an earlier step.
                comp.InstrumentData1 = Executive.CurrentTroubleshootingData[comp.InstrumentOrParameter1];

                if (comp.InstrumentOrParameter2 != null)
                {
                    comp.InstrumentData2 = Executive.CurrentTroubleshootingData[comp.InstrumentOrParameter2];
                }
                comp.UpdateConstValueUsingRawValue();
                if (Properties.Type == OperationType.And)
                {
                    result = result & comp.ExecuteComparison();
                }
                else
                {
                    result = result | comp.ExecuteComparison();
                }
            }
            if (result == true)
            {
                returnResult = StatementResult.Yes;
            }
            return returnResult;
        }
    }
}
