/*
 * Tests the view options of a log tab: hex view, reverse order, the Δt column with a time stamp
 * offset, date-time and level filters, grouping and hiding lines. The logcat tests share four
 * lines whose format is chosen through the format menu handler and read cells by column key from
 * the list view's item cache. Each test changes the view through the form's click handlers and
 * checks the rows that were rebuilt.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class ViewOptionTests
    {
        /// <summary>
        /// The times step by 1.500 s, 1.500 s and 1.000 s, and the levels are I, W, D and E, which
        /// the delta, window and level tests rely on.
        /// </summary>
        private static readonly string[] Logcat =
        {
            "12-14 03:13:30.000  1234  1240 I A: start",
            "12-14 03:13:31.500  1234  1240 W B: slow",
            "12-14 03:13:33.000  1234  1240 D C: detail",
            "12-14 03:13:34.000  1234  1240 E D: failed"
        };

        private static ExtendedTabPage OpenLogcat(MTailForm form)
        {
            var tab = Ui.OpenTab(form, Logcat);
            Ui.Call(form, "Item_Click", Ui.Get<ToolStripMenuItem>(form, "formatToolStripMenuItem").DropDownItems["LogCatThreadTime"], EventArgs.Empty);
            return tab;
        }

        /// <summary>
        /// Reads cells from _mItemsCache instead of the visible rows, picking the sub item by the
        /// index of the column with the given key.
        /// </summary>
        private static string[] Column(ExtendedTabPage tab, string column)
        {
            var lv = tab._mLogPanel._mlistview;
            return lv._mItemsCache.Select(i => i.SubItems[lv.Columns.IndexOfKey(column)].Text).ToArray();
        }

        [Fact]
        public void HexViewShowsTheBytes()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "AZ");
                Ui.Click(form, "showHexAsciiToolStripMenuItem_Click");
                Assert.Equal(new[] { "41 5A 0A " }, Ui.Rows(tab));
                Ui.Click(form, "showHexAsciiToolStripMenuItem_Click");
                Assert.Equal(new[] { "AZ" }, Ui.Rows(tab));
            }
        }

        [Fact]
        public void ReverseOrderShowsTheNewestLineFirst()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "a", "b", "c");
                Ui.Click(form, "reverseOrderToolStripMenuItem_Click");
                Assert.Equal(new[] { "c", "b", "a" }, Ui.Rows(tab));
                Ui.Append(tab._mLogPanel._mFilename, "d", "e");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 5));
                Assert.Equal(new[] { "e", "d", "c", "b", "a" }, Ui.Rows(tab));
                Ui.Click(form, "reverseOrderToolStripMenuItem_Click");
                Assert.Equal(new[] { "a", "b", "c", "d", "e" }, Ui.Rows(tab));
            }
        }

        [Fact]
        public void DeltaColumnAndTimeStampOffset()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = OpenLogcat(form);
                // Each delta is the time from the line above, and the first line has 0: 31.500 −
                // 30.000 = 1.500, 33.000 − 31.500 = 1.500, 34.000 − 33.000 = 1.000.
                Assert.Equal(new[] { "00:00:00.000", "00:00:01.500", "00:00:01.500", "00:00:01.000" }, Column(tab, "Δt"));
                form.SetTimeStampOffset(tab, TimeSpan.FromHours(1));
                // An offset of one hour moves 03:13:30.000 to 04:13:30.000 in the Time column.
                Assert.Equal("04:13:30.000", Column(tab, "Time")[0]);
                // A Δt filter of at least "1500" is expected to keep exactly the two rows with a
                // 1.500 s delta, dropping 0 and 1.000, so the value counts as milliseconds here;
                // ReloadListview applies the filter.
                tab._mLogPanel._mTabProperties.mFilter.Add(new Preferences.FilterProperties { mColumn = "Δt", mOperation = Preferences.eOperation.GREATEREQUAL, mFind = "1500" });
                form.ReloadListview(tab);
                Assert.Equal(new[] { "slow", "detail" }, Column(tab, "Message"));
            }
        }

        [Fact]
        public void DateTimeWindowKeepsTheLinesInsideIt()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = OpenLogcat(form);
                Ui.AnswerDialog<DateTimeFilterForm>(dialog =>
                {
                    // The window runs from 03:13:31 to 03:13:33.500, so only the lines at 31.500
                    // ("slow") and 33.000 ("detail") fall inside it.
                    Ui.Get<DateTimePicker>(dialog, "mFrom").Value = DateTime.Today + new TimeSpan(0, 3, 13, 31);
                    Ui.Get<DateTimePicker>(dialog, "mTo").Value = DateTime.Today + new TimeSpan(0, 3, 13, 33, 500);
                    dialog.AcceptButton.PerformClick();
                });
                Ui.Click(form, "filterOnDateTimeToolStripMenuItem_Click");
                Assert.Equal(new[] { "slow", "detail" }, Column(tab, "Message"));
            }
        }

        [Fact]
        public void MinimumLevelHidesLowerLevels()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = OpenLogcat(form);
                Ui.AnswerDialog<LevelForm>(dialog =>
                {
                    Ui.Get<ComboBox>(dialog, "mLevel").SelectedItem = Preferences.eLogLevel.WARNING;
                    dialog.AcceptButton.PerformClick();
                });
                Ui.Click(form, "selectMinVisibleLogLevelToolStripMenuItem_Click");
                Assert.Equal(new[] { "W", "E" }, Column(tab, "Level"));
            }
        }

        [Fact]
        public void GroupConditionMarksItsLines()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = OpenLogcat(form);
                tab._mLogPanel._mlistview.SelectedIndices.Add(1);
                Ui.Click(form, "groupSubToolStripMenuItem_Click");
                // marked is a deferred query, so the later Assert enumerates the item cache again.
                var marked = tab._mLogPanel._mlistview._mItemsCache.Select(i => ((MTailForm.ItemProperties)i.Tag).bGroup);
                Assert.Equal(new[] { false, true, false, false }, marked);
                // the condition is the line's own text, not its shifted time
                form.SetTimeStampOffset(tab, TimeSpan.FromHours(1));
                Ui.Click(form, "reverseOrderToolStripMenuItem_Click");
                // After reversing, the grouped "slow" line moves from index 1 to index 2, and the
                // shifted time does not stop it from matching.
                Assert.Equal(new[] { false, false, true, false }, marked);
            }
        }

        [Fact]
        public void UnhideRestoresRemovedLinesInOrder()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "one", "two", "three", "four");
                var lv = tab._mLogPanel._mlistview;
                lv.SelectedIndices.Add(1);
                lv.SelectedIndices.Add(2);
                // Removes "two" and "three" from view, which must enable the unhide item.
                Ui.Click(form, "removeSelectedLoglinesToolStripMenuItem_Click");
                Assert.Equal(new[] { "one", "four" }, Ui.Rows(tab));
                Assert.True(Ui.Get<ToolStripMenuItem>(form, "unHideHiddenLoglinesToolStripMenuItem").Enabled);
                // a rebuild keeps them hidden
                Ui.Click(form, "reverseOrderToolStripMenuItem_Click");
                Ui.Click(form, "reverseOrderToolStripMenuItem_Click");
                Assert.Equal(new[] { "one", "four" }, Ui.Rows(tab));
                Ui.Click(form, "unHideHiddenLoglinesToolStripMenuItem_Click");
                Assert.Equal(new[] { "one", "two", "three", "four" }, Ui.Rows(tab));
                // after a clear no earlier line stays hidden: the new line 2 is shown
                lv.SelectedIndices.Clear();
                lv.SelectedIndices.Add(1);
                Ui.Click(form, "removeSelectedLoglinesToolStripMenuItem_Click");
                // Turning off the confirmation lets the clear run without a dialog.
                Preferences.Instance.mGlobalSettings.mConfirmClear = false;
                // The line at index 1 was removed just before the clear; the new "six" at index 1
                // must still show.
                Ui.Click(form, "clearWindowToolStripMenuItem_Click");
                Ui.Append(tab._mLogPanel._mFilename, "five", "six");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2));
                Ui.Click(form, "reverseOrderToolStripMenuItem_Click");
                Assert.Equal(new[] { "six", "five" }, Ui.Rows(tab));
            }
        }
    }
}
