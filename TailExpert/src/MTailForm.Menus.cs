/*
 * Menu, tab-control and busy-dialog handlers for the main tail window. Most handlers work on the
 * active tab (MActivatedTab) and its log panel, whose virtual list view shows rows from
 * _mItemsCache, while _mLogText holds the text and one or more TailEngine objects feed new lines.
 * Clearing a log pauses those engines, empties or trims the caches and resets bookmarks, callouts
 * and the side forms, then resumes loading. The config tab control (filter, notify, translate,
 * guard, statistics, plotter and others) drives the labels and enabled state of the shared Apply,
 * Import and Export buttons. The busy dialog runs its own message loop on a separate thread, and a
 * shared semaphore coordinates ShowBusy, RunForm and HideBusy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace TailExpert
{
    public partial class MTailForm : Form
    {
        /// <summary>
        /// Toggles the lower config panel of splitContainer2 and swaps the menu text between hide
        /// and show. When the panel opens, the handler also syncs the Apply, Import and Export
        /// buttons with the selected config tab and, if auto-hide is on, restarts the hide timer.
        /// </summary>
        private void showPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< showPanelToolStripMenuItem_Click()");

            // Opening the panel: a null selection defaults to the filter page, so the button setup
            // below only runs when a page was already chosen.
            if (splitContainer2.Panel2Collapsed == true)
            {
                showPanelToolStripMenuItem.Text = Properties.Resources.MTailForm_collapseBtn_MouseClick_Hide_Panel;
                splitContainer2.Panel2Collapsed = false;
                if (tcConfig.SelectedTab == null)
                {
                    tcConfig.SelectedTab = tpFilter;
                }
                else
                {
                    // Apply buttons are usable only when at least one log tab is open and the
                    // selected page is one whose settings can be applied to a log.
                    if (numTabs > 0 &&
                        (tcConfig.SelectedTab == tpFilter ||
                        tcConfig.SelectedTab == tpNotify ||
                        tcConfig.SelectedTab == tpGuard ||
                        tcConfig.SelectedTab == tpStatistics ||
                        tcConfig.SelectedTab == tpPlotter ||
                        tcConfig.SelectedTab == tpTranslate))
                    {
                        btnApply.Enabled = true;
                        btnApplyAll.Enabled = true;
                        chkDontApplyToHistory.Enabled = true;
                        if (tcConfig.SelectedTab == tpFilter ||
                          tcConfig.SelectedTab == tpTranslate ||
                          tcConfig.SelectedTab == tpStatistics ||
                            tcConfig.SelectedTab == tpGuard ||
                            tcConfig.SelectedTab == tpPlotter ||
                            tcConfig.SelectedTab == tpNotify)
                        {
                            // Indexes follow the page order in tcConfig: 0 filter, 1 notify, 2
                            // translate, 3 guard, 4 statistics, 5 plotter. Statistics and plotter
                            // can be neither imported, exported nor applied to all tabs.
                            switch (tcConfig.SelectedIndex)
                            {
                                case 0:

                                    btnExport.Text = "Export Filters";
                                    btnImport.Text = "Import Filters";
                                    btnImport.Enabled = true;
                                    btnExport.Enabled = true;
                                    break;

                                case 1:

                                    btnExport.Text = "Export Notifications";
                                    btnImport.Text = "Import Notifications";
                                    btnImport.Enabled = true;
                                    btnExport.Enabled = true;

                                    break;

                                case 2:

                                    btnExport.Text = "Export Translations";
                                    btnImport.Text = "Import Translations";
                                    btnImport.Enabled = true;
                                    btnExport.Enabled = true;

                                    break;

                                case 3:

                                    btnExport.Text = "Export Guard";
                                    btnImport.Text = "Import Guard";
                                    btnImport.Enabled = true;
                                    btnExport.Enabled = true;
                                    break;

                                case 4:

                                    btnExport.Text = "Export Statistics";
                                    btnImport.Text = "Import Statistics";
                                    btnImport.Enabled = false;
                                    btnExport.Enabled = false;
                                    btnApplyAll.Enabled = false;
                                    break;

                                case 5:

                                    btnExport.Text = "Export Statistics";
                                    btnImport.Text = "Import Statistics";
                                    btnImport.Enabled = false;
                                    btnExport.Enabled = false;
                                    btnApplyAll.Enabled = false;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // No open log tab, or a page without apply semantics: everything
                        // apply-related is switched off and the buttons get their generic labels.
                        btnApply.Enabled = false;
                        btnApplyAll.Enabled = false;
                        btnExport.Text = "Export";
                        btnImport.Text = "Import";
                        chkDontApplyToHistory.Enabled = false;
                    }
                }
                if (Preferences.Instance.mGlobalSettings.mAutoHidePanel)
                {
                    // Stop then Start restarts the countdown, so the panel gets a full timeout
                    // after being reopened on a config page.
                    panelHideTimer.Stop();
                    if (tcConfig.SelectedTab == tpFilter ||
                        tcConfig.SelectedTab == tpNotify ||
                        tcConfig.SelectedTab == tpGuard ||
                        tcConfig.SelectedTab == tpPlotter ||
                        tcConfig.SelectedTab == tpStatistics ||
                        tcConfig.SelectedTab == tpTranslate)
                        panelHideTimer.Start();
                }
            }
            else
            {
                showPanelToolStripMenuItem.Text = Properties.Resources.MTailForm_collapseBtn_MouseClick_Show_Panel;
                splitContainer2.Panel2Collapsed = true;
            }
            log.Info("<<EXIT >> showPanelToolStripMenuItem_Click()");
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< helpToolStripMenuItem_Click()");
            // The compiled help file is expected in the application's startup folder.
            Help.ShowHelp(this, System.IO.Path.Combine(Application.StartupPath, "TailExpertHelp.chm"));
            log.Info("<<EXIT >> helpToolStripMenuItem_Click()");
        }

        private void closeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< closeAllToolStripMenuItem_Click()");
            CloseAllTabs(false);
            log.Info("<<EXIT >> closeAllToolStripMenuItem_Click()");
        }

        /// <summary>
        /// Asks for a target through GotoForm, which is seeded with index, and scrolls the tab's
        /// list view to that log line. If the line is not in _mItemsCache it is loaded on demand
        /// first. The list is then polled until the row appears. A linked tab, if panels are
        /// linked, is scrolled to the matching row shifted by the link offset.
        /// </summary>
        private void handleGoto(ExtendedTabPage tab, int index)
        {
            GotoForm gotoForm = new GotoForm(index);
            // Cancelling the dialog leaves the view unchanged.
            if (gotoForm.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            // gotoForm.Index is a log line number, not a row index. On-demand loading is needed
            // only when no cached row carries that line number; a load failure is logged and the
            // lookup below still runs.
            if (gotoForm.Index > 0 && tab._mLogPanel._mlistview._mItemsCache.Find(x => ((ItemProperties)x.Tag).mLineNr == gotoForm.Index) == null)
            {
                try
                {
                    tab._mLogPanel._mlistview.LoadOnDemandFrom(gotoForm.Index);
                }
                catch (Exception exc)
                {
                    log.Error(exc.Message);
                }
            }
            Cursor.Current = Cursors.Default;
            tab._mLogPanel._mlistview.SelectedIndices.Clear();
            // Clearing _mScroll keeps the view from following the tail, so the jump is not undone
            // by new lines.
            tab._mLogPanel._mScroll = false;
            UpdateToolButtons(tab);

            // Loading may finish asynchronously, so the row lookup is retried up to 10 times, 100
            // ms apart, pumping messages in between. That is at most about one second before
            // giving up silently.
            int iter = 10;
            do
            {
                index = IndexOfLineNumber(tab._mLogPanel._mlistview, gotoForm.Index);
                System.Threading.Thread.Sleep(100);
                Application.DoEvents();
            }
            while (--iter > 0 && index < 0);
            if (index < 0)
            {
                return;
            }

            // An index past the cache falls back to the last visible row. That keeps
            // TopItem inside the cache.
            tab._mLogPanel._mlistview.TopItem = tab._mLogPanel._mlistview._mItemsCache[(index >= 0 && index < tab._mLogPanel._mlistview._mItemsCache.Count) ? index : tab._mLogPanel._mlistview.GetVisibleCount() - 1];

            if (index >= 0)
            {
                tab._mLogPanel._mlistview._mItemsCache[index].Selected = true;

                tab._mLogPanel._mlistview.Items[index].Selected = true;
            }
            tab._mLogPanel._mlistview.EnsureVisible(index);
            bool isLinked = false;
            int lineOffset = 0;
            // Both outputs are filled here. lineOffset is the row shift between the two linked
            // panels.
            GetPanelsLinked(out isLinked, out lineOffset);

            // The non-short-circuit & evaluates both sides; the result matches && because both
            // sides are plain reads.
            if ((tab._mLinkTab != null) & isLinked)
            {
                // The linked row is index minus lineOffset, clamped to the linked cache. Example:
                // index 50 and offset 10 show linked row 40; an offset of 60 would give -10 and
                // show row 0; a result past the end shows the last row.
                if (((index - lineOffset) >= 0) && ((index - lineOffset) < tab._mLinkTab._mLogPanel._mlistview._mItemsCache.Count))
                {
                    tab._mLinkTab._mLogPanel._mlistview._mItemsCache[index - lineOffset].EnsureVisible();
                }
                else if ((index - lineOffset) < 0)
                {
                    tab._mLinkTab._mLogPanel._mlistview._mItemsCache[0].EnsureVisible();
                }
                else
                {
                    tab._mLinkTab._mLogPanel._mlistview._mItemsCache[tab._mLinkTab._mLogPanel._mlistview._mItemsCache.Count - 1].EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Opens the goto dialog for the active tab, seeded with a sensible starting row, and
        /// returns focus to the list afterwards.
        /// </summary>
        private void gotoToolStripMenu_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< gotoToolStripMenu_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }

            ExtendedListView listView = null;

            listView = tab._mLogPanel._mlistview;

            // Default seed is the last cached row, or 1 when the cache holds 0 or 1 rows (Count-1
            // is not above 0). A selected row overrides this.
            int lastIndex = (tab._mLogPanel._mlistview._mItemsCache.Count - 1) > 0 ? (tab._mLogPanel._mlistview._mItemsCache.Count - 1) : 1;
            if (listView.SelectedIndices.Count > 0)
                lastIndex = listView.SelectedIndices[0];

            // A seed of 0, whether from a selection of the first row or otherwise, is replaced by
            // the middle of the cache. Example: 200 cached rows give 100.
            if (lastIndex == 0)
                lastIndex = tab._mLogPanel._mlistview._mItemsCache.Count/2;
            handleGoto(tab, lastIndex);

            listView.Focus();
            log.Info("<<EXIT >> gotoToolStripMenu_Click()");
        }

        /// <summary>
        /// Signature used to marshal ClearLog onto the UI thread.
        /// </summary>
        delegate void SetClearLogCallback(ExtendedTabPage tab, int keep);

        /// <summary>
        /// Empties a tab's log view, or with keep &gt; 0 trims it to its last keep rows, and resets
        /// all state tied to row positions. Callable from any thread: off the UI thread it
        /// re-invokes itself synchronously through Invoke, and exceptions from that call are
        /// swallowed.
        /// </summary>
        private void ClearLog(ExtendedTabPage tab, int keep)
        {
            
            if (tab == null)
                return;

            if (this.InvokeRequired)
            {
                SetClearLogCallback d = new SetClearLogCallback(ClearLog);
                try { 
                this.Invoke(d, new object[] { tab, keep });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Engines are paused before any list is touched, so no lines are appended while
                // the caches are being cleared.
                foreach (TailEngine t in tab._mLogPanel._mTail)
                    t.StopLoad();
                if (tab._mLogPanel._mlistview == null ||
                    tab._mLogPanel._mLogText == null ||
                    tab._mLogPanel._mlistview._mItemsCache == null)
                    return;

                if (keep == 0)
                {
                    // Back to the top first: the view keeps its scroll position when emptied.
                    if (tab._mLogPanel._mlistview.VirtualListSize > 0)
                        tab._mLogPanel._mlistview.EnsureVisible(0);
                    // BeginUpdate/EndUpdate bracket the changes so the virtual list size and cache
                    // shrink without intermediate repaints.
                    tab._mLogPanel._mlistview.BeginUpdate();
                    tab._mLogPanel._mlistview.SetVirtualListSize(0);
                    tab._mLogPanel._mlistview._mItemsCache.Clear();
                    tab._mLogPanel._mLogText.Clear();
                    tab._mLogPanel._mlistview._mHiddenItems.Clear();
                    ResetCounts(tab);
                    // Engine line counters restart from 0 so new lines are numbered as in a fresh
                    // log.
                    foreach (TailEngine t in tab._mLogPanel._mTail)
                        t.ResetLineCount(0);
                    tab._mLogPanel._mlistview.EndUpdate();
                }
                else
                {
                    tab._mLogPanel._mlistview.BeginUpdate();
                    // Each pass removes the row just before the last keep rows, so only the newest
                    // keep rows remain. Example: Count 10 and keep 3 remove index 6, then 5, and
                    // so on down to index 0, leaving the former rows 7 to 9. The same rule is
                    // applied to _mLogText.
                    while (tab._mLogPanel._mlistview._mItemsCache.Count - keep > 0)
                    {
                        tab._mLogPanel._mlistview._mItemsCache.RemoveAt(tab._mLogPanel._mlistview._mItemsCache.Count - keep - 1);
                    }
                    while (tab._mLogPanel._mLogText.Count - keep > 0)
                    {
                        tab._mLogPanel._mLogText.RemoveAt(tab._mLogPanel._mLogText.Count - keep - 1);
                    }
                    // The virtual list size must match the trimmed cache, or the view would ask
                    // for rows that no longer exist.
                    tab._mLogPanel._mlistview.SetVirtualListSize(tab._mLogPanel._mlistview._mItemsCache.Count);
                    tab._mLogPanel._mlistview.EndUpdate();
                }
                tab._mLogPanel._mlistview.Invalidate();
                // The side-by-side container loses its offset and sync state because row positions
                // have changed.
                splitContainer3.Offset = 0;
                splitContainer3.PanelsSynced = false;
                splitContainer3.Refresh();
                // Status bar line: the selected row's log line number if the selection is above 0
                // and inside the cache, otherwise the first cached row's line number, or 0 when
                // the cache is empty. The total is summed over all engines of the tab.
                int lineNr = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
                int totalLines = 0;
                foreach (TailEngine t in tab._mLogPanel._mTail)
                    totalLines += t.mTotalLines;

                UpdateStatusBarLineNr(tab, lineNr > 0 && lineNr < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[lineNr].Tag).mLineNr : tab._mLogPanel._mlistview._mItemsCache.Count > 0 ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr : 0, totalLines);
                // Bookmarks, callouts and group properties are keyed to line numbers of the
                // cleared content, so they are dropped along with it.
                tab._mLogPanel._mTabProperties.mBookmarks.Clear();
                tab._mLogPanel._mTabProperties.mCallouts.Clear();
                tab._mLogPanel._mGroupProperties.Clear();
                _mFindForm.ClearFind();
                _mBookmarkForm.UpdateListview(tab);
                _mCommentForm.UpdateListview(tab);
                _mDetailForm.Clear();
                ResetLevelStatistics(tab);
                // Statistics, plot and the unhide menu reflect only the active tab, so they are
                // refreshed only when the cleared tab is that one.
                if (tab == MActivatedTab)
                {
                    _mStatisticsForm.UpdateForm(tab);
                    _mPlotForm.UpdateListView(tab, false, true);
                    unHideHiddenLoglinesToolStripMenuItem.Enabled = tab._mLogPanel._mlistview._mHiddenItems.Count > 0;
                }
                // Script tails with event handlers are restarted. Output windows are emptied,
                // OnEnter runs again, and only then is loading resumed; other tabs resume below.
                if (tab._mLogPanel._mTailType == TailType.LUASCRIPT_TAIL)
                {
                    if (tab._mLogPanel._mLuaEventHandlers.Count > 0)
                    {
                        // Each output window's text is emptied; the engine counters of the script
                        // tab are reset once per window.
                        foreach (KeyValuePair<string, ExtendedTabPage> entry in tab._mLogPanel._mOutputWindows)
                        {
                            entry.Value._mLogPanel._mLogText.Clear();
                            foreach (TailEngine t in tab._mLogPanel._mTail)
                                t.ResetLineCount(0);
                        }


                        foreach (KeyValuePair<string, ScriptHandler> entry in tab._mLogPanel._mLuaEventHandlers)
                        {
                            entry.Value.CallOnEnterFunction();
                        }
                        foreach (TailEngine t in tab._mLogPanel._mTail)
                            t.ContinueLoad();
                    }
                }
                else
                {
                    // The engines go on with the lines that arrive after the clear.
                    foreach (TailEngine t in tab._mLogPanel._mTail)
                        t.ContinueLoad();
                }
            }
        }

        /// <summary>
        /// Clears the active tab completely. A confirmation is asked first only when the
        /// mConfirmClear preference is set.
        /// </summary>
        private void clearWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< clearToolStripMenuItem_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }

            if (!Preferences.Instance.mGlobalSettings.mConfirmClear || (MessageBox.Show("Are you sure to clear the current window ?", "Attention !", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK))
                ClearLog(tab, 0);
            log.Info("<<EXIT >> clearToolStripMenuItem_Click()");
        }

        /// <summary>
        /// Removes all bookmarks of the active tab. Each bookmark key is a log line number, which
        /// is mapped to the current row. Rows still in the cache get their bookmark image index set
        /// back to 0, and keys whose row is no longer cached are skipped.
        /// </summary>
        private void clearBookmarksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info("<<ENTER>> clearBookmarksToolStripMenuItem1_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            ExtendedListView listView = null;

            listView = tab._mLogPanel._mlistview;

            foreach (KeyValuePair<int, Preferences.Bookmark> kvp in tab._mLogPanel._mTabProperties.mBookmarks)
            {
                int index = IndexOfLineNumber(listView, kvp.Key);
                if (index >= 0 && index < tab._mLogPanel._mlistview._mItemsCache.Count)
                {
                    ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[index].Tag).mBookMarkImageIndex = 0;
                }
            }
            // The dictionary is cleared only after the loop, since clearing it while enumerating
            // would throw.
            tab._mLogPanel._mTabProperties.mBookmarks.Clear();
            _mBookmarkForm.UpdateListview(tab);
            listView.Refresh();
            log.Info("<<EXIT >> clearBookmarksToolStripMenuItem1_Click()");
        }

        /// <summary>
        /// Same as clearing bookmarks, but for callouts (comments): the callout image index is
        /// reset on rows still cached, then the dictionary is emptied and the comment form
        /// refreshed.
        /// </summary>
        private void clearCommentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info("<<ENTER>> clearCommentsToolStripMenuItem1_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }

            ExtendedListView listView = null;

            listView = tab._mLogPanel._mlistview;

            foreach (KeyValuePair<int, Preferences.CalloutProperties> kvp in tab._mLogPanel._mTabProperties.mCallouts)
            {
                int index = IndexOfLineNumber(tab._mLogPanel._mlistview, kvp.Key);
                if (index >= 0 && index < tab._mLogPanel._mlistview._mItemsCache.Count)
                {
                    ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[index].Tag).mCalloutImageIndex = 0;
                }
                // The list repaints once per callout. With no callouts, no repaint happens here.
                listView.Refresh();
            }

            tab._mLogPanel._mTabProperties.mCallouts.Clear();
            _mCommentForm.UpdateListview(tab);
            log.Info("<<EXIT >> clearCommentsToolStripMenuItem1_Click()");
        }

        private void tipsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The form is shown modeless and is not kept in a field.
            TipsForm form = new TipsForm();
            form.Show();
        }

        private void Item_Click(object sender, EventArgs e)
        {
            // The clicked menu item's text is passed on as the log format name for the active tab.
            ApplyLogFormat(MActivatedTab, ((ToolStripMenuItem)sender).Text);
        }

        /// <summary>
        /// Starts the busy dialog on its own thread. The semaphore slot is taken first, with no
        /// timeout, so a second ShowBusy blocks until the previous dialog has released its slot.
        /// </summary>
        public static void ShowBusy()
        {
            busyDlgSema.WaitOne(-1);
            thread = new Thread(new ThreadStart(RunForm));
            thread.Name = "BusyDlg";
            thread.Start();
        }


        /// <summary>
        /// Closes the busy dialog. Close and Dispose are posted with BeginInvoke because the dialog
        /// belongs to the BusyDlg thread. The wait is capped at 5000 ms, so the close goes ahead
        /// even if no slot became free. Exceptions are only logged.
        /// </summary>
        public static void HideBusy()
        {
            try
            {
                busyDlgSema.WaitOne(5000);
                if (busyDlg != null)
                {
                    busyDlg.BeginInvoke(new MethodInvoker(busyDlg.Close));
                    busyDlgSema.Release();
                    busyDlg.BeginInvoke(new MethodInvoker(busyDlg.Dispose));
                    // Clearing the field lets a later HideBusy do nothing when no dialog is
                    // showing.
                    busyDlg = null;
                }
            }
            catch (Exception e)
            {
                log.Error("Exception: " + e.Message + "," + e.StackTrace);
            }
        }

        /// <summary>
        /// Thread body for ShowBusy. It builds the dialog owned by the main form and runs a message
        /// loop until the dialog closes, then releases the semaphore. If This is null, no dialog is
        /// created, and HideBusy later finds busyDlg null.
        /// </summary>
        public static void RunForm()
        {
            if (This == null)
                return;
            try
            {
                busyDlg = new BusyDlg(This, busyDlgSema);
                busyDlg.Owner = This;
                busyDlg.BringToFront();
                // Application.Run blocks this thread until the dialog's form closes, so the
                // Release below happens only after close.
                Application.Run(busyDlg);
                busyDlgSema.Release();
            }
            catch (Exception e)
            {
                log.Error("Exception: " + e.Message+","+e.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user pick tabs from both panels to merge. Merging only happens on OK with at
        /// least two tabs chosen, and timestamp and identifier options are passed through
        /// unchanged.
        /// </summary>
        private void mergeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< mergeToolStripMenuItem_Click()");
            MergeSelectorForm mergeSelector = new MergeSelectorForm(fileTabsL, fileTabsR);
            mergeSelector.StartPosition = FormStartPosition.CenterParent;
            if ((mergeSelector.ShowDialog() == DialogResult.OK) && mergeSelector.SelectedTabs.Count() > 1)
            {
                MergeLogTab(mergeSelector.SelectedTabs, mergeSelector.AddTimeStamp, mergeSelector.AddIdentifier, mergeSelector.Identifier, Preferences.Side.Any);
            }
            log.Info("<<EXIT >> mergeToolStripMenuItem_Click()");
        }

        /// <summary>
        /// Rebuilds the active tab's view and restores its top row afterwards. List formatting is
        /// reapplied first when the global font differs from the list's font.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< refreshToolStripMenuItem_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }

            // Top row captured before reloading so the view can scroll back to it.
            int index = tab._mLogPanel._mlistview.topIndex;

            tab._mLogPanel._mlistview.Cursor = Cursors.WaitCursor;
            
            if (Preferences.Instance.mGlobalSettings.mFont.Compare(tab._mLogPanel._mlistview.Font) != true)
            {
                SetListViewFormat(tab);
            }
            // Compare tabs are rebuilt from their source tabs. Whichever tab of the pair sits in
            // the left panel gets the left skip-lines and column settings, and the other gets the
            // right ones. The pair is then compared again, and the method returns before the sync
            // reset at the end.
            if (tab._mLogPanel._mTailType == TailType.COMPARE_TAIL)
            { 
                if (fileTabsL.Contains(tab) == true)
                {
                    tab._mLogPanel._mLogText = new List<KeyValuePair<string, string>>(BuildLogText4Compare(tab._mLogPanel._mlistview._mSourceTab, _mSkipLinesLeft, -1, false, _mSelectedColumnsLeft, true));
                    tab._mLinkTab._mLogPanel._mLogText = new List<KeyValuePair<string, string>>(BuildLogText4Compare(tab._mLinkTab._mLogPanel._mlistview._mSourceTab, _mSkipLinesRight, -1, false, _mSelectedColumnsRight, true));
                    CompareTabs(tab, tab._mLinkTab, tab._mLogPanel._mLogText, tab._mLinkTab._mLogPanel._mLogText, _mSkipCharsLeft, _mSkipCharsRight, true);
                }
                else
                {
                    tab._mLinkTab._mLogPanel._mLogText = new List<KeyValuePair<string, string>>(BuildLogText4Compare(tab._mLinkTab._mLogPanel._mlistview._mSourceTab, _mSkipLinesLeft, -1, false, _mSelectedColumnsLeft, true));
                    tab._mLogPanel._mLogText = new List<KeyValuePair<string, string>>(BuildLogText4Compare(tab._mLogPanel._mlistview._mSourceTab, _mSkipLinesRight, -1, false, _mSelectedColumnsRight, true));
                    CompareTabs(tab, tab._mLinkTab, tab._mLogPanel._mLogText, tab._mLinkTab._mLogPanel._mLogText, _mSkipCharsLeft, _mSkipCharsRight, true);
                }
                if (tab._mLogPanel._mlistview._mItemsCache.Count > 0)
                {
                    tab._mLogPanel._mlistview.EnsureVisible(index);
                }
                tab._mLogPanel._mlistview.Cursor = Cursors.Default;
                return;
            }
            else
            {
                // Level statistics are reset before reloading; the reload builds them again from
                // the reloaded lines.
                ResetLevelStatistics(tab);
                ReloadListview(tab);
                if (tab._mLogPanel._mlistview._mItemsCache.Count > 0)
                {
                    tab._mLogPanel._mlistview.EnsureVisible(index);
                }
                // With synced panels, the other visible panel is reloaded as well so both stay
                // consistent. The sync flag is then cleared below.
                if (splitContainer3.PanelsSynced)
                {
                    if (tab == MVisibleTabLeft)
                    {
                        index = MVisibleTabRight._mLogPanel._mlistview.topIndex;
                        ReloadListview(MVisibleTabRight);
                    }
                    else if (tab == MVisibleTabRight)
                    {
                        index = MVisibleTabLeft._mLogPanel._mlistview.topIndex;
                        ReloadListview(MVisibleTabLeft);
                    }
                }
            }
            splitContainer3.PanelsSynced = false;
            splitContainer3.Refresh();

            tab._mLogPanel._mlistview.Cursor = Cursors.Default;
            log.Info("<<EXIT >> refreshToolStripMenuItem_Click()");
        }
        /// <summary>
        /// Toggles the file tree panel and saves its state in mFileTreeCollapsed. The panel is also
        /// hidden or shown explicitly, in addition to being collapsed.
        /// </summary>
        private void hideFileTreeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< hideFileTreeToolStripMenuItem_Click()");
            if (!splitContainer1.Panel1Collapsed)
            {
                hideFileTreeToolStripMenuItem.Text = Properties.Resources.MTailForm_hideFileTreeToolStripMenuItem_Click_Show_FileTree;
                splitContainer1.Panel1Collapsed = true;
                Preferences.Instance.mGlobalSettings.mFileTreeCollapsed = true;
                splitContainer1.Panel1.Hide();
            }
            else
            {
                hideFileTreeToolStripMenuItem.Text = Properties.Resources.MTailForm_hideFileTreeToolStripMenuItem_Click_Hide_FileTree;
                Preferences.Instance.mGlobalSettings.mFileTreeCollapsed = false;
                splitContainer1.Panel1Collapsed = false;
                splitContainer1.Panel1.Show();
            }
            log.Info("<<EXIT >> hideFileTreeToolStripMenuItem_Click()");
        }

        /// <summary>
        /// Hides the selected rows by moving them from _mItemsCache to _mHiddenItems, where the
        /// unhide command can find them.
        /// </summary>
        private void removeSelectedLoglinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< removeSelectedLoglinesToolStripMenuItem_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            tab._mLogPanel._mlistview.BeginUpdate();

            // Indices are processed from highest to lowest so each RemoveAt leaves the smaller
            // indices still to process valid. Example: selection {2, 5} removes 5 first, then 2.
            List<int> selectedIndices = tab._mLogPanel._mlistview.SelectedIndices.Cast<int>().OrderByDescending(i => i).ToList();
            foreach (int index in selectedIndices)
            {
                tab._mLogPanel._mlistview._mHiddenItems.Add(tab._mLogPanel._mlistview._mItemsCache[index]);
                tab._mLogPanel._mlistview._mItemsCache.RemoveAt(index);
            }
            // The selection is cleared and the virtual size shrunk to the new cache count; stale
            // indices would point past or at the wrong rows.
            tab._mLogPanel._mlistview.SelectedIndices.Clear();
            tab._mLogPanel._mlistview.SetVirtualListSize(tab._mLogPanel._mlistview._mItemsCache.Count);
            tab._mLogPanel._mlistview.EndUpdate();
            RefreshActiveTab();
            log.Info("<<EXIT >> removeSelectedLoglinesToolStripMenuItem_Click()");
        }

        /// <summary>
        /// Stores the current column widths of the active tab into its log format's settings, keyed
        /// by column name.
        /// </summary>
        private void saveColumnWidthMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< saveColumnWidthMenuItem_Click()");
            ExtendedTabPage tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }

            // List.Find returns a default KeyValuePair when no format name matches, whose Value is
            // null, which sends control to the error branch.
            Preferences.LogFormatProperties logFormat = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(tab._mLogPanel._mTabProperties.mLogFormat.mName)).Value;
            if (logFormat != null)
            {
                // Columns start at index 2, so the first two columns' widths are never saved.
                for (int i = 2; i < tab._mLogPanel._mlistview.Columns.Count; i++)
                {
                    logFormat.mColumns[tab._mLogPanel._mlistview.Columns[i].Name] = tab._mLogPanel._mlistview.Columns[i].Width;
                }
            }
            else
            {
                log.Error(string.Format("Unable to find logFormat properties for {0}", tab._mLogPanel._mTabProperties.mLogFormat));
            }
            log.Info("<<EXIT >> saveColumnWidthMenuItem_Click()");
        }

        /// <summary>
        /// Calls Update() on the newly selected config page, which paints pending invalidated areas
        /// at once. The page order is 0 filter, 1 notify, 2 translate, 3 guard, 4 statistics, 5
        /// plotter, 6 find, 7 bookmark, 8 notes, 9 detail.
        /// </summary>
        private void tcConfig_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (tcConfig.SelectedIndex)
            {
                case 0:
                    tpFilter.Update();
                    break;

                case 1:
                    tpNotify.Update();
                    break;

                case 2:
                    tpTranslate.Update();
                    break;

                case 3:
                    tpGuard.Update();
                    break;

                case 4:
                    tpStatistics.Update();
                    break;

                case 5:
                    tpPlotter.Update();
                    break;

                case 6:
                    tpFind.Update();
                    break;

                case 7:
                    tpBookmark.Update();
                    break;

                case 8:
                    tpNotes.Update();
                    break;

                case 9:
                    tpDetail.Update();
                    break;
            }
        }

        /// <summary>
        /// Runs when a config page is selected. It refreshes that page's form for the active tab,
        /// sets the labels and enabled state of the Apply, Import and Export buttons, and stops the
        /// auto-hide timer on read-only pages. Any exception ends the handler silently, leaving
        /// later steps undone.
        /// </summary>
        private void tcConfig_Selected(object sender, TabControlEventArgs e)
        {
            try
            {
                if (e.TabPage == tpNotify)
                {
                    // Notify, filter and translate save the form state for the active tab before
                    // reloading their list from it.
                    _mNotifyForm.Save(MActivatedTab);
                    _mNotifyForm.UpdateListView(MActivatedTab, MActivatedTab, true);
                }
                if (e.TabPage == tpFilter)
                {
                    _mFilterForm.Save(MActivatedTab);
                    _mFilterForm.UpdateListView(MActivatedTab, MActivatedTab, true);
                }
                if (e.TabPage == tpTranslate)
                {
                    _mReplaceForm.Save(MActivatedTab);
                    _mReplaceForm.UpdateListView(MActivatedTab, MActivatedTab, true);
                }
                if (e.TabPage == tpStatistics)
                {
                    _mStatisticsForm.UpdateListView(MActivatedTab, false);
                }
                if (e.TabPage == tpPlotter)
                {
                    _mPlotForm.UpdateListView(MActivatedTab, true);
                }

                if (e.TabPage == tpGuard)
                {
                    _mGuardForm.UpdateForm(MActivatedTab);
                }
                if (e.TabPage == tpNotes)
                {
                    _mCommentForm.UpdateListview(MActivatedTab);
                }
                if (e.TabPage == tpBookmark)
                {
                    _mBookmarkForm.UpdateListview(MActivatedTab);
                }
                // Labels only; the block below sets the same labels again together with the
                // enabled state whenever apply is possible.
                switch (tcConfig.SelectedIndex)
                {
                    case 0:

                        btnExport.Text = "Export Filters";
                        btnImport.Text = "Import Filters";
                        break;

                    case 1:

                        btnExport.Text = "Export Notifications";
                        btnImport.Text = "Import Notifications";
                        break;

                    case 2:

                        btnExport.Text = "Export Translations";
                        btnImport.Text = "Import Translations";
                        break;
                    case 4:

                        btnExport.Text = "Export Statistics";
                        btnImport.Text = "Import Statistics";
                        break;

                    case 5:

                        btnExport.Text = "Export Plot";
                        btnImport.Text = "Import Plot";
                        break;
                    case 6:

                        btnExport.Text = "Export Scope";
                        btnImport.Text = "Import Scope";
                        break;
                }

                // Apply needs at least one open log tab and a page that edits log processing.
                // Statistics, plotter and scope allow neither import, export nor apply-to-all.
                if (numTabs > 0 &&
                    (tcConfig.SelectedTab == tpFilter ||
                    tcConfig.SelectedTab == tpNotify ||
                    tcConfig.SelectedTab == tpGuard ||
                    tcConfig.SelectedTab == tpTranslate ||
                    tcConfig.SelectedTab == tpPlotter ||
                    tcConfig.SelectedTab == tpStatistics))
                {
                    btnApply.Enabled = true;
                    btnApplyAll.Enabled = true;
                    chkDontApplyToHistory.Enabled = true;
                    switch (tcConfig.SelectedIndex)
                    {
                        case 0:

                            btnExport.Text = "Export Filters";
                            btnImport.Text = "Import Filters";
                            btnImport.Enabled = true;
                            btnExport.Enabled = true;
                            break;

                        case 1:

                            btnExport.Text = "Export Notifications";
                            btnImport.Text = "Import Notifications";
                            btnImport.Enabled = true;
                            btnExport.Enabled = true;

                            break;

                        case 2:

                            btnExport.Text = "Export Translations";
                            btnImport.Text = "Import Translations";
                            btnImport.Enabled = true;
                            btnExport.Enabled = true;

                            break;

                        case 3:

                            btnExport.Text = "Export Guard";
                            btnImport.Text = "Import Guard";
                            btnImport.Enabled = true;
                            btnExport.Enabled = true;
                            break;

                        case 4:

                            btnExport.Text = "Export Statistics";
                            btnImport.Text = "Import Statistics";
                            btnImport.Enabled = false;
                            btnExport.Enabled = false;
                            btnApplyAll.Enabled = false;
                            break;

                        case 5:

                            btnExport.Text = "Export Plotter";
                            btnImport.Text = "Import Plotter";
                            btnImport.Enabled = false;
                            btnExport.Enabled = false;
                            btnApplyAll.Enabled = false;
                            break;
                        case 6:

                            btnExport.Text = "Export Scope";
                            btnImport.Text = "Import Scope";
                            btnImport.Enabled = false;
                            btnExport.Enabled = false;
                            btnApplyAll.Enabled = false;
                            break;
                    }
                }
                else
                {
                    // Otherwise every apply, import and export control is disabled and the labels
                    // fall back to the generic text.
                    btnApply.Enabled = false;
                    btnApplyAll.Enabled = false;
                    btnImport.Enabled = false;
                    btnExport.Enabled = false;
                    btnExport.Text = "Export";
                    btnImport.Text = "Import";
                    chkDontApplyToHistory.Enabled = false;
                }


                // On these pages the panel is kept open: the auto-hide countdown is stopped and
                // not restarted.
                if (tcConfig.SelectedTab == tpFind ||
                    tcConfig.SelectedTab == tpBookmark ||
                    tcConfig.SelectedTab == tpNotes ||
                    tcConfig.SelectedTab == tpDetail ||
                    tcConfig.SelectedTab == tpPlotter ||
                    tcConfig.SelectedTab == tpStatistics)
                {
                    panelHideTimer.Stop();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the graph wizard modally for the active tab. Without an active tab the user is
        /// warned and nothing opens.
        /// </summary>
        private void graphWizardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MActivatedTab==null)
            {
                 MessageBox.Show("Please select a logview as the source", "Missing logdata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }


            GraphWizardForm form = new GraphWizardForm(MActivatedTab);
            form.ShowDialog();
        }

        /// <summary>
        /// Toggles between showing both log view panels and hiding empty ones. If exactly one panel
        /// is collapsed, both are shown. Otherwise each panel with no tabs is collapsed. Example: 0
        /// tabs left and 2 right collapse only the left panel.
        /// </summary>
        private void sideBySidePanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if ((!splitContainer3.Panel1Collapsed && splitContainer3.Panel2Collapsed) ||
                (splitContainer3.Panel1Collapsed && !splitContainer3.Panel2Collapsed))
            {
                sideBySidePanelToolStripMenuItem.Text = "Hide Empty LogView Panel";
                splitContainer3.Panel1Collapsed = false;
                splitContainer3.Panel2Collapsed = false;
            }
            else
            {
                sideBySidePanelToolStripMenuItem.Text = "View Both LogView Panels";
                if(fileTabsL.TabCount == 0)
                    splitContainer3.Panel1Collapsed = true;
                if (fileTabsR.TabCount == 0)
                    splitContainer3.Panel2Collapsed = true;

            }
        }
    }
}
