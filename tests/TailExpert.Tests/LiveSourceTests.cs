/*
 * Drives the main form against three live sources and checks that what is written from outside
 * arrives as rows in order. The sources are syslog listeners on loopback UDP and TCP ports, a
 * serial port backed by a socat pseudo-terminal pair, and an event log kept in a per-run store.
 * Each test opens a tab through the form, pauses so the source can start listening, then writes
 * from outside. It polls Ui.WaitFor with a long cap until the expected row count appears, and only
 * then compares text. Delivery is asynchronous, so asserting content without the count wait would
 * race the tail engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TailExpert.Tests
{
    public class LiveSourceTests
    {
        [Fact]
        public void SyslogMessagesSentToThePortAreShownInOrder()
        {
            using (var form = Ui.ShowMainForm())
            {
                // Each protocol gets its own port and its own tab, so the two row lists are
                // checked independently.
                var udp = form.SysLogTab("127.0.0.1", 15514, ProtocolType.Udp, false, false, null, Preferences.Side.Any, false, false, false, null);
                var tcp = form.SysLogTab("127.0.0.1", 15515, ProtocolType.Tcp, false, false, null, Preferences.Side.Any, false, false, false, null);
                // A predicate that is never true turns WaitFor into a plain 500 ms pause, giving
                // both listeners time to bind; a datagram sent to a port not yet bound has nowhere
                // to go.
                Ui.WaitFor(() => false, 500);
                using (var sender = new UdpClient())
                {
                    // Each datagram becomes one row, and the leading prefix is kept in the row
                    // text, as the assertions below show.
                    foreach (var message in new[] { "<13>first datagram", "<13>second datagram" })
                    {
                        var data = Encoding.UTF8.GetBytes(message);
                        sender.Send(data, data.Length, "127.0.0.1", 15514);
                    }
                }
                using (var sender = new TcpClient("127.0.0.1", 15515))
                {
                    // Both messages go out in one write separated by newlines, so the TCP tab must
                    // split the stream on line ends to produce two rows.
                    var data = Encoding.UTF8.GetBytes("<13>tcp one\n<13>tcp two\n");
                    sender.GetStream().Write(data, 0, data.Length);
                }
                // Both counts are awaited together, capped at 10 s, before any content is
                // compared.
                Assert.True(Ui.WaitFor(() => Ui.Rows(udp).Length == 2 && Ui.Rows(tcp).Length == 2, 10000));
                Assert.Equal(new[] { "<13>first datagram", "<13>second datagram" }, Ui.Rows(udp));
                Assert.Equal(new[] { "<13>tcp one", "<13>tcp two" }, Ui.Rows(tcp));
            }
        }

        [Fact]
        public void LinesWrittenToTheSerialPortAreShown()
        {
            // A fresh folder per run keeps the pty link names from clashing with other runs.
            var folder = Path.Combine(Path.GetTempPath(), "tailexpert-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // socat joins two pseudo-terminals: the tab opens the app side as its serial port and
            // the test writes to the device side, so socat must be on the PATH.
            using (var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + folder + "/app pty,raw,echo=0,link=" + folder + "/device") { UseShellExecute = false }))
            {
                try
                {
                    // The links appear only once socat is running, so waiting for the device link
                    // avoids opening a path that does not exist yet.
                    Assert.True(Ui.WaitFor(() => File.Exists(folder + "/device"), 5000));
                    using (var form = Ui.ShowMainForm())
                    {
                        var settings = new Preferences.SerialSettings { mPortName = folder + "/app", mBaudRate = 115200 };
                        var tab = form.SerialLogTab(folder + "/app", settings, false, false, null, Preferences.Side.Any, false, false, false, null);
                        Ui.WaitFor(() => false, 500);
                        using (var device = new FileStream(folder + "/device", FileMode.Open, FileAccess.Write))
                        {
                            // a line sent in pieces is one row
                            foreach (var piece in new[] { "boot\nrea", "dy\n" })
                            {
                                // Flushing and pausing 600 ms after each piece makes the bytes
                                // arrive in separate reads, so the tab must hold the partial "rea"
                                // until "dy\n" completes it; piece.Length equals the byte count
                                // only because the text is ASCII.
                                device.Write(Encoding.ASCII.GetBytes(piece), 0, piece.Length);
                                device.Flush();
                                Ui.WaitFor(() => false, 600);
                            }
                        }
                        // On failure the tab's messages are joined into the assertion text to show
                        // what the serial source reported.
                        Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2, 10000), string.Join("|", tab._mLogPanel._mTabProperties.mMessages));
                        Assert.Equal(new[] { "boot", "ready" }, Ui.Rows(tab));
                    }
                }
                finally
                {
                    // Killed in finally so socat does not outlive a failed assertion.
                    socat.Kill();
                }
            }
        }

        [Fact]
        public void EventLogEntriesAreShownThenNewOnes()
        {
            var store = Path.Combine(Path.GetTempPath(), "tailexpert-eventlog-" + Guid.NewGuid().ToString("N"));
            // Points Mono's event log at a per-run local store, so the source and log created
            // below exist only for this run.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            // CreateEventSource throws when the source is already registered, hence the check.
            if (!EventLog.SourceExists("TailTest"))
            {
                EventLog.CreateEventSource("TailTest", "TailLog");
            }
            // Written before the tab opens, so the first row proves that existing entries are read
            // when the tab opens.
            EventLog.WriteEntry("TailTest", "service started", EventLogEntryType.Information);
            using (var form = Ui.ShowMainForm())
            {
                var tab = form.EventLogTab("TailLog", false, Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 1, 10000));
                // Written while the tab is open, proving that new entries are picked up while
                // tailing.
                EventLog.WriteEntry("TailTest", "disk full", EventLogEntryType.Error);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2, 10000));
                // Columns are looked up by key, not position, so the checks hold if the column
                // order changes.
                var lv = tab._mLogPanel._mlistview;
                var row = lv._mItemsCache[1];
                Assert.Equal("Error", row.SubItems[lv.Columns.IndexOfKey("Type")].Text);
                Assert.Equal("TailTest", row.SubItems[lv.Columns.IndexOfKey("Source")].Text);
                Assert.Equal("disk full", row.SubItems[lv.Columns.IndexOfKey("Message")].Text);
            }
        }
    }
}
