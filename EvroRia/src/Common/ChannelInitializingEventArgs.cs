using System;

namespace EvroRia.Common
{
	/// <summary>
	/// Defines the event arguments sent when a channel is being initialized.
	/// </summary>
	public class ChannelInitializingEventArgs : EventArgs
	{
		/// <summary>
		/// The channel used to communicate with the electronic control.
		/// </summary>
		private SapiLayer1.Channel channel;

		/// <summary>
		/// Indicates that the channel will be automatically read after it has
		/// been configured.
		/// </summary>
		private bool autoRead;

		/// <summary>
		/// Gets the SAPI 1.0 channel to access the electronic control.
		/// </summary>
		public SapiLayer1.Channel Channel
		{
			get { return this.channel; }
		}

		/// <summary>
		/// Gets or sets whether or not the channel will be read automatically
		/// after it has been initialized.
		/// </summary>
		public bool AutoRead
		{
			get { return this.autoRead; }
			set { this.autoRead = value; }
		}

		/// <summary>
		/// Creates a new instance of the ChannelInitializingEventArgs class.
		/// </summary>
		/// <param name="channel">An SAPI 1.0 channel to access the electronic control.</param>
		/// <param name="autoRead">If set to true, the channel will be read automatically
		/// after it has been initialized.</param>
		internal ChannelInitializingEventArgs(SapiLayer1.Channel channel, bool autoRead)
		{
			// The constructor is internal, so only this assembly creates these arguments. AutoRead
			// is the only writable member: a handler can change it but cannot replace the channel.
			this.channel = channel;
			this.autoRead = autoRead;
		}
	}
}
