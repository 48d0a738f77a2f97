using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Saving and printing the shown lines of the active tab, and saving the session.</summary>
    public partial class MTailForm
    {
        /// <summary>The shown lines of a tab (only the selected ones when asked), their columns tab separated.</summary>
        public List<string> ShownLines(ExtendedTabPage tab, bool selectedOnly)
        {
            var lv = tab._mLogPanel._mlistview;
            var items = selectedOnly ? lv.SelectedIndices.Cast<int>().OrderBy(i => i).Select(i => lv._mItemsCache[i]) : lv._mItemsCache;
            return items.Select(i => string.Join("\t", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(3).Select(s => s.Text))).ToList();
        }

        /// <summary>Asks for a file and writes the tab's shown (or selected) lines to it; returns the file, or null.</summary>
        private string SaveLines(ExtendedTabPage tab, bool selectedOnly)
        {
            using (var dialog = new SaveFileDialog { Title = selectedOnly ? "Save selected lines" : "Save lines", Filter = "Log files (*.log)|*.log|Text files (*.txt)|*.txt|All files (*.*)|*.*", FileName = Path.GetFileName(tab._mLogPanel._mFilename) })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                try
                {
                    File.WriteAllLines(dialog.FileName, ShownLines(tab, selectedOnly));
                    return dialog.FileName;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.MTailForm_saveSelectedToolStripMenuItem_Click_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< saveToolStripMenuItem_Click()");
            if (MActivatedTab != null)
            {
                SaveLines(MActivatedTab, false);
            }
            log.Info("<<EXIT >> saveToolStripMenuItem_Click()");
        }

        private void saveSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            log.Info(">>ENTER<< saveSelectedToolStripMenuItem_Click()");
            if (MActivatedTab != null)
            {
                SaveLines(MActivatedTab, true);
            }
            log.Info("<<EXIT >> saveSelectedToolStripMenuItem_Click()");
        }

        /// <summary>Saves the shown lines and opens the saved file in place of the tab.</summary>
        private void saveAsAndReloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = MActivatedTab;
            string file = tab != null ? SaveLines(tab, false) : null;
            if (file == null)
            {
                return;
            }
            var side = tab.Parent == fileTabsR ? Preferences.Side.Right : Preferences.Side.Left;
            CloseTab(tab);
            FileLogTab(new[] { file }, false, false, null, side, false);
        }

        /// <summary>Writes the open tabs' sources and settings to an XML file.</summary>
        private void saveSessionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { Title = "Save session", Filter = "Session files (*.xml)|*.xml|All files (*.*)|*.*", DefaultExt = "xml" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Each tab's entry records the format the tab shows now.
                foreach (var tab in fileTabsL.TabPages.Cast<ExtendedTabPage>().Concat(fileTabsR.TabPages.Cast<ExtendedTabPage>()))
                {
                    if (Session.Instance.MSessionData.TryGetValue(tab.Name, out var details))
                    {
                        details.mLogFormat = tab._mLogPanel._mTabProperties.mLogFormat.mName;
                    }
                }
                try
                {
                    Session.Instance.Save(dialog.FileName);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.MTailForm_saveSelectedToolStripMenuItem_Click_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>The tab's shown (or selected) lines laid out page by page in the tab's font.</summary>
        public LogPrintDocument CreatePrintDocument(ExtendedTabPage tab, bool selectedOnly)
        {
            return new LogPrintDocument(tab.Text, ShownLines(tab, selectedOnly), tab._mLogPanel._mTabProperties.mFont.ToFont());
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Print(false);
        }

        private void printSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Print(true);
        }

        private void Print(bool selectedOnly)
        {
            if (MActivatedTab == null)
            {
                return;
            }
            try
            {
                using (var document = CreatePrintDocument(MActivatedTab, selectedOnly))
                using (var dialog = new PrintDialog { Document = document })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        document.Print();
                    }
                }
            }
            catch (InvalidPrinterException ex)
            {
                MessageBox.Show(ex.Message, "Print", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MActivatedTab == null)
            {
                return;
            }
            try
            {
                using (var document = CreatePrintDocument(MActivatedTab, MActivatedTab._mLogPanel._mlistview.SelectedIndices.Count > 1))
                using (var dialog = new PrintPreviewDialog { Document = document, Width = 800, Height = 900 })
                {
                    dialog.ShowDialog(this);
                }
            }
            catch (InvalidPrinterException ex)
            {
                MessageBox.Show(ex.Message, "Print preview", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>Prints lines of text page by page, as many on a page as fit in its margins.</summary>
    public class LogPrintDocument : PrintDocument
    {
        private readonly List<string> mLines;
        private readonly Font mFont;
        // GenericTypographic's flags, in a format of its own: under Mono every StringFormat.GenericTypographic
        // is one shared format that other drawing changes (it can be left with NoWrap).
        private static readonly StringFormat mFormat = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.LineLimit | StringFormatFlags.NoClip);
        private int mNext;

        public LogPrintDocument(string title, List<string> lines, Font font)
        {
            DocumentName = title;
            mLines = lines;
            mFont = font;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            mNext = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // A printer graphics with no visible area is Mono's over a CUPS page, which draws a page
            // unit (1/100 in) as a point (1/72 in): scaled, the page really holds the margin bounds.
            // Mono hands every page the same graphics, so the scale is undone after the page.
            var state = e.Graphics.Save();
            if (e.Graphics.VisibleClipBounds.IsEmpty)
            {
                e.Graphics.ScaleTransform(0.72f, 0.72f);
            }
            float lineHeight = mFont.GetHeight(e.Graphics);
            float y = e.MarginBounds.Top;
            int first = mNext;
            while (mNext < mLines.Count)
            {
                string text = mLines[mNext].Replace('\t', ' ');
                // A line wider than the page is drawn over as many lines as it needs.
                e.Graphics.MeasureString(text, mFont, new SizeF(e.MarginBounds.Width, e.MarginBounds.Height), mFormat, out _, out int lines);
                float height = lineHeight * Math.Max(1, lines);
                if (mNext > first && y + height > e.MarginBounds.Bottom)
                {
                    break;
                }
                e.Graphics.DrawString(text, mFont, Brushes.Black, new RectangleF(e.MarginBounds.Left, y, e.MarginBounds.Width, height), mFormat);
                y += height;
                mNext++;
            }
            e.Graphics.Restore(state);
            e.HasMorePages = mNext < mLines.Count;
        }
    }
}
