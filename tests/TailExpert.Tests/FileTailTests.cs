/*
 * Follows plain log files opened with FileLogTab. The tests cover history and appended lines,
 * pausing, splitting by a logcat format, goto, clear, close, text with ß and umlauts, a file cut
 * shorter, and the time threshold for small appends. Each test writes its log with Ui.TempLog and
 * reads the shown texts with Ui.Rows. The tests wait with Ui.WaitFor because the tail adds rows on
 * its own timer, not at once. Global settings in Preferences.Instance outlive a test, so the tests
 * that change a count or threshold restore it in finally.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class FileTailTests
    {
        [Fact]
        public void OpenedFileShowsHistoryThenAppendedLinesAndPauseHoldsThem()
        {
            var path = Ui.TempLog("first", "second", "third");
            using (var form = Ui.ShowMainForm())
            {
                var tab = form.FileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 3));
                // The history arrives in file order, one row per line.
                Assert.Equal(new[] { "first", "second", "third" }, Ui.Rows(tab));

                Ui.Append(path, "fourth", "fifth");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 5));
                Assert.Equal("fifth", Ui.Rows(tab).Last());

                // The handler is invoked directly with the left pause button as sender. The first
                // call pauses the tab.
                Ui.Call(form, "toolStripButtonPause_Click", Ui.Get<ToolStripButton>(form, "toolStripButtonPauseLeft"), System.EventArgs.Empty);
                Ui.Append(path, "sixth");
                // Assert.False: during 1.5 s the appended line must not show while the tab is
                // paused.
                Assert.False(Ui.WaitFor(() => Ui.Rows(tab).Length > 5, 1500));

                // The second call resumes. The held line must then appear, which shows it was
                // kept, not dropped.
                Ui.Call(form, "toolStripButtonPause_Click", Ui.Get<ToolStripButton>(form, "toolStripButtonPauseLeft"), System.EventArgs.Empty);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 6));
                Assert.Equal("sixth", Ui.Rows(tab).Last());
            }
        }

        [Fact]
        public void FormatMenuSplitsLinesIntoTheFormatsColumns()
        {
            // The colon after the tag ends the Tag column, and the rest of the line becomes the
            // Message.
            var path = Ui.TempLog("12-14 03:13:30.123  1234  1240 I ActivityManager: Start proc", "12-14 03:13:31.000  1234  1240 E Camera: failed");
            using (var form = Ui.ShowMainForm())
            {
                var tab = form.FileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2));
                var menu = Ui.Get<ToolStripMenuItem>(form, "formatToolStripMenuItem").DropDownItems["LogCatThreadTime"];
                // Picking the format re-splits the rows already loaded. The cache is then checked
                // until both rows are rebuilt.
                Ui.Call(form, "Item_Click", menu, System.EventArgs.Empty);

                var lv = tab._mLogPanel._mlistview;
                Assert.True(Ui.WaitFor(() => lv._mItemsCache.Count == 2));
                var row = lv._mItemsCache[1];
                Assert.Equal("E", row.SubItems[lv.Columns.IndexOfKey("Level")].Text);
                Assert.Equal("Camera", row.SubItems[lv.Columns.IndexOfKey("Tag")].Text);
                Assert.Equal("failed", row.SubItems[lv.Columns.IndexOfKey("Message")].Text);
                // The second row shows "2", so the Line column counts from 1.
                Assert.Equal("2", row.SubItems[lv.Columns.IndexOfKey("Line")].Text);
            }
        }

        [Fact]
        public void GoToLineSelectsTheLineClearEmptiesTheViewAndCloseRemovesTheTab()
        {
            var path = Ui.TempLog(Enumerable.Range(1, 50).Select(i => "line " + i).ToArray());
            using (var form = Ui.ShowMainForm())
            {
                var tab = form.FileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 50));

                Ui.AnswerDialog<GotoForm>(dialog =>
                {
                    // The number is set before the dialog is accepted, so the goto handler reads
                    // 20.
                    Ui.Get<NumericUpDown>(dialog, "UpDwnLineNr").Value = 20;
                    dialog.AcceptButton.PerformClick();
                });
                Ui.Click(form, "gotoToolStripMenu_Click");
                var lv = tab._mLogPanel._mlistview;
                Assert.Equal("line 20", form.Item2Text(lv._mItemsCache[lv.SelectedIndices[0]]));

                // with Scroll off, lines after a clear show from the top
                lv.EnsureVisible(49);
                // The handler is invoked with the Scroll-all button as sender, and the next line
                // checks that it turned scrolling off.
                Ui.Call(form, "toolStripButtonScroll_Click", Ui.Get<ToolStripButton>(form, "toolStripButtonScrollAll"), EventArgs.Empty);
                Assert.False(tab._mLogPanel._mScroll);
                // Turned off so that Clear empties the view without asking first.
                Preferences.Instance.mGlobalSettings.mConfirmClear = false;
                Ui.Click(form, "clearWindowToolStripMenuItem_Click");
                Assert.Empty(Ui.Rows(tab));
                Ui.Append(path, "after clear");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 1));
                // TopItem is null when the list is empty, and null does not equal 0, so this also
                // checks that the new row exists.
                Assert.Equal(0, lv.TopItem?.Index);

                // in the one-pane layout Close, then Close all, from a row of the last tab leave the window running
                Ui.OpenTab(form, "second");
                var last = Ui.OpenTab(form, "third");
                // After this toggle, all three tabs are expected in fileTabsL.
                Ui.Click(form, "sideBySidePanelToolStripMenuItem_Click");
                var tabs = Ui.Get<TabControlDnD>(form, "fileTabsL");
                // Focus on a tab's list view is what tells Close which tab to remove.
                last._mLogPanel._mlistview.Focus();
                Ui.Click(form, "closeToolStripMenuItem_Click");
                Assert.Equal(2, tabs.TabCount);
                ((ExtendedTabPage)tabs.SelectedTab)._mLogPanel._mlistview.Focus();
                // The remaining tabs are closed from a row of the selected one, and the count must
                // reach 0 while the form stays up.
                Ui.Click(form, "closeAllToolStripMenuItem_Click");
                Assert.Equal(0, tabs.TabCount);
            }
        }

        [Fact]
        public void TextWithoutMarkKeepsItsCharactersAndHistoryStartsOnALineAlsoAfterTruncation()
        {
            // Every line contains ß and umlauts, and "+" and "-", so any change to the characters
            // makes it differ from the lines written.
            var lines = Enumerable.Range(1, 20).Select(i => "größe+" + i + "-x line " + i).ToArray();
            var path = Ui.TempLog(lines);
            using (var form = Ui.ShowMainForm())
            {
                var settings = Preferences.Instance.mGlobalSettings;
                int scroll = settings.mNumScrollLines;
                // With only 5 scroll lines, the history begins part way into the file, so a row
                // cut in the middle of a line would fail the checks below.
                settings.mNumScrollLines = 5;
                try
                {
                    var tab = form.FileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false);
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Contains(lines[19])));
                    // Empty rows are skipped. Every other row must equal one whole line of the
                    // file.
                    Assert.All(Ui.Rows(tab).Where(r => r.Length > 0), r => Assert.Contains(r, lines));

                    // a shorter file in its place is indexed again and its last lines show
                    System.IO.File.WriteAllText(path, string.Join("\n", Enumerable.Range(1, 8).Select(i => "new " + i)) + "\n");
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Contains("new 8")));
                    // "new 6" is checked as well as "new 8", so more than the last line must show
                    // after the file is read again.
                    Assert.Contains("new 6", Ui.Rows(tab));
                }
                finally
                {
                    settings.mNumScrollLines = scroll;
                }
            }
        }

        [Fact]
        public void FewAppendedLinesShowOnceTheTimeThresholdPasses()
        {
            var path = Ui.TempLog("first");
            using (var form = Ui.ShowMainForm())
            {
                var settings = Preferences.Instance.mGlobalSettings;
                int threshold = settings.mFileTimeThreshold;
                // 1000 ms, and restored in finally.
                settings.mFileTimeThreshold = 1000;
                try
                {
                    var tab = form.FileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false);
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 1));
                    // The condition never holds, so this only passes the 1 s threshold before the
                    // append.
                    Ui.WaitFor(() => false, 1000);
                    Ui.Append(path, "second");
                    // The single appended line must still show within 5 s, although it is too
                    // little for a batch.
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2, 5000));
                }
                finally
                {
                    settings.mFileTimeThreshold = threshold;
                }
            }
        }
    }
}
