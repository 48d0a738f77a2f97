/*
 * Exercises the filter, notify, replace and find panes on a small tab, the rule export and import
 * round trip, and the text matcher StringUtils.MatchString. Rules added through Ui.AddRule take
 * effect on the active tab at once, so each assertion reads the rows straight afterwards. In the
 * operation test the lines are first split into columns by choosing the LogCatThreadTime format.
 * There, rules.Clear between cases empties the tab's filter list so each rule is checked on its
 * own.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class RulePaneTests
    {
        /// <summary>
        /// Two alpha lines, one beta and one gamma, so every rule below has a known number of hits.
        /// </summary>
        private static readonly string[] Lines = { "alpha 1", "beta 2", "alpha 3", "gamma 4" };

        [Fact]
        public void FilterKeepsMatchingLinesInvertTheOthersAndNewViewGetsACopy()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, Lines);
                var pane = Ui.Get<RuleListForm>(form, "_mFilterForm");
                // newView also opens an output window, which must get its own copy of the filtered
                // rows.
                Ui.AddRule(pane, "alpha", newView: true);
                Assert.Equal(new[] { "alpha 1", "alpha 3" }, Ui.Rows(tab));
                var output = tab._mLogPanel._mOutputWindows.Values.Single();
                Assert.Equal(new[] { "alpha 1", "alpha 3" }, Ui.Rows(output));

                // The rule is inverted in place and reapplied, so only the lines it does not match
                // are shown.
                tab._mLogPanel._mTabProperties.mFilter[0].mInvert = true;
                Ui.Click(form, "btnApply_Click");
                Assert.Equal(new[] { "beta 2", "gamma 4" }, Ui.Rows(tab));
                Assert.Equal("Filtered", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabelFilterStatus").Text);

                // The left filter button turns filtering off, bringing back every line.
                Ui.Call(form, "toolStripButtonFilter_Click", Ui.Get<ToolStripButton>(form, "toolStripButtonFilterLeft"), System.EventArgs.Empty);
                Assert.Equal(Lines, Ui.Rows(tab));
            }
        }

        [Fact]
        public void NotifyMarksTheMatchingRows()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, Lines);
                Ui.AddRule(Ui.Get<RuleListForm>(form, "_mNotifyForm"), "beta");
                // Lazy query over the rows with bNotify set in their Tag; it is evaluated anew at
                // each assert, so the later check sees the rule added after it.
                var marked = tab._mLogPanel._mlistview._mItemsCache.Where(i => ((MTailForm.ItemProperties)i.Tag).bNotify).Select(form.Item2Text);
                Assert.Equal(new[] { "beta 2" }, marked);
                // Notify only marks rows; none is hidden.
                Assert.Equal(Lines.Length, Ui.Rows(tab).Length);
                // a rule on one column keeps its operation
                Ui.AddRule(Ui.Get<RuleListForm>(form, "_mNotifyForm"), "alpha", column: "Message", operation: (int)Preferences.eOperation.CONTAINSNOT);
                // The CONTAINSNOT rule on Message marks the rows whose message lacks "alpha",
                // adding "gamma 4" to "beta 2".
                Assert.Equal(new[] { "beta 2", "gamma 4" }, marked);
            }
        }

        [Fact]
        public void TranslateReplacesTheMatchingText()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, Lines);
                // The match is replaced in the shown text of the matching rows only.
                Ui.AddRule(Ui.Get<RuleListForm>(form, "_mReplaceForm"), "alpha", replace: "omega");
                Assert.Equal(new[] { "omega 1", "beta 2", "omega 3", "gamma 4" }, Ui.Rows(tab));
                Assert.Equal("Replace", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabelReplaceStatus").Text);
            }
        }

        [Fact]
        public void FindListsTheHitsAndAClickGoesToTheLine()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, Lines);
                var config = Ui.Get<TabControl>(form, "tcConfig");
                config.SelectedTab = Ui.Get<TabPage>(form, "tpFind");
                var pane = Ui.Get<FindForm>(form, "_mFindForm");
                // Find returns the hit count, and "ALPHA" finds both alpha lines, so the search
                // here ignores case.
                Assert.Equal(2, pane.Find("ALPHA"));
                var results = Ui.Get<ListView>(pane, "mResults");
                results.Items[1].Selected = true;
                // Activating the second result selects its line, "alpha 3", in the tab.
                Ui.Call(pane, "Results_ItemActivate", results, System.EventArgs.Empty);
                var lv = tab._mLogPanel._mlistview;
                Assert.Equal("alpha 3", form.Item2Text(lv._mItemsCache[lv.SelectedIndices[0]]));
            }
        }

        [Fact]
        public void ExportedRulesImportAgain()
        {
            // Every checked field has a non-default value, so a field lost in the round trip fails
            // its assert.
            var rule = new Preferences.FilterProperties { mFind = "x", mOperation = Preferences.eOperation.BETWEEN, mInvert = true, mBgColor = System.Drawing.Color.Red };
            var path = System.IO.Path.GetTempFileName();
            MTailForm.ExportRules(new System.Collections.Generic.List<Preferences.FilterProperties> { rule }, path);
            var back = MTailForm.ImportRules(path).Single();
            Assert.Equal(rule.mFind, back.mFind);
            Assert.Equal(rule.mOperation, back.mOperation);
            Assert.True(back.mInvert);
            // Compared as ARGB values because a named Color and one rebuilt from its value are not
            // equal as Color.
            Assert.Equal(rule.mBgColor.ToArgb(), back.mBgColor.ToArgb());
        }

        [Fact]
        public void FilterOperationsAndMatchRules()
        {
            using (var form = Ui.ShowMainForm())
            {
                // Message values 5, 15 and 25, Tid values 1240 to 1260, and Pid 99 on the third
                // line let each operation pick out a known subset.
                var tab = Ui.OpenTab(form, "12-14 03:13:30.123  1234  1240 I A: 5", "12-14 03:13:31.000  1234  1250 E B: 15", "12-14 03:13:32.000  99  1260 W C: 25");
                Ui.Call(form, "Item_Click", Ui.Get<ToolStripMenuItem>(form, "formatToolStripMenuItem").DropDownItems["LogCatThreadTime"], System.EventArgs.Empty);
                var pane = Ui.Get<RuleListForm>(form, "_mFilterForm");
                var rules = tab._mLogPanel._mTabProperties.mFilter;
                // Reads the Message column of every shown row.
                string[] Messages() => tab._mLogPanel._mlistview._mItemsCache.Select(i => i.SubItems[tab._mLogPanel._mlistview.Columns.IndexOfKey("Message")].Text).ToArray();

                Ui.AddRule(pane, "E", column: "Level", operation: (int)Preferences.eOperation.EQUAL);
                Assert.Equal(new[] { "15" }, Messages());
                rules.Clear();
                // Tid at least 1250 keeps the rows with Tid 1250 and 1260, messages 15 and 25.
                Ui.AddRule(pane, "1250", column: "Tid", operation: (int)Preferences.eOperation.GREATEREQUAL, regEx: true);
                Assert.Equal(new[] { "15", "25" }, Messages());
                rules.Clear();
                // BETWEEN with "10-20" bounds the Message value, and only 15 lies inside it.
                Ui.AddRule(pane, "10-20", column: "Message", operation: (int)Preferences.eOperation.BETWEEN, regEx: true);
                Assert.Equal(new[] { "15" }, Messages());
                rules.Clear();
                // Pid not equal to 1234 keeps only the third line, whose Pid is 99.
                Ui.AddRule(pane, "1234", column: "Pid", operation: (int)Preferences.eOperation.NOTEQUAL);
                Assert.Equal(new[] { "25" }, Messages());
                // a Δt value that is no number bounds nothing
                rules.Clear();
                Ui.AddRule(pane, "abc", column: "Δt", operation: (int)Preferences.eOperation.GREATER);
                // All three rows stay.
                Assert.Equal(new[] { "5", "15", "25" }, Messages());
                // only the matched cell is left with "Only match"
                rules.Clear();
                // The box is checked only while the rule is added; the rule keeps the setting
                // after it is unchecked.
                Ui.Get<CheckBox>(pane, "mShowOnlyMatch").Checked = true;
                Ui.AddRule(pane, "E", column: "Level", operation: (int)Preferences.eOperation.EQUAL);
                Ui.Get<CheckBox>(pane, "mShowOnlyMatch").Checked = false;
                // The one row left has its Message cell emptied, while its Level cell still shows
                // "E".
                Assert.Equal(new[] { "" }, Messages());
                Assert.Equal("E", tab._mLogPanel._mlistview._mItemsCache[0].SubItems[tab._mLogPanel._mlistview.Columns.IndexOfKey("Level")].Text);

                // count is passed by ref and carried from call to call; it is reset before the
                // range cases.
                int count = 0;
                // "&&" requires every term, so the next two calls fail; "||" below needs only one
                // term.
                Assert.True(StringUtils.MatchString("foo bar", "foo && bar", false, false, ref count, out _));
                Assert.False(StringUtils.MatchString("foo", "foo && bar", false, false, ref count, out _));
                Assert.False(StringUtils.MatchString("foo bar", "foo && bar && baz", false, false, ref count, out _));
                Assert.True(StringUtils.MatchString("bar", "zzz || bar", false, false, ref count, out _));
                Assert.False(StringUtils.MatchString("foo bar", "^bar", false, false, ref count, out _));
                // With the third argument true the match is case-sensitive, so "FOO" does not
                // match "foo".
                Assert.False(StringUtils.MatchString("FOO", "foo", true, false, ref count, out _));
                // The fourth argument makes the pattern a regular expression.
                Assert.True(StringUtils.MatchString("id=42", "id=\\d+", false, true, ref count, out _));
                count = 0;
                // "START - END" is a range tracked through count: the START line opens it, a line
                // inside matches, and the END line itself does not match.
                Assert.True(StringUtils.MatchString("START here", "START - END", false, false, ref count, out _));
                Assert.True(StringUtils.MatchString("middle", "START - END", false, false, ref count, out _));
                Assert.False(StringUtils.MatchString("END", "START - END", false, false, ref count, out _));
                // range terms are plain text
                count = 0;
                // The "(" in "(start" is taken literally, so "(start here" opens the range.
                Assert.True(StringUtils.MatchString("(start here", "(start - end)", false, false, ref count, out _));
            }
        }
    }
}
