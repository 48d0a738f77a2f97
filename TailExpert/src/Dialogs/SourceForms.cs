/*
 * Dialogs for the live sources. SourceForm supplies the options all sources share and the buttons;
 * each subclass adds its own rows in its constructor and then calls AddOptions, so the shared
 * options sit below the source's fields and the buttons come last. After OK the caller reads the
 * typed values through the properties.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>A dialog for a live source: its own fields on top, then the options every source has, and OK/Cancel.</summary>
    public class SourceForm : DialogForm
    {
        private readonly CheckBox mTimeStamp = new CheckBox { Text = "Add time stamp", AutoSize = true };
        private readonly CheckBox mIdentifier = new CheckBox { Text = "Add identifier", AutoSize = true };
        private readonly TextBox mIdentifierText = new TextBox { Width = 200 };
        private readonly CheckBox mPauzed = new CheckBox { Text = "Start paused", AutoSize = true };
        private readonly CheckBox mHex = new CheckBox { Text = "Show hex", AutoSize = true };
        private readonly CheckBox mSave = new CheckBox { Text = "Save to file", AutoSize = true };
        private readonly TextBox mSaveFile = new TextBox { Width = 200 };

        public SourceForm(string title) : base(title)
        {
        }

        /// <summary>Adds the common options and the buttons below the source's own fields.</summary>
        protected void AddOptions(bool all)
        {
            // With all false, the identifier, hex and save rows are never shown, and their
            // properties keep their defaults: unchecked and empty text.
            Row(string.Empty, mTimeStamp);
            if (all)
            {
                Row(string.Empty, mIdentifier);
                Row("Identifier", mIdentifierText);
            }
            Row(string.Empty, mPauzed);
            if (all)
            {
                Row(string.Empty, mHex);
                Row(string.Empty, mSave);
                Row("File", mSaveFile);
            }
            // Must be the last layout call of a subclass constructor; rows added after it would
            // land below the buttons.
            AddButtons();
        }

        public bool AddTimeStamp => mTimeStamp.Checked;
        public bool AddIdentifier => mIdentifier.Checked;
        public string Identifier => mIdentifierText.Text;
        public bool StartPauzed => mPauzed.Checked;
        public bool DisplayHex => mHex.Checked;
        public bool SaveToFile => mSave.Checked;
        public string SaveFile => mSaveFile.Text;
    }

    /// <summary>The address and port to listen on for syslog messages, UDP or TCP.</summary>
    public class SyslogForm : SourceForm
    {
        private readonly TextBox mAddress = new TextBox { Width = 200, Text = "127.0.0.1" };
        private readonly NumericUpDown mPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 514, Width = 80 };
        private readonly ComboBox mProtocol = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };

        public SyslogForm() : base("Open syslog")
        {
            // Holds ProtocolType values so Protocol can cast the selection back; index 0 starts on
            // UDP.
            mProtocol.Items.AddRange(new object[] { System.Net.Sockets.ProtocolType.Udp, System.Net.Sockets.ProtocolType.Tcp });
            mProtocol.SelectedIndex = 0;
            Row("Listen address", mAddress);
            Row("Port", mPort);
            Row("Protocol", mProtocol);
            AddOptions(true);
        }

        public string Address => mAddress.Text;
        public int Port => (int)mPort.Value;
        public System.Net.Sockets.ProtocolType Protocol => (System.Net.Sockets.ProtocolType)mProtocol.SelectedItem;
    }

    /// <summary>The serial port and its line settings.</summary>
    public class SerialForm : SourceForm
    {
        /// <summary>
        /// Port name and baud rate are editable combos, so a port not in the list, or any rate, can
        /// be typed.
        /// </summary>
        private readonly ComboBox mPortName = new ComboBox { Width = 200 };
        private readonly ComboBox mBaudRate = new ComboBox { Width = 100 };
        private readonly NumericUpDown mDataBits = new NumericUpDown { Minimum = 5, Maximum = 8, Value = 8, Width = 80 };
        private readonly ComboBox mParity = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox mStopBits = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox mHandshake = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox mLineEnd = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };

        public SerialForm() : base("Open serial port")
        {
            // Port names are taken once, when the dialog is built; with none, the list is empty
            // and PortName is whatever is typed.
            mPortName.Items.AddRange(SerialPort.GetPortNames().Cast<object>().ToArray());
            mBaudRate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200", "230400", "460800", "921600" });
            mBaudRate.Text = "115200";
            mParity.Items.AddRange(Enum.GetValues(typeof(Parity)).Cast<object>().ToArray());
            mParity.SelectedItem = Parity.None;
            // Only One, OnePointFive and Two are offered, so StopBits.None cannot be chosen.
            mStopBits.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
            mStopBits.SelectedItem = StopBits.One;
            mHandshake.Items.AddRange(Enum.GetValues(typeof(Handshake)).Cast<object>().ToArray());
            mHandshake.SelectedItem = Handshake.None;
            // Display text for the line ends; Settings maps index 1 to "\r\n", 2 to "\r" and
            // anything else to "\n".
            mLineEnd.Items.AddRange(new object[] { "\\n", "\\r\\n", "\\r" });
            mLineEnd.SelectedIndex = 0;
            Row("Port", mPortName);
            Row("Baud rate", mBaudRate);
            Row("Data bits", mDataBits);
            Row("Parity", mParity);
            Row("Stop bits", mStopBits);
            Row("Handshake", mHandshake);
            Row("Line end", mLineEnd);
            AddOptions(true);
        }

        public string PortName => mPortName.Text;

        /// <summary>
        /// Builds new settings at each read. Baud rate text that is not an integer falls back to
        /// 115200: "57600" gives 57600, "fast" gives 115200.
        /// </summary>
        public Preferences.SerialSettings Settings => new Preferences.SerialSettings
        {
            mPortName = PortName,
            mBaudRate = int.TryParse(mBaudRate.Text, out int baud) ? baud : 115200,
            mDataBits = (int)mDataBits.Value,
            mParity = (Parity)mParity.SelectedItem,
            mStopBits = (StopBits)mStopBits.SelectedItem,
            mHandshake = (Handshake)mHandshake.SelectedItem,
            mLineEnd = mLineEnd.SelectedIndex == 1 ? "\r\n" : mLineEnd.SelectedIndex == 2 ? "\r" : "\n"
        };
    }

    /// <summary>The event log to show.</summary>
    public class EventLogForm : SourceForm
    {
        private readonly ComboBox mLog = new ComboBox { Width = 200 };

        public EventLogForm() : base("Open event log")
        {
            try
            {
                // Lists the logs of the local machine. Only InvalidOperationException is caught;
                // any other failure from GetEventLogs leaves the constructor.
                mLog.Items.AddRange(EventLog.GetEventLogs().Select(l => (object)l.Log).ToArray());
            }
            catch (InvalidOperationException)
            {
                // no event log store is reachable: offer the usual one
                mLog.Items.Add("Application");
            }
            // The first log becomes the default; the combo is editable, so LogName returns typed
            // text too.
            if (mLog.Items.Count > 0)
            {
                mLog.SelectedIndex = 0;
            }
            Row("Log", mLog);
            // Event logs get only the time stamp and pause options.
            AddOptions(false);
        }

        public string LogName => mLog.Text;
    }
}
