// Stand-in for the MQTTnet package (the versions served target net8+ only): a small MQTT 3.1.1
// client over TCP with the v4-shaped members the program calls. CONNECT (clean session,
// optional user/password), SUBSCRIBE, PUBLISH receive (QoS 0 and 1 with PUBACK), PINGREQ
// keep-alive, UNSUBSCRIBE and DISCONNECT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
    }

    public class MqttTopicFilter
    {
        public string Topic { get; set; }
    }

    public class MqttTopicFilterBuilder
    {
        private readonly MqttTopicFilter mFilter = new MqttTopicFilter();

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            mFilter.Topic = topic;
            return this;
        }

        public MqttTopicFilter Build()
        {
            return mFilter;
        }
    }

    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message) : base(message) { }
    }
}

namespace MQTTnet.Client
{
    public class MqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public string Host { get; set; }
        public int Port { get; set; } = 1883;
        public string WebSocketUri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool CleanSession { get; set; } = true;
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions mOptions = new MqttClientOptions();

        public MqttClientOptionsBuilder WithClientId(string id) { mOptions.ClientId = id; return this; }
        public MqttClientOptionsBuilder WithTcpServer(string host, int port) { mOptions.Host = host; mOptions.Port = port; return this; }
        public MqttClientOptionsBuilder WithWebSocketServer(string uri) { mOptions.WebSocketUri = uri; return this; }
        public MqttClientOptionsBuilder WithCredentials(string user, string password) { mOptions.Username = user; mOptions.Password = password; return this; }
        public MqttClientOptionsBuilder WithCleanSession(bool clean = true) { mOptions.CleanSession = clean; return this; }
        public MqttClientOptions Build() { return mOptions; }
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public bool ClientWasConnected { get; }

        public MqttClientDisconnectedEventArgs(bool wasConnected)
        {
            ClientWasConnected = wasConnected;
        }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessage ApplicationMessage { get; }

        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage message)
        {
            ApplicationMessage = message;
        }
    }

    public interface IMqttClient : IDisposable
    {
        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        bool IsConnected { get; }
        MqttClientOptions Options { get; }
        Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default);
        Task SubscribeAsync(MqttTopicFilter filter, CancellationToken cancellationToken = default);
        Task UnsubscribeAsync(string topic, CancellationToken cancellationToken = default);
        Task DisconnectAsync();
    }

    public class MqttClient : IMqttClient
    {
        private TcpClient mTcp;
        private Stream mStream;
        private readonly SemaphoreSlim mWriteLock = new SemaphoreSlim(1, 1);
        private readonly Dictionary<ushort, TaskCompletionSource<byte[]>> mPending = new Dictionary<ushort, TaskCompletionSource<byte[]>>();
        private TaskCompletionSource<byte[]> mConnAck;
        private ushort mPacketId;
        private Timer mKeepAlive;
        private volatile bool mConnected;

        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        public bool IsConnected => mConnected;
        public MqttClientOptions Options { get; private set; }

        public async Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default)
        {
            Options = options;
            if (options.Host == null)
            {
                // Only TCP is supported here: options built with WithWebSocketServer fail with
                // MqttCommunicationException, while MQTTnet can connect over WebSocket as well.
                throw new MqttCommunicationException("This client connects over TCP only: " + options.WebSocketUri);
            }
            mTcp = new TcpClient();
            // An unreachable or refusing host comes out of this call as the raw SocketException,
            // whereas MQTTnet wraps socket errors in MqttCommunicationException.
            await mTcp.ConnectAsync(options.Host, options.Port);
            mStream = mTcp.GetStream();
            mConnAck = new TaskCompletionSource<byte[]>();
            var reader = Task.Run(ReadLoop);

            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            byte flags = (byte)(options.CleanSession ? 0x02 : 0);
            if (!string.IsNullOrEmpty(options.Username)) flags |= 0x80;
            if (!string.IsNullOrEmpty(options.Password)) flags |= 0x40;
            body.WriteByte(flags);
            int keepAlive = (int)options.KeepAlivePeriod.TotalSeconds;
            body.WriteByte((byte)(keepAlive >> 8));
            body.WriteByte((byte)keepAlive);
            WriteString(body, options.ClientId);
            if (!string.IsNullOrEmpty(options.Username)) WriteString(body, options.Username);
            if (!string.IsNullOrEmpty(options.Password)) WriteString(body, options.Password);
            await SendAsync(0x10, body.ToArray());

            // The CONNACK wait is a fixed 10 seconds, and a cancelled token ends it with
            // MqttCommunicationException rather than the OperationCanceledException that MQTTnet
            // throws on cancellation.
            var finished = await Task.WhenAny(mConnAck.Task, Task.Delay(10000, cancellationToken));
            if (finished != mConnAck.Task)
            {
                Close();
                throw new MqttCommunicationException("No CONNACK from " + options.Host);
            }
            byte[] ack = await mConnAck.Task;
            if (ack.Length < 2 || ack[1] != 0)
            {
                Close();
                throw new MqttCommunicationException("Connection refused, return code " + (ack.Length > 1 ? ack[1] : -1));
            }
            mConnected = true;
            // PINGREQ goes out on this timer, but PINGRESP is never awaited or checked. A broker
            // that stops answering is therefore noticed only when the socket closes, while MQTTnet
            // disconnects when a ping goes unanswered.
            mKeepAlive = new Timer(_ => { if (mConnected) { _ = SendAsync(0xC0, new byte[0]).ContinueWith(t => { }); } }, null, options.KeepAlivePeriod, options.KeepAlivePeriod);
        }

        /// <summary>
        /// The token is ignored and the SUBACK return code is not checked, so a refused
        /// subscription still completes normally; MQTTnet reports the refusal in its subscribe
        /// result.
        /// </summary>
        public async Task SubscribeAsync(MqttTopicFilter filter, CancellationToken cancellationToken = default)
        {
            ushort id = NextId();
            var body = new MemoryStream();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            WriteString(body, filter.Topic);
            body.WriteByte(0); // QoS 0
            await SendAndWaitAsync(0x82, id, body.ToArray());
        }

        public async Task UnsubscribeAsync(string topic, CancellationToken cancellationToken = default)
        {
            ushort id = NextId();
            var body = new MemoryStream();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            WriteString(body, topic);
            await SendAndWaitAsync(0xA2, id, body.ToArray());
        }

        /// <summary>
        /// A disconnect asked for here raises no DisconnectedAsync event, because Close clears
        /// mConnected before the read loop ends; MQTTnet raises the event for a normal disconnect
        /// too.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (mConnected)
            {
                await SendAsync(0xE0, new byte[0]);
            }
            Close();
        }

        public void Dispose()
        {
            Close();
        }

        private ushort NextId()
        {
            lock (mPending)
            {
                mPacketId = (ushort)(mPacketId == ushort.MaxValue ? 1 : mPacketId + 1);
                return mPacketId;
            }
        }

        private async Task SendAndWaitAsync(byte header, ushort id, byte[] body)
        {
            var waiter = new TaskCompletionSource<byte[]>();
            lock (mPending)
            {
                mPending[id] = waiter;
            }
            await SendAsync(header, body);
            if (await Task.WhenAny(waiter.Task, Task.Delay(10000)) != waiter.Task)
            {
                throw new MqttCommunicationException("No acknowledgement for packet " + id);
            }
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] data = Encoding.UTF8.GetBytes(value);
            s.WriteByte((byte)(data.Length >> 8));
            s.WriteByte((byte)data.Length);
            s.Write(data, 0, data.Length);
        }

        private async Task SendAsync(byte header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                if (length > 0) digit |= 0x80;
                packet.WriteByte(digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            await mWriteLock.WaitAsync();
            try
            {
                byte[] data = packet.ToArray();
                await mStream.WriteAsync(data, 0, data.Length);
                await mStream.FlushAsync();
            }
            finally
            {
                mWriteLock.Release();
            }
        }

        private async Task<byte[]> ReadExactlyAsync(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await mStream.ReadAsync(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private async Task ReadLoop()
        {
            try
            {
                while (true)
                {
                    byte header = (await ReadExactlyAsync(1))[0];
                    int length = 0, multiplier = 1;
                    byte digit;
                    do
                    {
                        digit = (await ReadExactlyAsync(1))[0];
                        length += (digit & 0x7F) * multiplier;
                        multiplier *= 128;
                    } while ((digit & 0x80) != 0);
                    byte[] body = length > 0 ? await ReadExactlyAsync(length) : new byte[0];
                    await HandlePacket(header, body);
                }
            }
            catch (Exception)
            {
                // a lost connection ends the loop
            }
            bool wasConnected = mConnected;
            Close();
            mConnAck?.TrySetResult(new byte[0]);
            if (wasConnected && DisconnectedAsync != null)
            {
                await DisconnectedAsync(new MqttClientDisconnectedEventArgs(true));
            }
        }

        private async Task HandlePacket(byte header, byte[] body)
        {
            switch (header >> 4)
            {
                case 2: // CONNACK
                    mConnAck.TrySetResult(body);
                    break;
                case 3: // PUBLISH
                    int qos = (header >> 1) & 3;
                    int topicLength = (body[0] << 8) | body[1];
                    string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                    int pos = 2 + topicLength;
                    if (qos > 0)
                    {
                        byte[] id = { body[pos], body[pos + 1] };
                        pos += 2;
                        // The acknowledgement goes out before the received-message handler runs,
                        // whereas MQTTnet by default acknowledges only after that handler
                        // completes.
                        await SendAsync(qos == 1 ? (byte)0x40 : (byte)0x50, id);
                    }
                    var payload = new byte[body.Length - pos];
                    Array.Copy(body, pos, payload, 0, payload.Length);
                    if (ApplicationMessageReceivedAsync != null)
                    {
                        await ApplicationMessageReceivedAsync(new MqttApplicationMessageReceivedEventArgs(new MqttApplicationMessage { Topic = topic, Payload = payload }));
                    }
                    break;
                case 6: // PUBREL (QoS 2): complete it
                    await SendAsync(0x70, new[] { body[0], body[1] });
                    break;
                case 9: // SUBACK
                case 11: // UNSUBACK
                    ushort packetId = (ushort)((body[0] << 8) | body[1]);
                    TaskCompletionSource<byte[]> waiter;
                    lock (mPending)
                    {
                        if (mPending.TryGetValue(packetId, out waiter))
                        {
                            mPending.Remove(packetId);
                        }
                    }
                    waiter?.TrySetResult(body);
                    break;
            }
        }

        private void Close()
        {
            mConnected = false;
            mKeepAlive?.Dispose();
            mKeepAlive = null;
            try
            {
                mStream?.Dispose();
                mTcp?.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
