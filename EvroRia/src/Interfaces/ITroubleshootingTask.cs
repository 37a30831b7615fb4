using System;
using EvroRia.Interfaces;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Interface for an individual troubleshooting task within a group (or for a fault code)
    /// </summary>
    public interface ITroubleshootingTask
    {
        /// <summary>
        /// Gets the type of this task.  The viewmodule only depends on task types for Start,
        /// Continue, and StartOver.  Other task types are just informational for reporting
        /// statistics.
        /// </summary>
        TroubleshootingTask Task { get; }

        /// <summary>
        /// Gets the subsystem / category on which this task is based
        /// </summary>
        TroubleshootingType Type { get; }
        
        /// <summary>
        /// Gets a string that can be used to uniquely identifies this potential problem within
        /// its owning group.
        /// </summary>
        /// <remarks>
        /// Although this identifier need not be globally unqiue, it is recommended
        /// that a globally unique identifier (for example, a GUID) be used as the identifier
        /// to make troubleshooting data more easily mergable.
        /// </remarks>
        string Identifier { get; }

        /// <summary>
        /// Name of this task (typically displayed as the title of a troubleshooting task page)
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the status of this task
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Gets the provider that created this task
        /// </summary>
        ITroubleshootingProvider Provider { get; }

        /// <summary>
        /// Gets true if troubleshooting is currently in progress
        /// </summary>
        bool InProgress { get; }

        /// <summary>
        /// Occurs when the task has been started
        /// </summary>
        event EventHandler Start;

        /// <summary>
        /// Occurs when the status of the task has changed
        /// </summary>
        event EventHandler StatusChanged;

        /// <summary>
        /// Occurs when a task is complete
        /// </summary>
        event EventHandler<TroubleshootingTaskFinishEventArgs> Finish;

        /// <summary>
        /// Call this procedure to abort any task which is currently being executed
        /// </summary>
        void Abort();
    }

    /// <summary>
    /// Troubleshooting host returns this code to indicate how the troubleshooting task ended
    /// </summary>
    public enum TroubleshootingReturnCode
    {
        /// <summary>
        /// The problem area was determined to be working properly, or the task is considered to
        /// have succeeded in some way other than resolving a perceived set of problems
        /// </summary>
        Success,

        /// <summary>
        /// The user asked to go back to the previous step
        /// </summary>
        Back,

        /// <summary>
        /// The user cancelled the troubleshooting task before it could be completed
        /// </summary>
        UserCancellation,

        /// <summary>
        /// Another reason prevented the task from completing; such as the troubleshooting
        /// host shutting down while the task was iin progress
        /// </summary>
        Aborted,

        /// <summary>
        /// The task failed; no task finishes with it (they refuse it)
        /// </summary>
        Failed,

        Completed = Success,
        Cancelled = UserCancellation,
        UnknownError = Failed
    }

    /// <summary>
    /// Used to describe the result of a completed troubleshooting task
    /// </summary>
    [CLSCompliant(true)]
    public class TroubleshootingTaskFinishEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so every Finish handler sees the same values and none can
        /// change them for another.
        /// </summary>
        private TroubleshootingReturnCode returnCode;
        private string message;

        /// <summary>
        /// No validation: message is stored as given and may be null. returnCode is not
        /// range-checked.
        /// </summary>
        public TroubleshootingTaskFinishEventArgs(TroubleshootingReturnCode returnCode, string message)
        {
            this.returnCode = returnCode;
            this.message = message;
        }

        /// <summary>
        /// Return code that describes how the task ended
        /// </summary>
        public TroubleshootingReturnCode ReturnCode
        {
            get { return returnCode; }
        }

        /// <summary>
        /// Message that describes why the task ended
        /// </summary>
        public string Message
        {
            get { return message; }
        }
    }
}
