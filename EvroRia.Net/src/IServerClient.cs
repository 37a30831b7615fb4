/*
 * Contract for a client that runs a server exchange through Go, taking unit requests and settings
 * file uploads with an optional progress bar; Stop can end the exchange.
 */
using System;
using System.Collections.ObjectModel;
using EvroRia.Interfaces;

namespace EvroRia.Net
{
    public interface IServerClient
    {
        #region Methods

        void ClearPassword();

        Boolean Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads);

        Boolean Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads,
            IProgressBar progressBar);

        void Stop();

        #endregion //Methods  

        #region Properties

        /// <summary>
        /// Paired with InUseChanged, so listeners can observe changes to it.
        /// </summary>
        Boolean InUse { get; }

        #endregion //Properties

        #region Events

        event EventHandler InUseChanged;

        event EventHandler<ClientConnectionCompleteEventArgs> Complete;

        //used for locking ui while udpates are happening, and unlocking when updates stop
        event EventHandler LastUpdateCheckChanged;

        #endregion //Events

        DateTime LastUpdateCheck { get; }
    }
}
