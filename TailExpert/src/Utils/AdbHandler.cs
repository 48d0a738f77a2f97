/*
 * Runs the adb tool as a child process. It lists device serials, stops the adb server and starts a
 * logcat capture redirected into a file. The adb path comes from the global preferences. Short
 * commands run and wait for their output. The logcat capture goes through cmd.exe and keeps
 * running, with its Process kept in adbProcess. A separate static method lists device processes
 * through the AndroidLib Adb helpers. AdbProperties only groups per-device lookup data.
 */
using AndroidLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace TailExpert.Utils
{
    public class AdbHandler
    {
        public Process adbProcess
        {
            get; set;
        }

        public AdbHandler()
        {
        }

        /// <summary>
        /// Does nothing when the adb path is empty or the file is missing. Otherwise it starts
        /// cmd.exe without waiting, so the returned process may still be running. Start errors go
        /// to a message box instead of the caller.
        /// </summary>
        private void RunAdbAsAdmin(string arguments)
        {
            if (!string.IsNullOrEmpty(Preferences.Instance.mGlobalSettings.mAdbPath) &&
                System.IO.File.Exists(Preferences.Instance.mGlobalSettings.mAdbPath))
            {
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                        Verb = "runas",
                        CreateNoWindow = true,
                        FileName = "cmd.exe",
                        // The adb path is quoted, and the whole command too, so cmd keeps a path
                        // with spaces in one piece.
                        Arguments = "/C \"\"" + Preferences.Instance.mGlobalSettings.mAdbPath + "\" " + arguments + "\""

                    };
                    adbProcess = new Process();
                    adbProcess.StartInfo = info;
                    adbProcess.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Unlike RunAdbAsAdmin, this does not check the adb path. It reads all of standard output
        /// before WaitForExit. Waiting first could stall once the output pipe buffer fills, because
        /// adb would block on writing.
        /// </summary>
        private string RunAdb(string arguments)
        {
            {
                var tmpProcess = new Process
                {
                    StartInfo = {
                    FileName = Preferences.Instance.mGlobalSettings.mAdbPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                }
                };

                tmpProcess.Start();
                var AdbOutput = tmpProcess.StandardOutput.ReadToEnd();
                tmpProcess.WaitForExit();
                return AdbOutput;
            }
        }

        public List<string> GetDevices()
        {
            List<string> devices = new List<string>();

            var output = RunAdb("devices");
            foreach (string line in output.Split('\n'))
            {
                // Keeps only "<serial>\t<state>" lines, so the "List of devices attached" header
                // and blank lines are skipped.
                if (line.IndexOf('\t') > 0)
                {
                    // For "emulator-5554\tdevice" this adds "emulator-5554". The '\r' left by
                    // splitting on '\n' sits after the tab, so it never reaches the serial.
                    devices.Add(line.Substring(0, line.IndexOf('\t')));
                }
            }

            return devices;
        }

        public void KillServer()
        {
            // Runs synchronously through RunAdb and ignores the output.
            RunAdb("kill-server");
        }

        public void RunLogcat(string device, string format, string filename, string filters, bool append)
        {
            // Device, format and filters are caret-escaped for cmd.exe; the filename is quoted
            // (a file name holds no quote), so a path with spaces stays one target. Only the
            // redirect token stays raw so cmd treats it as output redirection (">>" appends, ">"
            // overwrites).
            RunAdbAsAdmin(string.Format("-s {0} logcat -v {1} {2} {3} \"{4}\"",
                EscapeCmdArgument(device), EscapeCmdArgument(format), EscapeCmdArgument(filters),
                append ? ">>" : ">", filename.Replace("\"", string.Empty)));
        }

        /// <summary>
        /// Strips CR and LF so a value cannot end the cmd line early. It puts '^' before each cmd
        /// metacharacter, so "a&amp;b" becomes "a^&amp;b". Null and empty values come back
        /// unchanged.
        /// </summary>
        private static string EscapeCmdArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\r' || c == '\n')
                {
                    continue;
                }
                if ("^&|<>()\"%!".IndexOf(c) >= 0)
                {
                    sb.Append('^');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static Dictionary<string, string> GetProcessList(AndroidDevice device)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            List<String> command = new List<string> { "ps", "-A" };
            // Runs "ps -A" in the device shell with a 1000 ms timeout.
            AdbCommand adbCommand = Adb.FormAdbCommand(device, "shell", command.ToArray());
            adbCommand.WithTimeout(1000);
            string commandResult = Adb.ExecuteAdbCommand(adbCommand, false);
            // Splits on both '\n' and '\r' and drops empty entries, so CRLF endings leave no blank
            // lines.
            foreach (string processLine in commandResult.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splits on runs of spaces, because ps pads its columns. Lines with eight or fewer
                // tokens are skipped.
                string[] processData = processLine.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (processData.Length > 8)
                {
                    //1: pid
                    //last: process name
                    retVal.Add(processData[1], processData[processData.Length - 1]);
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Groups lookup data for adb sessions in settable properties. It holds a process table, a
    /// blacklist, an index and per-key connection details, and nothing here fills or reads them.
    /// </summary>
    class AdbProperties
    {
        public int PIDIndex
        {
            get;set;
        }

        public Dictionary<string, string> ProcessTable
        {
            get;set;
        }

        public List<string> ProcessBlacklist
        {
            get; set;
        }

        public Dictionary<string, ConnectionProperties> connProperties
        {
            get;set;
        }

        /// <summary>
        /// Pairs an AndroidDevice with the Process started for it.
        /// </summary>
        internal class ConnectionProperties
        {
            public AndroidDevice Device
            {
                get; set;
            }

            public Process adbProcess
            {
                get; set;
            }
        }
    }
}
