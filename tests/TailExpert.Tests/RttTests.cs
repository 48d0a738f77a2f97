/*
 * Checks the RTT tab against a Python script that serves lines on a fixed loopback port and prints
 * each config string a client sends. Probe starts that script with a line file in its own folder
 * and collects the printed configs. Settings builds tab settings that search automatically when no
 * address is given. The tests check that streamed lines become rows, and that the config string
 * sent on connect names the channel and either one address or a search range. They also check that
 * a dropped connection is made again, so rows continue after the server restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Xunit;

namespace TailExpert.Tests
{
    public class RttTests
    {
        /// <summary>stubs/rtt/rtt-server.py on a loopback port, streaming the given lines over and over; Configs are the config lines it got.</summary>
        private sealed class Probe : LocalHost
        {
            public const int Port = 19031;
            /// <summary>
            /// Filled by the output event handler, which adds to it under a lock on the list.
            /// </summary>
            public readonly List<string> Configs = new List<string>();

            public Probe(params string[] lines)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllLines(Folder + "/lines", lines);
                // The script path is resolved from the test binary folder up to the repository's
                // stubs folder; the port and the line file are passed as arguments.
                Start("python3", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/rtt/rtt-server.py")) + " " + Port + " " + Folder + "/lines", Port);
                mProcess.OutputDataReceived += (s, e) =>
                {
                    // Only output lines with this prefix are kept, with the prefix cut off.
                    if (e.Data != null && e.Data.StartsWith("client config: "))
                    {
                        lock (Configs)
                        {
                            Configs.Add(e.Data.Substring("client config: ".Length));
                        }
                    }
                };
                // Starts event-based reading of the output; the handler is attached first so no
                // line is raised before it exists.
                mProcess.BeginOutputReadLine();
            }
        }

        private static Preferences.SeggerRttSettings Settings(int port, string address)
        {
            // Auto is on exactly when the address is null or empty.
            return new Preferences.SeggerRttSettings { mHost = "127.0.0.1", mPort = port, mChannel = 1, mAuto = string.IsNullOrEmpty(address), mRTTAddress = address, mConnectionDestroyedDelay = 200 };
        }

        [Fact]
        public void StreamedLinesAreShownAndTheConfigStringNamesChannelAndAddress()
        {
            using (var probe = new Probe("boot ok", "tick 1"))
            {
                using (var form = Ui.ShowMainForm())
                {
                    var tab = form.RttLogTab(Settings(Probe.Port, "0x20000000"), Preferences.Side.Any, false);
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length >= 2, 10000));
                    // Only the first two rows are compared, because the server repeats the lines.
                    Assert.Equal(new[] { "boot ok", "tick 1" }, new[] { Ui.Rows(tab)[0], Ui.Rows(tab)[1] });
                    Assert.True(Ui.WaitFor(() => probe.Configs.Count == 1));
                    Assert.Equal("$$SEGGER_TELNET_ConfigStr=RTTCh;1;SetRTTAddr 0x20000000;", probe.Configs[0]);
                }
                using (var form = Ui.ShowMainForm())
                {
                    // An address followed by a second value is sent as search ranges instead of a
                    // single address.
                    form.RttLogTab(Settings(Probe.Port, "0x20000000 0x10000"), Preferences.Side.Any, false);
                    Assert.True(Ui.WaitFor(() => probe.Configs.Count == 2, 10000));
                    Assert.Equal("$$SEGGER_TELNET_ConfigStr=RTTCh;1;SetRTTSearchRanges 0x20000000 0x10000;", probe.Configs[1]);
                }
            }
        }

        [Fact]
        public void DroppedConnectionIsMadeAgainAndLinesContinue()
        {
            using (var form = Ui.ShowMainForm())
            {
                ExtendedTabPage tab;
                // Disposing this probe ends its server while the tab stays open.
                using (new Probe("first"))
                {
                    tab = form.RttLogTab(Settings(Probe.Port, null), Preferences.Side.Any, false);
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length > 0, 10000));
                }
                // A new server on the same port, which the tab must reconnect to by itself.
                using (var probe = new Probe("second"))
                {
                    Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Contains("second"), 15000));
                    // The row from the first connection is kept.
                    Assert.Equal("first", Ui.Rows(tab)[0]);
                    Assert.True(Ui.WaitFor(() => probe.Configs.Count > 0));
                    // Auto settings send only the channel, with no address part.
                    Assert.Equal("$$SEGGER_TELNET_ConfigStr=RTTCh;1;", probe.Configs[0]);
                }
            }
        }
    }
}
