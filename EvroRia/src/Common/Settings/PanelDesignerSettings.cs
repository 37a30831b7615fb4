/*
 * Names the PanelDesigner settings group and its single RecentPanelFiles key.
 */
namespace EvroRia.Common.Settings
{
    public static class PanelDesignerSettings
    {
        public const string GroupName = "PanelDesigner";

        public const string RecentPanelFiles = "RecentPanelFiles";
    }
}
