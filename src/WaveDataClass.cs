/*
 * Builds a National Instruments WaveformGraph hosted in a WindowsFormsHost for WPF and manages its
 * main plot, 32 baseline plots and 2×32 limit plots, all bound to the main plot's X and Y axes.
 * The constructor runs WaveDataClassInit once; BaseWavePlot and BaseWaveDispose then add and
 * remove baseline plots per channel. Mouse handlers add clickable zones beside the axes that open
 * a RangeSetWindow for typing an axis limit. Once measureCursol(true) is called, they also show a
 * cursor line with a tooltip giving the snapped time and text from the GetCursorLineMpaStr
 * callback. A Paint handler redraws the Y axis with a rotated caption.
 */
using MPS08B_Application;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

public class WaveDataClass : IDisposable
{
    //グラフセッティング
    private const int CAPACITY = 4000;

    /// <summary>
    /// Main plot; every limit and baseline plot is bound to its axes, so a range change moves all
    /// of them together.
    /// </summary>
    public WaveformPlot outer;
    private XAxis outer_xAxis;
    private YAxis outer_yAxisPressMpa;
    public WaveformGraph MainWaveformGraph;
    public WindowsFormsHost wfh;
    public XYCursor xyCursor;
    public ToolTip wf_tip;

    /// <summary>
    /// LimitPlot[0][i] fills down to LimitPlot[1][i], forming one band per channel; all start with
    /// transparent lines and capacity 1.
    /// </summary>
    public WaveformPlot[][] LimitPlot = new WaveformPlot[2][];
    public WaveformPlot[] BasePlot = new WaveformPlot[32];
    /// <summary>
    /// BaseData[ch] keeps a copy of the last baseline passed to BaseWavePlot and stays null until
    /// then.
    /// </summary>
    public double[][] BaseData = new double[32][];

    //ベースライン波形サンプリング時間[ms]
    public int BaseSamplingTime = 1;

    //範囲編集モード　オーバーオールで使用しているので、IDEからは見えないが編集禁止にはしないこと
    public bool RangeEditMode = true;

    //セッティングのコールバック
    public Func<double, ushort, System.Text.StringBuilder> GetCursorLineMpaStr;
    /// <summary>
    /// Receives true while the mouse is over one of the six range zones and false otherwise.
    /// </summary>
    public Action<bool> VirtualButtonChk;
    private ushort wave_tag;
    /// <summary>
    /// VirtualButtonCheck steps through these values with ++ from MAX_Y until it reaches NONE, so
    /// the values must stay contiguous with NONE last.
    /// </summary>
    public enum VIRTUAL_BUTTON_MODE
    {
        VIRTUAL_BUTTON_MAX_Y = 0,
        VIRTUAL_BUTTON_MID_Y= 1,
        VIRTUAL_BUTTON_MIN_Y = 2,
        VIRTUAL_BUTTON_MAX_X = 3,
        VIRTUAL_BUTTON_MID_X = 4,
        VIRTUAL_BUTTON_MIN_X = 5,
        VIRTUAL_BUTTON_NONE = 6,
    }
    /// <summary>
    /// Cursor time step in ms, used to snap the tooltip time and pick its decimal places; 0 would
    /// cause a divide-by-zero in the snap.
    /// </summary>
    public uint samplingTime = 1;
    /// <summary>
    /// Divides the screen mouse position to get the dialog's Left and Top: at 1.5, a pointer at 300
    /// px places the window at 200.
    /// </summary>
    public double pixel_ratio = 1;

    public void getAxisValue(out double min_x, out double max_x, out double min_y, out double max_y)
    {
        min_x = outer.XAxis.Range.Minimum;
        max_x = outer.XAxis.Range.Maximum;
        min_y = outer.YAxis.Range.Minimum;
        max_y = outer.YAxis.Range.Maximum;
    }
    public void YCaptionSet(string X_UnitCaption, string Y_UnitCaption)
    {
        outer.XAxis.Caption = X_UnitCaption;
        outer.YAxis.Caption = Y_UnitCaption;
    }
    public void AxisValueChange(double min_x, double max_x)
    {

        // Only X changes; the Y range is left as it is.
        outer.XAxis.Range = new Range(min_x, max_x);

    }
    public void AxisValueChange(double min_x, double max_x, double min_y, double max_y)
    {

        outer.XAxis.Range = new Range(min_x, max_x);
        outer.YAxis.Range = new Range(min_y, max_y);

    }
    private void WaveDataClassInit()
    {
        // Creates the host, graph, main plot and axes, then styles them; the axes are added to the
        // graph before the plot is bound to them.
        wfh = new WindowsFormsHost();
        MainWaveformGraph = new WaveformGraph();
        wf_tip = new ToolTip();
        wfh.Child = MainWaveformGraph;
        outer = new WaveformPlot();
        outer_xAxis = new XAxis();
        outer_yAxisPressMpa = new YAxis();

        MainWaveformGraph.Plots.Add(outer);
        MainWaveformGraph.XAxes.Add(outer_xAxis);
        MainWaveformGraph.YAxes.Add(outer_yAxisPressMpa);

        MainWaveformGraph.ZoomAnimation = false;
        MainWaveformGraph.MouseMove += MainWaveformGraph_MouseMove;
        MainWaveformGraph.MouseClick += MainWaveformGraph_MouseClick;
        outer.XAxis = outer_xAxis;
        outer.YAxis = outer_yAxisPressMpa;

        //グラフの書式などセット
        outer.XAxis.BaseLineVisible = true;
        outer.XAxis.Caption = "Time [s]";
        // Alpha 80 of 255 for major grid lines and 30 for minor ones; GridTransparentSetting later
        // replaces these.
        outer.XAxis.MajorDivisions.GridColor = Color.FromArgb(80, Color.White);
        outer.XAxis.MajorDivisions.GridVisible = true;
        outer.XAxis.MajorDivisions.LabelVisible = true;
        outer.XAxis.MajorDivisions.TickVisible = true;
        outer.XAxis.MajorDivisions.LabelFormat = new FormatString(FormatStringMode.Numeric, "#,0.##");

        outer.XAxis.MinorDivisions.GridColor = Color.FromArgb(30, Color.White);
        outer.XAxis.MinorDivisions.GridVisible = true;
        outer.XAxis.MinorDivisions.TickColor = outer.XAxis.MinorDivisions.GridColor;
        outer.XAxis.MinorDivisions.TickVisible = true;
       
        outer_yAxisPressMpa.Caption = "Pressure";

        outer_xAxis.OriginLineColor = Color.Gray;
        outer_xAxis.OriginLineVisible = true;
        outer_yAxisPressMpa.OriginLineColor = Color.Gray;
        outer_yAxisPressMpa.OriginLineVisible = true;

        // Fixed mode keeps the ranges set here, by AxisValueChange or by the range dialog, instead
        // of following the data.
        outer.XAxis.Mode = AxisMode.Fixed;
        outer.YAxis.Mode = AxisMode.Fixed;

        outer.XAxis.Range = new Range(0, 4);
        outer.YAxis.Range = new Range(0, 100);

        outer.YAxis.MajorDivisions.LabelFormat = new FormatString(FormatStringMode.Numeric, "#,0.##");


        //カーソル追加
        xyCursor = new XYCursor();
        xyCursor.HorizontalCrosshairMode = CursorCrosshairMode.None;//水平方向ガイド線なし
        xyCursor.VerticalCrosshairMode = CursorCrosshairMode.FullLength;//垂直方向ガイド線あり
        xyCursor.PointStyle = PointStyle.None;//ポイントは表示しない
        xyCursor.SnapMode = CursorSnapMode.Fixed;//座標は削除して、マウスで追従
        xyCursor.Color = Color.White;//色を白に
        // Stays hidden until the pointer moves in the plot area with measureCursol enabled.
        xyCursor.Visible = false;

        MainWaveformGraph.Cursors.Add(xyCursor);
        MainWaveformGraph.Paint += MainWaveformGraph_Paint;

        //リミット波形
        for (int j = 0; j < 2; j++)
        {
            // Rows are created in order j = 0 then 1, so when j is 1 both plots of channel i exist
            // and can be paired.
            LimitPlot[j] = new WaveformPlot[32];
            for (int i = 0; i < 32; i++)
            {
                LimitPlot[j][i] = new WaveformPlot();
                LimitPlot[j][i].XAxis = outer.XAxis;
                LimitPlot[j][i].YAxis = outer.YAxis;
                LimitPlot[j][i].HistoryCapacity = 1;
                LimitPlot[j][i].LineColor = Color.Transparent;

                if (j == 1)
                {
                    LimitPlot[0][i].BasePlot = LimitPlot[1][i];
                    LimitPlot[0][i].FillBase = XYPlotFillBase.Plot;
                    LimitPlot[0][i].FillMode = PlotFillMode.Fill;
                    LimitPlot[0][i].FillToBaseStyle = NationalInstruments.UI.FillStyle.Divot;
                }

            }
        }
        //ベースライン波形
        for (int i = 0; i < 32; i++)
        {
            // Baseline plots are created here but not added to the graph; BaseWavePlot adds them.
            BasePlot[i] = new WaveformPlot();
            BasePlot[i].XAxis = outer.XAxis;
            BasePlot[i].YAxis = outer.YAxis;
            BasePlot[i].HistoryCapacity = 1;
            BasePlot[i].LineColor = Color.Transparent;
        }

        // The default interaction is none, so dragging neither pans nor zooms until cursolmode
        // changes it.
        cursolmode(CURSOL_MODE.CURSOL_NONE);
    }

    private void MainWaveformGraph_MouseClick(object sender, MouseEventArgs e)
    {

        if (e.Button == MouseButtons.Left)
        {
            // Finds the clicked zone and takes its current value: the limit itself for MAX and
            // MIN, the midpoint of the range for MID; any other click returns.
            VIRTUAL_BUTTON_MODE virtual_button = VirtualButtonCheck(e.X, e.Y);
            double set_range_now;
            switch (virtual_button)
            {
                case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_Y:
                    set_range_now = outer.YAxis.Range.Maximum;
                    break;
                case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MID_Y:
                    set_range_now = (outer.YAxis.Range.Maximum - outer.YAxis.Range.Minimum) / 2 + outer.YAxis.Range.Minimum;
                    break;
                case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MIN_Y:
                    set_range_now = outer.YAxis.Range.Minimum;
                    break;
                case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_X:
                    set_range_now = outer.XAxis.Range.Maximum;
                    break;
                case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MID_X:
                    set_range_now = (outer.XAxis.Range.Maximum - outer.XAxis.Range.Minimum) / 2 + outer.XAxis.Range.Minimum;
                    break;
                case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MIN_X:
                    set_range_now = outer.XAxis.Range.Minimum;
                    break;
                default:
                    return;
            }
            // The modal dialog opens at the mouse position with the current value, and nothing
            // changes unless SetFlag is set.
            RangeSetWindow rangeSetWindow = new RangeSetWindow(set_range_now);
            rangeSetWindow.Left = Control.MousePosition.X/pixel_ratio;
            rangeSetWindow.Top = Control.MousePosition.Y/pixel_ratio;
            rangeSetWindow.ShowDialog();
            if (rangeSetWindow.SetFlag)
            {
                switch (virtual_button)
                {
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_Y:
                        {
                            // A new limit is applied only if it keeps the maximum above the
                            // minimum; otherwise the range stays unchanged.
                            double range_min = outer.YAxis.Range.Minimum;
                            double range_max = rangeSetWindow.SetRange;
                            if (range_max > range_min)
                            {
                                outer.YAxis.Range = new Range(range_min, range_max);
                            }
                            break;
                        }
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MID_Y:
                        {
                            // MID shifts the whole range by the entered value minus the old
                            // midpoint: 0 to 100 with 70 entered becomes 20 to 120, keeping its
                            // width.
                            double range_min = rangeSetWindow.SetRange - set_range_now + outer.YAxis.Range.Minimum;
                            double range_max = rangeSetWindow.SetRange - set_range_now + outer.YAxis.Range.Maximum;
                            if (range_max > range_min)
                            {
                                outer.YAxis.Range = new Range(range_min, range_max);
                            }
                            break;
                        }
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MIN_Y:
                        {
                            double range_min = rangeSetWindow.SetRange;  
                            double range_max = outer.YAxis.Range.Maximum;
                            if (range_max > range_min)
                            {
                                outer.YAxis.Range = new Range(range_min, range_max);
                            }
                            break;
                        }
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_X:
                        {
                            double range_min = outer.XAxis.Range.Minimum;
                            double range_max = rangeSetWindow.SetRange;
                            if (range_max > range_min)
                            {
                                outer.XAxis.Range = new Range(range_min, range_max);
                            }
                            break;
                        }
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MID_X:
                        {
                            double range_min = rangeSetWindow.SetRange - set_range_now + outer.XAxis.Range.Minimum;
                            double range_max = rangeSetWindow.SetRange - set_range_now + outer.XAxis.Range.Maximum;
                            if (range_max > range_min)
                            {
                                outer.XAxis.Range = new Range(range_min, range_max);
                            }
                            break;
                        }
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MIN_X:
                        {
                            double range_min = rangeSetWindow.SetRange;
                            double range_max = outer.XAxis.Range.Maximum;
                            if (range_max > range_min)
                            {
                                outer.XAxis.Range = new Range(range_min, range_max);
                            }
                            break;
                        }
                }
            }
        }
    }
    private void MainWaveformGraph_MouseMove(object sender, MouseEventArgs e)
    {
        // Outside range edit mode the VirtualButtonChk callback is never called.
        if (!RangeEditMode)
        {
            return;
        }

        if(VirtualButtonChk!= null )
        {
            VIRTUAL_BUTTON_MODE virtual_button = VirtualButtonCheck(e.X, e.Y);
            VirtualButtonChk.Invoke(virtual_button != VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_NONE);
        }

    }

    private VIRTUAL_BUTTON_MODE VirtualButtonCheck(int x, int y)
    {
        // Maps a graph pixel to one of the six zones. Points right of the plot area's left edge
        // and above its bottom give NONE at once, so zones lie only left of the Y axis or below
        // the X axis.
        if (!RangeEditMode)
        {
            return VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_NONE;
        }
        else if ((x > MainWaveformGraph.PlotAreaBounds.Left) && (y < MainWaveformGraph.PlotAreaBounds.Bottom))
        {
            return VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_NONE;
        }
        else
        { 

            // Zones are tested in enum order with strict bounds, and the first hit wins.
            for (VIRTUAL_BUTTON_MODE virtual_button = VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_Y; virtual_button != VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_NONE; virtual_button++)
            {
                int start_x = 20;
                int end_x = MainWaveformGraph.PlotAreaBounds.X - 6;
                int start_y = MainWaveformGraph.PlotAreaBounds.Y - 10;
                int end_y = MainWaveformGraph.PlotAreaBounds.Y + 10;

                switch (virtual_button)
                {
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_Y:
                        // Y zones run from x 20 to 6 px short of the plot's left edge and are 16
                        // px tall around its top, middle or bottom; with Top 10 and Bottom 210,
                        // MID_Y covers y 103 to 117.
                        start_x = 20;
                        end_x = MainWaveformGraph.PlotAreaBounds.Left - 6;
                        start_y = MainWaveformGraph.PlotAreaBounds.Top - 8;
                        end_y = MainWaveformGraph.PlotAreaBounds.Top + 8;
                        break;
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MID_Y:
                        start_x = 20;
                        end_x = MainWaveformGraph.PlotAreaBounds.Left - 6;
                        start_y = (MainWaveformGraph.PlotAreaBounds.Bottom - MainWaveformGraph.PlotAreaBounds.Top) / 2 + MainWaveformGraph.PlotAreaBounds.Top - 8;
                        end_y = (MainWaveformGraph.PlotAreaBounds.Bottom - MainWaveformGraph.PlotAreaBounds.Top) / 2 + MainWaveformGraph.PlotAreaBounds.Top + 8;
                        break;
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MIN_Y:
                        start_x = 20;
                        end_x = MainWaveformGraph.PlotAreaBounds.Left - 6;
                        start_y = MainWaveformGraph.PlotAreaBounds.Bottom - 8;
                        end_y = MainWaveformGraph.PlotAreaBounds.Bottom + 8;
                        break;
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MAX_X:
                        // X zones are a 40 px band centred on the point.
                        start_x = MainWaveformGraph.PlotAreaBounds.Right - 20;
                        end_x = MainWaveformGraph.PlotAreaBounds.Right + 20;
                        // X zones lie 12 to 28 px below the bottom of the plot area.
                        start_y = MainWaveformGraph.PlotAreaBounds.Bottom + 12;
                        end_y = MainWaveformGraph.PlotAreaBounds.Bottom + 28;
                        break;
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MID_X:
                        start_x = (MainWaveformGraph.PlotAreaBounds.Right - MainWaveformGraph.PlotAreaBounds.Left) / 2 + MainWaveformGraph.PlotAreaBounds.Left - 20;
                        end_x = (MainWaveformGraph.PlotAreaBounds.Right - MainWaveformGraph.PlotAreaBounds.Left) / 2 + MainWaveformGraph.PlotAreaBounds.Left + 20;
                        start_y = MainWaveformGraph.PlotAreaBounds.Bottom + 12;
                        end_y = MainWaveformGraph.PlotAreaBounds.Bottom + 28;
                        break;
                    case VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_MIN_X:
                        start_x = MainWaveformGraph.PlotAreaBounds.Left - 20;
                        end_x = MainWaveformGraph.PlotAreaBounds.Left + 20;
                        start_y = MainWaveformGraph.PlotAreaBounds.Bottom + 12;
                        end_y = MainWaveformGraph.PlotAreaBounds.Bottom + 28;
                        break;
                    default:
                        return VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_NONE;
                }
                if ((x > start_x) && (x < end_x) && (y > start_y) && (y < end_y))
                {
                    return virtual_button;
                }
            }

        }
        return VIRTUAL_BUTTON_MODE.VIRTUAL_BUTTON_NONE;
    }

    private void MainWaveformGraph_Paint(object sender, PaintEventArgs e)
    {
        // Runs after the graph paints: the left Y axis area is filled with the back colour and
        // redrawn from a clone with an empty caption, so the real axis keeps its caption.
        Graphics graphics = e.Graphics;

        IXYGraph graph = (IXYGraph)this.outer_yAxisPressMpa.Owner;
        Rectangle r1 = outer_yAxisPressMpa.GetBounds(YAxisPosition.Left);
        using (SolidBrush brush = new SolidBrush(graph.BackColor))
        {
            graphics.FillRectangle(brush, r1);
        }

        YAxis tmp_y = (YAxis)outer_yAxisPressMpa.Clone();
        tmp_y.Caption = "";
        tmp_y.Draw(new ComponentDrawArgs(graphics, r1), YAxisPosition.Left);


        // Yﾀｲﾄﾙを表示する
        var state = graphics.Save();
        // Translating by the height and then rotating -90° maps drawing point (u, v) to screen (v,
        // Height − u), so text runs bottom to top; Save and Restore keep this transform out of
        // later painting.
        graphics.TranslateTransform(0, graph.Height);
        graphics.RotateTransform(-90.0f);
        // The axis rectangle is restated in rotated coordinates so the caption can be centred
        // along the axis span, and y = 10 puts it 10 px from the left edge.
        r1 = new Rectangle(graph.Height - r1.Bottom, r1.X, r1.Height, r1.Width);
        SizeF size = graphics.MeasureString(outer_yAxisPressMpa.Caption, outer_yAxisPressMpa.CaptionFont);
        float x = Math.Abs(r1.X + (r1.Width - size.Width) / 2);
        float y = 10;

        using (var brush = new System.Drawing.SolidBrush(outer_yAxisPressMpa.CaptionForeColor))
        {
            graphics.DrawString(outer_yAxisPressMpa.Caption, outer_yAxisPressMpa.CaptionFont, brush, x, y);
        }
        graphics.Restore(state);
    }

    public WaveDataClass(ushort tag)
    {
        // The tag set here is passed to GetCursorLineMpaStr; the parameterless constructor leaves
        // it at 0.
        wave_tag = tag;
        WaveDataClassInit();
    }

    public void SetTag(ushort tag)
    {
        wave_tag = tag;
    }

    public WaveDataClass()
    {
        WaveDataClassInit();
    }

    /// <summary>
    /// Replaces channel ch's baseline; ch must be 0..31. The capacity is set from data.Count and the
    /// two lead-in points before the plot is re-added.
    /// </summary>
    public void BaseWavePlot(int ch, List<double> data, int samplingInterval, int delayTime)
    {
        // The plot is removed while its data and capacity change, then added back; a capacity of
        // data.Count + 2 holds the two lead-in points and every sample.
        MainWaveformGraph.Plots.Remove(BasePlot[ch]);
        BasePlot[ch].ClearData();
        BasePlot[ch].HistoryCapacity = data.Count + 2;
        MainWaveformGraph.Plots.Add(BasePlot[ch]);
        BaseSamplingTime = samplingInterval;
        BaseData[ch] = new double[data.Count];
        data.ToArray().CopyTo(BaseData[ch], 0);
        // Two zero points at the same X, one interval before delayTime: a delay of 100 ms and an
        // interval of 5 ms put them at 0.095 s, and the samples follow at interval spacing.
        BasePlot[ch].PlotY(new double[2] { 0, 0 }, ((delayTime * 0.001) - (samplingInterval * 0.001)), 0);
        BasePlot[ch].PlotYAppend(BaseData[ch], (samplingInterval * 0.001));
    }
    public void BaseWaveDispose(int ch)
    {
        // Capacity goes back to 1, while BaseData[ch] keeps the old samples.
        MainWaveformGraph.Plots.Remove(BasePlot[ch]);
        BasePlot[ch].ClearData();
        BasePlot[ch].HistoryCapacity = 1;
    }

    public void GridTransparentSetting(int x_value, int y_value)
    {
        // Converts percent to alpha with integer maths: 22 gives 56, and minor lines get a quarter
        // of that, 14. Inputs must stay within 0 to 100, since Color.FromArgb rejects alpha above
        // 255.
        x_value = x_value * 255 / 100;
        y_value = y_value * 255 / 100;
        outer.XAxis.MajorDivisions.GridColor = Color.FromArgb(x_value, Color.White);
        outer.XAxis.MajorDivisions.GridVisible = true;
        outer.XAxis.MinorDivisions.GridColor = Color.FromArgb(x_value / 4, Color.White);
        outer.XAxis.MinorDivisions.GridVisible = true;
        outer.YAxis.MajorDivisions.GridColor = Color.FromArgb(y_value, Color.White);
        outer.YAxis.MajorDivisions.GridVisible = true;
        outer.YAxis.MinorDivisions.GridColor = Color.FromArgb(y_value / 4, Color.White);
        outer.YAxis.MinorDivisions.GridVisible = true;
    }

    public enum CURSOL_MODE
    {
        CURSOL_NONE = 0,
        CURSOL_HAND_PAN = 1,
        CURSOL_ZOOM = 2,
    }

    public void cursolmode(CURSOL_MODE cursolMode)
    {

        // Values outside the enum leave the interaction mode unchanged.
        switch (cursolMode)
        {
            case CURSOL_MODE.CURSOL_NONE:
                MainWaveformGraph.InteractionModeDefault = GraphDefaultInteractionMode.None;
                break;
            case CURSOL_MODE.CURSOL_HAND_PAN:
                MainWaveformGraph.InteractionModeDefault = GraphDefaultInteractionMode.PanXY;
                break;
            case CURSOL_MODE.CURSOL_ZOOM:
                MainWaveformGraph.InteractionModeDefault = GraphDefaultInteractionMode.ZoomXY;
                break;
        }

    }

    public void measureCursol(bool enable)
    {
        // Each enable call adds the handlers again, so enables and disables should be paired; a
        // second enable makes every move run the handler twice.
        if (enable)
        {
            MainWaveformGraph.PlotAreaMouseMove += MainWindow_PlotAreaMouseMove;
            MainWaveformGraph.MouseLeave += MainWindow_MouseLeave;
        }
        else
        {
            MainWaveformGraph.PlotAreaMouseMove -= MainWindow_PlotAreaMouseMove;
            MainWaveformGraph.MouseLeave -= MainWindow_MouseLeave;
            xyCursor.Visible = false;
        }
    }

    private void MainWindow_MouseLeave(object sender, EventArgs e)
    {
        // Leaving the graph clears the tooltip and hides the cursor line.
        wf_tip.RemoveAll();
        xyCursor.Visible = false;
    }

    //マウスが動いたときのカーソルのピクセル位置からMpa値を求め、Cursorに表示する。
    //なお、カーソルの位置は内部ではX座標値で管理されている。
    private void MainWindow_PlotAreaMouseMove(object sender, MouseEventArgs e)
    {

        string monitor_string = "";

        int x = e.X - 1;
        int y = e.Y;

        Size size_y = outer_yAxisPressMpa.GetSize();
        // Units per pixel are the axis range divided by the plot size: X from 0 to 4 over 400 px
        // gives 0.01 s per pixel.
        double x_scale = (outer_xAxis.Range.Maximum - outer_xAxis.Range.Minimum) / (MainWaveformGraph.PlotAreaBounds.Width);
        double y_scale = (outer_yAxisPressMpa.Range.Maximum - outer_yAxisPressMpa.Range.Minimum) / (MainWaveformGraph.PlotAreaBounds.Height);

        x -= MainWaveformGraph.PlotAreaBounds.X;
        // Y is measured upward from the Y axis size height rather than from the plot bottom.
        y = -(y - size_y.Height);

        double x_point_offset = x * x_scale;
        double y_val_mpa = y * y_scale;

        xyCursor.XPosition = x_point_offset + outer_xAxis.Range.Minimum;
        xyCursor.YPosition = y_val_mpa + outer_yAxisPressMpa.Range.Minimum;
        xyCursor.Visible = true;

        // Time snaps down to a whole multiple of samplingTime ms: 1.237 s with a 5 ms step gives
        // 1235 ms, shown as 1.235 s.
        double frameX = ((int)(xyCursor.XPosition * 1000) / (int)(samplingTime) * (int)(samplingTime)) * 0.001;
        // Below 10 ms the time shows three decimals, below 100 ms two, and otherwise one.
        if (samplingTime < 10)
        {
            monitor_string += "Time:" + frameX.ToString("f3") + "s";

        }
        else if (samplingTime < 100)
        {
            monitor_string += "Time:" + frameX.ToString("f2") + "s";
        }
        else
        {
            monitor_string += "Time:" + frameX.ToString("f1") + "s";
        }

        var value_string =  GetCursorLineMpaStr(xyCursor.XPosition, wave_tag);

        wf_tip.ToolTipTitle = monitor_string;
        string TipText = value_string.ToString();
        // An empty result is replaced with a space so that the tooltip and its time title still
        // appear.
        if (string.IsNullOrEmpty(TipText))
        {
            TipText = " ";
        }
        wf_tip.Show(TipText, MainWaveformGraph, e.X + 10, e.Y + 10);

    }

    public void Dispose()
    {

        // The graph's parts and the tooltip are disposed, then the graph is detached from the host
        // before the host itself is disposed.
        xyCursor.Dispose();
        MainWaveformGraph.Dispose();
        outer.Dispose();
        outer_xAxis.Dispose();
        outer_yAxisPressMpa.Dispose();
        wf_tip.Dispose();

        wfh.Child = null;
        wfh.Dispose();
    }
}
