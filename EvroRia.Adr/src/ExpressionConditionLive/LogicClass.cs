using System;
using EvroRia.Common;
using SapiLayer1;
using System.Collections.Generic;


namespace EvroRia.Adr.ExpressionConditionLive
{
    /// <summary>
    /// This function contains the logic for the expression condition in the Live mode.
    /// </summary>
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// Initializes the instruments used in the class
        /// </summary>
        /// <param name="properties">specifies the properties class object to be used for Expression Condition in Live Mode Class</param>
        /// <param name="container">contains the statement logics</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            Executive.RequireConnection(NeedConnection.EnableNext);

            // Initialize copies only metadata such as choice type, precision and units into each
            // comparison. Values arrive later through ReadInstrumentData and OnDataChanged.
            for (int index = 0; index < Properties.Comparisons.Count; index++)
            {
                Comparison comp = Properties.Comparisons[index];
                DataItem item = DataProvider.GetData(Properties.Comparisons[index].InstrumentData1.Instrument);
                Properties.Comparisons[index].InstrumentData1.SetInstrumentInfo(item);

                // The second operand is optional, and a null name means there is no second
                // instrument to read.
                if (comp.InstrumentOrParameter2 != null)
                {
                    item = DataProvider.GetData(Properties.Comparisons[index].InstrumentData2.Instrument);
                    Properties.Comparisons[index].InstrumentData2.SetInstrumentInfo(item);
                }
            }
        }

        /// <summary>
        /// Each reading is passed on under its qualifier name, so the display updates just that
        /// entry.
        /// </summary>
        void OnDataRead(string key, Object value, string unit )
        {
            UpdateDictionaryData updateData = new UpdateDictionaryData(key, value, unit);
            UpdateEventArgs e = new UpdateEventArgs(updateData);
            OnDataUpdated(this, e);
        }

        /// <summary>
        /// Gets the data continuosly from the instruments used
        /// </summary>
        public void ReadInstrumentData()
        {
            DataItem item;
            foreach (Comparison comp in Properties.Comparisons)
            {
                item = DataProvider.GetData(comp.InstrumentData1.Instrument);
                // Every subscribed item is recorded in dataItems so Unsubscribe can detach it.
                item.UpdateEvent += new EventHandler<ResultEventArgs>(OnDataChanged);
                dataItems.Add(item);

                // Only items that already hold a value are shown now. The others are filled in by
                // OnDataChanged.
                if (item.Value != null)
                {
                    comp.InstrumentData1.SetValue(item);
                    comp.UpdateConstValueUsingRawValue();
                    OnDataRead(comp.InstrumentOrParameter1, comp.InstrumentData1.DisplayValue, comp.InstrumentData1.Unit);
                }

                if (comp.InstrumentOrParameter2 != null)
                {
                    item = DataProvider.GetData(comp.InstrumentData2.Instrument);
                    item.UpdateEvent += new EventHandler<ResultEventArgs>(OnDataChanged);
                    dataItems.Add(item);

                    if (item.Value != null)
                    {
                        comp.InstrumentData2.SetValue(item);
                        OnDataRead(comp.InstrumentOrParameter2, comp.InstrumentData2.DisplayValue, comp.InstrumentData2.Unit);
                    }
                }
            }
            // Checked once every operand is subscribed, so an early exit leaves none attached.
            EnableNextIfValid();
        }

        /// <summary>
        /// Checks if the condition is satisfied and enables the next one 
        /// </summary>
        void EnableNextIfValid()
        {
            bool conditionTrue = ExecuteCondition();

            // Until exits once the condition becomes true. While exits once it becomes false: a
            // While on speed above 500 ends when the speed drops to 500 or below.
            bool exitImmediatly = (Properties.WaitType == WaitProperties.WaitType.Until) ? conditionTrue : !conditionTrue;

            if (exitImmediatly)
            {
                // Handlers are detached before signalling, so no later update re-enters this
                // check.
                Unsubscribe();
                OnEnableNext(StatementResult.Next);
            }
        }

        /// <summary>
        /// Raises the event if any changes occurs to the instrument.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">EventArgs containing the result</param>
        void OnDataChanged(object sender, ResultEventArgs e)
        {
            DataItem item = (DataItem)sender;

            foreach (Comparison comp in Properties.Comparisons)
            {
                // The item name is matched against the operands of every comparison, so one
                // reading can update several comparisons.
                if (comp.InstrumentOrParameter1 == item.Qualifier.Name)
                {
                    comp.InstrumentData1.SetValue(item);
                    OnDataRead(comp.InstrumentOrParameter1, comp.InstrumentData1.DisplayValue, comp.InstrumentData1.Unit);
                }
                else if (comp.InstrumentOrParameter2 != null)
                {
                    if (comp.InstrumentOrParameter2 == item.Qualifier.Name)
                    {
                        comp.InstrumentData2.SetValue(item);
                        OnDataRead(comp.InstrumentOrParameter2, comp.InstrumentData2.DisplayValue, comp.InstrumentData2.Unit);
                    }
                }
            }
            EnableNextIfValid();
        }

        /// <summary>
        /// Checks if the entered condition is valid or not
        /// </summary>
        /// <returns>a boolean to say if the condition is valid or not</returns>
        bool ExecuteCondition()
        {
            // All starts true and ANDs the results. Any starts false and ORs them. With no
            // comparisons, All gives true and Any gives false.
            bool result = (Properties.Type == OperationType.And) ? true : false;

            foreach (Comparison comp in Properties.Comparisons)
            {
                // Any operand without a valid reading yet makes the whole condition false,
                // whatever the Type.
                if (!comp.InstrumentData1.CurrentValueValid || (comp.InstrumentOrParameter2 != null && !comp.InstrumentData2.CurrentValueValid))
                {
                    return false;
                }
                if (Properties.Type == OperationType.And)
                {
                    // The non-short-circuit & and | evaluate every comparison, even after the
                    // result is already settled.
                    result &= comp.ExecuteComparison();
                }
                else
                {
                    result |= comp.ExecuteComparison();
                }
            }
            return result;
        }

        /// <summary>
        /// unsubcribes the datachanged event
        /// </summary>
        public override void Unsubscribe()
        {
            foreach (DataItem item in dataItems)
            {
                item.UpdateEvent -= new EventHandler<ResultEventArgs>(OnDataChanged);
            }
            base.Unsubscribe();
        }

        /// <summary>
        /// A well-defined List of DataItem
        /// </summary>
        List<DataItem> dataItems = new List<DataItem>();

    }
}
