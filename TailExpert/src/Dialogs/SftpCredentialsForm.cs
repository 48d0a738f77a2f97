/*
 * Collects SFTP connection details. Stored credentials are keyed by host name; picking a stored
 * host copies its entry into the fields through Fill, and the first one is picked on opening.
 * Reading Credentials builds a new entry from the fields, reads the private key file into it and
 * writes it to the stored table under the host text, so each read replaces that host's entry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Renci.SshNet;

namespace TailExpert
{
    /// <summary>Host, port, user, password or private key file, and proxy of an SFTP connection; stored hosts are offered again.</summary>
    public class SftpCredentialsForm : DialogForm
    {
        private readonly ComboBox mHost = new ComboBox { Width = 220 };
        private readonly NumericUpDown mPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 22, Width = 80 };
        private readonly TextBox mUser = new TextBox { Width = 220 };
        private readonly ComboBox mMethod = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TextBox mPassword = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly TextBox mKeyFile = new TextBox { Width = 220 };
        private readonly ComboBox mProxyType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TextBox mProxyHost = new TextBox { Width = 220 };
        private readonly NumericUpDown mProxyPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 8080, Width = 80 };
        private readonly TextBox mProxyUser = new TextBox { Width = 220 };
        private readonly TextBox mProxyPassword = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly CheckBox mSystemProxy = new CheckBox { Text = "Use system proxy", AutoSize = true };

        public SftpCredentialsForm() : base("Open SFTP file")
        {
            // Holds the enum values themselves so AuthMethod can cast SelectedItem back; index 0
            // makes Password the default, and the drop-down list style keeps some item selected.
            mMethod.Items.AddRange(new object[] { Preferences.eAuthMethod.Password, Preferences.eAuthMethod.Keyfile, Preferences.eAuthMethod.KeyfilePlusPassword });
            mMethod.SelectedIndex = 0;
            mProxyType.Items.AddRange(Enum.GetValues(typeof(ProxyTypes)).Cast<object>().ToArray());
            mProxyType.SelectedItem = ProxyTypes.None;
            // Hosts come from the stored table's keys; the combo stays editable, so a new host can
            // be typed, which selects no item and fills nothing.
            mHost.Items.AddRange(Preferences.Instance.mGlobalSettings.mSftpCredentials.Keys.ToArray<object>());
            // The selected item is always one of the stored keys, so the lookup finds its entry.
            mHost.SelectedIndexChanged += (s, e) => Fill(Preferences.Instance.mGlobalSettings.mSftpCredentials[(string)mHost.SelectedItem]);
            var browse = new Button { Text = "...", Width = 30 };
            browse.Click += (s, e) =>
            {
                using (var dialog = new OpenFileDialog { Title = "Private key file" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        mKeyFile.Text = dialog.FileName;
                    }
                }
            };
            // Puts two controls in one flow panel so they share the value column and the table
            // keeps two cells per row.
            Control Pair(Control first, Control second)
            {
                var pair = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
                pair.Controls.Add(first);
                pair.Controls.Add(second);
                return pair;
            }
            Row("Host", mHost);
            Row("Port", mPort);
            Row("User", mUser);
            Row("Authentication", mMethod);
            Row("Password", mPassword);
            Row("Private key file", Pair(mKeyFile, browse));
            Row("Proxy", Pair(mProxyType, mSystemProxy));
            Row("Proxy host", mProxyHost);
            Row("Proxy port", mProxyPort);
            Row("Proxy user", mProxyUser);
            Row("Proxy password", mProxyPassword);
            AddButtons();
            // Selecting the first host comes after the handler is attached, so it raises
            // SelectedIndexChanged and pre-fills the form from that stored entry.
            if (mHost.Items.Count > 0)
            {
                mHost.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Copies a stored entry into the fields; its ports must lie in 1..65535 or the
        /// NumericUpDown assignment throws. The key file box is not touched.
        /// </summary>
        private void Fill(Preferences.SftpCredentials credentials)
        {
            mHost.Text = credentials.Host;
            mPort.Value = credentials.Port;
            mUser.Text = credentials.Authentication.Username;
            mMethod.SelectedItem = credentials.Authentication.AuthMethod;
            mPassword.Text = credentials.Authentication.Password;
            mProxyType.SelectedItem = credentials.Proxy.ProxyType;
            mProxyHost.Text = credentials.Proxy.Host;
            mProxyPort.Value = credentials.Proxy.Port;
            mProxyUser.Text = credentials.Proxy.Username;
            mProxyPassword.Text = credentials.Proxy.Password;
            mSystemProxy.Checked = credentials.Proxy.UseSystemProxy;
        }

        public string Host => mHost.Text;
        public int Port => (int)mPort.Value;
        public string User => mUser.Text;
        public string Password => mPassword.Text;
        public string KeyFile => mKeyFile.Text;

        public Preferences.eAuthMethod AuthMethod => (Preferences.eAuthMethod)mMethod.SelectedItem;

        /// <summary>The credentials entered; the host is remembered (keeping its last folder).</summary>
        public Preferences.SftpCredentials Credentials
        {
            get
            {
                // LastUsedPath is carried over from the stored entry of the same host, or "." for
                // a new host, so entering the credentials again keeps the last folder.
                var stored = Preferences.Instance.mGlobalSettings.mSftpCredentials;
                var credentials = new Preferences.SftpCredentials
                {
                    Host = Host,
                    Port = Port,
                    LastUsedPath = stored.TryGetValue(Host, out var known) ? known.LastUsedPath : ".",
                    Authentication = new Preferences.AuthenticationSettings(User, Password)
                    {
                        AuthMethod = AuthMethod,
                        PrivateKeyFile = File.Exists(KeyFile) ? File.ReadAllBytes(KeyFile) : null
                    },
                    Proxy = new Preferences.ProxySettings
                    {
                        ProxyType = (ProxyTypes)mProxyType.SelectedItem,
                        Host = mProxyHost.Text,
                        Port = (int)mProxyPort.Value,
                        Username = mProxyUser.Text,
                        Password = mProxyPassword.Text,
                        UseSystemProxy = mSystemProxy.Checked
                    }
                };
                // Writing back here adds or replaces the host's entry on every read, so this is
                // best read once, after OK; the key file is read again on each read, and a path
                // that does not exist yields null key bytes.
                stored[Host] = credentials;
                return credentials;
            }
        }
    }
}
