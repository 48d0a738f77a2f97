/*
 * Checks a remote server for a newer release on a background thread and, if the main form agrees,
 * downloads the 64-bit installer into the temp folder. OnCheckForUpdate starts a single worker
 * running CheckForUpdateFunction. That worker fetches and parses an XML info file, hands the
 * result to the form's OnCheckForUpdateFinished through Invoke, then blocks on DownloadAsync. Two
 * ManualResetEvents form a stop handshake: StopThread raises the stop event, and the worker
 * acknowledges it through StopWorkerThread. The worker polls for a stop only at two points, before
 * parsing and before notifying the form.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace TailExpert
{
    /// <summary>
    /// Keeps at most one live worker thread and reaches the form only through Invoke or
    /// BeginInvoke, so form callbacks run on the form's own thread.
    /// </summary>
    internal class CheckForUpdate
    {
        public CheckForUpdate(MTailForm mainApp)
        {
            this.mainApp = mainApp;
            // Both events start unsignaled; they are reset again before every run, so a stop
            // raised for an earlier run cannot cancel a new one.
            _mEventStopThread = new ManualResetEvent(false);
            _mEventThreadStopped = new ManualResetEvent(false);
        }

        public void OnCheckForUpdate()
        {
            // If a check is still running, the call does nothing rather than start a second thread
            // that would share the same two events.
            if (_mWorkerThread != null)
            {
                if (_mWorkerThread.IsAlive)
                {
                    return;
                }
            }

            _mWorkerThread = new Thread(CheckForUpdateFunction);

            // Resetting before Start means the new worker can never observe a stop signal or
            // acknowledgement left over from the previous run.
            _mEventStopThread.Reset();
            _mEventThreadStopped.Reset();

            _mWorkerThread.Start();
        }

        public void StopThread()
        {
            if (_mWorkerThread != null)
            {
                if (_mWorkerThread.IsAlive)
                {
                    _mEventStopThread.Set();

                    // Waits in 100 ms slices and pumps messages between them, because the worker
                    // may be blocked in mainApp.Invoke, which needs this UI thread to process
                    // messages. The loop ends when the worker acknowledges the stop or the thread
                    // exits.
                    while (_mWorkerThread.IsAlive)
                    {
                        if (WaitHandle.WaitAll(new ManualResetEvent[] { _mEventThreadStopped }, 100, true))
                        {
                            break;
                        }
                        Application.DoEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Non-blocking poll with a zero timeout. On a pending stop it signals the acknowledgement
        /// that StopThread waits for, and the caller must return immediately after a true result.
        /// </summary>
        private bool StopWorkerThread()
        {
            if (_mEventStopThread.WaitOne(0, true))
            {
                _mEventThreadStopped.Set();
                return true;
            }
            return false;
        }

        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // Accepts the server certificate only when the platform found no policy errors and the
            // lower-cased subject contains the expected host name.
            return policyErrors == SslPolicyErrors.None && cert.Subject.ToLower().Contains("bramedor.nl");
        }

        private static async Task DownloadAsync(object o, string url, string filePath)
        {
            using (var webClient = new WebClient())
            {
                IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                // Requests go through the system default proxy using the current user's
                // credentials.
                defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                webClient.Proxy = defaultProxy;
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler((s, e) =>
                {
                    Console.Write($"{e.ProgressPercentage}%");
                });
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler((s, e) =>
                {
                    DownloadInstallerInfo downloadInstallInfo = default(DownloadInstallerInfo);
                    // A download counts as failed on either an error or a cancellation.
                    // BeginInvoke posts the result to the form without waiting for the UI thread.
                    downloadInstallInfo.error = e.Error != null || e.Cancelled;
                    downloadInstallInfo.path = filePath;
                    ((CheckForUpdate)o).mainApp.BeginInvoke(new DelegateDownloadInstallerFinished(((CheckForUpdate)o).mainApp.OnDownloadInstallerinished), downloadInstallInfo);
                });
                // The continuation does not need the captured context, so the blocking Wait in
                // CheckForUpdateFunction does not depend on another thread to resume it.
                await webClient.DownloadFileTaskAsync(new Uri(url), filePath).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private void CheckForUpdateFunction()
        {
            DownloadedVersionInfo downloadedversion = default(DownloadedVersionInfo);
            // Starts out as a failure; error becomes false only after the request and the parse
            // both complete.
            downloadedversion.error = true;
            downloadedversion.installerUrl = string.Empty;

            // some preparation
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // This callback is registered on ServicePointManager, so it applies to every HTTPS
            // request in the process, not just this one.
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
            NetworkCredential myNetworkCredential = new NetworkCredential("download", "<download-password>");

            // try to get update info file and parse it
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(downloadUrl + "updateinfo/TailExpert-update.xml");
                webRequest.Credentials = myNetworkCredential;
                webRequest.UserAgent = ".NET TailExpert";
                Stream dataStream = ((HttpWebResponse)webRequest.GetResponse()).GetResponseStream();

                // parse the xml file
                Encoding encoding = Encoding.GetEncoding("utf-8");
                StreamReader responseReader = new StreamReader(dataStream, encoding);
                XmlTextReader reader = new XmlTextReader(responseReader);
                reader.MoveToContent();
                string Element = string.Empty;

                // declare vars to store version and installer path
                Version latestVersion = null;
                string installeruri = string.Empty;
                string installer64uri = string.Empty;
                string changes = string.Empty;

                // check if we need to stop the thread
                if (StopWorkerThread())
                {
                    return;
                }

                // Only a root element named appinfo is read. Each element name is remembered, and
                // the next text node is stored under it: for example, version followed by the text
                // 2.1.0 yields Version(2,1,0). Unknown names are ignored, and with another root
                // every field stays empty while error is still cleared.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "appinfo")
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            Element = reader.Name;
                        }
                        else
                        {
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                            {
                                switch (Element)
                                {
                                    case "version":
                                        // Text that is not a valid version makes this throw. The
                                        // general catch below then logs the error and ends the
                                        // thread without notifying the form.
                                        latestVersion = new Version(reader.Value);
                                        break;
                                    case "installer":
                                        installeruri = reader.Value;
                                        break;
                                    case "installer64":
                                        installer64uri = reader.Value;
                                        break;
                                    case "changes":
                                        changes = reader.Value;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                reader.Close();

                // set downloaded info
                downloadedversion.error = false;
                downloadedversion.latestVersion = latestVersion;
                downloadedversion.installerUrl = installeruri;
                downloadedversion.installerUrl64 = installer64uri;
                downloadedversion.changes = changes;
            }
            catch (WebException webexp)
            {
                // After a web failure execution continues, so the form still receives the info
                // with error set to true. The message box is shown from this worker thread.
                log.Error("Exception: " + webexp.Message + "Update server cannot be contacted @ " + downloadUrl + "updateinfo/TailExpert-update.xml");
                MessageBox.Show("Update server cannot be contacted.\nTo receive update notifications you need an internet\nconnection, notification can be disabled in the preference menu.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                log.Error("Exception: " + e.Message + "," + e.StackTrace);
                return;
            }

            // check if we need to stop the thread
            if (StopWorkerThread())
            {
                return;
            }

            // Invoke blocks until the form's handler returns. Its bool result decides whether the
            // installer is downloaded, and false ends the thread here.
            if (!(bool)mainApp.Invoke(new DelegateCheckForUpdateFinished(mainApp.OnCheckForUpdateFinished), downloadedversion))
            {
                return;
            }

            DownloadInstallerInfo downloadInstallInfo;
            downloadInstallInfo.error = true;
            string installerPath = string.Empty;
            if (File.Exists(installerPath))
            {
                try
                {
                    File.Delete(installerPath);
                }
                catch (Exception e)
                {
                    log.Error("Exception: " + e.Message + "," + e.StackTrace);
                }

                if (File.Exists(installerPath))
                {
                    // we could not delete, create a temp file
                    string tempString = Path.GetRandomFileName();
                    tempString = tempString.Replace('.', '_');
                    tempString += ".exe";
                    installerPath = Path.Combine(Path.GetTempPath(), tempString);
                }
            }

            try
            {
                // The 64-bit installer is saved in the temp folder under the file name taken from
                // its URL. Wait blocks the worker until the task ends and wraps any failure in an
                // AggregateException.
                DownloadAsync(this, downloadedversion.installerUrl64, Path.Combine(Path.GetTempPath(), Path.GetFileName(downloadedversion.installerUrl64))).Wait();
            }
            catch (AggregateException e)
            {
                // A failed download is logged; this worker thread has no other handler.
                log.Error("Exception: " + e.InnerException?.Message + "," + e.StackTrace);
            }
        }

        private readonly MTailForm mainApp;
        /// <summary>
        /// Null until the first check; it is replaced on each new check once the previous thread
        /// has finished.
        /// </summary>
        private Thread _mWorkerThread;
        /// <summary>
        /// Set by StopThread and polled by the worker through StopWorkerThread.
        /// </summary>
        private readonly ManualResetEvent _mEventStopThread;
        /// <summary>
        /// Set only by the worker, as its acknowledgement that it saw a stop request.
        /// </summary>
        private readonly ManualResetEvent _mEventThreadStopped;

        /// <summary>
        /// Base address; the info file path is appended to it.
        /// </summary>
        private static string downloadUrl = "https://tailexpert.bramedor.nl/data/_uploaded/downloads/";

        /// <summary>
        /// Logger named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
