/*
 * This lazily created singleton tracks the active SAPI channels and derives an on/off ignition
 * status from a monitored item on the "virtual" ECU. When online, the active channels are the live
 * channels; otherwise they are all channels of the log file. Construction subscribes to the
 * ignition condition and to channel changes, then loads the channels once. Each channel refresh
 * and each ignition state change raises ConnectionChanged with the current status. Dispose undoes
 * these subscriptions and clears the static instance.
 */
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using System;

namespace EvroRia.Adr
{
    public sealed class ConnectionManager : IConnectionManager, IDisposable
    {
        private ConnectionManager()
        {
            // Monitoring is switched on so ValueStateChanged fires. The initial
            // UpdateActiveChannels then fills ActiveChannels before any caller can read it.
            ignitionStatusDataItemCondition = new DataItemCondition(ignitionStatusQualifier, ignitionStatusGradient);
            ignitionStatusDataItemCondition.ValueStateChanged += ignitionStatusDataItemCondition_ValueStateChanged;
            ignitionStatusDataItemCondition.Monitoring = true;

            SapiManager.GlobalInstance.ActiveChannelsChanged += GlobalInstance_ActiveChannelsChanged;

            UpdateActiveChannels();
        }

        static Qualifier ignitionStatusQualifier = new Qualifier(QualifierTypes.Instrument, "virtual", "ignitionStatus");
        /// <summary>
        /// Values 0 and 2 map to Default and 1 maps to Ok. IgnitionStatus reports On only in the Ok
        /// state, so only value 1 reads as On.
        /// </summary>
        static Gradient ignitionStatusGradient = Gradient.FromString("(Default),(0,Default),(1,Ok),(2,Default)");

        static ConnectionManager connectionManager = null;
        public static ConnectionManager GlobalInstance
        {
            get
            {
                // The instance is built on first access. Dispose sets this field back to null, so
                // a later access builds a new one.
                if (connectionManager == null)
                {
                    connectionManager = new ConnectionManager();
                }

                return connectionManager;
            }
        }

        void GlobalInstance_ActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        private SapiLayer1.ChannelBaseCollection activeChannels;

        private void UpdateActiveChannels()
        {
            if (SapiManager.GlobalInstance.Online)
            {
                activeChannels = SapiManager.GlobalInstance.ActiveChannels;
            }
            else
            {
                activeChannels = SapiManager.GlobalInstance.LogFileAllChannels; 
            }

            // The ignition status is sampled only while its instrument is marked.
            foreach (SapiLayer1.Channel channel in activeChannels)
            {
                // Only channels whose ECU name equals the qualifier's ECU are searched. The null
                // check skips channels where the instrument lookup yields nothing.
                SapiLayer1.Instrument ignition = channel.Ecu.Name == ignitionStatusQualifier.Ecu ? channel.Instruments[ignitionStatusQualifier.Name] : null;
                if (ignition != null)
                {
                    // Marking the instrument makes it sampled, so the ignition condition keeps
                    // receiving values on every newly active channel.
                    ignition.Marked = true;
                }
            }

            // This fires after every refresh, even when the ignition state is unchanged.
            OnConnectionChanged();
        }

        private DataItemCondition  ignitionStatusDataItemCondition;

        void ignitionStatusDataItemCondition_ValueStateChanged(object sender, EventArgs e)
        {
            OnConnectionChanged();

        }

        /// <summary>
        /// This is the backing delegate for the explicit add and remove accessors below.
        /// </summary>
        EventHandler<IgnitionStatusEventArgs> connectionChanged;

        //! Event informs whether connection has been changed.
        public event EventHandler<IgnitionStatusEventArgs> ConnectionChanged
        {
            add { connectionChanged += value; }
            remove { connectionChanged -= value; }
        }

        private void OnConnectionChanged()
        {
            if (connectionChanged != null)
            {
                connectionChanged(this, new IgnitionStatusEventArgs(IgnitionStatus));
            }

        } 

        public SapiLayer1.ChannelBaseCollection ActiveChannels
        {
            get
            {
                return activeChannels;
            }
        }

        //! Gets whether engine is turned on 
        public IgnitionStatus IgnitionStatus
        {
            get
            {
                // Get ignition status from Virtual Ecu 
                if (ignitionStatusDataItemCondition != null && (ignitionStatusDataItemCondition.ValueState == EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ValueState.Ok))
                {
                        // Any state other than Ok, and a condition already cleared by Dispose,
                        // reads as Off.
                        return IgnitionStatus.On;
                }
                else
                {
                    return IgnitionStatus.Off;
                }

            }
        }

        //! Method does Clean up
        public void Dispose()
        {
            SapiManager.GlobalInstance.ActiveChannelsChanged -= GlobalInstance_ActiveChannelsChanged;

            // This resets the singleton so GlobalInstance will create a fresh instance on its next
            // access.
            connectionManager = null;

            if (ignitionStatusDataItemCondition != null)
            {
                ignitionStatusDataItemCondition.ValueStateChanged -= ignitionStatusDataItemCondition_ValueStateChanged;
                ignitionStatusDataItemCondition.Dispose();
                ignitionStatusDataItemCondition = null;
            }
            GC.SuppressFinalize(this);
        }



      
    }
}
