/*
 * Names the ADR settings group and its single key, AllowLog, as string constants.
 */
namespace EvroRia.Common.Settings
{
    public static class AdrSettings
    {
        public const string GroupName = "ADR";

        public const string AllowLog = "AllowLog";
    }
}
