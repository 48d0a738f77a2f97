/*
 * Tails a log file on a background thread and hands its lines, in batches, to the owning tab
 * through the base class's notification methods, while polling an Android device so that logcat
 * can be restarted on it after a disconnect. Open copies settings from preferences and prepares
 * the worker thread, and run then does the work. run indexes line offsets, loads the file's tail
 * with OpenFileAndReadToEnd, then polls for growth with OpenFileAndRead, carrying the byte
 * position in _mPosition and any partial line in a remainder string between calls. Shrinking,
 * Reload, deletion or watcher errors set _mReloadFile, which makes run start a fresh pass that
 * reads the tail again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using AndroidLib;
using System.Linq;

namespace TailExpert
{
    /// <summary>
    /// The AdbTail handles all Android data
    /// </summary>
    /// <interfaces>
    /// TailFile
    /// </interfaces>
    /// <requirements>
    /// AV_COV_8_5_6_7
    /// AV_COV_11_3
    /// </requirements>
    public class AdbTail : TailEngine
    {
        #region Constants
        /// <summary>
        /// Buffer size used for every FileStream that reads or indexes the whole file.
        /// </summary>
        private const int cStreamBufferSize = 65536;
        /// <summary>
        /// Number of bytes CalcAvgCharsPerLine reads at each sample point; it is also that stream's
        /// buffer size.
        /// </summary>
        protected const int cSampleBufferSize = 16384;
        #endregion

        #region Member Variables
        /// <summary>
        /// When false, the configured maximum line length is used as the estimate instead of
        /// sampling the file.
        /// </summary>
        private bool _mCalcAvgLineLength = true;
        /// <summary>
        /// Set by Reload, the deletion and error handlers, or by run when the file shrinks; it ends
        /// run's inner polling loop so the next pass reloads the file.
        /// </summary>
        private bool _mReloadFile;
        /// <summary>
        /// Set after repeated failed connection checks; while set, the next successful check
        /// restarts logcat on the device.
        /// </summary>
        private bool _mDeviceDisconnected;
        /// <summary>
        /// Failed connection checks since the last reset; it is reset only at the disconnect
        /// threshold or on reconnect, not by a successful check.
        /// </summary>
        private int _mDisconnectCount;

        /// <summary>
        /// Byte offset up to which the file has been read; each read starts here.
        /// </summary>
        private long _mPosition;
        /// <summary>
        /// Background colour the parent tab had when this tail was created.
        /// </summary>
        private Color prevTabColor;
        /// <summary>
        /// Signalled by OnChanged; because it is static, all instances of this class share the one
        /// event.
        /// </summary>
        private static AutoResetEvent _mFileEvent = new AutoResetEvent(false);
        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Constructor
        /// Initialises all member variables
        /// </summary>
        public AdbTail(ExtendedTabPage parent) :
            base(parent)
        {
            // Records the parent's colour and starts with no device, so run skips the connection
            // checks until _mDevice is assigned.
            log.Info("<<ENTER>> AdbTail()");

            prevTabColor = parent.BackColor;
            _mDevice = null;

            log.Info("<<EXIT >> AdbTail()");
        }
        #endregion

        /// <summary>
        /// Device whose connection run polls; when null, no connection checks or logcat restarts
        /// happen.
        /// </summary>
        public AndroidDevice _mDevice { get; set; }
        /// <summary>
        /// Space-separated logcat arguments; empty entries are dropped before they are passed to
        /// logcat on reconnect.
        /// </summary>
        public string _mLogcatArgs { get; set; }

        /// <summary>
        /// Interval used by every sleep and stop wait in the read loops.
        /// </summary>
        private int _mFileSampleTime { get; set; }
        /// <summary>
        /// A pending batch is handed to the view once it holds more lines than this.
        /// </summary>
        private int _mFileLinesThreshold { get; set; }
        /// <summary>
        /// A pending batch is also handed over once the last hand-over is older than this many
        /// milliseconds.
        /// </summary>
        private int _mFileTimeThreshold { get; set; }
        /// <summary>
        /// Number of bytes requested per read; each read allocates a buffer of this size.
        /// </summary>
        private int _mChunkSize { get; set; }
        #region Event Handlers
        /// <summary>
        /// Each of these overrides forwards unchanged to the base implementation.
        /// </summary>
        protected override void OnLoadFinished(ExtendedTabPage tab)
        {
            base.OnLoadFinished(tab);
        }
        protected override void OnPrintStatusLine(PrintStatusLineEventArgs printStatusLineEventArgs)
        {
            base.OnPrintStatusLine(printStatusLineEventArgs);
        }
        protected override void OnTrayIconUpdate(TrayIconUpdateEventArgs trayIconUpdateEventArgs)
        {
            base.OnTrayIconUpdate(trayIconUpdateEventArgs);
        }
        protected override void OnUpdateProgress(ProgressUpdateEventArgs progressUpdateEventArgs)
        {
            base.OnUpdateProgress(progressUpdateEventArgs);
        }
        protected override void OnPrintLine(PrintLineEventArgs printLineEventArgs)
        {
            base.OnPrintLine(printLineEventArgs);
        }
        protected override void OnCloseTab(CloseTabEventArgs closeTabEventArgs)
        {
            base.OnCloseTab(closeTabEventArgs);
        }
        protected override void OnFireGuard(FireGuardEventArgs fireGuardEventArgs)
        {
            base.OnFireGuard(fireGuardEventArgs);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Open a log file with the supplied filename
        /// </summary>
        /// <param name="filename">the name of the file to open</param>
        /// <param name="loadAtStartup">number of lines to load at statup</param>
        /// <param name="preferences">the preferences</param>
        /// <returns></returns>
        public override bool Open(string filename, int loadAtStartup, ref Preferences preferences)
        {
            // Resets the read state, copies tail settings from the global preferences and starts
            // the receive timeout timer. It builds the worker thread only if the file exists and
            // does not start it here. A missing file shows an error box, stops the timer, asks for
            // the tab to be closed and returns false.
            log.Info("<<ENTER>> Open()");

            bool retVal = false;

            Loading = true;
            _mFilename = filename;
            // The tail starts paused, so run reads the initial tail but does not follow growth
            // until the pause is lifted.
            _Pauzed = true;
            _mReloadFile = false;
            _mNumScrollLines = loadAtStartup;
            _mChunkSize = (1024 * 1024);
            _mRemainer = string.Empty;
            _mLineCount = 0;
            _mTotalLines = 0;
            // These values override the defaults set just above.
            _mCalcAvgLineLength = preferences.mGlobalSettings.mCalcAvgLineLength;
            _mChunkSize = preferences.mGlobalSettings.mChunkSize;
            _mFileLinesThreshold = preferences.mGlobalSettings.mFileLineThreshold;
            _mFileTimeThreshold = preferences.mGlobalSettings.mFileTimeThreshold;
            _mFileSampleTime = preferences.mGlobalSettings.mFileSampleTime;
            _mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
            _mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;
            //Tell the system to fire the things we want it to fire - e.g. bookmark, filter, fatalur etc
            RunGuard(false);

            // The timer and its Tick handler are set up before the existence check, so the failure
            // branch must stop and disable the timer again.
            _mReceiveTimeOutTimer.Interval = cTimeOutTimerPreload;
            _mReceiveTimeOutTimer.Enabled = true;
            _mReceiveTimeOutTimer.Tick += new EventHandler(receiveTimeOutTimer_Tick);
            _mReceiveTimeOutTimer.Start();

            if (File.Exists(_mFilename))
            {
                _mWorker = new Thread(new ThreadStart(run));
                _mWorker.IsBackground = true;
                // Created as a background thread so it does not keep the process alive on exit.
                _mWorker.Priority = ThreadPriority.AboveNormal;
                retVal = true;
            }
            else
            {
                MessageBox.Show("File " + filename + " no longer exists", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _mReceiveTimeOutTimer.Stop();
                _mReceiveTimeOutTimer.Enabled = false;
                CloseTabEventArgs closeTabEventArgs = new CloseTabEventArgs(_mParent);
                OnCloseTab(closeTabEventArgs);
            }
            log.Info("<<EXIT >> Open()");
            // Loading is cleared on both paths before returning.
            Loading = false;
            return retVal;
        }

        /// <summary>
        /// Update the tails settings
        /// </summary>
        /// <param name="preferences"></param>
        public override void UpdateTailSettings(Preferences preferences)
        {
            // Copies the same settings Open reads, but only when global settings exist; a null
            // settings object leaves the current values unchanged. The read position is not
            // touched, so new values apply from the next read on.
            log.Info(">>ENTER<< UpdateTailSettings()");
            if (preferences.mGlobalSettings != null)
            {
                _mCalcAvgLineLength = preferences.mGlobalSettings.mCalcAvgLineLength;
                _mChunkSize = preferences.mGlobalSettings.mChunkSize;
                _mFileLinesThreshold = preferences.mGlobalSettings.mFileLineThreshold;
                _mFileTimeThreshold = preferences.mGlobalSettings.mFileTimeThreshold;
                _mFileSampleTime = preferences.mGlobalSettings.mFileSampleTime;
                _mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
                _mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;
                //Tell the system to fire the things we want it to fire - e.g. bookmark, filter, fatalur etc
                RunGuard(false);
            }
            log.Info("<<EXIT >> UpdateTailSettings()");
        }

        /// <summary>
        /// Reload file
        /// </summary>
        public override void Reload()
        {
            // Only raises the flag; run notices it in its polling loop and reads the file again
            // from the tail.
            _mReloadFile = true;
        }
        #endregion

        #region Event Handlers
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // Wakes any thread waiting on the shared file event; an ApplicationException from
                // Set is logged and not rethrown.
                _mFileEvent.Set();
            }
            catch (System.ApplicationException exception)
            {
                log.Error("Exception: " + exception.Message + "," + exception.StackTrace);
            }
        }

        private void OnDeleted(object source, FileSystemEventArgs e)
        {
            // Deletion only raises the reload flag; run then reports the missing file and waits
            // until it exists again.
            _mReloadFile = true;
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
        }

        private void OnError(object source, ErrorEventArgs e)
        {
            // A watcher error is treated like a deletion and forces a full reload.
            _mReloadFile= true;
        }
        #endregion

        /// <summary>
        /// Estimates the average line length by sampling the file at evenly spaced offsets and
        /// splitting each sample into lines. The step is the length divided by cNumSamples, never
        /// below 1, so a file shorter than cNumSamples bytes is sampled at every byte offset. The
        /// summed sample line lengths are added to the configured length and divided by the line
        /// count. For example, a configured 200 with 10 lines totalling 800 characters gives (200 +
        /// 800) / 10 = 100, before cAvgLineLengthCorrection is added and the mMaxLineLength cap
        /// applies.
        /// </summary>
        private int CalcAvgCharsPerLine(string filename)
        {
            int charsPerLine = _mCharsPerLine;
            // With sampling off, the configured value is returned without opening the file.
            if (!_mCalcAvgLineLength)
                return _mCharsPerLine;

            // Opened with FileShare.ReadWrite so the file can keep being written while it is
            // sampled.
            FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, cSampleBufferSize,false);
            if (fileStream != null)
            {
                List<string> lines = new List<string>();
                for (long i = 0; i < fileStream.Length; i += Math.Max(1, fileStream.Length / cNumSamples))
                {
                    fileStream.Seek(i, SeekOrigin.Begin);
                    //read 16k from each position in the file
                    byte[] sampleBytes = new byte[cSampleBufferSize];
                    // Near the end of the file fewer bytes than the buffer may be read, and the
                    // rest of the buffer stays zero.
                    fileStream.Read(sampleBytes, 0, cSampleBufferSize);
                    //convert this to a string
                    string sample = Encoding.UTF8.GetString(Encoding.Convert(_mEncoding, Encoding.UTF8, sampleBytes));
                    GetLines(sample, ref lines);
                }

                charsPerLine += lines.Select(s => s.Length).Sum();
                // With no lines found, a fixed fallback of 120 replaces the estimate.
                if (lines.Count == 0)
                    charsPerLine = 120;
                else
                    charsPerLine = charsPerLine / lines.Count;
            }
            // The correction is added after averaging, and the result never exceeds the global
            // maximum line length.
            return Math.Min(Preferences.Instance.mGlobalSettings.mMaxLineLength, charsPerLine + cAvgLineLengthCorrection);
        }

        /// <summary>
        /// Open a file and read the end lines (as defined in 'mNumScrollLines')
        /// </summary>
        /// <param name="filename">the name of the file to open</param>
        /// <param name="remainer">the remainer of the last opening that was not completed - this portion should be processed with the start of the next chunk to read...</param>
        /// <returns>the current file position</returns>
        /// <requirements>
        /// AV_COV_11_3
        /// </requirements>
        private long OpenFileAndReadToEnd(string filename, ref string remainer)
        {
            // Loads the initial view: it seeks back from the end by an estimated byte count for
            // the configured number of lines, then reads chunk by chunk to the end while reporting
            // progress. Each chunk's lines are printed at once, and the trailing partial line is
            // carried into the next chunk through remainer. It returns the byte position reached,
            // which run uses as the start for OpenFileAndRead.
            long position = 0;       // cur pointer position 
            Loading = true;

            Parent._mLogPanel._mProgress = 0;
            ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
            OnUpdateProgress(progressUpdateEventArgs);

            // create storage for the last n lines of the file
            List<KeyValuePair<string, string>> logLines = new List<KeyValuePair<string, string>>();
            // The encoding is detected from the byte-order mark here and is reused by every later
            // read and by the sampling and indexing code.
            _mEncoding = GetFileEncoding(filename);
            PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, string.Empty, 0);
            OnPrintStatusLine(printStatusLineEventArgs);

            FileStream fileStream = null;
            // Opened with FileShare.ReadWrite so the writer can keep appending while the file is
            // read.
            while ((fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, cStreamBufferSize, false)) == null)
                /* this is deliberately empty */
                Thread.Sleep(_mFileSampleTime);

            // A zero line count loads nothing and jumps straight to the end, so only new data is
            // shown.
            if (_mNumScrollLines != 0)
            {
                if (fileStream.CanSeek)
                {
                    if (_mNumScrollLines > 0)
                    {
                        //assume a line length of _mCharsPerLine chars per line
                        int numLines = _mNumScrollLines > 0 ? _mNumScrollLines : _mNumScrollLines;
                        // Example: 1000 lines at 100 characters needs 100,000 bytes, so a
                        // 1,000,000-byte file is entered 101,000 bytes ((1000 + 10) * 100) before
                        // its end. A file shorter than the estimate is read from the start.
                        int charsPerLine = _mCalcAvgLineLength ? CalcAvgCharsPerLine(filename) : _mCharsPerLine;
                        if ((numLines * (charsPerLine)) <= fileStream.Length)
                        {
                            // The extra ten lines of margin absorb lines that are longer than the
                            // estimate.
                            fileStream.Seek(-Math.Min((numLines + 10) * charsPerLine, fileStream.Length), SeekOrigin.End);
                        }
                        else
                        {
                            fileStream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    else
                    {
                        // For a negative line count the back-off is the whole file's line estimate
                        // plus ten lines, capped to the file length. With 50,000 bytes and 100
                        // characters per line that is 510 * 100 = 51,000, capped to 50,000, so
                        // reading starts at the beginning of the file.
                        int charsPerLine = _mCalcAvgLineLength ? CalcAvgCharsPerLine(filename) : _mCharsPerLine;
                        long startPosition = Math.Min(((_mNumScrollLines > 0 ? _mNumScrollLines : (int)(Math.Min(fileStream.Length, int.MaxValue) / charsPerLine)) + 10) * charsPerLine, fileStream.Length);
                        if(startPosition > fileStream.Length)
                        {
                            fileStream.Seek(0, SeekOrigin.Begin);
                        }
                        else
                        {
                            fileStream.Seek(-startPosition, SeekOrigin.End);
                        }
                    }
                }

                // The length is captured once, so data appended during this load is left for the
                // polling reads in run.
                long length = fileStream.Length;
                while (_mContinue && position < length)
                {
                    // The indicator update is posted to the tab's UI thread because this code runs
                    // on the worker thread.
                    _mParent.BeginInvoke(new MethodInvoker(
                                delegate ()
                                {
                                    _mParent.UpdateTabReceivingIndicator(true);
                                }));

                    TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(_mParent, true);
                    OnTrayIconUpdate(trayIconUpdateEventArgs);
                    // The first pass has no position yet and reports 1 percent; later passes
                    // report the stream position as a percentage of the length.
                    if (length > 0 && position > 0)
                    {
                        Parent._mLogPanel._mProgress = (int)(100.0 * ((double)fileStream.Position / (double)fileStream.Length));
                        progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
                        OnUpdateProgress(progressUpdateEventArgs);
                    }
                    else
                    {
                        Parent._mLogPanel._mProgress = 1;
                        progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
                        OnUpdateProgress(progressUpdateEventArgs);
                    }
                    // read the next chunk
                    byte[] buffer = new byte[_mChunkSize];
                    int bytesRead = fileStream.Read(buffer, 0, _mChunkSize);
                    if (bytesRead <= 0)
                        break;
                    // The whole buffer is converted even when fewer bytes were read, and trimming
                    // NUL characters from both ends removes the zero padding this leaves. The
                    // previous remainder is prepended so that a line split across chunks is joined
                    // again.
                    string content = remainer + Encoding.UTF8.GetString(Encoding.Convert(_mEncoding, Encoding.UTF8, buffer)).TrimStart(new char[] { '\0' }).TrimEnd(new char[] { '\0' });
                    if (content.Length > 0)
                    {
                        // AddLogLine fills logLines with the complete lines and returns the text
                        // after the last line end.
                        remainer = AddLogLine(_mParent, content, ref logLines, false);
                    }
                    PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, logLines, length, _mLinesPerSecond, false);
                    OnPrintLine(printLineEventArgs);
                    // The list is cleared after each print so each chunk's lines are handed over
                    // only once.
                    logLines.Clear();

                    position = fileStream.Position;
                    
                }

                // slurp up any remainder if we have a file length (otherwise we might get the same thing returned later if the file is not growing fast enough)
                if (!String.IsNullOrEmpty(remainer))
                {
                    _mTotalLines += logLines.Count;
                    // The leftover partial line is printed as one more line and numbered by
                    // incrementing _mLineCount.
                    PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>((++_mLineCount).ToString(), remainer) }, length, _mLinesPerSecond, false);
                    OnPrintLine(printLineEventArgs);
                }
            }
            else
            {
                // Seeking to the end makes the returned position skip everything already in the
                // file.
                fileStream.Seek(0, SeekOrigin.End);
                position = fileStream.Position;
            }

            // Progress is forced to 100 and the load-finished notification is raised on every path
            // before the position is returned.
            Parent._mLogPanel._mProgress = 100;
            progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
            OnUpdateProgress(progressUpdateEventArgs);
            fileStream.Close();
            Loading = false;
            OnLoadFinished(_mParent);
            return position;
        }

        /// <summary>
        /// Open a file and read from the supplied position to the end of the file
        /// </summary>
        /// <param name="filename">the name of the file to open</param>
        /// <param name="position">the start position to read from</param>
        /// <param name="remainer">the remainer of the last opening that was not completed - this portion should be processed with the start of the next chunk to read...</param>
        /// <returns>the current file position</returns>
        private long OpenFileAndRead(string filename, long position, ref List<KeyValuePair<string, string>> logLines, ref string remainer)
        {
            // Reads from the given byte position to the current end of the file and appends the
            // complete lines to the caller's logLines list without printing them. The trailing
            // partial line is returned through remainer for the next call. The caller decides when
            // to hand the lines over, so the list keeps growing across calls until it is cleared.
            // It returns the new position, or the given position unchanged if nothing is read.
            long ret = position;       // cur pointer position 
            Loading = true;
            _mParent.BeginInvoke(new MethodInvoker(
                            delegate ()
                            {
                                _mParent.UpdateTabReceivingIndicator(true);
                            }));

            TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(_mParent, true);
            OnTrayIconUpdate(trayIconUpdateEventArgs);

            PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, string.Empty, 0);
            OnPrintStatusLine(printStatusLineEventArgs);

            FileStream fileStream = null;
            while ((fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, cStreamBufferSize, false)) == null)
                /* this is deliberately empty */
                Thread.Sleep(_mFileSampleTime);

            if (fileStream.CanSeek)
            {
                // The read resumes exactly where the previous call stopped.
                fileStream.Seek(position, SeekOrigin.Begin);
            }
            if(fileStream.Position < 0)
            {
                Loading = false;
                OnLoadFinished(_mParent);
                return ret;
            }

            // The length is captured once, so bytes written during this call are picked up by the
            // next poll.
            long length = fileStream.Length;
            while (_mContinue && ret < length)
            {
                byte[] buffer = new byte[_mChunkSize];
                int bytesRead = fileStream.Read(buffer, 0, _mChunkSize);
                if (bytesRead <= 0)
                    break;
                // The same NUL-trimming and remainder-joining as the initial load, so both paths
                // split lines the same way.
                string content = remainer + Encoding.UTF8.GetString(Encoding.Convert(_mEncoding, Encoding.UTF8, buffer)).TrimStart(new char[] { '\0' }).TrimEnd(new char[] { '\0' });
                if (content.Length > 0)
                {
                    remainer = AddLogLine(_mParent, content, ref logLines, false);
                }

                ret = fileStream.Position;
            }
            fileStream.Close();
            Loading = false;
            OnLoadFinished(_mParent);
            return ret;
        }

        /// <summary>
        /// do the file reading!?
        /// </summary>
        protected override void run()
        {
            // Worker loop. An outer loop repeats while _mContinue is set; each pass loads the tail
            // and then polls in an inner loop until the file disappears or a reload is requested.
            // Exceptions are handled per pass: memory, abort and IO errors are logged and the loop
            // retries after a sleep, while any other exception stops the loop and asks for the tab
            // to be closed.
            _mDisconnectCount = 0;
            DateTime last_fireGuard_time = DateTime.Now;
            // A missing log format is only logged, and reading goes on.
            if (Preferences.Instance.mGlobalSettings.mLogFormatProperties.Count == 0)
            {
                log.Error("**** mLogFormatProperties.Count == 0  => logFormat has been trunkated");
            }
            if (File.Exists(_mFilename))
            {
                // The line-offset index is built once before the loop, and its count is reported
                // as the tab's total line count.
                _crIndices = IndexFile(_mFilename);
                OnSetTotaLines(_mParent, _crIndices.Count);
            }
            do
            {
                try
                {
                    if (File.Exists(_mFilename))
                    {
                        FileInfo fileInfo = new FileInfo(_mFilename);

                        // An empty file is not loaded; the pass only sleeps, so it is retried on
                        // the next pass.
                        if (fileInfo.Length > 0)
                        {
                            List<KeyValuePair<string, string>> logLines = new List<KeyValuePair<string, string>>();
                            string remainer = string.Empty;
                            // The flag is cleared before loading so that a reload requested during
                            // the load still ends the coming inner loop.
                            _mReloadFile = false;
                            _mPosition = OpenFileAndReadToEnd(_mFilename, ref remainer);

                            double time_taken = 0;
                            double lines_taken = 0;

                            while (File.Exists(_mFilename) && !_mReloadFile)
                            {
                                if (!_Pauzed)
                                {
                                    FileInfo fi = new FileInfo(_mFilename);
                                    fi.Refresh();

                                    // fileInfo holds the length from the start of this pass, so a
                                    // file that is now shorter is taken as truncated or replaced
                                    // and forces a reload.
                                    if (fileInfo.Length > fi.Length)
                                    {
                                        _mReloadFile = true;
                                    }
                                    else
                                    {
                                        if (fi.Length > _mPosition)
                                        {
                                            // The guard runs before each read of new data.
                                            RunGuard(false);
                                            _mPosition = OpenFileAndRead(_mFilename, _mPosition, ref logLines, ref remainer);
                                        }
                                        // _mnow is the time the last batch was handed on.
                                        TimeSpan ts = DateTime.Now - _mnow;

                                        // Read lines are handed to the view once there are more
                                        // than the line threshold or the last batch is older than
                                        // the time threshold.
                                        if (!_Pauzed && logLines.Count() > 0)
                                        {
                                            // Example: with a threshold of 100 lines and 500 ms,
                                            // 150 pending lines are sent at once, while 20 lines
                                            // wait until 500 ms have passed since the last
                                            // hand-over.
                                            if (logLines.Count > _mFileLinesThreshold || ts.TotalMilliseconds > _mFileTimeThreshold)
                                            {
                                                _mnow = DateTime.Now;
                                                time_taken += ts.TotalMilliseconds;
                                                lines_taken += (double)logLines.Count;
                                                _mTotalLines += logLines.Count;
                                                // Lines per second is recomputed only once more
                                                // than a second of samples has accumulated, which
                                                // smooths out single short batches. For example
                                                // 300 lines over 1,500 ms gives 200 lines per
                                                // second.
                                                if (time_taken > 1000)
                                                {
                                                    _mLinesPerSecond = ((lines_taken / time_taken) * 1000);
                                                    time_taken = 0;
                                                    lines_taken = 0;
                                                }

                                                // The length passed on is the one recorded at the
                                                // start of the pass, not the current length.
                                                PrintLineEventArgs printLineArgs = new PrintLineEventArgs(_mParent, this, logLines, fileInfo.Length, _mLinesPerSecond, false);
                                                OnPrintLine(printLineArgs);
                                                logLines.Clear();
                                            }
                                        }

                                        // Waiting on threadStop instead of sleeping lets a stop
                                        // request end the thread at once; the finally block below
                                        // still sleeps once more on the way out.
                                        if (threadStop.WaitOne(_mFileSampleTime))
                                            return;
                                    }
                                }
                                else
                                {
                                    //else if we're not checking the file content because we're paused, then do the other two checks only every second (not in real-time which is a bit daft...)
                                    if (threadStop.WaitOne(_mFileSampleTime))
                                        return;
                                }
                                TimeSpan timeSpan_fireWhistles_operation = DateTime.Now - last_fireGuard_time;
                                // The device check is throttled so it runs only when more than 100
                                // ms have passed since the last check.
                                if (timeSpan_fireWhistles_operation.TotalMilliseconds > 100)
                                {
                                    last_fireGuard_time = DateTime.Now;
                                        
                                    //poll whether the ADB device is connected OK if
                                    //we have not yet connected, then there is no device (or we aren't fussussed about IF there is a device...)
                                    //in this case if not connected, wait until connected
                                    AndroidController ac = AndroidController.Instance;
                                    if (_mDevice != null)
                                    {
                                        if (!ac.IsDeviceConnected(_mDevice.SerialNumber))
                                        {
                                            _mDisconnectCount++;
                                            // The device counts as disconnected on the fifth
                                            // failed check since the last reset; the counter is
                                            // then reset, and the tab's indicator is updated on
                                            // the UI thread.
                                            if (_mDisconnectCount > 4)
                                            {
                                                _mDeviceDisconnected = true;
                                                _mParent.BeginInvoke(new MethodInvoker(
                                                    delegate ()
                                                    {
                                                        _mParent.UpdateTabConnectedIndicator(false);
                                                    }));
                                                _mDisconnectCount = 0;
                                            }
                                        }

                                        //> handle disconnect/reconnect
                                        if (_mDeviceDisconnected && ac.IsDeviceConnected(_mDevice.SerialNumber))
                                        {
                                            //restart logcat on the phone
                                            string[] args = _mLogcatArgs.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                            // Logcat is started again on the device with the
                                            // stored arguments, and the flag and counter are
                                            // cleared so the next disconnect is counted from zero.
                                            Adb.ExecuteAdbCommandAsAdminNoReturn(Adb.FormAdbCommand(_mDevice, "logcat", args.ToArray()));
                                            _mDeviceDisconnected = false;
                                            _mDisconnectCount = 0;
                                            _mParent.BeginInvoke(new MethodInvoker(
                                                delegate ()
                                                {
                                                    _mParent.UpdateTabConnectedIndicator(true);
                                                }));
                                        }
                                    }
                                }
                            } //end while
                        }
                        else
                        {
                            Thread.Sleep(_mFileSampleTime);
                        }
                    }
                    else
                    {
                        // A missing file is reported in the status line, and the loop keeps
                        // polling until the file exists again.
                        PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, "File " + Path.GetFileName(_mFilename) + " deleted from file system", 5000);
                        OnPrintStatusLine(printStatusLineEventArgs);
                        Thread.Sleep(_mFileSampleTime);
                    }
                }
                catch (System.InsufficientMemoryException exception)
                {
                    log.Error("Exception:  " + exception.Message);
                }
                catch (System.Threading.ThreadAbortException exception)
                {
                    log.Error("Exception:  " + exception.Message); //thread aborted
                    Thread.Sleep(_mFileSampleTime);
                }
                catch (System.IO.IOException exception)
                {
                    // IO errors are shown in the status line and logged, and the loop retries
                    // after a sleep.
                    PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, exception.Message, 5000);
                    OnPrintStatusLine(printStatusLineEventArgs);
                    log.Error("Exception:  " + exception.Message);
                    Thread.Sleep(_mFileSampleTime);
                }
                catch (Exception exception)
                {
                    log.Error("Exception: " + exception.Message + "," + exception.StackTrace);
                    // Any other exception ends the outer loop for good, asks for the tab to be
                    // closed and resets progress to 0.
                    _mContinue = false;

                    //fire close AdbTail for this tab!
                    CloseTabEventArgs closeTabEventArgs = new CloseTabEventArgs(_mParent);
                    OnCloseTab(closeTabEventArgs);
                    ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, 0);
                    OnUpdateProgress(progressUpdateEventArgs);
                    break;
                }
                finally
                {
                    // Runs after every pass, including returns and breaks, so each exit waits one
                    // more sample interval.
                    Thread.Sleep(_mFileSampleTime);
                }
            }
            while (_mContinue);
        }


        private List<long> IndexFile(string filename)
        {
            // Builds a list of offsets at which lines end, reading the file in blocks of
            // READ_COUNT bytes and decoding each block with _mEncoding. The list always starts
            // with 0, so its count is one more than the number of line ends found. The scan stops
            // early when _mContinue is cleared or the log panel requests a stop.
            FileStream fileStream = null;
            long totalBytesRead = 0;
            List<long> lineToFileOffset = new List<long>();
            SortedDictionary<int, bool> _mForceScanLines = new SortedDictionary<int, bool>();
            lineToFileOffset.Add(0);
            _mForceScanLines.Add(0, true);
            while ((fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, cStreamBufferSize, false)) == null)
                /* this is deliberately empty */
                Thread.Sleep(_mFileSampleTime);
            using (BinaryReader reader = new BinaryReader(fileStream))
            {
                if (fileStream.CanSeek)
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                }
                while (_mContinue && totalBytesRead < fileStream.Length)
                {
                    if (Parent._mLogPanel._mStopLoad == true)
                    {
                        break;
                    }
                    const int READ_COUNT = 100000;
                    byte[] inbuffer = reader.ReadBytes(READ_COUNT);
                    // The block is decoded with the encoding OpenFileAndReadToEnd detected, so
                    // that value must be set before indexing.
                    string s = _mEncoding.GetString(inbuffer);
                    // Detect line ends without regexp's for increased speed.
                    for (int j = 2; j < s.Length; j++)
                    {
                        // a '\n' that does not directly follow another '\n' ends a line
                        if (s[j] == '\n' && s[j - 1] != '\n')
                        {
                            // The offset recorded is the character index within the block plus the
                            // bytes read before this block.
                            lineToFileOffset.Add(j + totalBytesRead);
                            _mForceScanLines.Add(lineToFileOffset.Count, true);                            
                        }
                    }
                    // The running total advances by the bytes actually returned, which can be
                    // fewer than READ_COUNT on the last block.
                    totalBytesRead += inbuffer.Length;
                }
            }

            return lineToFileOffset;
        }

        /// <summary>
        /// get the string encoding
        /// </summary>
        /// <param name="msg">the string to inspect the characters of</param>
        /// <returns></returns>
        public static Encoding GetStringEncoding(string msg)
        {
            // Converts the string to ASCII bytes and tests the leading bytes against byte-order
            // marks, checking them in a fixed order. A string of fewer than 4 bytes, or one with
            // no match, is treated as ASCII.
            byte[] bytes = Encoding.ASCII.GetBytes(msg);

            if (bytes.Length < 4)
            {
                return Encoding.ASCII;
            }

            if (bytes[0] == 0x2b && bytes[1] == 0x2f && bytes[2] == 0x76)
            {
                return Encoding.UTF7;
            }

            if (bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
            {
                return Encoding.UTF8;
            }

            if (bytes[0] == 0xff && bytes[1] == 0xfe)
            {
                return Encoding.Unicode; //UTF-16 LE
            }

            if (bytes[0] == 0xfe && bytes[1] == 0xff)
            {
                return Encoding.BigEndianUnicode; //UTF-16 BE
            }

            if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0xfe && bytes[3] == 0xff)
            {
                return Encoding.UTF32;
            }

            return Encoding.ASCII;
        }

        /// <summary>
        /// get the file encoding
        /// </summary>
        /// <param name="filename">the file to interogate the encoding of</param>
        /// <returns></returns>
        /// <requirements>
        /// AV_COV_8_5_7
        /// </requirements>
        public static Encoding GetFileEncoding(string filename)
        {
            // Reads at most the first four bytes and matches them against byte-order marks in the
            // same order as GetStringEncoding. A file shorter than four bytes, or one with no
            // recognised mark, is treated as ASCII.
            byte[] fileData = new byte[4];
            int bytesRead = 0;
            // The stream is opened with FileShare.ReadWrite so the check works on a file that is
            // still being written, and it is closed before the bytes are tested.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bytesRead = fs.Read(fileData, 0, 4);
            }

            if (bytesRead == 4)
            {
                if (fileData[0] == 0x2b && fileData[1] == 0x2f && fileData[2] == 0x76)
                {
                    return Encoding.UTF7;
                }

                if (fileData[0] == 0xef && fileData[1] == 0xbb && fileData[2] == 0xbf)
                {
                    return Encoding.UTF8;
                }

                if (fileData[0] == 0xff && fileData[1] == 0xfe)
                {
                    return Encoding.Unicode; //UTF-16 LE
                }

                if (fileData[0] == 0xfe && fileData[1] == 0xff)
                {
                    return Encoding.BigEndianUnicode; //UTF-16 BE
                }

                if (fileData[0] == 0 && fileData[1] == 0 && fileData[2] == 0xfe && fileData[3] == 0xff)
                {
                    return Encoding.UTF32;
                }
            }
            return Encoding.ASCII;
        }

        private bool isLineEnd(char c)
        {
            // True when the character, as a one-character string, is contained in the tab's
            // configured line-end setting.
            return _mParent._mLogPanel._mTabProperties.mLineEnd.Contains(c.ToString());
        }

        /// <summary>
        /// Exposes the tab-colour handler as a public event for other code to subscribe to.
        /// </summary>
        public event GetSetTabColorHandler SetTabColor;
    }
}
