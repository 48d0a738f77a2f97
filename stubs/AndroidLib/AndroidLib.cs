// Stand-in for AndroidLib (not served by any package registry): runs the adb executable found
// on PATH (or Preferences' mAdbPath) and parses its real output. A logcat command that carries
// ">" or ">>" redirection runs through /bin/sh -c (cmd.exe /C on Windows).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AndroidLib
{
    public class AndroidDevice
    {
        public string SerialNumber { get; }
        public string Alias { get; set; }
        public string LogcatFilename { get; set; }

        public AndroidDevice(string serialNumber)
        {
            SerialNumber = serialNumber;
            Alias = serialNumber;
        }
    }

    public class AdbCommand
    {
        internal readonly List<string> Arguments;
        internal int Timeout = -1;

        internal AdbCommand(IEnumerable<string> arguments)
        {
            Arguments = arguments.ToList();
        }

        public AdbCommand WithTimeout(int milliseconds)
        {
            Timeout = milliseconds;
            return this;
        }
    }

    public static class Adb
    {
        internal static string AdbPath
        {
            get
            {
                var settings = TailExpert.Preferences.Instance?.mGlobalSettings;
                return string.IsNullOrEmpty(settings?.mAdbPath) ? "adb" : settings.mAdbPath;
            }
        }

        public static AdbCommand FormAdbCommand(AndroidDevice device, string command, params string[] args)
        {
            var all = new List<string>();
            if (device != null)
            {
                all.Add("-s");
                all.Add(device.SerialNumber);
            }
            all.Add(command);
            all.AddRange(args.Where(a => !string.IsNullOrEmpty(a)));
            return new AdbCommand(all);
        }

        private static string Quote(string arg)
        {
            if (arg == ">" || arg == ">>" || (arg.StartsWith("\"") && arg.EndsWith("\"")))
            {
                return arg;
            }
            return "'" + arg.Replace("'", "'\\''") + "'";
        }

        private static ProcessStartInfo StartInfo(AdbCommand command)
        {
            bool redirected = command.Arguments.Any(a => a == ">" || a == ">>");
            if (!redirected)
            {
                return new ProcessStartInfo(AdbPath, string.Join(" ", command.Arguments.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)));
            }
            // exec: the shell becomes adb, so the returned process is adb itself
            string line = "exec " + Quote(AdbPath) + " " + string.Join(" ", command.Arguments.Select(Quote));
            return Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new ProcessStartInfo("cmd.exe", "/C " + line)
                : new ProcessStartInfo("/bin/sh", "-c \"" + line.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
        }

        /// <summary>Runs the command and returns its output; with forceRegular false a timeout kills it.</summary>
        public static string ExecuteAdbCommand(AdbCommand command, bool forceRegular)
        {
            var info = StartInfo(command);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(command.Timeout < 0 || forceRegular ? int.MaxValue : command.Timeout))
                {
                    process.Kill();
                }
                return output.Wait(1000) ? output.Result : string.Empty;
            }
        }

        /// <summary>Starts the command without waiting for it and returns its process.</summary>
        public static Process ExecuteAdbCommandAsAdminNoReturn(AdbCommand command)
        {
            var info = StartInfo(command);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            return Process.Start(info);
        }
    }

    public class AndroidController
    {
        private static readonly Lazy<AndroidController> mInstance = new Lazy<AndroidController>(() => new AndroidController());
        private readonly Dictionary<string, AndroidDevice> mDevices = new Dictionary<string, AndroidDevice>();

        public static AndroidController Instance => mInstance.Value;

        public List<string> ConnectedDevices { get; private set; } = new List<string>();

        public bool HasConnectedDevices => ConnectedDevices.Count > 0;

        /// <summary>Asks adb for the attached devices ("serial\tdevice" lines) and returns their serials.</summary>
        public List<string> UpdateDeviceList()
        {
            var list = new List<string>();
            try
            {
                string output = Adb.ExecuteAdbCommand(Adb.FormAdbCommand(null, "devices").WithTimeout(5000), false);
                foreach (var line in output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 2 && parts[1] == "device")
                    {
                        list.Add(parts[0]);
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // adb is not installed: no devices
            }
            lock (mDevices)
            {
                ConnectedDevices = list;
                foreach (var serial in list.Where(s => !mDevices.ContainsKey(s)))
                {
                    mDevices[serial] = new AndroidDevice(serial);
                }
            }
            return new List<string>(list);
        }

        public AndroidDevice GetConnectedDevice(string serial)
        {
            lock (mDevices)
            {
                return ConnectedDevices.Contains(serial) && mDevices.TryGetValue(serial, out var device) ? device : null;
            }
        }

        public bool IsDeviceConnected(string serial)
        {
            return UpdateDeviceList().Contains(serial);
        }
    }
}
