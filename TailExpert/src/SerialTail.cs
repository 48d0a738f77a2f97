using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace TailExpert
{
    /// <summary>
    /// Reads the lines a serial port receives; the worker polls the port (DataReceived is not
    /// relied on). A device that is not a UART, such as a pseudo terminal, which SerialPort
    /// cannot set up, is read as a plain character device.
    /// </summary>
    public class SerialTail : LineStreamTail
    {
        private SerialPort mPort;
        private FileStream mDevice;
        private readonly byte[] mBuffer = new byte[4096];
        private Task<int> mRead;

        public SerialTail(ExtendedTabPage parent) : base(parent)
        {
        }

        protected override void Connect()
        {
            var settings = _mParent._mLogPanel._mTabProperties.mSerialSettings;
            string name = string.IsNullOrEmpty(settings.mPortName) ? _mSource : settings.mPortName;
            mPort = new SerialPort(name, settings.mBaudRate, settings.mParity, settings.mDataBits, settings.mStopBits)
            {
                Handshake = settings.mHandshake,
                ReadTimeout = 200
            };
            if (_mEncoding != null)
            {
                mPort.Encoding = _mEncoding;
            }
            try
            {
                mPort.Open();
            }
            catch (IOException) when (File.Exists(name))
            {
                mPort = null;
                mDevice = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1, false);
            }
        }

        protected override string Receive(int timeout)
        {
            string text;
            if (mDevice != null)
            {
                if (mRead == null)
                {
                    mRead = mDevice.ReadAsync(mBuffer, 0, mBuffer.Length);
                }
                if (!mRead.Wait(timeout))
                {
                    return string.Empty;
                }
                int n = mRead.Result;
                mRead = null;
                if (n == 0)
                {
                    throw new EndOfStreamException(_mSource + " was closed");
                }
                text = (_mEncoding ?? Encoding.UTF8).GetString(mBuffer, 0, n);
            }
            else
            {
                if (mPort.BytesToRead == 0)
                {
                    threadStop.WaitOne(timeout);
                    return string.Empty;
                }
                text = mPort.ReadExisting();
            }
            string lineEnd = _mParent._mLogPanel._mTabProperties.mSerialSettings.mLineEnd;
            return string.IsNullOrEmpty(lineEnd) || lineEnd.Contains("\n") ? text : text.Replace(lineEnd, "\n");
        }

        protected override void Disconnect()
        {
            if (mPort != null && mPort.IsOpen)
            {
                mPort.Close();
            }
            mPort = null;
            mDevice?.Dispose();
            mDevice = null;
            mRead = null;
        }
    }
}
