/*
 * Lists every tab of both panes in a checkable list, left pane first, beside the time stamp and
 * identifier options, and after OK hands back the checked tabs and those options for the caller to
 * merge.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Picks the open tabs to merge, with "add time stamp", "add identifier" and the identifier text.</summary>
    public class MergeSelectorForm : DialogForm
    {
        private readonly CheckedListBox mTabs = new CheckedListBox { Size = new Size(320, 200), CheckOnClick = true };
        private readonly CheckBox mTimeStamp = new CheckBox { Text = "Add time stamp", AutoSize = true };
        private readonly CheckBox mIdentifier = new CheckBox { Text = "Add identifier", AutoSize = true };
        private readonly TextBox mIdentifierText = new TextBox { Width = 120 };

        public MergeSelectorForm(TabControlDnD left, TabControlDnD right) : base("Merge tabs")
        {
            // The foreach casts each page to ExtendedTabPage, so a page of any other type throws
            // InvalidCastException here.
            foreach (ExtendedTabPage tab in left.TabPages.Cast<TabPage>().Concat(right.TabPages.Cast<TabPage>()))
            {
                mTabs.Items.Add(new TabEntry(tab));
            }
            Row("Tabs", mTabs);
            Row(string.Empty, mTimeStamp);
            Row(string.Empty, mIdentifier);
            Row("Identifier", mIdentifierText);
            AddButtons();
        }

        /// <summary>
        /// Wraps a tab so the list shows its Text while keeping the page itself for SelectedTabs.
        /// </summary>
        private class TabEntry
        {
            public readonly ExtendedTabPage Tab;

            public TabEntry(ExtendedTabPage tab)
            {
                Tab = tab;
            }

            public override string ToString()
            {
                return Tab.Text;
            }
        }

        /// <summary>
        /// Checked items come back in list order, not the order they were ticked, copied into a
        /// list so later changes to the checks leave it as it is; with none checked the list is
        /// empty.
        /// </summary>
        public IEnumerable<ExtendedTabPage> SelectedTabs => mTabs.CheckedItems.Cast<TabEntry>().Select(x => x.Tab).ToList();

        public bool AddTimeStamp => mTimeStamp.Checked;

        public bool AddIdentifier => mIdentifier.Checked;

        public string Identifier => mIdentifierText.Text;
    }
}
