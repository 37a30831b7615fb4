/*
 * Names the Parameters settings group and its two keys as string constants, each key's text
 * matching its constant's name.
 */
namespace EvroRia.Common.Settings
{
    public static class ParameterSettings
    {
        public const string GroupName = "Parameters";

        public const string UseNameValuePairsToParameterize = "UseNameValuePairsToParameterize";
        public const string IgnoreLastServicedCheck = "IgnoreLastServicedCheck";
    }
}
