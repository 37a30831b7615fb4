/*
 * Lazily created process-wide wrapper that forwards calls and events to one IServerClient backend.
 * The constructor picks the backend once from NetworkSettings.GlobalInstance.UseDLBroker: the
 * DLBrokerClient singleton when set, otherwise the HttpClient singleton. The backend's three
 * events are raised again from this object with the backend's own sender. ResetGlobalInstance
 * drops the cached wrapper, so the next GlobalInstance read picks a backend again from the current
 * setting.
 */
using System;
using EvroRia.Interfaces;
using EvroRia.Settings;


namespace EvroRia.Net
{
    public sealed class ServerClient
    {
        private readonly IServerClient serverInstance;

        private static ServerClient globalInstance;

        /// <summary>
        /// Created on first read and then reused until ResetGlobalInstance clears it.
        /// </summary>
        public static ServerClient GlobalInstance
        {
            get
            {
                if (globalInstance == null)
                {
                    globalInstance = new ServerClient();
                }

                return globalInstance;
            }
        }

        private ServerClient()
        {
            if (NetworkSettings.GlobalInstance.UseDLBroker)
            {
                serverInstance = DLBrokerClient.GlobalInstance;
            }
            else
            {
                serverInstance = HttpClient.GlobalInstance;
            }

            // When no backend was obtained, no handlers are attached.
            if (this.serverInstance != null)
            {
                ConnectEvents();
            }
        }

        /// <summary>
        /// Only the cached reference is cleared; the old wrapper's handlers stay attached to the
        /// backend singleton.
        /// </summary>
        public static void ResetGlobalInstance() => globalInstance = null;

        public bool InUse => serverInstance.InUse;

        public DateTime LastUpdateCheck => serverInstance.LastUpdateCheck;

        public event EventHandler InUseChanged;

        public event EventHandler LastUpdateCheckChanged;

        public event EventHandler<ClientConnectionCompleteEventArgs> Complete;

        private void ConnectEvents()
        {
            serverInstance.InUseChanged += serverInstance_InUseChanged;
            serverInstance.LastUpdateCheckChanged += serverInstance_LastUpdateCheckChanged;
            serverInstance.Complete += serverInstance_Complete;
        }

        private void serverInstance_Complete(object sender, ClientConnectionCompleteEventArgs e)
        {
            // The backend's sender is passed on rather than this wrapper, so subscribers see the
            // backend object.
            Complete?.Invoke(sender, e);
        }

        private void serverInstance_LastUpdateCheckChanged(object sender, EventArgs e)
        {
            LastUpdateCheckChanged?.Invoke(sender, e);
        }

        private void serverInstance_InUseChanged(object sender, EventArgs e)
        {
            InUseChanged?.Invoke(sender, e);
        }

        public void ClearPassword()
        {
            serverInstance.ClearPassword();
        }

        /// <summary>
        /// Returns the backend's result unchanged; this overload passes no progress bar.
        /// </summary>
        public bool Go(System.Collections.ObjectModel.Collection<UnitInformation> requests, System.Collections.ObjectModel.Collection<UnitInformation> settingsFileUploads)
        {
            return serverInstance.Go(requests, settingsFileUploads);
        }

        public bool Go(System.Collections.ObjectModel.Collection<UnitInformation> requests, System.Collections.ObjectModel.Collection<UnitInformation> settingsFileUploads, IProgressBar progressBar)
        {
            return serverInstance.Go(requests, settingsFileUploads, progressBar);
        }

        internal void Stop()
        {
            serverInstance.Stop();
        }
    }
}
