/*
 * Covers the merge and compare views built from two tabs. The merge test ticks both tabs in the
 * selector dialog and checks that the merged tab holds every line and keeps tailing both files. It
 * also checks that each row takes its source tab's colour and that a hidden line stays hidden
 * across a rebuild until unhidden. The compare tests put a second file on the right side and run
 * the compare command. They check the aligned rows, the per-row status list the graph panel
 * shares, and the count of missing lines in the results dialog.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class MergeCompareTests
    {
        [Fact]
        public void MergedTabTailsBothSources()
        {
            using (var form = Ui.ShowMainForm())
            {
                var first = Ui.OpenTab(form, "a1", "a2");
                var second = Ui.OpenTab(form, "b1");
                // Queued before the menu click because the dialog is modal; the callback ticks the
                // first two tabs and accepts.
                Ui.AnswerDialog<MergeSelectorForm>(dialog =>
                {
                    var list = Ui.Get<CheckedListBox>(dialog, "mTabs");
                    list.SetItemChecked(0, true);
                    list.SetItemChecked(1, true);
                    dialog.AcceptButton.PerformClick();
                });
                Ui.Click(form, "mergeToolStripMenuItem_Click");
                var merged = form.MActivatedTab;
                Assert.Equal(TailType.MERGE_TAIL, merged._mLogPanel._mTailType);
                Assert.True(Ui.WaitFor(() => Ui.Rows(merged).Length == 3));
                // Sorted before comparing, since the order in which the two sources interleave is
                // not asserted.
                Assert.Equal(new[] { "a1", "a2", "b1" }, Ui.Rows(merged).OrderBy(x => x));

                Ui.Append(first._mLogPanel._mFilename, "a3");
                Ui.Append(second._mLogPanel._mFilename, "b2");
                Assert.True(Ui.WaitFor(() => Ui.Rows(merged).Length == 5));
                // Maps each row's text to the colour held in its Tag; ToDictionary also requires
                // every row text to be distinct, which these lines are.
                var colours = merged._mLogPanel._mlistview._mItemsCache.ToDictionary(form.Item2Text, i => ((MTailForm.ItemProperties)i.Tag).tabColor);
                Assert.Equal(first.BackColor, colours["a3"]);
                Assert.Equal(second.BackColor, colours["b2"]);
                Assert.NotEqual(colours["a3"], colours["b2"]);

                // a removed line stays removed in a rebuild, the other source's line of that number stays shown
                form.ReloadListview(merged);
                // Snapshot taken after a rebuild, used as the full expected list once the hidden
                // line is shown again.
                var shown = Ui.Rows(merged);
                var lv = merged._mLogPanel._mlistview;
                // The row is found by text because the interleaving of the two sources is not
                // fixed.
                lv.SelectedIndices.Add(lv._mItemsCache.FindIndex(i => form.Item2Text(i) == "a2"));
                Ui.Click(form, "removeSelectedLoglinesToolStripMenuItem_Click");
                form.ReloadListview(merged);
                Assert.Equal(shown.Where(x => x != "a2"), Ui.Rows(merged));
                Ui.Click(form, "unHideHiddenLoglinesToolStripMenuItem_Click");
                Assert.Equal(shown, Ui.Rows(merged));
            }
        }

        [Fact]
        public void CompareAlignsInsertedDeletedAndChangedLines()
        {
            using (var form = Ui.ShowMainForm())
            {
                Ui.OpenTab(form, "one", "two", "three", "four");
                // The right file has "new" inserted after "one", "three" changed to "THREE", and
                // "four" missing.
                form.MVisibleTabRight = form.FileLogTab(new[] { Ui.TempLog("one", "new", "two", "THREE") }, false, false, null, Preferences.Side.Right, false);
                // Waits until the right tab has loaded all four lines, so the compare sees the
                // whole file.
                Assert.True(Ui.WaitFor(() => form.MVisibleTabRight._mLogPanel._mlistview._mItemsCache.Count == 4));
                Ui.AnswerDialog<Form>(dialog => dialog.Close(), dialog => dialog.Text == "Compare results");
                Ui.Click(form, "compareTabsToolStripMenuItem_Click");

                var left = Ui.Get<TabControlDnD>(form, "fileTabsL").TabPages.Cast<ExtendedTabPage>().Single(t => t._mLogPanel._mTailType == TailType.COMPARE_TAIL);
                var right = left._mLinkTab;
                // Each side gets an empty row where the other has a line it lacks, so both sides
                // have five rows that line up by index: the left pads at 1 for "new" and the right
                // pads at 4 for "four".
                Assert.Equal(new[] { "one", "", "two", "three", "four" }, Ui.Rows(left));
                Assert.Equal(new[] { "one", "new", "two", "THREE", "" }, Ui.Rows(right));
                // Row 1 (left empty) is Left, row 3 (texts differ) is Both, row 4 (right empty) is
                // Right, and equal rows are None.
                Assert.Equal(new[] { MTailForm.ResultStatus.None, MTailForm.ResultStatus.Left, MTailForm.ResultStatus.None, MTailForm.ResultStatus.Both, MTailForm.ResultStatus.Right },
                             left.graphResults.Select(r => r.resultStatus).ToArray());
                // The graph panel holds the very same list instance as the compare tab.
                Assert.Same(left.graphResults, Ui.Get<GraphPanel>(form, "graphPanel").graphResults);
            }
        }

        [Fact]
        public void CompareReportsEachMissingLineOnce()
        {
            using (var form = Ui.ShowMainForm())
            {
                string report = null;
                form.MVisibleTabLeft = Ui.OpenTab(form, "one", "two", "three", "four");
                // Only "one" and "four" are on the right, so "two" and "three" are missing there
                // and the report must count 2.
                form.MVisibleTabRight = form.FileLogTab(new[] { Ui.TempLog("one", "four") }, false, false, null, Preferences.Side.Right, false);
                Assert.True(Ui.WaitFor(() => form.MVisibleTabRight._mLogPanel._mlistview._mItemsCache.Count == 2));
                // Reads the first label before closing; report stays null until then, which the
                // wait below relies on.
                Ui.AnswerDialog<Form>(dialog => { report = Ui.All(dialog).OfType<Label>().First().Text; dialog.Close(); }, dialog => dialog.Text == "Compare results");
                Ui.Click(form, "compareTabsToolStripMenuItem_Click");
                Assert.True(Ui.WaitFor(() => report != null));
                Assert.Contains("Number of missing lines Right:\t2", report);
            }
        }
    }
}
