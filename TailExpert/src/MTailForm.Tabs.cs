using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TailExpert
{
    public partial class MTailForm
    {
        /// <summary>
        /// Gives a new tab its name, text, log format and the options it was opened with. The tab
        /// keeps the name it was created with ("{n}Kind[source]") and shows the display name.
        /// </summary>
        private void SetTabProperties(ExtendedTabPage tab, string displayName, string[] files, TailType type, string logFormatName, bool addTimeStamp, bool addIdentifier, string identifier, bool pauzed, bool displayHex, bool saveToFile, string saveFile, ref TabControlDnD fileTabs, string importLogFormatName = null)
        {
            if (string.IsNullOrEmpty(tab.Name))
            {
                tab.Name = tab.Text;
            }
            tab.Text = displayName;
            tab.ToolTipText = string.Join(Environment.NewLine, files);
            var panel = tab._mLogPanel;
            panel._mFilename = files.Length > 0 ? files[0] : displayName;
            panel._mSources = files;
            panel._mToolTipText = tab.ToolTipText;
            panel._mTailType = type;
            panel._mPrintHex = displayHex;
            panel._mSaveToFile = saveToFile;
            panel._mSaveFile = saveFile;
            var properties = panel._mTabProperties;
            properties.mType = type;
            properties.mAddDateTime = addTimeStamp;
            properties.mAddIdentifier = addIdentifier;
            properties.mIdentifier = identifier ?? string.Empty;
            properties.mFont = new Preferences.SerializableFont(Preferences.Instance.mGlobalSettings.mFont.mFamily, Preferences.Instance.mGlobalSettings.mFont.mSize);
            properties.mBgColor = Preferences.Instance.mGlobalSettings.mBgColor;
            SetLogFormat(tab, importLogFormatName ?? logFormatName ?? sPlainText);
        }

        /// <summary>Gives the tab a copy of the named log format: a stored one, else a shipped one, else plain text.</summary>
        private void SetLogFormat(ExtendedTabPage tab, string name)
        {
            var format = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(name)).Value;
            if (format == null && !Preferences.mDefaultLogFormats.TryGetValue(name, out format))
            {
                format = Preferences.mDefaultLogFormats[sPlainText];
            }
            var copy = new Preferences.LogFormatProperties();
            copy.CopyFrom(format);
            tab._mLogPanel._mTabProperties.mLogFormat = copy;
            tab._mLogPanel._mPlainText = string.IsNullOrEmpty(copy.mRegEx);
        }

        /// <summary>
        /// Builds the tab's columns from its log format: icon, note, line number, then the
        /// format's columns (one "Message" column for plain text), and "Δt" when time stamps are
        /// parsed.
        /// </summary>
        private void SetListViewFormat(ExtendedTabPage tab)
        {
            var lv = tab._mLogPanel._mlistview;
            if (lv == null)
            {
                return;
            }
            var format = tab._mLogPanel._mTabProperties.mLogFormat;
            lv.BeginUpdate();
            lv.Columns.Clear();
            lv.Columns.Add("Icon", string.Empty, 28);
            lv.Columns.Add("Callout", string.Empty, 28);
            lv.Columns.Add("Line", "Line", format.mColumns.TryGetValue("Line", out int lineWidth) ? lineWidth : 80);
            if (tab._mLogPanel._mPlainText)
            {
                lv.Columns.Add("Message", "Message", format.mColumns.TryGetValue("Message", out int width) ? width : 1000);
            }
            else
            {
                foreach (var column in format.mColumns.Where(c => c.Key != "Line" && c.Key != "Δt"))
                {
                    lv.Columns.Add(column.Key, column.Key, column.Value > 0 ? column.Value : 100);
                }
                if (format.mParseTimeStamp || format.mParseDate)
                {
                    lv.Columns.Add("Δt", "Δt", 90);
                }
            }
            lv.Font = tab._mLogPanel._mTabProperties.mFont.ToFont();
            lv.EndUpdate();
        }

        /// <summary>Creates one engine per source for the tab's kind and subscribes the form to its events.</summary>
        private bool CreatetailEngines(ExtendedTabPage tab, string[] sources, TailType type)
        {
            tab._mLogPanel._mTail.Clear();
            foreach (var source in sources)
            {
                TailEngine engine;
                switch (type)
                {
                    case TailType.FILE_TAIL:
                    case TailType.NORMAL_TAIL:
                    case TailType.MERGE_TAIL:
                        engine = new FileTail(tab);
                        break;
                    case TailType.ADB_TAIL:
                        engine = new AdbTail(tab);
                        break;
                    case TailType.MQTT_TAIL:
                        engine = new MQttTail(tab);
                        break;
                    case TailType.SFTPFILE_TAIL:
                        engine = new SftpTail(tab);
                        break;
                    case TailType.SYSLOG_TAIL:
                        engine = new SysLogTail(tab);
                        break;
                    case TailType.SERIAL_TAIL:
                        engine = new SerialTail(tab);
                        break;
                    case TailType.EVENTLOG_TAIL:
                        engine = new EventLogTail(tab);
                        break;
                    case TailType.RTT_TAIL:
                        engine = new RttTail(tab) { mRttSettings = tab._mLogPanel._mTabProperties.mSeggerRttSettings };
                        break;
                    default:
                        log.Error("No tail engine for " + type);
                        return false;
                }
                engine._mEncoding = (engine is FileTail || engine is AdbTail) && File.Exists(source) ? FileTail.GetFileEncoding(source) : Encoding.UTF8;
                engine.PrintLine += e =>
                {
                    // In reverse order the newest line comes first: the batch goes on top, newest first.
                    if (e.Tab._mLogPanel._mTabProperties.mReverseOrder && !e.Reverse)
                    {
                        var lines = new List<KeyValuePair<string, string>>(e.LogLines);
                        lines.Reverse();
                        PrintLogLines(e.Tab, e.Tail, lines, e.Fsize, e.LinesPerSecond, true);
                    }
                    else
                    {
                        PrintLogLines(e.Tab, e.Tail, e.LogLines, e.Fsize, e.LinesPerSecond, e.Reverse);
                    }
                };
                engine.PrintStatusLine += PrintStatusLine;
                engine.TrayIconUpdate += trayIconUpdate;
                engine.LoadFinished += Tail_LoadFinished;
                engine.CloseTab += e => OnUi(() => CloseTab(e.Parent));
                engine.UpdateProgress += e => UpdateProgress(e.TabPage, e.Progress);
                engine.SetTotalLines += (t, lines) => OnUi(() => UpdateStatusBarLineNr(t, lines, lines));
                engine.UpdateGuardMsgs += events => OnUi(() => { _mGuardForm.UpdateGuardMsgs(tab, events); UpdateGuardColour(tab); });
                engine.FireGuard += Tail_FireGuard;
                engine.PrintGuardLine += e => OnUi(() => toolStripStatusMessages.Text = e.Message);
                engine.RunLua += RunLua;
                tab._mLogPanel._mTail.Add(engine);
            }
            return true;
        }

        /// <summary>Runs the action on the UI thread, unless the window is gone.</summary>
        private void OnUi(Action action)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private readonly Dictionary<string, DateTime> mFiredGuards = new Dictionary<string, DateTime>();

        /// <summary>A guard event is overdue: tell the user in the status bar and the messages pane, and mark the tab.</summary>
        private void Tail_FireGuard(TailEngine.FireGuardEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Tail_FireGuard(e)));
                return;
            }
            // The engine reports an overdue event on every tick until its line re-arms it; the user is told once.
            if (mFiredGuards.TryGetValue(e.Event.mGuid, out var firedAt) && firedAt == e.Event.mTimeout)
            {
                return;
            }
            mFiredGuards[e.Event.mGuid] = e.Event.mTimeout;
            string message = "Guard: \"" + e.Event.mName + "\" did not arrive within " + e.Event.mTimeoutReload;
            toolStripStatusMessages.Text = message;
            _mMessagesForm.AddLine(e.Parent, message);
            e.Parent.ForeColor = Color.Red;
            // The header is drawn by the tab control, which repaints it in the new colour.
            e.Parent.Parent?.Invalidate();
            if (mTreeNodes.TryGetValue(e.Parent, out var node))
            {
                node.ForeColor = Color.Red;
            }
        }

        /// <summary>Gives the tab's header its colour back once no active guard event of the tab is expired.</summary>
        public void UpdateGuardColour(ExtendedTabPage tab)
        {
            var guard = tab._mLogPanel._mTabProperties.mGuard;
            var now = DateTime.Now;
            if (tab.ForeColor == Color.Red && !(guard.mActive && guard.mEvents.Values.Any(x => x.mActive && x.mTimerEvent && x.mTimeout < now)))
            {
                tab.ResetForeColor();
                tab.Parent?.Invalidate();
            }
        }

        /// <summary>Opens each engine on its source with the history length of the settings, then starts it, paused when asked.</summary>
        private void StartTailEngines(ExtendedTabPage tab, bool pauzed)
        {
            var preferences = Preferences.Instance;
            var sources = tab._mLogPanel._mSources;
            for (int i = 0; i < tab._mLogPanel._mTail.Count; i++)
            {
                var engine = tab._mLogPanel._mTail[i];
                string source = i < sources.Length ? sources[i] : tab._mLogPanel._mFilename;
                if (engine.Open(source, preferences.mGlobalSettings.mNumScrollLines, ref preferences))
                {
                    engine.Start();
                    engine.Pause(pauzed);
                }
                else
                {
                    // Posted, so it comes after the status update of the tab being added, which empties the line.
                    BeginInvoke(new Action(() => PrintStatusLine(new TailEngine.PrintStatusLineEventArgs(tab, source + " could not be opened", 5000))));
                }
            }
        }

        private SessionDetails CreateSessionDetails(ExtendedTabPage tab, ref Session session, TailType type, Preferences.Side side)
        {
            var properties = tab._mLogPanel._mTabProperties;
            return new SessionDetails
            {
                mType = type,
                mSources = tab._mLogPanel._mSources,
                mLogFormat = properties.mLogFormat.mName,
                mSide = side,
                mAddTimeStamp = properties.mAddDateTime,
                mAddIdentifier = properties.mAddIdentifier,
                mIdentifier = properties.mIdentifier
            };
        }

        /// <summary>
        /// The shown rows of a tab as keyed lines for a compare: from skipLines on, at most
        /// maxLines (-1: all), only the selected rows when selectedOnly, the given columns (all log
        /// columns when none), hidden rows left out when visibleOnly.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> BuildLogText4Compare(ExtendedTabPage source, int skipLines, int maxLines, bool selectedOnly, List<string> columns, bool visibleOnly)
        {
            var lv = source._mLogPanel._mlistview;
            var indices = selectedOnly ? lv.SelectedIndices.Cast<int>() : Enumerable.Range(0, lv._mItemsCache.Count);
            var columnIndices = columns != null && columns.Count > 0
                ? columns.Select(c => lv.Columns.IndexOfKey(c)).Where(i => i >= 3).ToList()
                : Enumerable.Range(3, Math.Max(0, lv.Columns.Count - 3)).Where(i => lv.Columns[i].Name != "Δt").ToList();
            var result = new List<KeyValuePair<string, string>>();
            foreach (int i in indices.Skip(Math.Max(0, skipLines)))
            {
                if (maxLines >= 0 && result.Count >= maxLines)
                {
                    break;
                }
                var item = lv._mItemsCache[i];
                var props = (ItemProperties)item.Tag;
                if (visibleOnly && !props.bVisible)
                {
                    continue;
                }
                string text = string.Join(" ", columnIndices.Where(c => c < item.SubItems.Count).Select(c => item.SubItems[c].Text));
                result.Add(new KeyValuePair<string, string>(props.mLineNrStr, text));
            }
            return result;
        }

        private void CompareTabs(ExtendedTabPage tabLeft, ExtendedTabPage tabRight, List<KeyValuePair<string, string>> leftText, List<KeyValuePair<string, string>> rightText, int skipCharsLeft, int skipCharsRight, bool bNewDiff)
        {
            CompareTabs(tabLeft, tabRight, leftText, rightText, skipCharsLeft, skipCharsRight, bNewDiff, null, 0);
        }

        /// <summary>Opens one tab that tails all the given tabs' sources, each line keyed by its source.</summary>
        private ExtendedTabPage MergeLogTab(IEnumerable<ExtendedTabPage> tabs, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side)
        {
            var parents = tabs.ToList();
            var sources = parents.Select(t => t._mLogPanel._mFilename).Where(File.Exists).ToArray();
            if (sources.Length < 2)
            {
                return null;
            }
            string source = string.Join("+", parents.Select(t => t.Text));
            var tab = NewTab(source, "Merge[" + source + "]", TailType.MERGE_TAIL, side, out var fileTabs);
            tab._mParentTabs = parents;
            // Rows are marked with their source tab's colour, so the sources get colours of their own.
            var colors = new[] { Color.LightSkyBlue, Color.LightGreen, Color.Khaki, Color.LightPink };
            for (int i = 0; i < parents.Count && parents.Select(p => p.BackColor).Distinct().Count() < parents.Count; i++)
            {
                parents[i].BackColor = colors[i % colors.Length];
            }
            SetTabProperties(tab, "Merge[" + source + "]", sources, TailType.MERGE_TAIL, parents[0]._mLogPanel._mTabProperties.mLogFormat.mName, addTimeStamp, addIdentifier, identifier, false, false, false, null, ref fileTabs);
            return AddTab(tab, fileTabs, sources, TailType.MERGE_TAIL, false);
        }

        /// <summary>Compares the tabs shown on the left and right in two compare tabs with aligned, coloured rows.</summary>
        private void compareTabsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< compareTabsToolStripMenuItem_Click()");
            var left = MVisibleTabLeft;
            var right = MVisibleTabRight;
            if (left == null || right == null || left == right)
            {
                return;
            }
            var compareLeft = CompareLogTab(left, fileTabsL);
            var compareRight = CompareLogTab(right, fileTabsR);
            compareLeft._mLinkTab = compareRight;
            compareRight._mLinkTab = compareLeft;
            compareLeft._mLinked = compareRight._mLinked = true;
            compareLeft._mLogPanel._mLogText = new List<KeyValuePair<string, string>>(BuildLogText4Compare(left, _mSkipLinesLeft, -1, false, _mSelectedColumnsLeft, true));
            compareRight._mLogPanel._mLogText = new List<KeyValuePair<string, string>>(BuildLogText4Compare(right, _mSkipLinesRight, -1, false, _mSelectedColumnsRight, true));
            UpdateTabStatus(fileTabsL, compareLeft, true, false);
            CompareTabs(compareLeft, compareRight, compareLeft._mLogPanel._mLogText, compareRight._mLogPanel._mLogText, _mSkipCharsLeft, _mSkipCharsRight, true);
            log.Info("<<EXIT >> compareTabsToolStripMenuItem_Click()");
        }

        /// <summary>A tab without engines that shows one side of a compare of the source tab.</summary>
        private ExtendedTabPage CompareLogTab(ExtendedTabPage source, TabControlDnD fileTabs)
        {
            var floaterName = "{0}Compare[" + source.Name + "]";
            var tab = new ExtendedTabPage(floaterName, TailType.COMPARE_TAIL);
            tab.side = SelectSide(fileTabs == fileTabsL ? Preferences.Side.Left : Preferences.Side.Right, ref fileTabs);
            tab.mId = source.mId;
            SetTabProperties(tab, "Compare[" + source.Text + "]", new[] { source._mLogPanel._mFilename }, TailType.COMPARE_TAIL, null, false, false, null, false, false, false, null, ref fileTabs);
            var lv = AttachListView(tab);
            lv._mSourceTab = source;
            UpdatePanels(tab, ref lv);
            AddTabToTreeView(tab, TailType.COMPARE_TAIL);
            fileTabs.Selected -= fileTabs_Selected;
            fileTabs.TabPages.Add(tab);
            fileTabs.SelectTab(tab);
            fileTabs.Selected += fileTabs_Selected;
            return tab;
        }

        /// <summary>Opens a tab that shows the messages published to the settings' topic, one line each.</summary>
        public ExtendedTabPage MQttLogTab(Preferences.MQttSettings settings, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed)
        {
            string source = settings.mLastUsedTopic + "@" + settings.mHost;
            var tab = NewTab(source, "Mqtt[" + source + "]", TailType.MQTT_TAIL, side, out var fileTabs);
            SetTabProperties(tab, "Mqtt[" + source + "]", new[] { settings.mLastUsedTopic }, TailType.MQTT_TAIL, null, addTimeStamp, addIdentifier, identifier, pauzed, false, false, null, ref fileTabs);
            tab._mLogPanel._mTabProperties.mMqttSettings = new Preferences.MQttSettings(settings);
            return AddTab(tab, fileTabs, new[] { settings.mLastUsedTopic }, TailType.MQTT_TAIL, pauzed);
        }

        /// <summary>Opens a tab that shows the lines of a J-Link RTT channel.</summary>
        public ExtendedTabPage RttLogTab(Preferences.SeggerRttSettings settings, Preferences.Side side, bool pauzed)
        {
            string source = "RTT" + settings.mChannel + "@" + settings.mHost + ":" + settings.mPort;
            var tab = NewTab(source, "Rtt[" + source + "]", TailType.RTT_TAIL, side, out var fileTabs);
            SetTabProperties(tab, "Rtt[" + source + "]", new[] { source }, TailType.RTT_TAIL, null, false, false, null, pauzed, false, false, null, ref fileTabs);
            tab._mLogPanel._mTabProperties.mSeggerRttSettings = settings;
            return AddTab(tab, fileTabs, new[] { source }, TailType.RTT_TAIL, pauzed);
        }

        /// <summary>Opens each local file in a tab of its own and starts tailing it.</summary>
        public ExtendedTabPage FileLogTab(string[] filenames, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, string logFormatName = null)
        {
            ExtendedTabPage tab = null;
            foreach (var filename in filenames.Where(f => !string.IsNullOrEmpty(f)))
            {
                tab = NewTab(filename, filename, TailType.NORMAL_TAIL, side, out var fileTabs);
                SetTabProperties(tab, Path.GetFileName(filename), new[] { filename }, TailType.NORMAL_TAIL, logFormatName, addTimeStamp, addIdentifier, identifier, pauzed, false, false, null, ref fileTabs);
                tab = AddTab(tab, fileTabs, new[] { filename }, TailType.NORMAL_TAIL, pauzed);
            }
            return tab;
        }

        /// <summary>A new tab of the source on the chosen side, named "{n}" + name, n being the number of session entries whose key is the source.</summary>
        private ExtendedTabPage NewTab(string source, string name, TailType type, Preferences.Side side, out TabControlDnD fileTabs)
        {
            int numSameSources = Session.Instance.MSessionData.Count(sessionTab => sessionTab.Key.Equals(source));
            var tab = new ExtendedTabPage("{" + numSameSources + "}" + name, type);
            fileTabs = fileTabsL;
            tab.side = SelectSide(side, ref fileTabs);
            tab.mId = source;
            return tab;
        }

        /// <summary>Gives the tab its list view, in the tab's log format.</summary>
        private ExtendedListView AttachListView(ExtendedTabPage tab)
        {
            var lv = CreateListView(tab.Name);
            lv.SetVirtualListSize(0);
            tab._mLogPanel.Controls.Add(lv);
            tab._mLogPanel._mlistview = lv;
            tab.Controls.Add(tab._mLogPanel);
            SetListViewFormat(tab);
            return lv;
        }

        /// <summary>The common rest of opening a tab: list view, panels, tree node, engines, session entry, status.</summary>
        private ExtendedTabPage AddTab(ExtendedTabPage tab, TabControlDnD fileTabs, string[] sources, TailType type, bool pauzed)
        {
            var session = Session.Instance;
            var lv = AttachListView(tab);

            mMutexTab.WaitOne();
            UpdatePanels(tab, ref lv);
            AddTabToTreeView(tab, type);
            mMutexTab.ReleaseMutex();

            fileTabs.Selected -= fileTabs_Selected;
            fileTabs.ControlAdded -= FileTabsOnControlAdded;
            fileTabs.TabPages.Add(tab);
            fileTabs.SelectTab(tab);
            fileTabs.Selected += fileTabs_Selected;
            fileTabs.ControlAdded += FileTabsOnControlAdded;

            if (!CreatetailEngines(tab, sources, type))
            {
                CloseTab(tab);
                return null;
            }
            if (!session.MSessionData.ContainsKey(tab.Name))
            {
                session.MSessionData.Add(tab.Name, CreateSessionDetails(tab, ref session, type, tab.side));
            }
            numTabs++;
            MPrevActivatedTab = MActivatedTab;
            MActivatedTab = tab;
            if (fileTabs == fileTabsL)
                MVisibleTabLeft = tab;
            else
                MVisibleTabRight = tab;

            StartTailEngines(tab, pauzed);
            if (tab._mIsClosing)
            {
                return null;
            }
            UpdatePanels(tab, ref lv);
            UpdateTabStatus(fileTabs, tab, true, false, true);
            return tab;
        }
    }
}
