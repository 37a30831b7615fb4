using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection.Emit;
using System.Resources;
using System.Windows.Forms;

using EvroRia.Interfaces;

namespace EvroRia.Common
{
	/// <summary>
	/// Provides an 'ICommand' implementation that is initialized by passing in delegates.
	/// </summary>
	/// <threadsafety static="true" instance="false"/>
	public class Command : ICommand
	{
		/// <summary>
		/// The <see cref="Func{T}"/> used to determine is the command can be executed.
		/// </summary>
		private readonly Func<Boolean> canExecute;
		/// <summary>
		/// Null means not yet evaluated. The delegate's result is kept until RaiseCanExecuteChanged
		/// clears it, so CanExecute calls the delegate at most once between notifications.
		/// </summary>
		private Boolean? cachedCanExecute;

		public Command(String displayName, Action execute, Func<Boolean> canExecute)
		{
			// A null or an empty display name is rejected. Both cases throw ArgumentNullException.
			if (String.IsNullOrEmpty(displayName))
			{
				throw new ArgumentNullException("displayName", "Must provide a display name");
			}
			if (execute == null)
			{
				throw new ArgumentNullException("execute", "Must provide an action for executing this command");
			}

			DisplayName = displayName;
			Execute = execute;
			// A null canExecute is allowed and makes the command always executable.
			this.canExecute = canExecute;
		}

		public void RaiseCanExecuteChanged()
		{
			// The cache is cleared before the event is raised, so handlers that read CanExecute
			// re-run the delegate instead of getting the stale result.
			cachedCanExecute = null;
			if (CanExecuteChanged != null)
			{
				CanExecuteChanged(this, EventArgs.Empty);
			}
		}

		#region ICommand Members

		/// <summary>
		/// Gets the <see cref="Action"/> to execute for this command.
		/// </summary>
		public Action Execute
		{
			get;
			private set;
		}
		/// <summary>
		/// Indicates if this command can be executed.
		/// </summary>
		public Boolean CanExecute
		{
			get
			{
				if (!cachedCanExecute.HasValue)
				{
					cachedCanExecute = (canExecute == null || canExecute());
				}
				return cachedCanExecute.Value;
			}
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public String DisplayName
		{
			get;
			private set;
		}

		/// <summary>
		/// Occurs when changes occur that effect whether or not this command can execute.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		#endregion
	}
}
