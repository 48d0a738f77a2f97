/*
 * Brings the main window's menus, toolbars, status bar and docked tool forms in line with one log
 * tab. UpdateTabStatus first moves itself onto the UI thread. It then records the tab's side and,
 * when the tab is already active or an update is forced, makes it MActivatedTab, bolds its header
 * and leaves it in MPrevActivatedTab for the next call. Menu items are enabled, checked or hidden
 * by the tab's TailType and log format, the filter, notify, replace, statistics, plot and other
 * forms are pointed at the tab, and compare or synced tabs get a position marker drawn over the
 * graph panel. A CUSTOM_TAIL tab gets most tools disabled, a null tab resets the window to its
 * empty state, and every UI-thread call ends by setting the save-session and close items from the
 * total tab count.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

using log4net;



namespace TailExpert
{
    public partial class MTailForm : Form
    {
        /// <summary>
        /// Matches UpdateTabStatus's parameter list, so the method can pass itself to
        /// Control.Invoke when it is called off the UI thread.
        /// </summary>
        private delegate void SetUpdateTabStatusCallback(TabControlDnD tabCtrl, ExtendedTabPage tab, bool forceUpdate, bool saveForms, bool switchTab = true);

        /// <summary>
        /// Can be called from any thread. On the UI thread, tab picks the branch. A null tab resets
        /// the window. A non-null tab always has its side set, but the full refresh runs only when
        /// forceUpdate is true or the tab is already MActivatedTab, and then only when switchTab is
        /// true. With switchTab false, only the side, the find form flag and the steps common to
        /// every call change. saveForms is passed unchanged to the filter, notify, replace and plot
        /// forms.
        /// </summary>
        private void UpdateTabStatus(TabControlDnD tabCtrl, ExtendedTabPage tab, bool forceUpdate, bool saveForms, bool switchTab = true)
        {
            // Controls may only be touched on the thread that created them, so a call from any
            // other thread is sent to the UI thread, and all the work below happens there.
            if (this.InvokeRequired)
            {
                // Wraps this same method, so the marshalled call comes back into the else branch
                // with identical arguments.
                SetUpdateTabStatusCallback d = new SetUpdateTabStatusCallback(UpdateTabStatus);
                // Invoke blocks until the UI thread has run the call and rethrows whatever the
                // call threw. Every such exception, and any that Invoke itself raises, is caught
                // and dropped here, so callers on worker threads never see a failure.
                try
                {
                    // The array order must follow the delegate's parameter order. switchTab is
                    // passed explicitly because optional defaults do not apply to Invoke's object
                    // array.
                    this.Invoke(d, new object[] { tabCtrl, tab, forceUpdate, saveForms, switchTab });
                }
                catch (Exception)
                {
                    // ignore
                }
            }
            else
            {
                // Counted once, from both tab controls, before any branch. It drives the compare
                // and all-tabs toolbar checks below and the close and save items at the end.
                numTabs = fileTabsL.TabPages.Count + fileTabsR.TabPages.Count;

                // Captures the previously activated tab before MActivatedTab and MPrevActivatedTab
                // are changed further down, so the fonts and the forms' UpdateListView calls can
                // still refer to it.
                ExtendedTabPage prevTab = MPrevActivatedTab;

                // Each link of the chain is checked for null, so a tab without a list view or
                // without a shown tooltip is simply skipped.
                if ((prevTab != null) && (prevTab._mLogPanel._mlistview != null) && (prevTab._mLogPanel._mlistview.Mtooltip != null) && (prevTab._mLogPanel._mlistview.Mtooltip.mObject != null))
                {
                    // Hides any tooltip still shown on the previous tab's list view, so it does
                    // not remain on screen after the switch.
                    prevTab._mLogPanel._mlistview.Mtooltip.Hide(prevTab._mLogPanel._mlistview, true, 500);
                }

                if (tab != null)
                {
                    // The side comes from the tab's current parent. Any parent other than
                    // fileTabsL, including no parent at all, counts as Right.
                    if (tab.Parent == fileTabsL)
                    {
                        tab.side = Preferences.Side.Left;
                    }
                    else
                    {
                        tab.side = Preferences.Side.Right;
                    }

                    // A tab that is neither active nor forced is left alone apart from its side.
                    // forceUpdate lets a caller refresh the status for a tab that is not yet the
                    // active one.
                    if ((forceUpdate) || (MActivatedTab == tab))
                    {
                        // The find form's mClearSearchResults flag is raised before the switchTab
                        // check, so it is set even when no switch follows.
                        _mFindForm.mClearSearchResults = true;

                        if (switchTab == true)
                        {
                            // Update
                            if (prevTab != null)
                            {
                                // Only the activated tab's header is drawn bold. The previous tab
                                // goes back to regular here, and the new one is made bold just
                                // below. Its parent is invalidated so the header repaints.
                                prevTab.Font = new Font(prevTab.Font, FontStyle.Regular);
                                if (prevTab.Parent != null)
                                {
                                    prevTab.Parent.Invalidate();
                                }
                            }

                            // Save tab
                            MActivatedTab = tab;

                            // The side that holds the new tab gets it as its visible tab. The
                            // other side takes its own SelectedTab, or null when that control has
                            // no pages. The cast assumes that every page in both controls is an
                            // ExtendedTabPage.
                            if (fileTabsL.TabPages.Contains(tab))
                            {
                                MVisibleTabLeft = tab;
                                if (fileTabsR.TabCount > 0)
                                {
                                    MVisibleTabRight = (ExtendedTabPage)fileTabsR.SelectedTab;
                                }
                                else
                                {
                                    MVisibleTabRight = null;
                                }
                            }
                            else
                            {
                                MVisibleTabRight = tab;
                                if (fileTabsL.TabCount > 0)
                                {
                                    MVisibleTabLeft = (ExtendedTabPage)fileTabsL.SelectedTab;
                                }
                                else
                                {
                                    MVisibleTabLeft = null;
                                }
                            }

                            // Set tab bold
                            tab.Font = new Font(tab.Font, FontStyle.Bold);

                            // The split container's linked state follows the tab's own _mLinked
                            // value, so it changes with each activation.
                            splitContainer3.PanelsLinked = tab._mLinked;

                            if (tab.Parent != null)
                            {
                                // Invalidate followed by Update repaints the tab control at once,
                                // before the selection below changes it.
                                tab.Parent.Invalidate();
                                tab.Parent.Update();
                                ((TabControlDnD)tab.Parent).SelectedTab = tab;

                                // Scrolling is only adjusted for a tab whose list view exists,
                                // holds cached items and has _mScroll on.
                                if ((tab._mLogPanel._mlistview != null) && (tab._mLogPanel._mlistview._mItemsCache.Count > 0) && (tab._mLogPanel._mScroll == true))
                                {
                                    // Puts the last screenful at the top. With 1000 cached items
                                    // and 30 visible, TopItem becomes item 970. With 10 items and
                                    // 30 visible, Math.Max keeps the index at 0.
                                    tab._mLogPanel._mlistview.TopItem = tab._mLogPanel._mlistview._mItemsCache[Math.Max(0, tab._mLogPanel._mlistview._mItemsCache.Count - tab._mLogPanel._mlistview.GetVisibleCount())];
                                }
                            }

                            tab.Focus();

                            // A CUSTOM_TAIL tab skips this whole refresh and takes the else branch
                            // further down, which hides or disables most menus and forms.
                            if (tab._mLogPanel._mTailType != TailType.CUSTOM_TAIL)
                            {
                                // Once the tab is shown, the tray icon update and the tab's
                                // receiving indicator are both called with false.
                                TailEngine.TrayIconUpdateEventArgs e1 = new TailEngine.TrayIconUpdateEventArgs(tab, false);
                                trayIconUpdate(e1);

                                tab.UpdateTabReceivingIndicator(false);

                                // Formatting applies to every tail type reaching here except
                                // COMPARE_TAIL. HEX-ASCII is enabled only for tabs with
                                // _mPlainText set, and it is disabled in every other case.
                                if (tab._mLogPanel._mTailType != TailType.COMPARE_TAIL)
                                {
                                    // Show Formatting menu
                                    formatToolStripMenuItem.Visible = true;
                                    formatToolStripMenuItem.Enabled = true;

                                    if (tab._mLogPanel._mPlainText == true)
                                    {
                                        // Show HEX-ASCII menu
                                        showHexAsciiToolStripMenuItem.Visible = true;
                                        showHexAsciiToolStripMenuItem.Enabled = true;
                                    }
                                    else
                                    {
                                        // Disable Show HEX-ASCII menu
                                        showHexAsciiToolStripMenuItem.Enabled = false;
                                    }
                                }
                                else
                                {
                                    // Disable Show HEX-ASCII menu
                                    showHexAsciiToolStripMenuItem.Enabled = false;
                                    formatToolStripMenuItem.Visible = false;
                                    formatToolStripMenuItem.Enabled = false;
                                }

                                // The logcat filter, ADB shell and device reset items, plus their
                                // two separators, are shown and enabled only for ADB_TAIL tabs.
                                if (tab._mLogPanel._mTailType != TailType.ADB_TAIL)
                                {
                                    changeLogcatFilterToolStripMenuItem.Visible = false;
                                    changeLogcatFilterToolStripMenuItem.Enabled = false;

                                    openAdbShellToolStripMenuItem.Visible = false;
                                    resetAdbDeviceToolStripMenuItem.Visible = false;

                                    openAdbShellToolStripMenuItem.Enabled = false;
                                    resetAdbDeviceToolStripMenuItem.Enabled = false;

                                    toolStripSeparator18.Visible = false;
                                    toolStripSeparator19.Visible = false;
                                }
                                else
                                {
                                    changeLogcatFilterToolStripMenuItem.Visible = true;
                                    changeLogcatFilterToolStripMenuItem.Enabled = true;

                                    openAdbShellToolStripMenuItem.Visible = true;
                                    resetAdbDeviceToolStripMenuItem.Visible = true;

                                    openAdbShellToolStripMenuItem.Enabled = true;
                                    resetAdbDeviceToolStripMenuItem.Enabled = true;

                                    toolStripSeparator18.Visible = true;
                                    toolStripSeparator19.Visible = true;
                                }

                                // Both merge items stay visible for every tail type here, but only
                                // NORMAL_TAIL enables them.
                                if (tab._mLogPanel._mTailType != TailType.NORMAL_TAIL)
                                {
                                    mergeToolStripMenuItem.Enabled = false;
                                    mergeToolStripMenuItem.Visible = true;

                                    mergeTabsToolStripMenuItem.Enabled = false;
                                    mergeTabsToolStripMenuItem.Visible = true;
                                }
                                else
                                {
                                    mergeToolStripMenuItem.Enabled = true;
                                    mergeToolStripMenuItem.Visible = true;

                                    mergeTabsToolStripMenuItem.Enabled = true;
                                    mergeTabsToolStripMenuItem.Visible = true;
                                }

                                // MERGE_TAIL disables reload and refresh in both menus. The reload
                                // items are assigned again further down by tail type, and that
                                // later assignment decides their final state. The refresh items
                                // keep the value set here.
                                if (tab._mLogPanel._mTailType == TailType.MERGE_TAIL)
                                {
                                    reloadFileToolStripMenuItem.Enabled = false;
                                    refreshToolStripMenuItem.Enabled = false;

                                    reloadFileToolStripMenuItem1.Enabled = false;
                                    refreshToolStripMenuItem2.Enabled = false;
                                }
                                else
                                {
                                    reloadFileToolStripMenuItem.Enabled = true;
                                    refreshToolStripMenuItem.Enabled = true;

                                    reloadFileToolStripMenuItem1.Enabled = true;
                                    refreshToolStripMenuItem2.Enabled = true;
                                }

                                // Edit, view, save, print and reverse order are always available
                                // to a tab that reaches this point.
                                editToolStripMenuItem.Visible = true;
                                editToolStripMenuItem.Enabled = true;

                                viewToolStripMenuItem.Visible = true;
                                viewToolStripMenuItem.Enabled = true;

                                saveToolStripMenuItem.Enabled = true;
                                saveAsAndReloadToolStripMenuItem.Enabled = true;
                                saveSelectedToolStripMenuItem.Enabled = true;

                                printToolStripMenuItem.Enabled = true;
                                printSelectedToolStripMenuItem.Enabled = true;
                                printPreviewToolStripMenuItem.Enabled = true;

                                reverseOrderToolStripMenuItem.Visible = true;
                                reverseOrderToolStripMenuItem.Enabled = true;

                                // Unhiding is offered only when the tab has a list view and at
                                // least one hidden item is recorded for it.
                                unHideHiddenLoglinesToolStripMenuItem.Enabled = (tab._mLogPanel._mlistview != null) && (tab._mLogPanel._mlistview._mHiddenItems.Count > 0);

                                // Checked and CheckState are both set from the tab's mReverseOrder
                                // value, so the two stay consistent.
                                reverseOrderToolStripMenuItem.Checked = tab._mLogPanel._mTabProperties.mReverseOrder;
                                reverseOrderToolStripMenuItem.CheckState = (tab._mLogPanel._mTabProperties.mReverseOrder) ? CheckState.Checked : CheckState.Unchecked;

                                // MActivatedTab was set to tab above, so this reads the same tab's
                                // reverse order setting.
                                reverseViewToolStripMenuItem.Checked = MActivatedTab._mLogPanel._mTabProperties.mReverseOrder;
                                reverseViewToolStripMenuItem.CheckState = (MActivatedTab._mLogPanel._mTabProperties.mReverseOrder) ? CheckState.Checked : CheckState.Unchecked;

                                groupSubToolStripMenuItem.Enabled = true;
                                // Regrouping needs at least one group condition in the tab's
                                // properties.
                                regroupCurrentLogToolStripMenuItem.Enabled = (tab._mLogPanel._mTabProperties.mGroupConditions.Count > 0);

                                // A timestamp offset can only be added when the log format parses
                                // timestamps.
                                addTimestampOffsetToolStripMenuItem.Enabled = tab._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp;

                                // Each side's toolbar is enabled only when its panel is not
                                // collapsed, it has at least one page, and its visible tab is not
                                // a CUSTOM_TAIL. MVisibleTabLeft and MVisibleTabRight were
                                // assigned above, and they are only dereferenced when their side
                                // has pages.
                                toolStripLeft.Enabled = (!splitContainer3.Panel1Collapsed && (fileTabsL.TabCount > 0) && (MVisibleTabLeft._mLogPanel._mTailType != TailType.CUSTOM_TAIL));
                                toolStripRight.Enabled = (!splitContainer3.Panel2Collapsed && (fileTabsR.TabCount > 0) && (MVisibleTabRight._mLogPanel._mTailType != TailType.CUSTOM_TAIL));

                                // The level menu needs a format whose name differs from sPlainText
                                // and that has mIconifyLevel set.
                                selectMinVisibleLogLevelToolStripMenuItem.Enabled = ((tab._mLogPanel._mTabProperties.mLogFormat.mName.Equals(sPlainText) != true) && (tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel));
                                // Date-time filtering needs a format other than sPlainText that
                                // parses either dates or timestamps.
                                filterOnDateTimeToolStripMenuItem.Enabled = ((tab._mLogPanel._mTabProperties.mLogFormat.mName.Equals(sPlainText) != true) && ((tab._mLogPanel._mTabProperties.mLogFormat.mParseDate) || (tab._mLogPanel._mTabProperties.mLogFormat.mParseTimeStamp)));

                                // Uses the same test as the level menu. It decides whether the
                                // level menu, the pie chart toggle and the graph form follow this
                                // tab.
                                if ((tab._mLogPanel._mTabProperties.mLogFormat.mName.Equals(sPlainText) != true) && (tab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel))
                                {
                                    UpdateLevelToolStripMenu(tab, tab._mLogPanel._mTabProperties.mLogFormat.mActiveLogLevel);

                                    // A tab name seen for the first time here gets pie chart
                                    // visibility true, so its chart is shown by default.
                                    if (!Preferences.Instance.mGlobalSettings.mStatChartVisible.ContainsKey(tab.Name))
                                    {
                                        Preferences.Instance.mGlobalSettings.mStatChartVisible.Add(tab.Name, true);
                                    }

                                    // The chart panel is collapsed exactly when the stored value
                                    // for this tab name is false, and the toggle's text offers the
                                    // opposite action.
                                    splitContainer6.Panel2Collapsed = (Preferences.Instance.mGlobalSettings.mStatChartVisible[tab.Name] == false);
                                    showSeverityPieChartToolStripMenuItem.Enabled = true;
                                    showSeverityPieChartToolStripMenuItem.Text = (splitContainer6.Panel2Collapsed == true) ? "Show Severity Pie Chart" : "Hide Severity Pie Chart";

                                    // The graph form is refreshed for this tab, the only branch of
                                    // this method that passes it a non-null tab.
                                    _mZGraphForm.UpdateForm(tab, true);
                                }
                                else
                                {
                                    menuStripLevels.Visible = false;

                                    if (!Preferences.Instance.mGlobalSettings.mStatChartVisible.ContainsKey(tab.Name))
                                    {
                                        // Without level icons, a new tab name defaults to false
                                        // through the indexer, so its chart panel starts collapsed
                                        // and its toggle is disabled.
                                        Preferences.Instance.mGlobalSettings.mStatChartVisible[tab.Name] = false;
                                    }

                                    splitContainer6.Panel2Collapsed = (Preferences.Instance.mGlobalSettings.mStatChartVisible[tab.Name] == false);
                                    showSeverityPieChartToolStripMenuItem.Enabled = false;
                                    showSeverityPieChartToolStripMenuItem.Text = (splitContainer6.Panel2Collapsed == true) ? "Show Severity Pie Chart" : "Hide Severity Pie Chart";
                                }

                                // All-tab actions need at least two tabs. Compare also needs
                                // mFreeware to be false. With one tab, both are disabled.
                                if (numTabs > 1)
                                {
                                    toolStripAll.Enabled = true;

                                    if (mFreeware == false)
                                    {
                                        compareTabsToolStripMenuItem.Enabled = true;
                                    }
                                    else
                                    {
                                        compareTabsToolStripMenuItem.Enabled = false;
                                    }
                                }
                                else
                                {
                                    toolStripAll.Enabled = false;
                                    compareTabsToolStripMenuItem.Enabled = false;
                                }

                                // Because && binds tighter than ||, numTabs > 0 only gates the
                                // Filter page. The Guard, Translate, Notify, Plotter and
                                // Statistics pages enable the apply buttons whatever the tab
                                // count.
                                if ((numTabs > 0) && (tcConfig.SelectedTab == tpFilter) || ((tcConfig.SelectedTab == tpGuard) || (tcConfig.SelectedTab == tpTranslate) || (tcConfig.SelectedTab == tpNotify) || (tcConfig.SelectedTab == tpPlotter) || (tcConfig.SelectedTab == tpStatistics)))
                                {
                                    btnApply.Enabled = true;
                                    btnApplyAll.Enabled = true;
                                    chkDontApplyToHistory.Enabled = true;

                                    // The button texts follow the selected config page's index.
                                    // The indexes that mark Statistics and Plotter also disable
                                    // export, import and apply-to-all, while apply to the current
                                    // tab stays enabled.
                                    switch (tcConfig.SelectedIndex)
                                    {
                                        case 0: // Filter
                                            btnExport.Text = "Export Filters";
                                            btnImport.Text = "Import Filters";
                                            btnExport.Enabled = true;
                                            btnImport.Enabled = true;
                                            break;
                                        case 1: // Notify
                                            btnExport.Text = "Export Notifications";
                                            btnImport.Text = "Import Notifications";
                                            btnExport.Enabled = true;
                                            btnImport.Enabled = true;
                                            break;
                                        case 2: // Translate
                                            btnExport.Text = "Export Translations";
                                            btnImport.Text = "Import Translations";
                                            btnExport.Enabled = true;
                                            btnImport.Enabled = true;
                                            break;
                                        case 3: // Guard
                                            btnExport.Text = "Export Guard";
                                            btnImport.Text = "Import Guard";
                                            btnExport.Enabled = true;
                                            btnImport.Enabled = true;
                                            break;
                                        case 4: // Statistics
                                            btnExport.Text = "Export Statistics";
                                            btnImport.Text = "Import Statistics";
                                            btnExport.Enabled = false;
                                            btnImport.Enabled = false;
                                            btnApplyAll.Enabled = false;
                                            break;
                                        case 5: // Plotter
                                            btnExport.Text = "Export Plotter";
                                            btnImport.Text = "Import Plotter";
                                            btnExport.Enabled = false;
                                            btnImport.Enabled = false;
                                            btnApplyAll.Enabled = false;
                                            break;
                                    }
                                }
                                else
                                {
                                    // Any other config page leaves every apply, import and export
                                    // control disabled and resets the button texts to the plain
                                    // words.
                                    btnApply.Enabled = false;
                                    btnApplyAll.Enabled = false;
                                    btnImport.Enabled = false;
                                    btnExport.Enabled = false;

                                    btnExport.Text = "Export";
                                    btnImport.Text = "Import";
                                    chkDontApplyToHistory.Enabled = false;
                                }

                                // Selecting and focusing the list view moves keyboard input from
                                // the tab header to the log rows.
                                if (tab._mLogPanel._mlistview != null)
                                {
                                    tab._mLogPanel._mlistview.Select();
                                    tab._mLogPanel._mlistview.Focus();

                                    // GridLines is on only when the global grid lines setting is
                                    // on and the vertical grid lines setting is off.
                                    tab._mLogPanel._mlistview.GridLines = (Preferences.Instance.mGlobalSettings.mGridLines == true) && (Preferences.Instance.mGlobalSettings.mVerticalGridLines == false);

                                    // The find form is pointed at this tab only when the tab has a
                                    // list view.
                                    _mFindForm.Tp = tab;
                                }

                                toolStripStatusFilename.Text = tab._mLogPanel._mFilename;

                                // Reload is enabled for NORMAL_TAIL, ADB_TAIL, SFTPFILE_TAIL and
                                // COMPARE_TAIL tabs, and disabled for every other type. This
                                // overrides the MERGE_TAIL setting made above.
                                if ((tab._mLogPanel._mTailType == TailType.NORMAL_TAIL) || (tab._mLogPanel._mTailType == TailType.ADB_TAIL) || (tab._mLogPanel._mTailType == TailType.SFTPFILE_TAIL) || (tab._mLogPanel._mTailType == TailType.COMPARE_TAIL))
                                {
                                    reloadFileToolStripMenuItem.Enabled = true;
                                    reloadFileToolStripMenuItem1.Enabled = true;
                                }
                                else
                                {
                                    reloadFileToolStripMenuItem.Enabled = false;
                                    reloadFileToolStripMenuItem1.Enabled = false;
                                }

                                // Lua scripting is unavailable for LUASCRIPT_TAIL, FILTER_TAIL,
                                // CLIPBOARD_TAIL and COMPARE_TAIL tabs.
                                if ((tab._mLogPanel._mTailType == TailType.LUASCRIPT_TAIL) || (tab._mLogPanel._mTailType == TailType.FILTER_TAIL) || (tab._mLogPanel._mTailType == TailType.CLIPBOARD_TAIL) || (tab._mLogPanel._mTailType == TailType.COMPARE_TAIL))
                                {
                                    luaScritpingToolStripMenuItem.Enabled = false;
                                    luaEventScriptingToolStripMenuItem.Enabled = false;
                                }
                                else
                                {
                                    luaScritpingToolStripMenuItem.Enabled = true;
                                    luaEventScriptingToolStripMenuItem.Enabled = true;
                                }

                                // Both Lua items are checked whenever the tab has at least one Lua
                                // event handler registered, whatever their enabled state.
                                if (tab._mLogPanel._mLuaEventHandlers.Count > 0)
                                {
                                    luaScritpingToolStripMenuItem.Checked = true;
                                    luaEventScriptingToolStripMenuItem.Checked = true;
                                }
                                else
                                {
                                    luaScritpingToolStripMenuItem.Checked = false;
                                    luaEventScriptingToolStripMenuItem.Checked = false;
                                }

                                // The tail state label reflects only the first tail engine. When
                                // the tab has no engines, the label keeps its previous text and
                                // colour.
                                if ((tab._mLogPanel._mTail != null) && (tab._mLogPanel._mTail.Count > 0))
                                {
                                    if (tab._mLogPanel._mTail[0].Pauzed == true)
                                    {
                                        toolStripStatusLabelTailState.Text = Properties.Resources.MTailForm_UpdateTabStatus_Pauzed;
                                        toolStripStatusLabelTailState.ForeColor = Color.Red;
                                    }
                                    else
                                    {
                                        toolStripStatusLabelTailState.Text = Properties.Resources.MTailForm_NewTab_Running;
                                        toolStripStatusLabelTailState.ForeColor = Color.Black;
                                    }
                                }

                                // The tab counts as filtered when the filter form reports it
                                // active or any of its date-time filters has mActive set. Either
                                // case turns the label red.
                                if ((_mFilterForm.Active(tab) == true) || (tab._mLogPanel._mTabProperties.mDateTimeFilter.Count(x => x.mActive) > 0))
                                {
                                    toolStripStatusLabelFilterStatus.Text = Properties.Resources.MTailForm_NewTab_Filtered;
                                    toolStripStatusLabelFilterStatus.ForeColor = Color.Red;
                                }
                                else
                                {
                                    toolStripStatusLabelFilterStatus.Text = Properties.Resources.MTailForm_NewTab_Unfiltered;
                                    toolStripStatusLabelFilterStatus.ForeColor = Color.Black;
                                }

                                UpdateToolButtons(tab);

                                // MActivatedTab equals tab at this point, so the replace and
                                // notify labels describe the tab being shown. Each is empty and
                                // black when its form is inactive.
                                toolStripStatusLabelReplaceStatus.Text = (_mReplaceForm.Active(MActivatedTab) == true) ? Properties.Resources.MTailForm_NewTab_Replace : string.Empty;
                                toolStripStatusLabelReplaceStatus.ForeColor = (_mReplaceForm.Active(MActivatedTab) == true) ? Color.Red : Color.Black;

                                toolStripStatusLabelNotifyStatus.Text = (_mNotifyForm.Active(MActivatedTab) == true) ? Properties.Resources.MTailForm_NewTab_Notify_Active : string.Empty;
                                toolStripStatusLabelNotifyStatus.ForeColor = (_mNotifyForm.Active(MActivatedTab) == true) ? Color.Red : Color.Black;

                                toolStripStatusFilename.Text = tab.Name;
                                toolStripStatusMessages.Text = string.Empty;

                                // Each all-tabs button's Tag must hold a bool, because the
                                // unboxing cast throws otherwise. The images are then chosen from
                                // those flags.
                                toolStripButtonPauseAll.Image = ((bool)toolStripButtonPauseAll.Tag == true) ? Properties.Resources.StartAll : Properties.Resources.PauseAll;
                                toolStripButtonFilterAll.Image = ((bool)toolStripButtonFilterAll.Tag == true) ? Properties.Resources.FilterOnRedAll : Properties.Resources.FilterOffAll;
                                toolStripButtonScrollAll.Image = ((bool)toolStripButtonScrollAll.Tag == true) ? Properties.Resources.ScrollonAll : Properties.Resources.ScrolloffAll;

                                if (tab._mLogPanel._mlistview != null)
                                {
                                    // The total starts at 1 and adds each engine's mTotalLines.
                                    // Two engines with 100 and 50 lines give 151, shown as "of
                                    // 151".
                                    int jj = 1;
                                    foreach (TailEngine te in tab._mLogPanel._mTail)
                                    {
                                        jj += te.mTotalLines;
                                    }

                                    // With a selection, the label shows the selected row's line
                                    // number, the total, and the IndexOfLineNumber result for that
                                    // line. After the colon comes mNumScrollLines, or the total
                                    // minus one when that setting is negative (150 in the example
                                    // above).
                                    if (tab._mLogPanel._mlistview.SelectedIndices.Count > 0)
                                    {
                                        toolStripStatusLabelTabInfo.Text = Properties.Resources.MTailForm_UpdateTabStatus_Line_ + ((MTailForm.ItemProperties)tab._mLogPanel._mlistview._mItemsCache[tab._mLogPanel._mlistview.SelectedIndices[0]].Tag).mLineNr + Properties.Resources.MTailForm_UpdateTabStatus__of_ + jj + " | Idx[" + IndexOfLineNumber(tab._mLogPanel._mlistview, ((MTailForm.ItemProperties)tab._mLogPanel._mlistview._mItemsCache[tab._mLogPanel._mlistview.SelectedIndices[0]].Tag).mLineNr) + ":" + ((Preferences.Instance.mGlobalSettings.mNumScrollLines < 0) ? jj - 1 : Preferences.Instance.mGlobalSettings.mNumScrollLines) + @"]";
                                    }
                                    else
                                    {
                                        // Without a selection, the last cached row's line number
                                        // is used, or 0 when the cache is empty. The rest of the
                                        // label is built as in the selected case.
                                        toolStripStatusLabelTabInfo.Text = Properties.Resources.MTailForm_UpdateTabStatus_Line_ + ((tab._mLogPanel._mlistview._mItemsCache.Count > 0) ? ((MTailForm.ItemProperties)tab._mLogPanel._mlistview._mItemsCache[tab._mLogPanel._mlistview._mItemsCache.Count - 1].Tag).mLineNr : 0) + Properties.Resources.MTailForm_UpdateTabStatus__of_ + jj + " | Idx[" + IndexOfLineNumber(tab._mLogPanel._mlistview, (tab._mLogPanel._mlistview._mItemsCache.Count > 0) ? ((MTailForm.ItemProperties)tab._mLogPanel._mlistview._mItemsCache[tab._mLogPanel._mlistview._mItemsCache.Count - 1].Tag).mLineNr : 0) + ":" + ((Preferences.Instance.mGlobalSettings.mNumScrollLines < 0) ? jj - 1 : Preferences.Instance.mGlobalSettings.mNumScrollLines) + @"]";
                                    }
                                }

                                // Check the correct format
                                foreach (object i in formatToolStripMenuItem.DropDownItems)
                                {
                                    // Separators are skipped because the cast below to
                                    // ToolStripMenuItem would throw for them.
                                    if (i.GetType().Equals(typeof(ToolStripSeparator)) == false)
                                    {
                                        // A format item is checked when its text compares equal to
                                        // the tab's format name, and unchecked otherwise.
                                        if (((ToolStripMenuItem)i).Text.CompareTo(tab._mLogPanel._mTabProperties.mLogFormat.mName) == 0)
                                        {
                                            ((ToolStripMenuItem)i).Checked = true;
                                        }
                                        else
                                        {
                                            ((ToolStripMenuItem)i).Checked = false;
                                        }
                                    }
                                }

                                // Enable Forms
                                _mFilterForm.Enable(true);
                                // The tool forms are enabled before their list views are loaded
                                // for the tab below.
                                _mNotifyForm.Enable(true);
                                _mGuardForm.Enable(true);
                                _mReplaceForm.Enable(true);
                                _mStatisticsForm.Enable(true);
                                _mPlotForm.Enable(true);
                                _mFindForm.Enable(true);
                                _mBookmarkForm.Enable(true);
                                _mCommentForm.Enable(true);
                                _mDetailForm.Enable(true);

                                // Each of these forms gets the new tab, the previous tab captured
                                // at the start and the caller's saveForms flag.
                                _mFilterForm.UpdateListView(tab, prevTab, saveForms);
                                _mNotifyForm.UpdateListView(tab, prevTab, saveForms);
                                _mReplaceForm.UpdateListView(tab, prevTab, saveForms);

                                // Statistics are rebuilt only while the Statistics config page is
                                // selected.
                                if (tcConfig.SelectedTab == tpStatistics)
                                {
                                    if (Preferences.Instance.mStatisticsProperties.ContainsKey(tab))
                                    {
                                        // The statistics form is shown only when this tab has
                                        // statistics properties. Otherwise a tab with plot
                                        // properties moves the config page to the Plotter, and a
                                        // tab with neither hides the form.
                                        _mStatisticsForm.SetVisible(true);

                                        if (DontApplyToHistory == false)
                                        {
                                            // From zero, so a rebuild does not count the history twice.
                                            Preferences.Instance.mStatisticsProperties[tab].ResetCounters();
                                            // Every cached row is converted to text with Item2Text
                                            // and fed through RunStatistics. This replays the
                                            // whole loaded history into the counters reset just
                                            // above.
                                            for (int i = 0; i < tab._mLogPanel._mlistview._mItemsCache.Count; i++)
                                            {
                                                ListViewItem item = tab._mLogPanel._mlistview._mItemsCache[i];
                                                string Text = Item2Text(item);
                                                RunStatistics(tab, Text, ref item);
                                            }
                                        }
                                        else
                                        {
                                            // When history is excluded, the form's current state
                                            // is saved for the tab first, then the counters are
                                            // reset and the form is cleared, so only lines that
                                            // arrive later are counted.
                                            _mStatisticsForm.Save(tab);

                                            // Reset all counters
                                            Preferences.Instance.mStatisticsProperties[tab].ResetCounters();
                                            _mStatisticsForm.ClearAll();
                                        }
                                    }
                                    else
                                    {
                                        if (Preferences.Instance.mPlotProperties.ContainsKey(tab))
                                        {
                                            _mStatisticsForm.SetVisible(true);
                                            // Selecting the Plotter page here makes the plotter
                                            // check below true, so the plotter block runs in this
                                            // same call.
                                            tcConfig.SelectedTab = tpPlotter;
                                        }
                                        else
                                        {
                                            _mStatisticsForm.SetVisible(false);
                                        }
                                    }

                                    // Runs for every statistics outcome, including the case where
                                    // the config page was just moved to the Plotter.
                                    _mStatisticsForm.UpdateListView(tab, true);
                                }

                                if (tcConfig.SelectedTab == tpPlotter)
                                {
                                    // This mirrors the statistics block. A tab with plot
                                    // properties gets its dataset rebuilt or emptied, depending on
                                    // DontApplyToHistory.
                                    if (Preferences.Instance.mPlotProperties.ContainsKey(tab))
                                    {
                                        _mPlotForm.SetVisible(true);

                                        if (DontApplyToHistory == false)
                                        {
                                            // From empty, so a rebuild does not plot the history twice.
                                            Preferences.Instance.mPlotProperties[tab].mPlotItems.mDataset.Clear();
                                            // The line texts are fetched once, before the loop,
                                            // instead of once per row.
                                            var texts = LineTexts(tab);
                                            for (int i = 0; i < tab._mLogPanel._mlistview._mItemsCache.Count; i++)
                                            {
                                                ListViewItem item = tab._mLogPanel._mlistview._mItemsCache[i];
                                                // Plot input is the row's own line from _mLogText,
                                                // found by its line key.
                                                string Text = texts.TryGetValue(((ItemProperties)item.Tag).mKey, out var own) ? own : Item2Text(item);

                                                // Each row is plotted in cache order, so the rebuilt
                                                // dataset follows the list order.
                                                RunPlotter(tab, Text, ref item);
                                            }
                                        }
                                        else
                                        {
                                            // When history is excluded, the dataset is only
                                            // emptied, so plotting starts with the next incoming
                                            // line.
                                            Preferences.Instance.mPlotProperties[tab].mPlotItems.mDataset.Clear();
                                        }
                                    }
                                    else
                                    {
                                        if (Preferences.Instance.mStatisticsProperties.ContainsKey(tab))
                                        {
                                            _mPlotForm.SetVisible(true);
                                            // The statistics block sits above this one, so moving
                                            // the page to Statistics here does not rebuild
                                            // statistics in this call.
                                            tcConfig.SelectedTab = tpStatistics;
                                        }
                                        else
                                        {
                                            _mPlotForm.SetVisible(false);
                                        }
                                    }

                                    // Runs for every plotter outcome, with the caller's saveForms
                                    // flag.
                                    _mPlotForm.UpdateListView(tab, saveForms, true);
                                }

                                _mBookmarkForm.UpdateListview(tab);
                                _mCommentForm.UpdateListview(tab);

                                _mGuardForm.UpdateForm(tab);

                                // The messages form's tab is assigned before UpdateForm is called
                                // with the same tab.
                                _mMessagesForm.tab = tab;
                                _mMessagesForm.UpdateForm(tab);

                                // The detail form receives the list view itself, which may be null
                                // for a tab without one.
                                _mDetailForm.Update(tab._mLogPanel._mlistview);

                                TreeViewUpdate(tab, true);

                                // The graph panel is used for COMPARE_TAIL tabs and for synced
                                // tabs. Every other tab collapses it in the else branch.
                                if ((tab._mLogPanel._mTailType == TailType.COMPARE_TAIL) || (tab._mSynced == true))
                                {
                                    // MPrevActivatedTab still holds the previous tab here, because
                                    // it is updated only at the end. The graph is skipped when
                                    // there is no previous tab or when the previous tab's
                                    // _mLinkTab is the tab now active.
                                    if ((MPrevActivatedTab != null) && (MPrevActivatedTab._mLinkTab != MActivatedTab))
                                    {
                                        splitContainer4.Panel1Collapsed = false;
                                        // Panel2 of splitContainer5 is opened only for a compare
                                        // tab that is not synced. A synced tab opens just Panel1
                                        // of splitContainer4.
                                        if (tab._mSynced == false)
                                        {
                                            splitContainer5.Panel2Collapsed = false;
                                        }

                                        // Without cached items there is no scale to draw, so the
                                        // graph and the marker are skipped.
                                        if (tab._mLogPanel._mlistview._mItemsCache.Count > 0)
                                        {
                                            // Scales item positions to the graph's height. A 200
                                            // px graph over 400 items gives 0.5 px per item. The
                                            // count check above keeps the divisor from being zero.
                                            double pixelsPerItem = (double)graphPanel.Height / (double)tab._mLogPanel._mlistview._mItemsCache.Count;

                                            int clientBottom = tab._mLogPanel._mlistview.ClientRectangle.Height - 1;
                                            int topItemY = tab._mLogPanel._mlistview.GetItemRect(tab._mLogPanel._mlistview.TopItem.Index).Y;
                                            // The height of row 0 is taken as the height of every
                                            // row.
                                            int itemHeight = tab._mLogPanel._mlistview.GetItemRect(0).Height;

                                            // visibleRows is the number of rows that fit from the
                                            // top item's Y to the bottom of the client area.
                                            // markerHeight is the marker height in pixels, at
                                            // least 5. markerTop is where the marker starts.
                                            int visibleRows = (clientBottom - topItemY) / itemHeight;
                                            // Example: a 400 px list with 20 px rows from Y 0
                                            // gives visibleRows = 19. At 0.5 px per item, that is
                                            // 9 px, so markerHeight = 9.
                                            int markerHeight = Math.Max(5, (int)(visibleRows * pixelsPerItem));
                                            // markerTop scales the index just past the last
                                            // visible row. TopItem 100 with 19 visible rows at 0.5
                                            // px per item gives 119 × 0.5 = 59.5, truncated to 59.
                                            int markerTop = (int)((tab._mLogPanel._mlistview.TopItem.Index + visibleRows) * pixelsPerItem);

                                            // The graph is rebuilt from this tab's results before
                                            // the marker is painted over it.
                                            graphPanel.graphResults = tab.graphResults;
                                            graphPanel.BuildVisualGraph();

                                            Color c = Color.FromArgb(128, 0, 0, 255);
                                            // When the marker is at least as tall as the panel, it
                                            // is drawn fainter, at alpha 60 instead of 128.
                                            if (markerHeight >= graphPanel.Height)
                                            {
                                                c = Color.FromArgb(60, 0, 0, 255);
                                            }

                                            // The marker's Y is clamped to the range from 0 to the
                                            // panel height minus markerHeight. On a 200 px panel
                                            // with a 9 px marker, 59 stays 59 and 250 becomes 191.
                                            // Drawing through CreateGraphics is not kept when the
                                            // panel later repaints itself.
                                            graphPanel.CreateGraphics().FillRectangle(new SolidBrush(c), new Rectangle(0, Math.Max(0, Math.Min(markerTop, graphPanel.Height - markerHeight)), graphPanel.Width, markerHeight));
                                        }
                                    }
                                }
                                else
                                {
                                    // Both graph areas are collapsed. The panel is cleared only
                                    // when it currently holds results.
                                    splitContainer4.Panel1Collapsed = true;
                                    splitContainer5.Panel2Collapsed = true;

                                    if (graphPanel.graphResults != null)
                                    {
                                        ClearGraphPanel();
                                    }
                                }

                                // Recorded only after a full switch, so the next call's graph
                                // check and prevTab capture see this tab as the previous one.
                                MPrevActivatedTab = MActivatedTab;
                            }
                            else
                            {
                                // CUSTOM_TAIL branch. The tab is still activated and bolded above,
                                // but merge, format, edit, view, save, print, ADB and level tools
                                // are hidden or disabled, and every tool form is disabled.
                                mergeToolStripMenuItem.Enabled = false;
                                mergeToolStripMenuItem.Visible = false;

                                mergeTabsToolStripMenuItem.Enabled = false;
                                mergeTabsToolStripMenuItem.Visible = false;

                                formatToolStripMenuItem.Visible = false;
                                formatToolStripMenuItem.Enabled = false;

                                editToolStripMenuItem.Visible = false;
                                editToolStripMenuItem.Enabled = false;

                                viewToolStripMenuItem.Visible = false;
                                viewToolStripMenuItem.Enabled = false;

                                saveToolStripMenuItem.Enabled = false;
                                unHideHiddenLoglinesToolStripMenuItem.Enabled = false;

                                saveAsAndReloadToolStripMenuItem.Enabled = false;

                                addTimestampOffsetToolStripMenuItem.Enabled = false;

                                reverseOrderToolStripMenuItem.Visible = false;
                                reverseOrderToolStripMenuItem.Enabled = false;
                                reverseOrderToolStripMenuItem.Checked = false;

                                saveSelectedToolStripMenuItem.Enabled = false;
                                compareTabsToolStripMenuItem.Enabled = false;

                                printToolStripMenuItem.Enabled = false;
                                printSelectedToolStripMenuItem.Enabled = false;
                                printPreviewToolStripMenuItem.Enabled = false;

                                groupSubToolStripMenuItem.Enabled = false;

                                openAdbShellToolStripMenuItem.Visible = false;
                                resetAdbDeviceToolStripMenuItem.Visible = false;

                                openAdbShellToolStripMenuItem.Enabled = false;
                                resetAdbDeviceToolStripMenuItem.Enabled = false;

                                changeLogcatFilterToolStripMenuItem.Visible = false;
                                changeLogcatFilterToolStripMenuItem.Enabled = false;

                                toolStripSeparator18.Visible = false;
                                toolStripSeparator19.Visible = false;

                                menuStripLevels.Visible = false;
                                filterOnDateTimeToolStripMenuItem.Enabled = false;

                                toolStripLeft.Enabled = false;
                                toolStripRight.Enabled = false;

                                toolStripAll.Enabled = false;
                                btnApply.Enabled = false;
                                btnApplyAll.Enabled = false;
                                btnImport.Enabled = false;
                                btnExport.Enabled = false;

                                splitContainer4.Panel1Collapsed = true;
                                splitContainer5.Panel2Collapsed = true;

                                // The filename label shows the tab's Name, and any message text is
                                // cleared.
                                toolStripStatusFilename.Text = tab.Name;
                                toolStripStatusMessages.Text = string.Empty;

                                _mFilterForm.Enable(false);
                                _mNotifyForm.Enable(false);
                                _mGuardForm.Enable(false);
                                _mReplaceForm.Enable(false);
                                _mPlotForm.Enable(false);
                                _mStatisticsForm.Enable(false);
                                _mFindForm.Enable(false);
                                _mBookmarkForm.Enable(false);
                                _mCommentForm.Enable(false);
                                _mDetailForm.Enable(false);
                                // The graph form is given a null tab, so it shows nothing for a
                                // custom tab.
                                _mZGraphForm.UpdateForm(null, true);
                            }
                        }
                    }
                }
                else
                {
                    // Null tab branch. It disables the same tools as the custom branch and also
                    // resets every toolbar image, tooltip and status label and clears the tool
                    // forms.
                    mergeToolStripMenuItem.Enabled = false;
                    mergeToolStripMenuItem.Visible = false;

                    mergeTabsToolStripMenuItem.Enabled = false;
                    mergeTabsToolStripMenuItem.Visible = false;

                    formatToolStripMenuItem.Visible = false;
                    formatToolStripMenuItem.Enabled = false;

                    editToolStripMenuItem.Visible = false;
                    editToolStripMenuItem.Enabled = false;

                    viewToolStripMenuItem.Visible = false;
                    viewToolStripMenuItem.Enabled = false;

                    saveToolStripMenuItem.Enabled = false;
                    unHideHiddenLoglinesToolStripMenuItem.Enabled = false;

                    saveAsAndReloadToolStripMenuItem.Enabled = false;

                    addTimestampOffsetToolStripMenuItem.Enabled = false;

                    reverseOrderToolStripMenuItem.Visible = false;
                    reverseOrderToolStripMenuItem.Enabled = false;
                    reverseOrderToolStripMenuItem.Checked = false;

                    saveSelectedToolStripMenuItem.Enabled = false;

                    changeLogcatFilterToolStripMenuItem.Enabled = false;

                    compareTabsToolStripMenuItem.Enabled = false;

                    printToolStripMenuItem.Enabled = false;
                    printSelectedToolStripMenuItem.Enabled = false;
                    printPreviewToolStripMenuItem.Enabled = false;

                    groupSubToolStripMenuItem.Enabled = false;

                    toolStripLeft.Enabled = false;
                    toolStripRight.Enabled = false;

                    toolStripAll.Enabled = false;

                    openAdbShellToolStripMenuItem.Visible = false;
                    resetAdbDeviceToolStripMenuItem.Visible = false;

                    openAdbShellToolStripMenuItem.Enabled = false;
                    resetAdbDeviceToolStripMenuItem.Enabled = false;

                    changeLogcatFilterToolStripMenuItem.Visible = false;
                    changeLogcatFilterToolStripMenuItem.Enabled = false;

                    toolStripSeparator18.Visible = false;
                    toolStripSeparator19.Visible = false;

                    menuStripLevels.Visible = false;
                    filterOnDateTimeToolStripMenuItem.Enabled = false;

                    btnApply.Enabled = false;
                    btnApplyAll.Enabled = false;
                    btnImport.Enabled = false;
                    btnExport.Enabled = false;

                    splitContainer4.Panel1Collapsed = true;
                    splitContainer5.Panel2Collapsed = true;

                    // The all-tabs scroll and filter images still follow their bool Tags, so their
                    // unboxing casts throw unless those Tags hold bools. Pause and clear go back
                    // to their default images.
                    toolStripButtonScrollAll.Image = ((bool)toolStripButtonScrollAll.Tag == true) ? Properties.Resources.ScrollonAll : Properties.Resources.ScrolloffAll;
                    toolStripButtonPauseAll.Image = Properties.Resources.PauseAll;
                    toolStripButtonClearAll.Image = Properties.Resources.Clearall;
                    toolStripButtonFilterAll.Image = ((bool)toolStripButtonFilterAll.Tag == true) ? Properties.Resources.FilterOnRedAll : Properties.Resources.FilterOffAll;

                    // Both side toolbars return to their default scroll, pause, clear and filter
                    // images, since no tab remains to describe.
                    toolStripButtonScrollLeft.Image = Properties.Resources.Scrollon;
                    toolStripButtonPauseLeft.Image = Properties.Resources.Pause3;
                    toolStripButtonClearLeft.Image = Properties.Resources.Clear;
                    toolStripButtonFilterLeft.Image = Properties.Resources.FilterOff;

                    toolStripButtonScrollRight.Image = Properties.Resources.Scrollon;
                    toolStripButtonPauseRight.Image = Properties.Resources.Pause3;
                    toolStripButtonClearRight.Image = Properties.Resources.Clear;
                    toolStripButtonFilterRight.Image = Properties.Resources.FilterOff;

                    toolStripButtonPauseLeft.ToolTipText = Properties.Resources.MTailForm_UpdateTabStatus_Pause_Continue_log_output;

                    toolStripButtonFilterLeft.Image = Properties.Resources.FilterOff;
                    toolStripButtonFilterLeft.ToolTipText = Properties.Resources.MTailForm_NewTab_Filter_inactive;

                    toolStripButtonPauseRight.ToolTipText = Properties.Resources.MTailForm_UpdateTabStatus_Pause_Continue_log_output;

                    toolStripButtonFilterRight.Image = Properties.Resources.FilterOff;
                    toolStripButtonFilterRight.ToolTipText = Properties.Resources.MTailForm_NewTab_Filter_inactive;

                    // The status labels are reset to black and empty text, so nothing from the
                    // last tab remains on screen.
                    toolStripStatusLabelReplaceStatus.ForeColor = Color.Black;
                    toolStripStatusLabelTailState.ForeColor = Color.Black;
                    toolStripStatusLabelFilterStatus.ForeColor = Color.Black;

                    toolStripStatusLabelReplaceStatus.Text = string.Empty;
                    toolStripStatusLabelTailState.Text = string.Empty;
                    toolStripStatusLabelTabInfo.Text = string.Empty;
                    toolStripStatusLabelFilterStatus.Text = string.Empty;
                    toolStripStatusFilename.Text = string.Empty;

                    // The detail form is given a null list view, as there is no tab to show
                    // details for.
                    _mDetailForm.Update(null);

                    // The list-based forms are cleared. The guard form is reset through UpdateForm
                    // with null instead.
                    _mFilterForm.ClearAll();
                    _mNotifyForm.ClearAll();
                    _mReplaceForm.ClearAll();
                    _mBookmarkForm.ClearAll();
                    _mPlotForm.ClearAll();
                    _mStatisticsForm.ClearAll();
                    _mCommentForm.ClearAll();
                    _mGuardForm.UpdateForm(null);

                    // The forms are disabled after being cleared, so they stay empty and inactive
                    // until a tab is shown again.
                    _mFilterForm.Enable(false);
                    _mNotifyForm.Enable(false);
                    _mGuardForm.Enable(false);
                    _mReplaceForm.Enable(false);
                    _mPlotForm.Enable(false);
                    _mStatisticsForm.Enable(false);
                    _mFindForm.Enable(false);
                    _mBookmarkForm.Enable(false);
                    _mCommentForm.Enable(false);
                    _mDetailForm.Enable(false);
                    _mZGraphForm.UpdateForm(null, true);
                }

                // Runs on every UI-thread call, whatever branch was taken above. Save-session and
                // both close items need at least one tab in either control.
                saveSessionToolStripMenuItem.Enabled = numTabs > 0;
                closeAllToolStripMenuItem.Enabled = numTabs > 0;
                closeToolStripMenuItem.Enabled = numTabs > 0;
            }
        }
    }
}
