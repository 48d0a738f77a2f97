/*
 * Streams SEGGER RTT output from a Telnet server into a log tab, and optionally into a file. Open
 * copies the stream settings, starts the receive timeout timer, connects a PrimS.Telnet Client,
 * sends the RTT channel and address configuration through SendAddress, opens the save file and
 * builds the worker thread that runs run(). run() reads text up to the configured line terminator,
 * splits it into lines with AddLogLine, and raises OnPrintLine in batches sized by a line
 * threshold and a time threshold. An empty read drops the client and reconnects while holding
 * _mMutexStop. Stop clears the client and _mContinue to end the loops, then closes the file and
 * reports progress 100.
 */
using PrimS.Telnet;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using TailExpert;
using static TailExpert.Preferences;

namespace TailExpert
{
    public class RttTail : TailEngine
    {
        private List<string> _mRttLog;
        /// <summary>
        /// Writer for the optional save file. AutoFlush is set when it is created, so each write
        /// reaches the file at once; Stop or the end of run() closes it and sets it to null.
        /// </summary>
        private StreamWriter _sw;
        /// <summary>
        /// Time of the previous pass of the read loop in run(). The difference to now gives the gap
        /// between reads, which is used for the rate and the time threshold.
        /// </summary>
        private DateTime _now;
        private object myCriticalSection;

        public SeggerRttSettings mRttSettings { get; set; }
        /// <summary>
        /// Sleep in milliseconds used while polling a send and after each receive session. run()
        /// also divides 2000 by it to get the reconnect retry count.
        /// </summary>
        private int _mRttSampleTime { get; set; }
        /// <summary>
        /// Batch size that triggers printing. run() resets it to the size of each batch it prints.
        /// </summary>
        private int _mRttLinesThreshold { get; set; }
        /// <summary>
        /// Gap in milliseconds between reads that flushes a non-empty batch. run() moves it up or
        /// down by one after each print.
        /// </summary>
        private int _mRttTimeThreshold { get; set; }
        /// <summary>
        /// Read timeout in milliseconds. It is never below 1000 after Open or UpdateTailSettings.
        /// </summary>
        private int _mRttTimeout { get; set; }
        /// <summary>
        /// Wait between disposing a lost client and building a new one. It starts from the saved
        /// setting and grows by 500 ms with each failed reconnect.
        /// </summary>
        private int _mConnectionDestroyedDelay { get; set; }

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

        private Semaphore _sema = new Semaphore(0, 1);
        /// <summary>
        /// Set true at the start and at the end of run(). Stop keeps looping until this is true and
        /// three seconds have passed.
        /// </summary>
        private bool _mStopped = true;
        private string _mTopic = string.Empty;

        /// <summary>
        /// Lines parsed but not yet printed. AddLogLine fills it, and it is cleared after each
        /// OnPrintLine.
        /// </summary>
        private List<KeyValuePair<string, string>> _logLines = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> mMqttLogMessages = new List<KeyValuePair<string, string>>();


        /// <summary>
        /// Only stores the parent tab; connection and thread setup happen in Open.
        /// </summary>
        public RttTail(ExtendedTabPage parent) : base(parent)
        {
            log.Info(">>ENTER<< MqttLog()");

            _mParent = parent;

            log.Info(">>EXIT << MqttLog()");
        }

        override public void Stop()
        {
            try
            {
                // The outer loop repeats until three seconds from here have passed and _mStopped
                // is true, so Stop always takes at least this long. Each pass nulls mClient, which
                // ends the inner read loop in run(). It also stops the timeout timer, clears
                // _mContinue so run() leaves its outer loop, and pauses output.
                DateTime waitTime = DateTime.Now + new TimeSpan(0, 0, 3);

                while (!_mStopped || DateTime.Now < waitTime)
                {
                    mRttSettings.mClient = null;
                    _mStreamReceiveTimeOutTimer.Stop();
                    _mStreamReceiveTimeOutTimer.Enabled = false;

                    _mContinue = false;
                    _Pauzed = true;
                    DateTime waited = DateTime.Now;
                    // Waits up to three seconds for the base Running flag to drop, yielding the
                    // CPU with Sleep(0) between checks.
                    while (Running)
                    {
                        if ((DateTime.Now - waited) > new TimeSpan(0, 0, 3))
                            break;
                        Thread.Sleep(0);
                    }

                }

                // Here and at the end of run(), the file is closed only when _sw is non-null, and
                // each place sets it to null afterwards.
                if (mRttSettings.mSaveToFile && (_sw != null))
                {
                    _sw.Close();
                    _sw = null;
                }

                /* Notify end of progress indicator */
                Parent._mLogPanel._mProgress = 100;
                // Reports 100 so the progress indicator shows the stream as finished.
                ProgressUpdateEventArgs progressUpdateEventArgs = new ProgressUpdateEventArgs(Parent, Parent._mLogPanel._mProgress);
                OnUpdateProgress(progressUpdateEventArgs);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so Stop does not pass exceptions to its caller.
                log.Error("Exception: " + ex.Message.TrimEnd(new char[] { '\r', '\n' }));
            }
        }

        public override void UpdateTailSettings(Preferences preferences)
        {
            log.Info(">>ENTER<< UpdateTailSettings()");

            // With no global settings nothing changes. Otherwise the thresholds and line limits
            // are reloaded without reconnecting, and the timeout is floored at 1000 ms, so a
            // setting of 200 gives 1000.
            if (preferences.mGlobalSettings != null)
            {
                _mRttLinesThreshold = preferences.mGlobalSettings.mStreamLineThreshold;
                _mRttTimeThreshold = preferences.mGlobalSettings.mStreamTimeThreshold;
                _mRttSampleTime = preferences.mGlobalSettings.mStreamSampleTime;
                _mRttTimeout = Math.Max(1000, preferences.mGlobalSettings.mStreamReceiveTimeout);
                _mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
                _mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;

                RunGuard(false);
            }

            log.Info("<<EXIT >> UpdateTailSettings()");
        }

        private void SendAddress(SeggerRttSettings rttSettings)
        {
            Task t = null;

            try
            {
                string address = string.Empty;
                bool singleaddress = true;
                // In manual mode the address text decides the command. Two hex numbers separated
                // by whitespace give a search range, one hex number gives a single address, and
                // anything else only shows a status message and sends nothing.
                if (!rttSettings.mAuto)
                {
                    /*
                     *\sSpecifies an address range in the form of <address> <size>. Default is "0x20000000 0x00010000"
                     *SetRTTBufSize <size> [<ChannelMask>] \sSets the size of the RTT buffers on the target, shared among channels per <ChannelMask> (optional, defaults to 0).
                     *SetRTTBufferAddr <addr> \sSets the address of the RTT buffers on the target. (Do not run while a J - Link connection is established!)
                     *SetRTTMode <Mode> \sSets the RTT mode that the target uses, 0 = non - blocking(default), 1 = blocking.
                     *SetRTTSearchRanges <Range> \sSets the range(s) used to search for the SEGGER_RTT control block.
                     */

                    Match mr = Regex.Match(rttSettings.mRTTAddress, @"(0{0,1}[xX]{0,1}[A-Fa-f0-9]+\s+0{0,1}[xX]{0,1}[A-Fa-f0-9]+)", RegexOptions.ExplicitCapture);
                    // The first pattern needs whitespace between the two numbers. "0x20000000
                    // 0x00010000" matches as a range, while "0x1000,0x500" fails here, and the
                    // single-address pattern below then takes only 0x1000.
                    if (!mr.Success)
                    {
                        mr = Regex.Match(rttSettings.mRTTAddress, @"(0{0,1}[xX]{0,1}[A-Fa-f0-9]+)", RegexOptions.ExplicitCapture);
                        if (!mr.Success)
                        {
                            // mr stays unsuccessful on this path, so the send below is skipped.
                            PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, "RttBlock address not correctly specified, <address><length> e.g. 0x1000,0x500", 2000);
                            OnPrintStatusLine(printStatusLineEventArgs);
                        }
                        else
                        {
                            address = mr.Groups[0].Value;
                        }
                    }
                    else
                    {
                        // With ExplicitCapture the unnamed group does not capture, so the whole
                        // match in group 0 holds both numbers.
                        singleaddress = false;
                        address = mr.Groups[0].Value;
                        for (int i = 1; i < mr.Groups.Count; i++)
                            address += ", " + mr.Groups[i].Value;
                    }

                    if (mr.Success)
                    {
                        // Example: channel 0 with the single address 0x20000000 sends
                        // "$$SEGGER_TELNET_ConfigStr=RTTCh;0;SetRTTAddr 0x20000000;". The range
                        // form uses SetRTTSearchRanges instead.
                        t = Task.Run(async () => { await rttSettings.mClient.WriteLineAsync("$$SEGGER_TELNET_ConfigStr=RTTCh;" + rttSettings.mChannel.ToString() + ";" + (singleaddress ? ("SetRTTAddr " + address + ";") : ("SetRTTSearchRanges " + address + ";"))); });
                        // The calling thread blocks until the write task completes, sleeping the
                        // sample time between checks.
                        while (!t.IsCompleted)
                        {
                            Thread.Sleep(_mRttSampleTime);
                        }
                    }
                }
                else
                {
                    // In auto mode only the channel is configured; no address or range is sent.
                    t = Task.Run(async () => { await rttSettings.mClient.WriteLineAsync("$$SEGGER_TELNET_ConfigStr=RTTCh;" + rttSettings.mChannel.ToString() + ";"); });
                    while (!t.IsCompleted)
                    {
                        // This wait uses the global sample time from Preferences.Instance rather
                        // than _mRttSampleTime.
                        Thread.Sleep(Preferences.Instance.mGlobalSettings.mStreamSampleTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so Open and the reconnect path carry on
                // either way.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }
        public override bool Open(string topic, int loadAtStartup, ref Preferences preferences)
        {
            log.Info(">>ENTER<< Open()");

            // Loading stays true for the whole call and is cleared just before returning, whether
            // the connection succeeded or not.
            Loading = true;

            // Output starts paused. run() keeps collecting lines but prints threshold batches only
            // once _Pauzed is cleared.
            _Pauzed = true;
            // Clears any partial line left from a previous session so it is not joined to the
            // first new read.
            _mRemainer = string.Empty;
            _mTopic = topic;

            _mLineCount = 0;
            _mTotalLines = 0;

            if (preferences.mGlobalSettings != null)
            {
                // These are the same settings UpdateTailSettings loads, read again here so a new
                // session starts from the current preferences.
                _mRttLinesThreshold = preferences.mGlobalSettings.mStreamLineThreshold;
                _mRttTimeThreshold = preferences.mGlobalSettings.mStreamTimeThreshold;
                _mRttSampleTime = preferences.mGlobalSettings.mStreamSampleTime;
                _mRttTimeout = Math.Max(1000, preferences.mGlobalSettings.mStreamReceiveTimeout);
                _mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
                _mCharsPerLine = preferences.mGlobalSettings.mMaxLineLength;

                RunGuard(false);

                // The receive timeout timer starts with the preload interval and calls
                // receiveTimeOutTimer_Tick on each tick.
                _mStreamReceiveTimeOutTimer.Interval = cTimeOutTimerPreload;
                _mStreamReceiveTimeOutTimer.Enabled = true;
                _mStreamReceiveTimeOutTimer.Tick += new System.EventHandler(receiveTimeOutTimer_Tick); // Everytime timer ticks, receiveTimeOutTimer_Tick will be called
                _mStreamReceiveTimeOutTimer.Start();
            }

            bool running = false;

            // Clears any previous client before connecting, so a failed connect leaves mClient
            // null.
            mRttSettings.mClient = null;

            // Reconnect timing starts from the delay saved in the settings, which run() updates
            // after a successful reconnect.
            _mConnectionDestroyedDelay = mRttSettings.mConnectionDestroyedDelay;

            try
            {
                // Connects with a token that cannot be cancelled. IsConnected is checked next, and
                // only a connected client leads to configuration, the save file and the worker.
                mRttSettings.mClient = new Client(
                    mRttSettings.mHost,
                    mRttSettings.mPort,
                    new CancellationToken()
                );

                if (mRttSettings.mClient.IsConnected)
                {

                    SendAddress(mRttSettings);

                    /* Check to see if we have to save received data to file */
                    if (mRttSettings.mSaveToFile && !string.IsNullOrEmpty(mRttSettings.mSaveFileName))
                    {
                        // A save file that cannot be opened is logged, and receiving continues
                        // without it.
                        try
                        {
                            _sw = new StreamWriter(mRttSettings.mSaveFileName, mRttSettings.mAppend);
                            _sw.AutoFlush = true;
                        }
                        catch (Exception ex)
                        {
                            log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                        }
                    }

                    /* Create the worker thread */
                    _mWorker = new Thread(new ThreadStart(run));
                    // As a background thread, the worker does not keep the process alive once the
                    // foreground threads end.
                    _mWorker.IsBackground = true;
                    _mWorker.Priority = ThreadPriority.AboveNormal;

                    // Open returns true only on this path.
                    running = true;
                }
            }
            catch (InvalidOperationException ex)
            {
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                MessageBox.Show(ex.Message, "Invalid operation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Both failure paths stop the timeout timer, so it does not keep firing for a
                // stream that never connected.
                _mStreamReceiveTimeOutTimer.Stop();
                _mStreamReceiveTimeOutTimer.Enabled = false;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                MessageBox.Show(ex.Message, "Invalid operation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                _mStreamReceiveTimeOutTimer.Stop();
                _mStreamReceiveTimeOutTimer.Enabled = false;
            }

            log.Info("<<EXIT >> Open()");

            Loading = false;

            return running;
        }

        /// <summary>
        /// Call back to verify the server certificate
        /// </summary>
        public bool remoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when the TLS policy check reported no errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Call back to verify/select the client certificate
        /// </summary>
        public bool localCertificateSelectionCallback(object sender, string targetHost, System.Security.Cryptography.X509Certificates.X509CertificateCollection certificates, System.Security.Cryptography.X509Certificates.X509Certificate localCertificate, string[] acceptableUsers)
        {
            // Returns true for every call.
            return true;
        }

        protected override void run()
        {
            /* Create a short lived status message, update the panel to reflect changes */
            int exceededTimeCountMax = 2 * 1000 / _mRttSampleTime; // 2 seconds
            // Counts down by one per failed reconnect. With a 50 ms sample time the maximum is
            // 2000/50 = 40, so the lost-connection message appears on the 41st failed reconnect
            // and the count restarts.
            int exceededTimeCount = exceededTimeCountMax;

            /* See how often the receive thread has been preempted */
            DateTime lastPreempted = DateTime.Now;

            // An empty format list is only logged; reading continues.
            if (Preferences.Instance.mGlobalSettings.mLogFormatProperties.Count == 0)
            {
                log.Error("**** mLogFormatProperties.Count == 0  => logFormat has been trunkated");
            }

            /* Get current timestamp */
            _now = DateTime.Now;

            _logLines.Clear();

            _mStopped = true;
            bool reconnect = false;
            // Each outer pass is one receive session: read until the link drops, flush the pending
            // lines, sleep, then reconnect if the session ended on an empty read.
            while (_mContinue)
            {
                try
                {
                    DateTime oldNow = _now - (new TimeSpan(1, 0, 0));

                    TimeSpan timeDelta = new TimeSpan(0);
                    // Stop ends this loop by nulling mRttSettings.mClient; _mContinue is not
                    // checked until the session ends.
                    while (mRttSettings.mClient != null && mRttSettings.mClient.IsConnected)
                    {
                        // timeDelta is the gap since the previous pass, which includes the
                        // blocking time of that read. It is not the time since the last print.
                        timeDelta = DateTime.Now - _now;

                        _now = DateTime.Now;
                        double deltaMs = timeDelta.TotalMilliseconds;

                        // Blocks the worker until the first character of mLineEnd arrives or the
                        // timeout passes. 10000 ticks make one millisecond, so a 1000 ms timeout
                        // becomes one second.
                        string line = Task.Run(async () => { return (await mRttSettings.mClient.TerminatedReadAsync(mRttSettings.mLineEnd[0], new TimeSpan(10000 * _mRttTimeout))); }).Result;

                        /* Save received data to file */
                        if (mRttSettings.mSaveToFile && !string.IsNullOrEmpty(line) && (_sw != null))
                            _sw.Write(line);

                        TimeSpan ts = _now - oldNow;

                        if (!string.IsNullOrEmpty(line))
                        {
                            reconnect = false;
                            // NUL characters are trimmed from both ends, and the unfinished tail
                            // kept from the last read is put in front. Whatever AddLogLine returns
                            // becomes the new tail for the next read.
                            line = _mRemainer + line.TrimStart(new char[] { '\0' }).TrimEnd(new char[] { '\0' });
                            _mRemainer = AddLogLine(_mParent, line, ref _logLines, _mParent._mLogPanel._mTabProperties.mReverseOrder);
                        }
                        else
                        {
                            // An empty or null read ends the session and marks it for
                            // reconnection.
                            reconnect = true;
                            break; // Don't stay in this while loop and try to reconnect
                        }

                        if (_logLines != null)
                        {
                            // The rate is pending lines over the gap in seconds: 30 lines after a
                            // 500 ms gap gives 60 lines per second.
                            _mLinesPerSecond = _logLines.Count / (timeDelta.TotalMilliseconds / 1000.0);

                            RunGuard(false);

                            // While paused, lines pile up and are printed only by the flush after
                            // the session. Otherwise a batch prints when it holds more lines than
                            // the line threshold, or holds any lines and the gap since the
                            // previous read exceeds the time threshold. With a line threshold of
                            // 100, it prints at 101 lines, or at one line after a long enough gap.
                            if (!_Pauzed)
                            {
                                /* Check to see if we have to break into the receive loop to display data */
                                if ((_logLines.Count > _mRttLinesThreshold) ||
                                    ((_logLines.Count > 0) && (timeDelta.TotalMilliseconds > _mRttTimeThreshold)))
                                {

                                    /* Add to total number of lines received */
                                    _mTotalLines += _logLines.Count;

                                    // BeginInvoke queues the indicator change on the UI thread
                                    // without waiting, so the worker goes straight on to printing.
                                    _mParent.BeginInvoke((MethodInvoker)delegate ()
                                    {
                                        _mParent.UpdateTabReceivingIndicator(true);
                                    });

                                    /* Notify subscribers: update tray icon */
                                    TrayIconUpdateEventArgs trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(_mParent, true);
                                    OnTrayIconUpdate(trayIconUpdateEventArgs);

                                    /* Print the lines */
                                    PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, _logLines, 0, _mLinesPerSecond, false);
                                    // The same _logLines list is handed to subscribers; it is
                                    // cleared below, after the thresholds are adjusted.
                                    OnPrintLine(printLineEventArgs);

                                    _mParent.BeginInvoke((MethodInvoker)delegate ()
                                    {
                                        _mParent.UpdateTabReceivingIndicator(false);
                                    });

                                    trayIconUpdateEventArgs = new TrayIconUpdateEventArgs(_mParent, false);
                                    OnTrayIconUpdate(trayIconUpdateEventArgs);

                                    // The thresholds follow the batch just printed, so the list is
                                    // cleared after them.
                                    _mRttTimeThreshold += (_logLines.Count > _mRttLinesThreshold) ? 1 : -1;
                                    // Example: a threshold of 100 and a batch of 150 raise the
                                    // time threshold by one and set the line threshold to 150. A
                                    // batch of 3 printed because of the gap lowers the time
                                    // threshold by one and sets the line threshold to 3.
                                    _mRttLinesThreshold += _logLines.Count - _mRttLinesThreshold;
                                    _logLines.Clear();

                                }
                            }
                        }
                    }

                    /* Check to see if we have lines left to display */
                    if (_logLines.Count > 0)
                    {
                        /* Print the lines */
                        PrintLineEventArgs printLineEventArgs = new PrintLineEventArgs(_mParent, this, _logLines, 0, _mLinesPerSecond, false);
                        // Lines still pending when the session ends are printed even while paused.
                        OnPrintLine(printLineEventArgs);
                        _logLines.Clear();
                    }

                    /* Sleep for a while to buffer data in. (Assuming a terminated read above) */
                    Thread.Sleep(_mRttSampleTime);

                    /* Check reconnect 
                         The assumption that is made is that we are lost. Also in case we are properly 'idle' */
                    if (_mContinue && reconnect)
                    {
                        /* Stop any write in the timer events */
                        _mMutexStop.WaitOne();
                        // The old client is disposed and cleared before the delay, so
                        // mRttSettings.mClient is null during the wait.
                        try
                        {
                            /* Cleanup */
                            if (mRttSettings.mClient != null)
                                mRttSettings.mClient.Dispose();
                            mRttSettings.mClient = null;

                            Thread.Sleep(_mConnectionDestroyedDelay);

                            /* Try to reconnect */
                            mRttSettings.mClient = new Client(
                                mRttSettings.mHost,
                                mRttSettings.mPort,
                                new CancellationToken()
                            );

                            /* If OK, resend command */
                            if ((mRttSettings.mClient != null) && mRttSettings.mClient.IsConnected)
                            {
                                // After the configuration is resent, a client that is still
                                // connected has the current delay stored and the settings copied
                                // to the tab's properties for later use. A dropped client makes
                                // the next delay longer instead.
                                SendAddress(mRttSettings);

                                /* Check after set address, but in case we are a server e.g. device we cannot check this before the command is send */
                                if ((mRttSettings.mClient == null) || !mRttSettings.mClient.IsConnected)
                                {
                                    // Each failure lengthens the next wait by 500 ms. With a
                                    // maximum of 40, the first failure sets 500, the second 1000
                                    // and the third 1500, since the count drops by one after each.
                                    _mConnectionDestroyedDelay = 500 + 500 * (exceededTimeCountMax - exceededTimeCount);

                                    if (--exceededTimeCount < 0)
                                    {
                                        exceededTimeCount = exceededTimeCountMax;

                                        /* Notify user that we lost our connection */
                                        PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, "Rtt connection Lost", 5000);
                                        OnPrintStatusLine(printStatusLineEventArgs);
                                    }
                                }
                                else
                                {
                                    /* Save our latest delay */
                                    mRttSettings.mConnectionDestroyedDelay = _mConnectionDestroyedDelay;

                                    /* To be used in a new connection */
                                    _mParent._mLogPanel._mTabProperties.mSeggerRttSettings.CopyFrom(mRttSettings);
                                }

                                /* Check to see if we have to save received data to file */
                                if ((_sw == null) && mRttSettings.mSaveToFile && !string.IsNullOrEmpty(mRttSettings.mSaveFileName))
                                {
                                    // Reopens the save file if it is not open, for example when
                                    // opening it failed earlier. The append setting decides
                                    // whether the old contents are kept.
                                    try
                                    {
                                        _sw = new StreamWriter(mRttSettings.mSaveFileName, mRttSettings.mAppend);
                                        _sw.AutoFlush = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                                    }
                                }
                            }
                            /* Reconnection done */
                        }
                        finally
                        {
                            // Released even when the new client cannot be built.
                            _mMutexStop.ReleaseMutex();
                        }
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                    /* Notify user that we lost our connection */
                    PrintStatusLineEventArgs printStatusLineEventArgs = new PrintStatusLineEventArgs(_mParent, "Rtt connection Lost", 5000);
                    // A socket error ends only this pass; the outer loop keeps running while
                    // _mContinue is set.
                    OnPrintStatusLine(printStatusLineEventArgs);

                }
                catch (Exception ex)
                {
                    // Any other error is logged, and the outer loop tries again.
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }
            }

            // The file is closed here only if Stop has not already closed it.
            if (mRttSettings.mSaveToFile && (_sw != null))
            {
                _sw.Close();
                _sw = null;
            }

            _mStopped = true;
        }
    }
}
