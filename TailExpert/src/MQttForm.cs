/*
 * Collects an MQTT broker host, port, transport, authentication method, credentials or key file
 * and a topic, plus display options for the lines that arrive, and returns them through public
 * properties once OK succeeds. Stored per-host settings live in
 * Preferences.Instance.mGlobalSettings.mMqttSettings, keyed by the host text. The form edits its
 * own MqttSettings object, which the constructor, cmbHost_SelectedIndexChanged,
 * cmbHost_TextChanged and cmbHost_KeyDown replace when the host changes. btnOk_Click writes the
 * fields back into that object and decides whether it goes into Preferences. The host combo
 * autocompletes against the stored keys, and the topic text box drives a home-made drop-down
 * (lvPanel holding lbItems) filled from mTopics. Several handlers detach and reattach TextChanged
 * handlers around code that sets Text, so those assignments do not run autocomplete or add topics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;

using static TailExpert.Preferences;

namespace TailExpert
{
    /// <summary>
    /// Dialog that collects broker, credentials and topic for a live feed and the display options
    /// for its lines. Broker settings are kept in Preferences keyed by host name.
    /// </summary>
    public class MQttForm : Form
    {
        /// <summary>
        /// Highest TCP port number; used as numericPort.Maximum and to clamp a stored port before
        /// it is shown.
        /// </summary>
        const int cMAX_PORTNR = 65535;

        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection; both catch
        /// blocks write to it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Items of cmbDelimiter, in this order. cmbDelimiter keeps its default editable style, so
        /// DefaultDelimiter can also be typed text that is not in this list.
        /// </summary>
        string[] delimiters = new string[] { "DEFAULT", "SPACE", "|", ";", ":", ",", ".", "-", "/", @"\" };


        /// <summary>
        /// Replaced by a new object whenever the host changes, so a reference taken before a host
        /// switch no longer follows the form. The caller reads it after OK.
        /// </summary>
        public MQttSettings MqttSettings { get; set; }

        public string[] mMqttTopics { get; set; }

        /// <summary>
        /// Reset by the constructor and set from the check boxes only in btnOk_Click, so they keep
        /// their reset values unless OK succeeds.
        /// </summary>
        public bool AddTimeStamp { get; set; }
        public bool AddIdentifier { get; set; }

        public bool StartPauzed { get; set; }

        /// <summary>
        /// Also updated live by chkMerge_CheckedChanged, so it can be true even after the dialog is
        /// cancelled.
        /// </summary>
        public bool Merge { get; set; }

        /// <summary>
        /// Input from the caller rather than a result: it decides whether chkMerge can be ticked.
        /// </summary>
        public bool MergeEnable { get; set; }

        public string DefaultDelimiter { get; set; }

        /// <summary>
        /// Upper-cased web name of the chosen encoding, e.g. "UTF-8". Inside this class the name
        /// Encoding means this property, which is why the constructor writes System.Text.Encoding
        /// in full.
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// Text of txtBoxIdentifier at OK, returned even when chkBoxIdentifier is unticked. The
        /// host handlers prefill it with the host name.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Read from numLines, which the designer hides and disables, so in practice it returns the
        /// clamped mNumScrollLines that the constructor put there.
        /// </summary>
        public int NumLines { get; set; }



        /// <summary>
        /// Fills every control from Preferences before the form is shown. The order matters,
        /// because several assignments raise handlers that replace MqttSettings or rewrite other
        /// fields.
        /// </summary>
        public MQttForm()
        {
            // Must run first, because every control field is null until it creates them.
            InitializeComponent();
            // the first method (None) until a stored host sets its own
            cmbMethod.SelectedIndex = 0;
            // Detached while the form is filled so that filling cmbHost does not run the
            // autocomplete handler, which clears the items and replaces MqttSettings.
            cmbHost.TextChanged -= cmbHost_TextChanged;
            // With stored hosts the form starts from one of them; with none it starts from blank
            // defaults for a first broker.
            if (Preferences.Instance.mGlobalSettings.mMqttSettings.Count > 0)
            {
                // Uses the last used host if it is non-blank and stored, otherwise the first
                // stored entry.
                MqttSettings = new MQttSettings((IsValidHostname(Preferences.Instance.mGlobalSettings.mLastUsedHost)) ? Preferences.Instance.mGlobalSettings.mMqttSettings.ContainsKey(Preferences.Instance.mGlobalSettings.mLastUsedHost) ? Preferences.Instance.mGlobalSettings.mMqttSettings[Preferences.Instance.mGlobalSettings.mLastUsedHost] : Preferences.Instance.mGlobalSettings.mMqttSettings.First().Value : Preferences.Instance.mGlobalSettings.mMqttSettings.First().Value);
                // The items are added before the selection below so that IndexOf can find the
                // host.
                foreach (var host in Preferences.Instance.mGlobalSettings.mMqttSettings.Keys)
                {
                    cmbHost.Items.Add(host);
                }
                // IndexOf gives -1 when mHost is not in the list, which leaves nothing selected.
                // Any other index raises cmbHost_SelectedIndexChanged, which loads that host's
                // settings into the fields.
                cmbHost.SelectedIndex = cmbHost.Items.IndexOf(MqttSettings.mHost);

                // Checking rbTcp unchecks rbWebSocket, which is in the same group box; clearing it
                // does not check rbWebSocket.
                rbTcp.Checked = MqttSettings.mTCP;
                // These assign the values that cmbHost_SelectedIndexChanged just loaded for the
                // same host again. They also fill the fields when no item was selected and that
                // handler did not run.
                txtUsername.Text = MqttSettings.mAuthentication.Username;
                txtPassword.Text = MqttSettings.mAuthentication.Password;
                // lbItems starts with the full stored topic list; btnOk_Click merges whatever it
                // holds back into mTopics.
                foreach (var topic in MqttSettings.mTopics)
                {
                    lbItems.Items.Add(topic);
                }

                // NumericUpDown throws when Value is outside Minimum..Maximum, so the stored port
                // is limited to cMAX_PORTNR first.
                numericPort.Value = numericPort.Value = Math.Max(0, Math.Min(MqttSettings.mPort, cMAX_PORTNR));
                // A visited link uses VisitedLinkColor, which marks that a key file is already
                // present for a key-file method.
                linkKey.LinkVisited = ((MqttSettings.mAuthentication.AuthMethod == eAuthMethod.Keyfile)
                                    || (MqttSettings.mAuthentication.AuthMethod == eAuthMethod.KeyfilePlusPassword))
                    && (MqttSettings.mAuthentication.PrivateKeyFile != null);
            }
            else
            {
                // Nothing is stored yet, so the controls get defaults for a first broker.
                cmbHost.Text = string.Empty;
                // "#" is the MQTT multi-level wildcard, so a first connection subscribes to every
                // topic.
                lbItems.Items.Add("#");

                // Repeats the state that the None method gave these boxes when
                // cmbMethod.SelectedIndex was set above.
                txtUsername.Enabled = false;
                txtPassword.Enabled = false;
                txtUsername.Text = string.Empty;
                txtPassword.Text = string.Empty;
                // 1883 is the standard MQTT port for plain TCP.
                numericPort.Value = 1883;
                // cmbHost_TextChanged was detached and no host was selected, so no handler has
                // created MqttSettings; it is made here.
                MqttSettings = new MQttSettings();
            }
            // Reattached only after the form is filled, so from here on both typed text and code
            // that sets Text run autocomplete.
            cmbHost.TextChanged += cmbHost_TextChanged;
            // Selects the stored last topic in lbItems. If that topic is not among the items,
            // nothing is selected.
            if (Preferences.Instance.mGlobalSettings.mMqttSettings.ContainsKey(cmbHost.Text))
            {
                lbItems.SelectedItem = Preferences.Instance.mGlobalSettings.mMqttSettings[cmbHost.Text].mLastUsedTopic;
            }
            else
            {
                // Needs at least one item in lbItems, or setting index 0 throws.
                lbItems.SelectedIndex = 0;
            }

            // The options are reset on every construction; values the caller set before
            // construction are not kept.
            AddTimeStamp =
                 AddIdentifier =
                 StartPauzed = false;
            // Enabled because chkMerge starts unticked; chkMerge_CheckedChanged disables it while
            // merging.
            cmbDelimiter.Enabled = true;
            Identifier = string.Empty;
            // Assigning a Checked value that is already set raises no CheckedChanged, so
            // txtBoxIdentifier is enabled or disabled explicitly below instead of through
            // chkBoxIdentifier_CheckedChanged.
            chkBoxIdentifier.Checked = AddIdentifier;
            chkBoxTimeStamp.Checked = AddTimeStamp;
            chkBoxPauzed.Checked = StartPauzed;

            txtBoxIdentifier.Enabled = AddIdentifier;
            txtBoxIdentifier.Text = Identifier;
            // Clamped for the same reason as the port: NumericUpDown throws on out-of-range
            // values.
            numLines.Value = Math.Min(numLines.Maximum,
                                            Math.Max(numLines.Minimum, Preferences.Instance.mGlobalSettings.mNumScrollLines));

            foreach (var item in delimiters)
            {
                cmbDelimiter.Items.Add(item);
            }
            // Index 0 is "DEFAULT"; "DEFAULT" and "SPACE" are names, the other entries are the
            // delimiter characters themselves.
            cmbDelimiter.SelectedIndex = 0;


            // Items are upper-cased web names, e.g. "us-ascii" becomes "US-ASCII" and
            // BigEndianUnicode gives "UTF-16BE"; Encoding.GetEncoding accepts these names without
            // regard to case.
            cmbEncoding.Items.Add(System.Text.Encoding.ASCII.WebName.ToUpper());
            cmbEncoding.Items.Add(System.Text.Encoding.Unicode.WebName.ToUpper());
            cmbEncoding.Items.Add(System.Text.Encoding.UTF7.WebName.ToUpper());
            cmbEncoding.Items.Add(System.Text.Encoding.UTF8.WebName.ToUpper());
            cmbEncoding.Items.Add(System.Text.Encoding.UTF32.WebName.ToUpper());
            cmbEncoding.Items.Add(System.Text.Encoding.BigEndianUnicode.WebName.ToUpper());

            // Index 0 is the ASCII name, so Encoding returns it unless the user picks another
            // entry.
            cmbEncoding.SelectedIndex = 0;

            // An object initializer runs only after the constructor, so MergeEnable is always
            // false here; CredentialsForm_Shown applies the value the caller set.
            chkMerge.Enabled = MergeEnable;
        }

        /// <summary>
        /// These checks reject null, empty and all-whitespace text.
        /// </summary>
        private bool IsValidUsername(string username)
        {
            return (!string.IsNullOrEmpty(username) && !string.IsNullOrWhiteSpace(username));
        }
        private bool IsValidPassword(string password)
        {
            return (!string.IsNullOrEmpty(password) && !string.IsNullOrWhiteSpace(password));
        }
        private bool IsValidPrivateKeyFile(string keyFile)
        {
            return (!string.IsNullOrEmpty(keyFile) && !string.IsNullOrWhiteSpace(keyFile));
        }
        /// <summary>
        /// Used by the constructor to decide whether mLastUsedHost is worth looking up.
        /// </summary>
        private bool IsValidHostname(string hostname)
        {
            return (!string.IsNullOrEmpty(hostname) && !string.IsNullOrWhiteSpace(hostname));
        }

        /// <summary>
        /// Checks the credentials, copies every field into MqttSettings and the output properties,
        /// then decides whether the host's settings are written to Preferences, and closes with OK.
        /// Cancel needs no handler, because btnCancel carries DialogResult.Cancel.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Index 1 needs a username and password, 2 a username and a loaded key file, 3 all
                // three; invalid input keeps the dialog open.
                if ((cmbMethod.SelectedIndex > 0 || cmbMethod.SelectedIndex > 3) &&
                    ( 
                        ( cmbMethod.SelectedIndex == 1 && (!IsValidUsername(txtUsername.Text) || !IsValidPassword(txtPassword.Text)) ) 
                      || ( cmbMethod.SelectedIndex == 2 && (!IsValidUsername(txtUsername.Text) || MqttSettings.mAuthentication.PrivateKeyFile == null) )
                      || ( cmbMethod.SelectedIndex == 3 && (!IsValidUsername(txtUsername.Text) || !IsValidPassword(txtPassword.Text) || MqttSettings.mAuthentication.PrivateKeyFile == null) )
                    )
                   )
                {
                    // Example: index 1 with username "admin" and a password of three spaces fails
                    // IsValidPassword, so this warning shows and nothing is written.
                    MessageBox.Show("Credentials supplied are invalid.", "Invalid credentials",MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // MqttSettings is a copy of a stored host's entry, so these writes reach Preferences
                // only where a path below stores it; for a new host Return already stored this
                // very object.
                MqttSettings.mHost = cmbHost.Text;
                // The cast cannot overflow, because numericPort's Minimum and Maximum keep it
                // within 1..65535.
                MqttSettings.mPort = (int)numericPort.Value;
                // Copied even when the chosen method does not use them, so the typed credentials
                // are kept either way.
                MqttSettings.mAuthentication.Username = txtUsername.Text;
                MqttSettings.mAuthentication.Password = txtPassword.Text;
                // The combo index is cast to eAuthMethod and compared with its values, so
                // cmbMethod items must stay in the enum's numeric order.
                MqttSettings.mAuthentication.AuthMethod = (eAuthMethod)cmbMethod.SelectedIndex;
                // The text of the topic box becomes the last used topic, including an empty
                // string.
                MqttSettings.mLastUsedTopic = cmbInitialPath.Text;
                // Topics that lbItems shows and mTopics lacks are added; lbItems may show only a
                // filtered part of the stored topics, or none.
                foreach (var item in lbItems.Items)
                {
                    // Contains keeps duplicates out of mTopics. The casts hold because only
                    // strings are ever added to lbItems.
                    if (!MqttSettings.mTopics.Contains((string)item)) MqttSettings.mTopics.Add((string)item);
                }
                // Set before the storing checks below, so the next construction prefers this host
                // even if its settings end up not stored.
                Preferences.Instance.mGlobalSettings.mLastUsedHost = MqttSettings.mHost;

                Merge = chkMerge.Checked;
                AddIdentifier = chkBoxIdentifier.Checked;
                AddTimeStamp = chkBoxTimeStamp.Checked;
                StartPauzed = chkBoxPauzed.Checked;
                Identifier = txtBoxIdentifier.Text;
                DefaultDelimiter = cmbDelimiter.Text;
                Encoding = cmbEncoding.Text;
                NumLines = (int)numLines.Value;

                // A new host is stored only for the password and key-file methods; None and
                // Certificate leave it out of Preferences, yet the dialog still closes with OK.
                if (!Preferences.Instance.mGlobalSettings.mMqttSettings.ContainsKey(MqttSettings.mHost))
                {
                    // The cases compare SelectedIndex with eAuthMethod values; an index that
                    // matches no case stores nothing.
                    switch (cmbMethod.SelectedIndex)
                    {
                        case (int)eAuthMethod.None:
                            break;
                        case (int)eAuthMethod.Certificate:
                            MessageBox.Show("This function is not implemented.", "No implemented",MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        case (int)eAuthMethod.Password:
                        case (int)eAuthMethod.Keyfile:
                        case (int)eAuthMethod.KeyfilePlusPassword:
                            // The indexer adds the key or overwrites an existing entry, so it
                            // cannot throw on a duplicate the way Add would.
                            Preferences.Instance.mGlobalSettings.mMqttSettings[MqttSettings.mHost] = new MQttSettings(MqttSettings);
                            break;
                    }
                }
                else
                {
                    // The stored entry is compared with the edited settings to decide whether to
                    // ask before overwriting.
                    MQttSettings settings = Preferences.Instance.mGlobalSettings.mMqttSettings[MqttSettings.mHost];
                    // Keeps the last used topic in the topic list so it can be picked again.
                    if (!MqttSettings.mTopics.Contains(MqttSettings.mLastUsedTopic)) MqttSettings.mTopics.Add(MqttSettings.mLastUsedTopic);
                    // Only these five fields start the prompt. PrivateKeyFile is a byte array
                    // compared by reference, so a key read again from the same file still counts
                    // as a change.
                    if (    !settings.mLastUsedTopic.Equals(MqttSettings.mLastUsedTopic) 
                        || !settings.mAuthentication.Username.Equals(MqttSettings.mAuthentication.Username)
                        || settings.mAuthentication.PrivateKeyFile != MqttSettings.mAuthentication.PrivateKeyFile
                        || !settings.mAuthentication.Password.Equals(MqttSettings.mAuthentication.Password)
                        || settings.mPort != MqttSettings.mPort)
                    {
                        // Answering No leaves the stored entry as it was, yet the dialog still
                        // closes with OK and the edited MqttSettings.
                        if (MessageBox.Show($"Replace existing credentials for {MqttSettings.mHost}", "Credentials", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        {
                            switch (cmbMethod.SelectedIndex)
                            {
                                case (int)eAuthMethod.None:
                                case (int)eAuthMethod.Certificate:
                                    MessageBox.Show("This function is not implemented.", "No implemented", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    break;
                                case (int)eAuthMethod.Password:
                                case (int)eAuthMethod.Keyfile:
                                case (int)eAuthMethod.KeyfilePlusPassword:
                                    Preferences.Instance.mGlobalSettings.mMqttSettings[MqttSettings.mHost] = new MQttSettings(MqttSettings);
                                    break;
                            }
                        }
                    }
                 }

                // DialogResult is set only after every step above succeeded; a failing step leaves
                // the dialog open.
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close(); 
            }
            catch (SocketException) 
            {
                // Keeps the dialog open; the message names the host text exactly as typed.
                MessageBox.Show($"Host {cmbHost.Text} cannot be reached.", "Invalid Host", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
            catch (Exception ex)
            {
                // Other failures are only logged; the dialog stays open with no message.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }

        }

        /// <summary>
        /// While merging, timestamp, delimiter and start paused cannot be changed; the identifier
        /// stays editable.
        /// </summary>
        private void chkMerge_CheckedChanged(object sender, EventArgs e)
        {
            Merge = chkMerge.Checked;
            // Disabling keeps the Checked values, so btnOk_Click still reports what the boxes held
            // before merging was ticked.
            chkBoxTimeStamp.Enabled = !Merge;
            cmbDelimiter.Enabled = !Merge;
            chkBoxPauzed.Enabled = !Merge;
        }

        /// <summary>
        /// Runs when the form is first shown, after the caller has set its properties. It also
        /// hides the topic list panel.
        /// </summary>
        private void CredentialsForm_Shown(object sender, EventArgs e)
        {
            chkMerge.Enabled = MergeEnable;
            lvPanel.Visible  = false;
        }

        /// <summary>
        /// Only the enabled state follows the box; AddIdentifier is read at OK.
        /// </summary>
        private void chkBoxIdentifier_CheckedChanged(object sender, EventArgs e)
        {
            txtBoxIdentifier.Enabled = chkBoxIdentifier.Checked;
        }

        private void chkBoxTimeStamp_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when a host is picked from the list, including when the constructor selects one. It
        /// loads the stored settings for that text, or fresh defaults when the text is not a stored
        /// key, into the fields.
        /// </summary>
        private void cmbHost_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Preferences.Instance.mGlobalSettings.mMqttSettings.ContainsKey(cmbHost.Text))
            {
                // A new object is built from the stored entry, so the dialog edits MqttSettings
                // until btnOk_Click decides whether to store it.
                MqttSettings = new MQttSettings(Preferences.Instance.mGlobalSettings.mMqttSettings[cmbHost.Text]);
            }
            else
            {
                MqttSettings = new MQttSettings();
            }
            txtUsername.Text = MqttSettings.mAuthentication.Username;
            txtPassword.Text = MqttSettings.mAuthentication.Password;
            // cmbInitialPath_TextChanged adds any text missing from mTopics as a new topic and
            // opens the list, so it is detached while the stored topic is loaded.
            cmbInitialPath.TextChanged -= cmbInitialPath_TextChanged;
            cmbInitialPath.Text = MqttSettings.mLastUsedTopic;
            cmbInitialPath.TextChanged += cmbInitialPath_TextChanged;
            numericPort.Value = MqttSettings.mPort;
            // Same index-to-enum rule as in btnOk_Click; setting an index with no matching item
            // throws ArgumentOutOfRangeException.
            cmbMethod.SelectedIndex = (int)MqttSettings.mAuthentication.AuthMethod;
            // The identifier defaults to the host name.
            txtBoxIdentifier.Text = cmbHost.Text;
            // Closes the list that cmbHost_TextChanged may have dropped down while typing.
            cmbHost.DroppedDown = false;
        }

        /// <summary>
        /// Autocompletes the host box. It narrows the items to stored hosts containing the text,
        /// completes the text to the first match, then loads settings only when the typed text is
        /// itself a stored host.
        /// </summary>
        private void cmbHost_TextChanged(object sender, EventArgs e)
        {
            // Captured before anything changes, because completion below replaces cmbHost.Text.
            string text = cmbHost.Text;
            int textLength = text.Length;
            // Empty text changes nothing, so the settings of the previous host stay in
            // MqttSettings.
            if (text.Length > 0)
            {
                // Items.Clear and setting Text raise TextChanged again, so the handler is detached
                // to avoid running inside itself.
                cmbHost.TextChanged -= cmbHost_TextChanged;
                cmbHost.Items.Clear();

                // Matching uses string.Contains, which is case-sensitive: "rok" matches "broker1",
                // but "Bro" does not.
                var filteredItems = Preferences.Instance.mGlobalSettings.mMqttSettings.Keys
                    .Where(key => key.Contains(text)).ToList();

                foreach (var item in filteredItems)
                {
                    cmbHost.Items.Add(item);

                }
                if (cmbHost.Items.Count > 0)
                {
                    cmbHost.DroppedDown = true;
                }

                // Puts the caret after the typed characters before any completion happens.
                cmbHost.SelectionStart = textLength;

                // Walks the same keys in the same order as the filter, so the completed host is
                // the first item now in the list.
                foreach (var host in Preferences.Instance.mGlobalSettings.mMqttSettings.Keys)
                {
                    if (host.Contains(text))
                    {
                        // Completes to the first stored host containing the typed text and selects
                        // the untyped part, so further typing overwrites it. Typing "bro" for host
                        // "broker1" gives SelectionStart 3 and SelectionLength 4.
                        cmbHost.Text = host;
                        cmbHost.SelectionStart = textLength;
                        cmbHost.SelectionLength = host.Length - textLength;
                        break;
                    }
                }
                cmbHost.TextChanged += cmbHost_TextChanged;
                // The lookup uses the typed text, not the completed host, so stored settings load
                // only on an exact match.
                if (Preferences.Instance.mGlobalSettings.mMqttSettings.ContainsKey(text))
                {
                    MqttSettings = new MQttSettings(Preferences.Instance.mGlobalSettings.mMqttSettings[text]);
                    txtUsername.Text = MqttSettings.mAuthentication.Username;
                    txtPassword.Text = MqttSettings.mAuthentication.Password;
                    cmbInitialPath.TextChanged -= cmbInitialPath_TextChanged;
                    cmbInitialPath.Text = MqttSettings.mLastUsedTopic;
                    cmbInitialPath.TextChanged += cmbInitialPath_TextChanged;
                    numericPort.Value = MqttSettings.mPort;
                    // The identifier takes the typed host name, as in
                    // cmbHost_SelectedIndexChanged.
                    txtBoxIdentifier.Text = text;
                }
                else
                {
                    // An unknown host starts from fresh settings with the "#" topic and empty
                    // credentials.
                    MqttSettings = new MQttSettings();
                    // mHost is set now so btnOk_Click and its ContainsKey checks see the typed
                    // host. The port and method controls keep the values of the previous host.
                    MqttSettings.mHost = text;
                    txtUsername.Text = string.Empty;
                    txtPassword.Text = string.Empty;
                    cmbInitialPath.TextChanged -= cmbInitialPath_TextChanged;
                    cmbInitialPath.Text = "#";
                    cmbInitialPath.TextChanged += cmbInitialPath_TextChanged;
                    txtBoxIdentifier.Text = string.Empty;
                }

            }

        }

        /// <summary>
        /// Opens or closes the topic list from the keyboard; only Down and Escape do anything.
        /// </summary>
        private void cmbInitialPath_KeyDown(object sender, KeyEventArgs e)
        {
            // Down lists topics containing the typed text, ignoring case; the panel appears only
            // if at least one topic matches.
            if (e.KeyCode == Keys.Down)
            {
                // Cleared first, so pressing Down again does not stack duplicate entries.
                lbItems.Items.Clear();
                if (cmbInitialPath.Text.Length > 0)
                {
                    foreach (var topic in MqttSettings.mTopics)
                    {
                        // Matching ignores case, so the text "temp" matches "Sensors/Temp" and
                        // "temperature" but not "tmp".
                        if (topic.ToLower().Contains(cmbInitialPath.Text.ToLower()))
                        {
                            lbItems.Items.Add(topic);
                            lvPanel.Visible = true;
                        }
                    }
                }
                else
                {
                    foreach (var topic in MqttSettings.mTopics)
                    {
                        lbItems.Items.Add(topic);
                        lvPanel.Visible = true;
                    }
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Hides the list and leaves the topic text as it is.
                lvPanel.Visible = false;
            }
        }

        /// <summary>
        /// Runs on every keystroke, so each partial text that is not yet in mTopics is added as a
        /// topic of its own: typing "ab" adds "a" and then "ab".
        /// </summary>
        private void cmbInitialPath_TextChanged(object sender, EventArgs e)
        {
            cmbInitialPath.Text = cmbInitialPath.Text.TrimEnd('\n');
            // The list is cleared on every change and then refilled from mTopics.
            lbItems.Items.Clear();
            if (cmbInitialPath.Text.Length > 0)
            {
                // An exact, case-sensitive match shows the matching topics; any other text is
                // added to mTopics on this change.
                if (MqttSettings.mTopics.Contains(cmbInitialPath.Text))
                {
                    // Once the text is a known topic, every topic containing it is listed as well;
                    // for example "a/b" also lists "a/b/c".
                    foreach (var topic in MqttSettings.mTopics)
                    {
                        if (topic.ToLower().Contains(cmbInitialPath.Text.ToLower()))
                        {
                            lbItems.Items.Add(topic);
                            lvPanel.Visible = true;
                        }
                    }
                }
                else
                {
                    MqttSettings.mTopics.Add(cmbInitialPath.Text);
                    lbItems.Items.Add(cmbInitialPath.Text);
                    lvPanel.Visible = true;
                }
            }
            else
            {
                lvPanel.Visible = false;
            }

        }

        /// <summary>
        /// A click toggles the list: it closes an open list and otherwise shows the filtered
        /// topics.
        /// </summary>
        private void cmbInitialPath_Click(object sender, EventArgs e)
        {
            if (lvPanel.Visible) 
            { 
                lvPanel.Visible = false;
                return;
            }
            lbItems.Items.Clear();
            if (cmbInitialPath.Text.Length > 0)
            {
                foreach (var topic in MqttSettings.mTopics)
                {
                    if (topic.ToLower().Contains(cmbInitialPath.Text.ToLower()))
                    {
                        lbItems.Items.Add(topic);
                        lvPanel.Visible = true;
                    }
                }
            }
            else
            {
                foreach (var topic in MqttSettings.mTopics)
                {
                    lbItems.Items.Add(topic);
                    lvPanel.Visible = true;
                }
            }

        }

        /// <summary>
        /// Wired to lbItems.MouseLeave rather than Leave, so moving the pointer off the list hides
        /// the panel.
        /// </summary>
        private void lbItems_Leave(object sender, EventArgs e)
        {
            lvPanel.Visible = false;
        }



        /// <summary>
        /// lbItems uses MultiSimple selection, so a click toggles the clicked item and SelectedItem
        /// is the first selected item, not necessarily the one clicked.
        /// </summary>
        private void lbItems_Click(object sender, EventArgs e)
        {
            if (lbItems.SelectedItem != null)
            {
                cmbInitialPath.Text = (string)lbItems.SelectedItem;
            }
            // Hiding comes after setting Text because cmbInitialPath_TextChanged makes the panel
            // visible again.
            lvPanel.Visible = false;
        }

        private void lvPanel_MouseLeave(object sender, EventArgs e)
        {
            // Moving from the panel onto its child list box raises MouseLeave on the panel, so the
            // panel hides only if the pointer is off lbItems.
            if (!lbItems.Bounds.Contains(lbItems.PointToClient(Control.MousePosition)))
                lvPanel.Visible = false;
        }

        /// <summary>
        /// Unlike the click and Down handlers, this lists every topic without filtering on the
        /// typed text.
        /// </summary>
        private void btnDropDown_Click(object sender, EventArgs e)
        {
            // The list is cleared before the toggle check; with no topics the panel stays hidden.
            lbItems.Items.Clear();
            if (lvPanel.Visible)
            {
                lvPanel.Visible = false;
                return;
            }

            foreach (var topic in MqttSettings.mTopics)
            {
                lbItems.Items.Add(topic);
                lvPanel.Visible = true;
            }

        }

        private void cmbInitialPath_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Return commits the host text. An unknown host is stored straight away, and a known host
        /// reloads its stored settings into the fields.
        /// </summary>
        private void cmbHost_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return on an unknown host stores it at once with the current topic, credentials
                // and port, before OK is pressed; ContainsKey keeps Add from throwing on a
                // duplicate.
                if (!Preferences.Instance.mGlobalSettings.mMqttSettings.ContainsKey(cmbHost.Text))
                {
                    MqttSettings = new MQttSettings();
                    MqttSettings.mHost = cmbHost.Text;
                    // The new entry's topic list holds only the current topic.
                    MqttSettings.mTopics = new List<string>() { cmbInitialPath.Text };
                    MqttSettings.mLastUsedTopic = cmbInitialPath.Text;
                    // The method comes from the two-argument AuthenticationSettings constructor.
                    // btnOk_Click later sets it from cmbMethod on this same object.
                    MqttSettings.mAuthentication = new AuthenticationSettings(txtUsername.Text, txtPassword.Text);
                    MqttSettings.mPort = (int)numericPort.Value;
                    Preferences.Instance.mGlobalSettings.mMqttSettings.Add(cmbHost.Text, MqttSettings);
                    // The drop-down list is cut to the new host; cmbHost_DropDown restores the
                    // full list.
                    cmbHost.Items.Clear();
                    cmbHost.Items.Add(cmbHost.Text);
                }
                else
                {
                    // Loads the stored settings the same way as the exact-match branch in
                    // cmbHost_TextChanged.
                    MqttSettings = new MQttSettings(Preferences.Instance.mGlobalSettings.mMqttSettings[cmbHost.Text]);
                    txtUsername.Text = MqttSettings.mAuthentication.Username;
                    txtPassword.Text = MqttSettings.mAuthentication.Password;
                    cmbInitialPath.TextChanged -= cmbInitialPath_TextChanged;
                    cmbInitialPath.Text = MqttSettings.mLastUsedTopic;
                    cmbInitialPath.TextChanged += cmbInitialPath_TextChanged;
                    numericPort.Value = MqttSettings.mPort;
                    txtBoxIdentifier.Text = cmbHost.Text;
                }
            }
            else
            {
                if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
                {

                    // Stops autocomplete while deleting, or completion would select the removed
                    // tail again. Removing a handler that is not attached does nothing, so key
                    // repeat is harmless; cmbHost_KeyUp attaches it once.
                    cmbHost.TextChanged -= cmbHost_TextChanged;
                }


            }
        }

        /// <summary>
        /// Pairs with cmbHost_KeyDown: autocomplete resumes when the key is released, so the text
        /// left by the deletion itself is not completed.
        /// </summary>
        private void cmbHost_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
            {
                cmbHost.TextChanged += cmbHost_TextChanged;
            }
        }

        private void cmbHost_DropDown(object sender, EventArgs e)
        {
            // Restores the full host list after autocomplete narrowed it; with no stored hosts the
            // items are left as they are.
            if (Preferences.Instance.mGlobalSettings.mMqttSettings.Keys.Count > 0)
            {
                cmbHost.Items.Clear();
                cmbHost.Items.AddRange(Preferences.Instance.mGlobalSettings.mMqttSettings.Keys.ToArray());
            }
        }

        /// <summary>
        /// Lets the user pick a key file and keeps its bytes in the current MqttSettings;
        /// btnOk_Click requires these bytes for the key-file methods.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog();
            dialog.Title = "Open Key file";
            dialog.Multiselect = false;
            dialog.Filters.Add(new CommonFileDialogFilter("Key file", "*.pem;*.ppk;*.key"));
            dialog.Filters.Add(new CommonFileDialogFilter("All files", "*.*"));

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    // The whole file is kept in memory as bytes; a read failure is only logged and
                    // leaves the previous key in place.
                    MqttSettings.mAuthentication.PrivateKeyFile = System.IO.File.ReadAllBytes(dialog.FileName);
                    if (MqttSettings.mAuthentication.PrivateKeyFile != null)
                    {
                        // LawnGreen marks a loaded key; an empty file also counts as loaded.
                        linkKey.ForeColor = Color.LawnGreen;
                    }
                    else
                    {
                        linkKey.ForeColor = Color.Blue;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Enables the credential controls that the selected method needs. It also runs when the
        /// constructor or cmbHost_SelectedIndexChanged changes the index, so loading a host sets
        /// these states too.
        /// </summary>
        private void cmbMethod_SelectedIndexChanged(object sender, EventArgs e)
        {

            switch (cmbMethod.SelectedIndex)
            {
                // Index -1 (nothing selected) leaves the controls as they are.
                default:
                    break;
                case (int)eAuthMethod.None:
                case (int)eAuthMethod.Certificate:
                    txtUsername.Enabled = false;
                    txtPassword.Enabled = false;
                    cmbKey.Enabled = false;
                    linkKey.Enabled = false;
                    break;
                case (int)eAuthMethod.Password:
                    txtUsername.Enabled = true;
                    txtPassword.Enabled = true;
                    cmbKey.Enabled = false;
                    linkKey.Enabled = false;
                    break;
                case (int)eAuthMethod.Keyfile:
                    txtUsername.Enabled = false;
                    txtPassword.Enabled = false;
                    cmbKey.Enabled = true;
                    linkKey.Enabled = true;
                    break;
                case (int)eAuthMethod.KeyfilePlusPassword:
                    txtUsername.Enabled = true;
                    txtPassword.Enabled = true;
                    cmbKey.Enabled = true;
                    linkKey.Enabled = true;
                    break;

            }
        }

        private void btnProxy_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// mTCP is the inverse of the WebSocket button. The port control is disabled, but
        /// btnOk_Click still saves its value into mPort.
        /// </summary>
        private void rbWebSocket_CheckedChanged(object sender, EventArgs e)
        {
            // Written to the current MqttSettings, which may be the stored entry; WebSocket
            // disables the port field.
            MqttSettings.mTCP = !rbWebSocket.Checked;
            // label5 is the port label, so it is greyed out along with the port field.
            label5.Enabled = !rbWebSocket.Checked;
            numericPort.Enabled = !rbWebSocket.Checked;

        }

        /// <summary>
        /// Disposes the designer's component container as well as the form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, lays them out and wires every handler used above. cmbMethod gets
        /// its items here, in the order that the eAuthMethod casts rely on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MQttForm));
            this.label1 = new System.Windows.Forms.Label();
            this.lblUsername = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.txtBoxIdentifier = new System.Windows.Forms.TextBox();
            this.chkBoxIdentifier = new System.Windows.Forms.CheckBox();
            this.chkMerge = new System.Windows.Forms.CheckBox();
            this.chkBoxPauzed = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbEncoding = new System.Windows.Forms.ComboBox();
            this.cmbDelimiter = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chkBoxTimeStamp = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numericPort = new System.Windows.Forms.NumericUpDown();
            this.cmbHost = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.numLines = new System.Windows.Forms.NumericUpDown();
            this.cmbMethod = new System.Windows.Forms.ComboBox();
            this.lblMethod = new System.Windows.Forms.Label();
            this.linkKey = new System.Windows.Forms.LinkLabel();
            this.cmbKey = new System.Windows.Forms.ComboBox();
            this.btnProxy = new System.Windows.Forms.Button();
            this.lvPanel = new System.Windows.Forms.Panel();
            this.lbItems = new System.Windows.Forms.ListBox();
            this.btnDropDown = new System.Windows.Forms.Button();
            this.cmbInitialPath = new System.Windows.Forms.TextBox();
            this.rbTcp = new System.Windows.Forms.RadioButton();
            this.rbWebSocket = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLines)).BeginInit();
            this.lvPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 136);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Host";

            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(12, 202);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(55, 13);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "Username";

            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(372, 169);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(53, 13);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Password";

            this.txtUsername.Location = new System.Drawing.Point(73, 199);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(293, 20);
            this.txtUsername.TabIndex = 3;

            this.txtPassword.Location = new System.Drawing.Point(448, 166);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(153, 20);
            this.txtPassword.TabIndex = 4;
            this.txtPassword.UseSystemPasswordChar = true;

            this.btnOk.Location = new System.Drawing.Point(526, 199);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);

            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(442, 199);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;

            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(147, 41);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 31;
            this.label4.Text = "Identifier";

            this.txtBoxIdentifier.Location = new System.Drawing.Point(200, 38);
            this.txtBoxIdentifier.Name = "txtBoxIdentifier";
            this.txtBoxIdentifier.Size = new System.Drawing.Size(166, 20);
            this.txtBoxIdentifier.TabIndex = 8;

            this.chkBoxIdentifier.Location = new System.Drawing.Point(12, 39);
            this.chkBoxIdentifier.Name = "chkBoxIdentifier";
            this.chkBoxIdentifier.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkBoxIdentifier.Size = new System.Drawing.Size(108, 19);
            this.chkBoxIdentifier.TabIndex = 46;
            this.chkBoxIdentifier.Text = "Add Identifier";
            this.chkBoxIdentifier.UseVisualStyleBackColor = true;
            this.chkBoxIdentifier.CheckedChanged += new System.EventHandler(this.chkBoxIdentifier_CheckedChanged);

            this.chkMerge.Location = new System.Drawing.Point(200, 66);
            this.chkMerge.Name = "chkMerge";
            this.chkMerge.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkMerge.Size = new System.Drawing.Size(166, 19);
            this.chkMerge.TabIndex = 48;
            this.chkMerge.Text = "Merge in Selected Tab";
            this.chkMerge.UseVisualStyleBackColor = true;
            this.chkMerge.CheckedChanged += new System.EventHandler(this.chkMerge_CheckedChanged);

            this.chkBoxPauzed.AutoSize = true;
            this.chkBoxPauzed.Location = new System.Drawing.Point(12, 67);
            this.chkBoxPauzed.Name = "chkBoxPauzed";
            this.chkBoxPauzed.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkBoxPauzed.Size = new System.Drawing.Size(87, 17);
            this.chkBoxPauzed.TabIndex = 47;
            this.chkBoxPauzed.Text = "Start Paused";
            this.chkBoxPauzed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkBoxPauzed.UseVisualStyleBackColor = true;

            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(372, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(101, 13);
            this.label3.TabIndex = 26;
            this.label3.Text = "Character Encoding";

            this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEncoding.FormattingEnabled = true;
            this.cmbEncoding.Location = new System.Drawing.Point(479, 11);
            this.cmbEncoding.Name = "cmbEncoding";
            this.cmbEncoding.Size = new System.Drawing.Size(122, 21);
            this.cmbEncoding.TabIndex = 42;

            this.cmbDelimiter.FormattingEnabled = true;
            this.cmbDelimiter.Location = new System.Drawing.Point(200, 11);
            this.cmbDelimiter.Name = "cmbDelimiter";
            this.cmbDelimiter.Size = new System.Drawing.Size(166, 21);
            this.cmbDelimiter.TabIndex = 7;

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(147, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 23;
            this.label2.Text = "Delimiter";

            this.chkBoxTimeStamp.Location = new System.Drawing.Point(12, 12);
            this.chkBoxTimeStamp.Name = "chkBoxTimeStamp";
            this.chkBoxTimeStamp.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkBoxTimeStamp.Size = new System.Drawing.Size(108, 19);
            this.chkBoxTimeStamp.TabIndex = 45;
            this.chkBoxTimeStamp.Text = "Add Timestamp";
            this.chkBoxTimeStamp.UseVisualStyleBackColor = true;
            this.chkBoxTimeStamp.CheckedChanged += new System.EventHandler(this.chkBoxTimeStamp_CheckedChanged);

            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(372, 41);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(61, 13);
            this.label5.TabIndex = 33;
            this.label5.Text = "Portnumber";

            this.numericPort.Location = new System.Drawing.Point(479, 38);
            this.numericPort.Maximum = new decimal(new int[] { cMAX_PORTNR, 0, 0, 0 });
            this.numericPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericPort.Name = "numericPort";
            this.numericPort.Size = new System.Drawing.Size(75, 20);
            this.numericPort.TabIndex = 9;
            this.numericPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericPort.Value = new decimal(new int[] { 1883, 0, 0, 0 });

            this.cmbHost.FormattingEnabled = true;
            this.cmbHost.Location = new System.Drawing.Point(73, 133);
            this.cmbHost.Name = "cmbHost";
            this.cmbHost.Size = new System.Drawing.Size(293, 21);
            this.cmbHost.TabIndex = 1;
            this.cmbHost.DropDown += new System.EventHandler(this.cmbHost_DropDown);
            this.cmbHost.SelectedIndexChanged += new System.EventHandler(this.cmbHost_SelectedIndexChanged);
            this.cmbHost.TextChanged += new System.EventHandler(this.cmbHost_TextChanged);
            this.cmbHost.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbHost_KeyDown);
            this.cmbHost.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cmbHost_KeyUp);

            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(372, 103);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(34, 13);
            this.label6.TabIndex = 35;
            this.label6.Text = "Topic";

            this.label7.AutoSize = true;
            this.label7.Enabled = false;
            this.label7.Location = new System.Drawing.Point(372, 67);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(50, 13);
            this.label7.TabIndex = 37;
            this.label7.Text = "Load last";
            this.label7.Visible = false;

            this.label8.AutoSize = true;
            this.label8.Enabled = false;
            this.label8.Location = new System.Drawing.Point(573, 66);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(28, 13);
            this.label8.TabIndex = 39;
            this.label8.Text = "lines";
            this.label8.Visible = false;

            this.numLines.Enabled = false;
            this.numLines.Location = new System.Drawing.Point(479, 64);
            this.numLines.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numLines.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
            this.numLines.Name = "numLines";
            this.numLines.Size = new System.Drawing.Size(75, 20);
            this.numLines.TabIndex = 10;
            this.numLines.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numLines.Value = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numLines.Visible = false;

            this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMethod.FormattingEnabled = true;
            this.cmbMethod.Items.AddRange(new object[] { "None", "Password" });
            this.cmbMethod.Location = new System.Drawing.Point(448, 132);
            this.cmbMethod.Name = "cmbMethod";
            this.cmbMethod.Size = new System.Drawing.Size(153, 21);
            this.cmbMethod.TabIndex = 12;
            this.cmbMethod.SelectedIndexChanged += new System.EventHandler(this.cmbMethod_SelectedIndexChanged);

            this.lblMethod.AutoSize = true;
            this.lblMethod.Location = new System.Drawing.Point(372, 135);
            this.lblMethod.Name = "lblMethod";
            this.lblMethod.Size = new System.Drawing.Size(70, 13);
            this.lblMethod.TabIndex = 51;
            this.lblMethod.Text = "Initial Method";

            this.linkKey.AutoSize = true;
            this.linkKey.Location = new System.Drawing.Point(286, 168);
            this.linkKey.Name = "linkKey";
            this.linkKey.Size = new System.Drawing.Size(80, 13);
            this.linkKey.TabIndex = 52;
            this.linkKey.TabStop = true;
            this.linkKey.Text = "Import Link Key";
            this.linkKey.VisitedLinkColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.linkKey.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);

            this.cmbKey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbKey.Enabled = false;
            this.cmbKey.FormattingEnabled = true;
            this.cmbKey.Location = new System.Drawing.Point(268, 165);
            this.cmbKey.Name = "cmbKey";
            this.cmbKey.Size = new System.Drawing.Size(98, 21);
            this.cmbKey.TabIndex = 13;
            this.cmbKey.Visible = false;

            this.btnProxy.Location = new System.Drawing.Point(164, 163);
            this.btnProxy.Name = "btnProxy";
            this.btnProxy.Size = new System.Drawing.Size(98, 23);
            this.btnProxy.TabIndex = 53;
            this.btnProxy.Text = "Configure Proxy";
            this.btnProxy.UseVisualStyleBackColor = true;
            this.btnProxy.Visible = false;
            this.btnProxy.Click += new System.EventHandler(this.btnProxy_Click);

            this.lvPanel.Controls.Add(this.lbItems);
            this.lvPanel.Location = new System.Drawing.Point(443, 119);
            this.lvPanel.Name = "lvPanel";
            this.lvPanel.Size = new System.Drawing.Size(162, 74);
            this.lvPanel.TabIndex = 56;
            this.lvPanel.Visible = false;
            this.lvPanel.MouseLeave += new System.EventHandler(this.lvPanel_MouseLeave);

            this.lbItems.FormattingEnabled = true;
            this.lbItems.Location = new System.Drawing.Point(5, 0);
            this.lbItems.Name = "lbItems";
            this.lbItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbItems.Size = new System.Drawing.Size(153, 69);
            this.lbItems.TabIndex = 32;
            this.lbItems.TabStop = false;
            this.lbItems.Click += new System.EventHandler(this.lbItems_Click);
            this.lbItems.MouseLeave += new System.EventHandler(this.lbItems_Leave);

            this.btnDropDown.BackColor = System.Drawing.SystemColors.Window;
            this.btnDropDown.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnDropDown.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnDropDown.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnDropDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDropDown.Image = global::TailExpert.Properties.Resources.dropdown;
            this.btnDropDown.Location = new System.Drawing.Point(581, 100);
            this.btnDropDown.Name = "btnDropDown";
            this.btnDropDown.Size = new System.Drawing.Size(20, 20);
            this.btnDropDown.TabIndex = 55;
            this.btnDropDown.UseVisualStyleBackColor = false;
            this.btnDropDown.Click += new System.EventHandler(this.btnDropDown_Click);

            this.cmbInitialPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.cmbInitialPath.Location = new System.Drawing.Point(448, 100);
            this.cmbInitialPath.Name = "cmbInitialPath";
            this.cmbInitialPath.Size = new System.Drawing.Size(134, 20);
            this.cmbInitialPath.TabIndex = 54;
            this.cmbInitialPath.Click += new System.EventHandler(this.cmbInitialPath_Click);
            this.cmbInitialPath.TextChanged += new System.EventHandler(this.cmbInitialPath_TextChanged);
            this.cmbInitialPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbInitialPath_KeyDown);

            this.rbTcp.AutoSize = true;
            this.rbTcp.Location = new System.Drawing.Point(13, 15);
            this.rbTcp.Name = "rbTcp";
            this.rbTcp.Size = new System.Drawing.Size(46, 17);
            this.rbTcp.TabIndex = 57;
            this.rbTcp.TabStop = true;
            this.rbTcp.Text = "TCP";
            this.rbTcp.UseVisualStyleBackColor = true;

            this.rbWebSocket.AutoSize = true;
            this.rbWebSocket.Location = new System.Drawing.Point(185, 15);
            this.rbWebSocket.Name = "rbWebSocket";
            this.rbWebSocket.Size = new System.Drawing.Size(82, 17);
            this.rbWebSocket.TabIndex = 58;
            this.rbWebSocket.TabStop = true;
            this.rbWebSocket.Text = "WebSocket";
            this.rbWebSocket.UseVisualStyleBackColor = true;
            this.rbWebSocket.CheckedChanged += new System.EventHandler(this.rbWebSocket_CheckedChanged);

            this.groupBox1.Controls.Add(this.rbWebSocket);
            this.groupBox1.Controls.Add(this.rbTcp);
            this.groupBox1.Location = new System.Drawing.Point(15, 90);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(351, 37);
            this.groupBox1.TabIndex = 59;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection";

            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(613, 234);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lvPanel);
            this.Controls.Add(this.btnDropDown);
            this.Controls.Add(this.cmbInitialPath);
            this.Controls.Add(this.linkKey);
            this.Controls.Add(this.btnProxy);
            this.Controls.Add(this.cmbKey);
            this.Controls.Add(this.lblMethod);
            this.Controls.Add(this.cmbMethod);
            this.Controls.Add(this.numLines);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cmbHost);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.numericPort);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtBoxIdentifier);
            this.Controls.Add(this.chkBoxIdentifier);
            this.Controls.Add(this.chkMerge);
            this.Controls.Add(this.chkBoxPauzed);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbEncoding);
            this.Controls.Add(this.cmbDelimiter);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chkBoxTimeStamp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MQttForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open MQTT Log";
            this.Shown += new System.EventHandler(this.CredentialsForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.numericPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLines)).EndInit();
            this.lvPanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Holds designer components for disposal. It stays null when none are created, which
        /// Dispose checks.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtBoxIdentifier;
        private System.Windows.Forms.CheckBox chkBoxIdentifier;
        private System.Windows.Forms.CheckBox chkMerge;
        private System.Windows.Forms.CheckBox chkBoxPauzed;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbEncoding;
        private System.Windows.Forms.ComboBox cmbDelimiter;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkBoxTimeStamp;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numericPort;
        private System.Windows.Forms.ComboBox cmbHost;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numLines;
        private System.Windows.Forms.ComboBox cmbMethod;
        private System.Windows.Forms.Label lblMethod;
        private System.Windows.Forms.LinkLabel linkKey;
        private System.Windows.Forms.ComboBox cmbKey;
        private System.Windows.Forms.Button btnProxy;
        /// <summary>
        /// Together with lbItems this forms the topic drop-down under the topic box. While visible
        /// it covers the method and password fields.
        /// </summary>
        private System.Windows.Forms.Panel lvPanel;
        private System.Windows.Forms.ListBox lbItems;
        private System.Windows.Forms.Button btnDropDown;
        private System.Windows.Forms.TextBox cmbInitialPath;
        private System.Windows.Forms.RadioButton rbTcp;
        private System.Windows.Forms.RadioButton rbWebSocket;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
