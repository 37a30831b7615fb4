using System;

namespace EvroRia.Interfaces
{
    /// <summary>
    /// Defines an application command that can be executed.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// The method that gets called when CanExecute returns true.
        /// </summary>
        Action Execute { get; }

        /// <summary>
        /// Returns TRUE if the command should execute.
        /// </summary>
        bool CanExecute { get; }

        /// <summary>
        /// The human-readable name of the command.
        /// </summary>
        String DisplayName { get; }

        /// <summary>
        /// Raised when the comand's ability to execute changes.
        /// </summary>
        event EventHandler CanExecuteChanged;
    }
}
