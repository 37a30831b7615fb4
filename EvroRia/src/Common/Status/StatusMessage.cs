using System;

namespace EvroRia.Common.Status
{
    /// <summary>
    /// Provides data for <see cref="MessageEventArgs"/>.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor; it is null if the caller passes null.
        /// </summary>
        private StatusMessage message;

        /// <summary>
        /// Gets the message with this event.
        /// </summary>
        /// <value>The message.</value>
        public StatusMessage Message
        {
            get { return message; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public MessageEventArgs(StatusMessage message)
        {
            this.message = message;
        }
    }

    /// <summary>
    /// Provides the a simple message for the <see cref="StatusManager"/>.
    /// </summary>
    public class StatusMessage
    {
        private object sender;
        private StatusMessageType type;
        private DateTime timeStamp;
        private string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusMessage"/> class.
        /// </summary>
        /// <param name="text">The text to display.</param>
        /// <param name="type">The type of the message.</param>
        /// <param name="sender">The sender.</param>
        public StatusMessage(string text, StatusMessageType type, object sender)
        {
            // Captured once at construction in local time, so it records when the message was
            // created rather than when it is shown.
            this.timeStamp = DateTime.Now;
            this.text = text;
            this.sender = sender;
            this.type = type;
        }

        /// <summary>
        /// A message without a sender (009 writes these).
        /// </summary>
        public StatusMessage(string text, StatusMessageType type)
            : this(text, type, null)
        {
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp
        {
            get { return timeStamp; }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public StatusMessageType MessageType
        {
            get { return type; }
        }

        /// <summary>
        /// Gets the sender.
        /// </summary>
        /// <value>The sender.</value>
        public object Sender
        {
            get { return sender; }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Only the time of day is printed and the date is dropped: sender "Flash" with text
            // "Done" at 14:03:07.25 reads "14:03:07.2500000: Flash - Done". A null Sender prints
            // as empty.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1} - {2}", Timestamp.TimeOfDay.ToString(), Sender, this.Text);
        }
    }
}
