using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace EvroRia.Help
{
    /// <summary>
    /// Represents Errors that occur processing Links
    /// </summary>
    [Serializable]
    public class LinkException : Exception
    {
        /// <summary>
        /// a collection of exceptions
        /// </summary>
        private readonly ArrayList exceptions;

        /// <summary>
        /// Exceptions thrown during processing
        /// </summary>
        public ArrayList Exceptions
        {
            // Never null: every constructor fills it.
            get { return exceptions; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LinkException()
        {
            exceptions = new ArrayList();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exceptions">exceptions that occured</param>
        public LinkException(Exception[] exceptions)
        {
            // Passing null throws ArgumentNullException from the ArrayList constructor.
            this.exceptions = new ArrayList(exceptions);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error Message</param>
        public LinkException(string message)
            : base(message)
        {
            exceptions = new ArrayList();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error Message</param>
        /// <param name="innerException">Base Exception that caused the error</param>
        public LinkException(string message, Exception innerException)
            : base(message, innerException)
        {
            exceptions = new ArrayList();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error Message</param>
        /// <param name="exceptions">exceptions that occured</param>
        public LinkException(string message, Exception[] exceptions)
            : base(message)
        {
            // The message is kept but no InnerException is set; the causes are only in Exceptions.
            this.exceptions = new ArrayList(exceptions);
        }

        /// <summary>
        /// restore the exceptions
        /// </summary>
        protected LinkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The "LoadExceptions" key must match the one written in GetObjectData.
            exceptions = (ArrayList) info.GetValue("LoadExceptions", typeof (ArrayList));
        }

        /// <summary>
        /// store the exceptions
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Every exception in the list must itself be serializable for this to succeed.
            info.AddValue("LoadExceptions", exceptions, typeof (ArrayList));
        }
    }
}
