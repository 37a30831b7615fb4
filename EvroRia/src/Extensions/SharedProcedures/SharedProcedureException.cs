/*
 * Exception type for shared-procedure failures, with the usual message and inner-exception
 * constructors and a protected one that lets instances be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace EvroRia.Extensions.SharedProcedures
{
    [Serializable]
    public class SharedProcedureException : Exception
    {
        public SharedProcedureException()
        {
        }

        public SharedProcedureException(string message)
            : base(message)
        {
        }

        public SharedProcedureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SharedProcedureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
