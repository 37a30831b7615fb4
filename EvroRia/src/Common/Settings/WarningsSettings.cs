/*
 * Names the Warnings settings group and its four keys as string constants. Each key's text matches
 * its constant's name.
 */
namespace EvroRia.Common.Settings
{
    public static class WarningsSettings
    {
        public const string GroupName = "Warnings";

        public const string WarningCloseLogFile = "WarningCloseLogFile";
        public const string WarningCloseConnections = "WarningCloseConnections";
        public const string WarningLanguageChangeNeedsRestart = "WarningLanguageChangeNeedsRestart";
        public const string WarningMinimumRequiredRam = "WarningMinimumRequiredRam";
    }
}
