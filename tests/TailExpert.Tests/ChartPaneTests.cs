/*
 * Tests the analysis panes on the tcConfig pages of the main form: guard, keyword statistics,
 * plotter, level counts and the graph wizard. Each test opens a small log with Ui.OpenTab and
 * brings the pane's page forward with ShowPage. It fills the pane's private controls, found by
 * name through Ui.Get, and invokes the pane's handler through Ui.Call. It then reads the results
 * back from Preferences.Instance, whose per-tab properties are keyed by the tab. The statistics
 * and plotter tests also reload the file, to show that their counts are not doubled.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class ChartPaneTests
    {
        private static void ShowPage(MTailForm form, string page)
        {
            // Only the selected page is changed here. Each test then finds the pane through its
            // own form field.
            Ui.Get<TabControl>(form, "tcConfig").SelectedTab = Ui.Get<TabPage>(form, page);
        }

        [Fact]
        public void GuardFiresWhenItsLineIsLateAndReArmsWhenItComes()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "start");
                ShowPage(form, "tpGuard");
                var pane = Ui.Get<GuardForm>(form, "_mGuardForm");
                Ui.Get<TextBox>(pane, "mName").Text = "heartbeat";
                // A one-second guard on a file whose only line is "start" must fire within the 5 s
                // wait below.
                Ui.Get<NumericUpDown>(pane, "mSeconds").Value = 1;
                // With auto reset off, the guard stays fired until a matching line arrives, and
                // that arrival is what the last assertion waits for.
                Ui.Get<CheckBox>(pane, "mAutoReset").Checked = false;
                Ui.Call(pane, "AddEvent");
                // Single throws unless AddEvent created exactly one event.
                var guard = tab._mLogPanel._mTabProperties.mGuard.mEvents.Values.Single();

                Assert.True(Ui.WaitFor(() => tab._mLogPanel._mTabProperties.mMessages.Any(m => m.Contains("heartbeat")), 5000));
                // A fired guard turns the tab's caption red.
                Assert.Equal(System.Drawing.Color.Red, tab.ForeColor);

                Ui.Append(tab._mLogPanel._mFilename, "heartbeat ok");
                // Re-arming shows as an mTimeout moved into the future.
                Assert.True(Ui.WaitFor(() => guard.mTimeout > DateTime.Now));
            }
        }

        [Fact]
        public void StatisticsCountTheKeywordsAndChartThem()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "alpha 1", "beta 2", "alpha 3");
                ShowPage(form, "tpStatistics");
                var pane = Ui.Get<StatisticsForm>(form, "_mStatisticsForm");
                Ui.Get<TextBox>(pane, "mKeyword").Text = "alpha";
                Ui.Call(pane, "AddKeyword");
                Ui.Get<TextBox>(pane, "mKeyword").Text = "beta";
                Ui.Call(pane, "AddKeyword");
                var statistics = Preferences.Instance.mStatisticsProperties[tab].mStatistics;
                // The keywords are added after the lines were read, so the refresh is what counts
                // the lines already in the tab.
                form.RefreshActiveTab();
                Assert.Equal(new[] { 1, 3 }, statistics["alpha"].mDot);
                Assert.Equal(new[] { 2 }, statistics["beta"].mDot);
                var points = Ui.Get<System.Windows.Forms.DataVisualization.Charting.Chart>(Ui.Get<StatForm>(pane, "mChart"), "chart").Series["Stat"].Points;
                // The Stat series has one point per keyword, in the order they were added: alpha
                // has 2 hits and beta has 1.
                Assert.Equal(new[] { 2.0, 1.0 }, points.Select(p => p.YValues[0]));
                // Reload file counts the lines once, as the first open did
                Ui.Click(form, "reloadFileToolStripMenuItem_Click");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 3));
                // The numbers stay 1 and 3 after the reload, not 1, 3, 1, 3.
                Assert.Equal(new[] { 1, 3 }, statistics["alpha"].mDot);
            }
        }

        [Fact]
        public void PlotterCollectsTheValuesInLineOrderAndAPointGoesToItsLine()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "v=10", "noise", "v=30", "v=20");
                ShowPage(form, "tpPlotter");
                var pane = Ui.Get<PlotForm>(form, "_mPlotForm");
                Ui.Get<TextBox>(pane, "mName").Text = "v";
                Ui.Get<TextBox>(pane, "mRegEx").Text = @"v=(\d+)";
                Ui.Call(pane, "AddRule");
                form.RefreshActiveTab();
                var data = Preferences.Instance.mPlotProperties[tab].mPlotItems.mDataset["v"].Value;
                Assert.Equal(new[] { 1, 3, 4 }, data.Select(x => x.Key));
                // The values are the first regex group parsed as doubles. They keep line order
                // rather than being sorted, so 30 comes before 20.
                Assert.Equal(new object[] { 10.0, 30.0, 20.0 }, data.Select(x => x.Value));
                Assert.Equal(new[] { 10.0, 30.0, 20.0 }, Ui.Get<System.Windows.Forms.DataVisualization.Charting.Chart>(Ui.Get<ChartForm>(pane, "mChart"), "chart").Series["v"].Points.Select(p => p.YValues[0]));
                Ui.Click(form, "reloadFileToolStripMenuItem_Click");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 4));
                Assert.Equal(new[] { 1, 3, 4 }, data.Select(x => x.Key));

                // The key 3 is the line to jump to, and the selected row must be that line's text.
                Ui.Call(form, "GotoLine", tab, 3);
                var lv = tab._mLogPanel._mlistview;
                Assert.Equal("v=30", form.Item2Text(lv._mItemsCache[lv.SelectedIndices[0]]));

                // a tab without plot rules clears the chart and its legends; back on this tab the plot has its legend again
                Ui.OpenTab(form, "x");
                ((TabControl)tab.Parent).SelectedTab = tab;
                // The legend named after the rule "v" is rebuilt once the tab is selected again.
                Assert.NotNull(Ui.Get<System.Windows.Forms.DataVisualization.Charting.Chart>(Ui.Get<ChartForm>(pane, "mChart"), "chart").Legends.FindByName("v"));
            }
        }

        [Fact]
        public void LevelCountsForThePieMatchTheLines()
        {
            using (var form = Ui.ShowMainForm())
            {
                // Three lines in logcat threadtime form with the levels I, E and I.
                var tab = Ui.OpenTab(form, "12-14 03:13:30.123  1234  1240 I A: x", "12-14 03:13:31.000  1234  1240 E B: y", "12-14 03:13:32.000  1234  1240 I C: z");
                // Choosing the format from the menu is what splits the lines and fills the level
                // counts.
                Ui.Call(form, "Item_Click", Ui.Get<ToolStripMenuItem>(form, "formatToolStripMenuItem").DropDownItems["LogCatThreadTime"], EventArgs.Empty);
                var counts = tab._mLogPanel._mTabProperties.mLevelStatistics;
                Assert.Equal(2, counts[Preferences.eLogLevel.INFO]);
                Assert.Equal(1, counts[Preferences.eLogLevel.ERROR]);
                // WARNING must be readable with a count of 0 even though no line has that level.
                Assert.Equal(0, counts[Preferences.eLogLevel.WARNING]);
            }
        }

        [Fact]
        public void GraphWizardOkAddsAPlotRule()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "t 5", "t 7");
                Ui.AnswerDialog<GraphWizardForm>(dialog =>
                {
                    Ui.Get<TextBox>(dialog, "mName").Text = "numbers";
                    Ui.Get<ComboBox>(dialog, "mColumn").SelectedItem = "Message";
                    // The wizard is closed through its accept button, as a user would close it, so
                    // it goes through the dialog's own OK path.
                    dialog.AcceptButton.PerformClick();
                });
                Ui.Click(form, "graphWizardToolStripMenuItem_Click");
                var plot = Preferences.Instance.mPlotProperties[tab];
                Assert.Equal("Message", plot.mPlotSettings["numbers"].mColumn);
                // No regex is typed in, yet 5 and 7 come out of "t 5" and "t 7" in the Message
                // column.
                Assert.Equal(new object[] { 5.0, 7.0 }, plot.mPlotItems.mDataset["numbers"].Value.Select(x => x.Value));
            }
        }
    }
}
