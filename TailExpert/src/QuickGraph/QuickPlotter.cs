/*
 * Shows a chart built elsewhere in a fixed-size dialog and adds wheel zoom, hover tooltips, click
 * marking and printing to it. The dataset is keyed by series name, and each entry's list pairs a
 * line number with a value, so a point index in a series maps to a line number in the same list
 * position. Mouse moves store the point under the cursor in selectedPoint, and a later mouse click
 * acts on that stored point. A click paints the point red, restores the colour of the point marked
 * before, and raises HighLight with the point's line number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
namespace TailExpert.QuickGraph
{
    public class QuickPlotter : Form
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Chart supplied by the caller; the constructor moves it into the upper panel of the split
        /// container and fills that panel with it.
        /// </summary>
        private Chart mPane;
        /// <summary>
        /// Zoom window edges and half-widths, recomputed on every wheel event from the view
        /// captured just before.
        /// </summary>
        private double posXStart;
        private double posXFinish;
        private double posYStart;
        private double posYFinish;
        private double sizeX;
        private double sizeY;
        private Axis xAxis;
        private Axis yAxis;
        /// <summary>
        /// View bounds of both axes, read again at the start of each wheel event.
        /// </summary>
        private double xMin;
        private double xMax;
        private double yMin;
        private double yMax;
        private Graphics g;
        private GraphicsState gs;
        private bool enlarged;
        private bool scrollBarClicked = false;
        /// <summary>
        /// Product of the 0.25 factors applied by each zoom-in; 1 means no zoom-in is active.
        /// </summary>
        private double zoomScale = 1;
        private ExtendedTabPage mTab;
        bool mXTimeScale;
        /// <summary>
        /// Series name to a pair whose Value list is indexed like the series points; each element's
        /// Key is the line number shown and passed to HighLight.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, List<KeyValuePair<int, object>>>> mPlotItems;
        private static Color[] ColourValues =
            {
            Color.Blue, Color.Red, Color.Green, Color.Aqua, Color.OrangeRed,
            Color.Purple, Color.Brown, Color.Aqua, Color.YellowGreen
        };
        private bool show_legends=true;
        private bool show_x_y=true;
        ToolTip tt = new ToolTip();
        /// <summary>
        /// Receives the line number of the clicked point, or -1 when the series has no matching
        /// entry.
        /// </summary>
        public delegate void HighLightItem(int index);
        public event HighLightItem HighLight;

        private System.ComponentModel.IContainer components = null;
        private Button btnCancel;
        private SplitContainer splitContainer1;
        private Button btnPrint;
        private PrintDocument printDocument;
        private Button btnPrintFile;

        public QuickPlotter(ExtendedTabPage tab, Dictionary<string, KeyValuePair<string, List<KeyValuePair<int, object>>>> dataset, Chart c)
        {
            // The chart must be assigned before its zoom controls are attached and before its axes
            // are read; only the first chart area supplies xAxis and yAxis.
            InitializeComponent();
            mTab = tab;
            mPlotItems = dataset;
            mPane = c;
            AttachChartControl();
            g = mPane.CreateGraphics();
            xAxis = mPane.ChartAreas[0].AxisX;
            yAxis = mPane.ChartAreas[0].AxisY;
            // Set axes scrollbar visible
            foreach (ChartArea ca in mPane.ChartAreas)
            {
                ca.CursorX.AutoScroll = true;
                ca.AxisX.ScrollBar.Enabled = true;
                ca.CursorY.AutoScroll = true;
                ca.AxisY.ScrollBar.Enabled = true;
            }
            // Initalize scrollbars
            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;

            // Docking and zero margin make the chart fill Panel1 once it is added there.
            mPane.Dock = DockStyle.Fill;
            mPane.Margin = new Padding(0);
            mPane.MouseWheel += new MouseEventHandler(mPane_MouseWheel);
            mPane.MouseMove += new MouseEventHandler(mPane_MouseMove);
            mPane.MouseDown += new MouseEventHandler(mPane_MouseDown);
            splitContainer1.Panel1.Controls.Add(mPane);
            mPane.Show();
            mPane.BringToFront();
        }

        /// <summary>
        /// ChartArea.Position is stored in percent of the chart's client size, so each value is
        /// scaled by one hundredth of that size; with an 800 px wide chart, X = 10 gives 80 px.
        /// </summary>
        private RectangleF ChartAreaClientRectangle(Chart chart, ChartArea CA)
        {
            RectangleF CAR = CA.Position.ToRectangleF();
            float pw = chart.ClientSize.Width / 100f;
            float ph = chart.ClientSize.Height / 100f;
            return new RectangleF(pw * CAR.X, ph * CAR.Y, pw * CAR.Width, ph * CAR.Height);
        }
        /// <summary>
        /// InnerPlotPosition is in percent of the chart area, not of the chart, so the area
        /// rectangle is computed first and used as the base; a 600 px wide area at x 80 with inner
        /// X = 5 starts at 80 + 30 = 110 px.
        /// </summary>
        private RectangleF InnerPlotPositionClientRectangle(Chart chart, ChartArea CA)
        {
            RectangleF IPP = CA.InnerPlotPosition.ToRectangleF();
            RectangleF CAR = ChartAreaClientRectangle(chart, CA);
            float pw = CAR.Width / 100f;
            float ph = CAR.Height / 100f;

            return new RectangleF(CAR.X + pw * IPP.X, CAR.Y + ph * IPP.Y, pw * IPP.Width, ph * IPP.Height);
        }

        private void mPane_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // An exact hit test is tried first; the search below runs only when it finds no
                // data point.
                selectedPoint = mPane.HitTest(e.X, e.Y);
                if (selectedPoint.PointIndex < 0)
                {
                    if (tt == null)
                    {
                        tt = new ToolTip();
                    }
                    ChartArea CA = mPane.ChartAreas[0];
                    RectangleF IPP = InnerPlotPositionClientRectangle(mPane, CA);
                    if (IPP.Contains(e.Location))
                    {
                        Axis ax = CA.AxisX;
                        Axis ay = CA.AxisY;
                        double xValue = ax.PixelPositionToValue(e.X);
                        double yValue = ay.PixelPositionToValue(e.Y);
                        foreach (Series series in mPane.Series)
                        {
                            // Only series whose first point lies within 1.5 of the cursor's y
                            // value are searched.
                            if (series.Points.Count > 0 && series.Points[0].YValues.Count() > 0 && Math.Abs(yValue - series.Points[0].YValues[0]) < 1.5)
                            {
                                // The cursor's x value is used as a point index, and indices
                                // within Points.Count / 33 (integer division) of it are scanned;
                                // with 330 points and x = 100.4 the loop checks indices 90 to 109.
                                // With fewer than 33 points the range is empty.
                                for (int i = (int)Math.Round(Math.Max(0, xValue - series.Points.Count / 33)); i < (int)Math.Round(Math.Max(0, Math.Min(xValue + series.Points.Count / 33, series.Points.Count))); i++)
                                {
                                    if (Math.Abs(series.Points[i].YValues[0] - yValue) < 1.5)
                                    {
                                        selectedPoint = new HitTestResult();
                                        selectedPoint.Series = series;
                                        selectedPoint.PointIndex = i;
                                        break;
                                    }
                                }
                                // Stops at the first series that yields a match.
                                if (selectedPoint.PointIndex >= 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                if (selectedPoint.PointIndex >= 0 && selectedPoint.Series != null)
                {
                    // The list Key is reduced by one here and increased again for display, so the
                    // tooltip shows the Key itself, or "???" when linenr stays -1.
                    int linenr = mPlotItems.Select(x => selectedPoint.Series.Name == x.Key).Count() > 0 ? mPlotItems[selectedPoint.Series.Name].Value[selectedPoint.PointIndex].Key - 1 : -1;
                    // The tooltip is placed 8 px right of and 28 px above the cursor.
                    tt.Show("Linenr=" + (linenr + 1 > 0 ? (linenr + 1).ToString() : "???") + ", Value=" + (selectedPoint.Series.Points[selectedPoint.PointIndex].YValues[0]).ToString(), mPane, e.Location.X + 8, e.Location.Y - 28);
                }
                else
                {
                    tt.Hide(mPane);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failing move leaves the previous tooltip state.
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        private void mPane_GetToolTipText(object sender, ToolTipEventArgs e)
        {
            if (e.HitTestResult.ChartElementType == ChartElementType.DataPoint)
            {
                DataPoint point = e.HitTestResult.Series.Points[e.HitTestResult.PointIndex];
                e.Text = string.Format("X:\t{0}\nY:\t{1}", point.XValue, point.YValues[0]);
            }
        }

        private void AttachChartControl()
        {
            // Both callbacks passed here have empty bodies.
            mPane.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
        }

        private void ChartCursorSelected(double x, double y)
        {
        }

        private void ChartCursorMoved(double x, double y)
        {
        }

        /// <summary>
        /// Each zoom-in narrows the view around the cursor. The first scroll down after zooming in
        /// widens the view, and a further scroll down resets the zoom.
        /// </summary>
        private void mPane_MouseWheel(object sender, MouseEventArgs e)
        {
            Chart c = (Chart)sender;
            xMin = xAxis.ScaleView.ViewMinimum;
            xMax = xAxis.ScaleView.ViewMaximum;
            yMin = yAxis.ScaleView.ViewMinimum;
            yMax = yAxis.ScaleView.ViewMaximum;
            try
            {
                // Zoomed in: the new window is the cursor value plus or minus the whole current
                // width, which doubles the width and is clamped to 0 and the axis maxima; a
                // 100..200 view with the cursor at 150 becomes 50..250. Setting zoomScale to 1
                // sends the next scroll down to the reset branch.
                if (e.Delta < 0 && zoomScale < 1) // Scrolled down
                {
                    zoomScale = 1;
                    sizeX = xMax - xMin;
                    sizeY = yMax - yMin;
                    posXStart = xAxis.PixelPositionToValue(e.Location.X) - sizeX;
                    posXFinish = xAxis.PixelPositionToValue(e.Location.X) + sizeX;
                    posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                    posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;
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
                else if (e.Delta < 0)
                {
                    // At zoomScale 1 a scroll down returns both axes to their full range.
                    yAxis.ScaleView.ZoomReset();
                    xAxis.ScaleView.ZoomReset();
                }
                else if (e.Delta > 0) // Scrolled up
                {
                    // The window is the cursor value plus or minus a quarter of the current width,
                    // which halves the view without clamping; a 0..400 view with the cursor at 200
                    // becomes 100..300.
                    zoomScale *= 0.25;
                    sizeX = (xMax - xMin) * 0.25;
                    sizeY = (yMax - yMin) * 0.25;
                    posXStart = xAxis.PixelPositionToValue(e.Location.X) - sizeX;
                    posXFinish = xAxis.PixelPositionToValue(e.Location.X) + sizeX;
                    posYStart = yAxis.PixelPositionToValue(e.Location.Y) - sizeY;
                    posYFinish = yAxis.PixelPositionToValue(e.Location.Y) + sizeY;
                    xAxis.ScaleView.Zoom(posXStart, posXFinish);
                    yAxis.ScaleView.Zoom(posYStart, posYFinish);
                }
                // Snaps the scale back to exactly 1 when it is within 0.001 of it.
                if (1 - zoomScale < 0.001)
                {
                    zoomScale = 1;
                }
                c.Update();
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Written by mPane_MouseMove and read by mPane_MouseDown, so it reflects the last position
        /// the mouse moved to.
        /// </summary>
        public HitTestResult selectedPoint { get; set; }
        /// <summary>
        /// Index and original colour of the last point painted red, used to restore that point on
        /// the next click.
        /// </summary>
        public KeyValuePair<int, Color> PointColor { get; set; }
        public HitTestResult PreviousPoint { get; set; }
        private void mPane_MouseDown(object sender, MouseEventArgs e)
        {
            if (selectedPoint.PointIndex >= 0 && selectedPoint.Series != null)
            {
                if (PreviousPoint != null && PreviousPoint.Series != null)
                {
                   // The colour is restored only if the stored index still refers to the previous
                   // point and is inside its series.
                   if (PreviousPoint.PointIndex == PointColor.Key && PreviousPoint.PointIndex < PreviousPoint.Series.Points.Count)
                    {
                        PreviousPoint.Series.Points[PreviousPoint.PointIndex].Color = PointColor.Value;
                    }
                }
                // The original colour is captured before the point is painted red, so it can be
                // restored on the next click.
                PointColor = new KeyValuePair<int, Color>(selectedPoint.PointIndex, selectedPoint.Series.Points[selectedPoint.PointIndex].Color);
                PreviousPoint = selectedPoint;
                selectedPoint.Series.Points[selectedPoint.PointIndex].Color = Color.Red;

                // Unlike the tooltip, the raw list Key is passed here; -1 is passed when the
                // series name is missing from the dataset or the index is past the end of its
                // list.
                int linenr = (mPlotItems.Select(x => selectedPoint.Series.Name == x.Key).Count() > 0 &&
                    selectedPoint.PointIndex >= 0 &&
                    mPlotItems.ContainsKey(selectedPoint.Series.Name) &&
                    mPlotItems[selectedPoint.Series.Name].Value.Count > selectedPoint.PointIndex) ?
                    mPlotItems[selectedPoint.Series.Name].Value[selectedPoint.PointIndex].Key : -1;
                HighLight(linenr);
            }
        }

        private void _HighLight(int index)
        {
            HighLight(index);
        }
        
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Captures the chart at its current on-screen size; this bitmap is what the page
            // handler later scales and prints.
            Bitmap MyChartPanel = new Bitmap(mPane.Width, mPane.Height);
            mPane.DrawToBitmap(MyChartPanel, new Rectangle(0, 0, mPane.Width, mPane.Height));
            PrintDialog pd = new PrintDialog();
            pd.Document = printDocument;
            // Names the print job after the tab text, in the user's Personal folder.
            pd.Document.DocumentName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), mTab.Text + "-PlotGraph.pdf");
            if (pd.ShowDialog() == DialogResult.OK)
            {
                pd.Document = printDocument;
                printDocument.DefaultPageSettings.Landscape = true;
                printDocument.PrintPage += new PrintPageEventHandler((object s, PrintPageEventArgs args) =>
                {
                    Rectangle r = args.MarginBounds;
                    // Fits the bitmap inside the page margins while keeping its aspect ratio. A
                    // 1184x729 image on a 1000x700 margin area is wider (1.62 > 1.43), so the
                    // height becomes 729 / 1184 × 1000 = 615.
                    if (((double)MyChartPanel.Width / MyChartPanel.Height) > ((double)r.Width / (double)r.Height))
                    {
                        r.Height = (int)((double)MyChartPanel.Height / (double)MyChartPanel.Width * r.Width);
                    }
                    else
                    {
                        r.Width = (int)((double)MyChartPanel.Width / (double)MyChartPanel.Height * r.Height);
                    }
                    args.Graphics.DrawImage(MyChartPanel, r);
                });
                // Set the printer to print document.
                printDocument.PrintController = new StandardPrintController();

                // Invole print.
                printDocument.Print();
            }
        }

        private void btnPrintFile_Click(object sender, EventArgs e)
        {
        }

        private void QuickPlotter_Shown(object sender, EventArgs e)
        {
            // Raises the dialog above other windows when it is first shown.
            this.BringToFront();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a fixed dialog in which the bottom panel (Panel2) keeps a fixed height and
        /// holds the buttons, and the top panel receives the chart. A splitter distance of 729 in a
        /// 761 px container leaves about 32 px for the buttons. The print-to-file button is both
        /// hidden and disabled.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuickPlotter));
            this.btnCancel = new Button();
            this.splitContainer1 = new SplitContainer();
            this.btnPrintFile = new Button();
            this.btnPrint = new Button();
            this.printDocument = new PrintDocument();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Right;
            this.btnCancel.Location = new Point(1097, 2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.btnPrintFile);
            this.splitContainer1.Panel2.Controls.Add(this.btnPrint);
            this.splitContainer1.Panel2.Controls.Add(this.btnCancel);
            this.splitContainer1.Size = new Size(1184, 761);
            this.splitContainer1.SplitterDistance = 729;
            this.splitContainer1.TabIndex = 13;
            // 
            // btnPrintFile
            // 
            this.btnPrintFile.Enabled = false;
            this.btnPrintFile.Location = new Point(84, 2);
            this.btnPrintFile.Name = "btnPrintFile";
            this.btnPrintFile.Size = new Size(75, 23);
            this.btnPrintFile.TabIndex = 9;
            this.btnPrintFile.Text = "Print to file";
            this.btnPrintFile.UseVisualStyleBackColor = true;
            this.btnPrintFile.Visible = false;
            this.btnPrintFile.Click += new EventHandler(this.btnPrintFile_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new Point(3, 2);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new Size(75, 23);
            this.btnPrint.TabIndex = 5;
            this.btnPrint.Text = "Print";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            // 
            // QuickPlotter
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1184, 761);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "QuickPlotter";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PlotView";
            this.Shown += new EventHandler(this.QuickPlotter_Shown);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
