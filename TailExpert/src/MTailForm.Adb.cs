/*
 * Handles the Android logcat commands. It opens one logcat tab per selected device through
 * AdbForm, rewrites the logcat filter of the active tab, restarts the tab's adb logcat process,
 * and opens an adb shell on its device. Commands on an existing tab go through ActiveAdbTail,
 * which finds the tab's AdbTail engine. They also use the AdbProperties in the tab's tag, whose
 * connection per serial number holds the running adb process. Changing the filter edits the tail's
 * argument string first and then restarts the process with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using AndroidLib;

namespace TailExpert
{
    /// <summary>The Android logcat commands of the File and Adb menus.</summary>
    public partial class MTailForm
    {
        /// <summary>Picks devices and logcat options in AdbForm and opens a logcat tab per device (one merged tab when asked).</summary>
        private void openAdbLogcatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< openAdbLogcatToolStripMenuItem_Click()");
            using (var form = new AdbForm(string.Empty))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    OpenAdbTabs(form);
                }
            }
            log.Info("<<EXIT >> openAdbLogcatToolStripMenuItem_Click()");
        }

        private void OpenAdbTabs(AdbForm form)
        {
            var tabs = new List<ExtendedTabPage>();
            foreach (var device in form.SelectedDevices.Values)
            {
                // Each device gets its own tab, fed from its own logcat file; the level filter and
                // the text filter are joined with a space into one filter string.
                var tab = AdbLogTab(new[] { device.LogcatFilename }, device, form.LevelFilter + " " + form.Filter, form.Format, false, false, null, Preferences.Side.Any, false, form.Append, Preferences.Instance.mGlobalSettings.mAndroidAdbSettings);
                if (tab != null)
                {
                    tabs.Add(tab);
                }
            }
            // Merging needs at least two tabs that opened; a single tab is left as it is.
            if (form.Merge && tabs.Count > 1)
            {
                MergeLogTab(tabs, false, false, null, Preferences.Side.Any);
            }
        }

        private AdbTail ActiveAdbTail()
        {
            // Returns null when there is no active tab, when it is not an ADB tab, or when it has
            // no AdbTail engine; the first AdbTail wins if there are several.
            return MActivatedTab?._mLogPanel._mTailType == TailType.ADB_TAIL ? MActivatedTab._mLogPanel._mTail.OfType<AdbTail>().FirstOrDefault() : null;
        }

        /// <summary>Starts the active tab's logcat again with the filter chosen in AdbForm.</summary>
        private void changeLogcatFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tail = ActiveAdbTail();
            if (tail?._mDevice == null)
            {
                return;
            }
            using (var form = new AdbForm(tail._mDevice.Alias) { FormatEnable = false, FileEnable = false, AppendEnable = false, MergeEnable = false })
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The existing arguments are split into tokens; only the first token and the
                // tokens after the first > or >> survive the rewrite.
                var args = tail._mLogcatArgs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                int redirect = args.FindIndex(a => a == ">" || a == ">>");
                // Example: args "A X > F" with level L and filter G become "A L G >> F " with a
                // trailing space; the redirect is always written back as >>.
                tail._mLogcatArgs = string.Join(" ", new[] { args[0], form.LevelFilter, form.Filter, ">>" }.Concat(args.Skip(redirect + 1))) + " ";
                RestartLogcat(tail);
            }
        }

        /// <summary>Stops the logcat that writes the tail's file and starts it again with the tail's arguments.</summary>
        private void RestartLogcat(AdbTail tail)
        {
            // Nothing happens unless the active tab's tag holds AdbProperties with a connection
            // for this device's serial number.
            if (MActivatedTab._mLogPanel._mTag is Utils.AdbProperties adb && adb.connProperties.TryGetValue(tail._mDevice.SerialNumber, out var connection))
            {
                try
                {
                    // Kill can still throw InvalidOperationException if the process exits between
                    // this check and the call; that is logged and the restart goes on.
                    if (connection.adbProcess != null && !connection.adbProcess.HasExited)
                    {
                        connection.adbProcess.Kill();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    log.Error("Exception: " + ex.Message);
                }
                // The new process replaces the stored one, so a later restart kills this one. The
                // arguments are split on spaces again.
                connection.adbProcess = Adb.ExecuteAdbCommandAsAdminNoReturn(Adb.FormAdbCommand(tail._mDevice, "logcat", tail._mLogcatArgs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            }
        }

        private void resetAdbDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tail = ActiveAdbTail();
            if (tail?._mDevice != null)
            {
                RestartLogcat(tail);
            }
        }

        /// <summary>Opens an adb shell on the active tab's device in a terminal.</summary>
        private void openAdbShellToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tail = ActiveAdbTail();
            if (tail?._mDevice == null)
            {
                return;
            }
            // The adb path comes from the global settings and is placed unquoted in the command
            // line.
            string adb = Preferences.Instance.mGlobalSettings.mAdbPath;
            try
            {
                // On Windows, cmd /K keeps the console open after the shell ends; elsewhere the
                // shell runs inside x-terminal-emulator.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new ProcessStartInfo("cmd.exe", "/K " + adb + " -s " + tail._mDevice.SerialNumber + " shell")
                    : new ProcessStartInfo("x-terminal-emulator", "-e " + adb + " -s " + tail._mDevice.SerialNumber + " shell"));
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // A Win32Exception means the terminal program could not be started; it is reported
                // and nothing else changes.
                MessageBox.Show(ex.Message, "adb shell", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
