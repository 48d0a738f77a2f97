/*
 * Builds the main window and keeps the activated and visible tabs, the file tree nodes, the tool
 * buttons and the status bar in step with each tab's log panel. The constructor hosts the rule,
 * statistics, plot, find, bookmark, comment and detail forms as borderless children of tab pages.
 * Engine callbacks for progress, status messages, tray updates and finished loads can arrive on
 * other threads, so they are posted to the UI thread with BeginInvoke before they touch controls.
 * CloseTab and ReloadListview tear down or rebuild a tab's state, and both clear data that other
 * tabs and panes hold for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>
    /// The main window: two panes of log tabs, the file tree, the config panel with its side panes,
    /// menus, tool strips and the status bar.
    /// </summary>
    public partial class MTailForm : Form
    {
        /// <summary>
        /// Points at the form built last; it is set first in the constructor, before any control
        /// exists.
        /// </summary>
        public static MTailForm This;
        public static Mutex _mMutexGuard = new Mutex();
        static BusyDlg busyDlg;
        /// <summary>
        /// Starts with one free slot out of one, so at most one holder at a time.
        /// </summary>
        static Semaphore busyDlgSema = new Semaphore(1, 1);
        static Thread thread;

        /// <summary>Lines between two UI pumps of a batch, and the wait step for adb.</summary>
        public const int CLogMessageColumnWidth = 100;
        public static readonly string sPlainText = Preferences.cPlainText;

        /// <summary>
        /// The tab whose state the status bar, tool buttons and side panes show. Handlers compare a
        /// tab against it before touching those shared controls, and CloseTab sets it to null when
        /// that tab goes.
        /// </summary>
        public ExtendedTabPage MActivatedTab { get; set; }
        public ExtendedTabPage MPrevActivatedTab { get; set; }
        /// <summary>
        /// The selected tab of each pane; CloseTab moves them to the pane's new selection.
        /// </summary>
        public ExtendedTabPage MVisibleTabLeft { get; set; }
        public ExtendedTabPage MVisibleTabRight { get; set; }

        /// <summary>Rules changed on a page apply to new lines only, not to the history.</summary>
        public bool DontApplyToHistory => chkDontApplyToHistory.Checked;

        int numTabs;
        Mutex mMutexTab = new Mutex();
        bool mFreeware = true;
        bool bExceptionMessageShown;
        List<double> movingAvarageLinesPerSecond = new List<double>();
        /// <summary>
        /// Set by lv_MouseDown and lv_MouseUp from a hit test at the pointer.
        /// </summary>
        ListViewHitTestInfo lastHitInfo;
        int _mSkipLinesLeft;
        int _mSkipLinesRight;
        int _mSkipCharsLeft;
        int _mSkipCharsRight;
        List<string> _mSelectedColumnsLeft = new List<string>();
        List<string> _mSelectedColumnsRight = new List<string>();
        /// <summary>
        /// Each tab's node in the file tree. It is filled by AddTabToTreeView and emptied by
        /// RemoveTabFromTreeView; TreeViewUpdate and trayIconUpdate ignore tabs without an entry.
        /// </summary>
        private readonly Dictionary<TabPage, TreeNode> mTreeNodes = new Dictionary<TabPage, TreeNode>();
        /// <summary>
        /// A one-shot timer: PrintStatusLine starts it with a message's duration, and its tick, set
        /// in the constructor, stops it and clears the message.
        /// </summary>
        private readonly System.Windows.Forms.Timer mStatusTimer = new System.Windows.Forms.Timer();

        RuleListForm _mFilterForm;
        RuleListForm _mNotifyForm;
        RuleListForm _mReplaceForm;
        GuardForm _mGuardForm;
        StatisticsForm _mStatisticsForm;
        PlotForm _mPlotForm;
        FindForm _mFindForm;
        SourceFilesForm _mBookmarkForm;
        CommentForm _mCommentForm;
        DetailForm _mDetailForm;
        ZGraphForm _mZGraphForm;
        MessagesForm _mMessagesForm;

        delegate ExtendedTabPage SetSFtpFileLogTabCallback(string[] filenames, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool displayHex, Preferences.SftpCredentials sftpCredentials, string importLogFormatName);
        delegate ExtendedTabPage SetAdbLogTabCallback(string[] filenames, AndroidLib.AndroidDevice device, string filter, string format, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool append, Preferences.AndroidAdbSettings adbSettings);
        delegate ExtendedTabPage SetSysLogTabCallback(string source, int portnumber, System.Net.Sockets.ProtocolType protocol, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool displayHex, bool saveToFile, string saveFilename);
        delegate ExtendedTabPage SetSerialLogTabCallback(string source, Preferences.SerialSettings settings, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool displayHex, bool saveToFile, string saveFilename);
        delegate ExtendedTabPage SetEventLogTabCallback(string source, bool addTimeStamp, Preferences.Side side, bool pauzed);
        delegate void SetAddLogLinesCallback(ExtendedTabPage tab, List<KeyValuePair<string, string>> buffer, bool reverse, bool updateprogress);
        delegate void SetRunLuaCallback(ScriptHandler handler, ref List<KeyValuePair<string, string>> buffer);

        /// <summary>
        /// The three rule panes differ only by the selector that picks which rule list of a tab
        /// they edit. Every pane form is hosted as a borderless child filling its page, and the
        /// messages and severity forms sit in panels instead. The format menu gets one item per
        /// default log format, named after it; the last call puts the window in its no-tab state.
        /// </summary>
        public MTailForm()
        {
            This = this;
            InitializeComponent();

            _mFilterForm = new RuleListForm("FilterForm", p => p.mFilter, false);
            _mNotifyForm = new RuleListForm("NotifyForm", p => p.mNotify, false);
            _mReplaceForm = new RuleListForm("ReplaceForm", p => p.mReplace, true);
            _mGuardForm = new GuardForm();
            _mStatisticsForm = new StatisticsForm();
            _mPlotForm = new PlotForm();
            _mFindForm = new FindForm();
            _mBookmarkForm = new SourceFilesForm();
            _mCommentForm = new CommentForm();
            _mDetailForm = new DetailForm();
            HostPane(tpFilter, _mFilterForm);
            HostPane(tpNotify, _mNotifyForm);
            HostPane(tpTranslate, _mReplaceForm);
            HostPane(tpGuard, _mGuardForm);
            HostPane(tpStatistics, _mStatisticsForm);
            HostPane(tpPlotter, _mPlotForm);
            HostPane(tpFind, _mFindForm);
            HostPane(tpBookmark, _mBookmarkForm);
            HostPane(tpNotes, _mCommentForm);
            HostPane(tpDetail, _mDetailForm);
            // The bookmark pane reads the pane link state and sets the scroll icons through these
            // two events.
            _mBookmarkForm.PanelsLinked += GetPanelsLinked;
            _mBookmarkForm.SetScrollStateIcon += SetScrollStateIcon;

            _mMessagesForm = new MessagesForm { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Dock = DockStyle.Fill };
            panelMessages.Controls.Add(_mMessagesForm);
            _mMessagesForm.Show();

            _mZGraphForm = new ZGraphForm { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Dock = DockStyle.Fill };
            splitContainer6.Panel2.Controls.Add(_mZGraphForm);
            _mZGraphForm.Show();

            foreach (var format in Preferences.mDefaultLogFormats.Keys)
            {
                var item = new ToolStripMenuItem(format) { Name = format };
                item.Click += Item_Click;
                formatToolStripMenuItem.DropDownItems.Add(item);
            }
            showPanelToolStripMenuItem.Text = Properties.Resources.MTailForm_collapseBtn_MouseClick_Hide_Panel;
            hideFileTreeToolStripMenuItem.Text = Properties.Resources.MTailForm_hideFileTreeToolStripMenuItem_Click_Hide_FileTree;
            mStatusTimer.Tick += (s, e) => { mStatusTimer.Stop(); toolStripStatusMessages.Text = string.Empty; };
            UpdateTabStatus(fileTabsL, null, true, false);
        }

        /// <summary>Sizes the panes once the window has its size: file tree, log panes side by side, config panel below.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The file tree takes a fifth of the width, at most 220 px: 1500 px gives 220 and 800
            // px gives 160. The config panel starts at three fifths of the height, and the two log
            // panes split the width evenly.
            splitContainer1.SplitterDistance = Math.Min(220, splitContainer1.Width / 5);
            splitContainer2.SplitterDistance = splitContainer2.Height * 3 / 5;
            splitContainer3.SplitterDistance = splitContainer3.Width / 2;
            // The severity panel keeps a fixed width and is given 360 px, or all but Panel1MinSize
            // on a narrow window. The distance is set while the panel is shown, and the panel is
            // collapsed again afterwards.
            splitContainer6.FixedPanel = FixedPanel.Panel2;
            splitContainer6.Panel2Collapsed = false;
            splitContainer6.SplitterDistance = Math.Max(splitContainer6.Panel1MinSize, splitContainer6.Width - 360);
            splitContainer6.Panel2Collapsed = true;
            splitContainer1.Panel1Collapsed = Preferences.Instance.mGlobalSettings.mFileTreeCollapsed;
        }

        private static void HostPane(TabPage page, Form pane)
        {
            // TopLevel must be false before a Form can be added to another control's Controls,
            // which otherwise throws; Show is needed because a child form starts hidden.
            pane.TopLevel = false;
            pane.FormBorderStyle = FormBorderStyle.None;
            pane.Dock = DockStyle.Fill;
            page.Controls.Add(pane);
            pane.Show();
        }

        /// <summary>Black or white, whichever reads better on the given background.</summary>
        private static Color ContrastColor(Color color)
        {
            // Weighted brightness from 0 to 1. Yellow 255,255,0 gives 0.89 and black text, navy
            // 0,0,128 gives 0.06 and white text, and mid grey 128 gives 0.502 and black text.
            double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            return luminance > 0.5 ? Color.Black : Color.White;
        }

        /// <summary>Shows the load progress of a tab in the status bar.</summary>
        private void UpdateProgress(ExtendedTabPage tab, int progress)
        {
            // Engines report from their own threads, so the call is posted to the UI thread and
            // returns at once. The progress is stored on every tab, but the state label changes
            // only for the activated one: below 100 it reads Loading n%, and at 100 it shows the
            // running text.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => UpdateProgress(tab, progress)));
                return;
            }
            tab._mLogPanel._mProgress = progress;
            if (tab == MActivatedTab)
            {
                toolStripStatusLabelTailState.Text = progress < 100 ? "Loading " + progress + "%" : Properties.Resources.MTailForm_NewTab_Running;
            }
        }

        /// <summary>The text of a row: its columns from the first log column on, joined by a space.</summary>
        public string Item2Text(ListViewItem item)
        {
            var text = new StringBuilder();
            // Starts at index 3, so the first three columns are left out. With texts a and b at
            // indexes 3 and 4 the result is "a b", and a row with three or fewer cells gives an
            // empty string.
            for (int i = 3; i < item.SubItems.Count; i++)
            {
                if (text.Length > 0)
                {
                    text.Append(' ');
                }
                text.Append(item.SubItems[i].Text);
            }
            return text.ToString();
        }

        /// <summary>Index in the cache of the row with the given line number, or -1.</summary>
        private int IndexOfLineNumber(ExtendedListView lv, int lineNr)
        {
            // A linear search of the cache that returns the first row with that line number.
            return lv._mItemsCache.FindIndex(x => ((ItemProperties)x.Tag).mLineNr == lineNr);
        }

        /// <summary>Whether the panes scroll together, and the line offset between them.</summary>
        private void GetPanelsLinked(out bool linked, out int lineOffset)
        {
            linked = splitContainer3.PanelsLinked;
            lineOffset = splitContainer3.Offset;
        }

        private void SetScrollStateIcon(bool scroll, Preferences.Side side)
        {
            var button = side == Preferences.Side.Right ? toolStripButtonScrollRight : toolStripButtonScrollLeft;
            button.Image = scroll ? Properties.Resources.Scrollon : Properties.Resources.Scrolloff;
        }

        private static string GetMd5Hash(MD5 md5, string input)
        {
            // Two lowercase hex digits per byte of the MD5 of the UTF-8 bytes, so the result is
            // always 32 characters.
            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sb = new StringBuilder();
            foreach (byte b in data)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        private static bool VerifyMd5Hash(MD5 md5, string input, string hash)
        {
            // Case is ignored, so a hash stored in capitals also matches.
            return StringComparer.OrdinalIgnoreCase.Compare(GetMd5Hash(md5, input), hash) == 0;
        }

        private void UpdateStatusBarLineNr(ExtendedTabPage tab, int lineNr, int totalLines)
        {
            // Other tabs are skipped so a background tab cannot overwrite the activated tab's line
            // info.
            if (tab != MActivatedTab)
            {
                return;
            }
            toolStripStatusLabelTabInfo.Text = Properties.Resources.MTailForm_UpdateTabStatus_Line_ + lineNr + Properties.Resources.MTailForm_UpdateTabStatus__of_ + totalLines;
        }

        /// <summary>Shows an engine's message in the status bar for its duration.</summary>
        private void PrintStatusLine(TailEngine.PrintStatusLineEventArgs e)
        {
            // Posted to the UI thread like UpdateProgress. Non-empty messages with a source tab
            // are also kept in the messages pane.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => PrintStatusLine(e)));
                return;
            }
            toolStripStatusMessages.Text = e.Message;
            if (e.Parent != null && !string.IsNullOrEmpty(e.Message))
            {
                _mMessagesForm.AddLine(e.Parent, e.Message);
            }
            // The timer is stopped first so an older message's timer cannot clear this one. A
            // Duration above 0 clears the message after that many milliseconds; 0 or less keeps it
            // until the next message.
            mStatusTimer.Stop();
            if (e.Duration > 0)
            {
                mStatusTimer.Interval = e.Duration;
                mStatusTimer.Start();
            }
        }

        /// <summary>Marks a tab that received lines while it was not the one shown.</summary>
        private void trayIconUpdate(TailEngine.TrayIconUpdateEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => trayIconUpdate(e)));
                return;
            }
            if (e.Parent != null && mTreeNodes.TryGetValue(e.Parent, out var node))
            {
                // A tab's node turns red when its engine reports activity and the tab is not the
                // activated one; any other report sets the default text colour back.
                node.ForeColor = e.Active && e.Parent != MActivatedTab ? Color.Red : SystemColors.WindowText;
            }
        }

        private void Tail_LoadFinished(ExtendedTabPage tab)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Tail_LoadFinished(tab)));
                return;
            }
            // Marks the load as done and shows 100, which the status label reports as running,
            // then counts the levels of the rows now in the cache.
            tab._mLogPanel._mLoading = false;
            UpdateProgress(tab, 100);
            UpdateLevelStatistics(tab, false);
        }

        /// <summary>Sets the pause, filter and scroll buttons of the tab's side to its state.</summary>
        private void UpdateToolButtons(ExtendedTabPage tab)
        {
            // Only the buttons of the tab's own side are set, chosen by whether the tab lies in
            // fileTabsR.
            bool right = tab.Parent == fileTabsR;
            var pause = right ? toolStripButtonPauseRight : toolStripButtonPauseLeft;
            var scroll = right ? toolStripButtonScrollRight : toolStripButtonScrollLeft;
            var filter = right ? toolStripButtonFilterRight : toolStripButtonFilterLeft;
            // The tab counts as paused only when it has engines and every one is paused, so a tab
            // with no engines, or with one engine still running, shows Pause and the running
            // state. Each button's Tag holds the state its image shows.
            bool pauzed = tab._mLogPanel._mTail.Count > 0 && tab._mLogPanel._mTail.All(t => t.Pauzed);
            pause.Tag = pauzed;
            pause.Image = pauzed ? Properties.Resources.Start3 : Properties.Resources.Pause3;
            pause.Text = pauzed ? "Continue" : "Pause";
            pause.ToolTipText = pauzed ? Properties.Resources.MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Pauzed : Properties.Resources.MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Running;
            scroll.Tag = tab._mLogPanel._mScroll;
            scroll.Image = tab._mLogPanel._mScroll ? Properties.Resources.Scrollon : Properties.Resources.Scrolloff;
            scroll.Text = tab._mLogPanel._mScroll ? "Scroll on" : "Scroll off";
            bool filtered = _mFilterForm.Active(tab);
            filter.Tag = filtered;
            filter.Image = filtered ? Properties.Resources.FilterOnRed : Properties.Resources.FilterOff;
            filter.ToolTipText = filtered ? Properties.Resources.MTailForm_NewTab_Filter_active : Properties.Resources.MTailForm_NewTab_Filter_inactive;
            toolStripStatusLabelTailState.Text = pauzed ? Properties.Resources.MTailForm_UpdateTabStatus_Pauzed : Properties.Resources.MTailForm_NewTab_Running;
            toolStripStatusLabelTailState.ForeColor = pauzed ? Color.Red : Color.Black;
        }

        /// <summary>Shows the level menu with the tab's levels, the active minimum level checked.</summary>
        private void UpdateLevelToolStripMenu(ExtendedTabPage tab, Preferences.eLogLevel activeLevel)
        {
            // The menu is rebuilt from scratch, and each item keeps its level in Tag. A click
            // makes that level the active one, rebuilds the rows with ReloadListview and rebuilds
            // the menu so the check moves. A format without levels hides the menu.
            menuStripLevels.Items.Clear();
            foreach (var level in tab._mLogPanel._mTabProperties.mLogFormat.mLevelIndicator)
            {
                var item = new ToolStripMenuItem(level.Value) { Checked = level.Key == activeLevel, Tag = level.Key };
                item.Click += (s, e) =>
                {
                    tab._mLogPanel._mTabProperties.mLogFormat.mActiveLogLevel = (Preferences.eLogLevel)((ToolStripMenuItem)s).Tag;
                    ReloadListview(tab);
                    UpdateLevelToolStripMenu(tab, tab._mLogPanel._mTabProperties.mLogFormat.mActiveLogLevel);
                };
                menuStripLevels.Items.Add(item);
            }
            menuStripLevels.Visible = menuStripLevels.Items.Count > 0;
        }

        private void AddTabToTreeView(ExtendedTabPage tab, TailType type)
        {
            // The node shows the tab's text, tooltip and name, and its Tag leads back to the tab.
            var node = new TreeNode(tab.Text) { Tag = tab, ToolTipText = tab.ToolTipText, Name = tab.Name };
            mTreeNodes[tab] = node;
            treeViewFiles.Nodes.Add(node);
        }

        /// <summary>Selects the tab's node in the file tree, or removes it when the tab is gone.</summary>
        private void TreeViewUpdate(ExtendedTabPage tab, bool select)
        {
            // Copies the tab's current text to its node and selects the node only when select is
            // true; a null tab, or one without a node, is ignored.
            if (tab == null || !mTreeNodes.TryGetValue(tab, out var node))
            {
                return;
            }
            node.Text = tab.Text;
            if (select)
            {
                treeViewFiles.SelectedNode = node;
            }
        }

        private void RemoveTabFromTreeView(ExtendedTabPage tab)
        {
            if (mTreeNodes.TryGetValue(tab, out var node))
            {
                // Both the tree node and the map entry go, so later updates for this tab find
                // nothing.
                treeViewFiles.Nodes.Remove(node);
                mTreeNodes.Remove(tab);
            }
        }

        /// <summary>Stops the tab's engines and removes the tab, its tree node and its session entry.</summary>
        public void CloseTab(ExtendedTabPage tab)
        {
            log.Info(">>ENTER<< CloseTab()");
            // StopEngines sets _mIsClosing, so a tab already being closed returns at once.
            if (tab == null || tab._mIsClosing)
            {
                return;
            }
            // Engines are stopped before anything they write to is taken apart; then the Lua
            // handlers are disposed and the link partner forgets this tab.
            StopEngines(tab);
            tab._mLogPanel._mTail.Clear();
            foreach (var handler in tab._mLogPanel._mLuaEventHandlers.Values)
            {
                handler.Dispose();
            }
            if (tab._mLinkTab != null)
            {
                tab._mLinkTab._mLinkTab = null;
            }
            foreach (var other in fileTabsL.TabPages.Cast<ExtendedTabPage>().Concat(fileTabsR.TabPages.Cast<ExtendedTabPage>()))
            {
                // Other tabs that send lines to this tab as an output window lose that entry.
                // ToList takes a copy first because the dictionary cannot change while it is
                // enumerated.
                foreach (var output in other._mLogPanel._mOutputWindows.Where(x => x.Value == tab).ToList())
                {
                    other._mLogPanel._mOutputWindows.Remove(output.Key);
                }
            }
            // The tab's session entry, keyed by its name, and its statistics and plot entries,
            // keyed by the tab, are removed.
            Session.Instance.MSessionData.Remove(tab.Name);
            Preferences.Instance.mStatisticsProperties.Remove(tab);
            Preferences.Instance.mPlotProperties.Remove(tab);
            RemoveTabFromTreeView(tab);
            var parent = tab.Parent as TabControlDnD;
            // the focus leaves the page first, as a click on its tab header does: Mono would move it to the tab control while its selected index still points at the removed page
            parent?.Focus();
            parent?.TabPages.Remove(tab);
            // The visible tabs move to whatever their pane selects after the removal.
            if (MVisibleTabLeft == tab)
            {
                MVisibleTabLeft = fileTabsL.SelectedTab as ExtendedTabPage;
            }
            if (MVisibleTabRight == tab)
            {
                MVisibleTabRight = fileTabsR.SelectedTab as ExtendedTabPage;
            }
            if (MPrevActivatedTab == tab)
            {
                MPrevActivatedTab = null;
            }
            ExtendedTabPage next = null;
            if (MActivatedTab == tab)
            {
                MActivatedTab = null;
                // When the activated tab goes, the next one is the new selection of its own pane,
                // else of the left pane, else of the right.
                next = (parent?.SelectedTab ?? fileTabsL.SelectedTab ?? fileTabsR.SelectedTab) as ExtendedTabPage;
            }
            // The tab is disposed only after all the bookkeeping that still reads it. Then the
            // next tab is activated, or with no tab left the window shows its empty state.
            tab.Dispose();
            if (next != null)
            {
                UpdateTabStatus((TabControlDnD)next.Parent, next, true, false);
            }
            else if (MActivatedTab == null)
            {
                UpdateTabStatus(fileTabsL, null, true, false);
            }
            log.Info("<<EXIT >> CloseTab()");
        }

        /// <summary>Stops every tab's engines, as the window goes.</summary>
        private void StopAllEngines()
        {
            // Covers every tab of both panes without removing any.
            foreach (var tab in fileTabsL.TabPages.Cast<ExtendedTabPage>().Concat(fileTabsR.TabPages.Cast<ExtendedTabPage>()))
            {
                StopEngines(tab);
            }
        }

        /// <summary>Stops the tab's engines and the logcat that writes its file.</summary>
        private void StopEngines(ExtendedTabPage tab)
        {
            // The flag is set before stopping so CloseTab and FileTabsOnControlAdded skip this tab
            // from now on. An exception from one engine is logged, and the rest are still stopped.
            tab._mIsClosing = true;
            foreach (var engine in tab._mLogPanel._mTail)
            {
                try
                {
                    engine.Stop();
                }
                catch (Exception ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }
            }
            if (tab._mLogPanel._mTag is Utils.AdbProperties adb)
            {
                // For an adb tab, every logcat process still running is killed; processes that
                // have already ended are skipped.
                foreach (var connection in adb.connProperties.Values.Where(c => c.adbProcess != null && !c.adbProcess.HasExited))
                {
                    connection.adbProcess.Kill();
                }
            }
        }

        private void CloseAllTabs(bool keepCustom)
        {
            // A copy is enumerated because CloseTab removes pages from the collections. With
            // keepCustom, tabs of type CUSTOM_TAIL stay open.
            foreach (var tab in fileTabsL.TabPages.Cast<ExtendedTabPage>().Concat(fileTabsR.TabPages.Cast<ExtendedTabPage>()).ToList())
            {
                if (keepCustom && tab._mLogPanel._mTailType == TailType.CUSTOM_TAIL)
                {
                    continue;
                }
                CloseTab(tab);
            }
        }

        /// <summary>Collapses the pane whose tab control the last tab was dragged out of.</summary>
        private void CollapseSplitContainer(bool collapse)
        {
            // Only the empty side collapses, and only while the other side still has tabs; with
            // both empty or both filled nothing changes.
            if (fileTabsL.TabCount == 0 && fileTabsR.TabCount > 0)
            {
                splitContainer3.Panel1Collapsed = collapse;
            }
            else if (fileTabsR.TabCount == 0 && fileTabsL.TabCount > 0)
            {
                splitContainer3.Panel2Collapsed = collapse;
            }
        }

        private void CloseEmptyTabCtrlPanel()
        {
            CollapseSplitContainer(true);
        }

        private void fileTabs_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage is ExtendedTabPage tab)
            {
                UpdateTabStatus((TabControlDnD)sender, tab, true, true);
            }
        }

        /// <summary>A tab dragged to the other pane: it becomes that pane's visible tab.</summary>
        private void FileTabsOnControlAdded(object sender, ControlEventArgs e)
        {
            // A tab arriving in either control takes that side, and the panel holding it is
            // expanded; tabs being closed are left alone.
            if (e.Control is ExtendedTabPage tab && !tab._mIsClosing)
            {
                var tabs = (TabControlDnD)sender;
                tab.side = tabs == fileTabsL ? Preferences.Side.Left : Preferences.Side.Right;
                if (tabs == fileTabsL)
                {
                    splitContainer3.Panel1Collapsed = false;
                }
                else
                {
                    splitContainer3.Panel2Collapsed = false;
                }
            }
        }

        /// <summary>Brings the tab's list view to the front of its panel and sets the pane's tool strip.</summary>
        private void UpdatePanels(ExtendedTabPage tab, ref ExtendedListView lv)
        {
            // A tab without a list view is left as it is. Otherwise the view gets the log context
            // menu and comes to the front, and the pane's tool strip is enabled.
            if (lv == null)
            {
                return;
            }
            lv.ContextMenuStrip = contextMenuLog;
            lv.BringToFront();
            tab._mLogPanel.Dock = DockStyle.Fill;
            if (!tab._mLogPanel.Visible)
            {
                tab._mLogPanel.Show();
            }
            (tab.side == Preferences.Side.Right ? toolStripRight : toolStripLeft).Enabled = true;
        }

        private void ClearGraphPanel()
        {
            graphPanel.graphResults = null;
            graphPanel.Invalidate();
        }

        /// <summary>Builds the tab's rows again from its history, with its current format, rules and order.</summary>
        public void ReloadListview(ExtendedTabPage tab)
        {
            if (tab == null || tab._mLogPanel._mlistview == null)
            {
                return;
            }
            var lv = tab._mLogPanel._mlistview;
            // Clearing the cache and setting the virtual size to 0 first means the view never asks
            // for rows while they are rebuilt. Level statistics, counters and every output window
            // fed by this tab are reset too, then all of the tab's history is added again from a
            // copy of _mLogText.
            lv._mItemsCache.Clear();
            lv.SetVirtualListSize(0);
            ResetLevelStatistics(tab);
            ResetCounts(tab);
            foreach (var output in tab._mLogPanel._mOutputWindows.Values)
            {
                output._mLogPanel._mLogText.Clear();
                output._mLogPanel._mlistview._mItemsCache.Clear();
                output._mLogPanel._mlistview.SetVirtualListSize(0);
            }
            AddLogLines(tab, new List<KeyValuePair<string, string>>(tab._mLogPanel._mLogText), false);
            // Removed lines stay removed; their new rows are what Unhide brings back.
            var hidden = new HashSet<string>(lv._mHiddenItems.Select(i => ((ItemProperties)i.Tag).mKey));
            if (hidden.Count > 0)
            {
                // The rows that now match a hidden key become the new hidden list and leave the
                // cache: with 100 rows and 3 matches, the view shows 97.
                lv._mHiddenItems = lv._mItemsCache.Where(i => hidden.Contains(((ItemProperties)i.Tag).mKey)).ToList();
                lv._mItemsCache.RemoveAll(i => hidden.Contains(((ItemProperties)i.Tag).mKey));
                lv.SetVirtualListSize(lv._mItemsCache.Count);
            }
            // The statistics and plot panes show only the activated tab, so only then are they
            // refreshed.
            if (tab == MActivatedTab)
            {
                _mStatisticsForm.UpdateForm(tab);
                _mPlotForm.UpdateListView(tab, false, true);
            }
        }

        /// <summary>Sets the tab's statistics counters, plot points and last time stamp back to none.</summary>
        private void ResetCounts(ExtendedTabPage tab)
        {
            // Statistics counters are reset only where the tab has an entry. Plot series are
            // cleared while holding PlotForm.lockChart, so other code holding that lock never sees
            // a partly cleared set.
            if (Preferences.Instance.mStatisticsProperties.TryGetValue(tab, out var statistics))
            {
                statistics.ResetCounters();
            }
            if (Preferences.Instance.mPlotProperties.TryGetValue(tab, out var plot))
            {
                lock (PlotForm.lockChart)
                {
                    foreach (var data in plot.mPlotItems.mDataset.Values)
                    {
                        data.Value.Clear();
                    }
                }
            }
            // DateTime.MinValue counts as no previous time stamp.
            tab._mLogPanel._mTabProperties.mPrevTimeStamp = DateTime.MinValue;
        }

        /// <summary>Selects the row of the given line number and scrolls to it.</summary>
        public void GotoLine(ExtendedTabPage tab, int lineNr)
        {
            var lv = tab._mLogPanel._mlistview;
            int index = IndexOfLineNumber(lv, lineNr);
            // A line that is not in the cache does nothing.
            if (index < 0)
            {
                return;
            }
            // Following is turned off so the view stays on this line instead of being kept at the
            // end.
            tab._mLogPanel._mScroll = false;
            if (tab == MActivatedTab)
            {
                UpdateToolButtons(tab);
            }
            lv.SelectedIndices.Clear();
            // In virtual mode, Items[index] is produced through lv_RetrieveVirtualItem.
            lv.Items[index].Selected = true;
            lv.EnsureVisible(index);
            lv.Focus();
        }

        /// <summary>Removes the comment of a line and its mark on the row.</summary>
        public void RemoveComment(ExtendedTabPage tab, int lineNr)
        {
            // Removing a line without a comment changes nothing; the mark is cleared only when the
            // line's row is in the cache.
            tab._mLogPanel._mTabProperties.mCallouts.Remove(lineNr);
            int index = IndexOfLineNumber(tab._mLogPanel._mlistview, lineNr);
            if (index >= 0)
            {
                ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[index].Tag).mCalloutImageIndex = 0;
                tab._mLogPanel._mlistview.Invalidate();
            }
        }

        private void AddNewFilterRule(ExtendedTabPage tab, Preferences.FilterProperties filter)
        {
            // The rule is appended to the end of the list, and the filter pane is refreshed for
            // the tab.
            tab._mLogPanel._mTabProperties.mFilter.Add(filter);
            _mFilterForm.UpdateListView(tab, null, false);
        }

        private void ResetLevelStatistics(ExtendedTabPage tab)
        {
            tab._mLogPanel._mTabProperties.mLevelStatistics.Clear();
        }

        /// <summary>Counts the levels of the tab's rows for the severity pie and redraws it.</summary>
        private void UpdateLevelStatistics(ExtendedTabPage tab, bool fromCacheOnly)
        {
            if (tab == null || tab._mLogPanel._mlistview == null)
            {
                return;
            }
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            // The level's cell index is the format's level column plus its first dynamic column:
            // level column 1 and first dynamic column 3 give cell 4.
            int column = format.mLevelColumn + format.mFirstDynamicColumnIndex;
            // Without a level column or level strings, the counts are left as they were and
            // nothing is drawn.
            if (format.mLevelColumn < 0 || format.mLevelStrings.Count == 0)
            {
                return;
            }
            var counts = tab._mLogPanel._mTabProperties.mLevelStatistics;
            counts.Clear();
            // Every level of the format starts at 0, so the pie also lists levels with no rows. A
            // cell is trimmed before the lookup, and text that matches no level string is not
            // counted.
            foreach (var level in format.mLevelIndicator.Keys)
            {
                counts[level] = 0;
            }
            foreach (var item in tab._mLogPanel._mlistview._mItemsCache)
            {
                if (column < item.SubItems.Count && format.mLevelStrings.TryGetValue(item.SubItems[column].Text.Trim(), out var level))
                {
                    counts[level] = counts.TryGetValue(level, out long n) ? n + 1 : 1;
                }
            }
            // The pie is redrawn only for a full update of the activated tab while its panel is
            // shown.
            if (!fromCacheOnly && tab == MActivatedTab && !splitContainer6.Panel2Collapsed)
            {
                _mZGraphForm.UpdateForm(tab, false);
            }
        }

        /// <summary>Fits the log columns from the given one on to their contents.</summary>
        private void AutoResizeColumns(ExtendedTabPage tab, int firstColumn)
        {
            var lv = tab._mLogPanel._mlistview;
            // Never starts below index 3, so the first three columns keep their width: firstColumn
            // 0 starts at 3, and firstColumn 5 starts at 5.
            for (int i = Math.Max(3, firstColumn); i < lv.Columns.Count; i++)
            {
                lv.FitColumn(i);
            }
        }
    }
}
