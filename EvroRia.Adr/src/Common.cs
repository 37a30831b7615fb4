namespace EvroRia.Adr
{
    using System;
    using System.Windows.Forms;
    using System.Xml;
    using EvroRia.Adr.Properties;
    using EvroRia.Common;
    using EvroRia.CrashHandling;
    using EvroRia.Windows.Forms;
    using SapiLayer1;

    /// <summary>
    /// Passes the exception straight to the shared crash handler. Inside EvroRia.Adr this class
    /// hides that one, hence the full name on the call.
    /// </summary>
    internal static class CrashHandler
    {
        public static XmlDocument CreateExceptionReport(Exception exception)
        {
            return EvroRia.CrashHandling.CrashHandler.CreateExceptionReport(exception);
        }
    }

    /// <summary>
    /// Event args for statement results.
    /// </summary>
    internal class StatementResultEventArgs : EventArgs
    {
        /// <summary>
        /// The only constructor always overwrites this default.
        /// </summary>
        private StatementResult result = StatementResult.Next;

        /// <summary>
        /// Construct a new StatementResultEventArgs with a given statement result
        /// </summary>
        /// <param name="result">The result that should be stored</param>
        public StatementResultEventArgs(StatementResult result) : base()
        {
            this.result = result;
        }

        /// <summary>
        /// Gets the result stored in this argument container.
        /// </summary>
        public StatementResult Result
        {
            get
            {
                return result;
            }
        }
    }

}
