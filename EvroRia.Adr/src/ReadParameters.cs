using System;
using System.Collections.Generic;

using SapiLayer1;


namespace EvroRia.Adr
{
    /// <summary>
    /// Implements the Reading Engine Parameters
    /// </summary>
    class ReadParameters
    {
        /// <summary>
        /// Maintains a queue list to read the parameter values
        /// </summary>
        Queue<Parameter> parameterQueue;

        /// <summary>
        /// Initiallizes values to the parameterQueue variable
        /// </summary>
        /// <param name="pList">List having a Collection of parameter values</param>
        public ReadParameters(IList<Parameter> pList)
        {
            // The parameters are read one group at a time: each read starts only after the
            // previous one completes, and ReadComplete is raised once the queue is empty. An empty
            // list completes as soon as Initialize runs.
            parameterQueue = new Queue<Parameter>(pList);
        }

        /// <summary>
        /// Function to Initialize the reading
        /// </summary>
        public void Initialize()
        {
            ReadNextParameter();
        }

        /// <summary>
        /// Reads the next parameter in the Queue
        /// </summary>
        private void ReadNextParameter()
        {
            if (parameterQueue.Count > 0)
            { 
                Parameter parameter = parameterQueue.Dequeue();
                // The handler is attached for each read and removed when that read completes, so
                // each completion advances the queue exactly once.
                parameter.Channel.Parameters.ParametersReadCompleteEvent += 
                    new ParametersReadCompleteEventHandler(Parameters_ParametersReadCompleteEvent);
                parameter.Channel.Parameters.ReadGroup(parameter.GroupQualifier, true, false);
            }
            else
            {
                OnReadComplete();
            }
        }

        /// <summary>
        /// Event Handler for the event ParametersReadComplete. This event is raised after a parameter is completly read
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Any event argument used while raising the event</param>
        void Parameters_ParametersReadCompleteEvent(object sender, ResultEventArgs e)
        {
            // The sender is the collection subscribed in ReadNextParameter, so detaching from it
            // undoes that exact subscription.
            ParameterCollection collection = sender as ParameterCollection;
            collection.ParametersReadCompleteEvent -=
                new ParametersReadCompleteEventHandler(Parameters_ParametersReadCompleteEvent);
            ReadNextParameter();
        }

        /// <summary>
        /// A simple event handler object having which is called once all parameters are read
        /// </summary>
        EventHandler readCompleteEvent;

        /// <summary>
        /// receive a notification when all parameter read is complete
        /// </summary>
        public event EventHandler ReadComplete
        {
            add
            {
                EventHandler o = readCompleteEvent;
                EventHandler n;
                do
                {
                    n = o;
                    // This is a lock-free add. It retries CompareExchange until no other thread
                    // has changed the delegate between the read and the write, so concurrent
                    // subscribers are not lost.
                    o = System.Threading.Interlocked.CompareExchange(ref readCompleteEvent, n + value, n);
                }
                while (o != n);
            }
            remove
            {
                EventHandler o = readCompleteEvent;
                EventHandler n;
                do
                {
                    n = o;
                    // The same retry loop as add, so concurrent removals are not lost either.
                    o = System.Threading.Interlocked.CompareExchange(ref readCompleteEvent, n - value, n);
                }
                while (o != n);
            }
        }

        /// <summary>
        /// Raises the event when all parameters are read
        /// </summary>
        void OnReadComplete()
        {
            if (readCompleteEvent != null)
            {
                readCompleteEvent(this, new EventArgs());
            }
        }

    }
}
