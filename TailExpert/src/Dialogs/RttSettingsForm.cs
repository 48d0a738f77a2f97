/*
 * Edits the RTT connection settings: the constructor copies the settings passed in into the fields
 * and lays them out as rows, and Settings builds a new settings object from what the fields show
 * when it is read, normally after OK.
 */
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The J-Link RTT connection: host, telnet port, channel, control block address or search range, line end, save to file.</summary>
    public class RttSettingsForm : DialogForm
    {
        private readonly TextBox mHost = new TextBox { Width = 200, Text = "127.0.0.1" };
        private readonly NumericUpDown mPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 19021, Width = 80 };
        private readonly NumericUpDown mChannel = new NumericUpDown { Minimum = 0, Maximum = 15, Width = 80 };
        private readonly CheckBox mAuto = new CheckBox { Text = "Find the control block", AutoSize = true, Checked = true };
        private readonly TextBox mAddress = new TextBox { Width = 200 };
        /// <summary>
        /// Lists the line ends as escaped text for display; the index, not the item text, maps to
        /// the real line end in both directions.
        /// </summary>
        private readonly ComboBox mLineEnd = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly CheckBox mSave = new CheckBox { Text = "Save to file", AutoSize = true };
        private readonly TextBox mFile = new TextBox { Width = 200 };
        private readonly CheckBox mAppend = new CheckBox { Text = "Append", AutoSize = true };

        public RttSettingsForm(Preferences.SeggerRttSettings settings) : base("Open RTT")
        {
            mLineEnd.Items.AddRange(new object[] { "\\n", "\\r\\n" });
            mHost.Text = settings.mHost;
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside its range, so
            // the stored port must lie in 1..65535 and the channel in 0..15.
            mPort.Value = settings.mPort;
            mChannel.Value = settings.mChannel;
            mAuto.Checked = settings.mAuto;
            mAddress.Text = settings.mRTTAddress;
            // Only the first stored line end counts: "\r\n" selects index 1, anything else, or an
            // empty list, selects "\n" at index 0.
            mLineEnd.SelectedIndex = settings.mLineEnd.Count > 0 && settings.mLineEnd[0] == "\r\n" ? 1 : 0;
            mSave.Checked = settings.mSaveToFile;
            mFile.Text = settings.mSaveFileName;
            mAppend.Checked = settings.mAppend;
            Row("Host", mHost);
            Row("Port", mPort);
            Row("Channel", mChannel);
            Row(string.Empty, mAuto);
            Row("Address or range", mAddress);
            Row("Line end", mLineEnd);
            Row(string.Empty, mSave);
            Row("File", mFile);
            Row(string.Empty, mAppend);
            AddButtons();
        }

        /// <summary>
        /// These read the controls live; each read of Settings builds a new object whose line end
        /// list holds exactly one entry.
        /// </summary>
        public string Host => mHost.Text;
        public int Port => (int)mPort.Value;
        public int Channel => (int)mChannel.Value;
        public bool Auto => mAuto.Checked;
        public string Address => mAddress.Text;
        public bool SaveToFile => mSave.Checked;
        public string SaveFileName => mFile.Text;

        /// <summary>The settings entered.</summary>
        public Preferences.SeggerRttSettings Settings => new Preferences.SeggerRttSettings
        {
            mHost = Host,
            mPort = Port,
            mChannel = Channel,
            mAuto = Auto,
            mRTTAddress = Address,
            mLineEnd = new System.Collections.Generic.List<string> { mLineEnd.SelectedIndex == 1 ? "\r\n" : "\n" },
            mSaveToFile = SaveToFile,
            mSaveFileName = SaveFileName,
            mAppend = mAppend.Checked
        };
    }
}
