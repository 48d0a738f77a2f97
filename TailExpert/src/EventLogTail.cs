/*
 * Polls an event log and turns its entries into tab-separated text lines: Connect opens the log
 * named by _mSource, Receive returns every entry from mNext onward and advances mNext, and
 * Disconnect releases the log.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace TailExpert
{
    /// <summary>Shows an event log: its entries first, then those written later, as time, type, source and message.</summary>
    public class EventLogTail : LineStreamTail
    {
        private EventLog mLog;
        private int mNext;

        public EventLogTail(ExtendedTabPage parent) : base(parent)
        {
        }

        protected override void Connect()
        {
            mLog = new EventLog(_mSource);
            mNext = 0;
        }

        protected override string Receive(int timeout)
        {
            var entries = mLog.Entries;
            // A count below mNext means the log has shrunk, for example by clearing: with mNext 3
            // and one entry left, reading restarts at entry 0.
            if (entries.Count < mNext)
            {
                mNext = 0;
            }
            var text = new StringBuilder();
            for (; mNext < entries.Count; mNext++)
            {
                var entry = entries[mNext];
                // Line breaks in the message become spaces so each entry stays one line.
                text.Append(entry.TimeGenerated.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append('\t')
                    .Append(entry.EntryType).Append('\t')
                    .Append(entry.Source).Append('\t')
                    .Append(entry.Message.Replace("\r", " ").Replace("\n", " ")).Append('\n');
            }
            if (text.Length == 0)
            {
                // With nothing new, waits up to timeout on threadStop before returning the empty
                // string; this paces the polling, and the wait ends early when that handle is
                // signalled.
                threadStop.WaitOne(timeout);
            }
            return text.ToString();
        }

        protected override void Disconnect()
        {
            mLog?.Dispose();
            mLog = null;
        }
    }
}
