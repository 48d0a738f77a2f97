/*
 * Sends ASCII text commands to a TCP host and reads back its replies. Connect opens a TcpClient
 * with a five-second timeout and keeps its stream, SendCommand and ReceiveResponse use that stream
 * only while Connected is true, and Disconnect closes it. The host, port, client and stream are
 * static, so every instance shares one connection and the host and port of the last constructed
 * instance, while the connected flag belongs to each instance. Errors are shown in a message box
 * and reported as false.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Threading;

namespace MultiTail
{
    public class Communicator
    {
	    // Host to 'MultiTail + Logfile Archiver'
	    private static string _mHostName = "";

	    // Port
	    private static int _mPort = 50000;

	    // Connection
        private static TcpClient _mTcpConnection = null;

	    private static NetworkStream _mStream = null;
        
        private bool _connected;
        public bool Connected { get { return _connected; } }

        /// <summary>
        /// Overwrites the shared static host and port, which also changes them for other existing
        /// instances.
        /// </summary>
        public Communicator(string hostname, int port)
        {
            _mHostName = hostname;
            _mPort = port;
        }

        // Connects to the host

        public bool Connect()
        {
            try
            {
                _mTcpConnection = new TcpClient();
                IAsyncResult result = _mTcpConnection.BeginConnect(_mHostName, _mPort, null, null);

                WaitHandle wh = result.AsyncWaitHandle;
                try
                {
                    // On timeout the client is closed and a TimeoutException is thrown, which the
                    // outer catch turns into a message box and false.
                    if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false))
                    {
                        _mTcpConnection.Close();
                        throw new TimeoutException();
                    }

                    // EndConnect raises any connection failure, such as a refused connection, as
                    // an exception.
                    _mTcpConnection.EndConnect(result);
                }
                finally
                {
                    // Runs on both success and timeout, so the wait handle is released either way.
                    wh.Close();
                }

                _mStream = _mTcpConnection.GetStream();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error");
                return false;
            }
            _connected = true;
            return true;
        }

        /// <summary>
        /// Call only after a successful Connect, because the stream and client are used without
        /// checks.
        /// </summary>
        public bool Disconnect()
        {
            _mStream.Close();
            _mTcpConnection.Close();
            _connected = false;
            return true;
        }

        public bool SendCommand(string command)
        {
            bool returnvalue = false;

            if (_connected)
            {
                ASCIIEncoding encoder = new ASCIIEncoding();
                // Characters outside ASCII become '?', and no terminator is added, so the command
                // is sent exactly as given.
                byte[] buffer = encoder.GetBytes(command);

                try
                {
                    _mStream.Write(buffer, 0, buffer.Length);
                    returnvalue = true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error");
                }
            }

            return returnvalue;
        }

        public bool ReceiveResponse(out string response)
        {
            bool returnvalue = false;
            response = "";

            if (_connected)
            {
                ASCIIEncoding encoder = new ASCIIEncoding();
                byte[] buffer = new byte[1];
                try
                {
                    // read the incoming stream one byte at a time while data is available
                    do
                    {
                        // Read blocks until at least one byte arrives, so the loop waits for the
                        // reply to start and then keeps going only while more bytes are already
                        // buffered.
                        _mStream.Read(buffer, 0, 1);

                        response += encoder.GetString(buffer);
                    } while (_mStream.DataAvailable);

                    returnvalue = true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error");
                    // On a read error the response is null, but it stays "" when the instance was
                    // never connected.
                    response = null;
                }
            }

            return returnvalue;
        }
    }
}
