/*
 * Declares two exception types that carry only a message and an optional inner exception. Both
 * derive from IOException, so handlers catching IOException also catch them.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

#region Exceptions

namespace EvroRia.Security.Cryptography
{
    [Serializable]
    public class InvalidChecksumException : IOException
    {
        public InvalidChecksumException()
        {
        }

        public InvalidChecksumException(string message)
            : base(message)
        {
        }

        public InvalidChecksumException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// The protected serialization constructor lets the Serializable exception be rebuilt from
        /// SerializationInfo when it is deserialized. The constructors above follow the usual
        /// exception pattern.
        /// </summary>
        protected InvalidChecksumException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WrongEncryptionTypeException : IOException
    {
        public WrongEncryptionTypeException()
        {
        }

        public WrongEncryptionTypeException(string message)
            : base(message)
        {
        }

        public WrongEncryptionTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// This serialization constructor follows the same pattern as the one for
        /// InvalidChecksumException.
        /// </summary>
        protected WrongEncryptionTypeException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }
}
#endregion Exceptions
