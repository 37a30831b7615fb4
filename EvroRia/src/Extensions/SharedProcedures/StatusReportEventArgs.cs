/*
 * Carries a status message and a checkmark flag to event handlers; both values are set once in the
 * constructor and only exposed through getters.
 */
using System;

namespace EvroRia.Extensions.SharedProcedures
{
    public class StatusReportEventArgs : EventArgs
    {
        private readonly string message;

        private bool checkmarkState;

        /// <summary>
        /// The message is stored as given with no null check, so Message can return null.
        /// </summary>
        public StatusReportEventArgs(string message, bool checkmarkState)
        {
            this.message = message;
            this.checkmarkState = checkmarkState;
        }

        public string Message
        {
            get { return message; }
        }

        public bool CheckmarkState
        {
            get { return checkmarkState; }
        }
    }
}
