/*
 * Immutable pair sent with a data update event: the instrument key that changed and the DataItem
 * holding its new value.
 */
using EvroRia.Common;

namespace EvroRia.Adr.MonitorStep
{
    /// <summary>
    /// Contains information about the data being updated.
    /// </summary>
    
    class MonitorUpdateData
    {
        private DataItem dataItem;

        public EvroRia.Common.DataItem DataItem
        {
            get { return dataItem; }
        }

        private string key;

        public string Key
        {
            get { return key; }
        }
        
        public MonitorUpdateData(string key, DataItem dataItem)
        {
            this.key = key;
            this.dataItem = dataItem;
        }
    }
}
