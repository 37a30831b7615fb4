using System;
using System.Collections.Generic;
using EvroRia.Collections;

namespace EvroRia.Common.Status
{
	/// <summary>
	/// Provides a static log of status messages.
	/// </summary>
	/// <threadsafety static="true" instance="false"/>
	public sealed class StatusLog
	{
		#region - Private Member Variables -

		/// <summary>
		/// The initial capacity of 4096 only avoids early regrowth. The list is unbounded and keeps
		/// every stored message until Clear.
		/// </summary>
		private static List<StatusMessage> storedMessages = new List<StatusMessage>(4096);

		#endregion

		#region - Static Public Events -

		/// <summary>
		/// Occurs when a new message is added to the log.
		/// </summary>
		public static event EventHandler<MessageEventArgs> NewMessage;
		/// <summary>
		/// Occurs when the log is cleared.
		/// </summary>
		public static event EventHandler ClearedLog;

		#endregion

		#region - Private Member Variables -

		/// <summary>
		/// Entries are compared as whole texts. The leading space in the last entry is part of what
		/// must match.
		/// </summary>
		private static string[] prohibitedStrings = new string[] {"no OKREF available in NRESPREF, status remains positive",
																  "DIGetFlashTableNumberOfAllowedECUVariants",
                                                                  " DI: loading PAL function PALErrorListNew from GBF"};

		#endregion

		#region - Private Constructor -
		/// <summary>
		/// Do not allow an instance of the StatusLog to be constructed.
		/// </summary>
		StatusLog()
		{}

		#endregion

		#region - Add Method -

		/// <summary>
		/// Add new log message to the TraceLog.
		/// </summary>
		/// <param name="message">New message to be displayed.</param>
		/// <param name="outputToConsole">Indicates if the message is also written to the console.</param>
		public static void Add(StatusMessage message, bool outputToConsole)
		{
			// determine if we want to show the status message, or if it should be hidden from the 
			// user...
			bool bHideItem = false;
			// Only DebugInfo messages are checked against the prohibited list. A hidden message is
			// neither stored, written to the console nor announced. Messages of the default type
			// are written and announced but never stored.
			if (message.MessageType == StatusMessageType.DebugInfo)
			{
				// string.Equals(string) is an ordinal, case-sensitive comparison, so texts
				// differing only in case or whitespace are not hidden.
				foreach (string text in prohibitedStrings)
					if (text.Equals(message.Text))
					{
						bHideItem = true;
						break;
					} // if
			} // if

			// only add to log and fire events if we wish to display an item...
			if (bHideItem == false)
			{
				// do not store messages of the default message type in the log...
				if (message.MessageType != default(StatusMessageType))
				{
					// save message...
					storedMessages.Add(message);
				} // if

				// if sending debug info to the console...
				if (outputToConsole)
					Console.WriteLine(message.Sender + ":" + message.Text);

				// alert clients of new message...
				if (NewMessage != null)
					NewMessage(Messages, new MessageEventArgs(message));
			} // if
		} // Add METHOD

		public static void Add(StatusMessage message)
		{
			Add(message, false);
		} // Add METHOD

		#endregion

		#region - Messages Property -

		/// <summary>
		/// Returns the list of messages currently in the TraceLog as a read-only list.
		/// </summary>
		public static IList<StatusMessage> Messages
		{
			get
			{
				// Each read returns a new read-only wrapper over the live list, so it reflects
				// later adds. Event handlers receive this wrapper as sender.
				return storedMessages.AsReadOnly();
			}
		}

		#endregion

		#region - Clear Method -

		/// <summary>
		/// Clear the TraceLog of any saved messages.
		/// </summary>
		public static void Clear()
		{
			// ClearedLog is raised only when something was removed. Clearing an empty log is
			// silent.
			if (storedMessages.Count > 0)
			{
				storedMessages.Clear();

				if (ClearedLog != null)
					ClearedLog(Messages, new EventArgs());
			} // if
		} // Clear METHOD

		#endregion
	}
}
