/*
 * Edits the plot rules of one tab and shows the points they collect in a chart beside the list.
 * Rules and collected points live in Preferences.Instance.mPlotProperties under the tab, and both
 * are keyed by the rule's name, so one name reaches a rule, its data and its list row. AddSetting
 * stores a rule and has the main form read the tab's lines again; UpdateListView then rebuilds the
 * rows and, when asked, DrawChart redraws. Reads and removals of the point data hold lockChart. A
 * tab whose last rule is removed loses its entry, so later views of it show an empty list and
 * clear the chart.
 */
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The plotter pane: rules whose regular expression takes a value from a line; the values are plotted per line.</summary>
    public class PlotForm : SidePaneForm
    {
        /// <summary>Held while a chart reads or changes the plot data.</summary>
        public static readonly object lockChart = new object();

        private readonly TextBox mName = new TextBox { Width = 120 };
        private readonly TextBox mRegEx = new TextBox { Width = 220 };
        private readonly SplitContainer mSplit = new SplitContainer { Dock = DockStyle.Fill };
        private ChartForm mChart;

        public PlotForm()
        {
            Name = "PlotForm";
            mList = CreateList("Name", "Regular expression", "Points");
            mList.CheckBoxes = true;
            // Only the rule's active mark changes here; mFilling keeps the marks set while rows
            // are rebuilt from counting as user changes.
            mList.ItemChecked += (s, e) => { if (!mFilling) { ((Preferences.PlotSettings)e.Item.Tag).mActive = e.Item.Checked; } };
            var bar = CreateBar();
            bar.Controls.Add(new Label { Text = "Name", AutoSize = true });
            bar.Controls.Add(mName);
            bar.Controls.Add(new Label { Text = "RegEx (first group is the value)", AutoSize = true });
            bar.Controls.Add(mRegEx);
            bar.Controls.Add(CreateButton("Add", (s, e) => AddRule()));
            bar.Controls.Add(CreateButton("Remove", (s, e) => RemoveSelected()));
            mSplit.Panel1.Controls.Add(mList);
            Controls.Add(mSplit);
            Controls.Add(bar);
        }

        /// <summary>Draws the tab's plot data in the chart beside the rules; a click on a point goes to its line.</summary>
        private void DrawChart(ExtendedTabPage tab, Preferences.PlotProperties properties)
        {
            // With no data the chart is only cleared, never created.
            if (properties.mPlotItems.mDataset.Count == 0)
            {
                mChart?.ClearCharts();
                return;
            }
            // The chart form is created once, on the first draw that has data, and embedded in the
            // right split panel as a child control.
            if (mChart == null)
            {
                mChart = new ChartForm(tab, properties) { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Dock = DockStyle.Fill };
                // The handler reads mChart.mTab, which every draw updates, so a click always goes
                // to the tab drawn last; negative line numbers are ignored.
                mChart.HighLight += lineNr => { if (lineNr >= 0 && mChart.mTab != null) { MTailForm.This.GotoLine(mChart.mTab, lineNr); } };
                mSplit.Panel2.Controls.Add(mChart);
                mChart.Show();
            }
            mChart.mTab = tab;
            mChart.UpdateChart(properties, Preferences.Instance.mGlobalSettings.mPlotChartType, Preferences.Instance.mGlobalSettings.mPlotMarkerStyle);
            mChart.Invalidate(true);
        }

        public void SetVisible(bool visible)
        {
            // Collapsing Panel2 hides the chart and gives the rule list the full width.
            mSplit.Panel2Collapsed = !visible;
        }

        /// <summary>Shows the plot rules of the tab with their number of points.</summary>
        public void UpdateListView(ExtendedTabPage tab, bool save, bool redraw = false)
        {
            mTab = tab;
            // ClearAll runs before the lookup, so a tab without plot rules shows an empty list.
            ClearAll();
            if (tab == null || !Preferences.Instance.mPlotProperties.TryGetValue(tab, out var properties))
            {
                mChart?.ClearCharts();
                return;
            }
            mFilling = true;
            lock (lockChart)
            {
                foreach (var s in properties.mPlotSettings)
                {
                    // A rule with no collected data shows 0 points; otherwise the count is the
                    // length of its point list.
                    int points = properties.mPlotItems.mDataset.TryGetValue(s.Key, out var data) ? data.Value.Count : 0;
                    // The row's Name is the rule key that RemoveSelected removes by.
                    mList.Items.Add(new ListViewItem(new[] { s.Value.mName, s.Value.mRegEx, points.ToString() }) { Tag = s.Value, Checked = s.Value.mActive, Name = s.Key });
                }
            }
            mFilling = false;
            if (redraw)
            {
                DrawChart(tab, properties);
            }
        }

        private void AddRule()
        {
            if (mTab == null || string.IsNullOrEmpty(mName.Text) || string.IsNullOrEmpty(mRegEx.Text))
            {
                return;
            }
            AddSetting(mTab, new Preferences.PlotSettings { mName = mName.Text, mRegEx = mRegEx.Text });
            // redraw is true, so DrawChart runs once the rows are rebuilt.
            UpdateListView(mTab, false, true);
        }

        /// <summary>Adds (or replaces) a plot rule of the tab and plots the tab's lines again.</summary>
        public static void AddSetting(ExtendedTabPage tab, Preferences.PlotSettings setting)
        {
            if (!Preferences.Instance.mPlotProperties.TryGetValue(tab, out var properties))
            {
                properties = new Preferences.PlotProperties();
                Preferences.Instance.mPlotProperties[tab] = properties;
            }
            // Keyed by name, so a rule with an existing name replaces the old one.
            properties.mPlotSettings[setting.mName] = setting;
            MTailForm.This.ReloadListview(tab);
        }

        private void RemoveSelected()
        {
            if (mTab == null || !Preferences.Instance.mPlotProperties.TryGetValue(mTab, out var properties))
            {
                return;
            }
            lock (lockChart)
            {
                foreach (ListViewItem item in mList.SelectedItems)
                {
                    properties.mPlotSettings.Remove(item.Name);
                    // The rule's data is removed with it, so the chart keeps no series for a
                    // removed rule.
                    properties.mPlotItems.mDataset.Remove(item.Name);
                }
            }
            if (!properties.mPlotSettings.Any())
            {
                // An emptied entry is dropped, so the tab takes the "no rules" path of
                // UpdateListView.
                Preferences.Instance.mPlotProperties.Remove(mTab);
            }
            UpdateListView(mTab, false, true);
        }
    }
}
