/*
 * Presents a dialog-style window that lists entries in a details list view and hands back a chosen
 * file: activating a file entry stores its Name in mFileName, sets DialogResult to OK and closes
 * the form. Directory entries, the Back, Forward, Up, Home and Refresh buttons, and edits of the
 * path combo box each call ListDirectory and replace the list contents with the returned items.
 * Most of these paths also update the shared navigation state mCurrentPath, mPathList and
 * mPathPointer. Code that writes cmbPath.Text detaches cmbPath_TextChanged first, so the write
 * does not start a second listing. A failed listing shows a message box or logs the exception,
 * then calls Reconnect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using log4net;

using MQTTnet;
using MQTTnet.Client;

using Renci.SshNet;
using Renci.SshNet.Sftp;

using static TailExpert.Preferences;

namespace TailExpert.Forms
{
    /// <summary>
    /// Holds the connection settings, the navigation history and the designer-built controls in one
    /// form, so all handlers share the same mCurrentPath and history fields.
    /// </summary>
    public class MQttBrowserForm : Form
    {
        #region members
        private static int mDepth = 0;

        /// <summary>
        /// Image positions are fixed by the order of the Add calls in the constructor, so an item's
        /// ImageIndex depends on that order: 6 is folder, 7 page, 8 shortcut_file, 9
        /// shortcut_folder.
        /// </summary>
        private System.Windows.Forms.ImageList mImageList = new System.Windows.Forms.ImageList();
        /// <summary>
        /// Visited-path history used by Back and Forward. Entering a directory or typing a path
        /// adds the path only if it is absent and moves mPathPointer to the end. Up, Back and
        /// Forward append the listed path without that check, so the same path can appear more than
        /// once.
        /// </summary>
        private List<String> mPathList = new List<String>();

        /// <summary>
        /// Index into mPathList for Back and Forward. Those handlers clamp it to the range 0 to
        /// Count - 1 before they index the list.
        /// </summary>
        private int mPathPointer = 0;
        /// <summary>
        /// Path whose contents are shown. It starts as an empty string, which is what the
        /// constructor lists. It changes only after ListDirectory returns a non-null list, so after
        /// a failure it still holds the last good path.
        /// </summary>
        private String mCurrentPath = "";
        /// <summary>
        /// Set to the activated file entry's Name just before the form closes with DialogResult.OK.
        /// </summary>
        private String mFileName = null;

        /// <summary>
        /// One logger for the class. Listing failures that are not permission or not-found errors
        /// go here with their message and stack trace.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MqttClient mMqttClient;

        /// <summary>
        /// Connection values copied from the MQttSettings passed to the constructor. mHost also
        /// appears in the window title and is the key for the credentials lookup when a file is
        /// chosen.
        /// </summary>
        public string mHost { get; set; }
        public int mPort { get; set; }
        public bool mSecure { get; set; }
        public Preferences.eAuthMethod mAuthMethod { get; set; }
        public X509Certificate mCaCertificate { get; set; }
        public X509Certificate mClientCertificate { get; set; }
        public string mUsername { get; set; }
        public string mPassword { get; set; }

        /// <summary>
        /// Each list item's Tag must hold one of these values, because the activation handlers cast
        /// Tag back to fileType. A null or differently typed Tag makes that cast throw. FILELINK
        /// and FILE are handled as files; DIRLINK and DIR are handled as directories.
        /// </summary>
        private enum fileType
        {
            FILELINK = 0,
            DIRLINK = 1,
            FILE = 2,
            DIR = 3,
        }

        /// <summary>
        /// Designer container, released in Dispose. InitializeComponent never assigns it, so it
        /// stays null here.
        /// </summary>
        private IContainer components = null;
        private SplitContainer splitContainer1;
        private ExtendedListView fileList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ToolStrip toolStrip1;
        private ToolStripButton btnFolderPrev;
        private ToolStripButton btnFolderNext;
        private ToolStripButton btnFolderUp;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Disabled toolbar button with no Click handler attached in InitializeComponent.
        /// </summary>
        private ToolStripButton toolStripButton4;
        private ToolStripButton btnRefresh;
        private ToolStripButton btnHome;
        /// <summary>
        /// Its TextChanged handler lists whatever text the box holds, so code that sets Text
        /// without wanting a listing unhooks the handler around the assignment.
        /// </summary>
        private ToolStripComboBox cmbPath;

        #endregion members






        /// <summary>
        /// Copies the settings, fills the image list, and builds the controls. It then adds the
        /// four columns and lists the starting path. The controls must exist before fileList is
        /// configured, which is why InitializeComponent runs before the column setup.
        /// </summary>
        public MQttBrowserForm(Preferences.MQttSettings mqttSettings)
        {
            mHost = mqttSettings.mHost;
            mPort = mqttSettings.mPort;
            mUsername = mqttSettings.mUsername;
            mPassword = mqttSettings.mPassword;
            mCaCertificate = mqttSettings.mCaCertificate;
            mClientCertificate = mqttSettings.mClientCertificate;
            mSecure = mqttSettings.mSecure;

            // The order of these ten Add calls defines the image indices that list items use.
            // Inserting or reordering entries shifts every later index.
            mImageList.Images.Add((Properties.Resources.folder_previous));
            mImageList.Images.Add((Properties.Resources.folder_next));
            mImageList.Images.Add((Properties.Resources.folder_up));
            mImageList.Images.Add((Properties.Resources.stop_action));
            mImageList.Images.Add((Properties.Resources.document_refresh));
            mImageList.Images.Add((Properties.Resources.home));
            mImageList.Images.Add((Properties.Resources.folder));
            mImageList.Images.Add((Properties.Resources.page));
            mImageList.Images.Add((Properties.Resources.shortcut_file));
            mImageList.Images.Add((Properties.Resources.shortcut_folder));
            // Creates fileList, cmbPath and the buttons, and wires their handlers. It also sets
            // Text to the designer title, which the next line replaces with one that includes the
            // host.
            InitializeComponent();
            this.Text = "MQtt Browser @" + mHost;

            // The designer creates six ColumnHeader fields but never adds them to fileList, so
            // these four Add calls define the visible columns. Their widths sum to 930 pixels,
            // just under the 934-pixel client width.
            fileList.HeaderStyle = ColumnHeaderStyle.Clickable;
            fileList.Sorting = SortOrder.Ascending;
            fileList.SmallImageList = mImageList;
            fileList.LargeImageList = mImageList;
            fileList.AllowColumnReorder = true;
            fileList.Columns.Add("Name", 640);
            fileList.Columns.Add("Size", 80);
            fileList.Columns.Add("Date Modified", 120);
            fileList.Columns.Add("Attributes", 90);

            // Only eAuthMethod.None does anything here: it shows a warning and construction
            // continues. An exception in this block shows an error box and returns, so the initial
            // listing and the focus call are skipped.
            try
            {
                switch (mAuthMethod)
                {
                    case eAuthMethod.None:
                        {
                            MessageBox.Show("Login without credentials is not implemented..", "Not Implemented", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        }
                    case eAuthMethod.Password:
                        break;
                    case eAuthMethod.Keyfile:
                        break;
                    case eAuthMethod.KeyfilePlusPassword:
                        break;
                    case eAuthMethod.Other:
                        break;
                }
            }
            catch (Exception excp)
            {
                MessageBox.Show(excp.Message, "Sftp connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                return;
            }

            // Lists the empty starting path. Each catch calls Reconnect and returns before
            // fileList.Select, so the list gets focus only after a successful listing.
            try
            {
                fileList.Items.AddRange(ListDirectory(mCurrentPath).ToArray());
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
            {
                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Reconnect();
                return;
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Reconnect();
                return;
            }
            catch (Exception excp)
            {
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                Reconnect();
                return;
            }
            // Focusing the list lets Enter reach fileList_KeyDown without the user clicking first.
            fileList.Select();
        }

        /// <summary>
        /// Every listing failure in this form calls this method after the user has been told or the
        /// exception logged.
        /// </summary>
        private void Reconnect()
        {
        }

        /// <summary>
        /// Writes s into a MemoryStream through a StreamWriter that uses the default UTF-8
        /// encoding. Flush pushes the buffered characters into the stream, and resetting Position
        /// to 0 lets a reader start at the first byte. The writer is not disposed, because
        /// disposing it would also close the returned stream. The caller owns the stream.
        /// </summary>
        Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Every navigation handler replaces the list contents with the returned items and updates
        /// mCurrentPath only when the result is non-null. Exceptions thrown here are caught by each
        /// caller.
        /// </summary>
        private List<ListViewItem> ListDirectory(String path)
        {
            var itemList = new List<ListViewItem>();

            return itemList;
        }

        /// <summary>
        /// Tests only the text of the name: "  " and "" give false, and any non-blank string gives
        /// true. The file itself is not opened. IsNullOrWhiteSpace already covers the null and
        /// empty cases.
        /// </summary>
        private bool IsValidPrivateKeyFile(string keyFile)
        {
            return String.IsNullOrEmpty(keyFile) == false && String.IsNullOrWhiteSpace(keyFile) == false;
        }

        /// <summary>
        /// Certificate validation callback, accepts the server certificate
        /// only when no SSL policy errors were reported
        /// </summary>
        /// <see cref="ServicePointManager.ServerCertificateValidationCallback"/>
        public bool remoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // SslPolicyErrors is a flags value, so any single flag, such as
            // RemoteCertificateNameMismatch or RemoteCertificateChainErrors, makes this comparison
            // false and rejects the certificate.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Delegate method for selection of certificate
        /// </summary>
        /// <param name="sender">An <see cref="object"/> that contains state information for this validation.</param>
        /// <param name="targetHost">The host server specified by the client.</param>
        /// <param name="certificates">The <see cref="X509CertificateCollection"/> containing all certificates.</param>
        /// <param name="localCertificate"></param>
        /// <param name="acceptableUsers">A <see cref="string"/> array of acceptable issuers.</param>
        /// <returns>always true.</returns>
        public bool localCertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection certificates, X509Certificate localCertificate, string[] acceptableUsers)
        {
            return true;
        }

        /// <summary>
        /// Enter acts on the first selected item only; the copied Name is used both as the file
        /// name to return and as the directory path to list. For files, the current directory is
        /// stored as LastUsedPath when mHost has saved credentials, then the form closes with OK.
        /// For directories, the combo text is changed with its handler detached, and history and
        /// combo items are updated only after a successful listing. In the catch blocks the combo
        /// text is restored with the handler attached, so cmbPath_TextChanged lists mCurrentPath
        /// again.
        /// </summary>
        private void fileList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && fileList.SelectedItems.Count > 0)
            {
                var itm = new ListViewItem();
                itm.Text = fileList.SelectedItems[0].Text;
                itm.Name = fileList.SelectedItems[0].Name;
                itm.Tag = fileList.SelectedItems[0].Tag;

                fileType itemType = (fileType)itm.Tag;

                switch (itemType)
                {
                    case fileType.FILELINK:
                    case fileType.FILE:
                        {
                            mFileName = itm.Name;
                            if(Preferences.Instance.mGlobalSettings.mSftpCredentials.ContainsKey(mHost) == true)
                            {
                                Preferences.Instance.mGlobalSettings.mSftpCredentials[mHost].LastUsedPath = mCurrentPath;

                            }
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            Close();
                            break;
                        }
                    case fileType.DIRLINK:
                    case fileType.DIR:
                        {
                            try
                            {
                                cmbPath.TextChanged -= new EventHandler(cmbPath_TextChanged);
                                cmbPath.Text = itm.Name;
                                cmbPath.TextChanged += new EventHandler(cmbPath_TextChanged);

                                var items = ListDirectory(itm.Name);
                                if (items != null)
                                {
                                    mCurrentPath = itm.Name;
                                    fileList.Items.Clear();
                                    fileList.Items.AddRange(items.ToArray());

                                    if (!mPathList.Contains(mCurrentPath))
                                    {
                                        mPathList.Add(mCurrentPath);
                                    }
                                    mPathPointer = mPathList.Count - 1;

                                    if (cmbPath.Items.Contains(mCurrentPath) == false)
                                    {
                                        cmbPath.Items.Add(mCurrentPath);
                                    }
                                }
                            }
                            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
                            {
                                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                cmbPath.Text = mCurrentPath;
                                Reconnect();
                            }
                            catch (Renci.SshNet.Common.SftpPathNotFoundException)
                            {
                                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                cmbPath.Text = mCurrentPath;
                                Reconnect();
                            }
                            catch (Exception excp)
                            {
                                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                                cmbPath.Text = mCurrentPath;
                                Reconnect();
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Performs the same file and directory handling as fileList_KeyDown for a double click; a
        /// change to one of the two handlers has to be made in the other to keep mouse and keyboard
        /// behaviour the same.
        /// </summary>
        private void fileList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (fileList.SelectedItems.Count > 0)
            {
                var itm = new ListViewItem();
                itm.Text = fileList.SelectedItems[0].Text;
                itm.Name = fileList.SelectedItems[0].Name;
                itm.Tag = fileList.SelectedItems[0].Tag;

                fileType itemType = (fileType)itm.Tag;

                switch (itemType)
                {
                    case fileType.FILELINK:
                    case fileType.FILE:
                        {
                            mFileName = itm.Name;
                            if (Preferences.Instance.mGlobalSettings.mSftpCredentials.ContainsKey(mHost) == true)
                            {
                                Preferences.Instance.mGlobalSettings.mSftpCredentials[mHost].LastUsedPath = mCurrentPath;
                            }
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            Close();
                            break;
                        }
                    case fileType.DIRLINK:
                    case fileType.DIR:
                        {
                            try
                            {
                                cmbPath.TextChanged -= new EventHandler(cmbPath_TextChanged);
                                cmbPath.Text = itm.Name;
                                cmbPath.TextChanged += new EventHandler(cmbPath_TextChanged);

                                var items = ListDirectory(itm.Name);
                                if (items != null)
                                {
                                    mCurrentPath = itm.Name;
                                    fileList.Items.Clear();
                                    fileList.Items.AddRange(items.ToArray());

                                    if (!mPathList.Contains(mCurrentPath))
                                    {
                                        mPathList.Add(mCurrentPath);
                                    }
                                    mPathPointer = mPathList.Count - 1;

                                    if (cmbPath.Items.Contains(mCurrentPath) == false)
                                    {
                                        cmbPath.Items.Add(mCurrentPath);
                                    }
                                }
                            }
                            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
                            {
                                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                cmbPath.Text = mCurrentPath;
                                Reconnect();
                            }
                            catch (Renci.SshNet.Common.SftpPathNotFoundException)
                            {
                                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                cmbPath.Text = mCurrentPath;
                                Reconnect();
                            }
                            catch (Exception excp)
                            {
                                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                                cmbPath.Text = mCurrentPath;
                                Reconnect();
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Computes the parent by slash count. "/var/log" has two slashes and becomes "/var";
        /// "/var" has one and becomes "/"; "/" stays "/". The empty starting path has no slash and
        /// becomes "/". A trailing slash counts too: "/var/log/" becomes "/var/log".
        /// </summary>
        private void btnFolderUp_Click(object sender, EventArgs e)
        {
            String path = mCurrentPath;
            if (path.Count(f => f == '/') > 1)
            {
                path = path.Substring(0, Math.Max(0, path.LastIndexOf('/')));
            }
            else if (!path.Equals("/"))
            {
                path = "/";
            }

            SftpFileAttributes attrs = null;

            if (attrs != null && attrs.IsSymbolicLink)
            {
                MessageBox.Show("Symbolic links are not yet supported", "Not supported", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            cmbPath.TextChanged -= new EventHandler(cmbPath_TextChanged);
            cmbPath.Text = path;
            cmbPath.TextChanged += new EventHandler(cmbPath_TextChanged);
            // The history pointer steps back by one, never below 0, before the listing runs, so it
            // moves even when the listing fails.
            mPathPointer = Math.Max(0, --mPathPointer);

            try
            {
                var items = ListDirectory(path);
                if (items != null)
                {
                    fileList.Items.Clear();
                    fileList.Items.AddRange(items.ToArray());

                    mCurrentPath = path;
                    // Appends without a duplicate check and leaves mPathPointer where it is,
                    // unlike the directory-entry handlers, which move it to the end.
                    mPathList.Add(mCurrentPath);
                }
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
            {
                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Exception excp)
            {
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
        }

        /// <summary>
        /// Does nothing on an empty history. With Count 3 and pointer 2, the increment gives 3, and
        /// Math.Min brings it back to 2, so Forward at the end relists the last path. After a
        /// successful listing the path is appended to the history again.
        /// </summary>
        private void btnFolderNext_Click(object sender, EventArgs e)
        {
            if (mPathList.Count == 0)
            {
                return;
            }

            mPathPointer = Math.Min(++mPathPointer, mPathList.Count - 1);

            cmbPath.TextChanged -= new EventHandler(cmbPath_TextChanged);
            cmbPath.Text = mPathList[mPathPointer];
            cmbPath.TextChanged += new EventHandler(cmbPath_TextChanged);

            try
            {
                var items = ListDirectory(mPathList[mPathPointer]);
                if (items != null)
                {
                    fileList.Items.Clear();
                    fileList.Items.AddRange(items.ToArray());

                    mCurrentPath = mPathList[mPathPointer];
                    mPathList.Add(mCurrentPath);
                }
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
            {
                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Exception excp)
            {
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
        }

        /// <summary>
        /// With pointer 0, the decrement gives -1 and Math.Max returns 0, so Back at the start
        /// relists the first history entry. As in Forward, the listed path is appended to mPathList
        /// after success.
        /// </summary>
        private void btnFolderPrev_Click(object sender, EventArgs e)
        {
            if (mPathList.Count == 0)
            {
                return;
            }

            mPathPointer = Math.Max(0, --mPathPointer);

            cmbPath.TextChanged -= new EventHandler(cmbPath_TextChanged);
            cmbPath.Text = mPathList[mPathPointer];
            cmbPath.TextChanged += new EventHandler(cmbPath_TextChanged);

            try
            {
                var items = ListDirectory(mPathList[mPathPointer]);
                if (items != null)
                {
                    fileList.Items.Clear();
                    fileList.Items.AddRange(items.ToArray());

                    mCurrentPath = mPathList[mPathPointer];
                    mPathList.Add(mCurrentPath);
                }
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
            {
                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Exception excp)
            {
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
        }

        /// <summary>
        /// Runs on every text change, including each typed keystroke and each dropdown pick, so
        /// partial paths are listed as the user types. A failure writes mCurrentPath back into the
        /// box while this handler is attached, which runs this handler once more for the last good
        /// path.
        /// </summary>
        private void cmbPath_TextChanged(object sender, EventArgs e)
        {
            SftpFileAttributes attrs = null;

            if (attrs != null && attrs.IsSymbolicLink)
            {
                MessageBox.Show("Symbolic links are not yet supported", "Not supported", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            else
            {
                try
                {
                    var items = ListDirectory(cmbPath.Text);
                    if (items != null)
                    {
                        mCurrentPath = cmbPath.Text;
                        fileList.Items.Clear();
                        fileList.Items.AddRange(items.ToArray());

                        if (!mPathList.Contains(mCurrentPath))
                        {
                            mPathList.Add(mCurrentPath);
                        }
                        mPathPointer = mPathList.Count - 1;

                        if (cmbPath.Items.Contains(mCurrentPath) == false)
                        {
                            cmbPath.Items.Add(mCurrentPath);
                        }
                    }
                }
                catch (Renci.SshNet.Common.SftpPermissionDeniedException)
                {
                    MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmbPath.Text = mCurrentPath;
                    Reconnect();
                }
                catch (Renci.SshNet.Common.SftpPathNotFoundException)
                {
                    MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cmbPath.Text = mCurrentPath;
                    Reconnect();
                }
                catch (Exception excp)
                {
                    log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                    cmbPath.Text = mCurrentPath;
                    Reconnect();
                }
            }
        }

        /// <summary>
        /// Relists mCurrentPath and leaves the history, the pointer and the combo text unchanged.
        /// On failure the existing items stay in the list.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                var items = ListDirectory(mCurrentPath);
                if (items != null)
                {
                    fileList.Items.Clear();
                    fileList.Items.AddRange(items.ToArray());
                }
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
            {
                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Reconnect();
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Reconnect();
            }
            catch (Exception excp)
            {
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                Reconnect();
            }
        }

        /// <summary>
        /// Returns to the empty path that the constructor lists first. The history and mPathPointer
        /// are not touched, so Back and Forward continue from where they were.
        /// </summary>
        private void btnHome_Click(object sender, EventArgs e)
        {
            cmbPath.TextChanged -= new EventHandler(cmbPath_TextChanged);
            String defPath = "";
            cmbPath.Text = defPath;
            cmbPath.TextChanged += new EventHandler(cmbPath_TextChanged);

            try
            {
                var items = ListDirectory(defPath);
                if (items != null)
                {
                    fileList.Items.Clear();
                    fileList.Items.AddRange(items.ToArray());

                    mCurrentPath = defPath;
                }
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException)
            {
                MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
            catch (Exception excp)
            {
                log.Error("Exception: " + excp.Message + "," + excp.StackTrace);
                cmbPath.Text = mCurrentPath;
                Reconnect();
            }
        }

        /// <summary>
        /// The list's ListViewItemSorter must be an ExtendedListView.ListViewColumnSorter, or these
        /// casts throw. Clicking the column already being sorted flips the order; clicking another
        /// column sorts it ascending.
        /// </summary>
        private void fileList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ExtendedListView lst = (ExtendedListView)sender;
            if (e.Column == ((ExtendedListView.ListViewColumnSorter)lst.ListViewItemSorter).SortColumn1)
            {
                // Reverse the current sort direction for this column.
                ((ExtendedListView.ListViewColumnSorter)lst.ListViewItemSorter).Order = ((ExtendedListView.ListViewColumnSorter)lst.ListViewItemSorter).Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                ((ExtendedListView.ListViewColumnSorter)lst.ListViewItemSorter).SortColumn1 = e.Column;
                ((ExtendedListView.ListViewColumnSorter)lst.ListViewItemSorter).Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            lst.Sort();
            // Draws the header sort arrow on the clicked column using the order set above. That
            // order is read through fileList, the same list that raised the event.
            ListViewExtensions.SetSortIcon((ExtendedListView)lst, e.Column, ((ExtendedListView.ListViewColumnSorter)fileList.ListViewItemSorter).Order);
        }

        private void SftpBrowserForm_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Because components is never assigned, only the base disposal runs, and it releases the
        /// child controls.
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
        /// Loads the icon from the resources of SftpBrowserForm, not of this class. The top panel
        /// of the split container holds the toolbar at a fixed 25-pixel splitter, and the list
        /// fills the lower panel. This method wires every button, combo and list handler; the title
        /// it sets is replaced by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SftpBrowserForm));
            this.splitContainer1 = new SplitContainer();
            this.toolStrip1 = new ToolStrip();
            this.btnFolderPrev = new ToolStripButton();
            this.btnFolderNext = new ToolStripButton();
            this.btnFolderUp = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButton4 = new ToolStripButton();
            this.btnRefresh = new ToolStripButton();
            this.btnHome = new ToolStripButton();
            this.cmbPath = new ToolStripComboBox();
            this.fileList = new ExtendedListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.columnHeader6 = new ColumnHeader();
            ((ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            this.splitContainer1.Panel2.Controls.Add(this.fileList);
            this.splitContainer1.Size = new Size(934, 579);
            this.splitContainer1.SplitterDistance = 25;
            this.splitContainer1.TabIndex = 30;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.btnFolderPrev,
                this.btnFolderNext,
                this.btnFolderUp,
                this.toolStripSeparator1,
                this.toolStripButton4,
                this.btnRefresh,
                this.btnHome,
                this.cmbPath});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(934, 25);
            this.toolStrip1.TabIndex = 31;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnFolderPrev
            // 
            this.btnFolderPrev.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFolderPrev.Image = Properties.Resources.folder_previous;
            this.btnFolderPrev.ImageTransparentColor = Color.Magenta;
            this.btnFolderPrev.Name = "btnFolderPrev";
            this.btnFolderPrev.Size = new Size(23, 22);
            this.btnFolderPrev.Text = "Back";
            this.btnFolderPrev.Click += new EventHandler(this.btnFolderPrev_Click);
            // 
            // btnFolderNext
            // 
            this.btnFolderNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFolderNext.Image = Properties.Resources.folder_next;
            this.btnFolderNext.ImageTransparentColor = Color.Magenta;
            this.btnFolderNext.Name = "btnFolderNext";
            this.btnFolderNext.Size = new Size(23, 22);
            this.btnFolderNext.Text = "Forward";
            this.btnFolderNext.Click += new EventHandler(this.btnFolderNext_Click);
            // 
            // btnFolderUp
            // 
            this.btnFolderUp.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFolderUp.Image = Properties.Resources.folder_up;
            this.btnFolderUp.ImageTransparentColor = Color.Magenta;
            this.btnFolderUp.Name = "btnFolderUp";
            this.btnFolderUp.Size = new Size(23, 22);
            this.btnFolderUp.Text = "Up";
            this.btnFolderUp.Click += new EventHandler(this.btnFolderUp_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Enabled = false;
            this.toolStripButton4.Image = Properties.Resources.stop_action;
            this.toolStripButton4.ImageTransparentColor = Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new Size(23, 22);
            this.toolStripButton4.Text = "toolStripButton4";
            // 
            // btnRefresh
            // 
            this.btnRefresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnRefresh.Image = Properties.Resources.document_refresh;
            this.btnRefresh.ImageTransparentColor = Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(23, 22);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            // 
            // btnHome
            // 
            this.btnHome.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnHome.Image = Properties.Resources.home;
            this.btnHome.ImageTransparentColor = Color.Magenta;
            this.btnHome.Name = "btnHome";
            this.btnHome.Size = new Size(23, 22);
            this.btnHome.Text = "Home";
            this.btnHome.Click += new EventHandler(this.btnHome_Click);
            // 
            // cmbPath
            // 
            this.cmbPath.Name = "cmbPath";
            this.cmbPath.Size = new Size(300, 25);
            this.cmbPath.TextChanged += new EventHandler(this.cmbPath_TextChanged);
            // 
            // fileList
            // 
            this.fileList.Activation = ItemActivation.OneClick;
            this.fileList.Dock = DockStyle.Fill;
            this.fileList.FullRowSelect = true;
            this.fileList.Location = new Point(0, 0);
            this.fileList.LockColumnSize = false;
            this.fileList.Name = "fileList";
            this.fileList.Size = new Size(934, 550);
            this.fileList.TabIndex = 0;
            this.fileList.topIndex = 0;
            this.fileList.UseCompatibleStateImageBehavior = false;
            this.fileList.View = View.Details;
            this.fileList.ColumnClick += new ColumnClickEventHandler(this.fileList_ColumnClick);
            this.fileList.KeyDown += new KeyEventHandler(this.fileList_KeyDown);
            this.fileList.MouseDoubleClick += new MouseEventHandler(this.fileList_MouseDoubleClick);
            // 
            // MQttBrowserForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(934, 579);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SftpBrowserForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "SFtp Browser";
            this.TopMost = false;
            this.FormClosing += new FormClosingEventHandler(this.SftpBrowserForm_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
