/*
 * Holds a pass/fail result together with the single service it concerns; the constructor rejects a
 * null service with ArgumentNullException, so Service is never null once constructed.
 */
namespace EvroRia.Extensions.SharedProcedures
{
    #region using...

    using System;

    using SapiLayer1;

    #endregion using...

    public class SingleServiceResultEventArgs : PassFailResultEventArgs
    {
        public Service Service { get; private set; }

        public SingleServiceResultEventArgs(Service service, Exception exception) : base(exception)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service", "Service should not be null.");
            }

            this.Service = service;
        }
    }
}
