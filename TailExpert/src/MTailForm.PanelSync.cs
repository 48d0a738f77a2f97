/*
 * Decides whether two tail panels can be lined up by time, by reading parsed timestamps from each
 * panel's rows and comparing where they fall. It first checks both panels' log formats, then runs
 * a loop that reads one pair of timestamps from each side. Each pair comes from the selected rows
 * when there are any, or otherwise from the whole item cache, taking rows from both ends toward
 * the middle. Each timestamp is built from the optional date cell and the timestamp cell, trimmed
 * to its digits, parsed with the tab's formats, and turned into Unix seconds. The loop ends when
 * the comparison settles or a start index runs past its cache; any exception gives false.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Security.AccessControl;
using Microsoft.Win32;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using NLua;
using PluginInterface;

namespace TailExpert

{
    public partial class MTailForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns true only when the preconditions hold, both sides parsed a pair, and the final
        /// order test does not reject the values. It reads the list views' selections and caches
        /// without changing them; its only write is the left format's mTimeStampDelta.
        /// </summary>
        private bool CanPanelsBeSynced(ExtendedTabPage tabLeft, ExtendedTabPage tabRight)
        {
            // Stays true when all checks pass; an exception gives false.
            bool bRet = true;
            // Any exception in the scan lands in the catch below and turns the result into false,
            // such as a column number past a row's SubItems or a selection index out of range.
            try
            {
                // Preconditions: only the left panel's tail type and top item are checked. Both
                // formats must parse timestamps, with a timestamp column above zero and below that
                // panel's cached item count. The left format's name must differ from sPlainText.
                // If any check fails, the else branch returns false without scanning.
                if (tabLeft._mLogPanel._mTailType != TailType.CUSTOM_TAIL &&
                   tabLeft._mLogPanel._mTailType != TailType.COMPARE_TAIL &&
                   tabLeft._mLogPanel._mlistview.TopItem != null &&
                   tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp &&
                   tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn > 0 &&
                   tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn < tabLeft._mLogPanel._mlistview._mItemsCache.Count &&
                   tabRight._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp &&
                   tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn > 0 &&
                   tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn < tabRight._mLogPanel._mlistview._mItemsCache.Count &&
                   tabLeft._mLogPanel._mTabProperties.mLogFormat.mName.CompareTo(sPlainText) != 0
                   )
                {

                    // Raw cell text for each side. V1 is read from the front of the range and V2
                    // from the mirrored row at the back.
                    string sTimeLeftV1 = "";
                    string sTimeLeftV2 = "";
                    string sTimeRightV1 = "";
                    string sTimeRightV2 = "";
                    // These starting values are overwritten by each TryParseExact call that runs,
                    // which writes DateTime.MinValue when parsing fails.
                    DateTime dtLeftTimeStampV1 = DateTime.Today;
                    DateTime dtLeftTimeStampV2 = DateTime.Today;
                    DateTime dtRightTimeStampV1 = DateTime.Today;
                    DateTime dtRightTimeStampV2 = DateTime.Today;

                    // Unix seconds of the four parsed values, used by the in-loop comparison and
                    // by the final test after the loop.
                    long nLeftTimeStampV1 = 0;
                    long nLeftTimeStampV2 = 0;
                    long nRightTimeStampV1 = 0;
                    long nRightTimeStampV2 = 0;
                    // Holds one side's parse result during its scan, then the combined result of
                    // both sides.
                    bool bIsTimestampValid = false;

                    // Start offsets for each side's scan. They move forward on each outer pass, so
                    // the next attempt begins further in.
                    int nLeftTimeStampIndex = 0;
                    int nRightTimeStampIndex = 0;

                    // A busy cursor is shown while scanning. It is restored after the loop and
                    // also in the catch.
                    Cursor.Current = Cursors.AppStarting;
                    // Each pass scans left, then right, then compares. The loop exits through the
                    // index check or the comparison breaks below; valid pairs that are still
                    // ambiguous, and invalid ones, go around again.
                    while (true)
                    {
                        // When rows are selected, timestamps come only from the selection.
                        // SelectedIndices holds cache positions, so each entry indexes
                        // _mItemsCache directly.
                        if (tabLeft._mLogPanel._mlistview.SelectedIndices.Count > 0)
                        {
                            // Pairs selection i with selection Count - i - 1, walking inward. With
                            // 5 selected rows, Count - i - 1 > 0 allows i from 0 to 3, pairing 0
                            // with 4, 1 with 3, 2 with itself and 3 with 1.
                            for (int i = nLeftTimeStampIndex++; i < tabLeft._mLogPanel._mlistview._mItemsCache.Count &&
                                tabLeft._mLogPanel._mlistview.SelectedIndices.Count - i - 1 > 0; i++)
                            {
                                // The text is the date cell plus a space when mParseDate is set,
                                // followed by the timestamp cell. Both column numbers are shifted
                                // by mFirstDynamicColumnIndex to find the SubItem.
                                sTimeLeftV1 = (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabLeft._mLogPanel._mlistview._mItemsCache[tabLeft._mLogPanel._mlistview.SelectedIndices[i]].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                        tabLeft._mLogPanel._mlistview._mItemsCache[tabLeft._mLogPanel._mlistview.SelectedIndices[i]].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;
                                // Same construction for the mirrored selected row at position
                                // Count - i - 1.
                                sTimeLeftV2 = (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabLeft._mLogPanel._mlistview._mItemsCache[tabLeft._mLogPanel._mlistview.SelectedIndices[tabLeft._mLogPanel._mlistview.SelectedIndices.Count - i - 1]].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                        tabLeft._mLogPanel._mlistview._mItemsCache[tabLeft._mLogPanel._mlistview.SelectedIndices[tabLeft._mLogPanel._mlistview.SelectedIndices.Count - i - 1]].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                        tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;

                                int firstDigit = 0;
                                // Trim non-digit characters from both ends, but never past the
                                // middle of the string, so text that has digits on only one side
                                // is not cut to nothing. Example: "[12:30:05]" (10 chars) loses
                                // the leading '[' (firstDigit = 1) and the trailing ']'
                                // (lastDigit = 8), leaving "12:30:05".
                                for (; firstDigit < sTimeLeftV1.Length / 2 && (sTimeLeftV1[firstDigit] < '0' || sTimeLeftV1[firstDigit] > '9'); firstDigit++) ;
                                int lastDigit = sTimeLeftV1.Length - 1;
                                for (; lastDigit >= sTimeLeftV1.Length / 2 && (sTimeLeftV1[lastDigit] < '0' || sTimeLeftV1[lastDigit] > '9'); lastDigit--) ;
                                // Worked case with no digits, "abcd": firstDigit stops at 2,
                                // lastDigit drops to 1, and Substring(2, 0) gives an empty string,
                                // which then fails to parse. An empty cell also gives an empty
                                // string: the length is 0 and lastDigit is -1.
                                sTimeLeftV1 = sTimeLeftV1.Substring(firstDigit, lastDigit - firstDigit + 1);

                                // Same digit trimming, applied to the back value.
                                firstDigit = 0;
                                for (; firstDigit < sTimeLeftV2.Length / 2 && (sTimeLeftV2[firstDigit] < '0' || sTimeLeftV2[firstDigit] > '9'); firstDigit++) ;
                                lastDigit = sTimeLeftV2.Length - 1;
                                for (; lastDigit >= sTimeLeftV2.Length / 2 && (sTimeLeftV2[lastDigit] < '0' || sTimeLeftV2[lastDigit] > '9'); lastDigit--) ;
                                sTimeLeftV2 = sTimeLeftV2.Substring(firstDigit, lastDigit - firstDigit + 1);

                                // The format mirrors how the text was built: the date format, a
                                // space and the time format when mParseDate is set, otherwise the
                                // time format alone. NoCurrentDateDefault dates a time-only value
                                // 0001-01-01 instead of today, so both panels are dated alike.
                                bIsTimestampValid = DateTime.TryParseExact(sTimeLeftV1,
                                    (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtLeftTimeStampV1);
                                // The && short-circuits, so V2 is parsed only when V1 succeeded.
                                // If V1 fails, dtLeftTimeStampV2 keeps its value from an earlier
                                // attempt.
                                bIsTimestampValid = bIsTimestampValid && DateTime.TryParseExact(sTimeLeftV2,
                                    (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtLeftTimeStampV2);

                                // The first pair where both values parse ends the scan, and later
                                // pairs are not read.
                                if (bIsTimestampValid)
                                    break;
                            }
                        }
                        // Fallback when there is no selection or no selected pair parsed. It scans
                        // the whole cache from nLeftTimeStampIndex, pairing row i with row Count -
                        // i - 1.
                        if (!bIsTimestampValid)
                        {
                            // The loop stops before i reaches the last row. With 4 cached rows, i
                            // runs from 0 to 2, pairing 0 with 3, 1 with 2 and 2 with 1.
                            for (int i = nLeftTimeStampIndex; i < tabLeft._mLogPanel._mlistview._mItemsCache.Count &&
                                tabLeft._mLogPanel._mlistview._mItemsCache.Count - i - 1 > 0; i++)
                            {
                                // Same text construction as above, with cache rows read directly
                                // instead of through the selection.
                                sTimeLeftV1 = (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabLeft._mLogPanel._mlistview._mItemsCache[i].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                        tabLeft._mLogPanel._mlistview._mItemsCache[i].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;
                                sTimeLeftV2 = (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabLeft._mLogPanel._mlistview._mItemsCache[tabLeft._mLogPanel._mlistview._mItemsCache.Count - i - 1].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                        tabLeft._mLogPanel._mlistview._mItemsCache[tabLeft._mLogPanel._mlistview._mItemsCache.Count - i - 1].SubItems[tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;

                                // Same digit trimming as in the selection scan.
                                int firstDigit = 0;
                                for (; firstDigit < sTimeLeftV1.Length / 2 && (sTimeLeftV1[firstDigit] < '0' || sTimeLeftV1[firstDigit] > '9'); firstDigit++) ;
                                int lastDigit = sTimeLeftV1.Length - 1;
                                for (; lastDigit >= sTimeLeftV1.Length / 2 && (sTimeLeftV1[lastDigit] < '0' || sTimeLeftV1[lastDigit] > '9'); lastDigit--) ;
                                sTimeLeftV1 = sTimeLeftV1.Substring(firstDigit, lastDigit - firstDigit + 1);

                                firstDigit = 0;
                                for (; firstDigit < sTimeLeftV2.Length / 2 && (sTimeLeftV2[firstDigit] < '0' || sTimeLeftV2[firstDigit] > '9'); firstDigit++) ;
                                lastDigit = sTimeLeftV2.Length - 1;
                                for (; lastDigit >= sTimeLeftV2.Length / 2 && (sTimeLeftV2[lastDigit] < '0' || sTimeLeftV2[lastDigit] > '9'); lastDigit--) ;
                                sTimeLeftV2 = sTimeLeftV2.Substring(firstDigit, lastDigit - firstDigit + 1);

                                // Same format and styles as the selection scan, so a value found
                                // in either scan is read the same way.
                                bIsTimestampValid = DateTime.TryParseExact(sTimeLeftV1,
                                    (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtLeftTimeStampV1);
                                bIsTimestampValid = bIsTimestampValid && DateTime.TryParseExact(sTimeLeftV2,
                                    (tabLeft._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabLeft._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtLeftTimeStampV2);
                                // Stop at the first fully parsed pair from the cache.
                                if (bIsTimestampValid)
                                    break;
                            }
                        }

                        // Moves the left start forward so the next outer pass begins one row
                        // further in.
                        nLeftTimeStampIndex++;

                        // Reset here for the right-side scan; the left result is kept and both
                        // must hold for the checks below.
                        bool bIsLeftTimestampValid = bIsTimestampValid;
                        bIsTimestampValid = false;
                        // The right side mirrors the left: selection first, then the whole cache,
                        // starting at nRightTimeStampIndex.
                        if (tabRight._mLogPanel._mlistview.SelectedIndices.Count > 0)
                        {
                            // Same inward pairing of selected rows as on the left, applied to the
                            // right panel's selection.
                            for (int i = nRightTimeStampIndex; i < tabRight._mLogPanel._mlistview._mItemsCache.Count &&
                                tabRight._mLogPanel._mlistview.SelectedIndices.Count - i - 1 > 0; i++)
                            {
                                // The right panel's own log format supplies the date flag and
                                // column numbers, which may differ from the left.
                                sTimeRightV1 = (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabRight._mLogPanel._mlistview._mItemsCache[tabRight._mLogPanel._mlistview.SelectedIndices[i]].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                        tabRight._mLogPanel._mlistview._mItemsCache[tabRight._mLogPanel._mlistview.SelectedIndices[i]].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;
                                sTimeRightV2 = (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabRight._mLogPanel._mlistview._mItemsCache[tabRight._mLogPanel._mlistview.SelectedIndices[tabRight._mLogPanel._mlistview.SelectedIndices.Count - i - 1]].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                        tabRight._mLogPanel._mlistview._mItemsCache[tabRight._mLogPanel._mlistview.SelectedIndices[tabRight._mLogPanel._mlistview.SelectedIndices.Count - i - 1]].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                        tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;

                                int firstDigit = 0;
                                for (; firstDigit < sTimeRightV1.Length / 2 && (sTimeRightV1[firstDigit] < '0' || sTimeRightV1[firstDigit] > '9'); firstDigit++) ;
                                int lastDigit = sTimeRightV1.Length - 1;
                                for (; lastDigit >= sTimeRightV1.Length / 2 && (sTimeRightV1[lastDigit] < '0' || sTimeRightV1[lastDigit] > '9'); lastDigit--) ;
                                sTimeRightV1 = sTimeRightV1.Substring(firstDigit, lastDigit - firstDigit + 1);

                                firstDigit = 0;
                                for (; firstDigit < sTimeRightV2.Length / 2 && (sTimeRightV2[firstDigit] < '0' || sTimeRightV2[firstDigit] > '9'); firstDigit++) ;
                                lastDigit = sTimeRightV2.Length - 1;
                                for (; lastDigit >= sTimeRightV2.Length / 2 && (sTimeRightV2[lastDigit] < '0' || sTimeRightV2[lastDigit] > '9'); lastDigit--) ;
                                sTimeRightV2 = sTimeRightV2.Substring(firstDigit, lastDigit - firstDigit + 1);

                                // Parsed with the right panel's formats, which can differ from the
                                // left, so the two panels may log in different layouts.
                                bIsTimestampValid = DateTime.TryParseExact(sTimeRightV1,
                                    (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabRight._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtRightTimeStampV1);
                                bIsTimestampValid = bIsTimestampValid && DateTime.TryParseExact(sTimeRightV2,
                                    (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabRight._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtRightTimeStampV2);

                                if (bIsTimestampValid)
                                    break;
                            }
                        }
                        // Fallback to the whole right cache when there is no selection or no
                        // selected pair parsed.
                        if (!bIsTimestampValid)
                        {
                            // Same bounds as the left fallback: it stops before i reaches the last
                            // cached row.
                            for (int i = nRightTimeStampIndex; i < tabRight._mLogPanel._mlistview._mItemsCache.Count
                                && tabRight._mLogPanel._mlistview._mItemsCache.Count - i - 1 > 0; i++)
                            {
                                sTimeRightV1 = (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabRight._mLogPanel._mlistview._mItemsCache[i].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                    tabRight._mLogPanel._mlistview._mItemsCache[i].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;
                                sTimeRightV2 = (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                    tabRight._mLogPanel._mlistview._mItemsCache[tabRight._mLogPanel._mlistview._mItemsCache.Count - i - 1].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mDateColumn +
                                        tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text + " " : "") +
                                    tabRight._mLogPanel._mlistview._mItemsCache[tabRight._mLogPanel._mlistview._mItemsCache.Count - i - 1].SubItems[tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampColumn +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text;

                                int firstDigit = 0;
                                for (; firstDigit < sTimeRightV1.Length / 2 && (sTimeRightV1[firstDigit] < '0' || sTimeRightV1[firstDigit] > '9'); firstDigit++) ;
                                int lastDigit = sTimeRightV1.Length - 1;
                                for (; lastDigit >= sTimeRightV1.Length / 2 && (sTimeRightV1[lastDigit] < '0' || sTimeRightV1[lastDigit] > '9'); lastDigit--) ;
                                sTimeRightV1 = sTimeRightV1.Substring(firstDigit, lastDigit - firstDigit + 1);

                                firstDigit = 0;
                                for (; firstDigit < sTimeRightV2.Length / 2 && (sTimeRightV2[firstDigit] < '0' || sTimeRightV2[firstDigit] > '9'); firstDigit++) ;
                                lastDigit = sTimeRightV2.Length - 1;
                                for (; lastDigit >= sTimeRightV2.Length / 2 && (sTimeRightV2[lastDigit] < '0' || sTimeRightV2[lastDigit] > '9'); lastDigit--) ;
                                sTimeRightV2 = sTimeRightV2.Substring(firstDigit, lastDigit - firstDigit + 1);

                                bIsTimestampValid = DateTime.TryParseExact(sTimeRightV1,
                                    (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabRight._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtRightTimeStampV1);
                                bIsTimestampValid = bIsTimestampValid && DateTime.TryParseExact(sTimeRightV2,
                                    (tabRight._mLogPanel._mTabProperties.mLogFormat.mParseDate ?
                                        (tabRight._mLogPanel._mTabProperties.mLogFormat.mDateFormat + " ") : "") +
                                            tabRight._mLogPanel._mTabProperties.mLogFormat.mTimeStampFormat,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Globalization.DateTimeStyles.NoCurrentDateDefault,
                                                        out dtRightTimeStampV2);

                                if (bIsTimestampValid)
                                    break;
                            }
                        }

                        // Moves the right start forward, keeping both sides one step apart per
                        // pass.
                        nRightTimeStampIndex++;
                        // The comparison below only counts when both the left and the right scans
                        // found a fully parsed pair.
                        bIsTimestampValid = bIsTimestampValid && bIsLeftTimestampValid;


                        // The parsed DateTimes are read with a zero offset, so a time-only value
                        // (year 1) cannot fall before the first valid date. Both sides are
                        // converted the same way, which keeps their seconds comparable. Sub-second
                        // parts are dropped, so values within one second compare as equal.
                        nLeftTimeStampV1 = new DateTimeOffset(dtLeftTimeStampV1, TimeSpan.Zero).ToUnixTimeSeconds();
                        nLeftTimeStampV2 = new DateTimeOffset(dtLeftTimeStampV2, TimeSpan.Zero).ToUnixTimeSeconds();
                        nRightTimeStampV1 = new DateTimeOffset(dtRightTimeStampV1, TimeSpan.Zero).ToUnixTimeSeconds();
                        nRightTimeStampV2 = new DateTimeOffset(dtRightTimeStampV2, TimeSpan.Zero).ToUnixTimeSeconds();

                        // Exit once either start index reaches its cache count; the second and
                        // fourth tests hold exactly when the first and third do. This check runs
                        // before the comparison, so the values from the last pass still decide the
                        // final test after the loop.
                        if (nLeftTimeStampIndex >= tabLeft._mLogPanel._mlistview._mItemsCache.Count ||
                        tabLeft._mLogPanel._mlistview._mItemsCache.Count - nLeftTimeStampIndex - 1 < 0 ||
                        nRightTimeStampIndex >= tabRight._mLogPanel._mlistview._mItemsCache.Count ||
                        tabRight._mLogPanel._mlistview._mItemsCache.Count - nRightTimeStampIndex - 1 < 0)
                            break;

                        // Only a valid pair can settle the loop. An invalid pass simply moves both
                        // indices on and tries again.
                        if (bIsTimestampValid)
                        {
                            // Example: left 100..120 and right starting at 150. The whole left
                            // pair is earlier than the right start, so the loop continues with the
                            // next pair.
                            if (nLeftTimeStampV1 < nRightTimeStampV1)
                            {//Left first timestamp is lower than right first timestamp, continue searching
                                if (nLeftTimeStampV2 < nRightTimeStampV1) //Even Left last timestamp is lower than right first timestamp, continue searching
                                    continue;
                            }

                            // Example: left V1 = 100 with right 150..300 breaks on the first test.
                            // Right 50..90 breaks on the second, since 90 <= 100. Right 50..150
                            // meets neither test, so the loop goes on to the next pair.
                            if (nRightTimeStampV1 >= nLeftTimeStampV1 ||   //Right first timestamp is equal or more than left first timestamp ||
                                nRightTimeStampV2 <= nLeftTimeStampV1)    //right last timestamp is equal or less than left first timestamp
                                break;
                        }
                    }

                    // The scan is over, so the normal cursor is restored whether or not a match
                    // was found.
                    Cursor.Current = Cursors.Default;

                    // Example: left 100..200 with right 150..300 passes both clauses (200 >= 150,
                    // and 150 is not below 100), so bRet stays true. Left V1 = 100 with right
                    // 50..150 fails the second clause, since 50 < 100 and 150 > 100, so the result
                    // is false.
                    if (!bIsTimestampValid ||
                        (nLeftTimeStampV1 < nRightTimeStampV1 &&
                         nLeftTimeStampV2 < nRightTimeStampV1) || //Left's first timestamp is lower than right's first timestamp and Left's second timestamp is lower than right's first timestamp
                           (nRightTimeStampV1 < nLeftTimeStampV1 &&
                           nRightTimeStampV2 > nLeftTimeStampV1))  //OR Right's first timestamp is lower than left's first timestamp and Right's second timestamp is higher than left's first, 
                                                                   //which means there is no overlapping or left's first is inbetween right timestamps and thus cannot determine time diff and sync the panels
                        bRet = false;

                    // Runs whatever bRet is, as long as the preconditions passed, so the left
                    // format's delta always starts from zero after a check. It is skipped when an
                    // exception occurs.
                    tabLeft._mLogPanel._mTabProperties.mLogFormat.mTimeStampDelta = new TimeSpan();
                }
                else
                {
                    // The preconditions failed, so no timestamps are read and the delta is left
                    // unchanged.
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                // An error means the panels cannot be synced.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                // The cursor is reset here too, since an exception skips the reset after the loop.
                bRet = false;
                Cursor.Current = Cursors.Default;
            }

            // True only when no exception occurred, the preconditions passed and the final order
            // test did not reject the parsed values.
            return bRet;
        }
    }
}
