/*
 * Lets the user pick a file on a remote host over SFTP and hands its full path back to the caller.
 * The constructor builds a client through CreateClient, connects and lists the start folder; the
 * caller reads mIsConnected to learn whether the session came up, and reads mFileName after a
 * DialogResult.OK close. Every way of moving around (Enter, double-click, Up, Back, Forward, Home,
 * Refresh and typing in the path box) goes through ListDirectory, which turns one remote listing
 * into list rows tagged with fileType. The handlers share mCurrentPath, the history in mPathList
 * with its cursor mPathPointer, and one SftpClient, which is reconnected after failures and
 * disconnected on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

using log4net;

using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

using TailExpert.Properties;

namespace TailExpert.Forms
{
	public class SftpBrowserForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Host name from the credentials; shown in the title and used as the key when the last
		/// used path is written back to the global preferences.
		/// </summary>
		private string mHost;
		/// <summary>
		/// Folder whose contents the list shows; only updated after a listing succeeds, so the
		/// catch blocks can put the path box back to it.
		/// </summary>
		private string mCurrentPath;
		/// <summary>
		/// LastUsedPath from the credentials, the folder opened first and the target of the Home
		/// button.
		/// </summary>
		private string mStartPath;
		/// <summary>
		/// Full remote path of the file chosen with Enter or double-click; only set on that path,
		/// just before the form closes with OK.
		/// </summary>
		public string mFileName { get; set; }
		/// <summary>
		/// False until Connect succeeds in the constructor, and set back to false if listing the
		/// start folder fails for a reason other than access or a missing path.
		/// </summary>
		public bool mIsConnected { get; set; }

		/// <summary>
		/// The single session all handlers use; stays null when CreateClient throws.
		/// </summary>
		private SftpClient mSftpClient;

		/// <summary>
		/// Image order matters: ListDirectory sets ImageIndex 6 for folders, 7 for files, 8 for
		/// file links and 9 for folder links, matching the order of the Add calls in the
		/// constructor.
		/// </summary>
		readonly ImageList mImageList = new();
		/// <summary>
		/// Navigation history of visited folder paths, seeded with the start path; mPathPointer
		/// indexes into it for Back and Forward.
		/// </summary>
		readonly List<string> mPathList = new();

		/// <summary>
		/// Index into mPathList; Back clamps it at 0 and Forward at the last index, so it stays in
		/// range while the list is not empty.
		/// </summary>
		int mPathPointer;
		static int mDepth = 0;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private IContainer components;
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
		private ToolStripButton toolStripButton4;
		private ToolStripButton btnRefresh;
		private ToolStripButton btnHome;
		private ToolStripComboBox cmbPath;

		/// <summary>
		/// Writes the string through a StreamWriter into a MemoryStream and rewinds it to position
		/// 0 so a reader starts at the first byte. The writer is flushed but not disposed, since
		/// disposing it would close the stream it returns.
		/// </summary>
		private Stream GenerateStreamFromString(string s)
		{
			MemoryStream stream = new();
			StreamWriter writer = new(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Only checks the argument text: null, empty and whitespace-only strings give false,
		/// anything else gives true; the file itself is not read.
		/// </summary>
		private bool IsValidPrivateKeyFile(string keyFile)
		{
			if (string.IsNullOrEmpty(keyFile) || string.IsNullOrWhiteSpace(keyFile))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Stored in each row's Tag by ListDirectory; the Enter and double-click handlers cast Tag
		/// back to this to choose between opening a folder and returning a file.
		/// </summary>
		private enum fileType
		{
			FILELINK,
			DIRLINK,
			FILE,
			DIR
		}

		/// <summary>
		/// An SFTP client for the credentials, built the one way the browser and the SFTP tail connect:
		/// password and/or private key, through the stored or the system proxy. Null when none can be built.
		/// </summary>
		public static SftpClient CreateClient(Preferences.SftpCredentials sftpCredentials)
		{
			SftpClient client = null;
			// The result stays null for None and Other, for a key method without key bytes, and
			// for the system-proxy branch when the proxy address is empty; the constructor then
			// fails on Connect and reports the error.
			switch (sftpCredentials.Authentication.AuthMethod)
			{
				case Preferences.eAuthMethod.None:
					_ = MessageBox.Show("Login without credentials is not implemented..", "Not Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					break;

				case Preferences.eAuthMethod.Password:
					// Each authentication case picks one of three connection shapes: direct,
					// through the system proxy setting, or through the proxy type, host, port and
					// account stored in the credentials.
					if (sftpCredentials.Proxy.ProxyType == ProxyTypes.None)
					{
						client = new SftpClient(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, sftpCredentials.Authentication.Password);
					}
					else if (sftpCredentials.Proxy.UseSystemProxy)
					{
						//? https://learn.microsoft.com/en-us/dotnet/api/system.net.webrequest.defaultwebproxy?view=net-7.0
						NetworkCredential myCred = CredentialCache.DefaultNetworkCredentials;
						// The system proxy address only decides whether a client is built; the
						// connection itself goes to the stored proxy host and port as an HTTP
						// proxy, logging in with the process's default network credentials.
						if (((WebProxy)WebRequest.DefaultWebProxy).Address.AbsoluteUri != string.Empty)
						{
							ProxyTypes proxyType = ProxyTypes.Http;
							client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, proxyType, sftpCredentials.Proxy.Host, sftpCredentials.Proxy.Port, myCred.UserName, myCred.Password, new PasswordAuthenticationMethod(sftpCredentials.Authentication.Username, sftpCredentials.Authentication.Password)));
						}
					}
					else
					{
						client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, sftpCredentials.Proxy.ProxyType, sftpCredentials.Proxy.Host, sftpCredentials.Proxy.Port, sftpCredentials.Proxy.Username, sftpCredentials.Proxy.Password, new PasswordAuthenticationMethod(sftpCredentials.Authentication.Username, sftpCredentials.Authentication.Password)));
					}
					break;

				case Preferences.eAuthMethod.Keyfile:
					if (sftpCredentials.Authentication.PrivateKeyFile != null)
					{
						// The key arrives as bytes from the preferences and is parsed from memory;
						// a key that cannot be parsed throws here, which the constructor catches
						// and shows as a connection error.
						PrivateKeyFile[] keyFiles = new[] { new PrivateKeyFile(new MemoryStream(sftpCredentials.Authentication.PrivateKeyFile)) };
						List<AuthenticationMethod> authenticationMethods = new()
						{
							new PrivateKeyAuthenticationMethod(sftpCredentials.Authentication.Username, keyFiles)
						};

						if (sftpCredentials.Proxy.ProxyType == ProxyTypes.None)
						{
							client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, authenticationMethods.ToArray()));
						}
						else if (sftpCredentials.Proxy.UseSystemProxy)
						{
							//? https://learn.microsoft.com/en-us/dotnet/api/system.net.webrequest.defaultwebproxy?view=net-7.0
							NetworkCredential myCred = CredentialCache.DefaultNetworkCredentials;
							if (((WebProxy)WebRequest.DefaultWebProxy).Address.AbsoluteUri != string.Empty)
							{
								ProxyTypes proxyType = ProxyTypes.Http;
								client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, proxyType, sftpCredentials.Proxy.Host, sftpCredentials.Proxy.Port, myCred.UserName, myCred.Password, authenticationMethods.ToArray()));
							}
						}
						else
						{
							client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, sftpCredentials.Proxy.ProxyType, sftpCredentials.Proxy.Host, sftpCredentials.Proxy.Port, sftpCredentials.Proxy.Username, sftpCredentials.Proxy.Password, authenticationMethods.ToArray()));
						}
					}
					else
					{
						_ = MessageBox.Show("No valid private key specified.", "Private Key Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					break;

				case Preferences.eAuthMethod.KeyfilePlusPassword:
					if (sftpCredentials.Authentication.PrivateKeyFile != null)
					{
						PrivateKeyFile[] keyFiles = new[] { new PrivateKeyFile(new MemoryStream(sftpCredentials.Authentication.PrivateKeyFile)) };
						// Both methods go into the same ConnectionInfo, password first, both for
						// the same user name.
						List<AuthenticationMethod> authenticationMethods = new()
						{
							new PasswordAuthenticationMethod(sftpCredentials.Authentication.Username, sftpCredentials.Authentication.Password),
							new PrivateKeyAuthenticationMethod(sftpCredentials.Authentication.Username, keyFiles)
						};

						if (sftpCredentials.Proxy.ProxyType == ProxyTypes.None)
						{
							client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, authenticationMethods.ToArray()));
						}
						else if (sftpCredentials.Proxy.UseSystemProxy)
						{
							//? https://learn.microsoft.com/en-us/dotnet/api/system.net.webrequest.defaultwebproxy?view=net-7.0
							NetworkCredential myCred = CredentialCache.DefaultNetworkCredentials;
							if (((WebProxy)WebRequest.DefaultWebProxy).Address.AbsoluteUri != string.Empty)
							{
								ProxyTypes proxyType = ProxyTypes.Http;
								client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, proxyType, sftpCredentials.Proxy.Host, sftpCredentials.Proxy.Port, myCred.UserName, myCred.Password, authenticationMethods.ToArray()));
							}
						}
						else
						{
							client = new SftpClient(new ConnectionInfo(sftpCredentials.Host, sftpCredentials.Port, sftpCredentials.Authentication.Username, sftpCredentials.Proxy.ProxyType, sftpCredentials.Proxy.Host, sftpCredentials.Proxy.Port, sftpCredentials.Proxy.Username, sftpCredentials.Proxy.Password, authenticationMethods.ToArray()));
						}
					}
					else
					{
						_ = MessageBox.Show("No private key specified.", "Private Key Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					break;

				case Preferences.eAuthMethod.Other:
					break;
			}
			return client;
		}

		/// <summary>
		/// Order of work: store paths, fill images, build the controls, configure the list, then
		/// create the client, connect and list the start folder. Each failure shows or logs the
		/// error and returns early, leaving the form with whatever state it reached.
		/// </summary>
		public SftpBrowserForm(Preferences.SftpCredentials sftpCredentials)
		{
			this.mStartPath = sftpCredentials.LastUsedPath;
			this.mCurrentPath = sftpCredentials.LastUsedPath;
			this.mHost = sftpCredentials.Host;
			this.mIsConnected = false;

			// These ten images fill indexes 0 to 9; the last four are the row icons ListDirectory
			// refers to by number.
			mImageList.Images.Add(Resources.folder_previous);
			mImageList.Images.Add(Resources.folder_next);
			mImageList.Images.Add(Resources.folder_up);
			mImageList.Images.Add(Resources.stop_action);
			mImageList.Images.Add(Resources.document_refresh);
			mImageList.Images.Add(Resources.home);
			mImageList.Images.Add(Resources.folder);
			mImageList.Images.Add(Resources.page);
			mImageList.Images.Add(Resources.shortcut_file);
			mImageList.Images.Add(Resources.shortcut_folder);

			// InitializeComponent wires cmbPath_TextChanged, so the next assignment to
			// cmbPath.Text fires it; it returns at once because mSftpClient is still null at this
			// point.
			this.InitializeComponent();

			this.Text = "SFtp Browser @" + this.mHost;

			this.cmbPath.Text = this.mStartPath;

			this.fileList.HeaderStyle = ColumnHeaderStyle.Clickable;
			this.fileList.Sorting = SortOrder.Ascending;
			// The sorter gets a reference to this form; fileList_ColumnClick later casts
			// ListViewItemSorter back to this type, so it must stay set.
			ExtendedListView.ListViewColumnSorter lvwColumnSorter = new(this);
			fileList.ListViewItemSorter = lvwColumnSorter;

			this.fileList.SmallImageList = this.mImageList;
			this.fileList.LargeImageList = this.mImageList;

			this.fileList.AllowColumnReorder = true;
			// Four columns: name, size, modified date and the permission string that ListDirectory
			// builds, in that subitem order.
			this.fileList.Columns.Add("Name", 640);
			this.fileList.Columns.Add("Size", 80);
			this.fileList.Columns.Add("Date Modified", 120);
			this.fileList.Columns.Add("Attributes", 90);

			// The history starts with one entry, the start path, with mPathPointer at its default
			// of 0.
			this.mPathList.Add(this.mStartPath);
			try
			{
				// If CreateClient returns null without throwing, the Connect call below throws
				// instead and lands in the second catch.
				this.mSftpClient = CreateClient(sftpCredentials);
			}
			catch (Exception ex)
			{
				_ = MessageBox.Show(ex.Message, "Sftp connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				return;
			}

			try
			{
				this.mSftpClient.Connect();
				this.mIsConnected = this.mSftpClient.IsConnected;
			}
			catch (Exception ex)
			{
				_ = MessageBox.Show(ex.Message, "Sftp connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				return;
			}

			try
			{
				// First listing of the start folder; on success the form is connected and showing
				// rows.
				this.fileList.Items.AddRange(this.ListDirectory(this.mCurrentPath).ToArray());
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// When even the root is refused or missing there is nowhere to fall back to;
				// otherwise the history is replaced by "/" so Back and Forward lead to the root,
				// while mCurrentPath keeps the failed path.
				if (this.mCurrentPath.Equals("/"))
				{
					return;
				}
				this.mPathList.Clear();
				this.mPathList.Add("/");
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				if (this.mCurrentPath.Equals("/"))
				{
					return;
				}
				this.mPathList.Clear();
				this.mPathList.Add("/");
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				// Any other failure while listing the start folder ends the session and leaves the
				// form unconnected, so the caller does not show it.
				this.mSftpClient.Disconnect();
				this.mIsConnected = false;
				return;
			}

			this.fileList.Select();
		}

		/// <summary>
		/// Connects again only if the session dropped, then refreshes mIsConnected; a failed
		/// attempt is only logged, so callers carry on with the old state.
		/// </summary>
		private void Reconnect()
		{
			try
			{
				if (!this.mSftpClient.IsConnected)
				{
					this.mSftpClient.Connect();
				}
				this.mIsConnected = this.mSftpClient.IsConnected;
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
			}
		}

		/// <summary>
		/// Lists one remote folder and returns its rows without touching the view. For each entry
		/// it reads attributes by full path, classes it as a folder if either the attributes or the
		/// listing entry says so, otherwise as a file if either says it is regular; devices, pipes
		/// and sockets that are neither are left out, as are "." and "..".
		/// </summary>
		private List<ListViewItem> ListDirectory(string path)
		{
			IEnumerable<SftpFile> l = this.mSftpClient.ListDirectory(path, null);
			List<ListViewItem> tmpList = new();

			foreach (SftpFile f in l)
			{
				Renci.SshNet.Sftp.SftpFileAttributes attributes = null;
				try
				{
					// Builds the child path without a double slash: "/" with "etc" gives "/etc",
					// "/var/log" with "syslog" gives "/var/log/syslog". An entry whose attributes
					// cannot be read is skipped after a reconnect attempt.
					attributes = this.mSftpClient.GetAttributes(($"{(path.Equals("/") ? path : path + "/")}" + f.Name));
				}
				catch (Exception ex)
				{
					log.Error("Exception: " + ex.Message);
					this.Reconnect();
					continue;
				}

				if ((attributes != null && attributes.IsDirectory) || f.IsDirectory)
				{
					if (!f.Name.Equals(".") && !f.Name.Equals(".."))
					{
						ListViewItem tmpItem = new();
						tmpItem.Text = f.Name;
						tmpItem.Name = f.FullName;
						// A link keeps its own tag and icon (DIRLINK, image 9) but is opened like
						// a folder by the Enter and double-click handlers.
						if (attributes.IsSymbolicLink || f.IsSymbolicLink)
						{
							tmpItem.Tag = fileType.DIRLINK;
							tmpItem.ImageIndex = 9;
						}
						else
						{
							tmpItem.Tag = fileType.DIR;
							tmpItem.ImageIndex = 6;
						}
						tmpItem.SubItems.Add(f.Length.ToString());
						// Date uses the current culture's short date followed by a 24-hour time,
						// for example 31.12.2023 18:05:09 in a German locale.
						tmpItem.SubItems.Add(f.LastWriteTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss"));
						// Type letter then nine permission flags, owner, group and others: a
						// folder with mode 755 gives "drwxr-xr-x", a link that is also reported as
						// a folder gives "dl" plus the flags.
						string attr = (f.IsDirectory ? "d" : "") + (f.IsSymbolicLink ? "l" : "") + (f.IsCharacterDevice ? "c" : "") + (f.IsBlockDevice ? "b" : "") + (f.IsNamedPipe ? "p" : "") + (f.IsRegularFile ? "-" : "") + (f.IsSocket ? "s" : "") + (f.OwnerCanRead ? "r" : "-") + (f.OwnerCanWrite ? "w" : "-") + (f.OwnerCanExecute ? "x" : "-") + (f.GroupCanRead ? "r" : "-") + (f.GroupCanWrite ? "w" : "-") + (f.GroupCanExecute ? "x" : "-") + (f.OthersCanRead ? "r" : "-") + (f.OthersCanWrite ? "w" : "-") + (f.OthersCanExecute ? "x" : "-");
						tmpItem.SubItems.Add(attr);
						tmpList.Add(tmpItem);
					}
				}
				else if ((attributes != null && attributes.IsRegularFile) || f.IsRegularFile)
				{
					ListViewItem tmpItem = new();
					tmpItem.Name = f.FullName;
					tmpItem.Text = f.Name;
					if (attributes.IsSymbolicLink || f.IsSymbolicLink)
					{
						tmpItem.Tag = fileType.FILELINK;
						tmpItem.ImageIndex = 8;
					}
					else
					{
						tmpItem.Tag = fileType.FILE;
						tmpItem.ImageIndex = 7;
					}
					tmpItem.SubItems.Add(f.Length.ToString());
					tmpItem.SubItems.Add(f.LastWriteTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss"));
					// For a plain file with mode 644 this gives "-rw-r--r--".
					string attr = (f.IsDirectory ? "d" : "") + (f.IsSymbolicLink ? "l" : "") + (f.IsCharacterDevice ? "c" : "") + (f.IsBlockDevice ? "b" : "") + (f.IsNamedPipe ? "p" : "") + (f.IsRegularFile ? "-" : "") + (f.IsSocket ? "s" : "") + (f.OwnerCanRead ? "r" : "-") + (f.OwnerCanWrite ? "w" : "-") + (f.OwnerCanExecute ? "x" : "-") + (f.GroupCanRead ? "r" : "-") + (f.GroupCanWrite ? "w" : "-") + (f.GroupCanExecute ? "x" : "-") + (f.OthersCanRead ? "r" : "-") + (f.OthersCanWrite ? "w" : "-") + (f.OthersCanExecute ? "x" : "-");
					tmpItem.SubItems.Add(attr);
					tmpList.Add(tmpItem);
				}
			}

			return tmpList;
		}

		/// <summary>
		/// Enter on a selected row: a folder or folder link is listed and becomes the current
		/// folder; a file or file link is returned to the caller by closing the form with OK.
		/// </summary>
		private void fileList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return && this.fileList.SelectedItems.Count > 0)
			{
				ListViewItem item = new();
				item.Text = this.fileList.SelectedItems[0].Text;
				item.Name = this.fileList.SelectedItems[0].Name;
				item.Tag = this.fileList.SelectedItems[0].Tag;
				switch ((fileType)item.Tag)
				{
					case fileType.DIRLINK:
					case fileType.DIR:

						try
						{
							// The handler is detached while the text is set so the path box change
							// does not start a second listing of the same folder.
							this.cmbPath.TextChanged -= this.cmbPath_TextChanged;
							this.cmbPath.Text = item.Name;
							this.cmbPath.TextChanged += this.cmbPath_TextChanged;

							List<ListViewItem> tmpList = this.ListDirectory(item.Name);
							if (tmpList != null)
							{
								this.mCurrentPath = item.Name;
								this.fileList.Items.Clear();
								this.fileList.Items.AddRange(tmpList.ToArray());
								if (!this.mPathList.Contains(this.mCurrentPath))
								{
									this.mPathList.Add(this.mCurrentPath);
								}
								// The cursor always moves to the end of the history, even when the
								// folder was already in it and was not appended again.
								this.mPathPointer = this.mPathList.Count - 1;
								if (!this.cmbPath.Items.Contains(this.mCurrentPath))
								{
									this.cmbPath.Items.Add(this.mCurrentPath);
								}
							}
						}
						catch (SftpPermissionDeniedException)
						{
							_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							// The handler is attached again here, so putting the old path back
							// into the box fires cmbPath_TextChanged, which relists mCurrentPath.
							this.cmbPath.Text = this.mCurrentPath;
							this.Reconnect();
						}
						catch (SftpPathNotFoundException)
						{
							_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cmbPath.Text = this.mCurrentPath;
							this.Reconnect();
						}
						catch (Exception ex)
						{
							log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
							this.cmbPath.Text = this.mCurrentPath;
							this.Reconnect();
						}
						break;

					case fileType.FILELINK:
					case fileType.FILE:
						this.mFileName = item.Name;
						// The folder of the chosen file becomes LastUsedPath for this host, so the
						// next browser for the same credentials starts there; nothing is saved if
						// the host has no stored credentials.
						if (Preferences.Instance.mGlobalSettings.mSftpCredentials.ContainsKey(this.mHost))
						{ Preferences.Instance.mGlobalSettings.mSftpCredentials[this.mHost].LastUsedPath = this.mCurrentPath; }

						this.DialogResult = DialogResult.OK;
						this.Close();
						break;
				}
			}
		}

		/// <summary>
		/// Same behaviour as pressing Enter in fileList_KeyDown: folders are entered, files are
		/// returned with OK.
		/// </summary>
		private void fileList_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (this.fileList.SelectedItems.Count > 0)
			{
				ListViewItem item = new();
				item.Text = this.fileList.SelectedItems[0].Text;
				item.Name = this.fileList.SelectedItems[0].Name;
				item.Tag = this.fileList.SelectedItems[0].Tag;
				switch ((fileType)item.Tag)
				{
					case fileType.DIRLINK:
					case fileType.DIR:
						try
						{
							this.cmbPath.TextChanged -= this.cmbPath_TextChanged;
							this.cmbPath.Text = item.Name;
							this.cmbPath.TextChanged += this.cmbPath_TextChanged;

							List<ListViewItem> tmpList = this.ListDirectory(item.Name);
							if (tmpList != null)
							{
								this.mCurrentPath = item.Name;
								this.fileList.Items.Clear();
								this.fileList.Items.AddRange(tmpList.ToArray());
								if (!this.mPathList.Contains(this.mCurrentPath))
								{
									this.mPathList.Add(this.mCurrentPath);
								}
								this.mPathPointer = this.mPathList.Count - 1;
								if (!this.cmbPath.Items.Contains(this.mCurrentPath))
								{
									this.cmbPath.Items.Add(this.mCurrentPath);
								}
							}
						}
						catch (SftpPermissionDeniedException)
						{
							_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cmbPath.Text = this.mCurrentPath;
							this.Reconnect();
						}
						catch (SftpPathNotFoundException)
						{
							_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.cmbPath.Text = this.mCurrentPath;
							this.Reconnect();
						}
						catch (Exception ex)
						{
							log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
							this.cmbPath.Text = this.mCurrentPath;
							this.Reconnect();
						}
						break;

					case fileType.FILELINK:
					case fileType.FILE:
						this.mFileName = item.Name;
						if (Preferences.Instance.mGlobalSettings.mSftpCredentials.ContainsKey(this.mHost))
						{
							Preferences.Instance.mGlobalSettings.mSftpCredentials[this.mHost].LastUsedPath = this.mCurrentPath;
						}
						this.DialogResult = DialogResult.OK;
						this.Close();
						break;
				}
			}
		}

		/// <summary>
		/// Works out the parent by slash count: "/var/log" has two slashes and becomes "/var",
		/// "/var" has one and becomes "/", "/" stays "/". A path with no slash at all, such as
		/// "home", also becomes "/".
		/// </summary>
		private void btnFolderUp_Click(object sender, EventArgs e)
		{
			string toCheckPath = this.mCurrentPath;
			int n = toCheckPath.Count(f => f == '/');
			if (n > 1)
			{
				toCheckPath = toCheckPath.Substring(0, Math.Max(0, toCheckPath.LastIndexOf('/')));
			}
			else
			{
				if (!toCheckPath.Equals("/"))
				{
					toCheckPath = "/";
				}
			}

			Renci.SshNet.Sftp.SftpFileAttributes attributes = null;
			try
			{
				// A failed attribute read is logged and does not stop the move; the listing below
				// reports the error if the path is really unusable.
				attributes = this.mSftpClient.GetAttributes(toCheckPath);
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message);
				this.Reconnect();
			}

			// The parent is refused when it is itself a symbolic link.
			if (attributes != null)
			{
				if (attributes.IsSymbolicLink)
				{
					_ = MessageBox.Show("Symbolic links are not yet supported", "Not supported", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}

			this.cmbPath.TextChanged -= this.cmbPath_TextChanged;
			this.cmbPath.Text = toCheckPath;
			this.cmbPath.TextChanged += this.cmbPath_TextChanged;

			// Up steps the history cursor back one place, never below 0, independently of which
			// path it goes to.
			this.mPathPointer = Math.Max(0, --this.mPathPointer);
			try
			{
				List<ListViewItem> tmpList = this.ListDirectory(toCheckPath);
				if (tmpList != null)
				{
					this.fileList.Items.Clear();
					this.fileList.Items.AddRange(tmpList.ToArray());
					this.mCurrentPath = toCheckPath;
					this.mPathList.Add(this.mCurrentPath);
				}
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
		}

		private void btnFolderNext_Click(object sender, EventArgs e)
		{
			// Pre-increment then clamp: with three history entries and the cursor at 2, it stays
			// at 2 and the same folder is listed again.
			this.mPathPointer = Math.Min(++this.mPathPointer, this.mPathList.Count - 1);
			this.cmbPath.TextChanged -= this.cmbPath_TextChanged;
			this.cmbPath.Text = this.mPathList[this.mPathPointer];
			this.cmbPath.TextChanged += this.cmbPath_TextChanged;

			try
			{
				List<ListViewItem> tmpList = this.ListDirectory(this.mPathList[this.mPathPointer]);
				if (tmpList != null)
				{
					this.fileList.Items.Clear();
					this.fileList.Items.AddRange(tmpList.ToArray());
					this.mCurrentPath = this.mPathList[this.mPathPointer];
					this.mPathList.Add(this.mCurrentPath);
				}
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
		}

		private void btnFolderPrev_Click(object sender, EventArgs e)
		{
			// Pre-decrement then clamp at 0, so Back on the first entry relists that entry.
			this.mPathPointer = Math.Max(0, --this.mPathPointer);
			this.cmbPath.TextChanged -= this.cmbPath_TextChanged;
			this.cmbPath.Text = this.mPathList[this.mPathPointer];
			this.cmbPath.TextChanged += this.cmbPath_TextChanged;

			try
			{
				List<ListViewItem> tmpList = this.ListDirectory(this.mPathList[this.mPathPointer]);
				if (tmpList != null)
				{
					this.fileList.Items.Clear();
					this.fileList.Items.AddRange(tmpList.ToArray());
					this.mCurrentPath = this.mPathList[this.mPathPointer];
					this.mPathList.Add(this.mCurrentPath);
				}
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
		}

		/// <summary>
		/// Fires on programmatic changes too, which is why the other handlers detach it before
		/// setting the box text; the null check covers the assignment made during construction.
		/// </summary>
		private void cmbPath_TextChanged(object sender, EventArgs e)
		{
			if (this.mSftpClient == null)
			{
				return;
			}

			Renci.SshNet.Sftp.SftpFileAttributes attributes = null;
			try
			{
				// Runs on every text change, including each keystroke typed into the path box. A
				// path whose attributes cannot be read, such as a partly typed one, is not listed.
				attributes = this.mSftpClient.GetAttributes(this.cmbPath.Text);
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message);
				this.Reconnect();
				return;
			}

			if (attributes != null)
			{
				// Paths that are symbolic links are refused before any listing is tried.
				if (attributes.IsSymbolicLink)
				{
					_ = MessageBox.Show("Symbolic links are not yet supported", "Not supported", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}

			try
			{
				List<ListViewItem> tmpList = this.ListDirectory(this.cmbPath.Text);
				if (tmpList != null)
				{
					// Only a successful listing commits the typed path as current, adds it to the
					// history once and to the box's drop-down once.
					this.mCurrentPath = this.cmbPath.Text;
					this.fileList.Items.Clear();
					this.fileList.Items.AddRange(tmpList.ToArray());
					if (!this.mPathList.Contains(this.mCurrentPath))
					{
						this.mPathList.Add(this.mCurrentPath);
					}
					this.mPathPointer = this.mPathList.Count - 1;
					if (!this.cmbPath.Items.Contains(this.mCurrentPath))
					{
						this.cmbPath.Items.Add(this.mCurrentPath);
					}
				}
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// Putting the old path back fires this handler again with mCurrentPath, which
				// lists the last good folder.
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
		}

		/// <summary>
		/// Relists mCurrentPath in place; history, cursor and path box stay as they are, and
		/// nothing changes on the view if the listing fails.
		/// </summary>
		private void btnRefresh_Click(object sender, EventArgs e)
		{
			try
			{
				List<ListViewItem> tmpList = this.ListDirectory(this.mCurrentPath);
				if (tmpList != null)
				{
					this.fileList.Items.Clear();
					this.fileList.Items.AddRange(tmpList.ToArray());
				}
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.Reconnect();
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.Reconnect();
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				this.Reconnect();
			}
		}

		/// <summary>
		/// Returns to mStartPath without adding it to the history or moving the history cursor.
		/// </summary>
		private void btnHome_Click(object sender, EventArgs e)
		{
			this.cmbPath.TextChanged -= this.cmbPath_TextChanged;
			this.cmbPath.Text = this.mStartPath;
			this.cmbPath.TextChanged += this.cmbPath_TextChanged;

			try
			{
				List<ListViewItem> tmpList = this.ListDirectory(this.mStartPath);
				if (tmpList != null)
				{
					this.fileList.Items.Clear();
					this.fileList.Items.AddRange(tmpList.ToArray());
					this.mCurrentPath = this.mStartPath;
				}
			}
			catch (SftpPermissionDeniedException)
			{
				_ = MessageBox.Show("You do not have sufficient rights to access this directory.", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (SftpPathNotFoundException)
			{
				_ = MessageBox.Show("Selected path does no longer exist.", "Path not found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
			catch (Exception ex)
			{
				log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
				this.cmbPath.Text = this.mCurrentPath;
				this.Reconnect();
			}
		}

		/// <summary>
		/// Clicking the sorted column flips its order; clicking another column makes it the sort
		/// column, ascending. The sort runs between BeginUpdate and EndUpdate so the list repaints
		/// once, then the header arrow is set to match.
		/// </summary>
		private void fileList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			ExtendedListView myListView = (ExtendedListView)sender;
			if (e.Column == ((ExtendedListView.ListViewColumnSorter)myListView.ListViewItemSorter).SortColumn1)
			{
				((ExtendedListView.ListViewColumnSorter)myListView.ListViewItemSorter).Order = ((ExtendedListView.ListViewColumnSorter)myListView.ListViewItemSorter).Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			}
			else
			{
				((ExtendedListView.ListViewColumnSorter)myListView.ListViewItemSorter).SortColumn1 = e.Column;
				((ExtendedListView.ListViewColumnSorter)myListView.ListViewItemSorter).Order = SortOrder.Ascending;
			}
			Cursor.Current = Cursors.WaitCursor;
			myListView.BeginUpdate();
			myListView.Sort();
			myListView.EndUpdate();
			Cursor.Current = Cursors.Default;
			myListView.SetSortIcon(e.Column, ((ExtendedListView.ListViewColumnSorter)this.fileList.ListViewItemSorter).Order);
		}

		/// <summary>
		/// Ends the SFTP session whichever way the form closes, OK after a file pick or cancel.
		/// </summary>
		private void SftpBrowserForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.mSftpClient != null)
			{
				this.mSftpClient.Disconnect();
			}
		}

		/// <summary>
		/// Releases the designer's component container before the base form cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the toolbar and the file list inside a fixed horizontal split and wires every
		/// event handler used above, including cmbPath_TextChanged, so it must run before any code
		/// sets the path box text.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new(typeof(SftpBrowserForm));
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
			((ISupportInitialize)this.splitContainer1).BeginInit();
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
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
			this.splitContainer1.Panel2.Controls.Add(this.fileList);
			this.splitContainer1.Size = new System.Drawing.Size(934, 579);
			this.splitContainer1.SplitterDistance = 25;
			this.splitContainer1.TabIndex = 30;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnFolderPrev, this.btnFolderNext, this.btnFolderUp, this.toolStripSeparator1, this.toolStripButton4, this.btnRefresh, this.btnHome, this.cmbPath });
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(934, 25);
			this.toolStrip1.TabIndex = 31;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnFolderPrev
			// 
			this.btnFolderPrev.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnFolderPrev.Image = Resources.folder_previous;
			this.btnFolderPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFolderPrev.Name = "btnFolderPrev";
			this.btnFolderPrev.Size = new System.Drawing.Size(23, 22);
			this.btnFolderPrev.Text = "Back";
			this.btnFolderPrev.Click += this.btnFolderPrev_Click;
			// 
			// btnFolderNext
			// 
			this.btnFolderNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnFolderNext.Image = Resources.folder_next;
			this.btnFolderNext.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFolderNext.Name = "btnFolderNext";
			this.btnFolderNext.Size = new System.Drawing.Size(23, 22);
			this.btnFolderNext.Text = "Forward";
			this.btnFolderNext.Click += this.btnFolderNext_Click;
			// 
			// btnFolderUp
			// 
			this.btnFolderUp.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnFolderUp.Image = Resources.folder_up;
			this.btnFolderUp.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFolderUp.Name = "btnFolderUp";
			this.btnFolderUp.Size = new System.Drawing.Size(23, 22);
			this.btnFolderUp.Text = "Up";
			this.btnFolderUp.Click += this.btnFolderUp_Click;
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripButton4
			// 
			this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton4.Enabled = false;
			this.toolStripButton4.Image = Resources.stop_action;
			this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton4.Name = "toolStripButton4";
			this.toolStripButton4.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton4.Text = "toolStripButton4";
			// 
			// btnRefresh
			// 
			this.btnRefresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnRefresh.Image = Resources.document_refresh;
			this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(23, 22);
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += this.btnRefresh_Click;
			// 
			// btnHome
			// 
			this.btnHome.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnHome.Image = Resources.home;
			this.btnHome.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnHome.Name = "btnHome";
			this.btnHome.Size = new System.Drawing.Size(23, 22);
			this.btnHome.Text = "Home";
			this.btnHome.Click += this.btnHome_Click;
			// 
			// cmbPath
			// 
			this.cmbPath.Name = "cmbPath";
			this.cmbPath.Size = new System.Drawing.Size(300, 25);
			this.cmbPath.TextChanged += this.cmbPath_TextChanged;
			// 
			// fileList
			// 
			this.fileList.Activation = ItemActivation.OneClick;
			this.fileList.Dock = DockStyle.Fill;
			this.fileList.FullRowSelect = true;
			this.fileList.Location = new System.Drawing.Point(0, 0);
			this.fileList.LockColumnSize = false;
			this.fileList.Name = "fileList";
			this.fileList.Size = new System.Drawing.Size(934, 550);
			this.fileList.TabIndex = 0;
			this.fileList.topIndex = 0;
			this.fileList.UseCompatibleStateImageBehavior = false;
			this.fileList.View = View.Details;
			this.fileList.ColumnClick += this.fileList_ColumnClick;
			this.fileList.KeyDown += this.fileList_KeyDown;
			this.fileList.MouseDoubleClick += this.fileList_MouseDoubleClick;
			// 
			// SftpBrowserForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(934, 579);
			this.Controls.Add(this.splitContainer1);
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Name = "SftpBrowserForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "SFtp Browser";
			this.TopMost = false;
			this.FormClosing += this.SftpBrowserForm_FormClosing;
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)this.splitContainer1).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
