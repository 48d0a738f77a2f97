// Stand-in for the Telnet package's PrimS.Telnet.Client (not served for net48): a plain TCP
// client with the members RttTail calls.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrimS.Telnet
{
    public class Client : IDisposable
    {
        private readonly TcpClient mTcp;
        private readonly NetworkStream mStream;
        private readonly CancellationToken mToken;
        private readonly StringBuilder mPending = new StringBuilder();

        /// <summary>Connects at once; throws when the host does not answer.</summary>
        public Client(string host, int port, CancellationToken token)
        {
            mToken = token;
            mTcp = new TcpClient();
            mTcp.Connect(host, port);
            mStream = mTcp.GetStream();
        }

        public bool IsConnected => mTcp != null && mTcp.Connected;

        public async Task WriteLineAsync(string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\n");
            await mStream.WriteAsync(data, 0, data.Length, mToken);
        }

        /// <summary>What arrived up to and including the terminator, or all that came before the timeout ("" if nothing).</summary>
        public async Task<string> TerminatedReadAsync(string terminator, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            var buffer = new byte[4096];
            while (true)
            {
                string pending = mPending.ToString();
                int at = pending.IndexOf(terminator, StringComparison.Ordinal);
                if (at >= 0)
                {
                    mPending.Remove(0, at + terminator.Length);
                    return pending.Substring(0, at + terminator.Length);
                }
                if (DateTime.Now >= end || !IsConnected)
                {
                    mPending.Clear();
                    return pending;
                }
                if (mStream.DataAvailable)
                {
                    int n = await mStream.ReadAsync(buffer, 0, buffer.Length, mToken);
                    if (n == 0)
                    {
                        mTcp.Close();
                        continue;
                    }
                    // Received bytes are decoded straight into text with no Telnet option
                    // handling, unlike PrimS.Telnet, whose client strips and answers IAC
                    // negotiation.
                    mPending.Append(Encoding.UTF8.GetString(buffer, 0, n));
                }
                else
                {
                    if (mTcp.Client.Poll(0, SelectMode.SelectRead) && mTcp.Client.Available == 0)
                    {
                        mTcp.Close();
                        continue;
                    }
                    await Task.Delay(10, mToken);
                }
            }
        }

        public void Dispose()
        {
            mStream?.Dispose();
            mTcp?.Close();
        }
    }
}
