/*
 * Shows a column chart of per-key counts taken from a StatisticsProperties dictionary, and adds
 * mouse-wheel zoom around the cursor. The constructor stores the statistics and records the chart
 * area's initial axis view bounds. The Shown event then calls UpdateChart, which rebuilds the
 * series and a one-row DataTable each time it is given new statistics. The wheel handler keeps the
 * zoomScale counter and those recorded bounds across calls, so each wheel step sizes its window
 * from the initial view range rather than the current one. ClearCharts and ResetChart let callers
 * empty the points or step the zoom back without rebuilding anything.
 */
using static TailExpert.Preferences;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace TailExpert
{
    public partial class HistoForm : Form

    {
        public int plotType { get; set; }

        public Preferences.StatisticsProperties mStatistics { get; set; }
        /// <summary>
        /// Scratch window bounds, in axis values, computed by the wheel handler on each step; they
        /// carry no meaning between calls.
        /// </summary>
        private double posXStart;
        private double posXFinish;
        private double posYStart;
        private double posYFinish;

        private double sizeX;
        private double sizeY;
        private Chart chart;
        private Axis xAxis;
        private Axis yAxis;
        /// <summary>
        /// Relative zoom level: divided by 4 on each wheel-in and multiplied by 1.5 on each
        /// wheel-out, then compared with 1 to decide whether a wheel-out widens the view or resets
        /// it.
        /// </summary>
        private double zoomScale = 1.0;
        private static Color[] ColourValues = new Color[] { Color.Blue, Color.Red, Color.Green, Color.Aqua, Color.OrangeRed, Color.Purple, Color.Brown, Color.Aqua, Color.YellowGreen };

        /// <summary>
        /// Matches the (x, y) signature of the two cursor callbacks handed to the zoom-and-pan
        /// extension.
        /// </summary>
        public delegate void CursorPositionChanged(double x, double y);

        public HistoForm(Preferences.StatisticsProperties statistics, bool show_legend = true, bool show_xy = true)
        {
            InitializeComponent();
            mStatistics = statistics;

            // The wheel handler is wired here in code, while the designer only hooks DoubleClick
            // and Shown.
            chart.MouseWheel += new MouseEventHandler(this.Chart_MouseWheel);
            g = chart.CreateGraphics();
            xAxis = chart.ChartAreas[0].AxisX;
            yAxis = chart.ChartAreas[0].AxisY;
            // Read once, before any data is bound, so these bounds stay fixed and every wheel step
            // is a fixed multiple of this initial range.
            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;
            AttachChartControl();
        }

        private void AttachChartControl()
        {
            // Hands the chart and the two cursor callbacks to the MSChartExtension helper, which
            // installs its own zoom and pan controls alongside the wheel handler.
            System.Windows.Forms.DataVisualization.Charting.MSChartExtension.EnableZoomAndPanControls(chart, this.ChartCursorSelected, this.ChartCursorMoved);
        }

        private void ChartCursorSelected(double x, double y)
        {

        }

        private void ChartCursorMoved(double x, double y)
        {

        }

        private void Chart_MouseWheel(object sender, MouseEventArgs e)
        {
            _ = (Chart)sender;

            try
            {
                // Zoom on the chart
                if (e.Delta < 0)
                {
                    // Wheel-out widens the view only while zoomed in; once zoomScale reaches 1,
                    // the next wheel-out resets both axes to the full view.
                    if (zoomScale < 1)
                    {
                        zoomScale = zoomScale * 1.5;
                        // The half-width of the new window is 1.5 times the initial range. With an
                        // initial X range of 0 to 10 and the cursor at 4, the window is -11 to 19
                        // before clamping.
                        sizeX = (xMax - xMin) * 1.5;
                        sizeY = (yMax - yMin) * 1.5;
                        // mouse location
                        posXStart = xAxis.PixelPositionToValue(e.Location.X) - sizeX;
                        posXFinish = xAxis.PixelPositionToValue(e.Location.X) + sizeX;
                        posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                        posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;

                        //X start 
                        if (posXStart < 0)
                        {
                            posXStart = 0;
                        }

                        //Y start
                        if (posYStart < 0)
                        {
                            posYStart = 0;
                        }

                        //Y Finish
                        if (posYFinish > yAxis.Maximum)
                        {
                            posYFinish = yAxis.Maximum;
                        }

                        // X Axis finish
                        if (posXFinish > xAxis.Maximum)
                        {
                            posXFinish = xAxis.Maximum;
                        }

                        xAxis.ScaleView.Zoom(posXStart, posXFinish);
                        yAxis.ScaleView.Zoom(posYStart, posYFinish);
                    }
                    else
                    {
                        yAxis.ScaleView.ZoomReset();
                        xAxis.ScaleView.ZoomReset();
                    }
                }
                else if (e.Delta > 0)
                {
                    // Zoom-in uses a quarter of the initial range as the half-width. With a range
                    // of 0 to 10 and the cursor at 4, the window is 1.5 to 6.5, a width of 5,
                    // whatever the current zoom.
                    zoomScale = zoomScale / 4;
                    sizeX = (xMax - xMin) / 4;
                    sizeY = (yMax - yMin) / 4;
                    // mouse location
                    posXStart = xAxis.PixelPositionToValue(e.Location.X) - sizeX;
                    posXFinish = xAxis.PixelPositionToValue(e.Location.X) + sizeX;
                    posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                    posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;

                    xAxis.ScaleView.Zoom(posXStart, posXFinish);
                    yAxis.ScaleView.Zoom(posYStart, posYFinish);
                }

                // Snaps zoomScale to 1 when it is within 0.001 below 1 or anywhere above it. After
                // one wheel-in (0.25) and four wheel-outs it reaches about 1.27 and is set to 1,
                // so the next wheel-out resets the view.
                if (1 - zoomScale < 0.001)
                    zoomScale = 1;
                //Force update on the chart
                ((Chart)sender).Update();
            }
            catch
            {
                // Any exception inside the zoom steps ends the handler without rethrowing, leaving
                // whatever view the chart had reached.
                return;
            }
        }

        private double xMin;
        private double xMax;
        private double yMin;
        private double yMax;
        private bool show_legends = true;
        private bool show_x_y = true;
        private Graphics g;
        private System.Drawing.Drawing2D.GraphicsState gs;

        public void UpdateChart(Preferences.StatisticsProperties statistics)
        {
            mStatistics = statistics;
            // Null or empty statistics return before anything is cleared, so the chart keeps its
            // previous series.
            if (mStatistics == null || mStatistics.mStatistics == null || mStatistics.mStatistics.Count == 0)
            {
                return;
            }

            DataTable dt = new DataTable();
            chart.Titles.Clear();
            chart.Series.Clear();
            chart.DataSource = null;
            // The new table is bound before its columns and row are added; the data reaches the
            // chart through this same reference.
            chart.DataSource = dt;

            chart.ChartAreas[0].AxisY.LabelStyle.Format = "";
            chart.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            chart.ChartAreas[0].AxisY.ScaleView.Zoomable = true;

            // The shared Count column is the X value of every series, so all columns are drawn at
            // one X position.
            dt.Columns.Add("Count", typeof(int));
            foreach (KeyValuePair<string, Statistics> s in mStatistics.mStatistics)
            {
                // Each key gets its own int column and a same-named Column series that reads that
                // column as its Y value.
                dt.Columns.Add(s.Key, typeof(int));
                chart.Series.Add(s.Key);
                chart.Series[s.Key].XValueMember = "Count";
                chart.Series[s.Key].YValueMembers = s.Key;
                chart.Series[s.Key].ChartType = SeriesChartType.Column;
                chart.Series[s.Key].Enabled = true;
                chart.Series[s.Key].IsValueShownAsLabel = true;
                chart.Series[s.Key].IsVisibleInLegend = true;
            }
            // One row: the entry count, then each key's number of matched lines in its column.
            dt.Rows.Add(new object[] { mStatistics.mStatistics.Count() }.Concat(mStatistics.mStatistics.Values.Select(v => (object)v.mDot.Count)).ToArray());
            chart.Update();
        }

        public void ClearCharts()
        {
            // Empties each series' points and detaches the data source, but keeps the series,
            // legend entries and zoom.
            foreach (System.Windows.Forms.DataVisualization.Charting.Series s in chart.Series)
            {
                s.Points.Clear();
                chart.DataSource = null;
            }
            chart.Update();
        }

        public void ResetChart()
        {
            Axis xAxis = chart.ChartAreas[0].AxisX;
            Axis yAxis = chart.ChartAreas[0].AxisY;
            // Steps each axis back by one stored zoom view.
            xAxis.ScaleView.ZoomReset(1);
            yAxis.ScaleView.ZoomReset(1);
        }

        private void ChartForm_Shown(object sender, EventArgs e)
        {
            // The chart is first filled here, once the form is on screen, using the statistics
            // given to the constructor.
            UpdateChart(mStatistics);
        }

        private void chart_DoubleClick(object sender, EventArgs e)
        {
            if (mStatistics != null && mStatistics.mStatistics != null)
            {
                int count = mStatistics.mStatistics.Count;
            }
        }
    }
}
