/*
 * Base class for the tail engines of one tab. It holds the state that a reading worker and the UI
 * share, and it turns raw text into numbered lines that it reports through events. AddLogLine
 * splits each chunk into lines, stamps them as the tab's properties ask, keys each with a running
 * line count, and returns any unfinished tail for the next call. RunGuard walks the tab's active
 * guard events under MTailForm._mMutexGuard, either firing expired ones on the timer path or
 * reloading deadlines on the settings path. Stop ends the worker thread by clearing _mContinue,
 * setting threadStop and joining while it pumps UI messages.
 */
using System.Linq;

namespace TailExpert
{
    public class TailEngine
    {
        /// <summary>
        /// Static, so every engine subclass logs through the one logger named after TailEngine.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The owning tab. RunGuard, GetLines, AddLogLine and Stop reach the tab properties through
        /// it without a null check, so it must be set before they run; Loading is the only member
        /// that allows null.
        /// </summary>
        protected ExtendedTabPage _mParent = null;
        protected bool _mStopLoad = false;
        /// <summary>
        /// Created with initiallyOwned false, so the first WaitOne by any thread acquires it.
        /// </summary>
        public System.Threading.Mutex _mMutexTail = new System.Threading.Mutex(false);
        public System.Collections.Generic.List<long> _crIndices = new System.Collections.Generic.List<long>();
        /// <summary>
        /// Stop clears this before setting threadStop, so a worker loop can check it to learn that
        /// it should end.
        /// </summary>
        protected bool _mContinue = true;
        protected bool _mLoading = false;
        /// <summary>
        /// Starts at midnight today; AddLogLine overwrites it with the current time for each line
        /// it stamps.
        /// </summary>
        protected System.DateTime _mnow = System.DateTime.Today;
        /// <summary>
        /// Stop stops and disables this timer, but only while a worker is running.
        /// </summary>
        protected System.Windows.Forms.Timer _mStreamReceiveTimeOutTimer = new System.Windows.Forms.Timer();
        protected Preferences.GuardEvent mGuardEvent;
        protected string _mRemainer = string.Empty;
        protected string _mFilename = "";
        protected const int cNumSamples = 20;
        protected int _mLineCount;
        protected const int cAvgLineLengthCorrection = 10;
        /// <summary>
        /// The TimeSpan(long) constructor counts ticks, so this is Int32.MaxValue ticks, about
        /// 214.7 seconds, not Int32.MaxValue seconds.
        /// </summary>
        protected System.TimeSpan mMinTimeout = new System.TimeSpan(System.Int32.MaxValue);
        protected const int cTimeOutTimerPreload = 250;
        protected int _mTotalLines = 0;
        /// <summary>
        /// A named system semaphore, so every instance that opens "TailSemaphore" shares one count
        /// with a maximum of 1. If the semaphore already exists, its current count is used and the
        /// initial 0 is ignored.
        /// </summary>
        protected System.Threading.Semaphore _mTailSema = new System.Threading.Semaphore(0, 1, "TailSemaphore");
        /// <summary>
        /// Set from the global settings in UpdateTailSettings.
        /// </summary>
        public int _mNumScrollLines { get; set; }
        protected bool _Discard = false;
        public System.Text.Encoding _mEncoding { get; set; }
        public double _mLinesPerSecond { get; set; }
        public virtual int mTotalLines { get => _mTotalLines; }
        /// <summary>
        /// Not created in this class; Start, Stop and Running treat null as having no worker.
        /// </summary>
        protected System.Threading.Thread _mWorker = null;
        /// <summary>The guard timer of the file and logcat engines; Stop stops it.</summary>
        protected System.Windows.Forms.Timer _mReceiveTimeOutTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Engines begin paused. Pause(false) clears this flag and Stop sets it again.
        /// </summary>
        protected bool _Pauzed = true;
        /// <summary>
        /// Manual-reset, so once Stop sets it, it stays signaled for every waiter; nothing in this
        /// class resets it.
        /// </summary>
        protected System.Threading.ManualResetEvent threadStop = new System.Threading.ManualResetEvent(false);
        protected System.Threading.Mutex _mMutexStop = new System.Threading.Mutex(false);

        public ExtendedTabPage Parent { get { return _mParent; } }
        public class PrintStatusLineEventArgs : System.EventArgs
        {
            private ExtendedTabPage mParent;
            private string mMessage;
            private int mDuration;
            public PrintStatusLineEventArgs(ExtendedTabPage parent, string message, int duration)
            {
                this.mParent = parent;
                this.mMessage = message;
                this.mDuration = duration;
            }

            public ExtendedTabPage Parent { get { return this.mParent; } }
            public string Message { get { return this.mMessage; } }
            public int Duration { get { return this.mDuration; } }
        }

        /// <summary>
        /// RunGuard builds this when a timer guard expires, with a duration of 2000 and the guard's
        /// name in the message.
        /// </summary>
        public class PrintGuardLineEventArgs : System.EventArgs
        {
            private ExtendedTabPage mParent;
            private string mMessage;
            private int mDuration;
            public PrintGuardLineEventArgs(ExtendedTabPage parent, string message, int duration)
            {
                this.mParent = parent;
                this.mMessage = message;
                this.mDuration = duration;
            }

            public ExtendedTabPage Parent { get { return this.mParent; } }
            public string Message { get { return this.mMessage; } }
            public int Duration { get { return this.mDuration; } }
        }

        public event GetLoadFinishedEventHandler LoadFinished;

        public delegate void GetLoadFinishedEventHandler(ExtendedTabPage tab);

        public event GetTrayIconUpdateHandler TrayIconUpdate;

        public delegate void GetTrayIconUpdateHandler(TrayIconUpdateEventArgs trayIconUpdateEventArgs);

        public event GetPrintLineEventHandler PrintLine;

        public delegate void GetPrintLineEventHandler(PrintLineEventArgs printLineEventArgs);

        public event GetPrintStatusLineEventHandler PrintStatusLine;

        public delegate void GetPrintStatusLineEventHandler(PrintStatusLineEventArgs printStatusLineEventArgs);

        public event GetPrintGuardLineEventHandler PrintGuardLine;

        public delegate void GetPrintGuardLineEventHandler(PrintGuardLineEventArgs printGuardLineEventArgs);

        public event GetUpdateGuardMsgsEventHandler UpdateGuardMsgs;

        /// <summary>
        /// Receives the active guard events after RunGuard has processed them, or null when the
        /// guard is on but no event is active.
        /// </summary>
        public delegate void GetUpdateGuardMsgsEventHandler(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Preferences.GuardEvent>> guardEvents);

        public event GetUpdateProgressEventHandler UpdateProgress;

        public delegate void GetUpdateProgressEventHandler(ProgressUpdateEventArgs progressUpdateEventArgs);

        public event GetCloseTabEventHandler CloseTab;

        public delegate void GetCloseTabEventHandler(CloseTabEventArgs closeTabEventArgs);

        public bool Pauzed
        {
            get { return _Pauzed; }
        }

        public bool Discard
        {
            get { return _Discard; }
            set { _Discard = value; }
        }

        public event GetFireGuardEventHandler FireGuard;

        public delegate void GetFireGuardEventHandler(FireGuardEventArgs fireGuardEventArgs);

        public event GetRunLuaHandler RunLua;

        /// <summary>
        /// The buffer is passed by ref, so a handler may replace the list and the caller sees the
        /// new one.
        /// </summary>
        public delegate void GetRunLuaHandler(ScriptHandler scriptHandler, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> buffer);

        public event GetRunEvaluateHandler RunEvaluate;

        public delegate void GetRunEvaluateHandler(ScriptHandler scriptHandler, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> buffer);

        public event GetSetTabColorHandler SetTabColor;

        /// <summary>
        /// Returns a color; with several handlers attached, only the last handler's return value
        /// reaches OnSetTabColor.
        /// </summary>
        public delegate System.Drawing.Color GetSetTabColorHandler(ExtendedTabPage tab, System.Drawing.Color c);

        public event GetSetTotalLinesHandler SetTotalLines;

        public delegate void GetSetTotalLinesHandler(ExtendedTabPage tab, int lines);

        /// <summary>
        /// Copied from mMaxLineLength in UpdateTailSettings.
        /// </summary>
        protected int _mCharsPerLine
        {
            get;
            set;
        }

        /// <summary>
        /// False until a worker thread is assigned. After that it follows Thread.IsAlive, so it is
        /// also false before the worker starts and after it ends.
        /// </summary>
        public bool Running
        {
            get
            {
                if (_mWorker == null)
                {
                    return false;
                }
                else
                {
                    return _mWorker.IsAlive;
                }
            }
        }

        /// <summary>
        /// The setter copies the flag into the tab's log panel so both stay in step; with no
        /// parent, only the engine's copy changes.
        /// </summary>
        public bool Loading
        {
            get { return this._mLoading; }
            set
            {
                this._mLoading = value;

                if (this._mParent != null)
                {
                    this._mParent._mLogPanel._mLoading = value;
                }
            }
        }

        /// <summary>
        /// Only stores the tab and zeroes the rate; no worker, timer handler or source is set up
        /// here.
        /// </summary>
        public TailEngine(ExtendedTabPage parent)
        {
            log.Info(">>ENTER<< TailEngine()");
            _mParent = parent;
            _mLinesPerSecond = 0.0;
            log.Info(">>EXIT << TailEngine()");
        }

        /// <summary>
        /// One batch for PrintLine: each pair holds the key AddLogLine built and the line text,
        /// together with the file size, the line rate and a reverse flag passed through to the
        /// handler.
        /// </summary>
        public class PrintLineEventArgs : System.EventArgs
        {
            private ExtendedTabPage mTab;
            private TailEngine mTail;
            private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> mLogLines;
            private long mFsize;
            private double mLinesPerSecond;
            private bool mReverse;

            public PrintLineEventArgs(ExtendedTabPage tab, TailEngine tail, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> logLines, long fsize, double linesPerSecond, bool reverse = false)
            {
                this.mTab = tab;
                this.mTail = tail;
                this.mLogLines = logLines;
                this.mLinesPerSecond = linesPerSecond;
                this.mFsize = fsize;
                this.mReverse = reverse;
            }

            public ExtendedTabPage Tab { get { return this.mTab; } }
            public TailEngine Tail { get { return this.mTail; } }
            public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> LogLines { get { return this.mLogLines; } }
            public double LinesPerSecond { get { return this.mLinesPerSecond; } }
            public long Fsize { get { return this.mFsize; } }
            public bool Reverse { get { return this.mReverse; } }
        }

        public class TrayIconUpdateEventArgs : System.EventArgs
        {
            private ExtendedTabPage mParent;
            private bool mActive;

            public TrayIconUpdateEventArgs(ExtendedTabPage parent, bool active)
            {
                this.mParent = parent;
                this.mActive = active;
            }

            public ExtendedTabPage Parent { get { return this.mParent; } }
            public bool Active { get { return this.mActive; } }
        }

        public class ProgressUpdateEventArgs : System.EventArgs
        {
            private int mProgress;
            private ExtendedTabPage mTabPage;
            public ProgressUpdateEventArgs(ExtendedTabPage tab, int progress)
            {
                this.mTabPage = tab;
                this.mProgress = progress;
            }

            public int Progress { get { return this.mProgress; } }
            public ExtendedTabPage TabPage { get { return this.mTabPage; } }
        }

        public class CloseTabEventArgs : System.EventArgs
        {
            private ExtendedTabPage mParent;
            public CloseTabEventArgs(ExtendedTabPage parent)
            {
                this.mParent = parent;
            }

            public ExtendedTabPage Parent { get { return this.mParent; } }
        }

        public class FireGuardEventArgs : System.EventArgs
        {
            private ExtendedTabPage mParent;
            private Preferences.GuardEvent mEvent;
            public FireGuardEventArgs(ExtendedTabPage parent, Preferences.GuardEvent e)
            {
                this.mParent = parent;
                this.mEvent = e;
            }

            public ExtendedTabPage Parent { get { return this.mParent; } }
            public Preferences.GuardEvent Event { get { return this.mEvent; } }
        }


        /// <summary>
        /// Does nothing unless the tab's guard is active. receiveTimeout true is the timer path: it
        /// fires expired timer events and otherwise refreshes the time remaining. False is the
        /// settings path, which reloads the deadlines of auto-reset events. Every active event
        /// first gets mRefTime set to now.
        /// </summary>
        protected void RunGuard(bool receiveTimeout)
        {
            if (this._mParent._mLogPanel._mTabProperties.mGuard.mActive)
            {
                var now = System.DateTime.Now;
                // Where is lazy, so Count, the foreach and ToList each rerun the filter against
                // the dictionary as it is at that moment.
                System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, Preferences.GuardEvent>> lEvents = this._mParent._mLogPanel._mTabProperties.mGuard.mEvents.Where(k => k.Value.mActive == true);
                if (lEvents != null && lEvents.Count() > 0)
                {
                    foreach (System.Collections.Generic.KeyValuePair<string, Preferences.GuardEvent> e in lEvents)
                    {
                        e.Value.mRefTime = now;
                        // Fires only for timer events on the timeout path whose deadline lies more
                        // than 100 ticks (10 microseconds) in the past. Example: mTimeout 12:00:00
                        // and now 12:00:01 differ by 1 s, so the event fires. The deadline is not
                        // moved here, so later ticks fire again until mTimeout is set to a later
                        // time.
                        if (e.Value.mTimerEvent && receiveTimeout && (now - e.Value.mTimeout > new System.TimeSpan(100)))
                        {
                            FireGuardEventArgs fireGuardEventArgs = new FireGuardEventArgs(this._mParent, e.Value);
                            this.OnFireGuard(fireGuardEventArgs);

                            PrintGuardLineEventArgs printGuardLineEventArgs = new PrintGuardLineEventArgs(((ExtendedTabPage)this.Parent), "Guard: " + e.Value.mName + " time timed out !", 2000);
                            this.OnPrintGuardLine(printGuardLineEventArgs);
                        }
                        else
                        {
                            // The mutex is reentrant for its owner. When receiveTimeOutTimer_Tick,
                            // which already holds it, is the caller, this wait returns at once and
                            // the release below undoes only this level.
                            MTailForm._mMutexGuard.WaitOne();
                            if (receiveTimeout)
                            {
                                // Remaining time is the deadline minus now; for example, a
                                // deadline of 12:00:30 at 12:00:10 leaves 20 s. An event whose
                                // mGuid is not a key is copied and added under its mGuid.
                                if (this._mParent._mLogPanel._mTabProperties.mGuard.mEvents.ContainsKey(e.Value.mGuid))
                                {
                                    this._mParent._mLogPanel._mTabProperties.mGuard.mEvents[e.Value.mGuid].mTimeRemaining = e.Value.mTimeout - now;
                                }
                                else
                                {
                                    Preferences.GuardEvent gevent = new Preferences.GuardEvent(e.Value);
                                    this._mParent._mLogPanel._mTabProperties.mGuard.mEvents.Add(gevent.mGuid, gevent);
                                }
                            }
                            else
                            {
                                if (this._mParent._mLogPanel._mTabProperties.mGuard.mEvents.ContainsKey(e.Value.mGuid))
                                {
                                    // Auto-reset events get a fresh deadline of now plus
                                    // mTimeoutReload. Other events keep their deadline but still
                                    // show the full reload time as remaining.
                                    if (this._mParent._mLogPanel._mTabProperties.mGuard.mEvents[e.Value.mGuid].mAutoReset)
                                    {
                                        this._mParent._mLogPanel._mTabProperties.mGuard.mEvents[e.Value.mGuid].mTimeout = now + this._mParent._mLogPanel._mTabProperties.mGuard.mEvents[e.Value.mGuid].mTimeoutReload;
                                    }
                                    this._mParent._mLogPanel._mTabProperties.mGuard.mEvents[e.Value.mGuid].mTimeRemaining = this._mParent._mLogPanel._mTabProperties.mGuard.mEvents[e.Value.mGuid].mTimeoutReload;
                                }
                                else
                                {
                                    Preferences.GuardEvent gevent = new Preferences.GuardEvent(e.Value);
                                    this._mParent._mLogPanel._mTabProperties.mGuard.mEvents.Add(gevent.mGuid, gevent);
                                }
                            }
                            MTailForm._mMutexGuard.ReleaseMutex();
                        }
                    }
                    // Handlers get a list built from the active events, not the live dictionary.
                    this.UpdateGuardMsgs((lEvents.ToList<System.Collections.Generic.KeyValuePair<string, Preferences.GuardEvent>>()));
                }
                else
                {
                    this.UpdateGuardMsgs(null);
                }
            }
        }
        protected virtual void OnLoadFinished(ExtendedTabPage tab)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot null it; the other On methods follow the same pattern.
            TailEngine.GetLoadFinishedEventHandler getLoadFinishedEventHandler = this.LoadFinished;
            if (getLoadFinishedEventHandler != null)
            {
                getLoadFinishedEventHandler(tab);
            }
        }

        protected virtual void OnPrintStatusLine(PrintStatusLineEventArgs e)
        {
            PrintStatusLineEventArgs printStatusLineEventArgs = e;
            TailEngine.GetPrintStatusLineEventHandler printStatusLineEvent = this.PrintStatusLine;
            if (printStatusLineEvent != null)
            {
                printStatusLineEvent(printStatusLineEventArgs);
            }
        }

        protected virtual void OnPrintGuardLine(PrintGuardLineEventArgs e)
        {
            PrintGuardLineEventArgs printGuardLineEventArgs = e;
            TailEngine.GetPrintGuardLineEventHandler printGuardLineEvent = this.PrintGuardLine;
            if (printGuardLineEvent != null)
            {
                printGuardLineEvent(printGuardLineEventArgs);
            }
        }

        protected virtual void OnUpdateGuardMsgs(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Preferences.GuardEvent>> e)
        {
            TailEngine.GetUpdateGuardMsgsEventHandler getUpdateGuardMsgsEventHandler = this.UpdateGuardMsgs;
            if (getUpdateGuardMsgsEventHandler != null)
            {
                getUpdateGuardMsgsEventHandler(e);
            }
        }

        protected virtual void OnPrintLine(PrintLineEventArgs e)
        {
            PrintLineEventArgs printLineEventArgs = e;
            TailEngine.GetPrintLineEventHandler printLineEvent = this.PrintLine;
            if (printLineEvent != null)
            {
                printLineEvent(printLineEventArgs);
            }
        }

        /// <summary>
        /// Records the tab's line ending from the character before the last '\n' ('\r' gives RN,
        /// anything else gives N). It then adds only the pieces between the first and last '\n',
        /// split on that ending's separator with empty pieces dropped. Example: "a\nb\nc" gives
        /// fbreak 1 and lbreak 3, so the substring is "\nb" and only "b" is added. A single '\n'
        /// adds nothing, and text with no '\n' is added whole.
        /// </summary>
        public virtual void GetLines(string logLine, ref System.Collections.Generic.List<string> logLines)
        {
            int lbreak = logLine.LastIndexOf('\n');
            // Max keeps the index at 0 or above: with no '\n', or a '\n' at index 0, it looks at
            // the first character. The ending is recorded even when logLines is null.
            this._mParent._mLogPanel._mTabProperties.eLineEnd = logLine[System.Math.Max(1, lbreak) - 1] == '\r' ? Preferences.eLineEnding.RN : Preferences.eLineEnding.N;
            int fbreak = logLine.IndexOf('\n');
            if (logLines != null)
            {
                if (lbreak >= 0 && fbreak >= 0)
                {
                    logLines.AddRange(logLine.Substring(fbreak, lbreak - fbreak).Split(this._mParent._mLogPanel._mTabProperties.mLineEnd[(int)this._mParent._mLogPanel._mTabProperties.eLineEnd].ToArray(), System.StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    logLines.Add(logLine);
                }
            }
        }
       public class PrintLogEventArgs : System.EventArgs
        {
            private ExtendedTabPage mParent;
            private string mText;
            private System.Collections.Generic.List<string> mLogLines;
            public PrintLogEventArgs(ExtendedTabPage parent, string text, System.Collections.Generic.List<string> logLines)
            {
                this.mParent = parent;
                this.mText = text;
                this.mLogLines = logLines;
            }

            public ExtendedTabPage Parent { get { return this.mParent; } }
            public string Text { get { return this.mText; } }
            public System.Collections.Generic.List<string> LogLines { get { return this.mLogLines; } }
        }

        /// <summary>
        /// Settings are copied only when global settings exist. The guard then runs on the settings
        /// path, so each call restarts the countdown of auto-reset guard events.
        /// </summary>
        public virtual void UpdateTailSettings(Preferences preferences)
        {
            log.Info(">>ENTER<< UpdateTailSettings()");
            if (preferences.mGlobalSettings != null)
            {
                this._mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
                this._mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;
                RunGuard(false);
            }
            log.Info("<<EXIT >> UpdateTailSettings()");
        }

        protected virtual void OnUpdateProgress(ProgressUpdateEventArgs e)
        {
            TailEngine.GetUpdateProgressEventHandler getUpdateProgressEventHandler = this.UpdateProgress;
            if (getUpdateProgressEventHandler != null)
            {
                getUpdateProgressEventHandler(e);
            }
        }

        protected virtual void OnTrayIconUpdate(TrayIconUpdateEventArgs e)
        {
            TailEngine.GetTrayIconUpdateHandler getTrayIconUpdateHandler = this.TrayIconUpdate;
            if (getTrayIconUpdateHandler != null)
            {
                getTrayIconUpdateHandler(e);
            }
        }

        /// <summary>
        /// Virtual with an empty body; a subclass override supplies any reloading.
        /// </summary>
        public virtual void Reload()
        {

        }
        /// <summary>
        /// AddLogLine increments before it uses the count, so the next line it numbers gets
        /// lineCount + 1.
        /// </summary>
        public void ResetLineCount(int lineCount = 0)
        {
            _mLineCount = lineCount;
        }

        protected virtual void OnCloseTab(CloseTabEventArgs e)
        {
            TailEngine.GetCloseTabEventHandler getCloseTabEventHandler = this.CloseTab;
            if (getCloseTabEventHandler != null)
            {
                getCloseTabEventHandler(e);
            }
        }

        protected virtual void OnFireGuard(FireGuardEventArgs e)
        {
            TailEngine.GetFireGuardEventHandler getFireGuardEventHandler = this.FireGuard;
            if (getFireGuardEventHandler != null)
            {
                getFireGuardEventHandler(e);
            }
        }

        protected virtual void OnRunLua(ScriptHandler scriptHandler, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> buffer)
        {
            TailEngine.GetRunLuaHandler getRunLuaHandler = this.RunLua;
            if (getRunLuaHandler != null)
            {
                getRunLuaHandler(scriptHandler, ref buffer);
            }
        }

        protected virtual void OnRunEvaluate(ScriptHandler scriptHandler, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> buffer)
        {
            TailEngine.GetRunEvaluateHandler getRunEvaluateHandler = this.RunEvaluate;
            if (getRunEvaluateHandler != null)
            {
                getRunEvaluateHandler(scriptHandler, ref buffer);
            }
        }

        /// <summary>
        /// With no handler attached it returns White, so callers always get a color.
        /// </summary>
        protected virtual System.Drawing.Color OnSetTabColor(ExtendedTabPage tab, System.Drawing.Color c)
        {
            TailEngine.GetSetTabColorHandler getSetTabColorHandler = this.SetTabColor;
            if (getSetTabColorHandler != null)
            {
                return getSetTabColorHandler(tab, c);
            }
            return System.Drawing.Color.White;
        }

        protected virtual void OnSetTotaLines(ExtendedTabPage tab, int lines)
        {
            TailEngine.GetSetTotalLinesHandler getSetTotalLinesHandler = this.SetTotalLines;
            if (getSetTotalLinesHandler != null)
            {
                getSetTotalLinesHandler(tab, lines);
            }
        }

        /// <summary>
        /// Returns the text after the last '\n' when the chunk does not end with one, so the caller
        /// can prepend it to the next chunk. Everything before it is split on all of the tab's
        /// line-end separators; empty pieces are dropped and do not advance _mLineCount. Example:
        /// "x\ny\npar" with "\n" among the separators returns "par" and adds "x" and "y" as lines
        /// n+1 and n+2.
        /// </summary>
        protected string AddLogLine(ExtendedTabPage tab, string logLine, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> logLines, bool reverse = false)
        {
            string res = string.Empty;
            int afterBreak = logLine.LastIndexOf('\n');
            if (afterBreak >= 0 && afterBreak < (logLine.Length - 1))
            { // partial (unfinished) line --> must be remembered for next time around
                res = logLine.Substring(afterBreak + 1);
            }
            else
            {
                res = string.Empty; // line finished
                // With no '\n' at all, or a trailing one, the whole chunk counts as finished
                // lines.
                afterBreak = logLine.Length;
            }

            var lines = logLine.Substring(0, afterBreak).Split(this._mParent._mLogPanel._mTabProperties.mLineEnd.ToArray(), System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                _mLineCount++;

                // The stamp is short date, delimiter, HH:mm:ss.fff, delimiter, then the text. The
                // delimiter defaults to a space when the tab's insert delimiter is empty.
                if (this._mParent._mLogPanel._mTabProperties.mAddDateTime)
                {
                    string lDelimiter = " ";
                    if (!string.IsNullOrEmpty(this._mParent._mLogPanel._mTabProperties.mLogFormat.mInsertDelimiter))
                    {
                        lDelimiter = this._mParent._mLogPanel._mTabProperties.mLogFormat.mInsertDelimiter;
                    }
                    _mnow = System.DateTime.Now;
                    lines[i] = _mnow.ToShortDateString() + lDelimiter + _mnow.Hour.ToString("D2") + ":" + _mnow.Minute.ToString("D2") + ":" + _mnow.Second.ToString("D2") + "." + _mnow.Millisecond.ToString("D3") + lDelimiter + lines[i];
                }
                // Applied after the date stamp, so the identifier comes first: identifier, date,
                // time, text.
                if (this._mParent._mLogPanel._mTabProperties.mAddIdentifier)
                {
                    string lDelimiter = " ";
                    if (!string.IsNullOrEmpty(this._mParent._mLogPanel._mTabProperties.mLogFormat.mInsertDelimiter))
                    {
                        lDelimiter = this._mParent._mLogPanel._mTabProperties.mLogFormat.mInsertDelimiter;
                    }
                    lines[i] = this._mParent._mLogPanel._mTabProperties.mIdentifier + lDelimiter + lines[i];
                }

                // On merge tabs the key adds a letter for this engine's place in the tab's engine
                // list, with 97 being 'a'. The 12th line of the second engine gets key "12b",
                // which keeps lines from several engines apart.
                System.Collections.Generic.KeyValuePair<string, string> logLinePair = new System.Collections.Generic.KeyValuePair<string, string>(tab._mLogPanel._mTailType == TailType.MERGE_TAIL ? _mLineCount.ToString() + ((char)(tab._mLogPanel._mTail.IndexOf(this) + 97)).ToString() : _mLineCount.ToString(), lines[i]);
                // Reverse inserts each line at the front of logLines, so the batch ends up in the
                // opposite order to the text.
                if (reverse)
                {
                    logLines.Insert(0, logLinePair);
                }
                else
                {
                    logLines.Add(logLinePair);
                }
            }
            return res;
        }

        protected virtual void receiveTimeOutTimer_Tick(object sender, System.EventArgs e)
        {
            // The tick runs on the UI thread, which may be inside a batch a worker handed on while
            // holding the guard mutex; waiting for it there would deadlock, so such a tick is skipped.
            if (!MTailForm._mMutexGuard.WaitOne(0))
            {
                return;
            }
            // RunGuard(true) is the timeout path. Releasing in finally keeps an exception in a
            // guard handler from leaving the mutex held by the UI thread.
            try
            {
                RunGuard(true);
            }
            finally
            {
                MTailForm._mMutexGuard.ReleaseMutex();
            }
        }

        /// <summary>
        /// The base version only restarts line numbering and reports success; filename,
        /// loadAtStartup and preferences are not used here.
        /// </summary>
        public virtual bool Open(string filename, int loadAtStartup, ref Preferences preferences)
        {
            _mLineCount = 0;
            return true;
        }

        /// <summary>
        /// Does nothing when no worker is assigned. Thread.Start on a thread that has already been
        /// started throws ThreadStateException.
        /// </summary>
        public virtual void Start()
        {
            if (this._mWorker == null)
            {
                return;
            }
            this._mWorker.Start();
        }

        /// <summary>
        /// Unpausing clears Discard; pausing leaves Discard as it was.
        /// </summary>
        public virtual void Pause(bool pause)
        {
            this._Pauzed = pause;
            if (!this._Pauzed)
            {
                this._Discard = false;
            }
        }

        /// <summary>
        /// Only sets _mStopLoad; it takes effect only if a loading loop polls the flag.
        /// </summary>
        public virtual void StopLoad()
        {
            this._mStopLoad = true;
        }

        public virtual void ContinueLoad()
        {
            this._mStopLoad = false;
        }

        /// <summary>
        /// The guard timer is stopped even when no worker runs. The stop sequence (stream timer
        /// off, _mContinue false, threadStop set, join) runs only for a live worker. Progress is
        /// then set to 100 and reported in both cases, and any exception is logged rather than
        /// rethrown.
        /// </summary>
        public virtual void Stop()
        {
            _mReceiveTimeOutTimer.Stop();
            try
            {
                if (this.Running)
                {
                    _mStreamReceiveTimeOutTimer.Stop();
                    _mStreamReceiveTimeOutTimer.Enabled = false;

                    this._mContinue = false;
                    this.threadStop.Set();
                    try
                    {
                        // Join returns false every second while the worker is alive, so this loop
                        // waits, pumping messages, until the worker exits.
                        while (!this._mWorker.Join(1000))
                        {
                            // Lets a worker that waits on an Invoke to this thread finish it.
                            System.Windows.Forms.Application.DoEvents();
                        }

                        this._mWorker.Abort();
                    }
                    catch (System.Threading.ThreadStateException ex)
                    {
                        log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                        if (this._mWorker != null)
                        {
                            this._mWorker.Resume();
                        }
                    }

                    this._Pauzed = true;
                    // After the join, this waits at most 3 seconds for Running to become false,
                    // yielding with Sleep(0) between checks.
                    System.DateTime tjoin = System.DateTime.Now;
                    while (Running)
                    {
                        if (System.DateTime.Now - tjoin > new System.TimeSpan(0, 0, 3))
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(0);
                    }
                }
                // Parent is used without a null check; if it is null, the exception lands in the
                // catch below and is only logged.
                Parent._mLogPanel._mProgress = 100;
                var ev = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
                OnUpdateProgress(ev);
            }
            catch (System.Exception ex)
            {
                // Trailing CR and LF are trimmed from the message before it is logged.
                log.Error("Exception: " + ex.Message.TrimEnd(new char[] { '\r', '\n' }));
            }
        }


        /// <summary>
        /// Virtual with an empty body for subclasses to fill.
        /// </summary>
        protected virtual void run()
        {
        }

    }
}
