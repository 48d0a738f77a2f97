/*
 * Handles the File menu commands that open each kind of source in a new tab once a dialog has
 * supplied its settings. It also handles the commands that act on open tabs: Lua scripting, close,
 * reload, log format, and the pause, scroll, filter and clear buttons of the tool strips. Those
 * buttons find their targets through ToolStripTabs, so one handler serves the left pane, the right
 * pane and the strip for all tabs. The all-tabs buttons keep their current state as a bool in
 * their Tag, while the pane buttons derive the state from the tabs each time. The pause, scroll
 * and filter handlers end by refreshing the active tab's status through RefreshActiveTab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The File menu, the tool strips of the panes, the format menu and the file tree.</summary>
    public partial class MTailForm
    {
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openToolStripMenuItem_Click()");
            using (var dialog = new OpenFileDialog { Multiselect = true, Title = "Open log file", Filter = "Log files (*.log;*.txt)|*.log;*.txt|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Every selected file is passed in one call.
                    FileLogTab(dialog.FileNames, false, false, null, Preferences.Side.Any, false);
                }
            }
            log.Info("<<EXIT >> openToolStripMenuItem_Click()");
        }

        /// <summary>Asks for the connection, lets the user pick a remote file and tails it.</summary>
        private void openSftpFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openSftpFileToolStripMenuItem_Click()");
            using (var credentialsForm = new SftpCredentialsForm())
            {
                // A cancelled dialog or an empty host ends the command before any connection is
                // made.
                if (credentialsForm.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(credentialsForm.Host))
                {
                    return;
                }
                var credentials = credentialsForm.Credentials;
                using (var browser = new Forms.SftpBrowserForm(credentials))
                {
                    // The browser dialog is shown only when mIsConnected is true after
                    // construction; a cancel or an empty file name opens nothing.
                    if (browser.mIsConnected && browser.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(browser.mFileName))
                    {
                        SFtpFileLogTab(new[] { browser.mFileName }, false, false, null, Preferences.Side.Any, false, false, credentials, null);
                    }
                }
            }
            log.Info("<<EXIT >> openSftpFileToolStripMenuItem_Click()");
        }

        /// <summary>Asks for the broker and topic in MQttForm and opens a tab for the topic.</summary>
        private void openMqttToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openMqttToolStripMenuItem_Click()");
            using (var form = new MQttForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog's settings pass straight through; nothing is opened on cancel.
                    MQttLogTab(form.MqttSettings, form.AddTimeStamp, form.AddIdentifier, form.Identifier, Preferences.Side.Any, form.StartPauzed);
                }
            }
            log.Info("<<EXIT >> openMqttToolStripMenuItem_Click()");
        }

        /// <summary>Asks for the J-Link RTT settings and opens a tab for the channel.</summary>
        private void openRttToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openRttToolStripMenuItem_Click()");
            using (var form = new RttSettingsForm(new Preferences.SeggerRttSettings()))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RttLogTab(form.Settings, Preferences.Side.Any, false);
                }
            }
            log.Info("<<EXIT >> openRttToolStripMenuItem_Click()");
        }

        private void openSyslogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openSyslogToolStripMenuItem_Click()");
            using (var form = new SyslogForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    SysLogTab(form.Address, form.Port, form.Protocol, form.AddTimeStamp, form.AddIdentifier, form.Identifier, Preferences.Side.Any, form.StartPauzed, form.DisplayHex, form.SaveToFile, form.SaveFile);
                }
            }
            log.Info("<<EXIT >> openSyslogToolStripMenuItem_Click()");
        }

        private void openSerialPortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openSerialPortToolStripMenuItem_Click()");
            using (var form = new SerialForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    SerialLogTab(form.PortName, form.Settings, form.AddTimeStamp, form.AddIdentifier, form.Identifier, Preferences.Side.Any, form.StartPauzed, form.DisplayHex, form.SaveToFile, form.SaveFile);
                }
            }
            log.Info("<<EXIT >> openSerialPortToolStripMenuItem_Click()");
        }

        private void openEventLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openEventLogToolStripMenuItem_Click()");
            using (var form = new EventLogForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    EventLogTab(form.LogName, form.AddTimeStamp, Preferences.Side.Any, form.StartPauzed);
                }
            }
            log.Info("<<EXIT >> openEventLogToolStripMenuItem_Click()");
        }

        /// <summary>
        /// Attaches a Lua event script, picked with a file dialog, to the active tab; on a tab that
        /// has scripts the choice removes them. The tab's history is shown again through them.
        /// </summary>
        private void luaEventScriptingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< luaEventScriptingToolStripMenuItem_Click()");
            // The active tab is read once, so the whole command acts on the same tab even while
            // dialogs are open.
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            var panel = tab._mLogPanel;
            // The command toggles: a tab that has scripts loses all of them, and a tab without
            // scripts gets the one picked in the dialog.
            if (panel._mLuaEventHandlers.Count > 0)
            {
                foreach (var handler in panel._mLuaEventHandlers.Values)
                {
                    // Each handler is disposed before Clear, since after Clear the handlers can no
                    // longer be reached through the tab.
                    handler.Dispose();
                }
                panel._mLuaEventHandlers.Clear();
            }
            else
            {
                using (var dialog = new OpenFileDialog { Title = "Lua event script", Filter = "Lua scripts (*.lua)|*.lua|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        // Cancelling the dialog leaves the tab unchanged and skips the reload.
                        return;
                    }
                    AttachLuaScript(tab, dialog.FileName);
                    return;
                }
            }
            // A null file name adds no handler, but it still updates the scripting flag, the menu
            // checks and the reload for the now empty set.
            AttachLuaScript(tab, null);
            log.Info("<<EXIT >> luaEventScriptingToolStripMenuItem_Click()");
        }

        /// <summary>Adds the script's handler to the tab (none for null) and shows the history again through the tab's scripts.</summary>
        public void AttachLuaScript(ExtendedTabPage tab, string filename)
        {
            var panel = tab._mLogPanel;
            if (filename != null)
            {
                try
                {
                    // Keyed by file name, so attaching the same script twice leaves one entry
                    // holding the newer handler.
                    panel._mLuaEventHandlers[filename] = new ScriptHandler(filename);
                }
                catch (Exception ex)
                {
                    // A script that fails to load is reported, and the dictionary stays as it was;
                    // the flag and reload below still run.
                    MessageBox.Show(ex.Message, "Error in Lua script", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The flag follows the dictionary: it is true only while at least one handler remains.
            panel._mLuaEventScripting = panel._mLuaEventHandlers.Count > 0;
            // Both menu items show the same check state.
            luaEventScriptingToolStripMenuItem.Checked = luaScritpingToolStripMenuItem.Checked = panel._mLuaEventScripting;
            ReloadListview(tab);
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< closeToolStripMenuItem_Click()");
            CloseTab(MActivatedTab);
            log.Info("<<EXIT >> closeToolStripMenuItem_Click()");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Engines are stopped before base.OnFormClosing raises FormClosing, so they stay
            // stopped even if a handler of that event cancels the close.
            StopAllEngines();
            base.OnFormClosing(e);
        }

        /// <summary>Reads the active tab's sources again from their start.</summary>
        private void reloadFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< reloadFileToolStripMenuItem_Click()");
            var tab = MActivatedTab;
            if (tab != null)
            {
                // The view is cleared first so that lines read again from the start are not added
                // after the old ones.
                ClearLog(tab, 0);
                foreach (var engine in tab._mLogPanel._mTail)
                {
                    engine.Reload();
                }
            }
            log.Info("<<EXIT >> reloadFileToolStripMenuItem_Click()");
        }

        /// <summary>The log format chosen in the Format menu applies to the active tab, whose history is shown again in it.</summary>
        private void ApplyLogFormat(ExtendedTabPage tab, string formatName)
        {
            if (tab == null)
            {
                return;
            }
            // The format and the list view layout are set before the history is reloaded, so the
            // reloaded lines appear in the new format.
            SetLogFormat(tab, formatName);
            SetListViewFormat(tab);
            ReloadListview(tab);
            // The tab's parent must be a TabControlDnD; the cast throws otherwise.
            UpdateTabStatus((TabControlDnD)tab.Parent, tab, true, false);
        }

        private void treeViewFiles_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nothing happens for a node without a tab, for the tab that is already active, or for
            // a tab that is not in a TabControlDnD.
            if (e.Node?.Tag is ExtendedTabPage tab && tab != MActivatedTab && tab.Parent is TabControlDnD tabs)
            {
                tabs.SelectedTab = tab;
                UpdateTabStatus(tabs, tab, true, true);
            }
        }

        /// <summary>The tabs a tool strip acts on: the shown tab of its pane, or every tab for the strip of all.</summary>
        private IEnumerable<ExtendedTabPage> ToolStripTabs(object sender)
        {
            var button = (ToolStripItem)sender;
            if (button.Owner == toolStripAll)
            {
                // The all-tabs strip covers both panes, left first, as a list built at call time.
                return fileTabsL.TabPages.Cast<ExtendedTabPage>().Concat(fileTabsR.TabPages.Cast<ExtendedTabPage>()).ToList();
            }
            var tab = button.Owner == toolStripRight ? MVisibleTabRight : MVisibleTabLeft;
            // An empty array when the pane shows no tab, so the handlers then change nothing.
            return tab != null ? new[] { tab } : new ExtendedTabPage[0];
        }

        /// <summary>Pauses the tabs' engines, or lets them go on; lines that came meanwhile then arrive.</summary>
        private void toolStripButtonPause_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< toolStripButtonPause_Click()");
            var tabs = ToolStripTabs(sender).ToList();
            // The all-tabs button flips its stored Tag state, which must already hold a bool. A
            // pane button pauses unless every engine of its tabs is already paused. Example: if
            // one of two tabs is paused, pause is true and both end up paused; the next press
            // resumes both. Tabs with no engines count as paused.
            bool pause = sender == toolStripButtonPauseAll ? !(bool)toolStripButtonPauseAll.Tag : !tabs.All(t => t._mLogPanel._mTail.All(x => x.Pauzed));
            foreach (var tab in tabs)
            {
                foreach (var engine in tab._mLogPanel._mTail)
                {
                    engine.Pause(pause);
                }
            }
            if (sender == toolStripButtonPauseAll)
            {
                toolStripButtonPauseAll.Tag = pause;
                // The text names what the next click does.
                toolStripButtonPauseAll.Text = pause ? "Continue all" : "Pause";
            }
            RefreshActiveTab();
            log.Info("<<EXIT >> toolStripButtonPause_Click()");
        }

        /// <summary>Turns following the end of the log on or off.</summary>
        private void toolStripButtonScroll_Click(object sender, EventArgs e)
        {
            var tabs = ToolStripTabs(sender).ToList();
            // Same rule as pause: a pane button turns scrolling on unless every target tab already
            // scrolls.
            bool scroll = sender == toolStripButtonScrollAll ? !(bool)toolStripButtonScrollAll.Tag : !tabs.All(t => t._mLogPanel._mScroll);
            foreach (var tab in tabs)
            {
                tab._mLogPanel._mScroll = scroll;
                // Both scroll fields are set together so that the previous-state copy agrees with
                // the user's choice.
                tab._mLogPanel._mPrevScroll = scroll;
                var lv = tab._mLogPanel._mlistview;
                if (scroll && lv._mItemsCache.Count > 0)
                {
                    // In reverse order the end of the log is row 0, otherwise it is the last
                    // cached row; an empty cache has no row to show, hence the Count check.
                    lv.EnsureVisible(tab._mLogPanel._mTabProperties.mReverseOrder ? 0 : lv._mItemsCache.Count - 1);
                }
            }
            if (sender == toolStripButtonScrollAll)
            {
                toolStripButtonScrollAll.Tag = scroll;
            }
            RefreshActiveTab();
        }

        /// <summary>Switches the tabs' filter rules off, or on again, and shows their history anew.</summary>
        private void toolStripButtonFilter_Click(object sender, EventArgs e)
        {
            var tabs = ToolStripTabs(sender).ToList();
            // A pane button turns the filter rules on only when none of its tabs has an active
            // filter according to _mFilterForm; if any tab has one, every rule goes off.
            bool filter = sender == toolStripButtonFilterAll ? !(bool)toolStripButtonFilterAll.Tag : !tabs.Any(t => _mFilterForm.Active(t));
            foreach (var tab in tabs)
            {
                foreach (var rule in tab._mLogPanel._mTabProperties.mFilter)
                {
                    // Every rule of the tab gets the same state, so any mix of active and inactive
                    // rules is lost.
                    rule.mActive = filter;
                }
                // The history is shown again so the change applies to lines already in the view,
                // not only to new ones.
                ReloadListview(tab);
            }
            if (sender == toolStripButtonFilterAll)
            {
                toolStripButtonFilterAll.Tag = filter;
            }
            RefreshActiveTab();
        }

        private void toolStripButtonClear_Click(object sender, EventArgs e)
        {
            var tabs = ToolStripTabs(sender).ToList();
            if (tabs.Count == 0)
            {
                return;
            }
            // Confirmation is asked only when mConfirmClear is set; OK clears every target tab,
            // and Cancel clears none.
            if (!Preferences.Instance.mGlobalSettings.mConfirmClear || MessageBox.Show("Are you sure to clear the window ?", "Attention !", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                foreach (var tab in tabs)
                {
                    ClearLog(tab, 0);
                }
            }
        }

        /// <summary>Shows or hides the severity pie chart of the active tab.</summary>
        private void showSeverityPieChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            if (tab == null)
            {
                return;
            }
            var visible = Preferences.Instance.mGlobalSettings.mStatChartVisible;
            // A tab with no entry counts as hidden, so the first toggle shows the chart; the state
            // is stored per tab name in the global settings.
            visible[tab.Name] = !(visible.TryGetValue(tab.Name, out bool shown) && shown);
            // The chart lives in Panel2, which is collapsed while the chart is hidden.
            splitContainer6.Panel2Collapsed = !visible[tab.Name];
            showSeverityPieChartToolStripMenuItem.Text = splitContainer6.Panel2Collapsed ? "Show Severity Pie Chart" : "Hide Severity Pie Chart";
            // The statistics and the graph form are updated after the toggle so they match the
            // chart's new visibility.
            UpdateLevelStatistics(tab, false);
            _mZGraphForm.UpdateForm(tab, true);
        }

        public void RefreshActiveTab()
        {
            if (MActivatedTab != null)
            {
                // Requires the active tab's parent to be a TabControlDnD.
                UpdateTabStatus((TabControlDnD)MActivatedTab.Parent, MActivatedTab, true, false);
            }
        }
    }
}
