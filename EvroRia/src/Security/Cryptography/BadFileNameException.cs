/*
 * Declares an ArgumentException subtype that adds no state of its own; each constructor only
 * passes its arguments to the matching base constructor.
 */
namespace EvroRia.Security.Cryptography
{
    #region Using Directives
    using System;
    using System.Runtime.Serialization;
    #endregion

    [Serializable]
    public class BadFileNameException : ArgumentException
    {
        #region Constructors
        public BadFileNameException() { ; }
        
        /// <summary>
        /// Serialization constructor, which lets the exception be rebuilt from serialized data,
        /// with the base class restoring its stored fields.
        /// </summary>
        protected BadFileNameException(SerializationInfo info, StreamingContext context) 
            : base(info, context) { ; }

        public BadFileNameException(String message) : base(message) { ; }

        public BadFileNameException(String message, Exception innerException) :
            base(message, innerException) { ; }
        #endregion
    }
}
