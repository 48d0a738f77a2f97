using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TailExpert.Tests
{
    /// <summary>Starts a program the tests talk to on loopback, and stops it again.</summary>
    public abstract class LocalHost : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits, so instances never share a folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "tailexpert-host-" + Guid.NewGuid().ToString("N"));
        protected Process mProcess;

        protected void Start(string program, string arguments, int port)
        {
            Directory.CreateDirectory(Folder);
            // Standard error is redirected so that a failed start can report it in the exception
            // below.
            mProcess = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            var end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // ReadToEnd returns only once the process closes its error stream.
            throw new InvalidOperationException(program + " did not start: " + mProcess.StandardError.ReadToEnd());
        }

        protected static void Run(string program, string arguments)
        {
            // Run waits for the command to end but does not check its exit code.
            using (var p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                p.WaitForExit();
            }
        }

        public void Dispose()
        {
            if (mProcess != null && !mProcess.HasExited)
            {
                // WaitForExit after Kill lets the process end fully, closing its listening port,
                // before Dispose returns.
                mProcess.Kill();
                mProcess.WaitForExit();
            }
        }
    }

    /// <summary>Debian's OpenSSH server on 127.0.0.1:2222 with its own host key; user tailtest, password tailpass.</summary>
    public class SshServer : LocalHost
    {
        public const int Port = 2222;
        public const string User = "tailtest";
        public const string Password = "tailpass";
        public readonly string Home = "/home/" + User;

        public SshServer()
        {
            // An existing home folder is taken to mean that the user and its password are already
            // set, so the two commands run once per machine.
            if (!Directory.Exists(Home))
            {
                Run("useradd", "-m " + User);
                // chpasswd reads "user:password" from standard input, which the shell pipe
                // supplies.
                Run("/bin/sh", "-c \"echo " + User + ":" + Password + " | chpasswd\"");
            }
            Directory.CreateDirectory(Folder);
            // OpenSSH's sshd refuses to start without the /run/sshd folder.
            Directory.CreateDirectory("/run/sshd");
            Run("ssh-keygen", "-q -t ed25519 -N '' -f " + Folder + "/host");
            // StrictModes no stops sshd from rejecting the key for the temp folder's permissions.
            // internal-sftp serves SFTP from inside sshd.
            File.WriteAllText(Folder + "/sshd_config", "Port " + Port + "\nListenAddress 127.0.0.1\nHostKey " + Folder + "/host\nPasswordAuthentication yes\nUsePAM yes\nStrictModes no\nPidFile " + Folder + "/sshd.pid\nSubsystem sftp internal-sftp\n");
            // -D keeps sshd in the foreground so mProcess is the server itself, and -e sends its
            // log to standard error.
            Start("/usr/sbin/sshd", "-D -e -f " + Folder + "/sshd_config", Port);
        }

        public Preferences.SftpCredentials Credentials(string password = Password)
        {
            // The password parameter lets a test sign in with a wrong password.
            return new Preferences.SftpCredentials { Host = "127.0.0.1", Port = Port, Authentication = new Preferences.AuthenticationSettings(User, password) { AuthMethod = Preferences.eAuthMethod.Password } };
        }
    }
}

namespace TailExpert.Tests
{
    /// <summary>Debian's mosquitto broker on 127.0.0.1:18830: anonymous clients, and user tailuser with password tailpass.</summary>
    public class MqttBroker : LocalHost
    {
        public const int Port = 18830;

        public MqttBroker()
        {
            System.IO.Directory.CreateDirectory(Folder);
            // -c creates the password file, and -b takes the password from the command line
            // instead of asking for it.
            Run("mosquitto_passwd", "-b -c " + Folder + "/passwords tailuser tailpass");
            // allow_anonymous true together with password_file lets both anonymous clients and
            // tailuser connect.
            System.IO.File.WriteAllText(Folder + "/mosquitto.conf", "listener " + Port + " 127.0.0.1\nallow_anonymous true\npassword_file " + Folder + "/passwords\n");
            Start("mosquitto", "-c " + Folder + "/mosquitto.conf", Port);
        }

        public void Publish(string topic, string message)
        {
            // Each call starts a new mosquitto_pub that publishes once, and it has ended before
            // Publish returns.
            Run("mosquitto_pub", "-h 127.0.0.1 -p " + Port + " -t " + topic + " -m \"" + message + "\"");
        }
    }
}
