/*
 * Carries a single message string to progress report handlers. The message is set once in the
 * constructor and may be null.
 */
using System;

namespace EvroRia.Extensions.SharedProcedures
{
    public class ProgressReportEventArgs : EventArgs
    {
        private readonly string message;

        public ProgressReportEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }

}
