using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TailExpert
{
    /// <summary>Receives syslog messages on the tab's port: one line per UDP datagram, or the lines each TCP connection sends.</summary>
    public class SysLogTail : LineStreamTail
    {
        private UdpClient mUdp;
        private TcpListener mListener;
        private readonly Dictionary<TcpClient, StringBuilder> mConnections = new Dictionary<TcpClient, StringBuilder>();

        public SysLogTail(ExtendedTabPage parent) : base(parent)
        {
        }

        protected override void Connect()
        {
            var properties = _mParent._mLogPanel._mTabProperties;
            var address = IPAddress.TryParse(_mSource, out var parsed) ? parsed : IPAddress.Any;
            if (properties.mProtocol == ProtocolType.Tcp)
            {
                mListener = new TcpListener(address, properties.mNetworkPort);
                mListener.Start();
            }
            else
            {
                mUdp = new UdpClient(new IPEndPoint(address, properties.mNetworkPort));
            }
        }

        protected override string Receive(int timeout)
        {
            var encoding = _mEncoding ?? Encoding.UTF8;
            if (mUdp != null)
            {
                if (!mUdp.Client.Poll(timeout * 1000, SelectMode.SelectRead))
                {
                    return string.Empty;
                }
                IPEndPoint sender = null;
                return encoding.GetString(mUdp.Receive(ref sender)).TrimEnd('\r', '\n', '\0') + "\n";
            }
            while (mListener.Pending())
            {
                mConnections[mListener.AcceptTcpClient()] = new StringBuilder();
            }
            var text = new StringBuilder();
            foreach (var connection in mConnections.ToList())
            {
                var socket = connection.Key.Client;
                if (socket.Available > 0)
                {
                    var buffer = new byte[socket.Available];
                    int n = socket.Receive(buffer);
                    connection.Value.Append(encoding.GetString(buffer, 0, n));
                }
                else if (socket.Poll(0, SelectMode.SelectRead))
                {
                    // closed by the sender: its last line ends here
                    if (connection.Value.Length > 0)
                    {
                        connection.Value.Append('\n');
                    }
                    connection.Key.Close();
                    mConnections.Remove(connection.Key);
                }
                string pending = connection.Value.ToString();
                int end = pending.LastIndexOf('\n');
                if (end >= 0)
                {
                    text.Append(pending, 0, end + 1);
                    connection.Value.Remove(0, end + 1);
                }
            }
            if (text.Length == 0)
            {
                threadStop.WaitOne(timeout);
            }
            return text.ToString();
        }

        protected override void Disconnect()
        {
            mUdp?.Close();
            mUdp = null;
            mListener?.Stop();
            mListener = null;
            foreach (var connection in mConnections.Keys)
            {
                connection.Close();
            }
            mConnections.Clear();
        }
    }
}
