/*
 * Clears diagnostic fault codes on the active channels: either every fault on connected channels,
 * or only the configured codes, matched by number and mode. ClearCodes picks the path from
 * Properties.ClearAll. It then enables the Next result whether or not anything was found to clear.
 */
using System.Linq;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr.ClearCodesStep
{
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }

        public void ClearCodes()
        {
            if (Properties.ClearAll)
            {
                ClearAllFaults();
            }
            else
            {
                ClearSpecifiedCodes();
            }
            OnEnableNext(StatementResult.Next);
        }

        private void ClearSpecifiedCodes()
        {
            // Only channels where SapiManager reports that single-fault clearing is supported are
            // visited. Other channels keep all their faults on this path.
            foreach (SapiLayer1.Channel channel in Executive.Connections.ActiveChannels.Where(c => SapiManager.SupportsClearingSingleFaults(c)))
            {
                foreach (FaultCode faultCode in channel.FaultCodes)
                {
                    var faultCodeIncident = faultCode.FaultCodeIncidents.Current;
                    // Faults with no current incident are skipped, so only faults with a current
                    // incident can be reset here.
                    if (faultCodeIncident != null)
                    {
                        string esn = faultCode.Number;
                        string esm = faultCode.Mode;

                        // This is an active fault, so see if it is in the Properties list
                        foreach (Code code in Properties.Codes)
                        {
                            // Both number and mode must match as strings: a configured code with
                            // Spn "100" and Fmi "1" leaves a fault numbered "100" with mode "2"
                            // untouched.
                            if ((code.Spn == esn) && (code.Fmi == esm))
                            {
                                faultCode.Reset(false);

                                // The correct code has been found, no need to compare any other codes for the correct fault
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void ClearAllFaults()
        {
            foreach (SapiLayer1.Channel channel in Executive.Connections.ActiveChannels)
            {
                // Channels not in the Connected state are skipped, so their fault lists are left
                // as they are.
                if (channel.CommunicationsState == CommunicationsState.Connected)
                {
                    channel.FaultCodes.Reset(false);
                }
            }
        }
    }
}
