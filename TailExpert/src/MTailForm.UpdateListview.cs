/*
 * Appends or prepends a batch of new rows to a tab's virtual list view cache, then brings the view
 * and its side data in line with that cache. The cache is the one store the virtual list reads
 * from, so after each change the virtual list size is reset to its count. After adding rows, the
 * cache is trimmed to the configured line limit, and bookmarks that fall outside the remaining
 * line range are dropped. The view then scrolls, the status bar is refreshed, and callouts are
 * checked against hashes of their lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace TailExpert
{

    public partial class MTailForm : Form
    {
        /// <summary>
        /// The prepend flag picks both the insert position and the end that trimming keeps, so the
        /// same batch keeps the newest rows when appended and the oldest when prepended.
        /// </summary>
        public void UpdateListview(ExtendedTabPage tab, List<ListViewItem> items, bool plainText, bool filterActive, bool bNotifyStopScroll, bool prepend)
        {
            try
            {
                if (tab._mLogPanel._mTabProperties.mReverseOrder)
                {
                    log.Error("UpdateListView prepend=" + (prepend ? "true" : "false"));
                    // In reverse order the batch is added even when empty, which leaves the cache
                    // unchanged, while the normal branch skips empty batches outright.
                    if (!prepend)
                        tab._mLogPanel._mlistview._mItemsCache.AddRange(items.ToArray());
                    else
                        tab._mLogPanel._mlistview._mItemsCache.InsertRange(0, items.ToArray());
                }
                else
                {
                    if (items.Count > 0)
                    {
                        if (!prepend)
                            tab._mLogPanel._mlistview._mItemsCache.AddRange(items.ToArray());
                        else
                            tab._mLogPanel._mlistview._mItemsCache.InsertRange(0, items.ToArray());
                    }
                }

                if (!plainText)
                {
                    // FindIndex yields -1 when no cached row is flagged as a group, and that value
                    // is passed on as is.
                    var firstgroup = tab._mLogPanel._mlistview._mItemsCache.FindIndex(x => ((ItemProperties)x.Tag).bGroup);
                    RunAutoGroup(tab, firstgroup, tab._mLogPanel._mlistview);
                }

                // A virtual ListView asks only for indices below this size, so it must match the
                // cache count before anything reads Items.
                tab._mLogPanel._mlistview.SetVirtualListSize(tab._mLogPanel._mlistview._mItemsCache.Count);
                tab._mLogPanel._mlistview.Invalidate();
                if (tab._mLogPanel._mlistview._mItemsCache.Count > 0)
                {
                    // Setting the column widths here, after starting the timer, gives narrow
                    // starting widths that the timer's later resize can then change.
                    if ((Preferences.Instance.mGlobalSettings.mAutoResizeColumns || tab._mLogPanel._mFirstTimeResize))
                    {
                        tab._mLogPanel._mlistview.columnResizeTimer.Enabled = true;
                        tab._mLogPanel._mlistview.columnResizeTimer.Start();
                        tab._mLogPanel._mlistview.Columns[2].Width = 80;
                        tab._mLogPanel._mlistview.Columns[0].Width = 28;
                        tab._mLogPanel._mlistview.Columns[1].Width = 28;
                    }
                }

                if (tab._mLogPanel._mlistview._mItemsCache.Count > 0)
                {
                    if (Preferences.Instance.mGlobalSettings.mNumScrollLines > 0)
                    {
                        // With a limit of 1000 and 1200 cached rows, 200 rows are surplus; a limit
                        // of zero or less turns trimming off.
                        if (tab._mLogPanel._mlistview._mItemsCache.Count > Preferences.Instance.mGlobalSettings.mNumScrollLines)
                        {
                            if (!prepend)
                            {
                                // The surplus comes off the front, so with 1200 rows indices 0 to
                                // 199 are removed and the newest 1000 stay.
                                tab._mLogPanel._mlistview.BeginUpdate();
                                tab._mLogPanel._mlistview._mItemsCache.RemoveRange(0, tab._mLogPanel._mlistview._mItemsCache.Count - Preferences.Instance.mGlobalSettings.mNumScrollLines);
                                tab._mLogPanel._mlistview.SetVirtualListSize(tab._mLogPanel._mlistview._mItemsCache.Count);
                                tab._mLogPanel._mlistview.EndUpdate();
                            }
                            else
                            {
                                // The surplus comes off the end, so with 1200 rows the 200 rows
                                // from index 1000 on are removed and the first 1000 stay.
                                tab._mLogPanel._mlistview.BeginUpdate();
                                tab._mLogPanel._mlistview._mItemsCache.RemoveRange(Preferences.Instance.mGlobalSettings.mNumScrollLines, tab._mLogPanel._mlistview._mItemsCache.Count - Preferences.Instance.mGlobalSettings.mNumScrollLines);
                                tab._mLogPanel._mlistview.SetVirtualListSize(tab._mLogPanel._mlistview._mItemsCache.Count);
                                tab._mLogPanel._mlistview.EndUpdate();
                            }

                            var numbookmarks = tab._mLogPanel._mTabProperties.mBookmarks.Count;
                            // The loop runs backward so removing an entry does not shift the
                            // entries that ElementAt has yet to reach; a bookmark is kept only if
                            // its line number lies between the line numbers of the first and last
                            // cached rows.
                            for (var idx = tab._mLogPanel._mTabProperties.mBookmarks.Count - 1; idx >= 0; idx--)
                            {
                                if (((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr > tab._mLogPanel._mTabProperties.mBookmarks.ElementAt(idx).Key ||
                                    ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[tab._mLogPanel._mlistview._mItemsCache.Count - 1].Tag).mLineNr < tab._mLogPanel._mTabProperties.mBookmarks.ElementAt(idx).Key)
                                    tab._mLogPanel._mTabProperties.mBookmarks.Remove(tab._mLogPanel._mTabProperties.mBookmarks.ElementAt(idx).Key);
                            }
                            // The bookmark window is refreshed only when pruning removed at least
                            // one entry.
                            if (tab._mLogPanel._mTabProperties.mBookmarks.Count != numbookmarks)
                                _mBookmarkForm.UpdateListview(tab);
                        }
                    }
                }

                toolStripStatusLabelReplaceStatus.Text = _mReplaceForm.Active(tab) ? "Replace" : string.Empty;

                if (tab._mLogPanel._mlistview._mItemsCache.Count > 0)
                {
                    // The view scrolls when auto-scroll is on or when the caller asks for it, to
                    // the first row in reverse order or else so the last page of rows fills the
                    // view.
                    if ((tab._mLogPanel._mScroll) || bNotifyStopScroll)
                    {
                        if (tab._mLogPanel._mTabProperties.mReverseOrder)
                        {
                            tab._mLogPanel._mlistview.TopItem = tab._mLogPanel._mlistview.Items[0];
                        }
                        else
                        {
                            var topIndex = Math.Max(0, Math.Min(tab._mLogPanel._mlistview.Items.Count, tab._mLogPanel._mlistview.Items.Count - tab._mLogPanel._mlistview.GetVisibleCount()));
                            tab._mLogPanel._mlistview.TopItem = tab._mLogPanel._mlistview.Items[topIndex];
                        }
                    }
                    tab._mLogPanel._mlistview.Invalidate();
                }

                if (tab == MActivatedTab)
                {
                    UpdateLevelStatistics(tab, false);
                    var theselectedindex = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
                    var numlines = 0;
                    // The total count adds up the line counters of all tails feeding this tab, not
                    // just the rows held in the cache.
                    foreach (var tail in tab._mLogPanel._mTail)
                    {
                        numlines += tail.mTotalLines;
                    }
                    UpdateStatusBarLineNr(tab, theselectedindex > 0 && theselectedindex < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[theselectedindex].Tag).mLineNr : 1, numlines);
                }

                // The loop works on a copy because entries are removed from the callout dictionary
                // while it runs.
                foreach (var kvp in new Dictionary<int, Preferences.CalloutProperties>(tab._mLogPanel._mTabProperties.mCallouts))
                {
                    var idx = IndexOfLineNumber(tab._mLogPanel._mlistview, kvp.Key);
                    // A callout whose line is gone (index -1) is removed.
                    if (idx >= 0 && idx < tab._mLogPanel._mlistview._mItemsCache.Count)
                    {
                        using (var md5 = MD5.Create())
                        {
                            string input = String.Empty;
                            // The hash input joins the text of every subitem from the third
                            // onward, so a callout stays only while that text still hashes to the
                            // stored value; a mismatch removes it.
                            for (var i = 2; i < tab._mLogPanel._mlistview._mItemsCache[idx].SubItems.Count; i++)
                            {
                                input += tab._mLogPanel._mlistview._mItemsCache[idx].SubItems[i]?.ToString();
                            }
                            if (VerifyMd5Hash(md5, input, kvp.Value.mHash))
                            {
                                ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[idx].Tag).mCalloutImageIndex = 2;
                            }
                            else
                                tab._mLogPanel._mTabProperties.mCallouts.Remove(kvp.Key);
                        }
                    }
                    else
                        tab._mLogPanel._mTabProperties.mCallouts.Remove(kvp.Key);
                }
            }
            catch (OutOfMemoryException omx)
            {
                // Only OutOfMemoryException is caught here, and it is thrown again as a new
                // exception with the same message; other exceptions propagate unchanged.
                throw new OutOfMemoryException(omx.Message);
            }
        }
    }
}
