/*
 * Names the TraceLog settings group and its four keys as string constants, each key's text
 * matching its constant's name.
 */
namespace EvroRia.Common.Settings
{
    public static class TraceLogSettings
    {
        public const string GroupName = "TraceLog";

        public const string ExcludeByteMessages = "ExcludeByteMessages";
        public const string ExcludeDebugInfo = "ExcludeDebugInfo";
        public const string ExcludeExceptions = "ExcludeExceptions";
        /// <summary>
        /// LogFilesSettings.ExpirationAge has the same text, so only the group name keeps the two
        /// apart.
        /// </summary>
        public const string ExpirationAge = "ExpirationAge";
    }
}
