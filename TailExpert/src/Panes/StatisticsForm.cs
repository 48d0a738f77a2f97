/*
 * Keeps a list of keywords per tab, shows how often each was found and charts the enabled ones
 * beside the list. Keywords and their hits live in Preferences.Instance.mStatisticsProperties
 * under the tab, keyed by the keyword text, and the count shown is the number of entries in a
 * keyword's mDot list. Adding a keyword has the main form read the tab's lines again, after which
 * UpdateForm rebuilds the rows and redraws the chart. Switching tabs through UpdateListView first
 * writes the list's enabled marks back to the tab that was shown. A tab whose last keyword is
 * removed loses its entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The statistics pane: keywords counted in the active tab's lines.</summary>
    public class StatisticsForm : SidePaneForm
    {
        private readonly TextBox mKeyword = new TextBox { Width = 200 };
        private readonly CheckBox mLifeUpdate = new CheckBox { Text = "Live update", AutoSize = true, Checked = true };
        private readonly ComboBox mChartType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly SplitContainer mSplit = new SplitContainer { Dock = DockStyle.Fill };
        private StatForm mChart;

        public StatisticsForm()
        {
            Name = "StatisticsForm";
            mList = CreateList("Keyword", "Count");
            mList.CheckBoxes = true;
            // A change of mark is stored at once, and UpdateForm redraws the chart with the new
            // set of enabled keywords.
            mList.ItemChecked += (s, e) => { if (!mFilling) { ((Preferences.Statistics)e.Item.Tag).mEnabled = e.Item.Checked; UpdateForm(mTab); } };
            var bar = CreateBar();
            bar.Controls.Add(new Label { Text = "Keyword", AutoSize = true });
            bar.Controls.Add(mKeyword);
            bar.Controls.Add(CreateButton("Add", (s, e) => AddKeyword()));
            bar.Controls.Add(CreateButton("Remove", (s, e) => RemoveSelected()));
            bar.Controls.Add(mLifeUpdate);
            mChartType.Items.AddRange(new object[] { SeriesChartType.Pie, SeriesChartType.Column, SeriesChartType.Bar });
            // Set before the handler below is attached, so showing the stored type neither stores
            // it again nor redraws.
            mChartType.SelectedItem = Preferences.Instance.mGlobalSettings.mStatChartType;
            mChartType.SelectedIndexChanged += (s, e) =>
            {
                // The choice is kept in the global settings, so it holds for every tab.
                Preferences.Instance.mGlobalSettings.mStatChartType = (SeriesChartType)mChartType.SelectedItem;
                MSChartExtension.Redraw(Preferences.Instance.mGlobalSettings.mStatChartType);
            };
            bar.Controls.Add(mChartType);
            mSplit.Panel1.Controls.Add(mList);
            Controls.Add(mSplit);
            Controls.Add(bar);
        }

        private void DrawChart(ExtendedTabPage tab, Preferences.StatisticsProperties properties)
        {
            if (mChart == null)
            {
                // Created once, on the first draw, and embedded in the right split panel; later
                // draws only update it.
                mChart = new StatForm(tab, properties.mStatistics) { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Dock = DockStyle.Fill, enabledKeywords = new List<string>() };
                mSplit.Panel2.Controls.Add(mChart);
                mChart.Show();
            }
            mChart.mTab = tab;
            // Only keywords whose mark is on reach the chart; with ERROR enabled and WARN
            // disabled, the list holds just ERROR.
            mChart.enabledKeywords = properties.mStatistics.Where(s => s.Value.mEnabled).Select(s => s.Key).ToList();
            mChart.UpdateChart(properties.mStatistics, Preferences.Instance.mGlobalSettings.mStatChartType);
            mChart.Invalidate(true);
        }

        /// <summary>Whether the counts follow each new batch.</summary>
        public bool LifeUpdate => mLifeUpdate.Checked;

        public void SetVisible(bool visible)
        {
            mSplit.Panel2Collapsed = !visible;
        }

        /// <summary>Keeps the enabled marks of the list in the tab's statistics.</summary>
        public void Save(ExtendedTabPage tab)
        {
            // A tab with no keywords has nothing to save.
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
            // Marks are saved only when the pane moves to a tab other than the one shown.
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
                // The first cell is the keyword, which RemoveSelected uses as the key; the second
                // is its hit count.
                mList.Items.Add(new ListViewItem(new[] { s.Key, s.Value.mDot.Count.ToString() }) { Tag = s.Value, Checked = s.Value.mEnabled });
            }
            mFilling = false;
            // With no keywords the chart is not drawn.
            if (properties.mStatistics.Count > 0)
            {
                DrawChart(tab, properties);
            }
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
            // Adding a keyword that already exists replaces its entry with a new one, so its hits
            // start from zero and it is enabled again.
            properties.mStatistics[mKeyword.Text] = new Preferences.Statistics { mFind = mKeyword.Text };
            // The tab's lines are read again so that the new keyword gets counted.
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
                // item.Text is the first cell, which is the keyword key.
                properties.mStatistics.Remove(item.Text);
            }
            if (!properties.mStatistics.Any())
            {
                // An emptied entry is dropped, so the tab counts as having no statistics.
                Preferences.Instance.mStatisticsProperties.Remove(mTab);
            }
            UpdateForm(mTab);
        }
    }
}
