using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The statistics pane: keywords counted in the active tab's lines.</summary>
    public class StatisticsForm : SidePaneForm
    {
        private readonly ListView mList;
        private readonly TextBox mKeyword = new TextBox { Width = 200 };
        private readonly CheckBox mLifeUpdate = new CheckBox { Text = "Live update", AutoSize = true, Checked = true };
        private bool mFilling;

        public StatisticsForm()
        {
            Name = "StatisticsForm";
            mList = CreateList("Keyword", "Count");
            mList.CheckBoxes = true;
            mList.ItemChecked += (s, e) => { if (!mFilling) { ((Preferences.Statistics)e.Item.Tag).mEnabled = e.Item.Checked; } };
            var bar = CreateBar();
            bar.Controls.Add(new Label { Text = "Keyword", AutoSize = true });
            bar.Controls.Add(mKeyword);
            bar.Controls.Add(CreateButton("Add", (s, e) => AddKeyword()));
            bar.Controls.Add(CreateButton("Remove", (s, e) => RemoveSelected()));
            bar.Controls.Add(mLifeUpdate);
            Controls.Add(mList);
            Controls.Add(bar);
        }

        /// <summary>Whether the counts follow each new batch.</summary>
        public bool LifeUpdate => mLifeUpdate.Checked;

        public void ClearAll()
        {
            mFilling = true;
            mList.Items.Clear();
            mFilling = false;
        }

        public void SetVisible(bool visible)
        {
            mList.Visible = visible;
        }

        /// <summary>Keeps the enabled marks of the list in the tab's statistics.</summary>
        public void Save(ExtendedTabPage tab)
        {
            if (tab == null || !Preferences.Instance.mStatisticsProperties.ContainsKey(tab))
            {
                return;
            }
            foreach (ListViewItem item in mList.Items)
            {
                ((Preferences.Statistics)item.Tag).mEnabled = item.Checked;
            }
        }

        public void UpdateListView(ExtendedTabPage tab, bool save)
        {
            if (save && mTab != null && mTab != tab)
            {
                Save(mTab);
            }
            UpdateForm(tab);
        }

        /// <summary>Shows the keywords of the tab and their counts.</summary>
        public void UpdateForm(ExtendedTabPage tab)
        {
            mTab = tab;
            ClearAll();
            if (tab == null || !Preferences.Instance.mStatisticsProperties.TryGetValue(tab, out var properties))
            {
                return;
            }
            mFilling = true;
            foreach (var s in properties.mStatistics)
            {
                mList.Items.Add(new ListViewItem(new[] { s.Key, s.Value.mDot.Count.ToString() }) { Tag = s.Value, Checked = s.Value.mEnabled });
            }
            mFilling = false;
        }

        private void AddKeyword()
        {
            if (mTab == null || string.IsNullOrEmpty(mKeyword.Text))
            {
                return;
            }
            if (!Preferences.Instance.mStatisticsProperties.TryGetValue(mTab, out var properties))
            {
                properties = new Preferences.StatisticsProperties();
                Preferences.Instance.mStatisticsProperties[mTab] = properties;
            }
            properties.mStatistics[mKeyword.Text] = new Preferences.Statistics { mFind = mKeyword.Text };
            MTailForm.This.ReloadListview(mTab);
            UpdateForm(mTab);
        }

        private void RemoveSelected()
        {
            if (mTab == null || !Preferences.Instance.mStatisticsProperties.TryGetValue(mTab, out var properties))
            {
                return;
            }
            foreach (ListViewItem item in mList.SelectedItems)
            {
                properties.mStatistics.Remove(item.Text);
            }
            if (!properties.mStatistics.Any())
            {
                Preferences.Instance.mStatisticsProperties.Remove(mTab);
            }
            UpdateForm(mTab);
        }
    }
}
