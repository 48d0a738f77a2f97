using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TailExpert.Tests
{
    public class RttTests
    {
        /// <summary>A J-Link RTT telnet port on loopback: per connection it reads the config line, then sends the given lines.</summary>
        private sealed class FakeProbe : System.IDisposable
        {
            private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Configs = new List<string>();
            public int Port => ((IPEndPoint)mListener.LocalEndpoint).Port;

            public FakeProbe(params string[][] connections)
            {
                mListener.Start();
                new Thread(() =>
                {
                    try
                    {
                        foreach (var lines in connections)
                        {
                            using (var client = mListener.AcceptTcpClient())
                            {
                                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                                lock (Configs)
                                {
                                    Configs.Add(reader.ReadLine());
                                }
                                var data = Encoding.ASCII.GetBytes(string.Join("\n", lines) + "\n");
                                client.GetStream().Write(data, 0, data.Length);
                                Thread.Sleep(300);
                            }
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                mListener.Stop();
            }
        }

        private static Preferences.SeggerRttSettings Settings(int port, string address)
        {
            return new Preferences.SeggerRttSettings { mHost = "127.0.0.1", mPort = port, mChannel = 1, mAuto = string.IsNullOrEmpty(address), mRTTAddress = address, mConnectionDestroyedDelay = 200 };
        }

        [Fact]
        public void StreamedLinesAreShownAndTheConfigStringNamesChannelAndAddress()
        {
            using (var probe = new FakeProbe(new[] { "boot ok", "tick 1" }, new[] { "tick 2" }))
            using (var form = Ui.ShowMainForm())
            {
                var tab = form.RttLogTab(Settings(probe.Port, "0x20000000"), Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length >= 2, 10000));
                Assert.Equal(new[] { "boot ok", "tick 1" }, new[] { Ui.Rows(tab)[0], Ui.Rows(tab)[1] });
                Assert.Equal("$$SEGGER_TELNET_ConfigStr=RTTCh;1;SetRTTAddr 0x20000000;", probe.Configs[0]);
            }
            using (var probe = new FakeProbe(new[] { "range" }))
            using (var form = Ui.ShowMainForm())
            {
                form.RttLogTab(Settings(probe.Port, "0x20000000 0x10000"), Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => probe.Configs.Count > 0, 10000));
                Assert.Equal("$$SEGGER_TELNET_ConfigStr=RTTCh;1;SetRTTSearchRanges 0x20000000 0x10000;", probe.Configs[0]);
            }
        }

        [Fact]
        public void DroppedConnectionIsMadeAgainAndLinesContinue()
        {
            using (var probe = new FakeProbe(new[] { "first" }, new[] { "second" }))
            using (var form = Ui.ShowMainForm())
            {
                var tab = form.RttLogTab(Settings(probe.Port, null), Preferences.Side.Any, false);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2, 15000));
                Assert.Equal(new[] { "first", "second" }, Ui.Rows(tab));
                Assert.Equal(2, probe.Configs.Count);
                Assert.Equal("$$SEGGER_TELNET_ConfigStr=RTTCh;1;", probe.Configs[1]);
            }
        }
    }
}
