using System;
using System.Drawing;
using System.IO;
using System.Linq;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using EvroRia.Windows.Forms.Themed;
using Xunit;

namespace EvroRia.Tests
{
    public class ThemedTests
    {
        [Fact]
        public void ThemesLoadFromTheirFolderAndColourValuesByState()
        {
            // A theme document in the themes folder, read when the provider starts.
            string path = Path.Combine(Directories.Themes, "Test Night.xml");
            Directory.CreateDirectory(Directories.Themes);
            File.WriteAllText(path,
                "<DrumrollXmlDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"theme_1.xsd\">" +
                "<Object type=\"EvroRia.Windows.Forms.Themed.ThemeDefinition, EvroRia\"><Property name=\"Name\">Night</Property>" +
                "<Property name=\"FaultBackgroundColor\">Maroon</Property></Object></DrumrollXmlDocument>");
            try
            {
                // A provider starting now, as at the program's start (the global one may have started in an earlier test).
                ThemeProvider provider = (ThemeProvider)Activator.CreateInstance(typeof(ThemeProvider), true);
                ThemeDefinition night = provider.ThemeDefinitions.Single(theme => theme.Name == "Night");
                Assert.Equal(Color.Maroon, night.GetStateBackColor(ValueState.Fault));
                Assert.Equal(night.WarningBackgroundColor, night.GetStateBackColor(ValueState.FaultOff));
                Assert.Equal(night.OkBackgroundColor, night.GetStateBackColor(ValueState.CoolOff));
                Assert.Equal(night.BackgroundColor, night.GetStateBackColor(ValueState.Missing));
                // The states a data item reports most: Ok in the theme's OK colours, Default as plain text.
                Assert.Equal(night.OkBackgroundColor, night.GetStateBackColor(ValueState.Ok));
                Assert.Equal(night.OkColor, night.GetStateForeColor(ValueState.Ok));
                Assert.Equal(night.BackgroundColor, night.GetStateBackColor(ValueState.Default));
                Assert.Equal(night.PrimaryTextColor, night.GetStateForeColor(ValueState.Default));
                // A readiness state in the colours of its kind; a value outside the states is refused.
                Assert.Equal(night.WarningBackgroundColor, night.GetStateBackColor(ValueState.NotReadyEnabled));
                Assert.Throws<InvalidOperationException>(() => night.GetStateBackColor((ValueState)99));

                // The "off" states blink, the disabled ones are drawn disabled.
                Assert.True(ThemeDefinition.GetStateBlinking(ValueState.SevereWarningOff));
                Assert.False(ThemeDefinition.GetStateBlinking(ValueState.OKOn));
                Assert.True(ThemeDefinition.GetStateDisabled(ValueState.OKOn));
                Assert.False(ThemeDefinition.GetStateDisabled(ValueState.Disabled));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
