using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The detail pane: the columns of the selected line, one per row, header and value.</summary>
    public class DetailForm : SidePaneForm
    {

        public DetailForm()
        {
            Name = "DetailForm";
            mList = CreateList("Column", "Value");
            mList.Columns[1].Width = 600;
            Controls.Add(mList);
        }

        public void Clear()
        {
            mList.Items.Clear();
        }

        public void Update(ExtendedListView listView)
        {
            Clear();
            if (listView == null || listView.SelectedIndices.Count == 0 || listView.SelectedIndices[0] >= listView._mItemsCache.Count)
            {
                return;
            }
            var item = listView._mItemsCache[listView.SelectedIndices[0]];
            for (int i = 0; i < listView.Columns.Count && i < item.SubItems.Count; i++)
            {
                string header = listView.Columns[i].Text;
                if (string.IsNullOrEmpty(header) && string.IsNullOrEmpty(item.SubItems[i].Text))
                {
                    continue;
                }
                mList.Items.Add(new ListViewItem(new[] { header, item.SubItems[i].Text }));
            }
        }
    }
}
