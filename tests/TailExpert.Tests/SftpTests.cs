/*
 * Runs the SFTP log tab and the SFTP browser against one SshServer fixture, which xUnit creates
 * once and hands to every test in the class. Each tail test writes a uniquely named file into the
 * server's Home folder, opens it as a tab with the server's credentials and polls the tab's rows
 * or messages with time limits. The browser test types a path into the path box one letter at a
 * time.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TailExpert.Tests
{
    public class SftpTests : IClassFixture<SshServer>
    {
        private readonly SshServer mServer;

        public SftpTests(SshServer server)
        {
            mServer = server;
        }

        [Fact]
        public void RemoteFileShowsItsLinesThenAppendedLines()
        {
            var path = Path.Combine(mServer.Home, "remote-" + System.Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(path, "remote 1\nremote 2\n");
            using (var form = Ui.ShowMainForm())
            {
                // The polls allow 15 s for the first load and 10 s for the appended line to show.
                var tab = form.SFtpFileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false, false, mServer.Credentials(), null);
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2, 15000));
                Assert.Equal(new[] { "remote 1", "remote 2" }, Ui.Rows(tab));
                File.AppendAllText(path, "remote 3\n");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 3, 10000));
                Assert.Equal("remote 3", Ui.Rows(tab).Last());
            }
            File.Delete(path);
        }

        [Fact]
        public void WrongPasswordIsReportedOnTheTab()
        {
            var path = Path.Combine(mServer.Home, "remote-" + System.Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(path, "secret\n");
            using (var form = Ui.ShowMainForm())
            {
                // Credentials("wrong") gives the same server with a bad password; the failure must
                // surface as a tab message naming the path, with no rows shown.
                var tab = form.SFtpFileLogTab(new[] { path }, false, false, null, Preferences.Side.Any, false, false, mServer.Credentials("wrong"), null);
                Assert.True(Ui.WaitFor(() => tab._mLogPanel._mTabProperties.mMessages.Any(m => m.Contains(path)), 15000));
                Assert.Empty(Ui.Rows(tab));
            }
            File.Delete(path);
        }

        [Fact]
        public void BrowserPathCanBeTypedLetterByLetter()
        {
            using (var browser = new Forms.SftpBrowserForm(mServer.Credentials()))
            {
                browser.Show();
                var box = Ui.Get<System.Windows.Forms.ToolStripComboBox>(browser, "cmbPath");
                string error = null;
                // Declared null first so the lambda can refer to itself.
                Action<System.Windows.Forms.Form> close = null;
                // After closing a "Path not found" dialog the handler registers itself again, so
                // every such dialog is closed and its title kept in error.
                close = dialog => { error = dialog.Text; dialog.Close(); Ui.AnswerDialog(close, d => d.Text == "Path not found"); };
                Ui.AnswerDialog(close, d => d.Text == "Path not found");
                box.Text = string.Empty;
                // Each partial path is left in place for 150 ms; the test expects none of these
                // prefixes to raise a "Path not found" dialog and the browser to end on Home.
                foreach (char c in mServer.Home)
                {
                    box.Text += c;
                    Ui.WaitFor(() => false, 150);
                }
                Assert.Null(error);
                Assert.Equal(mServer.Home, box.Text);
                Assert.Equal(mServer.Home, Ui.Get<string>(browser, "mCurrentPath"));
            }
        }
    }
}
