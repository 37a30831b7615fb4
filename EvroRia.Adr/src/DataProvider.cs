/*
 * Turns qualifiers, each an ECU name plus a member name, into data items, services, parameters and
 * instruments found in the given active channels. Every lookup throws InvalidAdfException when
 * nothing is found. Instruments reached through GetData or MarkInstrument get their Marked flag
 * set and are remembered. RestoreUnmarkedInstruments then clears exactly those flags and forgets
 * them.
 */
namespace EvroRia.Adr
{
    using System;
    using System.Collections.Generic;
    using EvroRia.Common;
    using SapiLayer1;
    
    public class DataProvider
    {
        /// <summary>
        /// These are the channels searched by every lookup in this class.
        /// </summary>
        private ChannelBaseCollection activeChannels;
        /// <summary>
        /// This holds only the instruments whose flag this class set, so a restore leaves flags set
        /// elsewhere alone.
        /// </summary>
        private List<Instrument> markedInstruments = new List<Instrument>();

        public DataProvider(ChannelBaseCollection activeChannels)
        {
            this.activeChannels = activeChannels;
        }

        public DataItem GetData(Qualifier qualifier)
        {
            DataItem item = DataItem.Create(qualifier, activeChannels);

            // If the parameter is an Instrument, mark it so only the data is received that's needed.
            if (qualifier.Type == QualifierTypes.Instrument)
            {
                // Marking runs before the null check. If no channel matches the ECU, nothing is
                // marked and the call then throws below.
                MarkInstrument(qualifier);
            }

            if (item == null)
            {
                throw new InvalidAdfException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Instrument {0} not found", qualifier.ToString()));
            }
            return item;
        }

        public Service GetService(Qualifier qualifier)
        {
            Service service = null;
            // The channel is null when no active channel's ECU has this name, and then the service
            // stays null and the call throws.
            Channel channel = GetChannelOfEcu(qualifier.Ecu);
            if (channel != null)
            {
                service = channel.Services[qualifier.Name];
            }

            if (service == null)
            {
                throw new InvalidAdfException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Service {0} not found", qualifier.ToString()));
            }
            return service;
        }

        public Channel GetChannelOfEcu(string ecu)
        {
            foreach (Channel channel in activeChannels)
            {
                // The name match is an exact, case-sensitive string comparison, and the first
                // matching channel wins.
                if (channel.Ecu.Name == ecu)
                {
                    return channel;
                }
            }

            return null;
        }

        public Parameter GetParameter(Qualifier qualifier)
        {
            Parameter parameter = null;
            Channel channel = GetChannelOfEcu(qualifier.Ecu);

            if (channel != null)
            {
                parameter = channel.Parameters[qualifier.Name];
            }

            if (parameter == null)
            {
                throw new InvalidAdfException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Parameter {0} not found", qualifier.ToString()));
            }
            return parameter;
        }

        public void MarkInstrument(Qualifier qualifier)
        {
            foreach (Channel channel in activeChannels)
            {
                // The first channel for the ECU decides the outcome. A found instrument ends the
                // loop and a missing one throws, so later channels with the same ECU name are
                // never searched.
                if (channel.Ecu.Name == qualifier.Ecu)
                {
                    // If a channel contains the given instrument, mark it.
                    Instrument instrument = channel.Instruments[qualifier.Name];

                    if (instrument != null)
                    {
                        // If the instrument already exists, don't do anything, otherwise mark it.
                        if (!instrument.Marked)
                        {
                            instrument.Marked = true;
                            markedInstruments.Add(instrument);
                        }
                        break;
                    }
                    else
                    {
                        throw new InvalidAdfException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Instrument {0} not found", qualifier.ToString()));
                    }
                }
            }
        }

        public void RestoreUnmarkedInstruments()
        {
            foreach (Instrument unmarkInstrument in markedInstruments)
            {
                unmarkInstrument.Marked = false;
            }
            // Clearing the list makes a second restore do nothing.
            markedInstruments.Clear();
        }
    }
}
