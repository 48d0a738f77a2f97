/*
 * Shows per-keyword counts from a dictionary of statistics as one chart inside a borderless form,
 * and lets the user zoom, inspect and prune it. UpdateChart rebuilds the chart from mDataSet,
 * adding one point per keyword listed in enabledKeywords, with its dictionary position as X and
 * its mDot count as Y. It runs when the form is first shown and again whenever the static
 * MSChartExtension.redraw event fires. The hover and tooltip code read that X back through
 * mDataSet.ElementAt to name a point, so mDataSet must keep its order between a rebuild and the
 * hover. Chart_MouseMove stores the hovered point in selectedPoint, and mouse-down hatching and
 * the Remove Point menu item then act on it, so both rely on an earlier move over the chart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using log4net;
using System.Reflection;
using System.Windows.Forms.DataVisualization.Charting;

namespace TailExpert
{
    public class StatForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private KeyValuePair<int, Color> PointColor = new KeyValuePair<int, Color>(-1, Color.Transparent);

        public ExtendedTabPage mTab { get; set; }
        public int plotType { get; set; }
        public List<string> enabledKeywords { get; set; }

        private double posXStart;        // used for zooming
        private double posXFinish;        // used for zooming
        private double posYStart;        // used for zooming
        private double posYFinish;        // used for zooming
        /// <summary>
        /// Zoom level for the wheel handler: 1.0 is unzoomed, and each wheel-up step divides it by
        /// 4, so two steps give 0.0625.
        /// </summary>
        private double zoomScale = 1.0;
        private bool show_legends = true;
        private bool show_x_y = true;
        private double sizeX;        // used for zooming
        private double sizeY;        // used for zooming
        private Axis xAxis;     // to get chart area's axis-x
        private Axis yAxis;     // to get chart area's axis-y

        /// <summary>
        /// Visible axis ranges, refreshed at the start of every wheel event so each zoom step is
        /// sized from the current view.
        /// </summary>
        private double xMin, xMax, yMin, yMax;    // used for storing each change

        private bool mLogScale;
        private Graphics g;
        private System.Drawing.Drawing2D.GraphicsState gs;
        /// <summary>
        /// Colours are picked by dictionary position modulo the array length, so with these sixteen
        /// entries position 17 reuses index 1, OrangeRed.
        /// </summary>
        private static Color[] ColourValues = { Color.Blue, Color.OrangeRed, Color.Green, Color.DarkOliveGreen, Color.Gold, Color.SkyBlue,
        Color.LightSeaGreen, Color.DarkOrange, Color.Turquoise, Color.Yellow, Color.Black, Color.Pink, Color.Purple, Color.Black, Color.Brown, Color.Orange };
        private bool enlarged;
        private bool scrollBarClicked;
        private int chartCounter;

        private static MarkerStyle[] mStyle =
            {MarkerStyle.None, MarkerStyle.Square, MarkerStyle.Circle,
        MarkerStyle.Diamond,MarkerStyle.Triangle,MarkerStyle.Cross,
        MarkerStyle.Star4,MarkerStyle.Star5,MarkerStyle.Star6,MarkerStyle.Star10};

        private SeriesChartType[] chartType = {
            SeriesChartType.Pie, SeriesChartType.Column, SeriesChartType.Bar, SeriesChartType.Doughnut,SeriesChartType.StackedArea,
            SeriesChartType.Candlestick
        };

        /// <summary>
        /// Starts as the chart type from the global preferences; UpdateChart replaces it with the
        /// type it draws, and the Shown handler draws with it.
        /// </summary>
        private SeriesChartType mChartType = Preferences.Instance.mGlobalSettings.mStatChartType;
        private MarkerStyle mMarkerStyle = Preferences.Instance.mGlobalSettings.mPlotMarkerStyle;

        /// <summary>
        /// Last hover result from Chart_MouseMove, read by mouse-down and by the Remove Point item;
        /// it stays null until the mouse first moves over the chart.
        /// </summary>
        private HitTestResult selectedPoint;
        /// <summary>
        /// The point currently hatched by Chart_MouseDown; a fresh result has no series, which the
        /// clearing check there treats as nothing marked.
        /// </summary>
        private HitTestResult PreviousPoint = new HitTestResult();
        private Point selectedDataPoint;

        public Dictionary<string, Preferences.Statistics> mDataSet { get; set; }
        private string mMatchColumn = "Column";
        private ToolTip tt = new ToolTip();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem removePointToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logScaleToolStripMenuItem;

        public delegate void CursorPositionChanged(double x, double y);        // cursor change event
        public event HighLightItem HighLight;
        public delegate void HighLightItem( int index );

        public StatForm(ExtendedTabPage tab, Dictionary<string, Preferences.Statistics> dataset, bool show_legend = true, bool show_xy = true)
        {
            // InitializeComponent creates the chart and the menu, so it has to run before any of
            // the chart setup below.
            InitializeComponent();
            mTab = tab;
            mDataSet = dataset;

            chart.MouseWheel += new MouseEventHandler(Chart_MouseWheel);
            chart.MouseMove += new MouseEventHandler(Chart_MouseMove);

            chart.BackGradientStyle = GradientStyle.TopBottom;
            chart.BackColor = Color.WhiteSmoke;
            chart.BorderSkin = new BorderSkin() { SkinStyle = BorderSkinStyle.Emboss, BackGradientStyle = GradientStyle.TopBottom };
            chart.TextAntiAliasingQuality = TextAntiAliasingQuality.High;
            chart.Legends[0].BackColor = Color.Transparent;
            chart.ChartAreas[0].BackColor = Color.Transparent;

            g = chart.CreateGraphics();

            xAxis = chart.ChartAreas[0].AxisX;
            yAxis = chart.ChartAreas[0].AxisY;
            // Capture the starting view range; the wheel handler overwrites these on each event.
            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;

            AttachChartControl();
        }

        //
        // === ChartGetToolTipText() event handler
        //

        private void chart_GetToolTipText(object sender, ToolTipEventArgs e)
        {
            // Only data points get text here; for any other hit element e.Text is left unchanged.
            if (e.HitTestResult.ChartElementType == ChartElementType.DataPoint)
            {
                DataPoint dataPoint = e.HitTestResult.Series.Points[e.HitTestResult.PointIndex];
                // The X text is the key at the point's X value, which is its position in mDataSet.
                e.Text = string.Format("X:\t{0}\nY:\t{1}", mDataSet.ElementAt((int)dataPoint.XValue).Key, dataPoint.YValues[0]);
            }
        }

        private void AttachChartControl()
        {
            // The two empty methods below are passed as the cursor callbacks, so selecting or
            // moving the cursor triggers no further work in this form.
            chart.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            // The redraw event is static, so every StatForm that subscribed redraws when it fires,
            // each with its own mDataSet; Dispose unsubscribes.
            MSChartExtension.redraw += new MSChartExtension.RedrawChartDelegate(this.redraw);
        }

        void ChartCursorSelected(double x, double y)
        {

        }

        void ChartCursorMoved(double x, double y)
        {

        }

        //
        // === start chart_MouseWheel() event handler
        //

        /*
         *  Mouse wheel spinning down to zoom out and up to zoom in
         *  around the mouse position.
         */
        void Chart_MouseWheel(object sender, MouseEventArgs e)
        {
            Chart chart = (Chart)sender;
            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;
            try
            {
                // zoom out
                if (e.Delta < 0 && zoomScale < 1.0)     // wheel spinned down
                {
                    // Zooming out is a single step back to scale 1, however many zoom-in steps
                    // came before. The new window is twice the current width, centred on the
                    // cursor. Example: view 15..65 with the cursor at 20 gives sizeX 50 and range
                    // -30..70, clamped below to 0..70.
                    zoomScale = 1.0;   // move one step backward
                    sizeX = xMax - xMin;
                    sizeY = yMax - yMin;

                    posXStart = (xAxis.PixelPositionToValue(e.Location.X) - sizeX);
                    posXFinish = (xAxis.PixelPositionToValue(e.Location.X) + sizeX);
                    posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                    posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;

                    // Clamp to the data range: low ends stop at 0 and high ends at the axis
                    // Maximum. The zoom-in branch does no clamping.
                    if (posXStart < 0)
                    {
                        posXStart = 0;
                    }
                    if (posYStart < 0)
                    {
                        posYStart = 0;
                    }
                    if (posYFinish > yAxis.Maximum)
                    {
                        posYFinish = yAxis.Maximum;
                    }
                    if (posXFinish > xAxis.Maximum) 
                    {
                        posXFinish = xAxis.Maximum;
                    }

                    xAxis.ScaleView.Zoom(posXStart, posXFinish);
                    yAxis.ScaleView.Zoom(posYStart, posYFinish);
                }
                else
                {
                    // When the view is already at scale 1, a wheel-down resets both axes to their
                    // full range.
                    if (e.Delta < 0)
                    {
                        yAxis.ScaleView.ZoomReset();
                        xAxis.ScaleView.ZoomReset();
                    }
                    else
                    {
                        if (e.Delta > 0)
                        {
                            // Zooming in makes the new window half the current width and height,
                            // centred on the cursor. Example: view 0..100 with the cursor at 40
                            // gives sizeX 25 and range 15..65.
                            zoomScale /= 4.0;
                                                // Wheel spinned up
                            sizeX = (xMax - xMin) / 4.0;
                            sizeY = (yMax - yMin) / 4.0;
                            posXStart = (xAxis.PixelPositionToValue(e.Location.X) - sizeX);
                            posXFinish = (xAxis.PixelPositionToValue(e.Location.X) + sizeX);
                            posYStart = (yAxis.PixelPositionToValue(e.Location.Y) - sizeY);
                            posYFinish = (yAxis.PixelPositionToValue(e.Location.Y) + sizeY);

                            xAxis.ScaleView.Zoom(posXStart, posXFinish);
                            yAxis.ScaleView.Zoom(posYStart, posYFinish);
                        }
                    }
                }
                // Snaps scales above 0.999 to exactly 1; the quarter steps themselves (0.25,
                // 0.0625 and so on) are left unchanged.
                if (1.0 - zoomScale < 0.001)
                {
                    zoomScale = 1.0;
                }
                ((Chart)sender).Update();
            }
            catch (System.Exception ex)
            {
                // Errors from value conversion or zooming are logged, and the view keeps whatever
                // range was last applied.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        //
        // === End of chart_MouseWheel() event handler
        //

        public void redraw(SeriesChartType chartType)
        {
            // Rebuilds from this form's stored dataset with the chart type carried by the event.
            UpdateChart(mDataSet, chartType);
        }

        //
        // === start UpdateChart(), ResetChart(), SetVisible()
        //
        public void UpdateChart(Dictionary<string, Preferences.Statistics> dataSet, SeriesChartType chartType)
        {
            // A null dataset is taken as an empty one. An empty dataset only clears the chart when a
            // DataSource is already set. Otherwise it falls through and builds an empty chart.
            mDataSet = dataSet ?? new Dictionary<string, Preferences.Statistics>();
            if (mDataSet == null || mDataSet.Count == 0)
            {
                if (chart.DataSource != null)
                {
                    ClearCharts();
                    return;
                }
            }

            // The marker style is forced to None on every rebuild, whatever the preference held.
            mMarkerStyle = MarkerStyle.None;
            mChartType = chartType;
            DataTable dataTable = new DataTable();
            chart.Titles.Clear();
            // Removes the designer's Series1 and everything from the previous build, so each call
            // starts from an empty series list.
            chart.Series.Clear();
            if (chart.ChartAreas == null)
                chart = new Chart();
            if (chart.ChartAreas.Count <= 0)
                chart.ChartAreas.Add(new ChartArea("Statistics"));
            // ClearCharts removes the legends, so one is added back.
            if (chart.Legends.Count <= 0)
                chart.Legends.Add(new Legend());
            chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.Gray;
            chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.Gray;

            chart.DataSource = null;
            // Binding a fresh, empty table leaves DataSource non-null, so a later call with an
            // empty dataset takes the early ClearCharts path instead of rebuilding.
            chart.DataSource = dataTable;

            chart.ChartAreas[0].AxisY.LabelStyle.Format = "";
            chart.ChartAreas[0].AxisX.IntervalType = DateTimeIntervalType.Auto;
            chart.ChartAreas[0].AxisY.IntervalType = DateTimeIntervalType.Auto;
            chart.ChartAreas[0].AxisY.IsReversed = false;

            chart.ChartAreas[0].AxisX.LineColor = Color.Gray;
            chart.ChartAreas[0].AxisX.LineDashStyle = ChartDashStyle.Dot;
            // Only the Y axis is marked zoomable for user interaction.
            chart.ChartAreas[0].AxisX.ScaleView.Zoomable = false;
            chart.ChartAreas[0].AxisY.ScaleView.Zoomable = true;

            // X tick labels are hidden; X values are only dictionary positions, and each point's
            // own label carries its key.
            chart.ChartAreas[0].AxisX.LabelStyle.Enabled = false;
            chart.ChartAreas[0].AxisX.LineColor = Color.Transparent;
            chart.ChartAreas[0].AxisY.LineColor = Color.Gray;
            chart.ChartAreas[0].AxisY.LineDashStyle = ChartDashStyle.Dot;
            chart.Legends[0].BackColor = System.Drawing.Color.Transparent;
            chart.ChartAreas[0].BackColor = System.Drawing.Color.Transparent;

            PointColor = default(KeyValuePair<int, Color>);

            // All plotted counts go into this one series; the per-key series added below get a
            // name, a colour and a label format, but no points in this method.
            Series series = chart.Series.Add("Stat");
            series.ChartType = chartType;
            series.Color = ColourValues[0];
            if ( chartType != SeriesChartType.Pie ) { 
                // This loop starts at index 1 and filters on mEnabled, while the point loop below
                // filters on enabledKeywords, so the two sets of keys can differ. Each series
                // takes the colour of its dictionary position, as its point would.
                for (int i = 1; i < this.mDataSet.Count; i++)
                {
                    // Only add chart series for enabled filters
                    if (mDataSet.ElementAt(i).Value.mEnabled)
                    {
                        chart.Series.Add(mDataSet.ElementAt(i).Key);
                        chart.Series.ElementAt(chart.Series.Count - 1).ChartType = chartType;
                        chart.Series.ElementAt(chart.Series.Count - 1).Color = ColourValues[i % ColourValues.Count()];

                        // we need to "double" tag the string in the labels
                        chart.Series.ElementAt(chart.Series.Count - 1).LabelFormat = mDataSet.ElementAt(i).Key + " (#PERCENT{P2})";
                    }
                }
            }
            series.ChartType = chartType;

            series.IsValueShownAsLabel = true;
            series.IsVisibleInLegend = true;

            // counter is the dictionary position and also advances for skipped keys, so X values
            // stay aligned with mDataSet.ElementAt. Example: keys A, B and C with only A and C
            // enabled give points at X=0 and X=2, coloured ColourValues[0] and ColourValues[2].
            int counter = 0;
            foreach (KeyValuePair<string, Preferences.Statistics> pair in mDataSet)
            {
                // enabledKeywords must be assigned before the form is shown or redraw fires; it is
                // read here without a null check.
                if (!enabledKeywords.Contains(pair.Key))
                {
                    counter++;
                    continue;
                }

                // Y is the number of entries in the keyword's mDot collection.
                chart.Series["Stat"].Points.AddXY(counter, pair.Value.mDot.Count);
                chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1].Color = ColourValues[counter % ColourValues.Count()];
                chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1].IsVisibleInLegend = true;
                chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1].LabelAngle = 0;
                // #PERCENT{P2} is a chart keyword that the chart replaces with the point's share
                // of the series total, to two decimals. Example: a count of 12 out of a total of
                // 48 shows as the key, then 12, then 25.00 percent.
                chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1].Label 
                    = pair.Key + " " +
                    chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1].YValues[0].ToString() + " (#PERCENT{P2})";

                // Do the special offsets for only column and bar charts
                if (chartType == SeriesChartType.Column)
                {
                    chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1].LabelAngle = -45;
                }
                else
                {
                    // pair comes from mDataSet, so the label style set here is outside for every
                    // plotted point; keywords missing from enabledKeywords get no point at all.
                    if (chartType == SeriesChartType.Bar)
                    {
                        // Disable any non existing labels in this dataset ( Done so non-checked items are not shown )
                        chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1]["BarLabelStyle"] = mDataSet.ContainsKey(pair.Key) ? "outside" : "disabled";
                    }
                    else
                    {
                        if (chartType == SeriesChartType.Pie)
                        {
                            // Pie labels are drawn outside the slices with black connector lines.
                            chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1]["PieLineColor"] = "Black";
                            chart.Series["Stat"].Points[chart.Series["Stat"].Points.Count - 1]["PieLabelStyle"] = mDataSet.ContainsKey(pair.Key) ? "outside" : "disabled";
                        }
                    }
                }
                counter++;
            }

            // Recomputes the axis auto limits so the scale fits the new set of points.
            chart.ResetAutoValues();
            chart.Update();
        }

        public void SetVisible(bool bVisible)
        {
            chart.Visible = bVisible;
        }

        public void ClearCharts()
        {
            // Clears the points but keeps the series. DataSource and the legends are reset inside
            // the loop, so with no series they are left as they are.
            foreach (var series in chart.Series)
            {
                series.Points.Clear();
                chart.DataSource = null;
                chart.Legends.Clear();
            }

            chart.Update();
        }

        public void ResetChart()
        {
            // ZoomReset(1) steps each axis back one view in its zoom history, not all the way to
            // the full range.
            Axis xAxis = chart.ChartAreas[0].AxisX;
            Axis yAxis = chart.ChartAreas[0].AxisY;
            xAxis.ScaleView.ZoomReset(1);
            yAxis.ScaleView.ZoomReset(1);
        }

        //
        // === end of UpdateChart() and ResetChart(),  SetVisible()
        //

        //
        // === start ChartForm_Shown event handler
        //
        private void ChartForm_Shown(object sender, EventArgs e)
        {
            // The first build uses the preference chart type, or the last type drawn if a redraw
            // ran before the form appeared.
            UpdateChart(mDataSet, mChartType);
        }
        //
        // === end of ChartForm_Shown event handler
        //

        private void _HighLight(int index)
        {
            this.HighLight(index);
        }

        void chart_DoubleClick(object sender, EventArgs e)
        {

        }

        void QuickPlot_ReturnChart(Chart c)
        {
            chart = c;
        }

        // https://stackoverflow.com/questions/6688683/why-chart-measurements-are-wrong-after-resize
        //returns the rectangle of the chart area with respect to the 
        //internal coordinates of the chart (chart.ClientSize)
        RectangleF ChartAreaClientRectangle(Chart chart, ChartArea CA)
        {
            // Position is given in percent of the chart's client size. Example: a 1167 px wide
            // client and an area at X=5 with Width=90 give pw 11.67, so X is 58.35 px and the
            // width is 1050.3 px.
            RectangleF CAR = CA.Position.ToRectangleF();
            float pw = chart.ClientSize.Width / 100f;
            float ph = chart.ClientSize.Height / 100f;

            return new RectangleF(pw * CAR.X, ph * CAR.Y, pw * CAR.Width, ph * CAR.Height);
        }

        RectangleF InnerPlotPositionClientRectangle(Chart chart, ChartArea CA)
        {
            // InnerPlotPosition is in percent of the chart-area rectangle, so it is scaled by that
            // rectangle's size and offset by its origin.
            RectangleF IPP = CA.InnerPlotPosition.ToRectangleF();
            RectangleF CAR = ChartAreaClientRectangle(chart, CA);

            //with ipp values being percentages of CAR,
            //we can simply convert IPP to CAR's coordinates as below

            float pw = CAR.Width / 100f;
            float ph = CAR.Height / 100f;

            return new RectangleF(CAR.X + pw * IPP.X, CAR.Y + ph * IPP.Y, pw * IPP.Width, ph * IPP.Height);

        }

        void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // HitTest reports a point directly under the cursor; the nearby search below runs
                // only when it finds none.
                selectedPoint = chart.HitTest(e.X, e.Y);

                if (selectedPoint.PointIndex < 0)
                {
                    // Don't create/build more tool-tip objects unless required
                    if (tt == null)
                        tt = new ToolTip();


                    ChartArea ca = chart.ChartAreas[0];
                    // The nearby search runs only inside the plotting rectangle, where
                    // pixel-to-value conversion maps onto the visible axis range.
                    if (InnerPlotPositionClientRectangle(chart, ca).Contains(e.Location))
                    {

                        Axis ax = ca.AxisX;
                        Axis ay = ca.AxisY;

                        double vx = ax.PixelPositionToValue(e.X);
                        double vy = ay.PixelPositionToValue(e.Y);

                        foreach (var series in chart.Series)
                        {
                            // Single Y series make it easier to make sure the mouse is near the data.
                            if ((series.Points.Count > 0) && (series.Points[0].YValues.Count() > 0) && (Math.Abs(vy - series.Points[0].YValues[0]) < 1.5))
                            {
                                // Index window around the cursor's X value, with half-width
                                // Count/33 by integer division; nend is capped at Count so
                                // indexing stays in range. Example: 66 points and vx 10.4 give
                                // half-width 2, nstart 8 and nend 12, so indices 8 to 11 are
                                // scanned.
                                int nstart = (int)Math.Round(Math.Max(0, vx - series.Points.Count / 33));
                                int nend = (int)Math.Round(Math.Max(0, Math.Min(vx + series.Points.Count / 33, series.Points.Count)));

                                for (int i = nstart; i < nend; i++)
                                {
                                    if (Math.Abs(series.Points[i].YValues[0] - vy) < 1.5)
                                    {
                                        // The first point within 1.5 in Y wins; a new hit result
                                        // carries only its series and index.
                                        selectedPoint = new HitTestResult();
                                        selectedPoint.Series = series;
                                        selectedPoint.PointIndex = i;
                                        break;
                                    }

                                }

                                // This is necessary to ensure position tooltip is not overwritten by other else statements.
                                if (selectedPoint.PointIndex >= 0)
                                    break;
                            }
                        }
                    }
                }

                // Draws a tooltip whenever a new point is selected to allow stepping through points as mouse is moved
                if (selectedPoint.PointIndex >= 0 && selectedPoint.Series != null)
                {
                    // A point's X value is its position in mDataSet. Labels start with the key
                    // followed by a space. For keys containing a space, the text before the
                    // label's first space is used as the name.
                    int entry = (int)selectedPoint.Series.Points[selectedPoint.PointIndex].XValue;
                    // Example: the key Disk full gives a label starting with Disk full 3, so the
                    // tooltip reads Disk, Count=3.
                    string name = mDataSet.ElementAt(entry).Key.IndexOf(' ') > 0
                                    ? selectedPoint.Series.Points[selectedPoint.PointIndex].Label.Substring(0, selectedPoint.Series.Points[selectedPoint.PointIndex].Label.IndexOf(' '))
                                    : mDataSet.ElementAt(entry).Key;

                    tt.Show(name + ", Count=" + selectedPoint.Series.Points[selectedPoint.PointIndex].YValues[0].ToString(),
                                                chart, e.Location.X + 8, e.Location.Y - 28);
                }
                else
                {
                    // With no point selected, hiding removes any tooltip left from an earlier
                    // move.
                    tt.Hide(chart);
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        private void Chart_MouseDown(object sender, MouseEventArgs e)
        {
            // Mark the point for easier identification
            if (selectedPoint.PointIndex >= 0 && selectedPoint.Series != null)
            {
                // Only one point is hatched at a time. The previous mark is cleared before the new
                // one is set. PreviousPoint starts with no series, so the first click skips the
                // clearing, and so does a mark whose point was removed.
                if (PreviousPoint != null && PreviousPoint.Series != null && PreviousPoint.PointIndex < PreviousPoint.Series.Points.Count)
                    PreviousPoint.Series.Points[PreviousPoint.PointIndex].BackHatchStyle = ChartHatchStyle.None;

                // PreviousPoint keeps the hit result of the clicked point, so the next click can
                // clear its hatch.
                PreviousPoint = selectedPoint;
                selectedPoint.Series.Points[PreviousPoint.PointIndex].BackHatchStyle = ChartHatchStyle.OutlinedDiamond;
            }
        }

        private void removePointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts on the point from the last hover; its series is looked up by name in the
            // current chart.
            if (selectedPoint != null && selectedPoint.PointIndex >= 0)
            {
                var point = selectedPoint.Series.Points[selectedPoint.PointIndex];
                // Removal shifts later indices down, but X values still hold dictionary positions,
                // so hover names stay correct.
                chart.Series[selectedPoint.Series.Name].Points.RemoveAt(selectedPoint.PointIndex);
                chart.ResetAutoValues();
                chart.Update();
            }
        }

        private void logScaleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mLogScale = !mLogScale;
            // CheckOnClick also toggles the item, so the state is set explicitly from mLogScale to
            // keep the two in step.
            logScaleToolStripMenuItem.CheckState = mLogScale ? CheckState.Checked : CheckState.Unchecked;
            logScaleToolStripMenuItem.Invalidate();
            chart.ChartAreas[0].AxisY.IsLogarithmic = mLogScale;
            chart.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removing a new delegate with the same target and method detaches the one added in
            // AttachChartControl. Without this the static event would keep this form reachable and
            // call redraw on it after disposal.
            MSChartExtension.redraw -= new MSChartExtension.RedrawChartDelegate(this.redraw);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: one chart docked to fill the form, with the context menu attached; the
        /// Series1 added here is cleared by the first UpdateChart.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.chart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removePointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logScaleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chart
            // 
            chartArea1.Name = "ChartArea1";
            this.chart.ChartAreas.Add(chartArea1);
            this.chart.ContextMenuStrip = this.contextMenuStrip1;
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.chart.Legends.Add(legend1);
            this.chart.Location = new System.Drawing.Point(0, 0);
            this.chart.Margin = new System.Windows.Forms.Padding(0);
            this.chart.Name = "chart";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart.Series.Add(series1);
            this.chart.Size = new System.Drawing.Size(1167, 629);
            this.chart.SuppressExceptions = true;
            this.chart.TabIndex = 0;
            this.chart.DoubleClick += new System.EventHandler(this.chart_DoubleClick);
            this.chart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Chart_MouseDown);
            this.chart.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Chart_MouseMove);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removePointToolStripMenuItem,
            this.logScaleToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(149, 26);
            // 
            // removePointToolStripMenuItem
            // 
            this.removePointToolStripMenuItem.Name = "removePointToolStripMenuItem";
            this.removePointToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
            this.removePointToolStripMenuItem.Text = "Remove Point";
            this.removePointToolStripMenuItem.Click += new System.EventHandler(this.removePointToolStripMenuItem_Click);
            // 
            // logScaleToolStripMenuItem
            // 
            this.logScaleToolStripMenuItem.Name = "logScaleToolStripMenuItem";
            this.logScaleToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
            this.logScaleToolStripMenuItem.Text = "Log Scale";
            this.logScaleToolStripMenuItem.CheckOnClick = true;
            this.logScaleToolStripMenuItem.Click += new System.EventHandler(this.logScaleToolStripMenuItem_Click);
            // 
            // StatForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1167, 629);
            this.Controls.Add(this.chart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChartForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "ChartForm";
            this.Shown += new System.EventHandler(this.ChartForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
