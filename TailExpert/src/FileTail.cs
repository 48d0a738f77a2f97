/*
 * Tails a log file for one tab. The worker thread runs run, which first builds a table of newline
 * byte offsets with IndexFile. OpenFileAndReadToEnd then loads the history from a chosen line
 * onward, and afterwards run polls the file size and reads each newly appended byte range with
 * OpenFileAndRead. Decoded text is split into lines by AddLogLine, whose unfinished tail is
 * carried into the next chunk, and the lines reach the tab through OnPrintLine in batches limited
 * by line-count and time thresholds. The methods share state: _mPosition is the byte offset
 * already read, _crIndices the offset table, and _mReloadFile asks run to re-index and reload;
 * Reload, the OnDeleted and OnError handlers, or a shrinking file set it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TailExpert
{
    /// <summary>
    /// Engine for a local file. The worker-side loops in run own the reading, while Reload and the
    /// OnDeleted and OnError handlers only raise _mReloadFile for the worker to act on during its
    /// next check.
    /// </summary>
    public class FileTail : TailEngine
    {
        /// <summary>
        /// Buffer size in bytes for the FileStreams opened by the index, history and range reads.
        /// </summary>
        private const int cStreamBufferSize = 65536;
        /// <summary>
        /// Bytes read at each sample offset in CalcAvgCharsPerLine, and the buffer size of the
        /// stream opened there.
        /// </summary>
        protected const int cSampleBufferSize = 16384;
        /// <summary>
        /// When set, run leaves its inner tail loop, then re-indexes the file and loads it again in
        /// a new pass. run clears it just before each load.
        /// </summary>
        private bool _mReloadFile = false;

        /// <summary>
        /// Milliseconds slept or waited between polls of the file, between history chunks and after
        /// each pass of run.
        /// </summary>
        private int _mFileSampleTime { get; set; }

        /// <summary>
        /// A pending batch of tailed lines is sent once it holds more lines than this.
        /// </summary>
        private int _mFileLinesThreshold { get; set; }

        /// <summary>
        /// Milliseconds since the last sent batch after which a pending batch is sent anyway, and
        /// after which a held partial line is closed off and shown.
        /// </summary>
        private int _mFileTimeThreshold { get; set; }

        /// <summary>
        /// When false, CalcAvgCharsPerLine skips sampling and returns _mCharsPerLine directly.
        /// </summary>
        private bool _mCalcAvgLineLength = true;
        /// <summary>
        /// Maximum number of bytes read per chunk by the history load and the range reads.
        /// </summary>
        private long _mChunkSize { get; set; }

        private long _mNumLogLines = 0;
        /// <summary>
        /// Static, so one event is shared by every FileTail instance; OnChanged signals it.
        /// </summary>
        private static AutoResetEvent _mFileEvent = new AutoResetEvent(false);
        /// <summary>
        /// Byte offset up to which the file has been read. The tail loop compares it with the
        /// current file length to find appended bytes and passes it as the start of the next range
        /// read.
        /// </summary>
        private long _mPosition = 0;

        /// <summary>
        /// Count of entries in the offset table. After an index that completes without an exception
        /// it includes the leading 0 and the trailing file length added by IndexFile, so it is two
        /// more than the newlines recorded.
        /// </summary>
        public override int mTotalLines
        {
            get
            {
                return _crIndices.Count;
            }
        }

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

        /// <summary>
        /// Unfinished last line carried from one history chunk to the next in OpenFileAndReadToEnd.
        /// The tail loop in run keeps its own copy in orgRemainer instead.
        /// </summary>
        string _remainer = string.Empty;

        public FileTail(ExtendedTabPage parent) : base(parent) 
        {
            log.Info("<<ENTER>> FileTail()");
            log.Info("<<EXIT >> FileTail()");
        }

        # region Public methods

        /// <summary>
        /// Prepares the engine for a file: copies the tuning values from the global settings,
        /// resets line counting, starts the receive time-out timer and, when the file exists,
        /// creates the background worker on run without starting it. When the file is missing it
        /// tells the user, stops the timer, asks for the tab to be closed and returns false.
        /// </summary>
        public override bool Open(string filename, int numLogLines, ref Preferences preferences)
        {
            log.Info("<<ENTER>> Open()");

            bool ret = false;

            this.Loading = true;
            this._mFilename = filename;
            // Starts paused. The history, range and tail loops idle while _Pauzed is true, so
            // reading waits until it is cleared.
            this._Pauzed = true;
            this._mReloadFile = false;
            this._mNumLogLines = numLogLines;
            // Overwritten a few lines below by the chunk size from the preferences.
            this._mChunkSize = 1048576;
            this._mRemainer = string.Empty;
            this._mLineCount = 0;
            this._mRemainer = string.Empty;
          
            // read values from global preferences
            this._mCalcAvgLineLength = preferences.mGlobalSettings.mCalcAvgLineLength;
            this._mChunkSize = preferences.mGlobalSettings.mChunkSize;
            this._mFileLinesThreshold= preferences.mGlobalSettings.mFileLineThreshold;
            this._mFileTimeThreshold = preferences.mGlobalSettings.mFileTimeThreshold;
            this._mFileSampleTime = preferences.mGlobalSettings.mFileSampleTime;
            this._mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;

            // Initialize guard class
            this._mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;
            RunGuard(false);

            this._mReceiveTimeOutTimer.Interval = cTimeOutTimerPreload;
            this._mReceiveTimeOutTimer.Enabled = true;

            this._mReceiveTimeOutTimer.Tick += new EventHandler(receiveTimeOutTimer_Tick);

            this._mReceiveTimeOutTimer.Start();

            // Only existence is checked here; the file itself is opened later by run on the worker
            // thread.
            if (System.IO.File.Exists(_mFilename))
            {
                this._mWorker = new Thread(run);
                // A background thread does not keep the process alive when the application exits.
                this._mWorker.IsBackground = true;
                this._mWorker.Priority = ThreadPriority.AboveNormal;
                ret = true;
            }
            else
            {
                MessageBox.Show("File " + filename + " no longer exists", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this._mReceiveTimeOutTimer.Stop();
                this._mReceiveTimeOutTimer.Enabled = false;

                CloseTabEventArgs eventArgs = new CloseTabEventArgs(this._mParent);
                OnCloseTab(eventArgs);
            }
            log.Info("<<EXIT >> Open()");
            // Loading is cleared on both the success and the missing-file path before returning.
            this.Loading = false;

            return ret;
        }

        /// <summary>
        /// Re-reads the same tuning values as Open while a tail may be running. The loops read
        /// these fields each time they use them, so new values take effect from their next chunk or
        /// sleep. Nothing changes when mGlobalSettings is null, and the timer and worker are left
        /// as they are.
        /// </summary>
        public override void UpdateTailSettings(Preferences preferences)
        {
            log.Info(">>ENTER<< UpdateTailSettings()");

            // read values from global preferences
            if (preferences.mGlobalSettings != null)
            {

                this._mCalcAvgLineLength = preferences.mGlobalSettings.mCalcAvgLineLength;
                this._mChunkSize = preferences.mGlobalSettings.mChunkSize;
                this._mFileLinesThreshold = preferences.mGlobalSettings.mFileLineThreshold;
                this._mFileTimeThreshold = preferences.mGlobalSettings.mFileTimeThreshold;
                this._mFileSampleTime = preferences.mGlobalSettings.mFileSampleTime;
                this._mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;

                // Initialize guard class
                this._mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;
                RunGuard(false);
            }

            log.Info("<<EXIT >> UpdateTailSettings()");
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Signals the shared change event. Only an ApplicationException from Set is caught, and it
        /// is logged.
        /// </summary>
        void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                FileTail._mFileEvent.Set();
            }
            catch (ApplicationException err)
            {
                log.Error("Exception: " + err.Message + "," + err.StackTrace);
            }
        }


        /// <summary>
        /// Flags a reload. run's inner loop sees the flag on its next check, leaves, and the next
        /// pass re-indexes and reloads the file.
        /// </summary>
        void OnDeleted(object source, FileSystemEventArgs e)
        {
            this._mReloadFile = true;
        }

        void OnRenamed(object source, RenamedEventArgs e)
        {

        }

        /// <summary>
        /// An error event is handled like a deletion: the file is indexed and loaded again on the
        /// next pass.
        /// </summary>
        void OnError(object source, ErrorEventArgs e)
        {
            this._mReloadFile = true;
        }

        /// <summary>
        /// Estimates the characters per line by reading cSampleBufferSize bytes at evenly spaced
        /// offsets, splitting each sample into lines with GetLines and averaging their lengths. The
        /// result is capped at the global maximum line length.
        /// </summary>
        int CalcAvgCharsPerLine(string filename)
        {
            long step;
            int charsPerLine = _mCharsPerLine;

            if (!_mCalcAvgLineLength) 
            {
                return _mCharsPerLine;
            }

            System.IO.FileStream stream = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite, cSampleBufferSize, false); ;

            if (stream != null) 
            {

                // Distance between sample offsets, at least 1 so the loop advances on a file
                // shorter than cNumSamples bytes. Example: if cNumSamples were 100, a
                // 1,000,000-byte file would be sampled every 10,000 bytes.
                step = Math.Max(1, stream.Length / cNumSamples);

                List<string> lines = new List<string>();

                for (long pos = 0; pos < stream.Length; pos += step) 
                {
                    // The clamp keeps each seek inside the file.
                    stream.Seek(Math.Max(0, Math.Min(stream.Length, pos)), SeekOrigin.Begin);

                    byte[] buffer = new byte[cSampleBufferSize];
                    stream.Read(buffer, 0, cSampleBufferSize);

                    // Converted to UTF-8 and decoded, so lines are measured in characters whatever
                    // the file's encoding is.
                    var enc = Encoding.Convert(this._mEncoding, Encoding.UTF8, buffer);

                    string s = Encoding.UTF8.GetString(enc);

                    GetLines(s, ref lines);

                }

                // The starting value _mCharsPerLine is added into the sum as well, and an empty
                // sample falls back to 120. Example: _mCharsPerLine 200 and 40 sampled lines
                // totalling 3000 characters give (200 + 3000) / 40 = 80 by integer division.
                charsPerLine += lines.Sum(s => s.Length);
                charsPerLine = lines.Count == 0 ? 120 : charsPerLine / lines.Count;
            }

            // The correction is added before the cap, so this path never returns more than
            // mMaxLineLength; the disabled path above returns _mCharsPerLine without the cap.
            return Math.Min(Preferences.Instance.mGlobalSettings.mMaxLineLength, charsPerLine + cAvgLineLengthCorrection);
        }

        /// <summary>
        /// Requests a reload: run leaves its tail loop, re-indexes and loads the history again.
        /// Clearing _mStopLoad first matters because OpenFileAndReadToEnd and OpenFileAndRead
        /// return at once while it is set.
        /// </summary>
        public override void Reload()
        {
            this._mStopLoad = false;
            this._mReloadFile = true;
        }

        // only required for local files
        private void OpenFileAndReadToEnd(string filename)
        {
            // Loads the history shown when a file is opened: detects the encoding, reads from the
            // line chosen by _mNumScrollLines up to the length the file had when this load began,
            // and sends each chunk's lines through OnPrintLine. It leaves _mPosition at the end of
            // what it read, so the tail loop in run continues from there.
            FileStream stream = null;

            // A pending stop skips the load entirely, before _mPosition is reset, so it keeps its
            // previous value.
            if (this._mStopLoad) 
            {
                return;
            }

            long offset = 0;
            // Reset so that text left over from an earlier load is not put in front of the first
            // chunk.
            this._remainer = string.Empty;
            this._mPosition = 0;

            // get a new tail file ready
            this.Loading = true;

            // pas a null string to indicator to tabbox that there should be no change
            // - this function will initialize the tabs text
            this._mParent._mLogPanel._mProgress = 1;

            ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(this._mParent,
                this._mParent._mLogPanel._mProgress);

            OnUpdateProgress(progressUpdateEventArgs);

            List<KeyValuePair<string, string>> logLines = new List<KeyValuePair<string, string>>();

            // Detected on every load, so a reload takes the encoding from the current file's first
            // bytes.
            this._mEncoding = GetFileEncoding(filename);

            PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(this._mParent,
                    string.Empty, 0);

            OnPrintStatusLine(printStatusLineEventArgs);

            // try to open file
            while ((stream = new FileStream(filename, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite, cStreamBufferSize, false)) == null
                && !this._mStopLoad)
            {
                Thread.Sleep(this._mFileSampleTime);
            }

            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                // _mNumScrollLines picks how much history is shown: a positive value means that
                // many lines from the end, a negative value the whole file, and zero none.
                if (_mNumScrollLines != 0)
                {
                    if (stream.CanSeek)
                    {
                        if (_mNumScrollLines > 0)
                        {
                            // Example: with 1000 index entries and _mNumScrollLines 200, reading
                            // starts at _crIndices[800] and line numbering continues from 800.
                            // When the setting is not below the entry count, reading starts at
                            // byte 0 and numbering at 0.
                            offset = (_mNumScrollLines < this._crIndices.Count)
                                ? this._crIndices[this._crIndices.Count - _mNumScrollLines]
                                : 0;

                            this._mLineCount = Math.Max(0, this._crIndices.Count - this._mNumScrollLines);
                            stream.Seek(Math.Min(stream.Length, offset), SeekOrigin.Begin);
                            this._mPosition = stream.Position;
                        }
                        else
                        {
                            // The whole file is read; _mPosition stays at 0 from the reset above.
                            stream.Seek(0, SeekOrigin.Begin);
                        }
                    }

                    // Length is captured once, so bytes appended during the load are not read
                    // here; the tail loop in run reads them later, starting from _mPosition.
                    long fileLength = stream.Length;

                    while (this._mContinue && (this._mPosition < fileLength))
                    {
                        // The panel's stop flag ends the history load early; progress is still set
                        // to 100 and the load is reported finished below.
                        if (this._mParent._mLogPanel._mStopLoad)
                        {
                            break;
                        }
                        if (this._Pauzed)
                        {
                            Thread.Sleep(10);
                            continue;
                        }

                        // BeginInvoke posts the indicator update to the tab's UI thread, since
                        // this method runs on the worker thread when called from run.
                        this._mParent.BeginInvoke((MethodInvoker)(() => { this._mParent.UpdateTabReceivingIndicator(true); }));

                        TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(this._mParent, true);
                        OnTrayIconUpdate(trayIconUpdateEventArgs);

                        if ((stream.Length) > 0)
                        {
                            // Percentage of the file read so far. Example: position 524288 of a
                            // 2097152-byte file gives 100 * 0.25 = 25.
                            this._mParent._mLogPanel._mProgress = (int)(100 * ((double)Math.Max(0, this._mPosition) / (double)stream.Length));
                            progressUpdateEventArgs = new ProgressUpdateEventArgs(this._mParent,
                                this._mParent._mLogPanel._mProgress);

                            OnUpdateProgress(progressUpdateEventArgs);
                        }
                        else
                        {
                            this._mParent._mLogPanel._mProgress = 1;
                            progressUpdateEventArgs = new ProgressUpdateEventArgs(this._mParent,
                                this._mParent._mLogPanel._mProgress);

                            OnUpdateProgress(progressUpdateEventArgs);
                        }

                        string s = string.Empty;

                        // Reads up to _mChunkSize bytes; fewer come back near the end of the file.
                        byte[] buffer = binaryReader.ReadBytes((int)this._mChunkSize);
                        var enc = Encoding.Convert(this._mEncoding, Encoding.UTF8, buffer);

                        // The unfinished tail of the previous chunk goes in front, so a line split
                        // across two chunks is joined again; NUL characters at either end are
                        // dropped.
                        s = this._remainer + Encoding.UTF8.GetString(enc).TrimStart('\0').TrimEnd('\0');

                        if (s.Length > 0)
                        {
                            // AddLogLine appends the complete lines to logLines and returns the
                            // text after the last line end, which becomes the prefix of the next
                            // chunk.
                            this._remainer = this.AddLogLine(this._mParent, s, ref logLines, this._mParent._mLogPanel._mTabProperties.mReverseOrder);
                        }

                        PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(this._mParent,
                            this, logLines, fileLength, this._mLinesPerSecond, false);

                        OnPrintLine(printLineEventArgs);
                        Thread.Sleep(this._mFileSampleTime);

                        logLines.Clear();
                        // Advanced after each chunk. It drives the loop condition and, once the
                        // load ends, is where run's tail loop starts reading.
                        this._mPosition = stream.Position;

                    }

                    // add remainder text (if any) to tab
                    if (!string.IsNullOrEmpty(this._remainer))
                    {
                        // A last line without a line end is still shown, numbered one past the
                        // last counted line.
                        PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(this._mParent,
                          this, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>((++this._mLineCount).ToString(), this._remainer) }, fileLength, this._mLinesPerSecond, false);

                        OnPrintLine(printLineEventArgs);
                    }
                }
                else
                {
                    // No history is wanted: reading starts at the end, so only bytes appended
                    // later are shown.
                    stream.Seek(0, SeekOrigin.End);
                    this._mPosition = stream.Position;
                }

                // only relevant for local files
                this._mParent._mLogPanel._mProgress = 100;
                progressUpdateEventArgs = new ProgressUpdateEventArgs(this._mParent,
                    this._mParent._mLogPanel._mProgress);

                OnUpdateProgress(progressUpdateEventArgs);

                stream.Close();
                this.Loading = false;

                // Reported only after Loading has been cleared and the stream closed.
                OnLoadFinished(this._mParent);
            }
        }

        /// <summary>
        /// Reads a byte range on demand and shows its lines after setting the starting line number.
        /// A negative linenr takes that number from the list view: in reverse order the top item's
        /// number minus the visible count, otherwise one past the last item's number, or no change
        /// when the list is empty. prepend is passed on in the PrintLineEventArgs.
        /// </summary>
        public async void OpenFileAndReadback(string filename, int linenr, long fromposition, long toposition, bool prepend = false)
        {
            string remainer = string.Empty;
            List<KeyValuePair<string, string>> logLines = new List<KeyValuePair<string, string>>();

            // The length reported with the lines comes from _mFilename, not from the filename
            // argument.
            FileInfo fileInfo = new FileInfo(this._mFilename);

            if (linenr < 0)
            {
                if (this._mParent._mLogPanel._mTabProperties.mReverseOrder)
                {
                    // we run in reverse so we take the one at the top
                    this._mLineCount = ((MTailForm.ItemProperties)this._mParent._mLogPanel._mlistview.Items[this._mParent._mLogPanel._mlistview.topIndex].Tag).mLineNr -
                        this._mParent._mLogPanel._mlistview.GetVisibleCount();
                }
                else
                {
                    // last item in the control. Due to owner draw the first current *visible* index starts at zero
                    if (this._mParent._mLogPanel._mlistview.Items.Count != 0)
                    {
                        this._mLineCount = ((MTailForm.ItemProperties)this._mParent._mLogPanel._mlistview.Items[this._mParent._mLogPanel._mlistview.Items.Count - 1].Tag).mLineNr + 1;
                    }
                }
            }
            else
            {
                this._mLineCount = linenr;
            }

            // remainer is local here, so a partial line left at the end of the range is not sent.
            this.OpenFileAndRead(filename, fromposition, toposition, ref logLines, ref remainer);

            // see if something was read
            if (logLines.Count > 0)
            {
                if (this._mParent._mLogPanel._mTabProperties.mReverseOrder)
                {
                    // Reverse-order tabs get the lines last to first.
                    logLines.Reverse();
                }

                // notify that we have read som new lines
                PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(this._mParent,
                    this, logLines, fileInfo.Length, this._mLinesPerSecond, prepend);

                OnPrintLine(printLineEventArgs);
                logLines.Clear();
            }
        }

        /// <summary>
        /// Reads the bytes from fromposition up to toposition, or to the end when toposition is 0
        /// or past the end, in _mChunkSize pieces. Complete lines are appended to logLines, and the
        /// partial last line is carried in remainer for the next call. Returns the byte position
        /// reached, fromposition when nothing was read, or -1 when a stop was pending on entry.
        /// </summary>
        private long OpenFileAndRead(string filename, long fromposition, long toposition, ref List<KeyValuePair<string, string>> logLines, ref string remainer, bool reverse = false)
        {
            # region open file
            long position = fromposition;

            if (this._mStopLoad)
            {
                return -1;
            }

            FileStream stream = null;

            // get a new tail file ready
            this.Loading = true;

            this._mParent.BeginInvoke((MethodInvoker)(() => { this._mParent.UpdateTabReceivingIndicator(true); }));

            TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(this._mParent, true);
            OnTrayIconUpdate(trayIconUpdateEventArgs);

            // pas a null string to indicator to tabbox that there should be no change
            // - this function will initialize the tabs text
            PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(this._mParent,
                    string.Empty, 0);
            OnPrintStatusLine(printStatusLineEventArgs);

            // try to open file
            while ((stream = new FileStream(filename, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite, cStreamBufferSize, false)) == null)
            {
                Thread.Sleep(this._mFileSampleTime);
            }

            if (stream.CanSeek)
            {
                // The start is clamped to the file. When position lies past the end of a shortened
                // file, the loop below does not run and position comes back unchanged.
                stream.Seek(Math.Max(0, Math.Min(stream.Length, position)), SeekOrigin.Begin);
            }

            if (stream.Position < 0)
            {
                this.Loading = false;

                return position;
            }

            // Example: toposition 5000 in an 8000-byte file stops the read at 5000, while
            // toposition 0 or 9000 reads to 8000.
            long streamLength = ((toposition > 0) && (toposition < stream.Length)) ? toposition : stream.Length;

            while ((this._mContinue) && (position < streamLength))
            {
                if (this._Pauzed)
                {
                    Thread.Sleep(10);
                    // While paused it keeps processing window messages, so when this runs on the
                    // UI thread the window stays responsive.
                    Application.DoEvents();
                    continue;
                }

                if (this._mStopLoad)
                {
                    // The stop flag is consumed here, so one stop request ends only the current
                    // read.
                    this._mStopLoad = false;

                    break;
                }

                // Never more than the bytes left before the end of the range, so the last piece
                // ends at the range end.
                long chunkLength = Math.Max(0, Math.Min(this._mChunkSize, streamLength - position));
                byte[] buffer = new byte[chunkLength];

                int numBytesRead = stream.Read(buffer, 0, (int)Math.Min(this._mChunkSize, chunkLength));

                if (numBytesRead <= 0)
                {
                    break;
                }

                // Decoded directly with _mEncoding, unlike the history load, which converts
                // through UTF-8 first.
                string s = remainer + this._mEncoding.GetString(buffer).TrimStart('\0').TrimEnd('\0');

                if (s.Length > 0)
                {
                    remainer = this.AddLogLine(this._mParent, s, ref logLines, reverse);
                }

                // Taken from the stream, so it counts the bytes actually read.
                position = stream.Position;
            }
            # endregion

            // _mPosition is left to the tail loop, which sets it from the returned position, so
            // a readback of an earlier range skips no appended lines.
            stream.Close();
            this.Loading = false;

            OnLoadFinished(this._mParent);

            return position;
        }

        /// <summary>
        /// Worker loop. It builds the offset table, then in each pass loads the history and polls
        /// the file every sample time, reading appended bytes and sending lines in batches. A
        /// reload flag, a shrinking file or a missing file ends the inner loop, and the outer loop
        /// starts a new pass until _mContinue is cleared or threadStop is signalled.
        /// </summary>
        protected override void run()
        {
            // Only logged; tailing goes on without log formats.
            if (Preferences.Instance.mGlobalSettings.mLogFormatProperties.Count == 0)
            {
                log.Error("**** mLogFormatProperties.Count == 0  => logFormat has been trunkated");
            }

            if (File.Exists(this._mFilename))
            {
                // The index is built before the first load; a reload through _mReloadFile rebuilds
                // it.
                this._crIndices = IndexFile(this._mFilename);
                OnSetTotaLines(this._mParent, this._crIndices.Count);
            }

            do
            {
                try
                {
                    if (File.Exists(_mFilename))
                    {
                        // fileInfo keeps the length from the start of this pass; it is not
                        // refreshed in the inner loop, so it is the reference for detecting
                        // truncation.
                        FileInfo fileInfo = new FileInfo(this._mFilename);
                        fileInfo.Refresh();

                        if (fileInfo.Length > 0)
                        {
                            List<KeyValuePair<string, string>> orgLogLines = new List<KeyValuePair<string, string>>();

                            string orgRemainer = string.Empty;

                            // A reload indexes the file again, since it may have been truncated or
                            // replaced.
                            if (this._mReloadFile)
                            {
                                this._crIndices = IndexFile(this._mFilename);
                                OnSetTotaLines(this._mParent, this._crIndices.Count);
                            }
                            // Cleared before the load, so a flag raised during the load is still
                            // seen by the inner loop, which then ends at once.
                            this._mReloadFile = false;


                            // Elapsed batch time and sent line count, accumulated for the
                            // lines-per-second figure.
                            double orgDuration = 0;
                            double orgNumberOfLines = 0;

                            // Leaves _mPosition at the end of the history, where the polling below
                            // resumes.
                            this.OpenFileAndReadToEnd(this._mFilename);

                            while (File.Exists(_mFilename) && !this._mReloadFile)
                            {
                                if (this._Pauzed)
                                {
                                    // WaitOne returns true when threadStop is signalled, which
                                    // ends the worker; otherwise it acts as a sleep of one sample
                                    // time.
                                    if (threadStop.WaitOne(this._mFileSampleTime))
                                    {
                                        return;
                                    }

                                    continue;
                                }

                                FileInfo fileInfo2 = new FileInfo(this._mFilename);
                                fileInfo2.Refresh();

                                // check if logfile should be reloaded. Occurs when file has been truncated or is new file.
                                if (fileInfo.Length > fileInfo2.Length)
                                {
                                    this._mReloadFile = true;
                                    continue;
                                }

                                if (fileInfo2.Length > this._mPosition)
                                {
                                    this.RunGuard(false);
                                    // The returned position becomes _mPosition, and orgRemainer
                                    // carries a partial line into the next read.
                                    this._mPosition = this.OpenFileAndRead(this._mFilename, this._mPosition, fileInfo2.Length, ref orgLogLines, ref orgRemainer);
                                }
                                else
                                {
                                    // if the time threshold has passed since the last read
                                    // the remainder must be dealt with - it will never be more...

                                    if (orgRemainer.Length > 0)
                                    {
                                        // A partial line still held longer than the time threshold
                                        // after the last batch is closed with the tab's first line
                                        // end, or "\n" when none is set, so it is shown instead of
                                        // waiting forever.
                                        if ((DateTime.Now - this._mnow).TotalMilliseconds > _mFileTimeThreshold)
                                        {
                                            orgRemainer += (this._mParent._mLogPanel._mTabProperties.mLineEnd.Count > 0) ? this._mParent._mLogPanel._mTabProperties.mLineEnd[0] : "\n";
                                            orgRemainer = this.AddLogLine(this._mParent, orgRemainer, ref orgLogLines, false);
                                        }
                                    }
                                }

                                // _mnow is the time the last batch was sent.
                                TimeSpan elappsed = DateTime.Now - this._mnow;

                                if (orgLogLines.Count > 0)
                                {
                                    // Lines are sent in batches, once there are more than the line
                                    // threshold or the time since the last batch is over the time
                                    // threshold.
                                    if ((orgLogLines.Count > this._mFileLinesThreshold) || (elappsed.TotalMilliseconds > this._mFileTimeThreshold))
                                        {
                                        this._mnow = DateTime.Now;
                                        orgDuration += elappsed.TotalMilliseconds;
                                        orgNumberOfLines += orgLogLines.Count;

                                        // The rate is recomputed once more than a second of batch
                                        // intervals has built up. Example: 600 lines over 1200 ms
                                        // give 600 / 1200 * 1000 = 500 lines per second.
                                        if (orgDuration > 1000)
                                        {
                                            this._mLinesPerSecond = orgNumberOfLines / orgDuration * 1000;
                                            orgDuration = 0;
                                            orgNumberOfLines = 0;
                                        }

                                        // notify that we have read som new lines
                                        PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(this._mParent,
                                        this, orgLogLines, fileInfo.Length, this._mLinesPerSecond, false);

                                        OnPrintLine(printLineEventArgs);
                                        orgLogLines.Clear();
                                    }
                                }

                                // dont read too often
                                if (threadStop.WaitOne(this._mFileSampleTime))
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // An empty file is not loaded; the pass ends and the next one checks
                            // again.
                            Thread.Sleep(this._mFileSampleTime);
                        }
                    }
                    else
                    {
                        // The file is missing: this is reported on the status line on every pass
                        // until it appears again.
                        PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(this._mParent,
                          "File " + System.IO.Path.GetFileName(this._mFilename) + " deleted from file system", 5000);

                        OnPrintStatusLine(printStatusLineEventArgs);
                        Thread.Sleep(this._mFileSampleTime);
                    }
                }
                catch (InsufficientMemoryException memEx)
                {
                    // Logged only; the loop tries another pass.
                    log.Error("Exception:  " + memEx.Message);
                }
                catch (ThreadAbortException threadEx)
                {
                    log.Error("Exception:  " + threadEx.Message);
                    Thread.Sleep(this._mFileSampleTime);
                }
                catch (IOException e)
                {
                    PrintStatusLineEventArgs eventArgs = new PrintStatusLineEventArgs(this._mParent,
                        e.Message, 5000);

                    OnPrintStatusLine(eventArgs);
                    log.Error("Exception:  " + e.Message);
                    Thread.Sleep(this._mFileSampleTime);
                }
                catch (OutOfMemoryException errOut)
                {
                    // Out of memory ends tailing: the user is told, the tab is closed, progress is
                    // reset to 0 and the loop is left.
                    MessageBox.Show(errOut.Message + "\n\nTry lowering the number of visible lines and/or the size of history to load", "Error");

                    this._mContinue = false;
                    CloseTabEventArgs closeTabEventArgs = new CloseTabEventArgs(this._mParent);
                    OnCloseTab(closeTabEventArgs);

                    this.Parent._mLogPanel._mProgress = 0;

                    ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(this.Parent,
                        this.Parent._mLogPanel._mProgress);

                    OnUpdateProgress(progressUpdateEventArgs);

                    break;
                }
                catch (Exception err)
                {
                    // Any other exception clears _mContinue and closes the tab, so the do-while
                    // ends after this pass.
                    log.Error("Exception: " + err.Message + "," + err.StackTrace);

                    this._mContinue = false;
                    this.Parent._mLogPanel._mProgress = 0;

                    ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(this.Parent,
                        this.Parent._mLogPanel._mProgress);

                    OnUpdateProgress(progressUpdateEventArgs);
                    CloseTabEventArgs closeTabEventArgs = new CloseTabEventArgs(this._mParent);
                    OnCloseTab(closeTabEventArgs);

                    this._mContinue = false;
                }
                finally
                {
                    // Runs after every pass, including the return on threadStop and the break
                    // above, so each of these adds one more sample-time sleep.
                    Thread.Sleep(this._mFileSampleTime);
                }
            } while (this._mContinue);
        }

        /// <summary>
        /// Builds a list of byte offsets: 0, then the offset of each recorded newline, then the
        /// file length. run stores it in _crIndices, and OpenFileAndReadToEnd uses it to find where
        /// the last lines begin.
        /// </summary>
        private List<long> IndexFile(string filename)
        {
            FileStream stream = null;

            long sampleSize = 100000;
            long offset = 0;

            List<long> index = new List<long>();
            SortedDictionary<int, bool> hti = new SortedDictionary<int, bool>();

            index.Add(0);
            hti.Add(0, true);

            try
            {
                while ((stream = new FileStream(filename, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite, cStreamBufferSize, false)) == null)
                {
                    Thread.Sleep(this._mFileSampleTime);
                }

                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }

                // Offsets are byte positions: each newline's offset is the byte count of the text
                // before it, and the decoder joins characters split across pieces.
                Decoder decoder = this._mEncoding.GetDecoder();
                long bytePos = 0;

                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    // Stops early on the panel's stop flag; the file length is still added as the
                    // last entry.
                    while (this._mContinue && (offset < stream.Length))
                    {
                        if (this.Parent._mLogPanel._mStopLoad)
                        {
                            break;
                        }

                        byte[] buffer = binaryReader.ReadBytes((int)sampleSize);
                        char[] chars = new char[decoder.GetCharCount(buffer, 0, buffer.Length)];
                        decoder.GetChars(buffer, 0, buffer.Length, chars, 0);
                        string s = new string(chars);
                        int counted = 0;

                        // A newline directly after another newline is not recorded, so a run of
                        // empty lines adds a single entry. Scanning starts at the third character
                        // of each piece.
                        for (int i = 2; i < s.Length; i++)
                        {
                            if ((s[i - 1] == '\n') || (s[i - 2] == '\r' && s[i - 1] == '\n'))
                            {
                                continue;
                            }

                            if (s[i] == '\n')
                            {
                                // Adds the byte size of the characters since the previous recorded
                                // newline, so bytePos is the offset of this newline. Example: in
                                // UTF-8, "héllo" before the newline adds 1 + 2 + 3 = 6 bytes.
                                bytePos += this._mEncoding.GetByteCount(chars, counted, i - counted);
                                counted = i;
                                index.Add(bytePos);
                                hti.Add(index.Count, true);
                            }
                        }

                        // The rest of the piece is counted too, so bytePos is at the first byte of
                        // the next piece when it starts.
                        bytePos += this._mEncoding.GetByteCount(chars, counted, chars.Length - counted);
                        offset += buffer.Length;
                    }

                    // Closing entry: the end of the file.
                    index.Add(stream.Length);
                }
            }
            catch (InsufficientMemoryException memEx)
            {
                // Logged only; the offsets found so far are returned without the closing file
                // length.
                log.Error("Exception:  " + memEx.Message);
            }
            catch (ThreadAbortException threadEx)
            {
                log.Error("Exception:  " + threadEx.Message);
                Thread.Sleep(this._mFileSampleTime);
            }
            catch (IOException e)
            {
                PrintStatusLineEventArgs eventArgs = new PrintStatusLineEventArgs(this._mParent,
                    e.Message, 5000);

                OnPrintStatusLine(eventArgs);
                log.Error("Exception:  " + e.Message);
                Thread.Sleep(this._mFileSampleTime);
            }
            catch (OutOfMemoryException errOut)
            {
                // Same handling as the matching handler in run: the user is told, _mContinue is
                // cleared, the tab is closed and progress is reset.
                MessageBox.Show(errOut.Message + "\n\nTry lowering the number of visible lines and/or the size of history to load", "Error");
                this._mContinue = false;
                CloseTabEventArgs closeTabEventArgs = new CloseTabEventArgs(this._mParent);
                OnCloseTab(closeTabEventArgs);

                this.Parent._mLogPanel._mProgress = 0;

                ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(this.Parent,
                    this.Parent._mLogPanel._mProgress);

                OnUpdateProgress(progressUpdateEventArgs);
            }
            catch (Exception err)
            {
                log.Error("Exception: " + err.Message + "," + err.StackTrace);
                this._mContinue = false;
                this.Parent._mLogPanel._mProgress = 0;

                ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(this.Parent,
                    this.Parent._mLogPanel._mProgress);

                OnUpdateProgress(progressUpdateEventArgs);
                CloseTabEventArgs closeTabEventArgs = new CloseTabEventArgs(this._mParent);
                OnCloseTab(closeTabEventArgs);
                this._mContinue = false;
            }

            return index;
        }

        #endregion

        # region Encoding methods
        /// <summary>
        /// True only when the first length bytes of s1 and s2 all match. Both arrays must hold at
        /// least length bytes.
        /// </summary>
        static bool ByteArrayEquals(byte[] s1, byte[] s2, int length)
        {
            int count = 0;
            for (int i = 0; i < length; i++)
            {
                if (s1[i] != s2[i])
                {
                    break;
                }

                count++;
            }

            // An empty preamble (UTF-7 has none) matches nothing.
            return length > 0 && count == length;
        }
        
        /// <summary>
        /// Encodes the string as UTF-32 and checks the bytes for a byte order mark in a fixed
        /// order, falling back to EncodingTools.DetectInputCodepage. UTF-32 is tested before
        /// little-endian UTF-16 because the UTF-32 mark FF FE 00 00 begins with the UTF-16 mark FF
        /// FE.
        /// </summary>
        public static Encoding GetStringEncoding(string msg)
        {
            byte[] buffer = Encoding.UTF32.GetBytes(msg);

            if (ByteArrayEquals(buffer, Encoding.UTF32.GetPreamble(), Encoding.UTF32.GetPreamble().Length))
            {
                return Encoding.UTF32;
            }

            if (ByteArrayEquals(buffer, Encoding.BigEndianUnicode.GetPreamble(), Encoding.BigEndianUnicode.GetPreamble().Length))
            {
                return Encoding.BigEndianUnicode;
            }

            if (ByteArrayEquals(buffer, Encoding.Unicode.GetPreamble(), Encoding.Unicode.GetPreamble().Length))
            {
                return Encoding.Unicode;
            }

            if (ByteArrayEquals(buffer, Encoding.UTF8.GetPreamble(), Encoding.UTF8.GetPreamble().Length))
            {
                return Encoding.UTF8;
            }

            if (ByteArrayEquals(buffer, Encoding.UTF7.GetPreamble(), Encoding.UTF7.GetPreamble().Length))
            {
                return Encoding.UTF7;
            }

            return href.Utils.EncodingTools.DetectInputCodepage(buffer);
        }

        /// <summary>
        /// Reads the first 100 bytes of the file and matches byte order marks in the same order as
        /// GetStringEncoding, falling back to the detector on those bytes.
        /// </summary>
        public static Encoding GetFileEncoding(string filename)
        {
            byte[] buffer = new byte[100];
            int length = 0;

            using (var fs = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                length = fs.Read(buffer, 0, 100);
            }

            // A file with fewer than 4 bytes is treated as ASCII, even when those bytes are a
            // 3-byte UTF-8 mark.
            if (length < 4)
            {
                return Encoding.ASCII;
            }

            if (ByteArrayEquals(buffer, Encoding.UTF32.GetPreamble(), Encoding.UTF32.GetPreamble().Length))
            {
                return Encoding.UTF32;
            }

            if (ByteArrayEquals(buffer, Encoding.BigEndianUnicode.GetPreamble(), Encoding.BigEndianUnicode.GetPreamble().Length))
            {
                return Encoding.BigEndianUnicode;
            }

            if (ByteArrayEquals(buffer, Encoding.Unicode.GetPreamble(), Encoding.Unicode.GetPreamble().Length))
            {
                return Encoding.Unicode;
            }

            if (ByteArrayEquals(buffer, Encoding.UTF8.GetPreamble(), Encoding.UTF8.GetPreamble().Length))
            {
                return Encoding.UTF8;
            }

            if (ByteArrayEquals(buffer, Encoding.UTF7.GetPreamble(), Encoding.UTF7.GetPreamble().Length))
            {
                return Encoding.UTF7;
            }

            return href.Utils.EncodingTools.DetectInputCodepage(buffer);
        }

        #endregion

        /// <summary>
        /// True when the character equals one of the tab's configured line ends. An entry longer
        /// than one character, such as a carriage return followed by a line feed, never matches.
        /// </summary>
        private bool isLineEnd(char c)
        {
            return this._mParent._mLogPanel._mTabProperties.mLineEnd.Contains(c.ToString());
        }
    }
}
