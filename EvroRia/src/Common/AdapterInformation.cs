using System.Collections;
using System.Collections.Generic;

using EvroRia.Common.Status;
using System;
using System.Linq;
using SapiLayer1;

namespace EvroRia.Common
{
	/// <summary>
	/// Represents information about adapters, including properties parsed from the adapter information XML file.
    /// 
    /// Property values in this class can be used to determine adapter support of certain features, such as concurrent protocols.
	/// </summary>
    public class AdapterInformation
    {
        #region Static Member Fields

        /// <summary>
        /// Created on first use of the type. Construction reads the XML file and subscribes to
        /// SapiManager events, so SapiManager.GlobalInstance must be usable by then.
        /// </summary>
        private static AdapterInformation adapterInformation = new AdapterInformation();

        #endregion Static Member Fields

        #region Public Events

        /// <summary>
        /// Occurs when an adapter is updated.
        /// </summary>
        public event EventHandler AdapterUpdated;

        #endregion Public Events
        #region Properties
        /// <summary>
        /// Gets the adapter information you request
        /// </summary>
        public static AdapterInformation GlobalInstance
        {
            get
            {
                return AdapterInformation.adapterInformation;
            }
        }

        /// <summary>
        /// Gets the connected adapter names.
        /// </summary>
        public IEnumerable<string> ConnectedAdapterNames
        {
            get
            {
                // Hands out the current list. A change replaces the list rather than editing it,
                // so a caller holding an earlier result keeps the old names.
                return connectedAdapterNames;
            }
        }

        /// <summary>
        /// Gets whether concurrent protocols is supported by any of the connected adapters.
        /// </summary>
        public static FeatureSupport SupportsConcurrentProtocols
        {
            get
            {
                // No connected adapters counts as NotSupported, not Undetermined.
                if (!GlobalInstance.ConnectedAdapterNames.Any())
                {
                    return FeatureSupport.NotSupported;
                }

                // A single adapter reporting "false" outweighs any others reporting "true". An
                // adapter with no entry matches neither value.
                if (GlobalInstance.ConnectedAdapterNames.Any(adapter => string.Equals(GlobalInstance.GetProperty(adapter, "ConcurrentProtocols"), "false", StringComparison.OrdinalIgnoreCase)))
                {
                    return FeatureSupport.NotSupported;
                }

                if (GlobalInstance.ConnectedAdapterNames.Any(adapter => string.Equals(GlobalInstance.GetProperty(adapter, "ConcurrentProtocols"), "true", StringComparison.OrdinalIgnoreCase)))
                {
                    return FeatureSupport.Supported;
                }

                // Adapters are connected but none states either value (case-insensitive).
                return FeatureSupport.Undetermined;
            }
        }

        #endregion Properties
		
		#region Member Fields
		
        /// <summary>
        /// Adapter name and their available properties.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> adapterProperties = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The names of all the connected adapters.
        /// </summary>
		private List<string> connectedAdapterNames = new List<string>();
		
		#endregion Member Fields
        
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterInformation"/> class.
        /// </summary>
        public AdapterInformation()
        {
            LoadAdapterInformationXml();
            UpdateAdapterList();
            // These subscriptions keep the instance reachable for as long as
            // SapiManager.GlobalInstance holds the handlers.
            SapiManager.GlobalInstance.SapiInitializationCompleted += new EventHandler(GlobalInstance_SapiInitializationCompleted);
            SapiManager.GlobalInstance.SapiResetCompleted += new EventHandler(GlobalInstance_SapiResetCompleted);
        }

        #endregion Construction and Destruction

		#region Private Methods
		
        private void LoadAdapterInformationXml()
        {
            // Deserialization errors are only logged as debug info, so construction goes on
            // whatever the file contained.
            ArrayList exceptions = new ArrayList();
            AdapterInformationXmlDocument.Deserialize(this, Directories.DrumrollAdapterInformationFile, exceptions);

            foreach (Exception exception in exceptions)
            {
                StatusLog.Add(new StatusMessage(exception.Message, StatusMessageType.DebugInfo, this));
            }
        }

        /// <summary>
        /// Guards against a nested update, such as a SAPI event raised from an AdapterUpdated
        /// handler. A nested call is dropped, not queued.
        /// </summary>
        private bool adapterListUpdating;

		/// <summary>
        /// Updates the list of adapters based on the SAPI Connection Resources. Generates the <see cref="AdapterUpdated"/> 
        /// event if any adapters have changed.
		/// </summary>
		private void UpdateAdapterList()
		{
            if (adapterListUpdating == false)
            {
                adapterListUpdating = true;
                var newConnectedAdapterNames = new List<string>();

                // When SAPI is missing or not initialized the new list is empty, which raises
                // AdapterUpdated if adapters were listed before.
                if (SapiManager.GlobalInstance.Sapi != null && SapiManager.GlobalInstance.Sapi.InitState == InitState.Initialized)
                {
                    foreach (SapiLayer1.Ecu ecu in SapiManager.GlobalInstance.Sapi.Ecus)
                    {
                        foreach (SapiLayer1.ConnectionResource resource in ecu.GetConnectionResources())
                        {
                            // Duplicate hardware names across ECUs are kept once, in first-seen
                            // order.
                            if (newConnectedAdapterNames.Contains(resource.HardwareName) == false)
                            {
                                newConnectedAdapterNames.Add(resource.HardwareName);
                            }
                        }
                    }
                }

                // The comparison is order-sensitive, so the same adapters in a different order
                // count as a change.
                if (!connectedAdapterNames.SequenceEqual(newConnectedAdapterNames))
                {
                    // Assigned before the event is raised so handlers read the new list.
                    connectedAdapterNames = newConnectedAdapterNames;
                    OnAdapterUpdated();
                }

                adapterListUpdating = false;
            }
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Set an adapter's property.
        /// </summary>
        /// <param name="adapterName">The adapter's name.</param>
        /// <param name="propertyName">The property's name.</param>
        /// <param name="propertyValue">The property's value.</param>
        internal void SetProperty(string adapterName, string propertyName, string propertyValue)
        {
            if (!adapterProperties.ContainsKey(adapterName))
            {
                adapterProperties.Add(adapterName, new Dictionary<string, string>());
            }

            // A later call for the same adapter and property overwrites the earlier value.
            adapterProperties[adapterName][propertyName] = propertyValue;
        }

        #endregion Internal Methods

        #region Public Methods

        /// <summary>
        /// Gets the value from the specified property if the specified adapter has that property.
        /// </summary>
        /// <param name="adapterName">The adapter's name.</param>
        /// <param name="propertyName">The property's name.</param>
        /// <returns>The property's value if found, string.Empty otherwise.</returns>
        public string GetProperty(string adapterName, string propertyName)
        {
            // A missing adapter or property is not an error.
            if (adapterProperties.ContainsKey(adapterName) &&
                adapterProperties[adapterName].ContainsKey(propertyName))
            {
                return adapterProperties[adapterName][propertyName];
            }

            return string.Empty;
        }

        #endregion Public Methods

        #region Event Handlers

        private void GlobalInstance_SapiInitializationCompleted(object sender, EventArgs e)
        {
            UpdateAdapterList();
        }

        private void GlobalInstance_SapiResetCompleted(object sender, EventArgs e)
        {
            UpdateAdapterList();
        }

        /// <summary>
        /// Raises the <see cref="E:AdapterUpdated"/> event.
        /// </summary>
        private void OnAdapterUpdated()
        {
            if (AdapterUpdated != null)
            {
                AdapterUpdated(this, new EventArgs());
            }
        }

        #endregion Event Handlers
    }   // End class AdapterInformation
}   // End namespace EvroRia.Common
