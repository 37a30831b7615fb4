using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms;
using Xunit;

namespace EvroRia.Tests
{
    public class WindowsFormsTests
    {
        [Fact]
        public void HoveringThePlacesBarShowsItsTip()
        {
            using (Form form = new Form())
            {
                PlacesBar bar = new PlacesBar();
                form.Controls.Add(bar);
                // The form is shown so the bar has a window handle. A tooltip only pops up for a
                // shown control.
                form.Show();
                // What StartInfoTip does when the pointer reaches a place, then the pointer entering the bar.
                ToolTip tips = (ToolTip)typeof(PlacesBar).GetField("buttonTooltips", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
                tips.SetToolTip(bar, "Troubleshooting");
                tips.Active = true;
                bool shown = false;
                tips.Popup += (s, e) => shown = true;
                // The protected handler is invoked directly instead of moving the real pointer.
                typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
                // The tip appears after its delay, through window messages, so the check waits
                // while messages are processed.
                Assert.True(TestForms.Pump(() => shown));
                // Pending messages are drained before the form is disposed.
                Application.DoEvents();
            }
        }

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

        [Fact]
        public void WizardMovesBetweenPagesSkippingAndRefusing()
        {
            using (WizardControl wizard = new WizardControl())
            {
                WizardPage first = new WizardPage(), skipped = new WizardPage(), last = new WizardPage();
                wizard.Pages.Add(first);
                wizard.Pages.Add(skipped);
                wizard.Pages.Add(last);
                // A page that sets Skip is passed over in the direction of travel.
                skipped.SetActive += (s, e) => e.Skip = true;
                bool refuseBack = true;
                // The lambda captures the variable, so changing refuseBack later changes the
                // answer.
                last.WizardBack += (s, e) => e.Cancel = refuseBack;

                wizard.SetActivePage(0);
                wizard.MoveNext();
                Assert.Same(last, wizard.ActivePage);
                Assert.False(first.Visible);

                wizard.MoveBack();
                // A cancelled WizardBack leaves the active page where it was.
                Assert.Same(last, wizard.ActivePage);
                refuseBack = false;
                wizard.MoveBack();
                Assert.Same(first, wizard.ActivePage);

                // Ends that ask to be skipped, with no page beyond them: the move stops there.
                first.SetActive += (s, e) => e.Skip = true;
                last.SetActive += (s, e) => e.Skip = true;
                wizard.MoveNext();
                Assert.Same(last, wizard.ActivePage);
                wizard.MoveBack();
                Assert.Same(first, wizard.ActivePage);
            }
        }

        [Fact]
        public void RecentFilesKeepsTheNewestFirstAndRemembersThem()
        {
            // GetTempFileName creates the files, so each one exists when it is added.
            string[] files = Enumerable.Range(0, 3).Select(i => Path.GetTempFileName()).ToArray();
            try
            {
                ToolStripMenuItem menu = new ToolStripMenuItem();
                // Capacity 2: only the two newest entries are kept.
                RecentFiles recent = new RecentFiles(menu, "RecentFilesTest", "File", 2);
                foreach (string file in files)
                {
                    recent.AddRecentFile(file);
                }
                // Adding an entry again moves it to the front instead of adding a duplicate.
                recent.AddRecentFile(files[1]);
                // A file that does not exist is not added.
                recent.AddRecentFile(Path.Combine(Path.GetTempPath(), "missing.DrumrollLog"));
                // Newest first: files[1], re-added last, then files[2]. files[0] fell out at
                // capacity 2.
                Assert.Equal(new[] { files[1], files[2] }, menu.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text).ToArray());

                File.Delete(files[1]);
                ToolStripMenuItem again = new ToolStripMenuItem();
                // A second instance with the same names reads the saved list back and leaves out
                // files that no longer exist.
                new RecentFiles(again, "RecentFilesTest", "File", 2);
                Assert.Equal(new[] { files[2] }, again.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text).ToArray());
            }
            finally
            {
                foreach (string file in files)
                {
                    // File.Delete does not throw for the file already deleted above.
                    File.Delete(file);
                }
            }
        }

        private sealed class SearchableForm : Form, ISearchable
        {
            public readonly List<string> Searches = new List<string>();
            public bool CanSearch { get { return true; } }
            public bool Search(string searchText, bool caseSensitive, FindMode direction)
            {
                // Text and direction are recorded so the order of calls can be checked.
                Searches.Add(searchText + " " + direction);
                return true;
            }
        }

        [Fact]
        public void FindBarSearchesItsForm()
        {
            using (SearchableForm form = new SearchableForm())
            {
                FindBar bar = new FindBar();
                form.Controls.Add(bar);
                bar.Find(FindMode.Next);
                // Before the form is shown and before any text is entered, Find makes no search.
                Assert.Empty(form.Searches);

                // The text box is wide enough to see what is typed.
                form.Show();
                ToolStripTextBox findText = bar.Items.OfType<ToolStripTextBox>().First();
                // Bounds are only laid out once the form is shown.
                Assert.True(findText.Bounds.Width >= 100);
                findText.Text = "pump";
                bar.Find(FindMode.Next);
                bar.Find(FindMode.Previous);
                Assert.Equal(new[] { "pump Next", "pump Previous" }, form.Searches);
            }
        }
    }
}
