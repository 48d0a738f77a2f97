/*
 * Decides whether one incoming log line passes the filters of a tab, and applies the side effects
 * of the first filter that matches. RunFilter walks the tab's filter list in stored order. Each
 * active filter is tested either against the whole raw line ("All Columns") or against one parsed
 * cell of the ListViewItem. Cell tests use text matching, numeric comparison, hex comparison or
 * culture-sensitive string comparison. On the first match the line may be copied to the filter's
 * output tab and the row's cells may be reduced to the matched part, and the loop stops. Each
 * filter keeps mMatchCount and mLastMatch across calls, and the form field bExceptionMessageShown
 * limits error pop-ups to one for each run of failing calls.
 */
using log4net;
using Microsoft.Win32;
using PrimS.Telnet;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Threading;
using TailExpert.Properties;

namespace TailExpert
{
	public partial class MTailForm : Form
	{
        /// <summary>
        /// Returns true as soon as one active filter matches, and returns false on an exception. If
        /// every evaluated filter fails it returns the last filter's false. If no filter is
        /// evaluated, it returns the initial true. Example: filters A (inactive), B (fails), C
        /// (matches) give true and stop at C. With only B it returns false, and with only A it
        /// returns true. The line text, lineCount and item come from the caller; item's cells may
        /// be rewritten in place.
        /// </summary>
        private bool RunFilter(ExtendedTabPage tab, string lineCount, string line, ref ListViewItem item)
        {
            // Set when the first matching filter has applied its ShowOnlyMatch edit to the row.
            bool rowHandled = false;
            // Keeps the line from being added to more than one output tab in a single call.
            bool copiedToView = false;
            // Shared by all filters in the loop: MatchString overwrites it through its out
            // parameter, while the comparison branches append to whatever it already holds.
            string matchString = string.Empty;
            // Starts true, so a tab with no active filters (after the Δt exclusion) lets every
            // line pass.
            bool isMatch = true;
            // Stays -1 until a column filter looks up its index. It is not reset between filters,
            // so a later filter can see the index found by an earlier one.
            int columnIndex = -1;
            // Filters on the column keyed "Δt" are never evaluated here. The rest are taken in the
            // order they are stored in mFilter.
            foreach (Preferences.FilterProperties filter in from x in tab._mLogPanel._mTabProperties.mFilter
                                                            where x.mColumn != "Δt"
                                                            select x)
            {
                // Any exception raised while testing this filter ends the whole call through the
                // catch below, for example Convert.ToInt64 on text that is not hex.
                try
                {
                    // Skipping an inactive filter leaves isMatch as the previous filter set it.
                    if (!filter.mActive)
                    {
                        continue;
                    }
                    // Exact, case-sensitive comparison with the sentinel column name "All
                    // Columns". Such a filter tests the raw line instead of a cell.
                    if (string.Compare(filter.mColumn, "All Columns") == 0)
                    {
                        // The running count is copied into a local, passed by ref and written
                        // back, so the filter's own counter accumulates across calls.
                        int matchCount = filter.mMatchCount;
                        // MatchString applies the filter's find text, case option and regex option
                        // to the whole line. It also fills matchString with the matched text.
                        isMatch = StringUtils.MatchString(line, filter.mFind, filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                        filter.mMatchCount = matchCount;
                        // Inversion is applied before the result is stored, so mLastMatch holds
                        // the inverted outcome.
                        isMatch = (filter.mInvert ? (!isMatch) : isMatch);
                        // Records this line's outcome on the filter. Only the column path below
                        // reads it back.
                        filter.mLastMatch = isMatch;
                    }
                    else
                    {
                        // IndexOfKey looks the column up by its key and yields -1 when no column
                        // has that key.
                        columnIndex = tab._mLogPanel._mlistview.Columns.IndexOfKey(filter.mColumn);
                        // Accepts indexes from 1 upward, so column 0 is never tested. The upper
                        // limit grows by one when the tab is not plain text and timestamps are
                        // parsed. Example: 5 sub-items with timestamp parsing accept indexes 1 to
                        // 5; without it, 1 to 4. When the check fails, no operation runs and
                        // isMatch keeps its earlier value for the invert step below.
                        if (columnIndex > 0 && columnIndex < item.SubItems.Count + ((!tab._mLogPanel._mPlainText && tab._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp) ? 1 : 0))
                        {
                            // Each case sets isMatch from the cell at columnIndex. An operation
                            // not listed leaves isMatch as it was.
                            switch (filter.mOperation)
                            {
                                // Plain find on the cell text, using the same MatchString rules as
                                // "All Columns".
                                case Preferences.eOperation.CONTAINS:
                                    {
                                        // The same copy-in and write-back of the running count as
                                        // in the whole-line path.
                                        int matchCount = filter.mMatchCount;
                                        isMatch = StringUtils.MatchString(item.SubItems[columnIndex].Text, filter.mFind, filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                                        filter.mMatchCount = matchCount;
                                        break;
                                    }
                                // The MatchString result is negated here, but the call still
                                // updates the match count for the text it found.
                                case Preferences.eOperation.CONTAINSNOT:
                                    {
                                        int matchCount = filter.mMatchCount;
                                        // Example: find "error" against the cell "no error here"
                                        // gives MatchString true, so CONTAINSNOT yields false.
                                        isMatch = !StringUtils.MatchString(item.SubItems[columnIndex].Text, filter.mFind, filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                                        filter.mMatchCount = matchCount;
                                        break;
                                    }
                                // EQUAL and NOTEQUAL share one body. Each result is XORed with
                                // "operation is NOTEQUAL", which flips equal into not-equal.
                                case Preferences.eOperation.EQUAL:
                                case Preferences.eOperation.NOTEQUAL:
                                    {
                                        // Splits the RemoveChar result into tokens. Each token is
                                        // a double-quoted run or a run of non-space characters. In
                                        // this case only tokens[0] is used, as the hex operand.
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        // The numeric path runs only when the filter's regex
                                        // option is set and the cell contains a number run:
                                        // optional sign, digits, optional decimal part and
                                        // exponent. IsMatch searches anywhere, so a cell like "id
                                        // 7" qualifies. Otherwise the plain string compare below
                                        // is used.
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            // Any x or X in the cell selects hex parsing of the
                                            // whole cell text.
                                            if (item.SubItems[columnIndex].Text.Contains("x") || item.SubItems[columnIndex].Text.Contains("X"))
                                            {
                                                // Convert.ToInt64 with base 16 accepts an optional
                                                // 0x/0X prefix, so "0x1F" parses as 31.
                                                long cellValue = Convert.ToInt64(item.SubItems[columnIndex].Text, 16);
                                                // The operand is the first token, also read as hex,
                                                // so both "1F" and "0x1f" give 31.
                                                long findValue = Convert.ToInt64(tokens[0], 16);
                                                // Example: cell 0x1F against find 1f gives equal
                                                // values, so EQUAL yields true and NOTEQUAL yields
                                                // false.
                                                isMatch = ((filter.mOperation == Preferences.eOperation.NOTEQUAL) ^ (cellValue == findValue));
                                            }
                                            else
                                            {
                                                // Both values start at 0.0 and are only used when
                                                // both parses below succeed.
                                                double cellNumber = 0.0;
                                                double findNumber = 0.0;
                                                // These parses use the current culture, and the
                                                // operand is the whole mFind text, not a token. In a
                                                // locale with a comma decimal separator, "1.5"
                                                // parses differently than under the invariant
                                                // culture.
                                                if (double.TryParse(item.SubItems[columnIndex].Text, out cellNumber) && double.TryParse(filter.mFind, out findNumber))
                                                {
                                                    // double.Epsilon is the smallest positive double, so
                                                    // the difference is below it only when the two
                                                    // values are exactly equal. Example: 1.0 against
                                                    // 1.0000001 counts as not equal.
                                                    isMatch = ((filter.mOperation == Preferences.eOperation.NOTEQUAL) ^ (Math.Abs(cellNumber - findNumber) < double.Epsilon));
                                                    if (isMatch)
                                                    {
                                                        // Adds the full cell text to matchString, which may
                                                        // still hold text from an earlier filter in this
                                                        // call.
                                                        matchString += item.SubItems[columnIndex].Text;
                                                    }
                                                }
                                                else
                                                {
                                                    // Either value failed to parse. The user sees a
                                                    // status-line message naming the cell, and isMatch
                                                    // keeps its value from before this case.
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // The status arguments carry no tab (null), the
                                                    // message and the value 8000.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Exact comparison that is case-sensitive and
                                            // culture-sensitive. The filter's mMatchCase option is
                                            // not consulted here.
                                            isMatch = ((filter.mOperation == Preferences.eOperation.NOTEQUAL) ^ (string.Compare(item.SubItems[columnIndex].Text, filter.mFind) == 0));
                                            if (isMatch)
                                            {
                                                // On a match, only the first number run of the cell
                                                // is appended, or an empty string if the cell has
                                                // none.
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }

                                        break;
                                    }
                                // Same layout as EQUAL, with the test "cell greater than find" in
                                // each branch.
                                case Preferences.eOperation.GREATER:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        // The numeric path again needs the regex option and a
                                        // number run somewhere in the cell.
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            if (item.SubItems[columnIndex].Text.Contains("x") || item.SubItems[columnIndex].Text.Contains("X"))
                                            {
                                                // Hex path: the cell is read as base 16, the first
                                                // token as well.
                                                long cellValue = Convert.ToInt64(item.SubItems[columnIndex].Text, 16);
                                                long findValue = Convert.ToInt64(tokens[0], 16);
                                                // Example: 0x20 (32) against 1F (31) gives true.
                                                isMatch = cellValue > findValue;
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double findNumber = 0.0;
                                                // Current-culture parse of the cell and of the whole
                                                // find text.
                                                if (double.TryParse(item.SubItems[columnIndex].Text, out cellNumber) && double.TryParse(filter.mFind, out findNumber))
                                                {
                                                    // Numeric order, so "10" is greater than "9" here.
                                                    isMatch = (cellNumber > findNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += item.SubItems[columnIndex].Text;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Reports the parse failure, and isMatch stays as it
                                                    // was.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without the numeric path this is string ordering.
                                            // "10" sorts before "9" because '1' comes before '9',
                                            // so GREATER "9" rejects "10".
                                            isMatch = (string.Compare(item.SubItems[columnIndex].Text, filter.mFind) > 0);
                                            if (isMatch)
                                            {
                                                // Appends the cell's first number run on a match.
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // Mirror of GREATER, with the test "cell less than find".
                                case Preferences.eOperation.SMALLER:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            if (item.SubItems[columnIndex].Text.Contains("x") || item.SubItems[columnIndex].Text.Contains("X"))
                                            {
                                                long cellValue = Convert.ToInt64(item.SubItems[columnIndex].Text, 16);
                                                long findValue = Convert.ToInt64(tokens[0], 16);
                                                // Example: 0x1E (30) against 1F (31) gives true.
                                                isMatch = cellValue < findValue;
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double findNumber = 0.0;
                                                if (double.TryParse(item.SubItems[columnIndex].Text, out cellNumber) && double.TryParse(filter.mFind, out findNumber))
                                                {
                                                    // Example: cell 2.5 against find 3 gives true.
                                                    isMatch = (cellNumber < findNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += item.SubItems[columnIndex].Text;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Reports the parse failure, and isMatch stays
                                                    // unchanged.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // String ordering: "abc" is less than "abd", and "10"
                                            // is less than "9".
                                            isMatch = (string.Compare(item.SubItems[columnIndex].Text, filter.mFind) < 0);
                                            if (isMatch)
                                            {
                                                // The first number run of the matched cell is added
                                                // to matchString.
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // Same layout as GREATER, but equality also passes.
                                case Preferences.eOperation.GREATEREQUAL:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            if (item.SubItems[columnIndex].Text.Contains("x") || item.SubItems[columnIndex].Text.Contains("X"))
                                            {
                                                long cellValue = Convert.ToInt64(item.SubItems[columnIndex].Text, 16);
                                                long findValue = Convert.ToInt64(tokens[0], 16);
                                                // Example: 0x1F against 1F gives true.
                                                isMatch = cellValue >= findValue;
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double findNumber = 0.0;
                                                if (double.TryParse(item.SubItems[columnIndex].Text, out cellNumber) && double.TryParse(filter.mFind, out findNumber))
                                                {
                                                    // Example: cell 5 against find 5 gives true, while
                                                    // GREATER would give false.
                                                    isMatch = (cellNumber >= findNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += item.SubItems[columnIndex].Text;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Reports the parse failure without changing
                                                    // isMatch.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A string compare of 0 (same text under
                                            // current-culture rules) counts as a match.
                                            isMatch = (string.Compare(item.SubItems[columnIndex].Text, filter.mFind) >= 0);
                                            if (isMatch)
                                            {
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // Same layout as SMALLER, but equality also passes.
                                case Preferences.eOperation.SMALLEREQUAL:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            if (item.SubItems[columnIndex].Text.Contains("x") || item.SubItems[columnIndex].Text.Contains("X"))
                                            {
                                                long cellValue = Convert.ToInt64(item.SubItems[columnIndex].Text, 16);
                                                long findValue = Convert.ToInt64(tokens[0], 16);
                                                // Example: 0x10 (16) against 1F (31) gives true.
                                                isMatch = cellValue <= findValue;
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double findNumber = 0.0;
                                                if (double.TryParse(item.SubItems[columnIndex].Text, out cellNumber) && double.TryParse(filter.mFind, out findNumber))
                                                {
                                                    // Example: cell 3 against find 3 gives true.
                                                    isMatch = (cellNumber <= findNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += item.SubItems[columnIndex].Text;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Parse failure is shown on the status line, and
                                                    // isMatch stays as it was.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // String ordering with equality included.
                                            isMatch = (string.Compare(item.SubItems[columnIndex].Text, filter.mFind) <= 0);
                                            if (isMatch)
                                            {
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // The find text is read as optional leading text, then a last
                                // token holding two bounds, such as "timeout 10-20".
                                case Preferences.eOperation.BETWEEN:
                                    {
                                        // The last token supplies the bounds. Any earlier tokens
                                        // mean there is leading text to match first.
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        // With leading text present, MatchString sets isMatch and
                                        // matchString from that text. That result survives only
                                        // when the bounds step below stops early.
                                        if (tokens.Length > 1)
                                        {
                                            int matchCount = filter.mMatchCount;
                                            // The text passed is everything in the raw mFind
                                            // before its last space. Example: "timeout 10-20"
                                            // gives "timeout".
                                            isMatch = StringUtils.MatchString(item.SubItems[columnIndex].Text, filter.mFind.Substring(0, filter.mFind.LastIndexOf(' ')), filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                                            filter.mMatchCount = matchCount;
                                        }
                                        // Bounds split on '-', space or comma. "10-20" and "10,20"
                                        // both give ["10","20"], while "-5-5" gives three parts
                                        // ("", "5", "5").
                                        string[] bounds = tokens[tokens.Length - 1].Split('-', ' ', ',');
                                        // Anything other than exactly two parts leaves the case,
                                        // and isMatch keeps the value it had.
                                        if (bounds.Length != 2)
                                        {
                                            break;
                                        }
                                        // Numeric handling again needs the regex option and a
                                        // number run in the cell.
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            // Takes the first number run of the cell. Example:
                                            // "took 15ms" gives "15".
                                            string numberText = Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            if (numberText.Contains("x") || numberText.Contains("X"))
                                            {
                                                // The hex variant parses the number run and both
                                                // bounds as base 16.
                                                long cellValue = Convert.ToInt64(numberText, 16);
                                                long lowerValue = Convert.ToInt64(bounds[0], 16);
                                                long upperValue = Convert.ToInt64(bounds[1], 16);
                                                isMatch = ((cellValue > lowerValue) & (cellValue < upperValue));
                                                if (isMatch)
                                                {
                                                    matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                }
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double lowerNumber = 0.0;
                                                double upperNumber = 0.0;
                                                // These parses use NumberStyles.Any with the
                                                // invariant culture, so '.' is the decimal separator
                                                // whatever the machine locale. This differs from the
                                                // single-value operations above.
                                                if (bounds.Length == 2 && double.TryParse(numberText, NumberStyles.Any, CultureInfo.InvariantCulture, out cellNumber) && double.TryParse(bounds[0], NumberStyles.Any, CultureInfo.InvariantCulture, out lowerNumber) && double.TryParse(bounds[1], NumberStyles.Any, CultureInfo.InvariantCulture, out upperNumber))
                                                {
                                                    // Exclusive range. With bounds 10-20, the value 10
                                                    // fails and 15 passes.
                                                    isMatch = ((cellNumber > lowerNumber) & (cellNumber < upperNumber));
                                                    if (isMatch)
                                                    {
                                                        // The cell's first number run is appended to
                                                        // matchString on a match.
                                                        matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Parse failure: status message, and isMatch stays
                                                    // unchanged.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Exclusive lexical range. With bounds "a" and "m",
                                            // "apple" passes and "a" fails.
                                            isMatch = ((string.Compare(item.SubItems[columnIndex].Text, bounds[0]) > 0) & (string.Compare(item.SubItems[columnIndex].Text, bounds[1]) < 0));
                                            if (isMatch)
                                            {
                                                // On a string match, the first number run of the
                                                // cell (possibly empty) is appended.
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // Same parsing as BETWEEN, but the bounds themselves count as
                                // inside.
                                case Preferences.eOperation.BETWEENINCLUDING:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        // Leading text before the last space is matched first, as
                                        // in BETWEEN.
                                        if (tokens.Length > 1)
                                        {
                                            int matchCount = filter.mMatchCount;
                                            isMatch = StringUtils.MatchString(item.SubItems[columnIndex].Text, filter.mFind.Substring(0, filter.mFind.LastIndexOf(' ')), filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                                            filter.mMatchCount = matchCount;
                                        }
                                        // Same bound splitting: exactly two parts are required.
                                        string[] bounds = tokens[tokens.Length - 1].Split('-', ' ', ',');
                                        if (bounds.Length != 2)
                                        {
                                            break;
                                        }
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            // The first number run of the cell is what gets
                                            // compared.
                                            string numberText = Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            if (numberText.Contains("x") || numberText.Contains("X"))
                                            {
                                                long cellValue = Convert.ToInt64(numberText, 16);
                                                long lowerValue = Convert.ToInt64(bounds[0], 16);
                                                long upperValue = Convert.ToInt64(bounds[1], 16);
                                                // Inclusive hex range, where both ends pass.
                                                isMatch = ((cellValue >= lowerValue) && (cellValue <= upperValue));
                                                if (isMatch)
                                                {
                                                    matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                }
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double lowerNumber = 0.0;
                                                double upperNumber = 0.0;
                                                // Invariant-culture parsing of the cell number and
                                                // both bounds.
                                                if (bounds.Length == 2 && double.TryParse(numberText, NumberStyles.Any, CultureInfo.InvariantCulture, out cellNumber) && double.TryParse(bounds[0], NumberStyles.Any, CultureInfo.InvariantCulture, out lowerNumber) && double.TryParse(bounds[1], NumberStyles.Any, CultureInfo.InvariantCulture, out upperNumber))
                                                {
                                                    // With bounds 10-20, both 10 and 20 pass and 21
                                                    // fails.
                                                    isMatch = (cellNumber >= lowerNumber && cellNumber <= upperNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Parse failure is reported, and isMatch stays as it
                                                    // was.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The check "not greater than bounds[1]" is the same
                                            // as "at most bounds[1]", so both ends are inclusive
                                            // in string order.
                                            isMatch = ((string.Compare(item.SubItems[columnIndex].Text, bounds[0]) >= 0) && !(string.Compare(item.SubItems[columnIndex].Text, bounds[1]) > 0));
                                            if (isMatch)
                                            {
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // Matches values strictly outside the two bounds, with the same
                                // find-text layout as BETWEEN.
                                case Preferences.eOperation.OUTSIDE:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        // Leading text is matched first, and its result stands
                                        // only if the bounds step stops early.
                                        if (tokens.Length > 1)
                                        {
                                            int matchCount = filter.mMatchCount;
                                            isMatch = StringUtils.MatchString(item.SubItems[columnIndex].Text, filter.mFind.Substring(0, filter.mFind.LastIndexOf(' ')), filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                                            filter.mMatchCount = matchCount;
                                        }
                                        // Bounds are taken from the last token, split on '-',
                                        // space or comma.
                                        string[] bounds = tokens[tokens.Length - 1].Split('-', ' ', ',');
                                        if (bounds.Length != 2)
                                        {
                                            break;
                                        }
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            // The first number run of the cell is compared against
                                            // the bounds.
                                            string numberText = Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            if (numberText.Contains("x") || numberText.Contains("X"))
                                            {
                                                long cellValue = Convert.ToInt64(numberText, 16);
                                                long lowerValue = Convert.ToInt64(bounds[0], 16);
                                                long upperValue = Convert.ToInt64(bounds[1], 16);
                                                // Hex: values below the lower or above the upper
                                                // bound pass, and the bounds themselves fail.
                                                isMatch = ((cellValue < lowerValue) || (cellValue > upperValue));
                                                if (isMatch)
                                                {
                                                    matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                }
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double lowerNumber = 0.0;
                                                double upperNumber = 0.0;
                                                // Invariant-culture parse of the cell number and
                                                // both bounds.
                                                if (bounds.Length == 2 && double.TryParse(numberText, NumberStyles.Any, CultureInfo.InvariantCulture, out cellNumber) && double.TryParse(bounds[0], NumberStyles.Any, CultureInfo.InvariantCulture, out lowerNumber) && double.TryParse(bounds[1], NumberStyles.Any, CultureInfo.InvariantCulture, out upperNumber))
                                                {
                                                    // With bounds 10-20, 5 and 25 pass, while 10 and 15
                                                    // fail.
                                                    isMatch = (cellNumber < lowerNumber || cellNumber > upperNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Parse failure: status message, and isMatch stays
                                                    // unchanged.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Lexical outside test: text that sorts before
                                            // bounds[0] or after bounds[1] passes.
                                            isMatch = ((string.Compare(item.SubItems[columnIndex].Text, bounds[0]) < 0) || (string.Compare(item.SubItems[columnIndex].Text, bounds[1]) > 0));
                                            if (isMatch)
                                            {
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                                // Like OUTSIDE, but values equal to a bound also pass.
                                case Preferences.eOperation.OUTSIDEINCLUDING:
                                    {
                                        string[] tokens = (from m in Regex.Matches(StringUtils.RemoveChar(filter.mFind, ' '), "[\\\"].+?[\\\"]|[^ ]+").Cast<Match>()
                                                           select m.Value).ToArray();
                                        // Leading text is handled the same way as in the other
                                        // range cases.
                                        if (tokens.Length > 1)
                                        {
                                            int matchCount = filter.mMatchCount;
                                            isMatch = StringUtils.MatchString(item.SubItems[columnIndex].Text, filter.mFind.Substring(0, filter.mFind.LastIndexOf(' ')), filter.mMatchCase, filter.mRegEx, ref matchCount, out matchString);
                                            filter.mMatchCount = matchCount;
                                        }
                                        // Needs exactly two bound parts, or the case stops with
                                        // isMatch unchanged.
                                        string[] bounds = tokens[tokens.Length - 1].Split('-', ' ', ',');
                                        if (bounds.Length != 2)
                                        {
                                            break;
                                        }
                                        if (filter.mRegEx && Regex.IsMatch(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)"))
                                        {
                                            // The cell's first number run is what gets compared.
                                            string numberText = Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            if (numberText.Contains("x") || numberText.Contains("X"))
                                            {
                                                long cellValue = Convert.ToInt64(numberText, 16);
                                                long lowerValue = Convert.ToInt64(bounds[0], 16);
                                                long upperValue = Convert.ToInt64(bounds[1], 16);
                                                // Hex: values at or beyond either bound pass.
                                                isMatch = ((cellValue <= lowerValue) || (cellValue >= upperValue));
                                                if (isMatch)
                                                {
                                                    matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                }
                                            }
                                            else
                                            {
                                                double cellNumber = 0.0;
                                                double lowerNumber = 0.0;
                                                double upperNumber = 0.0;
                                                // Invariant-culture parse of the cell number and
                                                // both bounds.
                                                if (bounds.Length == 2 && double.TryParse(numberText, NumberStyles.Any, CultureInfo.InvariantCulture, out cellNumber) && double.TryParse(bounds[0], NumberStyles.Any, CultureInfo.InvariantCulture, out lowerNumber) && double.TryParse(bounds[1], NumberStyles.Any, CultureInfo.InvariantCulture, out upperNumber))
                                                {
                                                    // With bounds 10-20, 10, 20 and 25 pass, and only
                                                    // values strictly between fail.
                                                    isMatch = (cellNumber <= lowerNumber || cellNumber >= upperNumber);
                                                    if (isMatch)
                                                    {
                                                        matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                                    }
                                                }
                                                else
                                                {
                                                    string message = string.Format("Error in Matching string {0}", item.SubItems[columnIndex].Text);
                                                    TailEngine.PrintStatusLineEventArgs statusArgs = new TailEngine.PrintStatusLineEventArgs(null, message, 8000);
                                                    // Parse failure is reported, and isMatch stays as it
                                                    // was.
                                                    PrintStatusLine(statusArgs);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Lexical test where text equal to a bound also
                                            // passes.
                                            isMatch = ((string.Compare(item.SubItems[columnIndex].Text, bounds[0]) <= 0) || (string.Compare(item.SubItems[columnIndex].Text, bounds[1]) >= 0));
                                            if (isMatch)
                                            {
                                                matchString += Regex.Match(item.SubItems[columnIndex].Text, "([+-]?\\d+[\\.]?\\d*[+-]?[eE]?[+-]?\\d*)").Value;
                                            }
                                        }
                                        break;
                                    }
                            }
                        }
                        // Inversion applies to whatever the column step left in isMatch, including
                        // the case where the index check skipped the switch.
                        isMatch = (filter.mInvert ? (!isMatch) : isMatch);
                        if (!isMatch)
                        {
                            // A failed cell whose text equals the global format placeholder
                            // inherits this filter's result from the previous line. Placeholder
                            // rows therefore follow the row before them; any other failed cell
                            // gives false.
                            isMatch = (string.Equals(item.SubItems[columnIndex].Text, Preferences.Instance.mGlobalSettings.mFormatPlaceholder) ? filter.mLastMatch : false);
                        }
                        // Stored so the next line's placeholder cell can reuse it.
                        filter.mLastMatch = isMatch;
                    }
                    // The first matching filter copies the line if needed, edits the row, and ends
                    // the loop.
                    if (isMatch)
                    {
                        // Copies only when the filter has its own view, nothing was copied yet in
                        // this call, and an output tab is registered under the filter's Guid and
                        // is not null.
                        if (filter.mNewView && !copiedToView && tab._mLogPanel._mOutputWindows.TryGetValue(filter.mGuid, out ExtendedTabPage outputTab) && outputTab != null)
                        {
                            if (filter.mShowOnlyMatch)
                            {
                                // The output tab stores the matched fragment with lineCount as the
                                // pair's key.
                                outputTab._mLogPanel._mLogText.Add(new KeyValuePair<string, string>(lineCount, matchString));
                                // Uses the source tab's plain-text flag but the output tab's own
                                // reverse-order setting.
                                AddLineToListview(outputTab._mLogPanel._mlistview, matchString, tab._mLogPanel._mPlainText, outputTab._mLogPanel._mTabProperties.mReverseOrder, lineCount);
                            }
                            else
                            {
                                // Without ShowOnlyMatch the full raw line is stored and displayed
                                // in the output tab.
                                outputTab._mLogPanel._mLogText.Add(new KeyValuePair<string, string>(lineCount, line));
                                AddLineToListview(outputTab._mLogPanel._mlistview, line, tab._mLogPanel._mPlainText, outputTab._mLogPanel._mTabProperties.mReverseOrder, lineCount);
                            }
                            // Marks the line as copied, so no second output tab receives it.
                            copiedToView = true;
                        }
                        if (!rowHandled)
                        {
                            // ShowOnlyMatch trims the row itself, in addition to anything sent to
                            // an output tab above.
                            if (filter.mShowOnlyMatch)
                            {
                                // This loop clears every dynamic column (at or past
                                // mFirstDynamicColumnIndex) but the filtered one, so the matched
                                // cell is all that is shown. For "All Columns" columnIndex is -1
                                // and nothing is cleared.
                                for (int i = tab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex; i < item.SubItems.Count; i++)
                                {
                                    // The index check keeps the loop from touching any cell when
                                    // columnIndex is negative.
                                    if (columnIndex >= 0 && i != columnIndex)
                                    {
                                        item.SubItems[i].Text = string.Empty;
                                    }
                                }
                                // For a whole-line filter, the last cell receives the matched text
                                // from MatchString.
                                if (filter.mColumn == "All Columns")
                                {
                                    item.SubItems[item.SubItems.Count - 1].Text = matchString;
                                }
                            }
                            // Marks the row as edited by the first matching filter.
                            rowHandled = true;
                        }
                        // Later filters are not evaluated for this line, so their match counts and
                        // mLastMatch stay as they were.
                        break;
                    }
                }
                catch (Exception)
                {
                    // Only the first failure in a run of failing calls opens a message box. The
                    // flag is cleared only when a call ends normally.
                    if (!bExceptionMessageShown)
                    {
                        bExceptionMessageShown = true;
                        // Modal error box whose title comes from the resources. It blocks the
                        // calling thread until it is closed.
                        MessageBox.Show("Filter string is not recogized as a valid argument to specified comparison", Resources.MTailForm_saveSelectedToolStripMenuItem_Click_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    // Returns false with the flag still set, so the next failing line stays
                    // silent.
                    return false;
                }
            }
            // A call that ends without an exception re-enables the error message for the next
            // failure.
            bExceptionMessageShown = false;
            // Reached when no filter matched or none was active. The value is the last evaluated
            // filter's result, or true if none was evaluated.
            return isMatch;
        }
    }
}
