/*
 * Builds and registers tab pages that tail five kinds of source: a file fetched over SFTP, adb
 * logcat output written to a local file, a syslog network port, a serial port and an event log.
 * Every method follows the same sequence. It marshals onto the UI thread, names the tab, picks the
 * left or right tab control and merges the global settings for the log format. It then builds a
 * virtual list view, adds the tab to the tree and tab control with their events detached, and
 * creates the tail engines, closing the tab if that fails. Finally it records the tab in
 * Session.Instance, marks it active and visible, starts the engines and refreshes the status bar.
 * The methods share mMutexTab, the session dictionary, numTabs and the active and visible tab
 * fields.
 */
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Resources;
using System.Collections.Generic;
using log4net;
using TailExpert.Utils;
using static TailExpert.MTailForm;
using DifferenceEngine;
using AndroidLib;

namespace TailExpert
{
    public partial class MTailForm : Form
    {
        /// <summary>
        /// Opens a tab that tails the first of filenames over SFTP with the given credentials and
        /// returns it, or null when there is no file name, the cross-thread Invoke throws
        /// ArgumentException, or the tail engines cannot be created.
        /// </summary>
        public ExtendedTabPage SFtpFileLogTab(string[] filenames, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool displayHex, Preferences.SftpCredentials sftpCredentials, string importLogFormatName)
        {
            ExtendedTabPage tab = null;
            // A call from a worker thread is re-run on the UI thread through Invoke with the same
            // arguments, and that call's result is returned.
            if (InvokeRequired)
            {
                var d = new SetSFtpFileLogTabCallback(SFtpFileLogTab);

                try
                {
                    tab = (ExtendedTabPage)Invoke(d, new object[] { filenames, addTimeStamp, addIdentifier, identifier, side, pauzed, displayHex, sftpCredentials, importLogFormatName });
                }
                catch (ArgumentException ex)
                {
                    // The exception is only logged, so the caller receives the null tab.
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }

                return tab;
            }
            else
            {
                var session = Session.Instance;

                // Only filenames[0] names the tab and the session entry, but the whole array is
                // handed to the tail engines.
                if (filenames.Length == 0 || string.IsNullOrEmpty(filenames[0]))
                {
                    return null;
                }

                string source = filenames[0];

                // Counts session entries whose key is exactly source; the count becomes the braced
                // prefix, e.g. 0 matches for "app.log" gives "{0}Sftp[app.log]".
                int numSameSources = session.MSessionData.Where(sessionTab => sessionTab.Key.Equals(source)).Count();
                var floaterName = "{" + numSameSources + "}Sftp[" + source + "]";

                tab = new ExtendedTabPage(floaterName, TailType.SFTPFILE_TAIL);

                if (tab == null)
                    return null;

                // fileTabs starts as the left tab control; SelectSide may swap in the other one
                // through the ref, and the later comparison with fileTabsL relies on that choice.
                var fileTabs = fileTabsL;
                tab.side = SelectSide(side, ref fileTabs);
                tab.mId = source;
                SetTabProperties(tab, "Sftp[" + source + "]", filenames, TailType.SFTPFILE_TAIL, null, addTimeStamp, addIdentifier, identifier, pauzed, displayHex, false, null, ref fileTabs, importLogFormatName);

                // The list holds name/settings pairs; when no pair matches the tab's format name,
                // Find yields a default pair whose Value is null, so the copy below is skipped.
                var logFormatProperties = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(tab._mLogPanel._mTabProperties.mLogFormat.mName)).Value;

                if (logFormatProperties != null)
                {
                    tab._mLogPanel._mTabProperties.mLogFormat.CopyFrom(logFormatProperties);
                }

                // The tab keeps its own SftpCredentials object built from the caller's, rather
                // than sharing the caller's reference.
                tab._mLogPanel._mTabProperties.mSftpCredentials = new Preferences.SftpCredentials(sftpCredentials);

                // The host is appended after the count was taken, so the tab name and the session
                // key become e.g. "{0}Sftp[app.log]@host" while the lookup above compared against
                // the bare source.
                floaterName = floaterName + "@" + sftpCredentials.Host;

                tab.Name = floaterName;
                tab._mLogPanel._mToolTipText = floaterName + "@" + sftpCredentials.Host;
                tab.ToolTipText = tab._mLogPanel._mToolTipText;

                // The list view starts with a virtual size of 0; rows are supplied later from the
                // tail engines through its item cache.
                var lv = CreateListView(tab.Name);
                lv.SetVirtualListSize(0);
                tab._mLogPanel.Controls.Add(lv);
                tab._mLogPanel._mlistview = lv;

                tab.Controls.Add(tab._mLogPanel);

                SetListViewFormat(tab);

                // Panel layout and the tree view are changed under mMutexTab, which other tab code
                // also takes, so both are updated together.
                mMutexTab.WaitOne();
                UpdatePanels(tab, ref lv);
                AddTabToTreeView(tab, tab._mLogPanel._mTabProperties.mType);
                mMutexTab.ReleaseMutex();

                // The Selected and ControlAdded handlers are detached while the tab is added and
                // selected, so those programmatic changes do not run the user-driven handlers;
                // they are reattached right after.
                fileTabs.Selected -= fileTabs_Selected;
                fileTabs.ControlAdded -= FileTabsOnControlAdded;
                fileTabs.TabPages.Add(tab);
                fileTabs.SelectTab(tab);
                fileTabs.Selected += fileTabs_Selected;
                fileTabs.ControlAdded += FileTabsOnControlAdded;

                // Engine creation runs after the tab is already in the tab control and tree, so a
                // failure must call CloseTab to remove it again before returning null.
                if (!CreatetailEngines(tab, filenames, TailType.SFTPFILE_TAIL))
                {
                    CloseTab(tab);
                    return null;
                }

                var sessionDetals = CreateSessionDetails(tab, ref session, TailType.SFTPFILE_TAIL, tab.side);

                // An existing session entry under the same key is kept rather than overwritten.
                if (!session.MSessionData.ContainsKey(floaterName))
                {
                    session.MSessionData.Add(floaterName, sessionDetals);
                }

                numTabs++;

                // The previously active tab is remembered before the new tab becomes the active
                // one.
                MPrevActivatedTab = MActivatedTab;
                MActivatedTab = tab;

                // The visible-tab field that is updated follows the tab control chosen by
                // SelectSide.
                if (fileTabs == fileTabsL)
                    MVisibleTabLeft = tab;
                else
                    MVisibleTabRight = tab;

                StartTailEngines(tab, pauzed);

                // The mutex taken here stays held through the status-bar update after the if/else
                // and is released just before the return; the early returns all happen before this
                // point, so they never leave it locked.
                mMutexTab.WaitOne();

                UpdatePanels(tab, ref lv);

                UpdateTabStatus(fileTabs, tab, true, false, true);
            }

            // The code from here to the return runs only on the UI thread, because the Invoke
            // branch returns earlier.
            UpdateLevelStatistics(tab, fromCacheOnly: true);

            // lineNr is the first selected row index, or 0 when nothing is selected.
            int lineNr = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
            int totLines = 0;
            // The total line count is the sum of mTotalLines over every tail engine of the tab.
            foreach (var t in tab._mLogPanel._mTail)
            {
                totLines += t.mTotalLines;
            }
            // The line number shown comes from the cached item at lineNr when 0 < lineNr < cache
            // count, else from cached item 0, else 0; e.g. selection 5 with 10 cached items uses
            // item 5's mLineNr, and selection 12 with 10 cached uses item 0's.
            UpdateStatusBarLineNr(tab, lineNr > 0 && lineNr < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[lineNr].Tag).mLineNr : tab._mLogPanel._mlistview._mItemsCache.Count > 0 ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr : 0, totLines);

            mMutexTab.ReleaseMutex();

            return tab;
        }

        // Used for Adb logs
        public ExtendedTabPage AdbLogTab(string[] filenames, AndroidDevice device, string filter, string format, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool append, Preferences.AndroidAdbSettings adbSettings)
        {
            // Starts adb logcat on the device, redirected into filenames[0], then tails that file;
            // returns null if the file does not appear in time or the engines fail.
            ExtendedTabPage tab = null;

            if (InvokeRequired)
            {
                var d = new SetAdbLogTabCallback(AdbLogTab);

                try
                {
                    tab = (ExtendedTabPage)Invoke(d, new object[] { filenames, device, filter, format, addTimeStamp, addIdentifier, identifier, side, pauzed, append, adbSettings });
                }
                catch (ArgumentException ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }

                return tab;
            }
            else
            {
                var session = Session.Instance;

                if (filenames.Length == 0 || string.IsNullOrEmpty(filenames[0]))
                {
                    return null;
                }

                string source = filenames[0];

                int numSameSources = session.MSessionData.Where(sessionTab => sessionTab.Key.Equals(source)).Count();
                var floaterName = "{" + numSameSources + "}Adb[" + source + "]";
                tab = new ExtendedTabPage(floaterName, TailType.ADB_TAIL);

                var fileTabs = fileTabsL;
                tab.side = SelectSide(side, ref fileTabs);
                tab.mId = source;
                SetTabProperties(tab, "Adb[" + source + "]", filenames, TailType.ADB_TAIL, format, addTimeStamp, addIdentifier, identifier, pauzed, false, false, null, ref fileTabs);

                // The tab takes a copy of the adb settings rather than the caller's object.
                tab._mLogPanel._mTabProperties.mAdbSettings.CopyFrom(adbSettings);

                // get log format
                var logFormatProperties = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(tab._mLogPanel._mTabProperties.mLogFormat.mName)).Value;

                if (logFormatProperties != null)
                {
                    tab._mLogPanel._mTabProperties.mLogFormat.CopyFrom(logFormatProperties);
                }

                // Per-tab adb state is kept in the panel's _mTag: the device's process list, an
                // empty process blacklist, and connections keyed by device serial number.
                var adbProperties = new AdbProperties();
                adbProperties.connProperties = new Dictionary<string, AdbProperties.ConnectionProperties>();

                adbProperties.ProcessTable = AdbHandler.GetProcessList(device);
                adbProperties.ProcessBlacklist = new List<string>();
                tab._mLogPanel._mTag = adbProperties;

                // adb log output is stored in a log file. There is one adb per log file
                var connproperties = new AdbProperties.ConnectionProperties();
                connproperties.Device = device;

                var lv = CreateListView(tab.Name);
                lv.SetVirtualListSize(0);
                tab._mLogPanel.Controls.Add(lv);
                tab._mLogPanel._mlistview = lv;

                tab.Controls.Add(tab._mLogPanel);

                SetListViewFormat(tab);

                mMutexTab.WaitOne();
                UpdatePanels(tab, ref lv);
                AddTabToTreeView(tab, TailType.ADB_TAIL);
                mMutexTab.ReleaseMutex();
                // If the format has a "Pid" column it is relabelled "Application"; PIDIndex keeps
                // its index, or -1 when the column is absent.
                int pidindex = tab._mLogPanel._mlistview.Columns.IndexOfKey("Pid");
                if (pidindex >= 0)
                {
                    tab._mLogPanel._mlistview.Columns[pidindex].Text = "Application";
                }
                adbProperties.PIDIndex = pidindex;

                // Unlike the other methods, Selected is detached before a second panel update
                // under the mutex, and ControlAdded only afterwards.
                fileTabs.Selected -= fileTabs_Selected;

                mMutexTab.WaitOne();
                UpdatePanels(tab, ref lv);
                mMutexTab.ReleaseMutex();

                fileTabs.ControlAdded -= FileTabsOnControlAdded;
                fileTabs.TabPages.Add(tab);
                fileTabs.SelectTab(tab);

                fileTabs.Selected += fileTabs_Selected;
                fileTabs.ControlAdded += FileTabsOnControlAdded;


                List<string> args = new List<string>();
                // Drops the first six characters, the length of "logcat", and lowercases the rest,
                // e.g. "logcatThreadtime" gives "--format=threadtime"; format must therefore be
                // non-null and at least six characters long.
                args.Add("--format=" + format.Substring("logcat".Length).ToLower());
                args.Add(filter);
                // append chooses ">>" to add to an existing file and ">" to overwrite it; the
                // quoted file name follows.
                if (append)
                    args.Add(">>");
                else
                    args.Add(">");
                args.Add("\"" + filenames[0] + "\"");

                // The command is launched without waiting for output; the returned process is kept
                // in the connection so it stays reachable through the tab.
                connproperties.adbProcess = Adb.ExecuteAdbCommandAsAdminNoReturn(Adb.FormAdbCommand(device, "logcat", args.ToArray()));

                adbProperties.connProperties.Add(device.SerialNumber, connproperties);

                // Polls up to 10 times, sleeping CLogMessageColumnWidth milliseconds before each
                // check, for adb to create the file; the loop breaks before decrementing, so
                // counter reaches 0 only when all 10 checks failed.
                int counter = 10;
                do
                {
                    Thread.Sleep(CLogMessageColumnWidth);
                    // Adb will create the log file.
                    if (File.Exists(filenames[0]))
                    {
                        break;
                    }
                    counter--;
                } while (counter > 0);

                if (counter == 0)
                {
                    // Without the file there is nothing to tail, so the tab is removed again.
                    CloseTab(tab);
                    return null;
                }

                if (!CreatetailEngines(tab, filenames, TailType.ADB_TAIL))
                {
                    CloseTab(tab);
                    return null;
                }

                // Each engine is cast to AdbTail; it gets the device and the logcat arguments
                // joined by spaces with a trailing space, e.g. "--format=brief <filter> > "x.log"
                // ".
                foreach (AdbTail d in tab._mLogPanel._mTail)
                {
                    d._mDevice = device;

                    string cmd = string.Empty;
                    foreach (string arg in args)
                    {
                        cmd += arg + " ";
                    }
                    d._mLogcatArgs = cmd;
                }

                var sessionDetals = CreateSessionDetails(tab, ref session, TailType.ADB_TAIL, tab.side);

                if (!session.MSessionData.ContainsKey(floaterName))
                {
                    session.MSessionData.Add(floaterName, sessionDetals);
                }

                numTabs++;

                MPrevActivatedTab = MActivatedTab;
                MActivatedTab = tab;

                if (fileTabs == fileTabsL)
                    MVisibleTabLeft = tab;
                else
                    MVisibleTabRight = tab;

                StartTailEngines(tab, pauzed);

                // Held until the release after the status-bar update below.
                mMutexTab.WaitOne();

                UpdateTabStatus(fileTabs, tab, true, false, true);
            }

            UpdateLevelStatistics(tab, fromCacheOnly: true);

            int lineNr = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
            int totLines = 0;
            foreach (var t in tab._mLogPanel._mTail)
            {
                totLines += t.mTotalLines;
            }
            UpdateStatusBarLineNr(tab, lineNr > 0 && lineNr < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[lineNr].Tag).mLineNr : tab._mLogPanel._mlistview._mItemsCache.Count > 0 ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr : 0, totLines);

            mMutexTab.ReleaseMutex();

            return tab;
        }

        // Used for Syslogs
        public ExtendedTabPage SysLogTab(string source, int portnumber, System.Net.Sockets.ProtocolType protocol, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool displayHex, bool saveToFile, string saveFilename)
        {
            // Opens a tab that receives syslog messages for source on the given port and protocol,
            // optionally also writing them to saveFilename.
            ExtendedTabPage tab = null;
            if (InvokeRequired)
            {
                var d = new SetSysLogTabCallback(SysLogTab);

                try
                {
                    // Only ArgumentException is caught here; the tab stays null in that case.
                    tab = (ExtendedTabPage)Invoke(d, new object[] { source, portnumber, protocol, addTimeStamp, addIdentifier, identifier, side, pauzed, displayHex, saveToFile, saveFilename });
                }
                catch (ArgumentException ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }

                return tab;
            }
            else
            {
                var session = Session.Instance;
                if (string.IsNullOrEmpty(source))
                {
                    return null;
                }

                int numSameSources = session.MSessionData.Where(sessionTab => sessionTab.Key.Equals(source)).Count();
                var floaterName = "{" + numSameSources + "}Syslog[" + source + "]";

                tab = new ExtendedTabPage(floaterName, TailType.SYSLOG_TAIL);

                var fileTabs = fileTabsL;
                tab.side = SelectSide(side, ref fileTabs);
                tab.mId = source;
                // The save-to-file choice is stored on the panel and also passed into
                // SetTabProperties.
                tab._mLogPanel._mSaveToFile = saveToFile;
                tab._mLogPanel._mSaveFile = saveFilename;
                SetTabProperties(tab, "Syslog[" + source + "]", new string[] { source }, TailType.SYSLOG_TAIL, null, addTimeStamp, addIdentifier, identifier, pauzed, displayHex, saveToFile, saveFilename, ref fileTabs);

                // A missing format entry gives a null Value, which leaves the tab's format as
                // SetTabProperties set it.
                var logFormatProperties = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(tab._mLogPanel._mTabProperties.mLogFormat.mName)).Value;

                if (logFormatProperties != null)
                {
                    tab._mLogPanel._mTabProperties.mLogFormat.CopyFrom(logFormatProperties);
                }

                // Port, protocol and the timestamp flag are written after the format copy, so the
                // merge from global settings cannot replace them.
                tab._mLogPanel._mTabProperties.mNetworkPort = portnumber;
                tab._mLogPanel._mTabProperties.mProtocol = protocol;
                tab._mLogPanel._mTabProperties.mAddDateTime = addTimeStamp;

                var lv = CreateListView(tab.Name);
                lv.SetVirtualListSize(0);
                tab._mLogPanel.Controls.Add(lv);
                tab._mLogPanel._mlistview = lv;

                tab.Controls.Add(tab._mLogPanel);

                SetListViewFormat(tab);

                mMutexTab.WaitOne();
                UpdatePanels(tab, ref lv);
                AddTabToTreeView(tab, TailType.SYSLOG_TAIL);
                mMutexTab.ReleaseMutex();

                fileTabs.Selected -= fileTabs_Selected;
                fileTabs.ControlAdded -= FileTabsOnControlAdded;
                fileTabs.TabPages.Add(tab);
                fileTabs.SelectTab(tab);
                fileTabs.Selected += fileTabs_Selected;
                fileTabs.ControlAdded += FileTabsOnControlAdded;

                // The source string alone is passed as the one-element name list for the engine.
                if (!CreatetailEngines(tab, new string[] { source }, TailType.SYSLOG_TAIL))
                {
                    CloseTab(tab);
                    return null;
                }

                var sessionDetals = CreateSessionDetails(tab, ref session, TailType.SYSLOG_TAIL, tab.side);

                // Registration is skipped when the floater name is already a session key.
                if (!session.MSessionData.ContainsKey(floaterName))
                {
                    session.MSessionData.Add(floaterName, sessionDetals);
                }

                numTabs++;

                MPrevActivatedTab = MActivatedTab;
                MActivatedTab = tab;

                if (fileTabs == fileTabsL)
                    MVisibleTabLeft = tab;
                else
                    MVisibleTabRight = tab;

                StartTailEngines(tab, pauzed);

                // Held until the release after the status-bar update below.
                mMutexTab.WaitOne();

                UpdateTabStatus(fileTabs, tab, true, false, true);
            }

            UpdateLevelStatistics(tab, fromCacheOnly: true);

            // Same status-bar computation as in the other tab builders: selected row, or the first
            // cached row, or 0.
            int lineNr = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
            int totLines = 0;
            foreach (var t in tab._mLogPanel._mTail)
            {
                totLines += t.mTotalLines;
            }
            UpdateStatusBarLineNr(tab, lineNr > 0 && lineNr < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[lineNr].Tag).mLineNr : tab._mLogPanel._mlistview._mItemsCache.Count > 0 ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr : 0, totLines);

            mMutexTab.ReleaseMutex();

            return tab;
        }

        public ExtendedTabPage SerialLogTab(string source, Preferences.SerialSettings settings, bool addTimeStamp, bool addIdentifier, string identifier, Preferences.Side side, bool pauzed, bool displayHex, bool saveToFile, string saveFilename)
        {
            // Opens a tab that reads from the serial port named by source with the given settings;
            // returns null on empty source, Invoke failure or engine failure.
            ExtendedTabPage tab = null;
            if (InvokeRequired)
            {
                var d = new SetSerialLogTabCallback(SerialLogTab);

                try
                {
                    // Re-invoked on the UI thread; an ArgumentException is logged and null is
                    // returned.
                    tab = (ExtendedTabPage)Invoke(d, new object[] { source, settings, addTimeStamp, addIdentifier, identifier, side, pauzed, displayHex, saveToFile, saveFilename });
                }
                catch (ArgumentException ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }

                return tab;
            }
            else
            {
                var session = Session.Instance;
                if (string.IsNullOrEmpty(source))
                {
                    return null;
                }

                // The braced count comes from session keys that equal source exactly.
                int numSameSources = session.MSessionData.Where(sessionTab => sessionTab.Key.Equals(source)).Count();
                var floaterName = "{" + numSameSources + "}Serial[" + source + "]";
                tab = new ExtendedTabPage(floaterName, TailType.SERIAL_TAIL);

                var fileTabs = fileTabsL;
                tab.side = SelectSide(side, ref fileTabs);
                tab.mId = source;
                tab._mLogPanel._mSaveToFile = saveToFile;
                tab._mLogPanel._mSaveFile = saveFilename;
                SetTabProperties(tab, "Serial[" + source + "]", new string[] { source }, TailType.SERIAL_TAIL, null, addTimeStamp, addIdentifier, identifier, pauzed, displayHex, saveToFile, saveFilename, ref fileTabs);

                var logFormatProperties = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(tab._mLogPanel._mTabProperties.mLogFormat.mName)).Value;

                if (logFormatProperties != null)
                {
                    tab._mLogPanel._mTabProperties.mLogFormat.CopyFrom(logFormatProperties);
                }

                // The caller's settings object is stored by reference, not copied.
                tab._mLogPanel._mTabProperties.mSerialSettings = settings;

                var lv = CreateListView(tab.Name);
                lv.SetVirtualListSize(0);
                tab._mLogPanel.Controls.Add(lv);
                tab._mLogPanel._mlistview = lv;

                tab.Controls.Add(tab._mLogPanel);

                SetListViewFormat(tab);

                mMutexTab.WaitOne();
                UpdatePanels(tab, ref lv);
                AddTabToTreeView(tab, TailType.SERIAL_TAIL);
                mMutexTab.ReleaseMutex();

                fileTabs.Selected -= fileTabs_Selected;
                fileTabs.ControlAdded -= FileTabsOnControlAdded;
                fileTabs.TabPages.Add(tab);
                fileTabs.SelectTab(tab);
                fileTabs.Selected += fileTabs_Selected;
                fileTabs.ControlAdded += FileTabsOnControlAdded;

                // On failure the half-built tab is closed, since it is already shown in the tab
                // control and tree.
                if (!CreatetailEngines(tab, new string[] { source }, TailType.SERIAL_TAIL))
                {
                    CloseTab(tab);
                    return null;
                }

                tab._mLogPanel._mTabProperties.mSerialSettings = settings;


                // The session details are built from the tab after its engines exist.
                var sessionDetals = CreateSessionDetails(tab, ref session, TailType.SERIAL_TAIL, tab.side);


                if (!session.MSessionData.ContainsKey(floaterName))
                {
                    session.MSessionData.Add(floaterName, sessionDetals);
                }

                numTabs++;

                MPrevActivatedTab = MActivatedTab;
                MActivatedTab = tab;

                if (fileTabs == fileTabsL)
                    MVisibleTabLeft = tab;
                else
                    MVisibleTabRight = tab;


                StartTailEngines(tab, pauzed);

                // Held until the release after the status-bar update below.
                mMutexTab.WaitOne();

                UpdateTabStatus(fileTabs, tab, true, false, true);
            }

            UpdateLevelStatistics(tab, fromCacheOnly: true);

            // lineNr falls back to 0 when no row is selected.
            int lineNr = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
            int totLines = 0;
            foreach (var t in tab._mLogPanel._mTail)
            {
                totLines += t.mTotalLines;
            }

            UpdateStatusBarLineNr(tab, lineNr > 0 && lineNr < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[lineNr].Tag).mLineNr : tab._mLogPanel._mlistview._mItemsCache.Count > 0 ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr : 0, totLines);

            mMutexTab.ReleaseMutex();

            return tab;
        }

        // Used for EventLogs
        public ExtendedTabPage EventLogTab(string source, bool addTimeStamp, Preferences.Side side, bool pauzed)
        {
            // Opens a tab that tails the event log named by source; the identifier, hex display
            // and save-to-file options are fixed off.
            ExtendedTabPage tab = null;
            if (InvokeRequired)
            {
                var d = new SetEventLogTabCallback(EventLogTab);

                try
                {
                    // Only four arguments are forwarded because this method takes only four
                    // parameters.
                    tab = (ExtendedTabPage)Invoke(d, new object[] { source, addTimeStamp, side, pauzed });
                }
                catch (ArgumentException ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }

                return tab;
            }
            else
            {
                var session = Session.Instance;
                if (string.IsNullOrEmpty(source))
                {
                    return null;
                }

                int numSameSources = session.MSessionData.Where(sessionTab => sessionTab.Key.Equals(source)).Count();
                var floaterName = "{" + numSameSources + "}Eventlog[" + source + "]";
                tab = new ExtendedTabPage(floaterName, TailType.EVENTLOG_TAIL);


                var fileTabs = fileTabsL;
                tab.side = SelectSide(side, ref fileTabs);
                tab.mId = source;
                // "EventLog" is passed as the format name, so the global lookup below searches
                // under that format.
                SetTabProperties(tab, "Eventlog[" + source + "]", new string[] { source }, TailType.EVENTLOG_TAIL, "EventLog", addTimeStamp, false, null, pauzed, false, false, null, ref fileTabs);

                var logFormatProperties = Preferences.Instance.mGlobalSettings.mLogFormatProperties.Find(x => x.Key.Equals(tab._mLogPanel._mTabProperties.mLogFormat.mName)).Value;

                if (logFormatProperties != null)
                {
                    tab._mLogPanel._mTabProperties.mLogFormat.CopyFrom(logFormatProperties);
                }

                var lv = CreateListView(tab.Name);
                lv.SetVirtualListSize(0);
                tab._mLogPanel.Controls.Add(lv);
                tab._mLogPanel._mlistview = lv;
                tab.Controls.Add(tab._mLogPanel);

                SetListViewFormat(tab);

                mMutexTab.WaitOne();
                UpdatePanels(tab, ref lv);
                AddTabToTreeView(tab, TailType.EVENTLOG_TAIL);
                mMutexTab.ReleaseMutex();

                fileTabs.Selected -= fileTabs_Selected;
                fileTabs.ControlAdded -= FileTabsOnControlAdded;
                fileTabs.TabPages.Add(tab);
                fileTabs.SelectTab(tab);
                fileTabs.Selected += fileTabs_Selected;
                fileTabs.ControlAdded += FileTabsOnControlAdded;

                // The one-element array holds the event log name given as source.
                if (!CreatetailEngines(tab, new string[] { source }, TailType.EVENTLOG_TAIL))
                {
                    CloseTab(tab);
                    return null;
                }

                var sessionDetals = CreateSessionDetails(tab, ref session, TailType.EVENTLOG_TAIL, tab.side);

                // An existing key keeps its earlier session details.
                if (!session.MSessionData.ContainsKey(floaterName))
                {
                    session.MSessionData.Add(floaterName, sessionDetals);
                }

                numTabs++;

                MPrevActivatedTab = MActivatedTab;
                MActivatedTab = tab;

                // Records the new tab as the visible one on whichever side it was placed.
                if (fileTabs == fileTabsL)
                    MVisibleTabLeft = tab;
                else
                    MVisibleTabRight = tab;


                StartTailEngines(tab, pauzed);

                // Held until the release after the status-bar update below.
                mMutexTab.WaitOne();

                UpdateTabStatus(fileTabs, tab, true, false, true);
            }

            UpdateLevelStatistics(tab, fromCacheOnly: true);

            // Same status-bar update as the other builders, summing mTotalLines over all engines
            // of the tab.
            int lineNr = tab._mLogPanel._mlistview.SelectedIndices.Count > 0 ? tab._mLogPanel._mlistview.SelectedIndices[0] : 0;
            int totLines = 0;
            foreach (var t in tab._mLogPanel._mTail)
            {
                totLines += t.mTotalLines;
            }
            UpdateStatusBarLineNr(tab, lineNr > 0 && lineNr < tab._mLogPanel._mlistview._mItemsCache.Count ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[lineNr].Tag).mLineNr : tab._mLogPanel._mlistview._mItemsCache.Count > 0 ? ((ItemProperties)tab._mLogPanel._mlistview._mItemsCache[0].Tag).mLineNr : 0, totLines);

            mMutexTab.ReleaseMutex();

            return tab;
        }
    }
}
