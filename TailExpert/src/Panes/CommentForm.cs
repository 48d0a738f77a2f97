using System;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The notes pane: the comments (callouts) of the active tab; a click goes to the line.</summary>
    public class CommentForm : SidePaneForm
    {

        public CommentForm()
        {
            Name = "CommentForm";
            mList = CreateList("Line", "Comment");
            mList.Columns[1].Width = 600;
            mList.Click += List_Click;
            var bar = CreateBar();
            bar.Controls.Add(CreateButton("Remove", (s, e) => RemoveSelected()));
            Controls.Add(mList);
            Controls.Add(bar);
        }

        public void UpdateListview(ExtendedTabPage tab)
        {
            mTab = tab;
            mList.Items.Clear();
            if (tab == null)
            {
                return;
            }
            foreach (var c in tab._mLogPanel._mTabProperties.mCallouts)
            {
                mList.Items.Add(new ListViewItem(new[] { c.Key.ToString(), c.Value.mText }) { Tag = c.Key });
            }
        }


        private void List_Click(object sender, EventArgs e)
        {
            if (mTab != null && mList.SelectedItems.Count > 0)
            {
                MTailForm.This.GotoLine(mTab, (int)mList.SelectedItems[0].Tag);
            }
        }

        private void RemoveSelected()
        {
            if (mTab == null)
            {
                return;
            }
            foreach (ListViewItem item in mList.SelectedItems)
            {
                MTailForm.This.RemoveComment(mTab, (int)item.Tag);
            }
            UpdateListview(mTab);
        }
    }
}
