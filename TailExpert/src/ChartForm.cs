/*
 * Plots each active plot item as a chart series bound to a DataTable, whose first column "Rule"
 * holds the row index and whose other columns hold one plot each. UpdateChart rebuilds that table
 * and the series from a PlotProperties, and ChartForm_Shown calls it only when no UpdateChart ran
 * before the form was shown, using SkipUpdate to tell. Chart_MouseMove stores the point under the
 * cursor in selectedPoint and shows its line number and value in a tooltip. Chart_MouseDown and
 * the Remove Point menu item then act on that stored point. Wheel, double-click and menu handlers
 * zoom, open a QuickPlotter on a copy of the chart, and toggle a logarithmic Y axis, with dataset
 * access guarded by PlotForm.lockChart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Button = System.Windows.Forms.Button;
using Color = System.Drawing.Color;
using Label = System.Windows.Forms.Label;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using System.Windows.Forms.DataVisualization;
using System.Drawing.Imaging;
using System.IO;
using TailExpert.QuickGraph;

namespace TailExpert
{
    public partial class ChartForm : Form
    {
        /// <summary>
        /// Handlers in this form catch their exceptions and write them here instead of rethrowing.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void CursorPositionChanged(double x, double y);
        /// <summary>
        /// Maps a plot name to an entry whose Value list holds pairs: Key is the source line number
        /// and Value is the plotted value.
        /// </summary>
        private Preferences.PlotItems mDataSet;

        public ExtendedTabPage mTab { get; set; }
        public int plotType { get; set; }

        /// <summary>
        /// Set by UpdateChart; ChartForm_Shown redraws from it when SkipUpdate is false.
        /// </summary>
        public Preferences.PlotProperties _mProperties = new Preferences.PlotProperties();

        /// <summary>
        /// 1 means full view; each wheel-up divides it by 4, and a wheel-down while below 1 puts it
        /// back to 1.
        /// </summary>
        private double zoomScale = 1;
        /// <summary>
        /// Bounds of the view window computed by Chart_MouseWheel around the cursor; sizeX and
        /// sizeY are the half-widths used for that window.
        /// </summary>
        private double posXStart;
        private double posXFinish;
        private double posYStart;
        private double posYFinish;
        private double sizeX;
        private double sizeY;
        /// <summary>
        /// Set by UpdateChart so the next Shown event does not rebuild the chart a second time;
        /// Shown clears it.
        /// </summary>
        private bool SkipUpdate;
        private Axis xAxis = null, yAxis = null;
        /// <summary>
        /// View bounds of the two axes, refreshed at the start of every wheel event before a new
        /// window is derived from them.
        /// </summary>
        private double xMin, xMax, yMin, yMax;
        private bool show_legends = true;
        private bool show_x_y = true;
        /// <summary>
        /// Defaults come from global settings until UpdateChart passes its own chart type and
        /// marker style.
        /// </summary>
        private SeriesChartType mChartType = Preferences.Instance.mGlobalSettings.mPlotChartType;
        private MarkerStyle mMarkerStyle = Preferences.Instance.mGlobalSettings.mPlotMarkerStyle;
        private bool mLogScale = false;
        Graphics g;
        GraphicsState gs;
        bool enlarged = false;
        private bool scrollBarClicked = false;
        /// <summary>
        /// Result of the latest hit test or proximity search in Chart_MouseMove; a PointIndex below
        /// zero means no point is under the cursor.
        /// </summary>
        private HitTestResult selectedPoint = null;
        /// <summary>
        /// The point Chart_MouseDown last painted red.
        /// </summary>
        private HitTestResult PreviousPoint = new HitTestResult();
        private Point selectedDataPoint;
        /// <summary>
        /// Index and original colour of the point painted red, so the next click can restore it; -1
        /// means no point is remembered.
        /// </summary>
        KeyValuePair<int, Color> PointColor = new KeyValuePair<int, Color>(-1, Color.Transparent);
        ToolTip tt = new ToolTip();
        /// <summary>
        /// Sixteen series colours; UpdateChart chooses one from the number in the plot name, modulo
        /// the array length.
        /// </summary>
        private static Color[] ColourValues = new Color[]
        {
                Color.Blue, 
                Color.OrangeRed,
                Color.Green,
                Color.DarkOliveGreen,
                Color.Gold,
                Color.SkyBlue,
                Color.LightSeaGreen,
                Color.DarkOrange,
                Color.Turquoise,
                Color.Yellow,
                Color.Black,
                Color.Pink,
                Color.Purple,
                Color.Black,
                Color.Brown,
                Color.Orange
        };

        /// <summary>
        /// Listed in the same order as the MarkerStyle enum values, so an enum value cast to int
        /// indexes its own style here.
        /// </summary>
        private static MarkerStyle[] mStyle = new MarkerStyle[]
        {
            MarkerStyle.None,
            MarkerStyle.Square,
            MarkerStyle.Circle,
            MarkerStyle.Diamond,
            MarkerStyle.Triangle,
            MarkerStyle.Cross,
            MarkerStyle.Star4,
            MarkerStyle.Star5,
            MarkerStyle.Star6,
            MarkerStyle.Star10
        };

        /// <summary>
        /// The setter swaps the dataset under PlotForm.lockChart, the same lock the drawing and
        /// mouse code takes.
        /// </summary>
        public Preferences.PlotItems DataSet
        {
            get { return mDataSet; }
            set 
            {
                lock (PlotForm.lockChart)
                {
                    mDataSet = value;
                }
            }
        }
        #region Events

        /// <summary>
        /// Raised with the source line number of a clicked point, or -1 when that point cannot be
        /// found in the dataset.
        /// </summary>
        public event HighLightItem HighLight;
        public delegate void HighLightItem(int index);
        #endregion

        /// <summary>
        /// Only prepares the chart: one legend per dataset key, transparent backgrounds, and the
        /// initial axis views; the series are built later by UpdateChart.
        /// </summary>
        public ChartForm(ExtendedTabPage tab, Preferences.PlotProperties properties, bool show_legend = true, bool show_xy = true)
        {
            InitializeComponent();
            mTab = tab;
            mDataSet = properties.mPlotItems;
            chart.MouseWheel += Chart_MouseWheel;
            chart.MouseMove += Chart_MouseMove;
            chart.BackGradientStyle = GradientStyle.TopBottom;
            chart.BackColor = Color.WhiteSmoke;
            chart.BorderSkin = new BorderSkin { SkinStyle = BorderSkinStyle.Emboss, BackGradientStyle = GradientStyle.TopBottom };
            chart.TextAntiAliasingQuality = TextAntiAliasingQuality.High;
            chart.Legends.Clear();
            foreach (var key in mDataSet.mDataset.Keys)
            {
                chart.Legends.Add(key);
            }
            // Indexing Legends[0] requires the dataset to have at least one key, since the Clear
            // above removed the designer's legend.
            chart.Legends[0].BackColor = Color.Transparent;
            chart.ChartAreas[0].BackColor = Color.Transparent;
            g = this.chart.CreateGraphics();

            xAxis = chart.ChartAreas[0].AxisX;
            yAxis = chart.ChartAreas[0].AxisY;
            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;
            // Passes ChartCursorSelected and ChartCursorMoved as the select and move callbacks of
            // the chart's zoom and pan handling.
            AttachChartControl();
        }

        /// <summary>
        /// Builds the tooltip for a hovered data point as its X value and first Y value on two
        /// tab-aligned lines.
        /// </summary>
        private void chart_GetToolTipText(object sender, ToolTipEventArgs e)
        {
            switch (e.HitTestResult.ChartElementType)
            {
                case ChartElementType.DataPoint:
                    {
                        var dataPoint = e.HitTestResult.Series.Points[e.HitTestResult.PointIndex];
                        e.Text = string.Format("X:\t{0}\nY:\t{1}", dataPoint.XValue, dataPoint.YValues[0]);
                        break;
                    }
            }
        }

        private void AttachChartControl()
        {
            chart.EnableZoomAndPanControls((x, y) =>
            {
                ChartCursorSelected(x, y);
            },
                                           (x, y) =>
            {
                ChartCursorMoved(x, y);
            });
        }

        private void ChartCursorSelected(double x, double y)
        {
        }

        private void ChartCursorMoved(double x, double y)
        {
        }

        /// <summary>
        /// Wheel-up zooms to half the current width centred on the cursor; for a view of 0..100 and
        /// the cursor at 50, sizeX is 25 and the new view is 25..75. Wheel-down after zooming in
        /// doubles the width around the cursor, clamped to 0 and the axis maximum, and sets
        /// zoomScale back to 1. Another wheel-down then resets the zoom.
        /// </summary>
        private void Chart_MouseWheel(object sender, MouseEventArgs e)
        {
            Chart chart = (Chart)sender;

            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;

            try
            {
                if (e.Delta < 0 && zoomScale < 1.0)
                {
                    zoomScale = 1.0;
                    sizeX = xMax - xMin;
                    sizeY = yMax - yMin;
                    posXStart = xAxis.PixelPositionToValue(e.Location.X) - sizeX;
                    posXFinish = xAxis.PixelPositionToValue(e.Location.X) + sizeX;
                    posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                    posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;
                    if (posXStart < 0)
                        posXStart = 0;
                    if (posYStart < 0)
                        posYStart = 0;
                    if (posYFinish > yAxis.Maximum)
                        posYFinish = yAxis.Maximum;
                    if (posXFinish > xAxis.Maximum)
                        posXFinish = xAxis.Maximum;
                    xAxis.ScaleView.Zoom(posXStart, posXFinish);
                    yAxis.ScaleView.Zoom(posYStart, posYFinish);
                }
                else if (e.Delta < 0)
                {
                    yAxis.ScaleView.ZoomReset();
                    xAxis.ScaleView.ZoomReset();
                }
                else if (e.Delta > 0)
                {
                    zoomScale /= 4;
                    sizeX = (xMax - xMin) / 4;
                    sizeY = (yMax - yMin) / 4;
                    posXStart = xAxis.PixelPositionToValue(e.Location.X) - sizeX;
                    posXFinish = xAxis.PixelPositionToValue(e.Location.X) + sizeX;
                    posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                    posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;
                    xAxis.ScaleView.Zoom(posXStart, posXFinish);
                    yAxis.ScaleView.Zoom(posYStart, posYFinish);
                }

                // Snaps zoomScale to exactly 1 once it is within 0.001 of the full view.
                if ((1.0 - zoomScale) < 0.001)
                    zoomScale = 1;

                ((Chart)sender).Update();
            }
            catch (Exception ex)
            {
                // The exception is logged and dropped.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the chart from properties. Titles, series and the bound table are replaced, and
        /// the legends are recreated only if none exist. Each active plot gets a series, a marker,
        /// a colour and a column. The rows then hold the values line by line, followed by optional
        /// max and min rows. Sets SkipUpdate so the following Shown event does not rebuild again.
        /// </summary>
        public void UpdateChart(Preferences.PlotProperties properties, SeriesChartType chartType, MarkerStyle markerStyle)
        {
            SkipUpdate = true;
            _mProperties = properties;
            mDataSet = _mProperties.mPlotItems;
            // With no plots, the method returns early only when a table is already bound;
            // otherwise it goes on with an empty dataset.
            if (mDataSet == null || mDataSet.mDataset.Count == 0)
            {
                if (chart.DataSource != null)
                {
                    ClearCharts();
                    return;
                }
            }
            mMarkerStyle = markerStyle;
            mChartType = chartType;
            // Internal data table
            DataTable mDataTable = new DataTable();

            chart.Titles.Clear();
            chart.Series.Clear();
            chart.DataSource = null;
            // Setting null first detaches the previous table before the new, still empty one is
            // bound; the loops below fill it.
            chart.DataSource = mDataTable;
            chart.ChartAreas[0].AxisY.LabelStyle.Format = "";
            chart.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            chart.ChartAreas[0].AxisY.ScaleView.Zoomable = true;
            // Legends survive between updates, so this only runs after they were removed, such as
            // by ClearCharts.
            if (chart.Legends == null || chart.Legends.Count() == 0)
            {
                lock (PlotForm.lockChart)
                {
                    // One legend per plot, named after it, added once.
                    foreach (var key in mDataSet.mDataset.Keys)
                    {
                        if (properties.mPlotSettings.ContainsKey(key) && properties.mPlotSettings[key].mActive)
                        {
                            if (chart.Legends.FindByName(key) == null)
                            {
                                chart.Legends.Add(key);
                            }
                        }
                    }
                }
            }
            if (chart.Legends.Count > 0)
            {
                chart.Legends[0].BackColor = Color.Transparent;
                chart.ChartAreas[0].BackColor = Color.Transparent;
            }

            // The default pair has index 0 and an empty colour, so any earlier remembered point
            // colour is forgotten.
            PointColor = new KeyValuePair<int, Color>();

            // Setup chart series with respec to mDataSetItems
            try
            {   
                mDataTable.Columns.Add("Rule", Type.GetType("System.Int32"));

                // ii counts active series for marker and colour fallback, and nActive is the
                // position in mPlotSettings. Settings are matched to mDataset by position, so both
                // must enumerate plots in the same order.
                int ii = 0, color = 0, nActive = 0;
                lock (PlotForm.lockChart)
                {
                    foreach (var plot in mDataSet.mDataset)
                    {
                        if (properties.mPlotSettings.ElementAt(nActive).Value.mActive)
                        {
                            mDataTable.Columns.Add(plot.Key, Type.GetType("System.Object"));
                            Series series = chart.Series.Add(plot.Key);
                            var ca = chart.ChartAreas[series.ChartArea];
                            ca.AxisX.Minimum = 0;
                            // Every active series sets the same chart area, so the X maximum ends
                            // up as the list capacity of the last active plot.
                            ca.AxisX.Maximum = plot.Value.Value.Capacity + 0;
                            ca.CursorX.AutoScroll = true;
                            ca.AxisX.ScrollBar.Enabled = true;
                            ca.CursorY.AutoScroll = true;
                            ca.AxisY.ScrollBar.Enabled = true;

                            // The marker cycles from the chosen style; with Circle (2) chosen, the
                            // third active series (ii = 2) gets mStyle[4], Triangle.
                            chart.Series[plot.Key].MarkerStyle = mStyle[((int)mMarkerStyle + ii) % mStyle.Length];
                            chart.Series[plot.Key].XValueMember = "Rule";
                            chart.Series[plot.Key].YValueMembers = plot.Key;
                            chart.Series[plot.Key].ChartType = mChartType;
                            chart.Series[plot.Key].XValueType = ChartValueType.Auto;
                            chart.Series[plot.Key].MarkerSize = 6;
                            chart.Series[plot.Key].Enabled = true;
                            chart.Series[plot.Key].IsValueShownAsLabel = false;
                            chart.Series[plot.Key].IsVisibleInLegend = true;

                            // Colour comes from the first run of digits in the plot name: "Plot3"
                            // gives 3 - 1 = 2, Green, and "Plot20" gives 19 % 16 = 3,
                            // DarkOliveGreen.
                            Match m = Regex.Match(plot.Key, @"\d+");

                            try
                            {
                                color = (m.Groups.Count > 0) ? Math.Max(0, int.Parse(m.Groups[0].Value) - 1) : ii;
                            }
                            catch (Exception)
                            {
                                // A name with no digits fails to parse and falls back to the
                                // series counter ii.
                                color = ii;
                            }
                            color = color % ColourValues.Length;

                            chart.Series[plot.Key].Color = ColourValues[color];
                            chart.Series[plot.Key].BorderColor = ColourValues[color];
                            chart.Series[plot.Key].SmartLabelStyle.Enabled = true;

                            ii = (ii + 1) % ColourValues.Length; // Only 16
                        }
                        nActive++;
                    }
                }

                nActive = 0;
                // The table gets as many data rows as the longest active plot.
                int maxlines = 0;
                lock (PlotForm.lockChart)
                {
                    foreach (var plot in mDataSet.mDataset)
                    {
                        if (properties.mPlotSettings.ElementAt(nActive++).Value.mActive)
                        {
                            if (maxlines < plot.Value.Value.Count)
                                maxlines = plot.Value.Value.Count;
                        }
                    }

                    // An extra first row with Rule 0 and no plot values comes before the data
                    // rows.
                    DataRow row = mDataTable.NewRow();
                    row[0] = 0;
                    mDataTable.Rows.Add(row);

                    // jj moves one column per active plot even when that plot has no value at
                    // iLine, so each value stays in its own plot's column and shorter plots leave
                    // the cell empty.
                    for (int iLine = 0; iLine < maxlines; iLine++)
                    {
                        row = mDataTable.NewRow();
                        row[0] = iLine;
                        int jj = 1;
                        nActive = 0;
                        foreach (var plot in mDataSet.mDataset)
                        {
                            if (properties.mPlotSettings.ElementAt(nActive++).Value.mActive)
                            {
                                if (plot.Value.Value.Count <= iLine)
                                    jj++;
                                else
                                    row[jj++] = plot.Value.Value[iLine].Value;
                            }
                        }
                        mDataTable.Rows.Add(row);
                    }

                    // The max and min rows need points bound to the first series; each plot
                    // column of the two rows takes the value.
                    var series = chart.Series[0];
                    var maxPoint = series.Points.FindMaxByValue();
                    var minPoint = series.Points.FindMinByValue();
                    // The two rows are only added when both extremes were found in the first
                    // series.
                    if (maxPoint != null && minPoint != null)
                    {
                        var max = mDataTable.NewRow();
                        max[0] = 0;
                        var min = mDataTable.NewRow();
                        min[0] = 0;
                        for (int iColumn = 1; iColumn < mDataTable.Columns.Count; iColumn++)
                        {
                            max[iColumn] = maxPoint.YValues[0];
                            min[iColumn] = minPoint.YValues[0];
                        }
                        mDataTable.Rows.Add(max);
                        mDataTable.Rows.Add(min);
                    }

                    // Fixes the glitch in the chart to update and display
                    chart.Update();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building series or rows is logged, leaving the chart as far as
                // it got.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the points of every series; the bound table and legends are cleared inside the
        /// loop, so when there are no series only the Update runs.
        /// </summary>
        public void ClearCharts()
        {
            lock (PlotForm.lockChart)
            {
                foreach (var series in chart.Series)
                {
                    series.Points.Clear();
                    chart.DataSource = null;
                    chart.Legends.Clear();
                }
            }
            chart.Update();
        }

        /// <summary>
        /// Undoes one zoom step on each axis of the first chart area.
        /// </summary>
        public void ResetChart()
        {
            Axis xaxis = chart.ChartAreas[0].AxisX;
            Axis yaxis = chart.ChartAreas[0].AxisY;

            xaxis.ScaleView.ZoomReset(1);
            yaxis.ScaleView.ZoomReset(1);
        }

        /// <summary>
        /// Draws from _mProperties on the first Shown only if UpdateChart has not already run;
        /// otherwise it just clears the flag for later.
        /// </summary>
        private void ChartForm_Shown(object sender, EventArgs e)
        {
            if (!SkipUpdate)
            {
                UpdateChart(_mProperties, mChartType, mMarkerStyle);
                return;
            }
            SkipUpdate = false;
        }

        /// <summary>
        /// Forwards a QuickPlotter highlight to this form's own HighLight subscribers.
        /// </summary>
        private void _HighLight(int index)
        {
            HighLight.Invoke(index);
        }

        /// <summary>
        /// Saves the chart through its serializer into memory and loads it into a new Chart.
        /// QuickPlotter therefore works on a copy and receives this form's selected point and
        /// remembered colour.
        /// </summary>
        private void chart_DoubleClick(object sender, EventArgs e)
        {
            if (mDataSet == null || mDataSet.mDataset.Count == 0)
                return;
            Chart cp = new Chart();

            MemoryStream ms = new MemoryStream();
            this.chart.Serializer.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);
            cp.Serializer.Load(ms);

            QuickPlotter QuickPlot = new QuickPlotter(mTab, mDataSet.mDataset, cp)
            {
                PointColor = this.PointColor,
                selectedPoint = this.selectedPoint,
                PreviousPoint = this.PreviousPoint
            };
            QuickPlot.HighLight += _HighLight;
            QuickPlot.Show();
        }

        private void QuickPlot_ReturnChart(Chart c)
        {
            chart = c;
        }

        /// <summary>
        /// Chart area positions are percentages of the chart's client area; with a 800 px wide
        /// client, X = 10 becomes 80 px.
        /// </summary>
        private RectangleF ChartAreaClientRectangle(Chart chart, ChartArea CA)
        {
            RectangleF CArectRelative = CA.Position.ToRectangleF();

            float pw = chart.ClientSize.Width / 100f;
            float ph = chart.ClientSize.Height / 100f;

            return new RectangleF(pw * CArectRelative.X,
                                  ph * CArectRelative.Y,
                                  pw * CArectRelative.Width,
                                  ph * CArectRelative.Height);
        }
        /// <summary>
        /// The inner plot position is a percentage of the chart area, so it is scaled by the chart
        /// area's pixel rectangle and offset by its origin.
        /// </summary>
        private RectangleF InnerPlotPositionClientRectangle(Chart chart, ChartArea CA)
        {
            RectangleF IParectRelative = CA.InnerPlotPosition.ToRectangleF();
            RectangleF CArect = ChartAreaClientRectangle(chart, CA);

            float pw = CArect.Width / 100f;
            float ph = CArect.Height / 100f;

            return new RectangleF(CArect.X + pw * IParectRelative.X,
                                  CArect.Y + ph * IParectRelative.Y,
                                  pw * IParectRelative.Width,
                                  ph * IParectRelative.Height);
        }

        /// <summary>
        /// When the hit test finds no point, searches by value instead. This only happens inside
        /// the plot area, and only for series whose first point lies within 1.5 of the cursor's Y
        /// value. It then scans indices around the cursor's X value for a point within 1.5 in Y.
        /// The first match becomes selectedPoint, so a click later treats it as a point that was
        /// hit directly.
        /// </summary>
        private void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                //Check if a point is selected
                selectedPoint = chart.HitTest(e.X, e.Y);

                if (selectedPoint.PointIndex < 0)
                {
                    // Try to fetch the datapoint where pointer hovers

                    if (tt == null)
                        tt = new ToolTip();

                    var CA = chart.ChartAreas[0];
                    if (InnerPlotPositionClientRectangle(chart, CA).Contains(e.Location))
                    {
                        var xa = CA.AxisX;
                        var ya = CA.AxisY;
                        double pos = xa.PixelPositionToValue(e.X);
                        double val = ya.PixelPositionToValue(e.Y);

                        foreach (var ser in chart.Series)
                        {
                            if (ser.Points.Count > 0 && ser.Points[0].YValues.Count() > 0 &&
                                Math.Abs(val - ser.Points[0].YValues[0]) < 1.5)
                            {
                                // The window is Points.Count / 33 in integer division on each
                                // side; with 330 points and X at 100.4 it scans 90 to 109, while a
                                // series under 33 points gets an empty window.
                                for (int i = (int)Math.Round(Math.Max(0, pos - ser.Points.Count / 33));
                                     i < (int)Math.Round(Math.Max(0, Math.Min(pos + ser.Points.Count / 33, ser.Points.Count)));
                                     i++)
                                {
                                    if (Math.Abs(ser.Points[i].YValues[0] - val) < 1.5)
                                    {
                                        // Create a fake result to make it look the same as being selected manually
                                        selectedPoint = new HitTestResult();
                                        selectedPoint.Series = ser;
                                        selectedPoint.PointIndex = i;
                                        break;
                                    }
                                }
                                if (selectedPoint.PointIndex >= 0) break; // Already found it!
                            }
                        }
                    }
                }

                if (selectedPoint.PointIndex >= 0 && selectedPoint.Series != null)
                {
                    lock (PlotForm.lockChart)
                    {
                        int line = mDataSet.mDataset.Select(x => selectedPoint.Series.Name == x.Key)
                                                    .Count() > 0 ? mDataSet.mDataset[selectedPoint.Series.Name].Value[selectedPoint.PointIndex].Key - 1 : -1;
                        // Shows the entry's Key as the line number, and "???" when that Key is
                        // zero or below.
                        tt.Show("Linenr=" + (((line + 1) > 0) ? (line + 1).ToString() : "???") + ", Value=" + selectedPoint.Series.Points[selectedPoint.PointIndex].YValues[0].ToString(),
                                chart, e.Location.X + 8, e.Location.Y - 28);
                    }
                }
                else
                    tt.Hide(chart);
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the colour of the point clicked before, but only when its index still matches
        /// the remembered one. It then remembers the new point's colour, paints the new point red,
        /// and raises HighLight with the point's source line number. The value is -1 when the
        /// series is missing from the dataset or has fewer entries than the index.
        /// </summary>
        private void Chart_MouseDown(object sender, MouseEventArgs e)
        {
            if (selectedPoint.PointIndex >= 0 && selectedPoint.Series != null)
            {
                if (PreviousPoint != null && PreviousPoint.Series != null && PreviousPoint.PointIndex == PointColor.Key)
                    PreviousPoint.Series.Points[PreviousPoint.PointIndex].Color = PointColor.Value;

                PointColor = new KeyValuePair<int, Color>(selectedPoint.PointIndex, selectedPoint.Series.Points[selectedPoint.PointIndex].Color);
                PreviousPoint = selectedPoint;

                selectedPoint.Series.Points[selectedPoint.PointIndex].Color = Color.Red;
                lock (PlotForm.lockChart)
                {
                    var index = mDataSet.mDataset.Select(x => selectedPoint.Series.Name == x.Key)
                                                .Count() > 0 && selectedPoint.PointIndex >= 0 && mDataSet.mDataset.ContainsKey(selectedPoint.Series.Name) 
                                && mDataSet.mDataset[selectedPoint.Series.Name].Value.Count > selectedPoint.PointIndex ?
                                mDataSet.mDataset[selectedPoint.Series.Name].Value[selectedPoint.PointIndex].Key : -1;

                    HighLight(index);
                }
            }
        }

        /// <summary>
        /// Removes the point only from the chart series, not from mDataSet, and ResetAutoValues
        /// lets the axes recompute their automatic ranges.
        /// </summary>
        private void removePointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (selectedPoint != null && selectedPoint.PointIndex >= 0)
            {
                lock (PlotForm.lockChart)
                {
                    DataPoint dp = selectedPoint.Series.Points[selectedPoint.PointIndex];
                    chart.Series[selectedPoint.Series.Name].Points.RemoveAt(selectedPoint.PointIndex);
                    chart.ResetAutoValues();
                    chart.Update();
                }
            }
        }

        /// <summary>
        /// Each click flips the Y axis between linear and logarithmic, and the menu check mark
        /// follows the state.
        /// </summary>
        private void logScaleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (PlotForm.lockChart)
            {
                mLogScale = !mLogScale;
                logScaleToolStripMenuItem.Checked = mLogScale;
                chart.ChartAreas[0].AxisY.IsLogarithmic = mLogScale;
                chart.Invalidate();
            }
        }
    }
}
