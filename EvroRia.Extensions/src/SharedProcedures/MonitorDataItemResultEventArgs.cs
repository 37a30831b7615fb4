/*
 * Event data that carries a required DataItem along with the exception handed to the
 * MonitorResultEventArgs base; a null data item is rejected with ArgumentNullException before
 * anything is stored.
 */
using System;
using EvroRia.Common;

namespace EvroRia.Extensions.SharedProcedures
{
    public class MonitorDataItemResultEventArgs : MonitorResultEventArgs
    {
        public DataItem DataItem { get; private set; }


        /// <param name="dataItem"></param>
        /// <param name="exception"></param>
        public MonitorDataItemResultEventArgs(DataItem dataItem, Exception exception)
            : base(exception)
        {
            if (dataItem == null)
            {
                throw new ArgumentNullException("dataItem", "Data item should not be null.");
            }

            DataItem = dataItem;
        }
    }
}
