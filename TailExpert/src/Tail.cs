/*
 * Base class for a per-tab log tail. It turns raw text chunks into display lines, counts down
 * guard timeouts and controls a worker thread, and it reports every result to the UI through
 * events instead of touching controls. AddLogLine cuts a chunk at its last newline, splits and
 * optionally stamps the lines, and returns the unfinished tail so the caller can prepend it to the
 * next chunk. UpdateTailSettings resets each active guard's reference time, and
 * receiveTimeOutTimer_Tick then subtracts the elapsed time and raises FireGuard; both hold the
 * shared GuardProperties.mLock while changing the tab's guard events. Start needs _mWorker
 * assigned first, and Stop signals threadStop, waits for the thread, then reports progress 100.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace TailExpert
{
    public class Tail
    {
        /// <summary>
        /// The logger is static, so every Tail instance and subclass writes under the name of the
        /// declaring type.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger
        (MethodBase.GetCurrentMethod().DeclaringType);
        ///////////////////////////////////////////////////////////////////////////////
        /// Classes
        ///

        #region Classes

        public class PrintStatusLineEventArgs : EventArgs
        {
            /// <summary>
            /// Immutable carrier: every value is set once in the constructor and exposed only
            /// through getters. The code below passes 2000 or 300 as the duration.
            /// </summary>
            private ExtendedTabPage mParent;
            private string mMessage;
            private int mDuration;

            public PrintStatusLineEventArgs(ExtendedTabPage parent, string message, int duration)
            {
                mParent = parent;
                mMessage = message;
                mDuration = duration;
            }

            public ExtendedTabPage Parent
            {
                get { return mParent; }
            }

            public string Message
            {
                get { return mMessage; }
            }

            public int Duration
            {
                get { return mDuration; }
            }
        }

        /// <summary>
        /// The list is stored as given, not copied, so handlers and the raiser share the same List
        /// instance.
        /// </summary>
        public class PrintLineEventArgs : EventArgs
        {
            private ExtendedTabPage mParent;
            private List<string> mLogLines;

            public PrintLineEventArgs(ExtendedTabPage parent, List<string> logLines)
            {
                mParent = parent;
                mLogLines = logLines;
            }

            public ExtendedTabPage Parent
            {
                get { return mParent; }
            }

            public List<string> LogLines
            {
                get { return mLogLines; }
            }
        }

        public class TrayIconUpdateEventArgs : EventArgs
        {
            private ExtendedTabPage mParent;
            private bool mActive;

            public TrayIconUpdateEventArgs(ExtendedTabPage parent, bool active)
            {
                mParent = parent;
                mActive = active;
            }

            public ExtendedTabPage Parent
            {
                get { return mParent; }
            }

            public bool Active
            {
                get { return mActive; }
            }
        }

        public class ProgressUpdateEventArgs : EventArgs
        {
            private int mProgress;

            public ProgressUpdateEventArgs(int progress)
            {
                mProgress = progress;
            }

            public int Progress
            {
                get { return mProgress; }
            }
        }

        public class CloseTabEventArgs : EventArgs
        {
            private ExtendedTabPage mParent;

            public CloseTabEventArgs(ExtendedTabPage parent)
            {
                mParent = parent;
            }

            public ExtendedTabPage Parent
            {
                get { return mParent; }
            }
        }

        /// <summary>
        /// Carries the live GuardEvent object from the tab's guard dictionary, so any change a
        /// handler makes to it persists for later ticks.
        /// </summary>
        public class FireGuardEventArgs : EventArgs
        {
            private ExtendedTabPage mParent;
            private Preferences.GuardEvent mEvent;

            public FireGuardEventArgs(ExtendedTabPage parent, Preferences.GuardEvent e)
            {
                mParent = parent;
                this.mEvent = e;
            }

            public ExtendedTabPage Parent
            {
                get { return mParent; }
            }

            public Preferences.GuardEvent Event
            {
                get { return mEvent; }
            }
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////
        /// Events
        ///
        #region Events

        ///////////////////////////////////////////////////////////////////////////
        /// EventHandler
        ///
        #region EventHandler

        public delegate void GetPrintStatusLineEventHandler(PrintStatusLineEventArgs printStatusLineEventArgs);

        public delegate void GetPrintLineEventHandler(PrintLineEventArgs printLineEventArgs);

        public delegate void GetTrayIconUpdateHandler(TrayIconUpdateEventArgs trayIconUpdateEventArgs);

        public delegate void GetUpdateProgressEventHandler(ProgressUpdateEventArgs progressUpdateEventArgs);

        public delegate void GetCloseTabEventHandler(CloseTabEventArgs closeTabEventArgs);

        public delegate void GetFireGuardEventHandler(FireGuardEventArgs fireGuardEventArgs);

        /// <summary>
        /// The buffer is passed by ref, so a handler may replace the whole list and the caller sees
        /// the new instance.
        /// </summary>
        public delegate void GetRunLuaHandler(ScriptHandler scriptHandler, ref List<string> buffer);

        public delegate void GetRunEvaluateHandler(ScriptHandler scriptHandler, ref List<string> buffer);

        /// <summary>
        /// Returns a colour. With several subscribers, only the value from the last handler in the
        /// invocation list comes back.
        /// </summary>
        public delegate Color GetSetTabColorHandler(ExtendedTabPage tab, Color c);

        #endregion

        ///////////////////////////////////////////////////////////////////////////
        /// Event
        ///
        #region Event

        public event GetTrayIconUpdateHandler TrayIconUpdate;
        public event GetPrintLineEventHandler PrintLine;
        public event GetPrintStatusLineEventHandler PrintStatusLine;
        public event GetUpdateProgressEventHandler UpdateProgress;
        public event GetCloseTabEventHandler CloseTab;
        public event GetFireGuardEventHandler FireGuard;
        public event GetRunLuaHandler RunLua;
        public event GetRunEvaluateHandler RunEvaluate;
        public event GetSetTabColorHandler SetTabColor;

        #endregion

        #endregion

        ///////////////////////////////////////////////////////////////////////
        /// Member Variables
        ///

        #region Member Variables

        protected ExtendedTabPage _mParent;
        /// <summary>
        /// The constants are protected so derived tails can reach them.
        /// </summary>
        protected const int cNumSamples = 20;
        protected const int cAvgLineLengthCorrection = 10;
        protected const int cTimeOutTimerPreload = 250;
        /// <summary>
        /// Cleared by Stop before it signals threadStop.
        /// </summary>
        protected bool _mContinue = true;
        protected DateTime _mnow = DateTime.Today;
        /// <summary>
        /// WinForms timer; Stop stops and disables it before it ends the worker.
        /// </summary>
        protected System.Windows.Forms.Timer cp = new System.Windows.Forms.Timer();
        protected string _mRemainer = String.Empty;
        protected string _mFilename = "";

        /// <summary>
        /// TimeSpan(long) counts ticks of 100 ns, so this is 2147483647 ticks, about 214.7 seconds
        /// (shown as 0.00:03:34), not an unbounded value.
        /// </summary>
        protected TimeSpan mMinTimeout = new TimeSpan(int.MaxValue);
        /// <summary>
        /// A new tail starts paused and stays paused until Pause(false) is called.
        /// </summary>
        protected bool _Pauzed = true;
        protected bool _Discard = false;

        protected Thread _mWorker;
        /// <summary>
        /// Manual-reset, so once Stop sets it, it stays signalled for every waiter until someone
        /// calls Reset.
        /// </summary>
        protected ManualResetEvent threadStop = new ManualResetEvent(false);

        #endregion

        ///////////////////////////////////////////////////////////////////////
        /// Property Section
        ///

        #region Properties

        public bool Pauzed => _Pauzed;

        public bool Discard
        {
            get => _Discard;
            set => _Discard = value;
        }

        /// <summary>
        /// False both before _mWorker is assigned and after its thread has ended.
        /// </summary>
        public bool Running => _mWorker != null && _mWorker.IsAlive;

        public int _mNumLoadAtStartup { get; set; }

        public System.Text.Encoding _mEncoding { get; set; }

        protected int _mNumScrollLines { get; set; } = 0;

        protected int _mCharsPerLine { get; set; } = 0;

        #endregion

        ///////////////////////////////////////////////////////////////////////
        /// Event Raising Routines
        ///

        #region Event_Raising_Routines

        protected virtual void OnPrintStatusLine(PrintStatusLineEventArgs e)
        {
            // Copying the delegate to a local first means a subscriber that detaches between the
            // null check and the call cannot cause a null invocation. Every raiser below uses the
            // same pattern.
            GetPrintStatusLineEventHandler handler = this.PrintStatusLine;
            if (handler != null) {
                handler(e);
            }
        }

        protected virtual void OnPrintLine(PrintLineEventArgs e)
        {
            GetPrintLineEventHandler handler = this.PrintLine;
            if (handler != null) {
                handler(e);
            }
        }

        protected virtual void OnTrayIconUpdate(TrayIconUpdateEventArgs e)
        {
            GetTrayIconUpdateHandler handler = this.TrayIconUpdate;
            if (handler != null) {
                handler(e);
            }
        }

        protected virtual void OnUpdateProgress(ProgressUpdateEventArgs e)
        {
            GetUpdateProgressEventHandler handler = this.UpdateProgress;
            if (handler != null) {
                handler(e);
            }
        }

        protected virtual void OnCloseTab(CloseTabEventArgs e)
        {
            GetCloseTabEventHandler handler = this.CloseTab;
            if (handler != null) {
                handler(e);
            }
        }

        protected virtual void OnFireGuard(FireGuardEventArgs e)
        {
            GetFireGuardEventHandler handler = this.FireGuard;
            if (handler != null) {
                handler(e);
            }
        }

        protected virtual void OnRunLua(ScriptHandler scriptHandler, ref List<string> buffer)
        {
            GetRunLuaHandler handler = this.RunLua;
            if (handler != null) {
                handler(scriptHandler, ref buffer);
            }
        }

        protected virtual void OnRunEvaluate(ScriptHandler scriptHandler, ref List<string> buffer)
        {
            GetRunEvaluateHandler handler = this.RunEvaluate;
            if (handler != null) {
                handler(scriptHandler, ref buffer);
            }
        }

        protected virtual Color OnSetTabColor(ExtendedTabPage tab, Color c)
        {
            GetSetTabColorHandler handler = this.SetTabColor;
            if (handler != null) {
                return handler(tab, c);
            }

            // With no subscriber the caller gets White, not the colour it passed in.
            return Color.White;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////
        /// Constructor Section
        ///

        #region Constructors

        public Tail(ExtendedTabPage parent)
        {
            log.Info(">>ENTER<< Tail()");
            _mParent = parent;
            log.Info(">>EXIT << Tail()");
        }

        #endregion

        #region Member_Methods

        public virtual void UpdateTailSettings(Preferences preferences)
        {
            log.Info(">>ENTER<< UpdateTailSettings()");
            // Without global settings the method returns early, so the scroll and line-length
            // values and the guard timers keep their previous state.
            if (preferences.mGlobalSettings == null) {
                log.Info("<<EXIT >> UpdateTailSettings()");
                return;
            }

            this._mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
            this._mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;

            // When the guard is active, each active event's reference time is reset to now, so the
            // next timer tick measures elapsed time from this moment.
            if (_mParent._mTabProperties.mGuard.mActive == true) {
                string nextGuardEvent = String.Empty;
                lock (Preferences.GuardProperties.mLock) {
                    mMinTimeout = new TimeSpan(int.MaxValue);
                    foreach (Preferences.GuardEvent guardEvent in _mParent._mTabProperties.mGuard.mEvents.Values) {
                        if (guardEvent.mActive == true) {
                            guardEvent.mRefTime = DateTime.Now;
                            // An event is skipped only when the current minimum is above 1 second
                            // and the event is no shorter. Example: the minimum starts at 214.7 s,
                            // event A at 60 s is chosen (min 60 s), B at 90 s is skipped, and C at
                            // 30 s becomes the next event.
                            if (mMinTimeout.TotalMilliseconds > new TimeSpan(0, 0, 1).TotalMilliseconds &&
                                guardEvent.mTimeout.TotalMilliseconds >= mMinTimeout.TotalMilliseconds) {
                                continue;
                            }
                            nextGuardEvent = guardEvent.mName;
                            mMinTimeout = guardEvent.mTimeout;
                        }
                    }
                }
                // If no event is active, nextGuardEvent stays empty and the message shows the
                // initial 0.00:03:34.
                PrintStatusLineEventArgs args = new Tail.PrintStatusLineEventArgs(this._mParent,
                    "Guard: " + nextGuardEvent + " time remaining: " + mMinTimeout.ToString(@"d\.hh\:mm\:ss"), 2000);
                OnPrintStatusLine(args);
            }

            log.Info("<<EXIT >> UpdateTailSettings()");
        }

        public virtual void Reload()
        {
        }

        protected string AddLogLine(string logLine, ref List<string> logLines)
        {
            string remainer = String.Empty;
            // The text after the last '\n' is an unfinished line. It is returned instead of parsed
            // so the next chunk can complete it. Example: "a\nb\nc" gives remainder "c", and only
            // "a\nb" is split.
            int lastNewline = logLine.LastIndexOf('\n');
            if ((lastNewline >= 0) && (lastNewline < logLine.Length - 1)) {
                remainer = logLine.Substring(lastNewline + 1);
            }
            else {
                remainer = String.Empty;
                lastNewline = logLine.Length;
            }

            // RemoveEmptyEntries drops blank pieces, so a "\r\n" pair or repeated line ends add no
            // empty lines when both characters are separators.
            List<string> parsedLines = logLine.Substring(0, lastNewline)
                .Split(_mParent._mTabProperties.mLineEnd.ToArray(), StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            if (_mParent._mTabProperties.mAddDateTime) {
                string delimiter = " ";
                if (!String.IsNullOrEmpty(_mParent._mTabProperties.mLogFormat.mInsertDelimiter)) {
                    delimiter = _mParent._mTabProperties.mLogFormat.mInsertDelimiter;
                }
                // The time is read once per call, so every line in this batch gets the same
                // timestamp.
                _mnow = DateTime.Now;

                // Each line becomes date, delimiter, HH:mm:ss.fff, delimiter, line. The delimiter
                // falls back to a single space when the format has none.
                parsedLines = parsedLines.Select(line => _mnow.ToShortDateString() + delimiter + _mnow.Hour.ToString("D2") +
                ":" + _mnow.Minute.ToString("D2") + ":" + _mnow.Second.ToString("D2") + "." + _mnow.Millisecond.ToString("D3") + delimiter + line)
                .ToList();
            }

            // The identifier is prepended after the timestamp, so it ends up first: "ID date time
            // line".
            if (_mParent._mTabProperties.mAddIdentifier) {
                string delimiter = " ";
                if (!String.IsNullOrEmpty(_mParent._mTabProperties.mLogFormat.mInsertDelimiter)) {
                    delimiter = _mParent._mTabProperties.mLogFormat.mInsertDelimiter;
                }
                parsedLines = parsedLines.Select(line => _mParent._mTabProperties.mIdentifier + delimiter + line).ToList();
            }

            // Lines are appended to the caller's list. The remainder is returned, not stored in
            // any field.
            logLines.AddRange(parsedLines);
            return remainer;
        }

        protected virtual void receiveTimeOutTimer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // A tail with no parent tab does nothing on a tick.
            if (_mParent == null) {
                return;
            }

            if (_mParent._mTabProperties.mGuard.mActive == true) {
                lock (Preferences.GuardProperties.mLock) {
                    log.Error("mLock=" + Preferences.GuardProperties.mLock.GetHashCode());
                    string nextGuardEvent = String.Empty;
                    // The minimum is seeded from the first event in the dictionary, whether that
                    // event is active or not. With no events it uses the 214.7 s value.
                    mMinTimeout = _mParent._mTabProperties.mGuard.mEvents.Count() > 0
                        ? _mParent._mTabProperties.mGuard.mEvents.Values.First().mTimeout
                        : new TimeSpan(int.MaxValue);
                    foreach (Preferences.GuardEvent guardEvent in _mParent._mTabProperties.mGuard.mEvents.Values) {
                        if (guardEvent.mActive == true) {
                            // Each tick subtracts the real elapsed time since the last reference
                            // time from the remaining timeout, then moves the reference time to
                            // now. A 250 ms tick on a 60 s guard leaves 59.75 s.
                            TimeSpan diff = DateTime.Now - guardEvent.mRefTime;
                            guardEvent.mRefTime = DateTime.Now;
                            guardEvent.mTimeout -= diff;
                            // Below 1 second the guard fires. The timeout is not reset here, so
                            // the event fires again on every later tick until something changes
                            // it, and it is left out of the minimum.
                            if (guardEvent.mTimeout.TotalMilliseconds < new TimeSpan(0, 0, 1).TotalMilliseconds) {
                                FireGuardEventArgs ea = new FireGuardEventArgs(this._mParent, guardEvent);
                                OnFireGuard(ea);
                                PrintStatusLineEventArgs es = new Tail.PrintStatusLineEventArgs(this._mParent,
                                    "Guard: " + guardEvent.mName + " time timed out !", 2000);
                                OnPrintStatusLine(es);
                                continue;
                            }
                            // Same selection rule as UpdateTailSettings. A tick that picks no
                            // event, for example when every active guard has fired, shows no
                            // remaining-time message.
                            if (mMinTimeout.TotalMilliseconds > new TimeSpan(0, 0, 1).TotalMilliseconds &&
                                guardEvent.mTimeout.TotalMilliseconds >= mMinTimeout.TotalMilliseconds) {
                                continue;
                            }
                            nextGuardEvent = guardEvent.mName;
                            mMinTimeout = guardEvent.mTimeout;

                        }
                    }

                    if (!String.IsNullOrEmpty(nextGuardEvent)) {
                        PrintStatusLineEventArgs args = new Tail.PrintStatusLineEventArgs(this._mParent,
                            "Guard: " + nextGuardEvent + " time remaining: " + mMinTimeout.ToString(@"d\.hh\:mm\:ss"), 300);
                        OnPrintStatusLine(args);
                    }
                }
            }
        }

        /// <summary>
        /// The base version opens nothing and reports success.
        /// </summary>
        public virtual bool Open(string filename, int loadAtStartup, ref Preferences preferences)
        {
            return true;
        }

        public virtual void Start()
        {
            // Precondition: _mWorker must be assigned first, or this throws. A Thread can be
            // started only once, so a second Start on the same thread fails.
            _mWorker.Start();
        }

        public virtual void Pause(bool pause)
        {
            // Unpausing also clears Discard. Pausing leaves Discard unchanged.
            _Pauzed = pause;
            if (_Pauzed == false) {
                _Discard = false;
            }
        }

        public virtual void Stop()
        {
            try {
                // The shutdown steps run only while the worker is alive. The progress event below
                // is raised in both cases.
                if (this.Running == true) {
                    cp.Stop();
                    cp.Enabled = false;

                    // The flag is cleared and threadStop is set before joining, so the worker can
                    // see the request whether it polls the flag or waits on the event.
                    _mContinue = false;
                    threadStop.Set();
                    try {
                        // Waits up to 5 seconds for a clean exit before aborting the thread.
                        if (!_mWorker.Join(5000)) {
                            _mWorker.Abort();
                        }
                    }
                    catch (ThreadStateException e) {
                        log.Error("Exception: " + e.Message + ","+e.StackTrace);
                        // ThreadStateException from Join or Abort is logged, and Resume is then
                        // called on the worker.
                        if (_mWorker != null) _mWorker.Resume();
                    }

                    _Pauzed = true; // Pauze signalRead aan het einde op true zetten.

                    DateTime tt = DateTime.Now;
                    // Polls for up to 3 seconds until the thread is no longer alive. Sleep(0) only
                    // yields the rest of the time slice.
                    while (this.Running == true) {
                        if ((DateTime.Now - tt) > new TimeSpan(0, 0, 3)) {
                            break;
                        }
                        System.Threading.Thread.Sleep(0);
                    }
                }
                // Progress 100 is raised whether or not a worker was running, unless an exception
                // occurred earlier.
                ProgressUpdateEventArgs uea = new ProgressUpdateEventArgs(100);
                OnUpdateProgress(uea);
            }
            catch (Exception ex) {
                // Any exception is logged with trailing CR/LF trimmed and is not rethrown, so
                // callers cannot tell that Stop failed.
                log.Error("Exception: " + ex.Message.TrimEnd(new char[] { '\r', '\n' }));
            }
        }

        /// <summary>
        /// The base worker body is empty. The thread's actual loop is supplied by overriding this
        /// method.
        /// </summary>
        protected virtual void run()
        {
        }

        #endregion
    }

}
