/*
 * Holds only the Filters group name; it declares no key constants.
 */
namespace EvroRia.Common.Settings
{
    public static class FilterSettings
    {
        public const string GroupName = "Filters";
    }
}
