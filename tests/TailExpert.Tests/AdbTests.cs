/*
 * Tests the logcat tab without a device. The static constructor puts the stubs/adb folder at the
 * front of PATH, so the adb program that a logcat tab starts by name is the one found there.
 * OpenLogcat registers an answer for the AdbForm dialog before clicking the menu item, because the
 * dialog opens during that click. It then checks that the new active tab holds an ADB tail. One
 * test checks how streamed lines split into columns. The other creates and deletes the file named
 * by TAILEXPERT_ADB_OFFLINE to take the device offline and back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class AdbTests
    {
        static AdbTests()
        {
            // The path is taken relative to the folder the test binaries run from, so it only
            // works while the build output sits five levels below the folder that holds stubs.
            var stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/adb"));
            // The colon separator is the Unix PATH form. Putting the folder first means it is
            // searched before any installed adb.
            Environment.SetEnvironmentVariable("PATH", stub + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        private static ExtendedTabPage OpenLogcat(MTailForm form, string file = null)
        {
            Ui.AnswerDialog<AdbForm>(dialog =>
            {
                if (file != null)
                {
                    // Without a file argument, txtFilename keeps whatever name the dialog
                    // proposes.
                    Ui.Get<TextBox>(dialog, "txtFilename").Text = file;
                }
                Ui.Call(dialog, "bntOk_Click", dialog, EventArgs.Empty);
            });
            Ui.Click(form, "openAdbLogcatToolStripMenuItem_Click");
            var tab = form.MActivatedTab;
            // This assertion fails if the dialog was not answered, because then no logcat tab
            // would have become active.
            Assert.Equal(TailType.ADB_TAIL, tab._mLogPanel._mTailType);
            return tab;
        }

        [Fact]
        public void LogcatOfTheDeviceStreamsIntoColumnsWithApplicationNames()
        {
            using (var form = Ui.ShowMainForm())
            {
                // a time threshold above the sample time still hands on a slow log in batches
                int threshold = Preferences.Instance.mGlobalSettings.mFileTimeThreshold;
                // 1000 ms is set before the tab opens and is restored just after it, so only the
                // tail created by OpenLogcat runs with this threshold.
                Preferences.Instance.mGlobalSettings.mFileTimeThreshold = 1000;
                // the logcat goes to the file typed into the dialog
                var file = Path.Combine(Path.GetTempPath(), "tailexpert-logcat-" + Guid.NewGuid().ToString("N") + ".log");
                var tab = OpenLogcat(form, file);
                Preferences.Instance.mGlobalSettings.mFileTimeThreshold = threshold;
                Assert.Equal(file, tab._mLogPanel._mFilename);
                // Waits up to 15 s for at least 8 rows. On failure, the message shows the row
                // count, the tail's text count and the file length, which tells at which step the
                // data stopped.
                Assert.True(Ui.WaitFor(() => tab._mLogPanel._mlistview._mItemsCache.Count >= 8, 15000), "rows: " + tab._mLogPanel._mlistview._mItemsCache.Count + " log: " + tab._mLogPanel._mLogText.Count + " file: " + File.ReadAllText(tab._mLogPanel._mFilename).Length);
                var lv = tab._mLogPanel._mlistview;
                // First throws if no row has the CameraService tag, which fails the test as well.
                var camera = lv._mItemsCache.First(i => i.SubItems[lv.Columns.IndexOfKey("Tag")].Text == "CameraService");
                Assert.Equal("Application", lv.Columns[lv.Columns.IndexOfKey("Pid")].Text);
                // The Pid column is headed Application, and its cells show the package name
                // instead of a process number.
                Assert.Equal("com.example.camera", camera.SubItems[lv.Columns.IndexOfKey("Pid")].Text);
                Assert.Contains(camera.SubItems[lv.Columns.IndexOfKey("Level")].Text, new[] { "I", "E" });
                ((AdbTail)tab._mLogPanel._mTail[0])._mDevice = null;
            }
        }

        [Fact]
        public void DisconnectedDeviceMarksTheTab()
        {
            var offline = Path.GetTempFileName();
            // GetTempFileName creates the file. Deleting it leaves a unique path that does not
            // exist yet, so the device starts online, and writing the file later takes it offline.
            File.Delete(offline);
            Environment.SetEnvironmentVariable("TAILEXPERT_ADB_OFFLINE", offline);
            try
            {
                using (var form = Ui.ShowMainForm())
                {
                    var tab = OpenLogcat(form);
                    var tail = (AdbTail)tab._mLogPanel._mTail[0];
                    Assert.True(Ui.WaitFor(() => tab._mLogPanel._mlistview._mItemsCache.Count > 0, 15000));
                    File.WriteAllText(offline, "gone");
                    // Ui.Get reads the tail's private flag by name. Writing the file must set it
                    // within 15 s.
                    Assert.True(Ui.WaitFor(() => Ui.Get<bool>(tail, "_mDeviceDisconnected"), 15000));
                    // Once the tail reports the disconnect, the tab's indicator timer must start
                    // within 2 s.
                    Assert.True(Ui.WaitFor(() => Ui.Get<Timer>(tab, "_disconnectIndicatorTimer").Enabled, 2000));
                    File.Delete(offline);
                    // Deleting the file must clear the flag again, so the tail has to keep
                    // watching after a disconnect.
                    Assert.True(Ui.WaitFor(() => !Ui.Get<bool>(tail, "_mDeviceDisconnected"), 15000));
                    tail._mDevice = null;
                }
            }
            finally
            {
                // Cleared in finally, so a failed assertion does not leave later tests with an
                // offline device.
                Environment.SetEnvironmentVariable("TAILEXPERT_ADB_OFFLINE", null);
                File.Delete(offline);
            }
        }
    }
}
