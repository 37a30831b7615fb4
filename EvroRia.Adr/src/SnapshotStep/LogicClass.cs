/*
 * Collects the values of monitored instruments. Initialize demands a connection until the snapshot
 * ends and registers each instrument in the executive's troubleshooting data.
 * ReadInstrumentDescriptors then subscribes to each DataItem's updates and reads it at once. Each
 * non-null value is stored in both data sets and raised through DataUpdated. Next is enabled once
 * every instrument holds a valid value, and UnsubscribeEventHandlers detaches the handlers and
 * releases the connection.
 */
using System;
using System.Collections.Generic;
using SapiLayer1;
using EvroRia.Common;
using EvroRia.Interfaces;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using System.Resources;
using EvroRia.Adr;
using EvroRia.Adr.MonitorStep;
using EvroRia.Adr.SnapshotStep;

namespace EvroRia.Adr
{
    namespace SnapshotStep
    {
        internal sealed class LogicClass : StatementLogic<MonitorStep.PropertiesClass>
        {
            public override void Initialize(MonitorStep.PropertiesClass properties, StatementContainer container)
            {
                base.Initialize(properties, container);
                Executive.RequireConnection(NeedConnection.SnapshotEnd);
                // Unit and name are taken from the DataItem here, so they are known before any
                // value arrives.
                foreach (string key in Properties.MonitorData.Instruments.Keys)
                {
                    DataItem dataItem = DataProvider.GetData(Properties.MonitorData.Instruments[key].Instrument);
                    Properties.MonitorData.Instruments[key].Unit = dataItem.Units;
                    Properties.MonitorData.Instruments[key].InstrumentName = dataItem.Name;
                    Executive.CurrentTroubleshootingData.Add(key, Properties.MonitorData.Instruments[key]);
                }
            }

            private Dictionary<DataItem, string> dataItems = new Dictionary<DataItem, string>();
            public void ReadInstrumentDescriptors()
            {
                SapiManager sapiManager = SapiManager.GlobalInstance;
                Sapi sapi = sapiManager.Sapi;
                // With no Sapi instance nothing is subscribed or read, so this class never enables
                // Next.
                if (sapi != null)
                {
                    foreach (string key in Properties.MonitorData.Instruments.Keys)
                    {
                        DataItem dataItem = DataProvider.GetData(Properties.MonitorData.Instruments[key].Instrument);
                        Properties.MonitorData.Instruments[key].SetInstrumentInfo(dataItem);
                        dataItem.UpdateEvent += new EventHandler<ResultEventArgs>(OnDataChanged);
                        // The map must hold the item before ReadData runs, because ReadData looks
                        // up the key by DataItem; Dictionary.Add throws if the same DataItem is
                        // added twice.
                        dataItems.Add(dataItem, key);
                        ReadData(dataItem);
                    }
                }
            }
            
            private void UpdateValues(string key, DataItem dataItem)
            {
                InstrumentData data = Properties.MonitorData.Instruments[key];
                data.SetValue(dataItem);
                Executive.CurrentTroubleshootingData[key].SetValue(dataItem);
                UpdateDictionaryData update = new UpdateDictionaryData(key, data.DisplayValue,data.Unit);
                OnDataUpdated(this, new UpdateEventArgs(update));
            }

            private bool nextEnabled;
            private void OnDataChanged(object sender, ResultEventArgs e)
            {
                DataItem dataItem = (DataItem)sender;
                ReadData(dataItem);
            }

            private void ReadData(DataItem dataItem)
            {
                // A null value is ignored, so neither the stored value nor the Next check changes
                // until a real value arrives.
                if (dataItem.Value != null)
                {
                    UpdateValues(dataItems[dataItem], dataItem);
                    // The check latches: Next is enabled once, when every instrument is valid, and
                    // later updates only refresh values. With three instruments, valid values for
                    // two leave Next off, and the third turns it on.
                    if (!nextEnabled)
                    {
                        bool enableNext = true;
                        foreach (string key in Properties.MonitorData.Instruments.Keys)
                        {
                            if (!Properties.MonitorData.Instruments[key].CurrentValueValid)
                            {
                                enableNext = false;
                                break;
                            }
                        }
                        if (enableNext)
                        {
                            nextEnabled = true;
                            OnEnableNext(StatementResult.Next);
                        }
                    }
                }
            }

            public void UnsubscribeEventHandlers()
            {
                foreach (DataItem dataItem in dataItems.Keys)
                {
                    dataItem.UpdateEvent -= new EventHandler<ResultEventArgs>(OnDataChanged);
                }
                // Pairs with RequireConnection in Initialize, releasing the SnapshotEnd connection
                // need.
                if(Executive!=null)
                    Executive.CanDisconnect(NeedConnection.SnapshotEnd);
            }
        }
    }
}
