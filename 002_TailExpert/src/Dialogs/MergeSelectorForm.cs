using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>Picks the open tabs to merge, with "add time stamp", "add identifier" and the identifier text.</summary>
    public class MergeSelectorForm : Form
    {
        private readonly CheckedListBox mTabs = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly CheckBox mTimeStamp = new CheckBox { Text = "Add time stamp", AutoSize = true };
        private readonly CheckBox mIdentifier = new CheckBox { Text = "Add identifier", AutoSize = true };
        private readonly TextBox mIdentifierText = new TextBox { Width = 120 };

        public MergeSelectorForm(TabControlDnD left, TabControlDnD right)
        {
            Text = "Merge tabs";
            ClientSize = new Size(420, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            foreach (ExtendedTabPage tab in left.TabPages.Cast<TabPage>().Concat(right.TabPages.Cast<TabPage>()))
            {
                mTabs.Items.Add(new TabEntry(tab));
            }
            var options = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            options.Controls.Add(mTimeStamp);
            options.Controls.Add(mIdentifier);
            options.Controls.Add(mIdentifierText);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            options.Controls.Add(ok);
            options.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(mTabs);
            Controls.Add(options);
        }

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

        public IEnumerable<ExtendedTabPage> SelectedTabs => mTabs.CheckedItems.Cast<TabEntry>().Select(x => x.Tab).ToList();

        /// <summary>Checks the tab in the list, as a click on it does.</summary>
        public void Select(ExtendedTabPage tab, bool selected)
        {
            for (int i = 0; i < mTabs.Items.Count; i++)
            {
                if (((TabEntry)mTabs.Items[i]).Tab == tab)
                {
                    mTabs.SetItemChecked(i, selected);
                }
            }
        }

        public bool AddTimeStamp
        {
            get { return mTimeStamp.Checked; }
            set { mTimeStamp.Checked = value; }
        }

        public bool AddIdentifier
        {
            get { return mIdentifier.Checked; }
            set { mIdentifier.Checked = value; }
        }

        public string Identifier
        {
            get { return mIdentifierText.Text; }
            set { mIdentifierText.Text = value; }
        }
    }
}
