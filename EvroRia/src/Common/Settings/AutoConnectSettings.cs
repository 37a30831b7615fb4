/*
 * Holds string constants naming the AutoConnect settings group and its two keys, RollCall and
 * Monitoring.
 */
namespace EvroRia.Common.Settings
{
    public static class AutoConnectSettings
    {
        public const string GroupName = "AutoConnect";

        public const string RollCall = "RollCall";
        public const string Monitoring = "Monitoring";
    }
}
