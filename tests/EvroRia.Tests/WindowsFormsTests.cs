using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using Xunit;

namespace EvroRia.Tests
{
    public class WindowsFormsTests
    {
        [Fact]
        public void TrackBarReportsItsValueAndWhoSetIt()
        {
            using (CustomTrackBar trackBar = new CustomTrackBar())
            {
                trackBar.Minimum = 0;
                trackBar.Maximum = 10;
                trackBar.SmallChange = 1;
                List<ValueChangedEventArgs> changes = new List<ValueChangedEventArgs>();
                trackBar.ValueChanged += (s, e) => changes.Add(e);

                trackBar.Value = 9.5;
                typeof(CustomTrackBar).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(trackBar, new object[] { new KeyEventArgs(Keys.Right) });
                trackBar.Value = 42;

                Assert.Equal(3, changes.Count);
                Assert.Equal(TrackBarAction.ByCode, changes[0].Action);
                Assert.Equal(9.5, changes[0].NewValue);
                Assert.Equal(TrackBarAction.ByUserEvent, changes[1].Action);
                Assert.Equal(10, changes[1].NewValue);
                // Out of range: clamped to the maximum, still reported.
                Assert.Equal(TrackBarAction.ByCode, changes[2].Action);
                Assert.Equal(10, trackBar.Value);
            }
        }
    }
}
