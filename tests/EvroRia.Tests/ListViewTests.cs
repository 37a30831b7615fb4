using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms;
using Xunit;

namespace EvroRia.Tests
{
    public class ListViewTests
    {
        // A ListViewEx with two columns on a shown form: Engine (Speed, Torque (Peak)), Brakes.
        private static ListViewEx CreateTree(Form form, out ListViewExGroupItem engine, out ListViewExGroupItem torque)
        {
            ListViewEx list = new ListViewEx();
            list.Columns.Add("Name", 120);
            list.Columns.Add("Value", 120);
            form.Controls.Add(list);
            // Shown, so the list has a handle and its cells have bounds for the edit tests to
            // measure.
            form.Show();
            // The second string is the Value column. Groups that have no value of their own get
            // "".
            engine = new ListViewExGroupItem(new[] { "Engine", "" });
            list.Items.Add(engine);
            // Children added to a group already in the list show straight away as rows below it,
            // as the first assertion expects.
            engine.Add(new ListViewExGroupItem(new[] { "Speed", "1200 rpm" }));
            torque = new ListViewExGroupItem(new[] { "Torque", "80 Nm" });
            engine.Add(torque);
            torque.Add(new ListViewExGroupItem(new[] { "Peak", "310 Nm" }));
            list.Items.Add(new ListViewExGroupItem(new[] { "Brakes", "" }));
            return list;
        }

        private static string[] Rows(ListView list)
        {
            // Only the rows on the list, in display order. Children of a collapsed group are not
            // among them.
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void GroupItemsShowTheirChildrenAsRowsWhileExpanded()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                // Rows run depth first: each group is followed by all its expanded descendants
                // before its next sibling.
                Assert.Equal(new[] { "Engine", "Speed", "Torque", "Peak", "Brakes" }, Rows(list));

                engine.Collapse();
                Assert.Equal(new[] { "Engine", "Brakes" }, Rows(list));
                Assert.False(engine.Expanded);
                // The grandchild stays a child of its still-expanded group, off the list.
                Assert.True(torque.Expanded);
                // Off the list, the item has no ListView, though it keeps its own expanded state.
                Assert.Null(torque.ListView);

                engine.Expand();
                Assert.Equal(new[] { "Engine", "Speed", "Torque", "Peak", "Brakes" }, Rows(list));

                list.CollapseAll();
                Assert.Equal(new[] { "Engine", "Brakes" }, Rows(list));
                // ExpandAll brings back the grandchild Peak as well.
                list.ExpandAll();
                Assert.Equal(new[] { "Engine", "Speed", "Torque", "Peak", "Brakes" }, Rows(list));

                // A child added while sorting is held, as the fault and parameter lists add theirs, goes below its
                // last sibling's own rows.
                list.LockSorting();
                // Oil lands after Peak, below Torque's own child, and not straight after Torque.
                // UnlockSorting must follow every LockSorting.
                engine.Add(new ListViewExGroupItem(new[] { "Oil", "3 bar" }));
                Assert.Equal(new[] { "Engine", "Speed", "Torque", "Peak", "Oil", "Brakes" }, Rows(list));
                list.UnlockSorting();
            }
        }

        [Fact]
        public void ArrowKeysCollapseAndExpandTheFocusedGroupAndHandlersMayRefuse()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                // OnKeyDown is not public, so reflection calls it as a key press would.
                MethodInfo keyDown = typeof(ListViewEx).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
                // The arrow keys act on the focused item, so Engine takes the focus first.
                engine.Focused = true;

                keyDown.Invoke(list, new object[] { new KeyEventArgs(Keys.Left) });
                Assert.Equal(new[] { "Engine", "Brakes" }, Rows(list));
                keyDown.Invoke(list, new object[] { new KeyEventArgs(Keys.Right) });
                Assert.Equal(new[] { "Engine", "Speed", "Torque", "Peak", "Brakes" }, Rows(list));

                torque.ExpandCollapseItem += (s, e) => e.Cancel = true;
                // The cancelling handler keeps Torque expanded.
                torque.Collapse();
                Assert.True(torque.Expanded);
                // A group that is not collapsible ignores Collapse, so all five rows stay.
                engine.Collapsible = false;
                engine.Collapse();
                Assert.Equal(5, list.Items.Count);
            }
        }

        [Fact]
        public void InPlaceEditWritesTheCellBackUnlessCancelled()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                // Only column 1, the values, may be edited.
                list.EditableColumn = 1;
                string edited = null;
                list.AfterItemEdit += (s, e) => edited = e.ValueAsText;

                // Row 2 is Torque in the expanded order Engine, Speed, Torque.
                list.StartEdit(2, 1);
                Assert.True(list.InEdit);
                TextBox box = list.Controls.OfType<TextBox>().Single();
                Assert.Equal("80 Nm", box.Text);
                // The box covers the cell it edits, so what is typed can be seen.
                Rectangle cell = torque.SubItems[1].Bounds;
                Assert.Equal(cell.Width, box.Width);
                // The box starts one pixel left of the cell and has the same width.
                Assert.Equal(cell.Left - 1, box.Left);
                box.Text = "95 Nm";
                list.EndEdit(false);
                Assert.False(list.InEdit);
                Assert.Equal("95 Nm", edited);
                Assert.Equal("95 Nm", torque.SubItems[1].Text);

                list.StartEdit(2, 1);
                list.Controls.OfType<TextBox>().Last().Text = "0 Nm";
                // Cancelled: the text is dropped and the cell keeps "95 Nm".
                list.EndEdit(true);
                Assert.Equal("95 Nm", torque.SubItems[1].Text);
            }
        }

        [Fact]
        public void AShownListFillsBetweenBeginUpdateAndEndUpdateAndEditsItsLastRows()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                // As FaultList and ListParameter fill theirs: more rows than the list has laid out.
                list.BeginUpdate();
                for (int i = 0; i < 40; i++)
                {
                    ListViewExGroupItem code = new ListViewExGroupItem(new[] { "Code " + i, "" });
                    list.Items.Add(code);
                    code.Add(new ListViewExGroupItem(new[] { "Mode", i.ToString() }));
                }
                list.EndUpdate();
                form.Refresh();
                // Five rows from the tree plus 40 groups of two rows each: 5 + 80 = 85.
                Assert.Equal(85, list.Items.Count);

                list.EditableColumn = 1;
                // Row 84, the last Mode row, lies below the rows first laid out, so the box must
                // still take that cell's bounds.
                list.StartEdit(84, 1);
                Assert.Equal(list.Items[84].SubItems[1].Bounds.Width, list.Controls.OfType<TextBox>().Single().Width);
                list.EndEdit(true);
            }
        }

        [Fact]
        public void AfterItemEditHandlerMayRefuseTheNewText()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                list.EditableColumn = 1;
                // Empty text is refused, so the cell keeps its old value and the edit still ends.
                list.AfterItemEdit += (s, e) => e.Cancel = e.ValueAsText.Length == 0;

                list.StartEdit(2, 1);
                list.Controls.OfType<TextBox>().Single().Text = "";
                list.EndEdit(false);
                Assert.False(list.InEdit);
                Assert.Equal("80 Nm", torque.SubItems[1].Text);
            }
        }

        [Fact]
        public void SearchFindsARowInACollapsedGroupAndShowsIt()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                engine.Collapse();
                ISearchable searchable = list;

                // "310" matches Peak's Value cell, which is hidden while Engine is collapsed.
                // Finding it expands Engine and focuses and selects Peak.
                Assert.True(searchable.Search("310", false, FindMode.Next));
                ListViewExGroupItem peak = (ListViewExGroupItem)torque.Children[0];
                Assert.True(engine.Expanded);
                Assert.Same(peak, list.FocusedItem);
                Assert.True(peak.Selected);
            }
        }

        [Fact]
        public void SearchRunsEitherWayAndClearsTheFocusWhenNothingMatches()
        {
            using (Form form = new Form())
            {
                ListViewEx list = CreateTree(form, out ListViewExGroupItem engine, out ListViewExGroupItem torque);
                // With nothing focused the search starts at the first row.
                Assert.Null(list.FocusedItem);
                // With false the match ignores case, so "ENGINE" finds "Engine".
                Assert.True(list.Search("ENGINE", false, FindMode.Next));
                Assert.Same(engine, list.FocusedItem);

                // Items[3] is Peak, so the Previous search moves up to Speed.
                list.Items[3].Focused = true;

                Assert.True(list.Search("SPEED", false, FindMode.Previous));
                Assert.Equal("Speed", list.FocusedItem.Text);
                // With true the match keeps case, so "SPEED" finds nothing and the focus is
                // cleared.
                Assert.False(list.Search("SPEED", true, FindMode.Next));
                Assert.Null(list.FocusedItem);
            }
        }
    }
}
