namespace EvroRia.Settings
{
    /// <summary>The chosen instrument theme and its text size, kept by SettingsManager.</summary>
    public class ThemeSettings
    {
        public string Name { get; set; }

        public double TextSize { get; set; }
    }
}
