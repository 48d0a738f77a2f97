using System;
using System.IO;
using System.Linq;
using System.Text;
using Renci.SshNet;

namespace TailExpert
{
    /// <summary>Tails a remote file over SFTP: its last lines first, then what is appended to it.</summary>
    public class SftpTail : LineStreamTail
    {
        private SftpClient mClient;
        private long mPosition = -1;

        public SftpTail(ExtendedTabPage parent) : base(parent)
        {
        }

        /// <summary>Connects; the first time it reads the last lines of the file.</summary>
        protected override void Connect()
        {
            mClient = Forms.SftpBrowserForm.CreateClient(_mParent._mLogPanel._mTabProperties.mSftpCredentials);
            mClient.Connect();
            if (mPosition < 0)
            {
                long size = mClient.GetAttributes(_mSource).Size;
                long from = _mNumScrollLines > 0 ? Math.Max(0, size - (long)_mNumScrollLines * Preferences.Instance.mGlobalSettings.mMaxLineLength) : 0;
                string history = Read(from, size);
                if (from > 0)
                {
                    history = history.Substring(history.IndexOf('\n') + 1);
                }
                var lines = history.Split('\n');
                if (_mNumScrollLines > 0 && lines.Length > _mNumScrollLines + 1)
                {
                    history = string.Join("\n", lines.Skip(lines.Length - _mNumScrollLines - 1));
                }
                mPosition = size;
                mPendingHistory = history;
            }
        }

        private string mPendingHistory;

        private string Read(long from, long to)
        {
            if (to <= from)
            {
                return string.Empty;
            }
            using (var stream = mClient.OpenRead(_mSource))
            {
                stream.Seek(from, SeekOrigin.Begin);
                var buffer = new byte[to - from];
                int read = 0;
                while (read < buffer.Length)
                {
                    int n = stream.Read(buffer, read, buffer.Length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                return (_mEncoding ?? Encoding.UTF8).GetString(buffer, 0, read);
            }
        }

        /// <summary>What was appended to the file since the last look; a shorter file is read again from its start.</summary>
        protected override string Receive(int timeout)
        {
            if (mPendingHistory != null)
            {
                string history = mPendingHistory;
                mPendingHistory = null;
                return history;
            }
            if (threadStop.WaitOne(Math.Max(timeout, Preferences.Instance.mGlobalSettings.mFileSampleTime)))
            {
                return string.Empty;
            }
            long size = mClient.GetAttributes(_mSource).Size;
            if (size < mPosition)
            {
                mPosition = 0;
            }
            string text = Read(mPosition, size);
            mPosition = size;
            return text;
        }

        protected override void Disconnect()
        {
            if (mClient != null)
            {
                if (mClient.IsConnected)
                {
                    mClient.Disconnect();
                }
                mClient.Dispose();
                mClient = null;
            }
        }
    }
}
