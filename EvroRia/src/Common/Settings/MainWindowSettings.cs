/*
 * Names the MainWindow settings group and its five keys for window location, size, state and the
 * places view and layout.
 */
namespace EvroRia.Common.Settings
{
    public static class MainWindowSettings
    {
        public const string GroupName = "MainWindow";

        public const string Location = "Location";
        public const string Size = "Size";
        public const string WindowState = "WindowState";
        public const string PlacesView = "PlacesView";
        public const string PlacesLayout = "PlacesLayout";
    }
}
