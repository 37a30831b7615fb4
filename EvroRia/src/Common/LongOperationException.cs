/*
 * Defines a serializable exception type that adds no members of its own and only forwards each
 * constructor to System.Exception.
 */
using System;
using System.Runtime.Serialization;

namespace EvroRia.Common
{
    [Serializable]
    public class LongOperationException : System.Exception
    {
        public LongOperationException()
            : base()
        { }

        public LongOperationException(string message)
            : base(message)
        { }

        public LongOperationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Needed by serialization to rebuild an instance from stored data.
        /// </summary>
        protected LongOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
