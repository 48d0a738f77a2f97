// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono ships it as throwing stubs
// and no registry serves it for net48) and the MSChartExtension helpers: a plain chart renderer
// with the members ChartForm, StatForm, HistoForm and QuickPlotter call. It holds chart areas,
// series, points and legends, binds a DataTable by XValueMember/YValueMembers, hit-tests points,
// and draws points/lines, columns/bars and pie slices plainly with GDI+.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// This stub lists only some of the real SeriesChartType values; Spline, Area, StepLine, Radar,
    /// Polar and others are absent.
    /// </summary>
    public enum SeriesChartType { Point, FastPoint, Bubble, Line, Bar, StackedBar, StackedBar100, Column, StackedColumn, StackedColumn100, StackedArea, Pie, Doughnut, Stock, Candlestick, RangeBar, RangeColumn, Funnel, Pyramid }
    public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross, Star4, Star5, Star6, Star10 }
    /// <summary>
    /// Only Auto here, unlike the real ChartValueType, which also has Double, Int32, String,
    /// DateTime and more; Series.XValueType is stored and never read in this stub.
    /// </summary>
    public enum ChartValueType { Auto }
    public enum GradientStyle { TopBottom }
    public enum BorderSkinStyle { None, Emboss, Raised, Sunken }
    public enum TextAntiAliasingQuality { Normal, High, SystemDefault }
    public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }
    /// <summary>
    /// Only Auto here; the real DateTimeIntervalType also has Number, Years, Months, Days, Hours
    /// and finer units, and Axis.IntervalType is stored but never read by this stub's painting.
    /// </summary>
    public enum DateTimeIntervalType { Auto }
    /// <summary>
    /// Two values only; every value other than None paints the OutlinedDiamond hatch here, whereas
    /// the real enumeration has many hatch patterns and each paints its own.
    /// </summary>
    public enum ChartHatchStyle { None, OutlinedDiamond }
    /// <summary>
    /// HitTest in this stub reports only these three kinds, while the real control also reports
    /// axes, titles, legend items, gridlines and other elements.
    /// </summary>
    public enum ChartElementType { Nothing, PlottingArea, DataPoint }

    /// <summary>A rectangle in percent of the parent element.</summary>
    public class ElementPosition
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public RectangleF ToRectangleF()
        {
            return new RectangleF(X, Y, Width, Height);
        }
    }

    public class BorderSkin
    {
        public BorderSkinStyle SkinStyle { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
    }

    public class SmartLabelStyle
    {
        public bool Enabled { get; set; } = true;
    }

    public class LabelStyle
    {
        public string Format { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
    }

    public class Grid
    {
        public Color LineColor { get; set; } = Color.LightGray;
    }

    public class AxisScrollBar
    {
        public bool Enabled { get; set; } = true;
    }

    public class Cursor
    {
        public bool AutoScroll { get; set; } = true;
    }

    /// <summary>The shown part of an axis: the whole data range unless zoomed.</summary>
    public class AxisScaleView
    {
        private readonly Axis mAxis;
        private readonly Stack<Tuple<double, double>> mHistory = new Stack<Tuple<double, double>>();

        internal AxisScaleView(Axis axis)
        {
            mAxis = axis;
        }

        public bool Zoomable { get; set; } = true;
        internal double? Min { get; set; }
        internal double? Max { get; set; }

        public double ViewMinimum => Min ?? mAxis.Minimum;
        public double ViewMaximum => Max ?? mAxis.Maximum;

        public void Zoom(double from, double to)
        {
            if (!Zoomable || to <= from)
            {
                return;
            }
            mHistory.Push(Tuple.Create(ViewMinimum, ViewMaximum));
            Min = from;
            Max = to;
            mAxis.Invalidate();
        }

        public void ZoomReset()
        {
            ZoomReset(1);
        }

        /// <summary>Undoes the given number of zoom steps; 0 undoes all of them.</summary>
        public void ZoomReset(int steps)
        {
            if (steps <= 0 || steps >= mHistory.Count)
            {
                mHistory.Clear();
                Min = null;
                Max = null;
            }
            else
            {
                Tuple<double, double> view = null;
                for (int i = 0; i < steps; i++)
                {
                    view = mHistory.Pop();
                }
                Min = view.Item1;
                Max = view.Item2;
            }
            mAxis.Invalidate();
        }
    }

    public class Axis
    {
        private double? mMinimum;
        private double? mMaximum;
        internal ChartArea Area;
        internal bool IsX;
        internal double DataMin;
        internal double DataMax = 1;
        internal float PixelFrom;
        internal float PixelTo = 1;

        internal Axis(bool isX)
        {
            IsX = isX;
            ScaleView = new AxisScaleView(this);
        }

        public AxisScaleView ScaleView { get; }
        /// <summary>
        /// The scroll bar and the area cursors are stored only; this stub draws no scroll bar and
        /// no cursor lines, unlike the real control.
        /// </summary>
        public AxisScrollBar ScrollBar { get; } = new AxisScrollBar();
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Grid MajorGrid { get; } = new Grid();
        public bool IsLogarithmic { get; set; }
        public bool IsReversed { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;

        public double Minimum
        {
            get { return mMinimum ?? DataMin; }
            set { mMinimum = double.IsNaN(value) ? (double?)null : value; }
        }

        public double Maximum
        {
            get { return mMaximum ?? DataMax; }
            set { mMaximum = double.IsNaN(value) ? (double?)null : value; }
        }

        internal void Invalidate()
        {
            Area?.Chart?.Invalidate();
        }

        /// <summary>
        /// On a logarithmic axis this stub clamps zero and negative values to 1e-9, while the real
        /// chart throws when a logarithmic axis meets zero or negative data.
        /// </summary>
        private double Scale(double v)
        {
            return IsLogarithmic ? Math.Log10(Math.Max(v, 1e-9)) : v;
        }

        /// <summary>The pixel of a value on the last drawn layout.</summary>
        public double ValueToPixelPosition(double value)
        {
            double min = Scale(ScaleView.ViewMinimum), max = Scale(ScaleView.ViewMaximum);
            double t = max > min ? (Scale(value) - min) / (max - min) : 0.5;
            if (IsReversed)
            {
                t = 1 - t;
            }
            return PixelFrom + t * (PixelTo - PixelFrom);
        }

        /// <summary>The value at a pixel of the last drawn layout.</summary>
        public double PixelPositionToValue(double position)
        {
            double t = PixelTo != PixelFrom ? (position - PixelFrom) / (PixelTo - PixelFrom) : 0;
            if (IsReversed)
            {
                t = 1 - t;
            }
            double min = Scale(ScaleView.ViewMinimum), max = Scale(ScaleView.ViewMaximum);
            double v = min + t * (max - min);
            return IsLogarithmic ? Math.Pow(10, v) : v;
        }
    }

    public class ChartArea
    {
        public ChartArea() : this("ChartArea" + Guid.NewGuid().ToString("N").Substring(0, 4)) { }

        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis(true) { Area = this };
            AxisY = new Axis(false) { Area = this };
        }

        public string Name { get; set; }
        public Chart Chart { get; internal set; }
        public Color BackColor { get; set; } = Color.White;
        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();
        public ElementPosition Position { get; } = new ElementPosition();
        public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
    }

    public class DataPoint
    {
        private readonly Dictionary<string, string> mCustom = new Dictionary<string, string>();

        public DataPoint() { }

        public DataPoint(double x, double y)
        {
            XValue = x;
            YValues = new[] { y };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; } = new double[1];
        public Color Color { get; set; } = Color.Empty;
        public string Label { get; set; } = string.Empty;
        public int LabelAngle { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
        public ChartHatchStyle BackHatchStyle { get; set; }
        public string AxisLabel { get; set; } = string.Empty;

        public string this[string name]
        {
            get { return mCustom.TryGetValue(name, out var v) ? v : null; }
            set { mCustom[name] = value; }
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal Series Owner;

        public int AddXY(object x, params object[] y)
        {
            double xv;
            string axisLabel = string.Empty;
            if (x is string s && !double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out xv))
            {
                xv = Count + 1;
                axisLabel = s;
            }
            else
            {
                xv = ToDouble(x);
            }
            var point = new DataPoint { XValue = xv, YValues = y.Select(ToDouble).ToArray(), AxisLabel = axisLabel };
            Add(point);
            return Count - 1;
        }

        internal static double ToDouble(object o)
        {
            if (o == null || o is DBNull)
            {
                return double.NaN;
            }
            if (o is DateTime d)
            {
                return d.ToOADate();
            }
            if (o is string s)
            {
                return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : double.NaN;
            }
            return Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        public DataPoint FindMaxByValue()
        {
            return this.Where(p => p.YValues.Length > 0).OrderByDescending(p => p.YValues[0]).FirstOrDefault();
        }

        public DataPoint FindMinByValue()
        {
            return this.Where(p => p.YValues.Length > 0).OrderBy(p => p.YValues[0]).FirstOrDefault();
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            Owner?.Chart?.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Owner?.Chart?.Invalidate();
        }
    }

    public class Series
    {
        public Series() : this("Series" + Guid.NewGuid().ToString("N").Substring(0, 4)) { }

        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection { Owner = this };
        }

        public string Name { get; set; }
        public Chart Chart { get; internal set; }
        public string ChartArea { get; set; } = string.Empty;
        public string Legend { get; set; } = string.Empty;
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public MarkerStyle MarkerStyle { get; set; } = MarkerStyle.None;
        public int MarkerSize { get; set; } = 5;
        public string XValueMember { get; set; } = string.Empty;
        public string YValueMembers { get; set; } = string.Empty;
        public ChartValueType XValueType { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsValueShownAsLabel { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
        public Color Color { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Empty;
        public string LabelFormat { get; set; } = string.Empty;
        public SmartLabelStyle SmartLabelStyle { get; } = new SmartLabelStyle();
        public DataPointCollection Points { get; }
    }

    public class Legend
    {
        public Legend() : this("Legend" + Guid.NewGuid().ToString("N").Substring(0, 4)) { }

        public Legend(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public Color BackColor { get; set; } = Color.Transparent;
    }

    public class Title
    {
        public string Text { get; set; }
    }

    /// <summary>A collection of named chart elements; Add(string) makes a new one with that name.</summary>
    public class NamedCollection<T> : Collection<T> where T : class
    {
        private readonly Func<string, T> mFactory;
        private readonly Func<T, string> mName;
        private readonly Action<T> mAttach;

        internal NamedCollection(Func<string, T> factory, Func<T, string> name, Action<T> attach)
        {
            mFactory = factory;
            mName = name;
            mAttach = attach;
        }

        /// <summary>
        /// Adds without checking the name, so two elements may share one name here; the real
        /// collection throws ArgumentException when an element of that name already exists.
        /// </summary>
        public T Add(string name)
        {
            var item = mFactory(name);
            Add(item);
            return item;
        }

        public T FindByName(string name)
        {
            return this.FirstOrDefault(x => mName(x) == name);
        }

        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (mName(this[i]) == name)
                {
                    return i;
                }
            }
            return -1;
        }

        public T this[string name]
        {
            get
            {
                var item = FindByName(name);
                if (item == null)
                {
                    throw new ArgumentException("No element named " + name);
                }
                return item;
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            mAttach(item);
        }
    }

    public class HitTestResult
    {
        public ChartElementType ChartElementType { get; set; } = ChartElementType.Nothing;
        public Series Series { get; set; }
        public int PointIndex { get; set; } = -1;
        public ChartArea ChartArea { get; set; }
    }

    public class ToolTipEventArgs : EventArgs
    {
        public ToolTipEventArgs(int x, int y, string text, HitTestResult result)
        {
            X = x;
            Y = y;
            Text = text;
            HitTestResult = result;
        }

        public int X { get; }
        public int Y { get; }
        public string Text { get; set; }
        public HitTestResult HitTestResult { get; }
    }

    /// <summary>Writes the series and points of a chart to a stream and reads them back into another chart.</summary>
    public class ChartSerializer
    {
        private readonly Chart mChart;

        internal ChartSerializer(Chart chart)
        {
            mChart = chart;
        }

        /// <summary>
        /// Writes only area and legend names, series name, area, legend, type, marker and colour,
        /// and the points, in its own XML, unlike the real serializer, which writes the chart
        /// properties chosen by its Content and SerializableContent settings.
        /// </summary>
        public void Save(Stream stream)
        {
            mChart.BindData();
            var root = new XElement("Chart",
                mChart.ChartAreas.Select(a => new XElement("ChartArea", new XAttribute("Name", a.Name))),
                mChart.Legends.Select(l => new XElement("Legend", new XAttribute("Name", l.Name))),
                mChart.Series.Select(s => new XElement("Series",
                    new XAttribute("Name", s.Name), new XAttribute("ChartArea", s.ChartArea), new XAttribute("Legend", s.Legend),
                    new XAttribute("ChartType", s.ChartType), new XAttribute("MarkerStyle", s.MarkerStyle), new XAttribute("Color", s.Color.ToArgb()),
                    s.Points.Select(p => new XElement("Point", new XAttribute("X", p.XValue.ToString("R", CultureInfo.InvariantCulture)),
                        new XAttribute("Y", string.Join(";", p.YValues.Select(y => y.ToString("R", CultureInfo.InvariantCulture)))),
                        new XAttribute("Color", p.Color.ToArgb()), new XAttribute("Label", p.Label ?? string.Empty))))));
            root.Save(stream);
        }

        public void Load(Stream stream)
        {
            var root = XElement.Load(stream);
            mChart.ChartAreas.Clear();
            mChart.Legends.Clear();
            mChart.Series.Clear();
            foreach (var a in root.Elements("ChartArea"))
            {
                mChart.ChartAreas.Add((string)a.Attribute("Name"));
            }
            foreach (var l in root.Elements("Legend"))
            {
                mChart.Legends.Add((string)l.Attribute("Name"));
            }
            foreach (var s in root.Elements("Series"))
            {
                var series = mChart.Series.Add((string)s.Attribute("Name"));
                series.ChartArea = (string)s.Attribute("ChartArea");
                series.Legend = (string)s.Attribute("Legend");
                series.ChartType = (SeriesChartType)Enum.Parse(typeof(SeriesChartType), (string)s.Attribute("ChartType"));
                series.MarkerStyle = (MarkerStyle)Enum.Parse(typeof(MarkerStyle), (string)s.Attribute("MarkerStyle"));
                series.Color = Color.FromArgb((int)s.Attribute("Color"));
                foreach (var p in s.Elements("Point"))
                {
                    series.Points.Add(new DataPoint
                    {
                        XValue = double.Parse((string)p.Attribute("X"), CultureInfo.InvariantCulture),
                        YValues = ((string)p.Attribute("Y")).Split(';').Select(y => double.Parse(y, CultureInfo.InvariantCulture)).ToArray(),
                        Color = Color.FromArgb((int)p.Attribute("Color")),
                        Label = (string)p.Attribute("Label")
                    });
                }
            }
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        /// <summary>
        /// Series without a colour take these in turn here, which are not the colours of the real
        /// default BrightPastel palette.
        /// </summary>
        private static readonly Color[] Palette = { Color.SteelBlue, Color.OrangeRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Sienna, Color.HotPink, Color.Gray, Color.Olive, Color.Teal };
        private object mDataSource;
        private bool mBound;
        private readonly List<Tuple<RectangleF, Series, int>> mHitAreas = new List<Tuple<RectangleF, Series, int>>();

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            ChartAreas = new NamedCollection<ChartArea>(n => new ChartArea(n), a => a.Name, a => { a.Chart = this; Invalidate(); });
            Series = new NamedCollection<Series>(n => new Series(n), s => s.Name, s =>
            {
                s.Chart = this;
                if (string.IsNullOrEmpty(s.ChartArea) && ChartAreas.Count > 0)
                {
                    s.ChartArea = ChartAreas[0].Name;
                }
                Invalidate();
            });
            Legends = new NamedCollection<Legend>(n => new Legend(n), l => l.Name, l => Invalidate());
            Titles = new Collection<Title>();
            Serializer = new ChartSerializer(this);
            BackColor = Color.White;
        }

        public NamedCollection<ChartArea> ChartAreas { get; }
        public NamedCollection<Series> Series { get; }
        public NamedCollection<Legend> Legends { get; }
        public Collection<Title> Titles { get; }
        public ChartSerializer Serializer { get; }
        /// <summary>
        /// BorderSkin, BackGradientStyle and TextAntiAliasingQuality are stored only; this stub's
        /// painting never reads them, while the real control applies them.
        /// </summary>
        public BorderSkin BorderSkin { get; set; } = new BorderSkin();
        public GradientStyle BackGradientStyle { get; set; }
        public TextAntiAliasingQuality TextAntiAliasingQuality { get; set; }
        public bool SuppressExceptions { get; set; }

        /// <summary>A DataTable whose columns the series name in XValueMember/YValueMembers; bound at the next paint.</summary>
        public object DataSource
        {
            get { return mDataSource; }
            set
            {
                mDataSource = value;
                mBound = false;
                Invalidate();
            }
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout();
        }

        /// <summary>
        /// Clears the minimum and maximum of every axis, including values the caller set, while the
        /// real method resets only values the chart calculated itself.
        /// </summary>
        public void ResetAutoValues()
        {
            foreach (var area in ChartAreas)
            {
                area.AxisX.Minimum = double.NaN;
                area.AxisX.Maximum = double.NaN;
                area.AxisY.Minimum = double.NaN;
                area.AxisY.Maximum = double.NaN;
            }
            Invalidate();
        }

        /// <summary>Fills the series that name data members from the bound table.</summary>
        internal void BindData()
        {
            if (mBound)
            {
                return;
            }
            mBound = true;
            var table = mDataSource as DataTable ?? (mDataSource as DataView)?.Table;
            if (table == null)
            {
                return;
            }
            foreach (var series in Series.Where(s => !string.IsNullOrEmpty(s.YValueMembers)))
            {
                var yColumns = series.YValueMembers.Split(',').Select(c => c.Trim()).Where(table.Columns.Contains).ToArray();
                if (yColumns.Length == 0)
                {
                    continue;
                }
                bool hasX = !string.IsNullOrEmpty(series.XValueMember) && table.Columns.Contains(series.XValueMember);
                series.Points.Clear();
                foreach (DataRow row in table.Rows)
                {
                    if (yColumns.Any(c => row[c] == null || row[c] is DBNull))
                    {
                        continue;
                    }
                    series.Points.AddXY(hasX ? row[series.XValueMember] : series.Points.Count + 1, yColumns.Select(c => row[c]).ToArray());
                }
            }
        }

        private ChartArea AreaOf(Series s)
        {
            return ChartAreas.FindByName(s.ChartArea) ?? (ChartAreas.Count > 0 ? ChartAreas[0] : null);
        }

        private static bool IsPie(SeriesChartType t)
        {
            return t == SeriesChartType.Pie || t == SeriesChartType.Doughnut || t == SeriesChartType.Funnel || t == SeriesChartType.Pyramid;
        }

        private static bool IsBar(SeriesChartType t)
        {
            return t == SeriesChartType.Bar || t == SeriesChartType.StackedBar || t == SeriesChartType.StackedBar100 || t == SeriesChartType.RangeBar;
        }

        private static bool IsColumn(SeriesChartType t)
        {
            return t == SeriesChartType.Column || t == SeriesChartType.StackedColumn || t == SeriesChartType.StackedColumn100 || t == SeriesChartType.RangeColumn || t == SeriesChartType.Candlestick || t == SeriesChartType.Stock;
        }

        private Color ColorOf(Series s, int index)
        {
            return s.Color.IsEmpty ? Palette[index % Palette.Length] : s.Color;
        }

        /// <summary>
        /// Looks only at rectangles recorded by the last paint and at the plot of the first area,
        /// so it finds nothing before the first paint and never reports axes, legends or titles as
        /// the real control does.
        /// </summary>
        public HitTestResult HitTest(int x, int y)
        {
            var result = new HitTestResult();
            foreach (var hit in mHitAreas)
            {
                if (hit.Item1.Contains(x, y))
                {
                    result.ChartElementType = ChartElementType.DataPoint;
                    result.Series = hit.Item2;
                    result.PointIndex = hit.Item3;
                    result.ChartArea = AreaOf(hit.Item2);
                    return result;
                }
            }
            if (ChartAreas.Count > 0)
            {
                var area = ChartAreas[0];
                var plot = PlotRectangle(area);
                if (plot.Contains(x, y))
                {
                    result.ChartElementType = ChartElementType.PlottingArea;
                    result.ChartArea = area;
                }
            }
            return result;
        }

        private RectangleF AreaRectangle(ChartArea area)
        {
            var p = area.Position;
            return new RectangleF(ClientSize.Width * p.X / 100f, ClientSize.Height * p.Y / 100f, ClientSize.Width * p.Width / 100f, ClientSize.Height * p.Height / 100f);
        }

        private RectangleF PlotRectangle(ChartArea area)
        {
            var a = AreaRectangle(area);
            var p = area.InnerPlotPosition;
            return new RectangleF(a.X + a.Width * p.X / 100f, a.Y + a.Height * p.Y / 100f, a.Width * p.Width / 100f, a.Height * p.Height / 100f);
        }

        /// <summary>
        /// Overwrites Position and InnerPlotPosition of every area on each paint, so positions a
        /// caller sets never take effect here, unlike the real control, which keeps positions that
        /// are not set to Auto.
        /// </summary>
        private void Layout(Graphics g)
        {
            var visible = Series.Where(s => s.Enabled).ToList();
            bool legend = Legends.Count > 0 && visible.Any(s => s.IsVisibleInLegend);
            float legendWidth = legend ? Math.Min(ClientSize.Width / 3f, 40 + visible.Select(s => g.MeasureString(s.Name, Font).Width).DefaultIfEmpty(0).Max()) : 0;
            float titleHeight = Titles.Count > 0 ? Font.Height * Titles.Count + 4 : 0;
            int n = Math.Max(1, ChartAreas.Count);
            float areaWidth = ClientSize.Width - legendWidth;
            float each = (ClientSize.Height - titleHeight) / n;
            for (int i = 0; i < ChartAreas.Count; i++)
            {
                var area = ChartAreas[i];
                area.Position.X = 0;
                area.Position.Y = ClientSize.Height > 0 ? 100f * (titleHeight + i * each) / ClientSize.Height : 0;
                area.Position.Width = ClientSize.Width > 0 ? 100f * areaWidth / ClientSize.Width : 100;
                area.Position.Height = ClientSize.Height > 0 ? 100f * each / ClientSize.Height : 100;
                float left = 60, bottom = 30, top = 10, right = 15;
                area.InnerPlotPosition.X = areaWidth > 0 ? 100f * left / areaWidth : 0;
                area.InnerPlotPosition.Y = each > 0 ? 100f * top / each : 0;
                area.InnerPlotPosition.Width = areaWidth > 0 ? Math.Max(0, 100f * (areaWidth - left - right) / areaWidth) : 100;
                area.InnerPlotPosition.Height = each > 0 ? Math.Max(0, 100f * (each - top - bottom) / each) : 100;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.Clear(BackColor);
            mHitAreas.Clear();
            try
            {
                BindData();
                Layout(g);
                float ty = 2;
                foreach (var title in Titles)
                {
                    var size = g.MeasureString(title.Text ?? string.Empty, Font);
                    g.DrawString(title.Text ?? string.Empty, Font, Brushes.Black, (ClientSize.Width - size.Width) / 2, ty);
                    ty += Font.Height;
                }
                var visible = Series.Where(s => s.Enabled).ToList();
                foreach (var area in ChartAreas)
                {
                    var inArea = visible.Where(s => AreaOf(s) == area).ToList();
                    if (inArea.Count > 0 && IsPie(inArea[0].ChartType))
                    {
                        DrawPie(g, area, inArea[0]);
                    }
                    else
                    {
                        DrawXY(g, area, inArea);
                    }
                }
                DrawLegend(g, visible);
            }
            catch (Exception ex)
            {
                // Paint never lets an exception out in this stub: the message is drawn in red
                // unless SuppressExceptions is set, whereas the real control throws when
                // SuppressExceptions is false.
                if (!SuppressExceptions)
                {
                    g.DrawString(ex.Message, Font, Brushes.Red, 2, 2);
                }
            }
        }

        /// <summary>
        /// One list is drawn to the right of the first area for all visible series, ignoring
        /// Legend.Enabled, BackColor and each series' Legend name, while the real control hides
        /// disabled legends and draws each named legend with its own series.
        /// </summary>
        private void DrawLegend(Graphics g, List<Series> visible)
        {
            if (Legends.Count == 0)
            {
                return;
            }
            var entries = new List<Tuple<string, Color>>();
            if (visible.Count > 0 && IsPie(visible[0].ChartType))
            {
                var s = visible[0];
                for (int i = 0; i < s.Points.Count; i++)
                {
                    if (s.Points[i].IsVisibleInLegend)
                    {
                        string label = string.IsNullOrEmpty(s.Points[i].AxisLabel) ? (string.IsNullOrEmpty(s.Points[i].Label) ? s.Points[i].XValue.ToString(CultureInfo.CurrentCulture) : PointLabel(s, s.Points[i])) : s.Points[i].AxisLabel;
                        entries.Add(Tuple.Create(label, s.Points[i].Color.IsEmpty ? Palette[i % Palette.Length] : s.Points[i].Color));
                    }
                }
            }
            else
            {
                for (int i = 0; i < visible.Count; i++)
                {
                    if (visible[i].IsVisibleInLegend)
                    {
                        entries.Add(Tuple.Create(visible[i].Name, ColorOf(visible[i], i)));
                    }
                }
            }
            float x = ChartAreas.Count > 0 ? AreaRectangle(ChartAreas[0]).Right + 5 : 5;
            float y = 15;
            foreach (var entry in entries)
            {
                using (var brush = new SolidBrush(entry.Item2))
                {
                    g.FillRectangle(brush, x, y + 2, 12, Font.Height - 4);
                }
                g.DrawString(entry.Item1, Font, Brushes.Black, x + 16, y);
                y += Font.Height + 2;
            }
        }

        /// <summary>
        /// Doughnut, Funnel and Pyramid are all drawn as this plain pie here; the real control
        /// draws a ring with a hole, a funnel and a pyramid.
        /// </summary>
        private void DrawPie(Graphics g, ChartArea area, Series s)
        {
            var plot = PlotRectangle(area);
            float d = Math.Min(plot.Width, plot.Height);
            if (d <= 0)
            {
                return;
            }
            var circle = new RectangleF(plot.X + (plot.Width - d) / 2, plot.Y + (plot.Height - d) / 2, d, d);
            double total = s.Points.Where(p => p.YValues.Length > 0 && p.YValues[0] > 0).Sum(p => p.YValues[0]);
            if (total <= 0)
            {
                return;
            }
            float start = -90;
            for (int i = 0; i < s.Points.Count; i++)
            {
                var p = s.Points[i];
                if (p.YValues.Length == 0 || p.YValues[0] <= 0)
                {
                    continue;
                }
                float sweep = (float)(360 * p.YValues[0] / total);
                Color c = p.Color.IsEmpty ? Palette[i % Palette.Length] : p.Color;
                using (var brush = p.BackHatchStyle != ChartHatchStyle.None ? (Brush)new Drawing.Drawing2D.HatchBrush(Drawing.Drawing2D.HatchStyle.OutlinedDiamond, Color.White, c) : new SolidBrush(c))
                {
                    g.FillPie(brush, circle.X, circle.Y, circle.Width, circle.Height, start, sweep);
                }
                g.DrawPie(Pens.White, circle.X, circle.Y, circle.Width, circle.Height, start, sweep);
                double mid = (start + sweep / 2) * Math.PI / 180;
                var center = new PointF(circle.X + d / 2, circle.Y + d / 2);
                string label = PointLabel(s, p);
                if (!string.IsNullOrEmpty(label))
                {
                    var size = g.MeasureString(label, Font);
                    g.DrawString(label, Font, Brushes.Black, center.X + (float)Math.Cos(mid) * d / 3 - size.Width / 2, center.Y + (float)Math.Sin(mid) * d / 3 - size.Height / 2);
                }
                var hit = new RectangleF(center.X + (float)Math.Cos(mid) * d / 4 - 10, center.Y + (float)Math.Sin(mid) * d / 4 - 10, 20, 20);
                mHitAreas.Add(Tuple.Create(hit, s, i));
                start += sweep;
            }
        }

        /// <summary>
        /// Replaces only #PERCENT, #PERCENT{P2}, #VALY, #VALX and #VAL; the real chart also knows
        /// keywords such as #SERIESNAME, #INDEX, #AXISLABEL and #TOTAL, and takes any format in
        /// braces, as in #VALY{N2}.
        /// </summary>
        private string PointLabel(Series s, DataPoint p)
        {
            string label = p.Label;
            if (string.IsNullOrEmpty(label) && s.IsValueShownAsLabel && p.YValues.Length > 0)
            {
                label = p.YValues[0].ToString(string.IsNullOrEmpty(s.LabelFormat) ? "G" : s.LabelFormat, CultureInfo.CurrentCulture);
            }
            if (!string.IsNullOrEmpty(label) && label.Contains("#"))
            {
                double total = s.Points.Where(x => x.YValues.Length > 0).Sum(x => Math.Abs(x.YValues[0]));
                double y = p.YValues.Length > 0 ? p.YValues[0] : 0;
                label = label.Replace("#PERCENT{P2}", (total > 0 ? y / total : 0).ToString("P2", CultureInfo.CurrentCulture))
                             .Replace("#PERCENT", (total > 0 ? y / total : 0).ToString("P", CultureInfo.CurrentCulture))
                             .Replace("#VALY", y.ToString(CultureInfo.CurrentCulture))
                             .Replace("#VALX", p.XValue.ToString(CultureInfo.CurrentCulture))
                             .Replace("#VAL", y.ToString(CultureInfo.CurrentCulture));
            }
            return label;
        }

        private void DrawXY(Graphics g, ChartArea area, List<Series> inArea)
        {
            var plot = PlotRectangle(area);
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }
            var points = inArea.SelectMany(s => s.Points).Where(p => p.YValues.Length > 0 && !double.IsNaN(p.YValues[0])).ToList();
            bool horizontal = inArea.Any(s => IsBar(s.ChartType));
            double xmin = points.Count > 0 ? points.Min(p => p.XValue) : 0, xmax = points.Count > 0 ? points.Max(p => p.XValue) : 1;
            double ymin = points.Count > 0 ? Math.Min(0, points.Min(p => p.YValues[0])) : 0, ymax = points.Count > 0 ? points.Max(p => p.YValues[0]) : 1;
            if (inArea.Any(s => IsColumn(s.ChartType) || IsBar(s.ChartType)))
            {
                xmin -= 0.5;
                xmax += 0.5;
            }
            if (xmax <= xmin) { xmax = xmin + 1; }
            if (ymax <= ymin) { ymax = ymin + 1; }
            area.AxisX.DataMin = xmin;
            area.AxisX.DataMax = xmax;
            area.AxisY.DataMin = ymin;
            area.AxisY.DataMax = ymax;
            if (horizontal)
            {
                area.AxisX.PixelFrom = plot.Bottom; area.AxisX.PixelTo = plot.Top;
                area.AxisY.PixelFrom = plot.Left; area.AxisY.PixelTo = plot.Right;
            }
            else
            {
                area.AxisX.PixelFrom = plot.Left; area.AxisX.PixelTo = plot.Right;
                area.AxisY.PixelFrom = plot.Bottom; area.AxisY.PixelTo = plot.Top;
            }
            using (var back = new SolidBrush(area.BackColor))
            {
                g.FillRectangle(back, plot);
            }
            DrawGrid(g, area, plot, horizontal);
            var clip = g.Clip;
            g.SetClip(plot);
            // Each column or bar series gets its own slot beside the others, so stacked and 100%
            // stacked types are drawn side by side rather than stacked as in the real control, and
            // Stock, Candlestick and range types draw one column from zero to the first Y value
            // instead of using their several Y values.
            int bars = inArea.Count(s => IsColumn(s.ChartType) || IsBar(s.ChartType));
            int barIndex = 0;
            for (int si = 0; si < inArea.Count; si++)
            {
                var s = inArea[si];
                Color color = ColorOf(s, Series.IndexOf(s));
                if (IsColumn(s.ChartType) || IsBar(s.ChartType))
                {
                    DrawBars(g, area, s, color, barIndex++, bars, horizontal);
                }
                else
                {
                    DrawLine(g, area, s, color);
                }
            }
            g.Clip = clip;
            using (var axisPen = new Pen(area.AxisX.LineColor))
            {
                g.DrawLine(axisPen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                g.DrawLine(axisPen, plot.Left, plot.Top, plot.Left, plot.Bottom);
            }
        }

        private void DrawGrid(Graphics g, ChartArea area, RectangleF plot, bool horizontal)
        {
            for (int i = 0; i <= 4; i++)
            {
                double xv = area.AxisX.ScaleView.ViewMinimum + i * (area.AxisX.ScaleView.ViewMaximum - area.AxisX.ScaleView.ViewMinimum) / 4;
                double yv = area.AxisY.ScaleView.ViewMinimum + i * (area.AxisY.ScaleView.ViewMaximum - area.AxisY.ScaleView.ViewMinimum) / 4;
                float xp = (float)area.AxisX.ValueToPixelPosition(xv);
                float yp = (float)area.AxisY.ValueToPixelPosition(yv);
                using (var gridPen = new Pen(area.AxisY.MajorGrid.LineColor) { DashStyle = area.AxisY.LineDashStyle == ChartDashStyle.Dot ? Drawing.Drawing2D.DashStyle.Dot : Drawing.Drawing2D.DashStyle.Solid })
                {
                    if (horizontal)
                    {
                        g.DrawLine(gridPen, yp, plot.Top, yp, plot.Bottom);
                        g.DrawString(Format(yv, area.AxisY), Font, Brushes.Black, yp - 10, plot.Bottom + 2);
                        g.DrawString(Format(xv, area.AxisX), Font, Brushes.Black, 2, xp - Font.Height / 2);
                    }
                    else
                    {
                        g.DrawLine(gridPen, plot.Left, yp, plot.Right, yp);
                        g.DrawString(Format(yv, area.AxisY), Font, Brushes.Black, 2, yp - Font.Height / 2);
                        if (area.AxisX.LabelStyle.Enabled)
                        {
                            g.DrawString(Format(xv, area.AxisX), Font, Brushes.Black, xp - 10, plot.Bottom + 2);
                        }
                    }
                }
            }
        }

        private static string Format(double v, Axis axis)
        {
            return string.IsNullOrEmpty(axis.LabelStyle.Format) ? Math.Round(v, 2).ToString(CultureInfo.CurrentCulture) : v.ToString(axis.LabelStyle.Format, CultureInfo.CurrentCulture);
        }

        private void DrawBars(Graphics g, ChartArea area, Series s, Color color, int index, int count, bool horizontal)
        {
            float slot = (float)Math.Abs(area.AxisX.ValueToPixelPosition(1) - area.AxisX.ValueToPixelPosition(0));
            float width = Math.Max(2, slot * 0.8f / Math.Max(1, count));
            for (int i = 0; i < s.Points.Count; i++)
            {
                var p = s.Points[i];
                if (p.YValues.Length == 0 || double.IsNaN(p.YValues[0]))
                {
                    continue;
                }
                float xc = (float)area.AxisX.ValueToPixelPosition(p.XValue) - slot * 0.4f + index * width;
                float y0 = (float)area.AxisY.ValueToPixelPosition(0);
                float y1 = (float)area.AxisY.ValueToPixelPosition(p.YValues[0]);
                var rect = horizontal
                    ? new RectangleF(Math.Min(y0, y1), xc - width, Math.Abs(y1 - y0), width)
                    : new RectangleF(xc, Math.Min(y0, y1), width, Math.Abs(y1 - y0));
                Color c = p.Color.IsEmpty ? color : p.Color;
                using (var brush = p.BackHatchStyle != ChartHatchStyle.None ? (Brush)new Drawing.Drawing2D.HatchBrush(Drawing.Drawing2D.HatchStyle.OutlinedDiamond, Color.White, c) : new SolidBrush(c))
                {
                    g.FillRectangle(brush, rect);
                }
                string label = PointLabel(s, p);
                if (!string.IsNullOrEmpty(label))
                {
                    g.DrawString(label, Font, Brushes.Black, rect.X, rect.Y - Font.Height);
                }
                mHitAreas.Add(Tuple.Create(rect, s, i));
            }
        }

        private void DrawLine(Graphics g, ChartArea area, Series s, Color color)
        {
            var pts = new List<PointF>();
            for (int i = 0; i < s.Points.Count; i++)
            {
                var p = s.Points[i];
                if (p.YValues.Length == 0 || double.IsNaN(p.YValues[0]))
                {
                    continue;
                }
                var pt = new PointF((float)area.AxisX.ValueToPixelPosition(p.XValue), (float)area.AxisY.ValueToPixelPosition(p.YValues[0]));
                pts.Add(pt);
                float m = Math.Max(3, s.MarkerSize);
                mHitAreas.Add(Tuple.Create(new RectangleF(pt.X - m, pt.Y - m, 2 * m, 2 * m), s, i));
                // Bubble points take MarkerSize here and ignore a second Y value, which the real
                // chart uses as the bubble size.
                bool marker = s.MarkerStyle != MarkerStyle.None || s.ChartType == SeriesChartType.Point || s.ChartType == SeriesChartType.FastPoint || s.ChartType == SeriesChartType.Bubble;
                if (marker)
                {
                    using (var brush = new SolidBrush(p.Color.IsEmpty ? color : p.Color))
                    {
                        // Only Square and Cross are drawn square and every other style as a
                        // circle, while the real chart draws each marker style with its own shape.
                        if (s.MarkerStyle == MarkerStyle.Square || s.MarkerStyle == MarkerStyle.Cross)
                        {
                            g.FillRectangle(brush, pt.X - m / 2, pt.Y - m / 2, m, m);
                        }
                        else
                        {
                            g.FillEllipse(brush, pt.X - m / 2, pt.Y - m / 2, m, m);
                        }
                    }
                }
            }
            bool line = s.ChartType != SeriesChartType.Point && s.ChartType != SeriesChartType.FastPoint && s.ChartType != SeriesChartType.Bubble;
            if (line && pts.Count > 1)
            {
                using (var pen = new Pen(color, 1.5f))
                {
                    g.DrawLines(pen, pts.ToArray());
                }
            }
        }
    }

    /// <summary>Zoom with a dragged rectangle and the wheel, and a shared redraw request for stat charts.</summary>
    public static class MSChartExtension
    {
        public delegate void CursorPositionChanged(double x, double y);
        public delegate void RedrawChartDelegate(SeriesChartType chartType);

        public static event RedrawChartDelegate redraw;

        /// <summary>Asks every subscribed chart to redraw with the given type.</summary>
        public static void Redraw(SeriesChartType chartType)
        {
            redraw?.Invoke(chartType);
        }

        public static void EnableZoomAndPanControls(this Chart chart, CursorPositionChanged selectionChanged, CursorPositionChanged cursorMoved)
        {
            System.Drawing.Point? start = null;
            chart.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && (Control.ModifierKeys & Keys.Shift) != 0)
                {
                    start = e.Location;
                }
            };
            chart.MouseMove += (s, e) =>
            {
                if (chart.ChartAreas.Count > 0)
                {
                    var area = chart.ChartAreas[0];
                    cursorMoved?.Invoke(area.AxisX.PixelPositionToValue(e.X), area.AxisY.PixelPositionToValue(e.Y));
                }
            };
            chart.MouseUp += (s, e) =>
            {
                if (start == null || chart.ChartAreas.Count == 0)
                {
                    return;
                }
                var area = chart.ChartAreas[0];
                double x0 = area.AxisX.PixelPositionToValue(start.Value.X), x1 = area.AxisX.PixelPositionToValue(e.X);
                start = null;
                if (Math.Abs(x1 - x0) > 0)
                {
                    area.AxisX.ScaleView.Zoom(Math.Min(x0, x1), Math.Max(x0, x1));
                    selectionChanged?.Invoke(Math.Min(x0, x1), Math.Max(x0, x1));
                }
            };
        }
    }
}
