using System.Collections.Generic;
using EvroRia.Common;

namespace EvroRia.Adr.WithinConditionLive
{
    /// <summary>
    /// This is the statement logic class for the
    /// <see cref="EvroRia.Adr.ADRServices">ADR</see> WithinConditionLive statement.
    /// </summary>
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// Keeps every item subscribed in Initialize so Unsubscribe can detach each handler.
        /// </summary>
        List<DataItem> dataItems = new List<DataItem>();

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            //Since this is the tolerance check, we will need the current status to be displayed
            this.Executive.RequireConnection(NeedConnection.EnableNext);

            Tolerance tolerance = this.Properties.Tolerance;

            // Ends up as the unit of the last instrument enumerated, and only that unit is used to
            // convert the tolerance.
            string dataUnit = tolerance.Unit;

            foreach (string name in this.Properties.LocalTroubleshootingData.Instruments.Keys)
            {
                DataItem item = this.DataProvider.GetData(this.Properties.LocalTroubleshootingData.Instruments[name].Instrument);
                this.Properties.LocalTroubleshootingData.Instruments[name].SetInstrumentInfo(item);
                dataUnit = item.Units;

                item.UpdateEvent += OnDataChanged;
                dataItems.Add(item);

                // Items without a value yet are read later through OnDataChanged.
                if (item.Value != null)
                {
                    ReadData(item);
                }
            }

            // The tolerance is converted to the live data's unit only when the two differ.
            if (tolerance.Unit != dataUnit)
            {
                tolerance.ConvertToleranceValue(dataUnit);
            }

            // Checked immediately, so NEXT can be enabled without waiting for an update when the
            // current values already satisfy the condition.
            EnableNextIfAllValid();
        }

        /// <summary>
        /// Handles the data update event from DataItem.
        /// </summary>
        /// <param name="sender">the DataItem</param>
        /// <param name="e">The arguments from the data source.</param>
        private void OnDataChanged(object sender, SapiLayer1.ResultEventArgs e)
        {
            DataItem item = (DataItem)sender;

            this.ReadData(item);

            EnableNextIfAllValid();
        }

        /// <summary>
        /// Helper method to update the data.
        /// </summary>
        /// <param name="dataItem">DataItem that has the updated value.</param>
        private void ReadData(DataItem dataItem)
        {
            string name = dataItem.Qualifier.Name;
            // The qualifier name must be a key of Instruments.
            InstrumentData data = this.Properties.LocalTroubleshootingData.Instruments[name];

            data.SetValue(dataItem);

            UpdateDictionaryData upData = new UpdateDictionaryData(name, data.DisplayValue, data.Unit);
            OnDataUpdated(this, new UpdateEventArgs(upData));
        }

        /// <summary>
        /// If all the values in LocalTroubleshootingData are valid, the logic will enable NEXT.
        /// </summary>
        private void EnableNextIfAllValid()
        {
            // Any invalid value blocks NEXT, whatever the WaitType.
            if (CheckAllValueValid() == true)
            {
                //WaitType.Until enables NEXT once the values are within tolerance,
                //WaitType.While once they are no longer within tolerance.
                if ((this.Properties.WaitType == WaitProperties.WaitType.Until &&
                       this.Properties.Tolerance.CheckWithinTolerance(this.Properties.LocalTroubleshootingData, false) == StatementResult.Yes) ||
                    (this.Properties.WaitType == WaitProperties.WaitType.While &&
                        this.Properties.Tolerance.CheckWithinTolerance(this.Properties.LocalTroubleshootingData, false) == StatementResult.No))
                {
                    // Unsubscribing first stops later updates from calling OnEnableNext again, so
                    // NEXT is enabled at most once here.
                    this.Unsubscribe();
                    this.OnEnableNext(StatementResult.Next);
                }
            }
        }

        public override void Unsubscribe()
        {
            foreach (DataItem item in dataItems)
            {
                item.UpdateEvent -= OnDataChanged;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// Helper method to check if all values are valid.
        /// </summary>
        /// <returns>Whether or not ALL the values are valid.</returns>
        private bool CheckAllValueValid()
        {
            // An empty instrument set counts as all valid.
            foreach (string name in this.Properties.LocalTroubleshootingData.Instruments.Keys)
            {
                if (this.Properties.LocalTroubleshootingData[name].CurrentValueValid == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
