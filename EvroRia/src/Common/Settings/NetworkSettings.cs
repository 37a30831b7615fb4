/*
 * Names the Network settings group and its single Connection key.
 */
namespace EvroRia.Common.Settings
{
    public static class NetworkSettings
    {
        public const string GroupName = "Network";

        public const string Connection = "Connection";
    }
}
