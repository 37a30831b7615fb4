/*
 * Names the Instruments settings group and its four keys as string constants, each key's text
 * matching its constant's name.
 */
namespace EvroRia.Common.Settings
{
    public static class InstrumentsSettings
    {
        public const string GroupName = "Instruments";

        public const string AlwaysLoadPanels = "AlwaysLoadPanels";
        public const string AccessLevelFilter = "AccessLevelFilter";
        public const string Theme = "Theme";
        public const string ListBy = "ListBy";
    }
}
