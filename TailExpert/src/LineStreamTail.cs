using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>
    /// The worker of the engines that receive text from a live source (remote file, network,
    /// serial port, event log): a loop that receives chunks, cuts them into lines, and hands the
    /// lines on in batches by the stream thresholds; lines wait while the tab is paused. A lost
    /// source marks the tab disconnected and is opened again a second later.
    /// </summary>
    public abstract class LineStreamTail : TailEngine
    {
        private readonly List<KeyValuePair<string, string>> mLines = new List<KeyValuePair<string, string>>();
        private DateTime mLastFlush = DateTime.Now;
        protected int _mLinesThreshold = 100;
        protected int _mTimeThreshold = 250;
        protected int _mSampleTime = 100;
        protected string _mSource;
        private bool mConnected;
        private bool mFailing;

        protected LineStreamTail(ExtendedTabPage parent) : base(parent)
        {
        }

        public override bool Open(string source, int loadAtStartup, ref Preferences preferences)
        {
            log.Info(">>ENTER<< Open()");
            _mSource = source;
            _mLineCount = 0;
            _mTotalLines = 0;
            _mRemainer = string.Empty;
            _mNumScrollLines = preferences.mGlobalSettings.mNumScrollLines;
            _mLinesThreshold = preferences.mGlobalSettings.mStreamLineThreshold;
            _mTimeThreshold = preferences.mGlobalSettings.mStreamTimeThreshold;
            _mSampleTime = Math.Max(10, preferences.mGlobalSettings.mStreamSampleTime);
            _mWorker = new Thread(run) { IsBackground = true, Name = GetType().Name };
            log.Info("<<EXIT >> Open()");
            return true;
        }

        /// <summary>Opens the source; throws when it cannot be had.</summary>
        protected abstract void Connect();

        /// <summary>Text that arrived within the time given, "" when none did; throws when the source is lost.</summary>
        protected abstract string Receive(int timeout);

        protected abstract void Disconnect();

        protected override void run()
        {
            while (_mContinue)
            {
                try
                {
                    if (!mConnected)
                    {
                        Connect();
                        mConnected = true;
                        mFailing = false;
                        SetConnected(true);
                    }
                    string text = Receive(_mSampleTime);
                    if (!string.IsNullOrEmpty(text))
                    {
                        // The text after the last line end waits for the rest of its line.
                        text = _mRemainer + text;
                        int end = text.LastIndexOf('\n') + 1;
                        _mRemainer = text.Substring(end);
                        var lines = mLines;
                        AddLogLine(_mParent, text.Substring(0, end), ref lines, _mParent._mLogPanel._mTabProperties.mReverseOrder);
                        RunGuard(false);
                    }
                    Flush();
                }
                catch (Exception ex)
                {
                    log.Error("Exception: " + ex.Message);
                    mConnected = false;
                    if (!mFailing)
                    {
                        mFailing = true;
                        SetConnected(false);
                        OnPrintStatusLine(new PrintStatusLineEventArgs(_mParent, _mSource + ": " + ex.Message, 5000));
                    }
                    try
                    {
                        Disconnect();
                    }
                    catch (Exception)
                    {
                    }
                    if (threadStop.WaitOne(1000))
                    {
                        break;
                    }
                }
            }
            Disconnect();
        }

        private void SetConnected(bool connected)
        {
            _mParent.BeginInvoke((MethodInvoker)(() => _mParent.UpdateTabConnectedIndicator(connected)));
        }

        /// <summary>Hands on the waiting lines when there are enough of them or they waited long enough, unless paused.</summary>
        private void Flush()
        {
            if (_Pauzed || mLines.Count == 0)
            {
                return;
            }
            var waited = DateTime.Now - mLastFlush;
            if (mLines.Count <= _mLinesThreshold && waited.TotalMilliseconds <= _mTimeThreshold)
            {
                return;
            }
            mLastFlush = DateTime.Now;
            _mTotalLines += mLines.Count;
            _mLinesPerSecond = mLines.Count / Math.Max(0.001, waited.TotalSeconds);
            _mParent.BeginInvoke((MethodInvoker)(() => _mParent.UpdateTabReceivingIndicator(true)));
            OnTrayIconUpdate(new TrayIconUpdateEventArgs(_mParent, true));
            OnPrintLine(new PrintLineEventArgs(_mParent, this, mLines, 0, _mLinesPerSecond, false));
            mLines.Clear();
        }
    }
}
