/*
 * Turns one raw log line into a list view row and runs the per-row checks and side effects on it.
 * A row's sub-items are laid out as item text, note, tag, then the log format's columns from index
 * 3 on; the other steps find their columns from this layout through mFirstDynamicColumnIndex or
 * the list view's column keys. The steps reject a row by returning null or false, rewrite its
 * sub-items in place, or record data for the plot, statistics, guard and group views. GetTimeStamp
 * is shared by the date filter, the time offset and the Δt steps, and RuleMatches with Compare
 * serve the notify rules and the Δt filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TailExpert.Utils;

namespace TailExpert
{
    /// <summary>The steps each line of a batch goes through before it becomes a row (see AddLogLines).</summary>
    public partial class MTailForm
    {
        /// <summary>
        /// Splits a line into the tab's format columns after the note and line number columns.
        /// Returns the number of columns parsed; a line the format does not match (a continuation
        /// line) gets the placeholder in every column but the last, which holds the line, and 0.
        /// </summary>
        private int RunLogFormat(ExtendedTabPage tab, string line, string tag, ref ListViewItem item)
        {
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            // The note column starts empty; the tag goes into the next column, so the format's
            // columns begin at sub-item 3.
            item.SubItems.Add(string.Empty);
            item.SubItems.Add(tag);
            // A format with no columns still gets one column, which then holds the whole line.
            int columns = Math.Max(1, format.mColumns.Count);
            string[] values = null;
            // A regular expression takes precedence over the delimiter: when one is set and fails
            // to match, the line is not split on the delimiter as well.
            if (!string.IsNullOrEmpty(format.mRegEx))
            {
                var match = Regex.Match(line, format.mRegEx);
                if (match.Success)
                {
                    // Group 0 (the whole match) is skipped, so each capture group becomes one
                    // column; for example "(\d+) (\w+)" on "12 INFO" gives "12" and "INFO".
                    values = Enumerable.Range(1, match.Groups.Count - 1).Select(i => match.Groups[i].Value).ToArray();
                }
            }
            else if (format.mSplitDelimiter.Length > 0)
            {
                // With delimiter "|" and 3 columns, "a|b|c|d" splits into 4 parts and gives "a",
                // "b" and "c|d": the surplus parts are joined back into the last column with the
                // first delimiter.
                var parts = line.Split(format.mSplitDelimiter, StringSplitOptions.None);
                // Fewer parts than columns counts as no match, so the line is treated as a
                // continuation line.
                if (parts.Length >= columns)
                {
                    values = parts.Take(columns - 1).Concat(new[] { string.Join(format.mSplitDelimiter[0], parts.Skip(columns - 1)) }).ToArray();
                }
            }
            int parsed = 0;
            if (values != null)
            {
                for (int i = 0; i < columns; i++)
                {
                    // When there are fewer groups than columns, the remaining columns are left
                    // empty; groups beyond the column count are not shown but still count in the
                    // return value.
                    item.SubItems.Add(i < values.Length ? values[i] : string.Empty);
                }
                parsed = values.Length;
            }
            else
            {
                // A continuation line keeps the same column count as a parsed line, so the row
                // lines up with the rows around it.
                for (int i = 0; i < columns - 1; i++)
                {
                    item.SubItems.Add(Preferences.Instance.mGlobalSettings.mFormatPlaceholder);
                }
                item.SubItems.Add(line);
            }
            // When time stamps or dates are parsed, one more empty column is reserved after the
            // format's columns.
            if (format.mParseTimeStamp || format.mParseDate)
            {
                item.SubItems.Add(string.Empty);
            }
            return parsed;
        }

        /// <summary>Shows the application name in place of the process id of an Android log line.</summary>
        private string RunTidLookup(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            // The lookup only runs for an Android tab that has a process table and a PID column
            // inside the row; otherwise the row is left as it is.
            if (tab._mLogPanel._mTag is AdbProperties adb && adb.PIDIndex >= 0 && adb.PIDIndex < item.SubItems.Count && adb.ProcessTable != null)
            {
                // The column text is trimmed because the table is keyed by the bare id, while
                // padded columns carry spaces.
                string pid = item.SubItems[adb.PIDIndex].Text.Trim();
                if (adb.ProcessTable.TryGetValue(pid, out string name))
                {
                    item.SubItems[adb.PIDIndex].Text = name;
                }
            }
            // Only the row's column changes; the line text is passed on unchanged.
            return line;
        }

        /// <summary>The time stamp of a row from its date and time columns, or null.</summary>
        private static DateTime? GetTimeStamp(ExtendedTabPage tab, ListViewItem item, out int column)
        {
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            // The time stamp column is counted from the first format column; with mTimeStampColumn
            // 0 and mFirstDynamicColumnIndex 3 the text is read from sub-item 3. A negative
            // setting means the format has no time stamp.
            column = format.mTimeStampColumn >= 0 ? format.mTimeStampColumn + format.mFirstDynamicColumnIndex : -1;
            if (column < 0 || column >= item.SubItems.Count)
            {
                return null;
            }
            string text = item.SubItems[column].Text;
            // The exact format is tried first, then a lenient parse in the invariant culture, so a
            // column that differs slightly from the format can still yield a time.
            if (DateTime.TryParseExact(text, format.mTimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time) ||
                DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                int dateColumn = format.mDateColumn >= 0 ? format.mDateColumn + format.mFirstDynamicColumnIndex : -1;
                if (format.mParseDate && dateColumn >= 0 && dateColumn < item.SubItems.Count &&
                    DateTime.TryParseExact(item.SubItems[dateColumn].Text, format.mDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    // The day comes from the date column and the time of day from the time stamp
                    // column; if the date column is missing or does not parse, the time stamp's
                    // own date is kept.
                    time = date.Date + time.TimeOfDay;
                }
                return time;
            }
            return null;
        }

        /// <summary>The row when its time stamp lies in every active date-time range of the tab, else null.</summary>
        private ListViewItem RunDateTimeFilter(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            // Inactive ranges are ignored; with no active range every row passes.
            var filters = tab._mLogPanel._mTabProperties.mDateTimeFilter.Where(f => f.mActive).ToList();
            if (filters.Count == 0)
            {
                return item;
            }
            var time = GetTimeStamp(tab, item, out _);
            if (time == null)
            {
                // A row without a readable time stamp, such as a continuation line, is kept rather
                // than dropped.
                return item;
            }
            foreach (var f in filters)
            {
                // Both bounds are inclusive, and the row must lie inside every active range, so
                // several ranges act as their intersection.
                if (time.Value < f.mFrom || time.Value > f.mTo)
                {
                    return null;
                }
            }
            return item;
        }

        /// <summary>The level text of the row when its level is at least the tab's minimum level, else null.</summary>
        private string RunLogLevel(ExtendedTabPage tab, string line, string tag, ref ListViewItem item)
        {
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            int column = format.mLevelColumn + format.mFirstDynamicColumnIndex;
            // An empty string, not null, means the row has no level and is kept.
            if (format.mLevelColumn < 0 || column >= item.SubItems.Count)
            {
                return string.Empty;
            }
            string text = item.SubItems[column].Text.Trim();
            if (!format.mLevelStrings.TryGetValue(text, out var level))
            {
                // A level text the format does not know is kept and returned as it stands.
                return text;
            }
            // A level with no entry in mLevelActive counts as switched on.
            bool active = !format.mLevelActive.TryGetValue(level, out bool on) || on;
            // Null tells the caller to drop the row: either the level is switched off or it is
            // below the tab's minimum.
            return active && level >= format.mActiveLogLevel ? text : null;
        }

        /// <summary>
        /// Whether the rule matches the text. The operation applies to a rule on one column: numbers
        /// are compared when RegEx is on and both sides are numbers (hex with an 'x'), text
        /// otherwise; a range takes "low-high" from the last word of the find text and the first
        /// number in the text.
        /// </summary>
        private static bool RuleMatches(Preferences.FilterProperties rule, string text, bool oneColumn, out string matched)
        {
            int count = rule.mMatchCount;
            // The match count goes in and out by reference and is written back, so each call
            // updates the rule's running count.
            bool match = StringUtils.MatchString(text, rule.mFind, rule.mMatchCase, rule.mRegEx, ref count, out matched);
            rule.mMatchCount = count;
            // The comparison operations only apply to a rule on one column; a rule on the whole
            // line always uses a plain contains match.
            var operation = oneColumn ? rule.mOperation : Preferences.eOperation.CONTAINS;
            if (operation == Preferences.eOperation.CONTAINSNOT)
            {
                match = !match;
            }
            else if (operation >= Preferences.eOperation.BETWEEN)
            {
                // Every operation from BETWEEN on in the enum's order is treated as a range. For
                // find text "value 10-20" the bounds are 10 and 20, and text "t=15ms" yields 15,
                // so BETWEEN matches; anything other than exactly two bounds does not match.
                var bounds = rule.mFind.Trim().Split(' ').Last().Split('-', ',');
                match = bounds.Length == 2 && TryNumber(Regex.Match(text, @"[+-]?\d+[\.]?\d*").Value, out double value) && TryNumber(bounds[0], out double low) && TryNumber(bounds[1], out double high) && Compare(operation, value, low, high);
            }
            else if (operation != Preferences.eOperation.CONTAINS)
            {
                // Numbers are compared only when RegEx is on and both sides parse; otherwise the
                // sign of string.Compare is compared with 0, so with text "b" and find "a",
                // GREATER matches because 1 > 0.
                match = rule.mRegEx && TryNumber(text, out double value) && TryNumber(rule.mFind, out double find)
                    ? Compare(operation, value, find, find)
                    : Compare(operation, string.Compare(text, rule.mFind), 0, 0);
            }
            // Invert is applied last and flips the result of any operation.
            return rule.mInvert ? !match : match;
        }

        private static bool TryNumber(string text, out double number)
        {
            try
            {
                // Any 'x' in the text switches to base 16, where Convert accepts a "0x" prefix, so
                // "0x1F" gives 31; all other text is parsed as a decimal in the invariant culture.
                number = text.IndexOfAny(new[] { 'x', 'X' }) >= 0 ? Convert.ToInt64(text.Trim(), 16) : double.Parse(text, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                // A failed parse gives 0 and false, so callers treat the rule as not matching
                // instead of failing.
                number = 0;
                return false;
            }
        }

        /// <summary>Whether the value stands to the bounds as the operation says; the single-value operations use low.</summary>
        private static bool Compare(Preferences.eOperation operation, double value, double low, double high)
        {
            // The single-value operations compare with low only; the range operations use both
            // bounds.
            switch (operation)
            {
                case Preferences.eOperation.GREATER: return value > low;
                case Preferences.eOperation.SMALLER: return value < low;
                case Preferences.eOperation.GREATEREQUAL: return value >= low;
                case Preferences.eOperation.SMALLEREQUAL: return value <= low;
                case Preferences.eOperation.EQUAL: return value == low;
                case Preferences.eOperation.NOTEQUAL: return value != low;
                // BETWEEN and OUTSIDE exclude the bounds; their INCLUDING forms include them.
                case Preferences.eOperation.BETWEEN: return value > low && value < high;
                case Preferences.eOperation.BETWEENINCLUDING: return value >= low && value <= high;
                case Preferences.eOperation.OUTSIDE: return value < low || value > high;
                case Preferences.eOperation.OUTSIDEINCLUDING: return value <= low || value >= high;
                // CONTAINS and any other operation accept the value.
                default: return true;
            }
        }

        private int RuleColumn(ExtendedTabPage tab, Preferences.FilterProperties rule)
        {
            // An unknown column name also gives -1 from IndexOfKey, so such a rule falls back to
            // the whole line, as "All Columns" does.
            return rule.mColumn == "All Columns" ? -1 : tab._mLogPanel._mlistview.Columns.IndexOfKey(rule.mColumn);
        }

        /// <summary>Applies the tab's active translate rules to the row's columns and returns the translated line.</summary>
        private string RunReplace(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            // Active rules run in list order, and each rule works on the output of the rules
            // before it.
            foreach (var rule in tab._mLogPanel._mTabProperties.mReplace.Where(r => r.mActive && !string.IsNullOrEmpty(r.mFind)))
            {
                var options = rule.mMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                // Find text that is not a regular expression is escaped so it is replaced
                // literally.
                string pattern = rule.mRegEx ? rule.mFind : Regex.Escape(rule.mFind);
                int column = RuleColumn(tab, rule);
                try
                {
                    if (column < 0)
                    {
                        // A rule on all columns rewrites the line and then each format column
                        // separately, so the row and the returned line stay alike.
                        line = Regex.Replace(line, pattern, rule.mReplace ?? string.Empty, options);
                        for (int i = 3; i < item.SubItems.Count; i++)
                        {
                            item.SubItems[i].Text = Regex.Replace(item.SubItems[i].Text, pattern, rule.mReplace ?? string.Empty, options);
                        }
                    }
                    else if (column < item.SubItems.Count)
                    {
                        string old = item.SubItems[column].Text;
                        item.SubItems[column].Text = Regex.Replace(old, pattern, rule.mReplace ?? string.Empty, options);
                        // The line is brought in line with the column by replacing every
                        // occurrence of the column's old text in it.
                        line = line.Replace(old, item.SubItems[column].Text);
                    }
                }
                catch (ArgumentException ex)
                {
                    // A bad pattern or empty text is logged and only that rule is skipped; later
                    // rules still run.
                    log.Error("Exception: " + ex.Message);
                }
            }
            return line;
        }

        /// <summary>Colours the row when an active notify rule matches it; true when one did.</summary>
        private bool RunNotification(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            // The first matching active rule wins; later rules are not tried for this row.
            foreach (var rule in tab._mLogPanel._mTabProperties.mNotify.Where(r => r.mActive && !string.IsNullOrEmpty(r.mFind)))
            {
                int column = RuleColumn(tab, rule);
                // A one-column rule whose column lies beyond the row is tested against empty text.
                string text = column < 0 ? line : column < item.SubItems.Count ? item.SubItems[column].Text : string.Empty;
                if (RuleMatches(rule, text, column >= 0, out _))
                {
                    // The notify colours are kept in the row's properties as well as set on the
                    // row itself.
                    var props = (ItemProperties)item.Tag;
                    props.bNotify = true;
                    props.bgNotifyColor = rule.mBgColor;
                    props.fgNotifyColor = rule.mFgColor;
                    item.BackColor = rule.mBgColor;
                    item.ForeColor = rule.mFgColor;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Shifts the row's time stamp by the tab's offset.</summary>
        private void AdjustTimeStamp(ExtendedTabPage tab, ref ListViewItem item, TimeSpan delta)
        {
            // A zero offset leaves the text exactly as it was, without reformatting it.
            if (delta == TimeSpan.Zero)
            {
                return;
            }
            var time = GetTimeStamp(tab, item, out int column);
            if (time != null)
            {
                // The shifted time is written back in the format's time stamp format, so a stamp
                // read by the lenient parse comes back reformatted.
                item.SubItems[column].Text = (time.Value + delta).ToString(tab._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Fills the Δt column with the time since the previous line and returns this line's time stamp.</summary>
        private DateTime CalculateTimeStampDelta(ExtendedTabPage tab, ref ListViewItem item, DateTime previous)
        {
            var time = GetTimeStamp(tab, item, out _);
            if (time == null)
            {
                // A row without a time stamp passes on the previous time, so the next stamped row
                // measures from the last row that had one.
                return previous;
            }
            int column = tab._mLogPanel._mlistview.Columns.IndexOfKey("Δt");
            // Rows without the Δt column, or too short to hold it, get no value, though their time
            // still becomes the new previous time.
            if (column > 0 && column < item.SubItems.Count)
            {
                // The first stamped row, which has no previous time, shows a zero delta.
                var delta = previous == DateTime.MinValue ? TimeSpan.Zero : time.Value - previous;
                // The sign goes before the absolute value: 1.5 s shows as "00:00:01.500" and -250
                // ms as "-00:00:00.250". Whole days are not shown.
                item.SubItems[column].Text = (delta < TimeSpan.Zero ? "-" : string.Empty) + delta.Duration().ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
            }
            return time.Value;
        }

        /// <summary>Whether the row passes the tab's active filters on the Δt column (bounds in milliseconds).</summary>
        private bool RunTimeStampDeltaFilter(ExtendedTabPage tab, string tag, string line, ref ListViewItem item)
        {
            int column = tab._mLogPanel._mlistview.Columns.IndexOfKey("Δt");
            // Only active filter rules on the Δt column are checked here.
            foreach (var rule in tab._mLogPanel._mTabProperties.mFilter.Where(r => r.mActive && r.mColumn == "Δt"))
            {
                // A rule is skipped, not failed, when the row has no readable Δt value.
                if (column < 0 || column >= item.SubItems.Count || !TimeSpan.TryParse(item.SubItems[column].Text, CultureInfo.InvariantCulture, out TimeSpan span))
                {
                    continue;
                }
                double delta = span.TotalMilliseconds;
                // Bounds are the find text's numbers split on spaces, commas or semicolons; a rule
                // with any part that is not a number is skipped.
                var bounds = rule.mFind.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.TryParse(x, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double bound) ? bound : double.NaN).ToArray();
                if (bounds.Length == 0 || bounds.Any(double.IsNaN))
                {
                    continue;
                }
                // A single bound serves as both low and high. For find "100, 500" with BETWEEN, a
                // Δt of 250 ms passes and 600 ms fails.
                double low = bounds[0], high = bounds.Length > 1 ? bounds[1] : bounds[0];
                bool pass = Compare(rule.mOperation, delta, low, high);
                // Invert turns a pass into a rejection, and the first rule the row fails rejects
                // it.
                if (rule.mInvert ? pass : !pass)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Adds the value each active plot rule takes from the line to the tab's plot data.</summary>
        private void RunPlotter(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            // Only tabs that have plot settings collect data.
            if (!Preferences.Instance.mPlotProperties.TryGetValue(tab, out var plot))
            {
                return;
            }
            int lineNr = ((ItemProperties)item.Tag).mLineNr;
            // The lock is shared with the chart, which reads the same dataset.
            lock (PlotForm.lockChart)
            {
                // The chart matches data to rules by position, so the data keeps the rules' order.
                if (plot.mPlotItems.mDataset.Count != plot.mPlotSettings.Count)
                {
                    // Existing data is kept for each rule, and a rule with no data yet gets an
                    // empty list labelled with its pattern. The rebuild only happens when the
                    // counts differ.
                    var dataset = plot.mPlotSettings.ToDictionary(x => x.Key, x => plot.mPlotItems.mDataset.TryGetValue(x.Key, out var d) ? d : new KeyValuePair<string, List<KeyValuePair<int, object>>>(x.Value.mRegEx, new List<KeyValuePair<int, object>>()));
                    plot.mPlotItems.mDataset.Clear();
                    foreach (var d in dataset)
                    {
                        plot.mPlotItems.mDataset.Add(d.Key, d.Value);
                    }
                }
                foreach (var setting in plot.mPlotSettings)
                {
                    if (!setting.Value.mActive)
                    {
                        continue;
                    }
                    int column = string.IsNullOrEmpty(setting.Value.mColumn) ? -1 : tab._mLogPanel._mlistview.Columns.IndexOfKey(setting.Value.mColumn);
                    // An empty or unknown column name makes the rule read the whole line.
                    string text = column >= 0 && column < item.SubItems.Count ? item.SubItems[column].Text : line;
                    Match match;
                    try
                    {
                        match = Regex.Match(text, setting.Value.mRegEx);
                    }
                    catch (ArgumentException)
                    {
                        // As in StringUtils.MatchString, an invalid pattern simply does not match.
                        continue;
                    }
                    if (!match.Success)
                    {
                        continue;
                    }
                    // The first capture group is preferred, so "temp=(\d+)" on "temp=42" plots 42;
                    // without groups the whole match is used.
                    string value = match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
                    // NumberStyles.Any also accepts signs, thousands separators and currency
                    // symbols in the invariant culture.
                    if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double number))
                    {
                        continue;
                    }
                    // Each point pairs the row's line number with the value.
                    plot.mPlotItems.mDataset[setting.Key].Value.Add(new KeyValuePair<int, object>(lineNr, number));
                }
            }
        }

        /// <summary>Counts the line for each enabled keyword of the tab it holds.</summary>
        private void RunStatistics(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            if (!Preferences.Instance.mStatisticsProperties.TryGetValue(tab, out var statistics))
            {
                return;
            }
            int lineNr = ((ItemProperties)item.Tag).mLineNr;
            foreach (var s in statistics.mStatistics)
            {
                // Matching ignores case, and a statistic with no find text uses its own key as the
                // keyword; one line can count for several keywords.
                if (s.Value.mEnabled && line.IndexOf(string.IsNullOrEmpty(s.Value.mFind) ? s.Key : s.Value.mFind, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Only line numbers are recorded, one per matching line.
                    s.Value.mDot.Add(lineNr);
                }
            }
        }

        /// <summary>Re-arms every active guard event whose expected text is in the line.</summary>
        private void RunGuard(ExtendedTabPage tab, string line, ref ListViewItem item)
        {
            var guard = tab._mLogPanel._mTabProperties.mGuard;
            // An inactive guard leaves its events untouched.
            if (!guard.mActive)
            {
                return;
            }
            // Runs inside AddLogLines, whose caller already holds _mMutexGuard.
            var now = DateTime.Now;
            foreach (var e in guard.mEvents.Values.Where(x => x.mActive && !string.IsNullOrEmpty(x.mName)))
            {
                // The event name must appear with exact case.
                if (line.IndexOf(e.mName, StringComparison.Ordinal) >= 0)
                {
                    // Matching re-arms the event: the reference time becomes now, and the full
                    // reload interval counts down again from it.
                    e.mRefTime = now;
                    e.mTimeout = now + e.mTimeoutReload;
                    e.mTimeRemaining = e.mTimeoutReload;
                }
            }
        }

        /// <summary>Marks the rows from the given index on that start a group (they hold a group condition) and records each group's rows.</summary>
        private void RunAutoGroup(ExtendedTabPage tab, int firstGroupIndex, ExtendedListView lv)
        {
            var conditions = tab._mLogPanel._mTabProperties.mGroupConditions;
            if (conditions.Count == 0 || lv == null)
            {
                return;
            }
            // Rows before the first group start belong to no group.
            int groupStart = -1;
            var texts = LineTexts(tab);
            for (int i = Math.Max(0, firstGroupIndex); i < lv._mItemsCache.Count; i++)
            {
                var props = (ItemProperties)lv._mItemsCache[i].Tag;
                // The stored line text is matched, and the row's own text is used only for rows
                // with no stored line.
                string text = texts.TryGetValue(props.mKey, out var own) ? own : Item2Text(lv._mItemsCache[i]);
                props.bGroup = conditions.Any(c => text.IndexOf(c, StringComparison.Ordinal) >= 0);
                if (props.bGroup)
                {
                    groupStart = props.mLineNr;
                    // A group start replaces any list already recorded for that line number, so
                    // scanning the same rows again does not add them twice.
                    tab._mLogPanel._mGroupProperties[groupStart] = new List<int>();
                }
                else if (groupStart >= 0)
                {
                    // Each row after a group start is recorded under that start until the next
                    // start.
                    tab._mLogPanel._mGroupProperties[groupStart].Add(props.mLineNr);
                }
            }
        }

        /// <summary>Each line's own text by its key: what the view (order, time offset, Δt) does not change.</summary>
        private static Dictionary<string, string> LineTexts(ExtendedTabPage tab)
        {
            var texts = new Dictionary<string, string>();
            foreach (var line in tab._mLogPanel._mLogText)
            {
                // The text is copied into a dictionary so each row can be looked up by its key.
                texts[line.Key] = line.Value;
            }
            return texts;
        }

        /// <summary>Adds one line as a row of an output view (a filter's own tab).</summary>
        private void AddLineToListview(ExtendedListView lv, string line, bool plainText, bool reverse, string lineCount)
        {
            // The line count serves as the row's line number text and as its key.
            var item = new ListViewItem(string.Empty) { Tag = new ItemProperties { mLineNrStr = lineCount, mKey = lineCount, bVisible = true } };
            // A line count that is not a number leaves the line number at 0.
            int.TryParse(lineCount, out ((ItemProperties)item.Tag).mLineNr);
            item.SubItems.Add(string.Empty);
            item.SubItems.Add(lineCount);
            item.SubItems.Add(line);
            // In reverse mode the new row goes to the top, so the newest line is shown first.
            if (reverse)
            {
                lv._mItemsCache.Insert(0, item);
            }
            else
            {
                lv._mItemsCache.Add(item);
            }
            // The virtual list size must follow the cache before the view is redrawn, or the new
            // row would not be shown.
            lv.SetVirtualListSize(lv._mItemsCache.Count);
            lv.Invalidate();
        }
    }
}
