using System;
using SapiLayer1;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Event data class used to indicate that the monitor service has completed and needs to reviewed by subscribers of this event.
    /// </summary>
    public class MonitorServiceResultEventArgs : MonitorResultEventArgs
    {
        /// <summary>
        /// Gets the monitor service that was completed.
        /// </summary>
        public Service Service
        {
            get;
            private set;
        }
        /// <summary>
        /// Creates a new MonitorServiceResult object.
        /// </summary>
        /// <param name="service">The service associated with this event. </param>
        /// <param name="exception">An exception that occurred while running the service or null if no exception occurred.</param>
        public MonitorServiceResultEventArgs(Service service, System.Exception exception) : base(exception)
        {
            // The service is required. The exception may be null, meaning the monitor service
            // completed without error.
            if (service == null)
            {
                throw new ArgumentNullException("service", "Service should not be null.");
            }
            this.Service = service;
        }
    }
}
