/*
 * Names the LogFiles settings group and its five keys as string constants, each key's text
 * matching its constant's name.
 */
namespace EvroRia.Common.Settings
{
    public static class LogFilesSettings
    {
        public const string GroupName = "LogFiles";

        /// <summary>
        /// TraceLogSettings.ExpirationAge has the same text, so the two keys are told apart only by
        /// their group names.
        /// </summary>
        public const string ExpirationAge = "ExpirationAge";
        public const string OpenDirectory = "OpenDirectory";
        public const string RecentLogFiles = "RecentLogFiles";
        public const string MaxSummaryLogFileSize = "MaxSummaryLogFileSize";
        public const string MaxSummaryLogAction = "MaxSummaryLogAction";
    }
}
