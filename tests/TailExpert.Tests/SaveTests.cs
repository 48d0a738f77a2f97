/*
 * Tests saving, session saving and printing by driving the running main form through the Ui
 * helpers, not by calling the save code directly. SaveTo arms a handler for the modal Save dialog
 * before it clicks the menu handler, because the click blocks until that dialog closes. The
 * printing test snapshots the PDF folder, prints a long tab and then parses the new PDF's word
 * boxes with pdftotext.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// Returns the path it typed, so the caller can read the file back; when no path is given
        /// it builds a fresh /tmp name from the first 8 hex digits of a new GUID, which keeps runs
        /// from colliding.
        /// </summary>
        private static string SaveTo(MTailForm form, string handler, string path = null)
        {
            // short enough for the file name box: a text that has to scroll there can hang Mono's X11 driver
            path = path ?? "/tmp/te-" + System.Guid.NewGuid().ToString("N").Substring(0, 8) + ".log";
            // The answer must be registered before Ui.Click, since the click opens a modal dialog;
            // the predicate takes only a dialog whose title starts with "Save".
            Ui.AnswerDialog<Form>(dialog =>
            {
                // The file name box is taken to be the first combo box whose text can be edited,
                // that is, one with the DropDown style.
                Ui.All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.AcceptButton.PerformClick();
            }, dialog => dialog.Text.StartsWith("Save"));
            Ui.Click(form, handler);
            return path;
        }

        [Fact]
        public void SavedFileHoldsTheShownLinesAndSaveSelectedOnlyTheSelected()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "alpha", "beta", "gamma");
                // Nothing is selected yet, so the plain save writes every shown line in display
                // order.
                var all = SaveTo(form, "saveToolStripMenuItem_Click");
                Assert.Equal(new[] { "alpha", "beta", "gamma" }, File.ReadAllLines(all));

                // Selecting index 1 ("beta") leaves the other rows unselected, so the
                // selected-only save must write exactly that one line.
                tab._mLogPanel._mlistview.SelectedIndices.Add(1);
                var selected = SaveTo(form, "saveSelectedToolStripMenuItem_Click");
                Assert.Equal(new[] { "beta" }, File.ReadAllLines(selected));
            }
        }

        [Fact]
        public void SessionHoldsEachTabsFormatNowAndAnUnwritablePathIsReported()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "12-14 03:13:30.123  1234  1240 I A: x");
                // Calls the format menu's click handler directly, with the "LogCatThreadTime"
                // entry as sender, so the session is saved after the tab's format was changed.
                Ui.Call(form, "Item_Click", Ui.Get<ToolStripMenuItem>(form, "formatToolStripMenuItem").DropDownItems["LogCatThreadTime"], System.EventArgs.Empty);
                var saved = SaveTo(form, "saveSessionToolStripMenuItem_Click");
                Assert.Contains("LogCatThreadTime", File.ReadAllText(saved));

                bool reported = false;
                // A second answerer waits for the "Error" dialog and records that it appeared; the
                // test name treats /proc/te.xml as a path that cannot be written.
                Ui.AnswerDialog<Form>(dialog => { reported = true; dialog.Close(); }, dialog => dialog.Text == "Error");
                SaveTo(form, "saveSessionToolStripMenuItem_Click", "/proc/te.xml");
                // Polls up to 5000 ms for the flag instead of asserting at once.
                Assert.True(Ui.WaitFor(() => reported, 5000));
            }
        }

        [Fact]
        public void PrintedPagesHoldEveryLineOnce()
        {
            // the PDF printer of the README's setup writes each job to ~/PDF
            var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "PDF");
            Directory.CreateDirectory(folder);
            // Existing PDFs are listed first, so that the job's output is the one file not in this
            // list.
            var before = Directory.GetFiles(folder, "*.pdf");
            using (var form = Ui.ShowMainForm())
            {
                // 130 numbered lines and then one line made of 60 "wide" words and a final
                // "widest", wider than a page.
                Ui.OpenTab(form, Enumerable.Range(1, 130).Select(i => "line " + i).Concat(new[] { string.Join(" ", Enumerable.Repeat("wide", 60)) + " widest" }).ToArray());
                Ui.AnswerDialog<Form>(dialog => dialog.AcceptButton.PerformClick(), dialog => dialog.Text == "Print");
                Ui.Click(form, "printToolStripMenuItem_Click");
                string pdf = null;
                Assert.True(Ui.WaitFor(() => (pdf = Directory.GetFiles(folder, "*.pdf").Except(before).FirstOrDefault()) != null, 30000));
                // The condition is never true, so this only pauses 2000 ms after the PDF appears
                // and before it is read.
                Ui.WaitFor(() => false, 2000);
                var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "-bbox \"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
                var words = pdftotext.StandardOutput.ReadToEnd();
                // With -bbox, pdftotext writes each word as a tagged element; the pattern pairs
                // every "line" word with the number word right after it.
                var printed = Regex.Matches(words, @">line</word>\s*<word[^>]*>(\d+)<").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value));
                // Sorting and comparing with 1..130 means each number was printed once: a lost
                // line or a repeat fails.
                Assert.Equal(Enumerable.Range(1, 130), printed.OrderBy(n => n));
                // a line wider than the page goes on over the next lines
                Assert.Contains(">widest<", words);
                // every page is drawn as the first: the first word of each page has the same box
                var firstWords = Regex.Matches(words, @"<page[^>]*>\s*<word ([^>]*)>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                // The 131 lines are expected to fill exactly three pages.
                Assert.Equal(3, firstWords.Count);
                Assert.All(firstWords, box => Assert.Equal(firstWords[0], box));
            }
        }
    }
}
