using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class PaneTests
    {
        /// <summary>
        /// Clearing first matters: Add alone would extend the current selection, and the command
        /// would then act on several rows.
        /// </summary>
        private static void Select(ExtendedTabPage tab, int index)
        {
            var lv = tab._mLogPanel._mlistview;
            lv.SelectedIndices.Clear();
            lv.SelectedIndices.Add(index);
        }

        [Fact]
        public void BookmarkIsListedFiltersTheViewAndIsRemoved()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "one", "two", "three", "four");
                Select(tab, 1);
                Ui.Click(form, "toggleBookmarkToolStripMenuItem_Click");
                Select(tab, 3);
                Ui.Click(form, "toggleBookmarkToolStripMenuItem_Click");
                // Rows 1 and 3 give line keys 2 and 4.
                Assert.Equal(new[] { 2, 4 }, tab._mLogPanel._mTabProperties.mBookmarks.Keys);
                // The bookmarked row carries image index 1 in its Tag.
                Assert.Equal(1, ((MTailForm.ItemProperties)tab._mLogPanel._mlistview._mItemsCache[1].Tag).mBookMarkImageIndex);

                Ui.Get<TabControl>(form, "tcConfig").SelectedTab = Ui.Get<TabPage>(form, "tpBookmark");
                var pane = Ui.Get<SourceFilesForm>(form, "_mBookmarkForm");
                var list = Ui.Get<ExtendedListView>(pane, "mListView");
                Assert.Equal(new[] { "2", "4" }, list._mItemsCache.Select(i => i.Text));
                // Contains takes a line number, not a row index.
                Assert.True(pane.Contains(4));

                // Narrows the tab to the bookmarked lines, "two" and "four".
                Ui.Click(pane, "filterOnSelectedToolStripMenuItem_Click");
                Assert.Equal(new[] { "two", "four" }, Ui.Rows(tab));

                // the row of a bookmark whose line left the view removes that bookmark too
                Select(tab, 0);
                // Row 0 is now "two", bookmarked under key 2, and removing it takes the line out
                // of the view.
                Ui.Click(form, "removeSelectedLoglinesToolStripMenuItem_Click");
                // The pane list is rebuilt from the tab before its first entry, key 2, is selected
                // and removed.
                pane.UpdateListview(tab);
                list.SelectedIndices.Add(0);
                Ui.Click(pane, "removeToolStripMenuItem_Click");
                // Only key 4 is left, in the tab and in the pane alike.
                Assert.Equal(new[] { 4 }, tab._mLogPanel._mTabProperties.mBookmarks.Keys);
                Assert.Equal(new[] { "4" }, list._mItemsCache.Select(i => i.Text));

                Ui.Click(form, "clearBookmarksToolStripMenuItem_Click");
                Assert.Empty(tab._mLogPanel._mTabProperties.mBookmarks);
            }
        }

        [Fact]
        public void CommentStaysOnItsLineWhenEarlierLinesAreTrimmed()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "l1", "l2", "l3", "l4", "l5");
                // Saved so it can be put back at the end; a value of 5 keeps only five lines in
                // the view.
                int scrollLines = Preferences.Instance.mGlobalSettings.mNumScrollLines;
                Preferences.Instance.mGlobalSettings.mNumScrollLines = 5;
                Select(tab, 3);
                Ui.AnswerDialog<TextInputDialog>(dialog =>
                {
                    Ui.Get<TextBox>(dialog, "mText").Text = "look here";
                    dialog.AcceptButton.PerformClick();
                });
                Ui.Click(form, "addCommentToolStripMenuItem_Click");
                Assert.Single(Ui.Get<ListView>(Ui.Get<CommentForm>(form, "_mCommentForm"), "mList").Items);

                // Two more lines push "l1" and "l2" out of the five-line view; "l4" moves to row 1
                // but keeps key 4.
                Ui.Append(tab._mLogPanel._mFilename, "l6", "l7");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Last() == "l7"));
                Assert.Equal(new[] { "l3", "l4", "l5", "l6", "l7" }, Ui.Rows(tab));
                Assert.Equal("look here", tab._mLogPanel._mTabProperties.mCallouts[4].mText);
                var row = tab._mLogPanel._mlistview._mItemsCache[1];
                // The comment marker is image index 2 on the row that now holds "l4".
                Assert.Equal(2, ((MTailForm.ItemProperties)row.Tag).mCalloutImageIndex);

                Ui.Click(form, "clearCommentsToolStripMenuItem_Click");
                Assert.Empty(tab._mLogPanel._mTabProperties.mCallouts);
                Preferences.Instance.mGlobalSettings.mNumScrollLines = scrollLines;
            }
        }

        [Fact]
        public void DetailListsTheColumnsOfTheSelectedLine()
        {
            using (var form = Ui.ShowMainForm())
            {
                // A single line in the layout of the format named LogCatThreadTime; choosing that
                // format below splits it into columns.
                var tab = Ui.OpenTab(form, "12-14 03:13:30.123  1234  1240 I ActivityManager: Start proc");
                Ui.Call(form, "Item_Click", Ui.Get<ToolStripMenuItem>(form, "formatToolStripMenuItem").DropDownItems["LogCatThreadTime"], System.EventArgs.Empty);
                Select(tab, 0);
                // A fixed 200 ms pause lets the detail pane update from the selection before it is
                // read.
                Ui.WaitFor(() => false, 200);
                var detail = Ui.Get<ListView>(Ui.Get<DetailForm>(form, "_mDetailForm"), "mList");
                // Maps each detail row's name to the value in its second column.
                var rows = detail.Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[1].Text);
                // Line numbers are shown counted from 1.
                Assert.Equal("1", rows["Line"]);
                Assert.Equal("I", rows["Level"]);
                Assert.Equal("ActivityManager", rows["Tag"]);
                Assert.Equal("Start proc", rows["Message"]);
            }
        }

        [Fact]
        public void EngineStatusLineIsListedInTheMessagesPane()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "one");
                Ui.Click(form, "toolStripStatusMessages_Click");
                // Calls the status handler directly with an engine event argument for the tab.
                Ui.Call(form, "PrintStatusLine", new TailEngine.PrintStatusLineEventArgs(tab, "connection lost", 1000));
                Assert.True(Ui.WaitFor(() => tab._mLogPanel._mTabProperties.mMessages.Contains("connection lost")));
                var list = Ui.Get<ListView>(Ui.Get<MessagesForm>(form, "_mMessagesForm"), "listView");
                Assert.Equal("connection lost", list.Items[0].Text);
                // The earlier click on the status messages label is what shows the messages panel.
                Assert.True(Ui.Get<Panel>(form, "panelMessages").Visible);
            }
        }
    }
}
