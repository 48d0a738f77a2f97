using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The find pane: searches the shown lines of a tab and lists the hits; a click goes to the line.</summary>
    public class FindForm : SidePaneForm
    {
        public bool mClearSearchResults;
        private readonly TextBox mText = new TextBox { Width = 220 };
        private readonly CheckBox mMatchCase = new CheckBox { Text = "Match case", AutoSize = true };
        private readonly CheckBox mRegEx = new CheckBox { Text = "RegEx", AutoSize = true };
        private readonly ListView mResults;

        public FindForm()
        {
            Name = "FindForm";
            mResults = CreateList("Line", "Text");
            mResults.Columns[1].Width = 600;
            mResults.ItemActivate += Results_ItemActivate;
            mResults.Click += Results_ItemActivate;
            var bar = CreateBar();
            bar.Controls.Add(mText);
            bar.Controls.Add(mMatchCase);
            bar.Controls.Add(mRegEx);
            bar.Controls.Add(CreateButton("Find", (s, e) => Find(mText.Text)));
            bar.Controls.Add(CreateButton("Clear", (s, e) => ClearFind()));
            AcceptButton = null;
            Controls.Add(mResults);
            Controls.Add(bar);
        }

        /// <summary>The tab that is searched.</summary>
        public ExtendedTabPage Tp
        {
            get { return mTab; }
            set { mTab = value; }
        }

        public void ClearFind()
        {
            mResults.Items.Clear();
            mClearSearchResults = false;
        }

        /// <summary>Lists every cached line of the tab that holds the text.</summary>
        public int Find(string text)
        {
            if (mClearSearchResults)
            {
                ClearFind();
            }
            mResults.Items.Clear();
            if (mTab == null || string.IsNullOrEmpty(text))
            {
                return 0;
            }
            var comparison = mMatchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Regex regex = null;
            if (mRegEx.Checked)
            {
                try
                {
                    regex = new Regex(text, mMatchCase.Checked ? RegexOptions.None : RegexOptions.IgnoreCase);
                }
                catch (ArgumentException)
                {
                    return 0;
                }
            }
            foreach (var item in mTab._mLogPanel._mlistview._mItemsCache)
            {
                string line = MTailForm.This.Item2Text(item);
                if (regex != null ? regex.IsMatch(line) : line.IndexOf(text, comparison) >= 0)
                {
                    var props = (MTailForm.ItemProperties)item.Tag;
                    mResults.Items.Add(new ListViewItem(new[] { props.mLineNr.ToString(), line }) { Tag = props.mLineNr });
                }
            }
            return mResults.Items.Count;
        }

        private void Results_ItemActivate(object sender, EventArgs e)
        {
            if (mTab == null || mResults.SelectedItems.Count == 0)
            {
                return;
            }
            MTailForm.This.GotoLine(mTab, (int)mResults.SelectedItems[0].Tag);
        }
    }
}
