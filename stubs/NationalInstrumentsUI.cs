// Stand-in for the National Instruments Measurement Studio graph (a plain stand-in for a renderer):
// it keeps what the callers set and read back (axis ranges, plot data, cursor position, plot area)
// and draws nothing itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace NationalInstruments.UI
{
    public enum AxisMode { AutoScaleLoose, Fixed }
    public enum XYPlotFillBase { None, Plot, YValue }
    public enum PlotFillMode { None, Fill }
    public enum LineStyle { Solid, Dot }
    public enum PointStyle { None, SolidCircle }
    public enum CursorCrosshairMode { None, FullLength }
    public enum CursorSnapMode { Fixed }
    public enum GraphDefaultInteractionMode { None, PanXY, ZoomXY }
    public enum YAxisPosition { Left, Right }
    public enum FormatStringMode { Numeric }

    public sealed class FillStyle
    {
        private FillStyle() { }
        public static FillStyle Divot { get; } = new FillStyle();
    }

    public class Range
    {
        public Range(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
        public double Minimum { get; }
        public double Maximum { get; }
    }

    public class FormatString
    {
        public FormatString(FormatStringMode mode, string format)
        {
            Mode = mode;
            Format = format;
        }
        public FormatStringMode Mode { get; }
        public string Format { get; }
    }

    public class ComponentDrawArgs
    {
        public ComponentDrawArgs(Graphics graphics, Rectangle bounds)
        {
            Graphics = graphics;
            Bounds = bounds;
        }
        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
    }

    public interface IXYGraph
    {
        Color BackColor { get; }
        int Height { get; }
    }

    public class MajorDivisions
    {
        public Color GridColor { get; set; }
        public bool GridVisible { get; set; }
        public bool LabelVisible { get; set; } = true;
        public bool TickVisible { get; set; } = true;
        public FormatString LabelFormat { get; set; }
    }

    public class MinorDivisions
    {
        public Color GridColor { get; set; }
        public bool GridVisible { get; set; }
        public Color TickColor { get; set; }
        public bool TickVisible { get; set; }
    }

    public class XAxis : IDisposable
    {
        public Range Range { get; set; } = new Range(0, 10);
        public string Caption { get; set; } = "";
        /// <summary>
        /// Mode is only stored here: with AutoScaleLoose the Measurement Studio axis rescales its
        /// Range to fit the plotted data, but in this stub Range keeps whatever value was last set.
        /// </summary>
        public AxisMode Mode { get; set; }
        public bool BaseLineVisible { get; set; }
        public Color OriginLineColor { get; set; }
        public bool OriginLineVisible { get; set; }
        public MajorDivisions MajorDivisions { get; } = new MajorDivisions();
        public MinorDivisions MinorDivisions { get; } = new MinorDivisions();
        /// <summary>軸ラベル欄の高さ (プロット領域の下の余白)</summary>
        public int MinimumHeight { get { return NationalInstruments.UI.WindowsForms.WaveformGraph.BottomMargin; } }
        /// <summary>高さのみ意味を持つ (幅は呼び出し側で使われない)</summary>
        public Size GetSize() { return new Size(0, MinimumHeight); }
        public void Dispose() { }
    }

    public class YAxis : IDisposable
    {
        public Range Range { get; set; } = new Range(0, 10);
        public string Caption { get; set; } = "";
        public Font CaptionFont { get; } = System.Windows.Forms.Control.DefaultFont;
        public Color CaptionForeColor { get; } = Color.White;
        /// <summary>
        /// As on XAxis, AutoScaleLoose changes nothing here, and Range moves only when a caller
        /// sets it.
        /// </summary>
        public AxisMode Mode { get; set; }
        public Color OriginLineColor { get; set; }
        public bool OriginLineVisible { get; set; }
        public MajorDivisions MajorDivisions { get; private set; } = new MajorDivisions();
        public MinorDivisions MinorDivisions { get; private set; } = new MinorDivisions();
        /// <summary>この軸を持つグラフ (YAxes.Add で設定)</summary>
        public object Owner { get; internal set; }
        /// <summary>軸ラベル欄の幅 (プロット領域の左の余白)</summary>
        public int MinimumWidth { get { return NationalInstruments.UI.WindowsForms.WaveformGraph.LeftMargin; } }

        private Rectangle PlotArea
        {
            get
            {
                var graph = Owner as NationalInstruments.UI.WindowsForms.WaveformGraph;
                return graph == null ? Rectangle.Empty : graph.PlotAreaBounds;
            }
        }
        /// <summary>プロット領域の左側の軸の欄</summary>
        public Rectangle GetBounds(YAxisPosition position)
        {
            Rectangle area = PlotArea;
            return position == YAxisPosition.Left
                ? new Rectangle(0, area.Top, area.Left, area.Height)
                : new Rectangle(area.Right, area.Top, NationalInstruments.UI.WindowsForms.WaveformGraph.RightMargin, area.Height);
        }
        /// <summary>軸の欄の大きさ: 高さはグラフ上端からプロット領域の下端まで</summary>
        public Size GetSize() { return new Size(MinimumWidth, PlotArea.Bottom); }

        public object Clone()
        {
            YAxis copy = (YAxis)MemberwiseClone();
            copy.MajorDivisions = new MajorDivisions
            {
                GridColor = MajorDivisions.GridColor, GridVisible = MajorDivisions.GridVisible,
                LabelVisible = MajorDivisions.LabelVisible, TickVisible = MajorDivisions.TickVisible,
                LabelFormat = MajorDivisions.LabelFormat
            };
            copy.MinorDivisions = new MinorDivisions
            {
                GridColor = MinorDivisions.GridColor, GridVisible = MinorDivisions.GridVisible,
                TickColor = MinorDivisions.TickColor, TickVisible = MinorDivisions.TickVisible
            };
            return copy;
        }
        /// <summary>描画はしない (レンダラーの代役)</summary>
        public void Draw(ComponentDrawArgs args, YAxisPosition position) { }
        public void Dispose() { }
    }

    public class XYCursor : IDisposable
    {
        public CursorCrosshairMode HorizontalCrosshairMode { get; set; }
        public CursorCrosshairMode VerticalCrosshairMode { get; set; }
        public PointStyle PointStyle { get; set; }
        public CursorSnapMode SnapMode { get; set; }
        public Color Color { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>
        /// Both positions change only when a caller sets them, whereas the Measurement Studio
        /// cursor can also be dragged with the mouse on the graph.
        /// </summary>
        public double XPosition { get; set; }
        public double YPosition { get; set; }
        public void Dispose() { }
    }

    /// <summary>
    /// 1本の波形。データは HistoryCapacity 点まで保持し (古い点から捨てる)、
    /// PlotYAppend はワーカースレッドからも呼ばれるのでロックの中で扱う。
    /// </summary>
    public class WaveformPlot : IDisposable
    {
        private readonly object sync = new object();
        private readonly List<double> xValues = new List<double>();
        private readonly List<double> yValues = new List<double>();
        private int historyCapacity = 1000;

        public XAxis XAxis { get; set; }
        public YAxis YAxis { get; set; }
        public Color LineColor { get; set; } = Color.White;
        public WaveformPlot BasePlot { get; set; }
        public XYPlotFillBase FillBase { get; set; }
        public PlotFillMode FillMode { get; set; }
        public FillStyle FillToBaseStyle { get; set; }
        public Color FillToBaseColor { get; set; }
        public double FillBaseValue { get; set; }
        public LineStyle LineStyle { get; set; }
        public PointStyle PointStyle { get; set; }
        public float LineWidth { get; set; } = 1;
        public bool Visible { get; set; } = true;
        public double DefaultIncrement { get; set; } = 1;

        /// <summary>保持する点数の上限 (領域は先に確保しない)</summary>
        public int HistoryCapacity
        {
            // This stub has only a setter, while the Measurement Studio plot also lets
            // HistoryCapacity be read back.
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                lock (sync)
                {
                    historyCapacity = value;
                    Trim();
                }
            }
        }

        public void ClearData()
        {
            lock (sync)
            {
                xValues.Clear();
                yValues.Clear();
            }
        }

        public void PlotY(double[] y)
        {
            PlotY(y, 0, DefaultIncrement);
        }

        public void PlotY(double[] y, double start, double increment)
        {
            lock (sync)
            {
                ClearData();
                Append(y, start, increment);
            }
        }

        public void PlotYAppend(double[] y)
        {
            PlotYAppend(y, DefaultIncrement);
        }

        /// <summary>前回の最後の点の続きから increment 間隔で追加する</summary>
        public void PlotYAppend(double[] y, double increment)
        {
            lock (sync)
            {
                double start = xValues.Count > 0 ? xValues[xValues.Count - 1] + increment : 0;
                Append(y, start, increment);
            }
        }

        private void Append(double[] y, double start, double increment)
        {
            for (int i = 0; i < y.Length; i++)
            {
                xValues.Add(start + i * increment);
                yValues.Add(y[i]);
            }
            Trim();
        }

        private void Trim()
        {
            int over = yValues.Count - historyCapacity;
            if (over > 0)
            {
                xValues.RemoveRange(0, over);
                yValues.RemoveRange(0, over);
            }
        }

        public void Dispose()
        {
            ClearData();
        }
    }
}

namespace NationalInstruments.UI.WindowsForms
{
    /// <summary>
    /// グラフ本体 (WindowsFormsHost に載せる)。プロット領域はクライアント領域から
    /// 軸ラベルの余白を除いた矩形。描画は Paint イベントを受けた側に任せる。
    /// </summary>
    public class WaveformGraph : System.Windows.Forms.Control, IXYGraph
    {
        internal const int LeftMargin = 60;
        internal const int TopMargin = 10;
        internal const int RightMargin = 20;
        internal const int BottomMargin = 40;

        public WaveformGraph()
        {
            BackColor = Color.Black;
            // YAxes.Add で軸の Owner を設定する
            YAxes.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (YAxis axis in e.NewItems)
                    {
                        axis.Owner = this;
                    }
                }
            };
        }

        public List<WaveformPlot> Plots { get; } = new List<WaveformPlot>();
        public List<XAxis> XAxes { get; } = new List<XAxis>();
        public ObservableCollection<YAxis> YAxes { get; } = new ObservableCollection<YAxis>();
        public List<XYCursor> Cursors { get; } = new List<XYCursor>();
        public bool ZoomAnimation { get; set; }
        /// <summary>
        /// Both are only stored. No mouse pan or zoom happens here, unlike the Measurement Studio
        /// graph in PanXY or ZoomXY mode, so ZoomAnimation has nothing to animate.
        /// </summary>
        public GraphDefaultInteractionMode InteractionModeDefault { get; set; }

        public event System.Windows.Forms.MouseEventHandler PlotAreaMouseMove;

        public Rectangle PlotAreaBounds
        {
            get
            {
                Rectangle r = ClientRectangle;
                return new Rectangle(r.Left + LeftMargin, r.Top + TopMargin,
                    Math.Max(1, r.Width - LeftMargin - RightMargin), Math.Max(1, r.Height - TopMargin - BottomMargin));
            }
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (PlotAreaBounds.Contains(e.Location))
            {
                PlotAreaMouseMove?.Invoke(this, e);
            }
        }
    }
}
