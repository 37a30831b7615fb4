using System;
using EvroRia.Common;

namespace EvroRia.Settings
{
	/// <summary>
	/// Reads and caches settings for the network connection.
	/// </summary>
	/// <remarks>
	/// When this object is disposed, it will put its() instance back into the
	/// SettingsManager so that it will be available for the next operation.
	/// </remarks>
	public sealed class NetworkSettings : IDisposable
	{
		/// <summary>
		/// The single global instance of the object.
		/// </summary>
		static private NetworkSettings globalInstance = null;

		/// <summary>
		/// Keeps track of whether or not the object has been disposed.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// The host name of the depot server to connect to.
		/// </summary>
		private string depotServer;

		/// <summary>
		/// The port number to connect to.
		/// </summary>
		private ushort depotPort;
        
        /// <summary>
        /// Broker host used when UseDLBroker is set.
        /// </summary>
        private string dlBrokerServer;

		/// <summary>
		/// The port number to connect to.
		/// </summary>
		private ushort dlBrokerPort;

        /// <summary>
        /// The User Name of connected.
        /// </summary>
        private string userName;

	    /// <summary>
        /// Indicates whether or not to connect through the DLBroker
        /// </summary>
        private bool useDLBroker = false;

		/// <summary>
		/// Indicates whether or not to allow debugging.
		/// </summary>
		private bool debug = false;

		/// <summary>
		/// Gets a single global instance to the object.
		/// </summary>
		/// <remarks>
		/// The client application should never create an instance of a settings
		/// object. The only way to obtain an instance of a settings object is
		/// to get the global instance.
		/// </remarks>
		static public NetworkSettings GlobalInstance
		{
			 get
			 {
				  if (globalInstance == null)
				  {
						globalInstance = SettingsManager.GlobalInstance.GetValue<NetworkSettings>(
							 "Connection", "Network", null);

						if (globalInstance == null)
						     globalInstance = new NetworkSettings();
				  }
				  // The instance is loaded once from the "Connection"/"Network" setting, or built
				  // with defaults, and then cached. After Dispose the field is never cleared, so
				  // this returns null for the rest of the process rather than a new object.
				  return globalInstance.disposed ? null : globalInstance;
			 }
		}

		/// <summary>
		/// Initializes a new instance with the default connection values.
		/// </summary>
		public NetworkSettings()
		{
            this.dlBrokerServer = "broker-server.example";
		    this.dlBrokerPort = 48481;
            this.depotServer = "depot-server.example";
		    this.depotPort = 443;
            this.userName = string.Empty;

			// Broker use starts on for both designations that include the broker.
			this.useDLBroker = ((ApplicationInformation.ServerConnectionDesignation == Product.ServerConnectionDesignationOption.DLBroker) || (ApplicationInformation.ServerConnectionDesignation == Product.ServerConnectionDesignationOption.DLBrokerAndDepot));
		}

		/// <summary>
		/// Ensures that resources are freed and other cleanup operations are
		/// performed when the garbage collector reclaims the object.
		/// </summary>
		~NetworkSettings()
		{  
			Dispose(false);  
		}  

		/// <summary>
		/// Frees resources and performs other cleanup operations before the
		/// object is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing">True if the object is being disposed 
		/// intentionally by the developer.</param>
		private void Dispose(bool disposing)  
		{
			// Has Dispose already been called?
			if (!this.disposed)  
			{
				// Dispose managed resources only if explicitly disposing.
				if (disposing)
				{
					// Explicit Dispose writes the cached global instance back to the settings
					// store, not necessarily this object. The finalizer path skips the write.
					if (globalInstance != null)
						 SettingsManager.GlobalInstance.SetValue<NetworkSettings>(
							  "Connection", "Network", globalInstance, false);
				}
			}
			this.disposed = true;
		}

		/// <summary>
		/// Gets or sets the depot server to connect to.
		/// </summary>
		public string DepotServer
		{
			 get { return this.depotServer; }
			 set { this.depotServer = value; }
		}

		/// <summary>
		/// Gets or sets the port to connect to.
		/// </summary>
		public ushort DepotPort
		{
			 get { return this.depotPort; }
			 set { this.depotPort = value; }
		}
        
        public string DLBrokerServer
        {
            get { return this.dlBrokerServer; }
            set { this.dlBrokerServer = value; }
        }

        /// <summary>
        /// Gets or sets the port to connect to.
        /// </summary>
        public ushort DLBrokerPort
        {
            get { return this.dlBrokerPort; }
            set { this.dlBrokerPort = value; }
        }

		/// <summary>
		/// Server and Port both follow UseDLBroker, so the host and port always come from the same
		/// connection type.
		/// </summary>
		public string Server
		{
			get { return this.UseDLBroker ? this.dlBrokerServer : this.depotServer; }
		}

		public ushort Port
		{
			get { return this.UseDLBroker ? this.dlBrokerPort : this.depotPort; }
		}

        /// <summary>
        /// Gets or sets the user name that connected to this host.
        /// </summary>
        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }

        public bool UseDLBroker
        {
            get { return this.useDLBroker; }
            // Writes are ignored unless the designation is DLBrokerAndDepot. In other modes the
            // value set by the constructor stands.
            set { if (ApplicationInformation.ServerConnectionDesignation == Product.ServerConnectionDesignationOption.DLBrokerAndDepot) { this.useDLBroker = value; } }
        }

        /// <summary>
		/// Gets or sets whether or not debug features are available.
		/// </summary>
		public bool Debug
		{
			get { return this.debug; }
			set { this.debug = value; }
		}

        public bool Developer { get; set; }

		/// <summary>
		/// Implements the IDisposable interface.
		/// </summary>
		public void Dispose()
		{
			 Dispose(true);
			 GC.SuppressFinalize(this);
		}
	}
}
