/*
 * Implements a modal dialog that picks one or more connected Android devices and the logcat
 * settings used to read them: output format, a global level, tag filters, destination file, and
 * the append and merge flags. The constructor reads defaults from Preferences, polls the
 * controller for devices, fills the list, and starts a two-second timer whose ticks keep the list
 * in step with devices that are plugged in or removed. The second column of the list can be edited
 * in place to rename a device alias. OK or a double-click resolves the chosen rows into
 * AndroidDevice objects in SelectedDevices and writes the aliases back to the preferences. OK also
 * writes the filter back to the preferences.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AndroidLib;
using ExtensibleDialog;
using log4net;

namespace TailExpert
{
    public class AdbForm : Form
    {
        /// <summary>
        /// One logger per class, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private bool _bPropertiesChanged;
        /// <summary>
        /// Every connected device the constructor or the timer has seen, keyed by device id. This
        /// includes devices whose rows are hidden because their alias does not match the
        /// constructor's Alias argument.
        /// </summary>
        private Dictionary<string, AndroidDevice> devices = new Dictionary<string, AndroidDevice>();
        /// <summary>
        /// Device id to alias. The constructor assigns the preferences' own OrderedDictionary to
        /// this field, so each edit here changes that settings object directly.
        /// </summary>
        private OrderedDictionary deviceAlias = new OrderedDictionary();
        private AndroidController androidController;
        /// <summary>
        /// The device whose file name the destination box currently shows. SelectedIndexChanged
        /// sets it, and OK compares it by serial number.
        /// </summary>
        private AndroidDevice androidDevice;
        /// <summary>
        /// Holds the destination path typed or browsed by the user. txtFilename_TextChanged keeps
        /// it equal to the text box.
        /// </summary>
        private string mLogcatFilename = string.Empty;
        /// <summary>
        /// The id list from the last device poll. Each timer tick diffs it against a fresh poll to
        /// detect change.
        /// </summary>
        private List<string> mDeviceList;
        private System.Windows.Forms.ToolTip tooltipBrief = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipProcess = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipTag = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipRaw = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipTime = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipThreadTime = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipLong = new ToolTip();
        private System.Windows.Forms.ToolTip tooltipFilter = new ToolTip();
        /// <summary>
        /// A borderless text box that MouseUp lays over an alias cell for in-place editing.
        /// HideTextEditor commits its text back to the cell.
        /// </summary>
        private System.Windows.Forms.TextBox TxtEdit = new System.Windows.Forms.TextBox();
        private string strTooltipBrief = "Display priority/tag and PID of the process issuing the message (the default format).";
        private string strTooltipProcess = "Display PID only.";
        private string strTooltipTag = "Display the priority/tag only.";
        private string strTooltipRaw = "Display the raw log message, with no other metadata fields.";
        private string strTooltipTime = "Display the date, invocation time, priority/tag, and PID of the process issuing the message.";
        private string strTooltipThreadTime = " Display the date, invocation time, priority, tag, and the PID and TID of the thread issuing the message.";
        private string strTooltipLong = "Display all metadata fields and separate messages with blank lines.";
        /// <summary>
        /// The \n breaks become line breaks inside the balloon tooltip configured in the
        /// constructor.
        /// </summary>
        private string strTooltipFilter = "A filter expression follows this format tag:priority ..., where tag \nindicates the tag of interest and priority indicates the minimum level \nof priority to report for that tag.\nExample: ActivityManager:I MyApp:D *:S";
        /// <summary>
        /// The alias cell being edited, or null when no edit is active.
        /// </summary>
        private System.Windows.Forms.ListViewItem.ListViewSubItem SelectedLSI = null;
        /// <summary>
        /// Row index of the edited cell, or -1 when no edit is active. It is always set and cleared
        /// together with SelectedLSI.
        /// </summary>
        private int SelectedIndex = -1;

        /// <summary>
        /// The dialog's result: device id to connected AndroidDevice, filled by OK or by a
        /// double-click.
        /// </summary>
        public Dictionary<string, AndroidDevice> SelectedDevices { get; set; }

        /// <summary>
        /// Format name such as "LogCatBrief", built as "LogCat" plus the checked format radio's
        /// text.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Tag filter expressions without the global level, taken from the filter box.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Global level in the three-character form "*:X", for example "*:W".
        /// </summary>
        public string LevelFilter { get; set; }

        public string LogPath { get; set; }

        public bool Append { get; set; }

        public bool Merge { get; set; }

        /// <summary>
        /// The four *Enable flags default to true in the constructor. A caller may change them
        /// before the form becomes visible, and AdbForm_VisibleChanged applies them to the
        /// controls.
        /// </summary>
        public bool MergeEnable { get; set; }

        public bool AppendEnable { get; set; }

        public bool FileEnable { get; set; }

        public bool FormatEnable { get; set; }

        /// <summary>
        /// The level looked up in the "LogCatThreadTime" format's short-level table for the letter
        /// in LevelFilter.
        /// </summary>
        public Preferences.eLogLevel MaxLogLevel { get; set; }

        /// <summary>
        /// Alias restricts which devices get a row: null or empty shows every device, otherwise
        /// only the devices whose alias equals it. Device discovery can block the UI thread for up
        /// to about two seconds.
        /// </summary>
        public AdbForm(string Alias)
        {
            InitializeComponent();

            SelectedDevices = new Dictionary<string, AndroidDevice>();
            deviceAlias = Preferences.Instance.mGlobalSettings.mAndroidAdbSettings.mDeviceAlias;
            androidController = AndroidController.Instance;

            MergeEnable = true;
            AppendEnable = true;
            FileEnable = true;
            FormatEnable = true;

            radioBrief.Checked = true;
            btnOk.Enabled = false;
            // radioBrief was just checked, so this enables the device list.
            tabListDevices.Enabled = radioBrief.Checked;

            // The saved filter is stored as "<level> <tags>", which is what OK writes. When it
            // starts with "*:", the first four characters, a three-character level and a space,
            // are dropped. For example, "*:W ActivityManager:I" gives the Filter
            // "ActivityManager:I". Without that prefix, the whole string becomes the Filter.
            Filter = !Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter.StartsWith("*:") ?
                Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter : Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter.Substring(4, Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter.Length - 4);

            // Takes "*:W" from the example above, or defaults to "*:I" when the saved filter has
            // no level prefix.
            LevelFilter = Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter.StartsWith("*:") ? Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter.Substring(0, 3) : "*:I";
            Format = Preferences.Instance.mGlobalSettings.mDefaultLogCatFormat ?? "LogCatBrief";
            LogPath = Preferences.Instance.mGlobalSettings.mDefaultLogCatLogPath ?? Path.GetTempPath();
            Append = Preferences.Instance.mGlobalSettings.mAdbAppend;

            txtFilename.Text = string.Empty;
            richTxtFilters.Text = Filter;
            chkAppend.Checked = Append;
            chkMerge.Enabled = MergeEnable;

            // Associate the tooltips with their controls.
            tooltipBrief.SetToolTip(radioBrief, strTooltipBrief);
            tooltipProcess.SetToolTip(radioProcess, strTooltipProcess);
            tooltipTag.SetToolTip(radioTag, strTooltipTag);
            tooltipRaw.SetToolTip(radioRaw, strTooltipRaw);
            tooltipTime.SetToolTip(radioTime, strTooltipTime);
            tooltipThreadTime.SetToolTip(radioThreadTime, strTooltipThreadTime);
            tooltipLong.SetToolTip(radioLong, strTooltipLong);
            tooltipFilter.SetToolTip(richTxtFilters, strTooltipFilter);
            tooltipFilter.IsBalloon = true;
            tooltipFilter.AutomaticDelay = 100;
            tooltipFilter.AutoPopDelay = 8000;

            // Level letters are resolved through the "LogCatThreadTime" format's tables whatever
            // Format is chosen. The radio handlers below do the same.
            Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
            // Checking a level radio also fires its CheckedChanged handler, which sets LevelFilter
            // and MaxLogLevel again from the same letter. A LevelFilter outside these seven cases
            // leaves every level radio unchecked.
            switch (LevelFilter)
            {
                case "*:V":
                    MaxLogLevel = required.mLevelStrings["V"];
                    MaxLogLevel = required.mLevelStringsShort['V'];
                    radioVerbose.Checked = true;
                    break;
                case "*:D":
                    MaxLogLevel = required.mLevelStrings["D"];
                    MaxLogLevel = required.mLevelStringsShort['D'];
                    radioDebug.Checked = true;
                    break;
                case "*:I":
                    MaxLogLevel = required.mLevelStrings["I"];
                    MaxLogLevel = required.mLevelStringsShort['I'];
                    radioInfo.Checked = true;
                    break;
                case "*:W":
                    MaxLogLevel = required.mLevelStrings["W"];
                    MaxLogLevel = required.mLevelStringsShort['W'];
                    radioWarning.Checked = true;
                    break;
                case "*:E":
                    MaxLogLevel = required.mLevelStrings["E"];
                    MaxLogLevel = required.mLevelStringsShort['E'];
                    radioError.Checked = true;
                    break;
                case "*:F":
                    MaxLogLevel = required.mLevelStrings["F"];
                    MaxLogLevel = required.mLevelStringsShort['F'];
                    radioFatal.Checked = true;
                    break;
                case "*:S":
                    MaxLogLevel = required.mLevelStrings["S"];
                    MaxLogLevel = required.mLevelStringsShort['S'];
                    radioSilent.Checked = true;
                    break;
            }

            // Checking a format radio fires its handler, which rewrites Format as "LogCat" plus
            // the radio text. For these seven names that yields the same value.
            switch (Format)
            {
                case "LogCatBrief":
                    radioBrief.Checked = true;
                    break;
                case "LogCatProcess":
                    radioProcess.Checked = true;
                    break;
                case "LogCatTag":
                    radioTag.Checked = true;
                    break;
                case "LogCatRaw":
                    radioRaw.Checked = true;
                    break;
                case "LogCatTime":
                    radioTime.Checked = true;
                    break;
                case "LogCatThreadTime":
                    radioThreadTime.Checked = true;
                    break;
                case "LogCatLong":
                    radioLong.Checked = true;
                    break;
            }
            try
            {
                // Up to ten polls, each after a 200 ms sleep, so an empty device list costs about
                // two seconds before the dialog opens.
                int iRetryCount = 10;

                do
                {
                    System.Threading.Thread.Sleep(200);
                    mDeviceList = androidController.UpdateDeviceList();

                    if (mDeviceList.Count != 0)
                        break;
                } while (--iRetryCount > 0);

                // If every poll came back empty, the list stays empty and the OK button stays
                // disabled until a timer tick finds a device.
                if (mDeviceList.Count > 0)
                {
                    for (int iDevice = 0; iDevice < mDeviceList.Count; iDevice++)
                    {
                        string deviceId = mDeviceList[iDevice];
                        string alias = deviceId;

                        // A stored alias replaces the raw id in the second column. Devices with no
                        // stored alias show their id there.
                        if (deviceAlias.Contains(deviceId))
                        {
                            alias = (string)deviceAlias[deviceId];
                        }

                        // The row is only added to the list when it passes the alias filter. The
                        // device object is still built and stored in devices below.
                        if (string.IsNullOrEmpty(Alias) || Alias.Equals(alias))
                        {
                            ListViewItem item = new ListViewItem
                            {
                                Name = deviceId,
                                Text = deviceId,
                            };
                            ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem
                            {
                                Name = alias,
                                Text = alias,
                            };
                            item.SubItems.Add(subItem);
                            tabListDevices.Items.Add(item);
                        }

                        AndroidDevice device = androidController.GetConnectedDevice(mDeviceList[iDevice]);
                        device.Alias = alias;
                        // This local shadows the mLogcatFilename field. The name is the alias with
                        // '.' and ':' turned into '_', then "_yyyy_MM_dd_HH_mm_ss.log", with any
                        // character invalid in a file name removed. For example, the alias
                        // "emu:1.2" becomes "emu_1_2_" followed by the timestamp.
                        string mLogcatFilename = Path.Combine(LogPath, Path.GetInvalidFileNameChars()
                            .Aggregate(alias.Replace(".", "_").Replace(":", "_") + "_" +
                                    DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log", (current, c) => current.Replace(c.ToString(), string.Empty)));

                        device.LogcatFilename = mLogcatFilename;
                        devices.Add(deviceId, device);
                    }

                    if (tabListDevices.Items.Count > 0)
                    {
                        // The handler is detached while the first row is selected so
                        // SelectedIndexChanged does not run during construction. The form then
                        // sets the device and file box itself.
                        tabListDevices.SelectedIndexChanged -= tabListDevices_SelectedIndexChanged;
                        tabListDevices.Items[0].Selected = true;
                        tabListDevices.SelectedIndexChanged += tabListDevices_SelectedIndexChanged;
                        androidDevice = devices[tabListDevices.Items[0].Text];
                        txtFilename.Text = androidDevice.LogcatFilename;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to get device details from connected device", "Adb Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }

            tabListDevices.Focus();

            // pollTimer fires every 2000 ms, per InitializeComponent. It is stopped again by OK
            // and Cancel.
            pollTimer.Enabled = true;
            pollTimer.Start();
        }

        /// <summary>
        /// Starts an in-place edit of the alias cell under the mouse. A click on empty space does
        /// nothing. A click on the device-id column selects the row but cancels editing, so only
        /// column 1 is editable.
        /// </summary>
        private void tabListDevices_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hit = tabListDevices.HitTest(e.X, e.Y);
            if (hit.Item == null)
            {
                return;
            }

            SelectedLSI = hit.SubItem;
            SelectedIndex = hit.Item.Index;
            hit.Item.Selected = true;
            // SubItem is null when the click lies outside every cell. SubItems[0] is the device-id
            // cell.
            if (SelectedLSI == null || hit.SubItem == hit.Item.SubItems[0])
            {
                SelectedLSI = null;
                SelectedIndex = -1;
                return;
            }

            /// Determind the desired cell boundaries and 
            /// then set edit tools size and location to it  
            /// So that it lays on top of the desired cell 
            Int32 Width = SelectedLSI.Bounds.Width;
            Int32 Height = SelectedLSI.Bounds.Height;
            // Small offsets nudge the box inside the cell's bounds so it covers the cell text
            // rather than its grid lines.
            Int32 Left = SelectedLSI.Bounds.Left + 6;
            Int32 Top = SelectedLSI.Bounds.Top + 2;
            // Adding the box to the list's own Controls makes the cell bounds, which are in list
            // coordinates, usable directly as its location.
            tabListDevices.Controls.Add(TxtEdit);
            TxtEdit.Location = new System.Drawing.Point(Left, Top);
            TxtEdit.Size = new System.Drawing.Size(Width, Height);
            TxtEdit.Visible = true;
            TxtEdit.BringToFront();
            TxtEdit.Text = hit.SubItem.Text;
            TxtEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
            TxtEdit.Select();
            TxtEdit.SelectAll();
        }

        /// <summary>
        /// Any new press on the list first commits a pending edit, before MouseUp may start
        /// another.
        /// </summary>
        private void tabListDevices_MouseDown(object sender, MouseEventArgs e)
        {
            HideTextEditor();
        }

        /// <summary>
        /// Hides the editor and, if an edit was active, copies the text into the alias cell and
        /// clears the edit state. With no active edit, the box is only hidden.
        /// </summary>
        private void HideTextEditor()
        {
            TxtEdit.Visible = false;
            if (SelectedLSI == null)
            {
                return;
            }

            SelectedLSI.Text = TxtEdit.Text;
            // SelectedLSI is already column 1 of that row, so this writes the same cell a second
            // time.
            tabListDevices.Items[SelectedIndex].SubItems[1].Text = TxtEdit.Text;
            SelectedLSI = null;
            SelectedIndex = -1;
            TxtEdit.Text = string.Empty;
        }

        /// <summary>
        /// Commits any pending alias edit, then resolves the chosen devices into SelectedDevices.
        /// It saves the filter and all aliases to the preferences, and closes with OK only if the
        /// destination box parses as a file path. With exactly one row, that row is used even if it
        /// is not selected.
        /// </summary>
        private void bntOk_Click(object sender, EventArgs e)
        {
            HideTextEditor();
            SelectedDevices.Clear();
            if (tabListDevices.SelectedItems.Count > 0 || tabListDevices.Items.Count == 1)
            {
                string deviceId, alias;
                bool cancel;
                if (tabListDevices.Items.Count == 1)
                {
                    deviceId = tabListDevices.Items[0].Text;
                    alias = tabListDevices.Items[0].SubItems[1].Text;

                    cancel = false;
                    AndroidDevice device;
                    // Retries the connection until it succeeds or the user picks Cancel. On
                    // Cancel, this device is left out and SelectedDevices stays empty.
                    do
                    {
                        device = androidController.GetConnectedDevice(deviceId);
                        if (device == null)
                        {
                            cancel = (MessageBox.Show("Unable to connect to device", "Connection Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Stop) ==
                                        DialogResult.Cancel);
                        }
                    } while (device == null && !cancel);

                    if (!cancel)
                    {
                        // An alias cleared in the list falls back to the device id.
                        device.Alias = string.IsNullOrEmpty(alias) ? deviceId : alias;
                        // The file field names the file of the device it shows. Otherwise a file
                        // name already set on the device is kept, and only a missing one is
                        // built, in the "<alias>_<timestamp>.log" form.
                        if (androidDevice != null && device.SerialNumber == androidDevice.SerialNumber && !string.IsNullOrEmpty(mLogcatFilename))
                        {
                            device.LogcatFilename = mLogcatFilename;
                        }
                        if (string.IsNullOrEmpty(device.LogcatFilename))
                        {
                            string fileName = device.Alias.Replace(".", "_").Replace(":", "_") + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log";
                            fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
                            device.LogcatFilename = Path.Combine(LogPath, fileName);
                        }

                        if (SelectedDevices.ContainsKey(deviceId))
                        {
                            SelectedDevices[deviceId] = device;
                        }
                        else
                        {
                            SelectedDevices.Add(deviceId, device);
                        }
                    }
                }
                else
                {
                    // Each selected row is connected the same way. A cancelled row is skipped, and
                    // the other selected rows are still processed.
                    foreach (ListViewItem item in tabListDevices.SelectedItems)
                    {
                        deviceId = item.Text;
                        alias = item.SubItems[1].Text;
                        cancel = false;

                        AndroidDevice device;
                        do
                        {
                            device = androidController.GetConnectedDevice(deviceId);
                            if (device != null)
                            {
                                device.Alias = string.IsNullOrEmpty(alias) ? deviceId : alias;
                            }
                            if (device == null)
                            {
                                cancel = (MessageBox.Show("Unable to connect to device", "Connection Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Stop) ==
                                            DialogResult.Cancel);
                            }
                        } while (device == null && !cancel);

                        if (!cancel)
                        {
                            // Only the device currently shown in the file box takes the typed or
                            // browsed path. Others keep their own name or get a generated one.
                            if (androidDevice != null && device.SerialNumber == androidDevice.SerialNumber && !string.IsNullOrEmpty(mLogcatFilename))
                            {
                                device.LogcatFilename = mLogcatFilename;
                            }
                            if (string.IsNullOrEmpty(device.LogcatFilename))
                            {
                                string fileName = device.Alias.Replace(".", "_").Replace(":", "_") + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log";
                                fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
                                device.LogcatFilename = Path.Combine(LogPath, fileName);
                            }

                            if (SelectedDevices.ContainsKey(deviceId))
                            {
                                SelectedDevices[deviceId] = device;
                            }
                            else
                            {
                                SelectedDevices.Add(deviceId, device);
                            }
                        }
                    }
                }

                Filter = richTxtFilters.Text;
                // Stored as "<level> <tags>", for example "*:W ActivityManager:I", which is the
                // form the constructor splits back into LevelFilter and Filter.
                Preferences.Instance.mGlobalSettings.mDefaultLogCatFilter = LevelFilter + " " + Filter;
                // Set here and again after validation. The validation branch resets it to None.
                DialogResult = DialogResult.OK;

                // Every row's alias, selected or not, is written back. New ids are appended to the
                // ordered dictionary.
                foreach (ListViewItem item in tabListDevices.Items)
                {
                    if (deviceAlias.Contains(item.Text))
                    {
                        deviceAlias[item.Text] = item.SubItems[1].Text;
                    }
                    else
                    {
                        deviceAlias.Add(item.Text, item.SubItems[1].Text);
                    }
                }

                // deviceAlias already refers to this preferences dictionary, so the assignment
                // stores the same object.
                Preferences.Instance.mGlobalSettings.mAndroidAdbSettings.mDeviceAlias = deviceAlias;

                try
                {
                    // The FileInfo is used only for its constructor, which throws on a malformed
                    // path. It does not check that the file or folder exists.
                    FileInfo fileInfo = new FileInfo(txtFilename.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Please enter a valid filename for logcat", "Invalid filename", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtFilename.Focus();
                    // The dialog stays open for a valid name.
                    DialogResult = DialogResult.None;
                    return;
                }

                pollTimer.Stop();
                pollTimer.Enabled = false;

                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show("Select the device you want to monitor.", "No device selected", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Stops polling before closing so no tick runs against a closing form.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            pollTimer.Stop();
            pollTimer.Enabled = false;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The radio texts "Brief", "Process", "Tag", "Raw", "Time", "ThreadTime" and "Long" give
        /// the seven names the constructor's Format switch recognises.
        /// </summary>
        private void radioBrief_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioBrief.Text;
        }

        private void radioProcess_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioProcess.Text;
        }

        private void radioTag_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioTag.Text;
        }

        private void radioRaw_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioRaw.Text;
        }

        private void radioTime_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioTime.Text;
        }

        private void radioThreadTime_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioThreadTime.Text;
        }

        private void radioLong_CheckedChanged(object sender, EventArgs e)
        {
            Format = "LogCat" + radioLong.Text;
        }

        private void richTxtFilters_TextChanged(object sender, EventArgs e)
        {
            Filter = richTxtFilters.Text;
        }

        /// <summary>
        /// Lets the user pick the destination with a save dialog filtered to *.log. Setting the
        /// text box also fires txtFilename_TextChanged, which keeps mLogcatFilename in step.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            ExtensibleDialog.SaveFileDialog saveFileDialog = new ExtensibleDialog.SaveFileDialog
            {
                Title = "Open destination log file",
                Filters = new Dictionary<string, string>
                {
                    {"Log file", "*.log"},
                    {"All files", "*.*"},
                },
                DefaultExt = "log",
            };

            if (saveFileDialog.ShowDialog() != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                return;
            }

            mLogcatFilename = saveFileDialog.FileName;
            txtFilename.Text = mLogcatFilename;
        }

        private void txtFilename_TextChanged(object sender, EventArgs e)
        {
            mLogcatFilename = txtFilename.Text;
        }

        /// <summary>
        /// First stores the device that was shown into SelectedDevices, keyed by serial number. It
        /// then makes the newly selected row's device the shown one and fills its file name if it
        /// has none. It enables OK whenever a known device is selected.
        /// </summary>
        private void tabListDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (androidDevice != null)
            {
                if (!SelectedDevices.ContainsKey(androidDevice.SerialNumber))
                {
                    SelectedDevices.Add(androidDevice.SerialNumber, androidDevice);
                }
                else
                {
                    SelectedDevices[androidDevice.SerialNumber] = androidDevice;
                }
            }

            // The devices check guards rows that are still listed while their device was dropped
            // by a timer tick.
            if (tabListDevices.SelectedItems.Count > 0 && devices.Count > 0 && devices.ContainsKey(tabListDevices.SelectedItems[0].Text))
            {
                androidDevice = devices[tabListDevices.SelectedItems[0].Text];
                if (androidDevice != null)
                {
                    // When neither the device nor the box holds a name, one is built from the
                    // row's alias text, or a random name is used when the device has no alias. It
                    // is stored in the box, the device and the field together.
                    if (string.IsNullOrEmpty(androidDevice.LogcatFilename) && string.IsNullOrEmpty(mLogcatFilename))
                    {
                        string fileName = string.IsNullOrEmpty(androidDevice.Alias) ? Path.GetRandomFileName() :
                                    tabListDevices.SelectedItems[0].SubItems[1].Text.Replace(".", "_").Replace(":", "_") + "_" +
                                        DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log";

                        fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
                        txtFilename.Text = Path.Combine(LogPath, fileName);
                        androidDevice.LogcatFilename = txtFilename.Text;
                        mLogcatFilename = txtFilename.Text;
                    }
                    else if (string.IsNullOrEmpty(androidDevice.LogcatFilename))
                    {
                        androidDevice.LogcatFilename = mLogcatFilename;
                        txtFilename.Text = mLogcatFilename;
                    }
                }

                btnOk.Enabled = true;
            }
        }

        private void chkAppend_CheckedChanged(object sender, EventArgs e)
        {
            Append = chkAppend.Checked;
        }

        private void chkMerge_CheckedChanged(object sender, EventArgs e)
        {
            Merge = chkMerge.Checked;
        }

        /// <summary>
        /// Applies the enable flags each time visibility changes. A caller can therefore set
        /// MergeEnable, AppendEnable, FileEnable or FormatEnable after construction and see them
        /// take effect when the dialog is shown.
        /// </summary>
        private void AdbForm_VisibleChanged(object sender, EventArgs e)
        {
            chkMerge.Enabled = this.MergeEnable;
            chkAppend.Enabled = AppendEnable;

            radioBrief.Enabled = FormatEnable;
            radioRaw.Enabled = FormatEnable;
            radioProcess.Enabled = FormatEnable;
            radioLong.Enabled = FormatEnable;
            radioTag.Enabled = FormatEnable;
            radioThreadTime.Enabled = FormatEnable;
            radioTime.Enabled = FormatEnable;

            txtFilename.Enabled = FileEnable;
            btnBrowse.Enabled = FileEnable;
        }

        /// <summary>
        /// Accepts the double-clicked row, or the only row, directly. It connects with retry, fills
        /// the file name if missing, saves every alias and closes with OK. If the connection is
        /// cancelled, it returns with the dialog still open.
        /// </summary>
        private void tabListDevices_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            HideTextEditor();
            SelectedDevices.Clear();
            if (tabListDevices.SelectedItems.Count > 0 || tabListDevices.Items.Count == 1)
            {
                // The single-row case takes precedence even when another selection exists.
                string deviceId = tabListDevices.Items.Count == 1 ? tabListDevices.Items[0].Text : tabListDevices.SelectedItems[0].Text;
                string alias = tabListDevices.Items.Count == 1 ? tabListDevices.Items[0].SubItems[1].Text : tabListDevices.SelectedItems[0].SubItems[1].Text;
                bool cancel = false;

                AndroidDevice device;
                do
                {
                    device = androidController.GetConnectedDevice(deviceId);
                    if (device == null)
                    {
                        cancel = (MessageBox.Show("Unable to connect to device", "Connection Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Stop) ==
                                    DialogResult.Cancel);
                    }
                } while (device == null && !cancel);

                if (device == null)
                {
                    return;
                }

                device.Alias = string.IsNullOrEmpty(alias) ? deviceId : alias;
                if (string.IsNullOrEmpty(device.LogcatFilename))
                {
                    string fileName = device.Alias.Replace(".", "_").Replace(":", "_") + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log";
                    fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
                    device.LogcatFilename = Path.Combine(LogPath, fileName);
                }

                // SelectedDevices was cleared above, so this Add cannot collide with an existing
                // key.
                SelectedDevices.Add(deviceId, device);

                DialogResult = DialogResult.OK;

                foreach (ListViewItem item in tabListDevices.Items)
                {
                    if (deviceAlias.Contains(item.Text))
                    {
                        deviceAlias[item.Text] = item.SubItems[1].Text;
                    }
                    else
                    {
                        deviceAlias.Add(item.Text, item.SubItems[1].Text);
                    }
                }

                Preferences.Instance.mGlobalSettings.mAndroidAdbSettings.mDeviceAlias = deviceAlias;
                Close();
            }
            else
            {
                MessageBox.Show("Select the device you want to monitor.", "No device selected", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs every two seconds. When the set of connected ids has changed, it rebuilds the rows
        /// and the devices dictionary. Otherwise it copies alias edits from the list into
        /// deviceAlias. Any exception is logged and swallowed so polling continues.
        /// </summary>
        private void pollTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                List<string> currentlyConnectedDevices = androidController.UpdateDeviceList();

                // Compares in both directions so additions and removals are both seen. For
                // example, an old list {A, B} against a new list {B, C} gives 1 and 1, which
                // triggers a resync.
                int iCountFirst = mDeviceList.Except(currentlyConnectedDevices).Count();
                int iCountSecond = currentlyConnectedDevices.Except(mDeviceList).Count();
                if (iCountFirst > 0 || iCountSecond > 0)
                {
                    mDeviceList = currentlyConnectedDevices;
                    if (androidController.HasConnectedDevices)
                    {
                        // The index advances only when nothing was removed, because RemoveAt
                        // shifts the next row into the current slot.
                        for (int iConnectedListIndex = 0; iConnectedListIndex < tabListDevices.Items.Count;)
                        {
                            if (!androidController.ConnectedDevices.Contains(tabListDevices.Items[iConnectedListIndex].Name))
                            {
                                tabListDevices.Items.RemoveAt(iConnectedListIndex);
                            }
                            else
                            {
                                iConnectedListIndex++;
                            }
                        }

                        // The same remove-in-place walk over the dictionary, re-reading the key at
                        // each index after a removal.
                        for (int iCurrentDeviceIndex = 0; iCurrentDeviceIndex < devices.Count;)
                        {
                            if (!androidController.ConnectedDevices.Contains(devices.Keys.ElementAt(iCurrentDeviceIndex)))
                            {
                                devices.Remove(devices.Keys.ElementAt(iCurrentDeviceIndex));
                            }
                            else
                            {
                                iCurrentDeviceIndex++;
                            }
                        }

                        List<string> connetedDeviceList = new List<string>(androidController.ConnectedDevices);
                        for (int iDevice = 0; iDevice < connetedDeviceList.Count; iDevice++)
                        {
                            string deviceId = connetedDeviceList[iDevice];
                            string alias = deviceId;

                            if (deviceAlias.Contains(deviceId))
                            {
                                alias = (string)deviceAlias[deviceId];
                            }
                            else
                            {
                                // A new device with no stored alias is recorded with its id as the
                                // alias.
                                deviceAlias[deviceId] = alias;
                            }

                            if (!devices.ContainsKey(deviceId))
                            {
                                devices.Add(deviceId, androidController.GetConnectedDevice(connetedDeviceList[iDevice]));
                            }

                            // Rows are keyed by item Name, which holds the device id. A device
                            // that is already listed keeps its current row and any edited alias.
                            if (!tabListDevices.Items.ContainsKey(deviceId))
                            {
                                ListViewItem item = new ListViewItem
                                {
                                    Name = deviceId,
                                    Text = deviceId,
                                };
                                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem
                                {
                                    Name = alias,
                                    Text = alias,
                                };
                                item.SubItems.Add(subItem);
                                tabListDevices.Items.Add(item);
                            }

                            deviceAlias[deviceId] = alias;
                        }

                        // A lone device is selected automatically, which raises
                        // SelectedIndexChanged and so sets the file box and enables OK.
                        if (tabListDevices.Items.Count == 1)
                        {
                            tabListDevices.SelectedIndices.Add(0);
                        }
                    }
                    else
                    {
                        tabListDevices.Items.Clear();
                        devices.Clear();
                    }
                }
                else
                {
                    // Snapshot of all stored aliases, used to spot row text that matches none of
                    // them.
                    string[] deviceAliasValues = new string[deviceAlias.Count];
                    deviceAlias.Values.CopyTo(deviceAliasValues, 0);
                    List<string> aliases = new List<string>(deviceAliasValues);

                    foreach (ListViewItem listViewItem in tabListDevices.Items)
                    {
                        // Updates the stored alias when the row's alias text is unknown, or when
                        // it differs both from the id and from the alias stored for that id. For
                        // example, a row for id X renamed to "Phone" stores X → "Phone".
                        if (!aliases.Contains(listViewItem.SubItems[1].Text) ||
                            ((listViewItem.Text.CompareTo(listViewItem.SubItems[1].Text) != 0) &&
                                deviceAlias.Contains(listViewItem.Text) &&
                                    (listViewItem.SubItems[1].Text.CompareTo((string)deviceAlias[listViewItem.Text]) != 0)))
                        {
                            deviceAlias[listViewItem.Text] = listViewItem.SubItems[1].Text;
                        }
                    }
                }

                // OK follows the selection on each tick, including right after rows are removed.
                if (tabListDevices.SelectedItems.Count == 0)
                {
                    btnOk.Enabled = false;
                }
                else
                {
                    btnOk.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// CheckedChanged fires for the radio being unchecked as well, so each level handler acts
        /// only on the one being checked.
        /// </summary>
        private void radioVerbose_CheckedChanged(object sender, EventArgs e)
        {
            if (radioVerbose.Checked)
            {
                LevelFilter = "*:V";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['V'];
            }
        }

        private void radioDebug_CheckedChanged(object sender, EventArgs e)
        {
            if (radioDebug.Checked)
            {
                LevelFilter = "*:D";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['D'];
            }
        }

        private void radioInfo_CheckedChanged(object sender, EventArgs e)
        {
            if (radioInfo.Checked)
            {
                LevelFilter = "*:I";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['I'];
            }
        }

        private void radioWarning_CheckedChanged(object sender, EventArgs e)
        {
            if (radioWarning.Checked)
            {
                LevelFilter = "*:W";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['W'];
            }
        }

        private void radioError_CheckedChanged(object sender, EventArgs e)
        {
            if (radioError.Checked)
            {
                LevelFilter = "*:E";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['E'];
            }
        }

        private void radioFatal_CheckedChanged(object sender, EventArgs e)
        {
            if (radioFatal.Checked)
            {
                LevelFilter = "*:F";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['F'];
            }
        }

        private void radioSilent_CheckedChanged(object sender, EventArgs e)
        {
            if (radioSilent.Checked)
            {
                LevelFilter = "*:S";
                Preferences.LogFormatProperties required = Preferences.mDefaultLogFormats["LogCatThreadTime"];
                MaxLogLevel = required.mLevelStringsShort['S'];
            }
        }

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the poll timer, so disposing the form also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, lays them out, and wires every event handler used above. It also
        /// sets the poll timer to 2000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdbForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tabListDevices = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.radioProcess = new System.Windows.Forms.RadioButton();
            this.radioBrief = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioTime = new System.Windows.Forms.RadioButton();
            this.radioLong = new System.Windows.Forms.RadioButton();
            this.radioThreadTime = new System.Windows.Forms.RadioButton();
            this.radioRaw = new System.Windows.Forms.RadioButton();
            this.radioTag = new System.Windows.Forms.RadioButton();
            this.richTxtFilters = new System.Windows.Forms.RichTextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioSilent = new System.Windows.Forms.RadioButton();
            this.radioFatal = new System.Windows.Forms.RadioButton();
            this.radioError = new System.Windows.Forms.RadioButton();
            this.radioWarning = new System.Windows.Forms.RadioButton();
            this.radioInfo = new System.Windows.Forms.RadioButton();
            this.radioDebug = new System.Windows.Forms.RadioButton();
            this.radioVerbose = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.txtFilename = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.chkAppend = new System.Windows.Forms.CheckBox();
            this.chkMerge = new System.Windows.Forms.CheckBox();
            this.pollTimer = new System.Windows.Forms.Timer(this.components);
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(560, 208);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tabListDevices);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(0);
            this.groupBox2.Size = new System.Drawing.Size(235, 190);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Connected Devices";
            // 
            // tabListDevices
            // 
            this.tabListDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.tabListDevices.FullRowSelect = true;
            this.tabListDevices.GridLines = true;
            this.tabListDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.tabListDevices.HideSelection = false;
            this.tabListDevices.Location = new System.Drawing.Point(3, 14);
            this.tabListDevices.Name = "tabListDevices";
            this.tabListDevices.Size = new System.Drawing.Size(229, 172);
            this.tabListDevices.TabIndex = 1;
            this.tabListDevices.UseCompatibleStateImageBehavior = false;
            this.tabListDevices.View = System.Windows.Forms.View.Details;
            this.tabListDevices.SelectedIndexChanged += new System.EventHandler(this.tabListDevices_SelectedIndexChanged);
            this.tabListDevices.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tabListDevices_MouseDoubleClick);
            this.tabListDevices.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabListDevices_MouseDown);
            this.tabListDevices.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabListDevices_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "DeviceId";
            this.columnHeader1.Width = 116;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Logical Name";
            this.columnHeader2.Width = 109;
            // 
            // radioProcess
            // 
            this.radioProcess.AutoSize = true;
            this.radioProcess.Location = new System.Drawing.Point(12, 46);
            this.radioProcess.Name = "radioProcess";
            this.radioProcess.Size = new System.Drawing.Size(63, 17);
            this.radioProcess.TabIndex = 0;
            this.radioProcess.TabStop = true;
            this.radioProcess.Text = "Process";
            this.radioProcess.UseVisualStyleBackColor = true;
            this.radioProcess.CheckedChanged += new System.EventHandler(this.radioProcess_CheckedChanged);
            // 
            // radioBrief
            // 
            this.radioBrief.AutoSize = true;
            this.radioBrief.Location = new System.Drawing.Point(12, 24);
            this.radioBrief.Name = "radioBrief";
            this.radioBrief.Size = new System.Drawing.Size(46, 17);
            this.radioBrief.TabIndex = 1;
            this.radioBrief.TabStop = true;
            this.radioBrief.Text = "Brief";
            this.radioBrief.UseVisualStyleBackColor = true;
            this.radioBrief.CheckedChanged += new System.EventHandler(this.radioBrief_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioTime);
            this.groupBox1.Controls.Add(this.radioLong);
            this.groupBox1.Controls.Add(this.radioThreadTime);
            this.groupBox1.Controls.Add(this.radioRaw);
            this.groupBox1.Controls.Add(this.radioTag);
            this.groupBox1.Controls.Add(this.radioBrief);
            this.groupBox1.Controls.Add(this.radioProcess);
            this.groupBox1.Location = new System.Drawing.Point(253, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(102, 190);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log format";
            // 
            // radioTime
            // 
            this.radioTime.AutoSize = true;
            this.radioTime.Location = new System.Drawing.Point(12, 116);
            this.radioTime.Name = "radioTime";
            this.radioTime.Size = new System.Drawing.Size(48, 17);
            this.radioTime.TabIndex = 6;
            this.radioTime.TabStop = true;
            this.radioTime.Text = "Time";
            this.radioTime.UseVisualStyleBackColor = true;
            this.radioTime.CheckedChanged += new System.EventHandler(this.radioTime_CheckedChanged);
            // 
            // radioLong
            // 
            this.radioLong.AutoSize = true;
            this.radioLong.Location = new System.Drawing.Point(12, 160);
            this.radioLong.Name = "radioLong";
            this.radioLong.Size = new System.Drawing.Size(49, 17);
            this.radioLong.TabIndex = 5;
            this.radioLong.TabStop = true;
            this.radioLong.Text = "Long";
            this.radioLong.UseVisualStyleBackColor = true;
            this.radioLong.CheckedChanged += new System.EventHandler(this.radioLong_CheckedChanged);
            // 
            // radioThreadTime
            // 
            this.radioThreadTime.AutoSize = true;
            this.radioThreadTime.Location = new System.Drawing.Point(12, 139);
            this.radioThreadTime.Name = "radioThreadTime";
            this.radioThreadTime.Size = new System.Drawing.Size(82, 17);
            this.radioThreadTime.TabIndex = 4;
            this.radioThreadTime.TabStop = true;
            this.radioThreadTime.Text = "ThreadTime";
            this.radioThreadTime.UseVisualStyleBackColor = true;
            this.radioThreadTime.CheckedChanged += new System.EventHandler(this.radioThreadTime_CheckedChanged);
            // 
            // radioRaw
            // 
            this.radioRaw.AutoSize = true;
            this.radioRaw.Location = new System.Drawing.Point(12, 92);
            this.radioRaw.Name = "radioRaw";
            this.radioRaw.Size = new System.Drawing.Size(47, 17);
            this.radioRaw.TabIndex = 3;
            this.radioRaw.TabStop = true;
            this.radioRaw.Text = "Raw";
            this.radioRaw.UseVisualStyleBackColor = true;
            this.radioRaw.CheckedChanged += new System.EventHandler(this.radioRaw_CheckedChanged);
            // 
            // radioTag
            // 
            this.radioTag.AutoSize = true;
            this.radioTag.Location = new System.Drawing.Point(12, 69);
            this.radioTag.Name = "radioTag";
            this.radioTag.Size = new System.Drawing.Size(44, 17);
            this.radioTag.TabIndex = 2;
            this.radioTag.TabStop = true;
            this.radioTag.Text = "Tag";
            this.radioTag.UseVisualStyleBackColor = true;
            this.radioTag.CheckedChanged += new System.EventHandler(this.radioTag_CheckedChanged);
            // 
            // richTxtFilters
            // 
            this.richTxtFilters.Location = new System.Drawing.Point(6, 55);
            this.richTxtFilters.Name = "richTxtFilters";
            this.richTxtFilters.Size = new System.Drawing.Size(230, 131);
            this.richTxtFilters.TabIndex = 4;
            this.richTxtFilters.Text = "";
            this.richTxtFilters.TextChanged += new System.EventHandler(this.richTxtFilters_TextChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioSilent);
            this.groupBox3.Controls.Add(this.radioFatal);
            this.groupBox3.Controls.Add(this.radioError);
            this.groupBox3.Controls.Add(this.radioWarning);
            this.groupBox3.Controls.Add(this.radioInfo);
            this.groupBox3.Controls.Add(this.radioDebug);
            this.groupBox3.Controls.Add(this.radioVerbose);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.richTxtFilters);
            this.groupBox3.Location = new System.Drawing.Point(361, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(354, 190);
            this.groupBox3.TabIndex = 10;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Filters";
            // 
            // radioSilent
            // 
            this.radioSilent.AutoSize = true;
            this.radioSilent.Location = new System.Drawing.Point(257, 167);
            this.radioSilent.Name = "radioSilent";
            this.radioSilent.Size = new System.Drawing.Size(67, 17);
            this.radioSilent.TabIndex = 31;
            this.radioSilent.TabStop = true;
            this.radioSilent.Text = "S - Silent";
            this.radioSilent.UseVisualStyleBackColor = true;
            this.radioSilent.CheckedChanged += new System.EventHandler(this.radioSilent_CheckedChanged);
            // 
            // radioFatal
            // 
            this.radioFatal.AutoSize = true;
            this.radioFatal.Location = new System.Drawing.Point(257, 144);
            this.radioFatal.Name = "radioFatal";
            this.radioFatal.Size = new System.Drawing.Size(63, 17);
            this.radioFatal.TabIndex = 30;
            this.radioFatal.TabStop = true;
            this.radioFatal.Text = "F - Fatal";
            this.radioFatal.UseVisualStyleBackColor = true;
            this.radioFatal.CheckedChanged += new System.EventHandler(this.radioFatal_CheckedChanged);
            // 
            // radioError
            // 
            this.radioError.AutoSize = true;
            this.radioError.Location = new System.Drawing.Point(257, 120);
            this.radioError.Name = "radioError";
            this.radioError.Size = new System.Drawing.Size(63, 17);
            this.radioError.TabIndex = 29;
            this.radioError.TabStop = true;
            this.radioError.Text = "E - Error";
            this.radioError.UseVisualStyleBackColor = true;
            this.radioError.CheckedChanged += new System.EventHandler(this.radioError_CheckedChanged);
            // 
            // radioWarning
            // 
            this.radioWarning.AutoSize = true;
            this.radioWarning.Location = new System.Drawing.Point(257, 96);
            this.radioWarning.Name = "radioWarning";
            this.radioWarning.Size = new System.Drawing.Size(85, 17);
            this.radioWarning.TabIndex = 28;
            this.radioWarning.TabStop = true;
            this.radioWarning.Text = "W - Warning";
            this.radioWarning.UseVisualStyleBackColor = true;
            this.radioWarning.CheckedChanged += new System.EventHandler(this.radioWarning_CheckedChanged);
            // 
            // radioInfo
            // 
            this.radioInfo.AutoSize = true;
            this.radioInfo.Location = new System.Drawing.Point(257, 72);
            this.radioInfo.Name = "radioInfo";
            this.radioInfo.Size = new System.Drawing.Size(55, 17);
            this.radioInfo.TabIndex = 27;
            this.radioInfo.TabStop = true;
            this.radioInfo.Text = "I - Info";
            this.radioInfo.UseVisualStyleBackColor = true;
            this.radioInfo.CheckedChanged += new System.EventHandler(this.radioInfo_CheckedChanged);
            // 
            // radioDebug
            // 
            this.radioDebug.AutoSize = true;
            this.radioDebug.Location = new System.Drawing.Point(257, 48);
            this.radioDebug.Name = "radioDebug";
            this.radioDebug.Size = new System.Drawing.Size(74, 17);
            this.radioDebug.TabIndex = 26;
            this.radioDebug.TabStop = true;
            this.radioDebug.Text = "D - Debug";
            this.radioDebug.UseVisualStyleBackColor = true;
            this.radioDebug.CheckedChanged += new System.EventHandler(this.radioDebug_CheckedChanged);
            // 
            // radioVerbose
            // 
            this.radioVerbose.AutoSize = true;
            this.radioVerbose.Location = new System.Drawing.Point(257, 23);
            this.radioVerbose.Name = "radioVerbose";
            this.radioVerbose.Size = new System.Drawing.Size(80, 17);
            this.radioVerbose.TabIndex = 25;
            this.radioVerbose.TabStop = true;
            this.radioVerbose.Text = "V - Verbose";
            this.radioVerbose.UseVisualStyleBackColor = true;
            this.radioVerbose.CheckedChanged += new System.EventHandler(this.radioVerbose_CheckedChanged);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(6, 21);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(243, 31);
            this.label8.TabIndex = 17;
            this.label8.Text = "Enter logcat filters space separated in the format <module>:<level>";
            // 
            // txtFilename
            // 
            this.txtFilename.Location = new System.Drawing.Point(94, 210);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.Size = new System.Drawing.Size(153, 20);
            this.txtFilename.TabIndex = 3;
            this.txtFilename.TextChanged += new System.EventHandler(this.txtFilename_TextChanged);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(253, 208);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(26, 23);
            this.btnBrowse.TabIndex = 12;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 213);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(76, 13);
            this.label9.TabIndex = 13;
            this.label9.Text = "Destination file";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(640, 208);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.bntOk_Click);
            // 
            // chkAppend
            // 
            this.chkAppend.AutoSize = true;
            this.chkAppend.Location = new System.Drawing.Point(285, 212);
            this.chkAppend.Name = "chkAppend";
            this.chkAppend.Size = new System.Drawing.Size(63, 17);
            this.chkAppend.TabIndex = 5;
            this.chkAppend.Text = "Append";
            this.chkAppend.UseVisualStyleBackColor = true;
            this.chkAppend.CheckedChanged += new System.EventHandler(this.chkAppend_CheckedChanged);
            // 
            // chkMerge
            // 
            this.chkMerge.AutoSize = true;
            this.chkMerge.Location = new System.Drawing.Point(361, 212);
            this.chkMerge.Name = "chkMerge";
            this.chkMerge.Size = new System.Drawing.Size(134, 17);
            this.chkMerge.TabIndex = 14;
            this.chkMerge.Text = "Merge in Selected Tab";
            this.chkMerge.UseVisualStyleBackColor = true;
            this.chkMerge.CheckedChanged += new System.EventHandler(this.chkMerge_CheckedChanged);
            // 
            // pollTimer
            // 
            this.pollTimer.Interval = 2000;
            this.pollTimer.Tick += new System.EventHandler(this.pollTimer_Tick);
            // 
            // AdbForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(729, 243);
            this.Controls.Add(this.chkMerge);
            this.Controls.Add(this.chkAppend);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdbForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LogCat Settings";
            this.VisibleChanged += new System.EventHandler(this.AdbForm_VisibleChanged);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Button btnCancel;
        private GroupBox groupBox2;
        private RadioButton radioProcess;
        private RadioButton radioBrief;
        private GroupBox groupBox1;
        private RadioButton radioThreadTime;
        private RadioButton radioRaw;
        private RadioButton radioTag;
        private RadioButton radioLong;
        private RichTextBox richTxtFilters;
        private GroupBox groupBox3;
        private Label label8;
        private RadioButton radioTime;
        private TextBox txtFilename;
        private Button btnBrowse;
        private Label label9;
        private Button btnOk;
        private CheckBox chkAppend;
        /// <summary>
        /// Column 0 holds the device id, which is also each item's Name, and column 1 holds the
        /// editable alias.
        /// </summary>
        private ListView tabListDevices;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private CheckBox chkMerge;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and can modify the list
        /// directly.
        /// </summary>
        private Timer pollTimer;
        private RadioButton radioSilent;
        private RadioButton radioFatal;
        private RadioButton radioError;
        private RadioButton radioWarning;
        private RadioButton radioInfo;
        private RadioButton radioDebug;
        private RadioButton radioVerbose;
    }
}
