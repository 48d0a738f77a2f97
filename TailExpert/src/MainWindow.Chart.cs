/*
 * Draws a ZedGraph pie or bar chart of how many lines fall into each active log level of a tab,
 * inside a borderless form hosted in a SplitContainer. UpdateForm records the tab, the clear flag
 * and the tab's level-icon setting, and starts the one-second timer when a redraw is due. Each
 * tick waits until the tab has finished loading, then stops the timer and calls UpdateChart.
 * UpdateChart sets the split panel's visibility from the per-tab preference, resets and styles the
 * graph pane, titles it with the level column's header and hands the level counts to AddChart.
 * Mouse enter and leave enlarge and restore the surrounding splitters when level-graph zoom is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static TailExpert.Preferences;
using System.Windows.Forms.DataVisualization.Charting;
using ZedGraph;

namespace TailExpert
{
    /// <summary>
    /// Description of MainWindow.Chart.
    /// </summary>
    public partial class ZGraphForm : Form
    {
        /// <summary>
        /// The clear flag and visibility are saved by UpdateForm and passed on to UpdateChart by
        /// the timer tick.
        /// </summary>
        private bool mClear;
        private bool mVisible;

        /// <summary> The GraphPane object </summary>
        private GraphPane mPane;

        private List<int> mSelectedRows;

        public ExtendedTabPage mTab { get; set; }

        /// <summary>
        /// Selects the pie branch in AddChart; any other value draws one bar series instead.
        /// </summary>
        private SeriesChartType pieChart = SeriesChartType.Pie;

        public ZGraphForm()
        {
            InitializeComponent();
            // With mTab still null, the first tick stops the timer and calls UpdateChart with no
            // tab, which collapses the chart's split panel.
            timer1.Enabled = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AddChart(Dictionary<eLogLevel, Int64> statistics)
        {
            // Without a level-activity map no level can be selected, so no curve is added and the
            // pane stays empty.
            if (mTab._mLogPanel._mTabProperties.mLogFormat.mLevelActive == null)
            {
                return;
            }
            List<KeyValuePair<double, KeyValuePair<string, Color>>> data = new List<KeyValuePair<double, KeyValuePair<string, Color>>>();
            // Each active level becomes a (count, (indicator, colour)) entry; inactive levels are
            // left out of both the slices and the axis labels.
            for (int i = 0; i < statistics.Count; i++)
            {
                eLogLevel lvl = statistics.ElementAt(i).Key;
                if (mTab._mLogPanel._mTabProperties.mLogFormat.mLevelActive[lvl])
                {
                    KeyValuePair<string, Color> kv = new KeyValuePair<string, Color>(mTab._mLogPanel._mTabProperties.mLogFormat.mLevelIndicator[lvl], mTab._mLogPanel._mTabProperties.mLogFormat.mLogLevelsColor[lvl]);
                    data.Add(new KeyValuePair<double, KeyValuePair<string, Color>>(statistics.ElementAt(i).Value, kv));
                }
            }

            if (pieChart == SeriesChartType.Pie)
            {
                // Sorting ascending and then reversing puts the largest count first: counts 5, 20
                // and 1 become 20, 5 and 1, and each label and colour moves with its count.
                data.Sort((x, y) => x.Key.CompareTo(y.Key));
                data.Reverse();
                PieItem[] pieSlices = mPane.AddPieSlices(data.Select(x => x.Key).ToArray(), data.Select(x => x.Value.Key).ToArray());


                int z = 0;
                Color[] c = data.Select(x => x.Value.Value).ToArray();
                // i and z advance together, so slice i takes the colour of entry i; the modulo and
                // the break only guard against running past either array.
                for (int i = 0; i < pieSlices.Length; i++)
                {
                    pieSlices[z].Color = c[i % c.Length];
                    pieSlices[z].Fill.Color = c[i];
                    pieSlices[z].LabelDetail.FontSpec = new FontSpec(Preferences.Instance.mGlobalSettings.mFont.mFamily, 12, Color.Black, true, false, false);
                    pieSlices[z].LabelDetail.IsClippedToChartRect = false;
                    // Each slice label shows the level indicator and its share of the total, in
                    // the global font at 12 points.
                    pieSlices[z].LabelType = PieLabelType.Name_Percent;
                    pieSlices[z++].Label.FontSpec = new FontSpec(Preferences.Instance.mGlobalSettings.mFont.mFamily, 12, Color.Black, true, false, false);
                    if (z >= pieSlices.Length)
                    {
                        break;
                    }
                }
                this.mPane.Chart.Fill = new Fill(Color.White, Color.White, Color.White, Convert.ToSingle(45));
                // The X text labels come from the level indicators, in the same sorted order as
                // the slices.
                this.mPane.XAxis.Scale.TextLabels = data.Select(x => x.Value.Key).ToArray();
                this.mPane.XAxis.Type = ZedGraph.AxisType.Text;

            }
            else
            {
                // Draws one blue bar per active level in dictionary order, with the indicators as
                // text labels on the X axis.
                ZedGraph.BarItem curve = mPane.AddBar("", null, data.Select(x => x.Key).ToArray(), Color.Blue);
                curve.Bar.Fill = new Fill(Color.Blue, Color.Blue, Color.Blue, Convert.ToSingle(45));
                this.mPane.Legend.IsVisible = true;
                mPane.BarSettings.Base = BarBase.X;
                this.mPane.BarSettings.Type = BarType.SortedOverlay;
                this.mPane.Chart.Fill = new Fill(Color.White, Color.White, Color.White, Convert.ToSingle(45));
                this.mPane.XAxis.Scale.TextLabels = data.Select(x => x.Value.Key).ToArray();
                this.mPane.XAxis.Type = ZedGraph.AxisType.Text;
            }
        }

        public void UpdateForm(ExtendedTabPage tab, bool clear)
        {
            mTab = tab;
            mClear = clear;
            // Visibility follows the tab's level-icon setting, and a null tab gives false.
            mVisible = tab == null ? false : mTab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel;
            // A redraw is scheduled when clearing, or when the tab is not a custom tail, is not
            // plain text, shows level icons and has no tail still loading; otherwise the timer
            // keeps its current state.
            if (clear || (mTab._mLogPanel._mTailType != TailType.CUSTOM_TAIL && !mTab._mLogPanel._mPlainText && mTab._mLogPanel._mTabProperties.mLogFormat.mIconifyLevel && mTab._mLogPanel._mTail.Count(x => x.Loading) == 0))
            {
                timer1.Enabled = true;
                timer1.Start();
            }
        }

        private string LimitChars(string s)
        {
            // Strings over 40 characters are cut to 37 plus an ellipsis, so a 50-character string
            // returns exactly 40 characters.
            if (s.Length <= 40)
            {
                return s;
            }
            return s.Substring(0, 37) + "...";
        }

        public void UpdateChart(ExtendedTabPage tab, bool clear, bool visible)
        {
            // The form must sit two levels inside a SplitContainer, and hiding it means collapsing
            // that container's second panel. A tab with no saved preference gets its chart shown.
            if (visible == false || tab == null)
            {
                ((SplitContainer)this.Parent.Parent).Panel2Collapsed = true;
                return;
            }

            ((SplitContainer)this.Parent.Parent).Panel2Collapsed = !(Preferences.Instance.mGlobalSettings.mStatChartVisible.ContainsKey(tab.Name) ? Preferences.Instance.mGlobalSettings.mStatChartVisible[tab.Name] : true);

            // initialise the chart
            if (clear)
            {
                // Clearing drops both the curves and the graph objects and repaints the empty pane
                // before the visibility check, so a hidden form still loses its old chart.
                if (zedGraphControl != null)
                {
                    mPane = this.zedGraphControl.GraphPane;
                    this.mPane.CurveList.Clear();
                    mPane.GraphObjList.Clear();
                    this.zedGraphControl.Refresh();
                }
            }
            // A hidden form stops here, after the panel state and any clear have been applied, and
            // is neither restyled nor refilled.
            if (this.Visible == false)
                return;

            this.zedGraphControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.zedGraphControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zedGraphControl.IsAntiAlias = true;
            this.zedGraphControl.IsAutoScrollRange = true;
            this.zedGraphControl.Location = new System.Drawing.Point(0, 0);
            this.zedGraphControl.Name = "zedGraphControl";
            this.zedGraphControl.ScrollGrace = 0;
            this.zedGraphControl.ScrollMaxX = 0;
            this.zedGraphControl.ScrollMaxY = 0;
            this.zedGraphControl.ScrollMaxY2 = 0;
            this.zedGraphControl.ScrollMinX = 0;
            this.zedGraphControl.ScrollMinY = 0;
            this.zedGraphControl.ScrollMinY2 = 0;
            this.zedGraphControl.Size = new System.Drawing.Size(891, 429);


            this.zedGraphControl.TabIndex = 11;

            // get a reference to the GraphPane
            mPane = zedGraphControl.GraphPane;


            // The header comes from the list view column at mLevelColumn plus
            // mFirstDynamicColumnIndex. With values 2 and 1 it reads column 3, and when that index
            // is past the last column the title ends with an empty name.
            string column = tab._mLogPanel._mTabProperties.mLogFormat.mLevelColumn + tab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex < tab._mLogPanel._mlistview.Columns.Count ? tab._mLogPanel._mlistview.Columns[tab._mLogPanel._mTabProperties.mLogFormat.mLevelColumn + tab._mLogPanel._mTabProperties.mLogFormat.mFirstDynamicColumnIndex].Text : "";
            string tt = "Distribution of " + column;
            this.mPane.Title.Text = tt;
            this.mPane.XAxis.Title.Text = "";
            this.mPane.YAxis.Title.Text = "Count";

            //Enabling Mouse Wheel Zoom Panel            
            this.zedGraphControl.IsAntiAlias = true;
            // Wheel zoom is handled by the control itself, and point values pop up with format 0,
            // so counts show as whole numbers.
            this.zedGraphControl.IsEnableWheelZoom = true;
            this.zedGraphControl.IsShowCursorValues = false;
            this.zedGraphControl.IsShowPointValues = true;
            this.zedGraphControl.PointValueFormat = "0";
            this.zedGraphControl.PointDateFormat = "d";

            // set the titles and axis labels
            this.mPane.Title.Text = tt;
            this.mPane.XAxis.Title.Text = "";
            this.mPane.YAxis.Title.Text = "Count";


            this.mPane.IsFontsScaled = true;
            this.mPane.Fill = new Fill(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.White));
            this.mPane.Chart.Fill = new Fill(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.White));

            this.mPane.Legend.Position = LegendPos.Right;
            // first remove the pre-existing mcyrve
            this.mPane.CurveList.Clear();

            // The curves were cleared just above, so each call draws exactly one set of level
            // data.
            AddChart(tab._mLogPanel._mTabProperties.mLevelStatistics);

            // Calculate the Axis Scale Ranges
            this.zedGraphControl.AxisChange();
            // AxisChange recomputes the scale ranges from the new curve before the control
            // repaints; without it the axes would keep their previous ranges.
            this.zedGraphControl.Refresh();
        }

        private void txtBarLabel_TextChanged(object sender, EventArgs e)
        {
            zedGraphControl.Refresh();
        }

        /// <summary>
        /// These hold the splitter distances saved on mouse enter, and mouse leave restores them.
        /// </summary>
        int oldWidth = 100;
        int oldHeight = 100;

        private void zedGraphControl_MouseEnter(object sender, EventArgs e)
        {
            if (Preferences.Instance.mGlobalSettings.mZoomLoglevelGraph)
            {
                // Both distances are saved first, so mouse leave restores the layout the user
                // set. The outer SplitContainer, five parents up, is widened to 500 px only when
                // it is narrower.
                this.oldWidth = ((SplitContainer)this.Parent.Parent.Parent.Parent.Parent).SplitterDistance;
                this.oldHeight = ((SplitContainer)this.Parent.Parent).SplitterDistance;
                if (((SplitContainer)this.Parent.Parent.Parent.Parent.Parent).SplitterDistance < 500)
                {
                    ((SplitContainer)this.Parent.Parent.Parent.Parent.Parent).SplitterDistance = 500;
                }
                // Leaves at least 500 pixels below the inner splitter. With a height of 900 and a
                // distance of 600, the distance becomes 400.
                if (((SplitContainer)this.Parent.Parent).SplitterDistance > ((SplitContainer)this.Parent.Parent).Height - 500)
                {
                    ((SplitContainer)this.Parent.Parent).SplitterDistance = ((SplitContainer)this.Parent.Parent).Height - 500;
                }
            }
        }

        private void zedGraphControl_MouseLeave(object sender, EventArgs e)
        {
            // The layout is restored only when the pointer is outside the form's client area, so a
            // leave event raised while the cursor is still over the form keeps the enlarged
            // layout.
            if(!this.ClientRectangle.Contains(this.PointToClient(MousePosition)))
            {
                if (Preferences.Instance.mGlobalSettings.mZoomLoglevelGraph)
                {
                    ((SplitContainer)this.Parent.Parent.Parent.Parent.Parent).SplitterDistance = this.oldWidth;
                    ((SplitContainer)this.Parent.Parent).SplitterDistance = this.oldHeight;
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer repeats every second while the tab is loading. Once loading ends, it stops
            // itself, so the chart is drawn once per scheduling.
            if (mTab == null || (mTab != null && (mTab._mLogPanel._mLoading == false)))
            {
                timer1.Stop();
                UpdateChart(mTab, mClear, mVisible);
            }
        }
    }
}
