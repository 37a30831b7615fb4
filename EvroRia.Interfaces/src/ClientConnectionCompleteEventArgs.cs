using System;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// ApplicationShutdown has the implicit value 0, so a default status reads as
    /// ApplicationShutdown, not Complete.
    /// </summary>
    public enum ClientConnectionCompleteStatus
    {
        ApplicationShutdown,    // return whether the client application should also close
        Complete = 1,           // done, whether or not it succeeded
        Success = ApplicationShutdown,  // EvroRia.Net: downloaded components were installed or the licence needs a restart
        Default = Complete,
        Failure = Complete
    }

    public class ClientConnectionCompleteEventArgs : EventArgs
    {
        public ClientConnectionCompleteStatus Status { get; set; }

        /// <summary>
        /// This is independent of Status; Complete is raised whether or not the connection
        /// succeeded.
        /// </summary>
        public bool Success { get; set; }

        public ClientConnectionCompleteEventArgs(ClientConnectionCompleteStatus status, bool success)
        {
            Status = status;
            Success = success;
        }
    }
}
