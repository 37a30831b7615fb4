using System.Collections.Generic;
using System.Linq;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Adr
{
    /// <summary>
    /// The ADR's settings: the extranet addresses from AdrData.xml (SettingsDocument), the engine speeds the
    /// engine steps accept, and per device the engine speed and engine hours qualifiers and the services that
    /// set and cancel an engine speed.
    /// </summary>
    internal static class Settings
    {
        /// <summary>Device, engine speed, engine hours, set engine speed ({0}: the speed in rpm), cancel it.</summary>
        private static readonly string[][] Devices =
        {
            new[] { "MCM21T", "DT_AS010_Engine_Speed", "DT_AS011_Engine_Hours", "RT_Set_Engine_Speed({0})", "RT_Cancel_Engine_Speed" },
            new[] { "J1939-0", "SPN_190", "SPN_247", null, null }
        };

        public static string ExtranetUrl
        {
            get { return (string)SettingsDocument.GetValue("ExtranetUrl"); }
        }

        public static string ExtranetContentUrl
        {
            get { return (string)SettingsDocument.GetValue("ExtranetContentUrl"); }
        }

        /// <summary>The engine counts as started from this speed (rpm) on.</summary>
        public static double StartSpeed
        {
            get { return 400; }
        }

        /// <summary>How far (rpm) the engine speed may be from the speed a run engine step asks for.</summary>
        public static double AcceptableError
        {
            get { return 50; }
        }

        public static Qualifier GetEngineSpeedQualifier(ChannelBaseCollection channels)
        {
            return GetQualifier(channels, 1);
        }

        public static Qualifier GetEngineHoursQualifier(ChannelBaseCollection channels)
        {
            return GetQualifier(channels, 2);
        }

        public static ServiceList GetSetEngineSpeedServiceList(IEnumerable<string> ecus)
        {
            return GetServiceList(ecus, 3);
        }

        public static ServiceList GetCancelSetEngineSpeedServiceList(IEnumerable<string> ecus)
        {
            return GetServiceList(ecus, 4);
        }

        /// <summary>
        /// The qualifier of the first connected device that has one, else the first device's.
        /// </summary>
        private static Qualifier GetQualifier(ChannelBaseCollection channels, int column)
        {
            string[] device = Devices.FirstOrDefault(d => channels != null && channels.Any(channel => channel.Ecu.Name == d[0])) ?? Devices[0];
            return new Qualifier(QualifierTypes.Instrument, device[0], device[column]);
        }

        /// <summary>
        /// The service of the first of the ECUs that has one; null when none does.
        /// </summary>
        private static ServiceList GetServiceList(IEnumerable<string> ecus, int column)
        {
            string[] device = (ecus ?? Enumerable.Empty<string>())
                .Select(ecu => Devices.FirstOrDefault(d => d[0] == ecu && d[column] != null))
                .FirstOrDefault(d => d != null);
            return device == null ? null : new ServiceList(device[0], device[column]);
        }
    }
}
