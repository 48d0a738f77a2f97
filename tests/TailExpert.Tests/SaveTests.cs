using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class SaveTests
    {
        private static string SaveTo(MTailForm form, string handler)
        {
            var path = Path.Combine(Path.GetTempPath(), "tailexpert-saved-" + System.Guid.NewGuid().ToString("N") + ".log");
            Ui.AnswerDialog<Form>(dialog =>
            {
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
                var all = SaveTo(form, "saveToolStripMenuItem_Click");
                Assert.Equal(new[] { "alpha", "beta", "gamma" }, File.ReadAllLines(all));

                tab._mLogPanel._mlistview.SelectedIndices.Add(1);
                var selected = SaveTo(form, "saveSelectedToolStripMenuItem_Click");
                Assert.Equal(new[] { "beta" }, File.ReadAllLines(selected));
            }
        }

        [Fact]
        public void PrintDocumentLaysTheLinesOutPageByPage()
        {
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, Enumerable.Range(1, 150).Select(i => "line " + i).ToArray());
                using (var document = form.CreatePrintDocument(tab, false))
                using (var page = new System.Drawing.Bitmap(850, 1100))
                using (var graphics = System.Drawing.Graphics.FromImage(page))
                {
                    // No printer exists here: the pages are laid out as a printer would ask for them.
                    Ui.Call(document, "OnBeginPrint", new PrintEventArgs());
                    PrintPageEventArgs args;
                    do
                    {
                        args = new PrintPageEventArgs(graphics, new System.Drawing.Rectangle(100, 100, 650, 900), new System.Drawing.Rectangle(0, 0, 850, 1100), null);
                        Ui.Call(document, "OnPrintPage", args);
                    }
                    while (args.HasMorePages);
                    Assert.Equal("line 1", document.Pages[0][0]);
                    Assert.True(document.Pages.Count > 1);
                    Assert.Equal(150, document.Pages.Sum(p => p.Count));
                    Assert.Equal("line 150", document.Pages.Last().Last());
                }
            }
        }
    }
}
