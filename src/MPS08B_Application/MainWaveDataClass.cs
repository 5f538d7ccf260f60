/*
 * Drives the main waveform graph for up to 32 channels. It keeps 100 rows of line plots, one
 * MonitorPlot per channel for limit overlays, and one colour swatch and check box per channel for
 * a WPF legend. The constructor builds every plot on the base class's axes and registers each
 * MonitorPlot's eight plots with MainWaveformGraph; the row plots are not added there, while
 * all_line_clear removes them and resets their history. ChannelInit must run for a channel before
 * ColorRefresh, which derives all of that channel's colours from one base colour and percentage
 * transparencies. Within MonitorPlot, SetAlarmFlag picks the overlays, Plot sets their geometry
 * and PlotVisible shows the chosen ones.
 */
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace MPS08B_Application
{
    public class MainWaveDataClass : WaveDataClass
    {
        /// <summary>
        /// One overlay set per channel; each adds its plots to MainWaveformGraph as it is built.
        /// </summary>
        public MonitorPlot[] monitorPlots = new MonitorPlot[32];
        /// <summary>
        /// Per-channel colour swatches; each stays null until ChannelInit creates it for that
        /// channel.
        /// </summary>
        private System.Windows.Shapes.Rectangle[] ColorRec;
        public CheckBox[] ch_chk;

        /// <summary>
        /// Indexed [row][channel]: 100 rows of 32 channel plots. ColorRefresh draws the row
        /// matching now_line_counter opaque and every other row with the overwrite transparency.
        /// </summary>
        public WaveformPlot[][] pplot = new WaveformPlot[100][];

        public MainWaveDataClass(UInt16 tag) : base(tag)
        {

            for (int i = 0; i < 100; i++)
            {
                pplot[i] = new WaveformPlot[32];
                for (int j = 0; j < 32; j++)
                {
                    pplot[i][j] = new WaveformPlot();
                    // Every plot shares the base class's outer axes so all rows line up, and
                    // HistoryCapacity 1 keeps the history buffer at a single point.
                    pplot[i][j].XAxis = outer.XAxis;
                    pplot[i][j].YAxis = outer.YAxis;
                    pplot[i][j].HistoryCapacity = 1;
                }
            }
            for (int j = 0; j < 32; j++)
            {
                monitorPlots[j] = new MonitorPlot(MainWaveformGraph);
            }

            ColorRec = new System.Windows.Shapes.Rectangle[32];
            ch_chk = new CheckBox[32];
        }
        /// <summary>
        /// Releases every plot; as a finalizer it runs on the garbage collector's schedule, not at
        /// a fixed point in the program.
        /// </summary>
        ~MainWaveDataClass()
        {
            Free();
        }
        /// <summary>
        /// Disposes all 3200 row plots and the 32 MonitorPlots.
        /// </summary>
        private void Free()
        {
            for (int i = 0; i < pplot.Length; i++)
            {
                for (int j = 0; j < pplot[i].Length; j++)
                {
                    pplot[i][j].Dispose();
                }
            }
            for (int j = 0; j < 32; j++)
            {
                monitorPlots[j].Dispose();
            }

        }

        /// <summary>
        /// Builds the legend entry for one channel: a 15×15 swatch and a two-digit label inside a
        /// checked box appended to chk_stack. Example: ch = 0 gives "CH01" and ch = 11 gives
        /// "CH12". Calling it twice for the same ch adds a second box and replaces the stored
        /// swatch and check box.
        /// </summary>
        public void ChannelInit(int ch, StackPanel chk_stack)
        {
            StackPanel stack = new StackPanel() { Orientation = Orientation.Horizontal };
            ColorRec[ch] = new System.Windows.Shapes.Rectangle() { Width = 15, Height = 15 };
            stack.Children.Add(ColorRec[ch]);
            stack.Children.Add(new TextBlock() { Text = "CH" + (ch + 1).ToString("00") });
            ch_chk[ch] = new CheckBox() { Content = stack, IsChecked = true, Margin = new Thickness(1) };
            chk_stack.Children.Add(ch_chk[ch]);
        }

        /// <summary>
        /// Each transparency setting is a percentage turned into alpha by value * 255 / 100 in
        /// integer arithmetic: 100 gives 255, 50 gives 127, 0 gives 0. Values outside 0–100 give an
        /// alpha outside 0–255, which Color.FromArgb rejects. The swatch uses c as given, including
        /// its alpha, while the current line always gets alpha 255. Requires ChannelInit(ch) first,
        /// because the swatch is filled here.
        /// </summary>
        public void ColorRefresh(int ch, DisplaySettingValue displaySettingValue, System.Windows.Media.Color c, int now_line_counter)
        {
            ColorRec[ch].Fill = new SolidColorBrush(c);
            System.Drawing.Color nowLineColor = System.Drawing.Color.FromArgb(255, c.R, c.G, c.B);
            System.Drawing.Color overWriteColor = System.Drawing.Color.FromArgb(displaySettingValue.OverWriteTransparent * 255 / 100, c.R, c.G, c.B);
            System.Drawing.Color monitoringLineColor = System.Drawing.Color.FromArgb(displaySettingValue.MonitoringLineTransparent * 255 / 100, c.R, c.G, c.B);
            System.Drawing.Color monitoringAreaColor = System.Drawing.Color.FromArgb(displaySettingValue.MonitoringAreaTransparent * 255 / 100, c.R, c.G, c.B);

            monitorPlots[ch].ColorSet(monitoringLineColor, monitoringAreaColor);

            // A now_line_counter outside 0–99 matches no row, so every row takes the overwrite
            // colour.
            for (int i = 0; i < 100; i++)
            {
                pplot[i][ch].LineColor = now_line_counter != i ? overWriteColor : nowLineColor;
            }

            System.Drawing.Color monitorColor = System.Drawing.Color.FromArgb(displaySettingValue.MonitorTransparent * 255 / 100, c.R, c.G, c.B);
            System.Drawing.Color baseWaveColor = System.Drawing.Color.FromArgb(displaySettingValue.BaseWaveTransparent * 255 / 100, c.R, c.G, c.B);
            // LimitPlot and BasePlot come from the base class; both limit plots of the channel get
            // the monitor colour.
            for (int i = 0; i < 2; i++)
            {
                LimitPlot[i][ch].FillToBaseColor = monitorColor;
                BasePlot[ch].LineColor = baseWaveColor;
            }
        }

        /// <summary>
        /// Detaches every row plot from the graph and cuts its history back to one point; the plot
        /// objects themselves stay alive for reuse.
        /// </summary>
        public void all_line_clear()
        {
            for (int i = 0; i < 100; i++)
            {
                if (pplot[i] != null)
                {
                    for (int j = 0; j < 32; j++)
                    {
                        this.MainWaveformGraph.Plots.Remove(pplot[i][j]);
                        pplot[i][j].HistoryCapacity = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Same as all_line_clear(), except that the row at except_line stays on the graph with its
        /// history; a value outside 0–99 clears all rows.
        /// </summary>
        public void all_line_clear(int except_line)
        {
            for (int i = 0; i < 100; i++)
            {
                if (i != except_line && pplot[i] != null)
                {
                    for (int j = 0; j < 32; j++)
                    {
                        this.MainWaveformGraph.Plots.Remove(pplot[i][j]);
                        pplot[i][j].HistoryCapacity = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Eight WaveformPlots that draw one channel's monitor limits as dotted lines and filled
        /// bands on a shared graph.
        /// </summary>
        public class MonitorPlot
        {
            public enum PLOT_TYPE
            {
                PLOT_None,
                PLOT_PeakArea,
                PLOT_MonitorLine,
                PLOT_RisingLine,
                PLOT_FallingLine,
                PLOT_EjectArea,
                PLOT_ZoneArea0,
                PLOT_ZoneArea1,
                PLOT_MonitorWaveLine,
                PLOT_VP_Line
            };
            /// <summary>
            /// Per-overlay enable flags, written only by SetAlarmFlag and read by PlotVisible; all
            /// start false.
            /// </summary>
            private bool PeakArea_use, PointMonitorLine_use, RisingLine_use, FallingLine_use, EjectMonitorArea_use, Zone0_use, Zone1_use;

            WaveformPlot[] PeakArea { get; } = { new WaveformPlot(), new WaveformPlot() };

            WaveformPlot PointMonitorLine { get; } = new WaveformPlot();

            WaveformPlot RisingLine { get; } = new WaveformPlot();

            WaveformPlot FallingLine { get; } = new WaveformPlot();

            WaveformPlot EjectMonitorArea { get; } = new WaveformPlot();

            WaveformPlot[] ZoneArea { get; } = { new WaveformPlot(), new WaveformPlot() };

            /// <summary>
            /// Adds all eight plots to wfg, sets their line and fill styles, and hides them until
            /// PlotVisible(true) is called with matching use flags.
            /// </summary>
            public MonitorPlot(WaveformGraph wfg)
            {
                wfg.Plots.Add(PeakArea[0]);
                wfg.Plots.Add(PeakArea[1]);
                wfg.Plots.Add(ZoneArea[0]);
                wfg.Plots.Add(ZoneArea[1]);
                wfg.Plots.Add(PointMonitorLine);
                wfg.Plots.Add(RisingLine);
                wfg.Plots.Add(FallingLine);
                wfg.Plots.Add(EjectMonitorArea);

                PeakArea[0].LineStyle = LineStyle.Dot;
                PeakArea[1].LineStyle = LineStyle.Dot;
                ZoneArea[0].LineStyle = LineStyle.Dot;
                ZoneArea[1].LineStyle = LineStyle.Dot;
                // The second peak plot fills down to the first, so the band lies between their two
                // levels.
                PeakArea[1].BasePlot = PeakArea[0];
                PeakArea[1].FillBase = XYPlotFillBase.Plot;
                PeakArea[1].FillMode = PlotFillMode.Fill;
                // Zone and eject areas fill toward FillBaseValue, which Plot sets to the lower
                // limit.
                ZoneArea[0].FillBase = XYPlotFillBase.YValue;
                ZoneArea[0].FillMode = PlotFillMode.Fill;
                ZoneArea[1].FillBase = XYPlotFillBase.YValue;
                ZoneArea[1].FillMode = PlotFillMode.Fill;
                EjectMonitorArea.FillBase = XYPlotFillBase.YValue;
                EjectMonitorArea.FillMode = PlotFillMode.Fill;
                EjectMonitorArea.LineStyle = LineStyle.Dot;

                RisingLine.PointStyle = PointStyle.None;
                RisingLine.LineStyle = LineStyle.Dot;
                FallingLine.PointStyle = PointStyle.None;
                FallingLine.LineStyle = LineStyle.Dot;
                PointMonitorLine.PointStyle = PointStyle.None;
                PointMonitorLine.LineStyle = LineStyle.Dot;
                PlotVisible(false);
            }

            /// <summary>
            /// Only the five area plots receive FillColor; the three single lines take LineColor
            /// alone.
            /// </summary>
            public void ColorSet(System.Drawing.Color LineColor, System.Drawing.Color FillColor)
            {
                RisingLine.LineColor = LineColor;
                FallingLine.LineColor = LineColor;
                PointMonitorLine.LineColor = LineColor;
                ZoneArea[0].LineColor = LineColor;
                ZoneArea[1].LineColor = LineColor;
                PeakArea[0].LineColor = LineColor;
                PeakArea[1].LineColor = LineColor;
                EjectMonitorArea.LineColor = LineColor;
                EjectMonitorArea.FillToBaseColor = FillColor;
                PeakArea[0].FillToBaseColor = FillColor;
                PeakArea[1].FillToBaseColor = FillColor;
                ZoneArea[0].FillToBaseColor = FillColor;
                ZoneArea[1].FillToBaseColor = FillColor;
            }
            public void Dispose()
            {
                PeakArea[0].Dispose();
                PeakArea[1].Dispose();
                PointMonitorLine.Dispose();
                RisingLine.Dispose();
                FallingLine.Dispose();
                EjectMonitorArea.Dispose();
                ZoneArea[0].Dispose();
                ZoneArea[1].Dispose();
            }
            /// <summary>
            /// Draws one overlay from a channel's monitor limits. Times are in ms (the X axis is
            /// in s); -1 fills the arguments that a type does not use.
            /// </summary>
            public void Plot(PLOT_TYPE type, double x1, double x2, double y1, double y2)
            {
                // Example: x1 = 1000 and x2 = 2000 give start 1.0 and width 1.0, so a two-point
                // PlotY puts its points at 1.0 s and 2.0 s.
                double start = x1 * 0.001;
                double width = (x2 - x1) * 0.001;
                // PLOT_None, PLOT_MonitorWaveLine and PLOT_VP_Line match no case and leave every
                // plot unchanged.
                switch (type)
                {
                    case PLOT_TYPE.PLOT_RisingLine:
                        // A horizontal line at value y1 across the window; y2 is not used.
                        RisingLine.PlotY(new double[] { y1, y1 }, start, width);
                        break;
                    case PLOT_TYPE.PLOT_FallingLine:
                        FallingLine.PlotY(new double[] { y1, y1 }, start, width);
                        break;
                    case PLOT_TYPE.PLOT_MonitorLine:
                        // A vertical line at x1 from y1 to y2.
                        PointMonitorLine.PlotY(new double[] { y1, y2 }, start, 0);
                        break;
                    case PLOT_TYPE.PLOT_PeakArea:
                        // The band between the two plots covers the whole height of the window.
                        PeakArea[0].PlotY(new double[] { -PeakAreaHeight, -PeakAreaHeight }, start, width);
                        PeakArea[1].PlotY(new double[] { PeakAreaHeight, PeakAreaHeight }, start, width);
                        break;
                    case PLOT_TYPE.PLOT_ZoneArea0:
                    case PLOT_TYPE.PLOT_ZoneArea1:
                    case PLOT_TYPE.PLOT_EjectArea:
                        // The upper limit across the window, filled down to the lower limit.
                        WaveformPlot area = (type == PLOT_TYPE.PLOT_EjectArea) ? EjectMonitorArea : ZoneArea[type == PLOT_TYPE.PLOT_ZoneArea0 ? 0 : 1];
                        area.FillBaseValue = y1;
                        area.PlotY(new double[] { y2, y2 }, start, width);
                        break;
                }
            }
            /// <summary>
            /// Half-height of the peak band, so the band spans any Y range within ±1000000.
            /// </summary>
            const double PeakAreaHeight = 1000000;

            /// <summary>
            /// An overlay shows only when visible is true and its use flag is set; false hides all
            /// eight regardless of the flags.
            /// </summary>
            public void PlotVisible(bool visible)
            {
                PeakArea[0].Visible = visible ? PeakArea_use : false;
                PeakArea[1].Visible = visible ? PeakArea_use : false;
                ZoneArea[0].Visible = visible ? Zone0_use : false;
                ZoneArea[1].Visible = visible ? Zone1_use : false;
                EjectMonitorArea.Visible = visible ? EjectMonitorArea_use : false;
                RisingLine.Visible = visible ? RisingLine_use : false;
                FallingLine.Visible = visible ? FallingLine_use : false;
                PointMonitorLine.Visible = visible ? PointMonitorLine_use : false;
            }
            /// <summary>
            /// Reads single bits of alarmFlag: bit 2 the peak area, bit 4 the point monitor line,
            /// bit 5 rising, bit 6 falling, bit 9 the eject area, bits 10 and 11 the two zones;
            /// other bits are ignored. Example: 0x24 sets bits 2 and 5, enabling only the peak area
            /// and the rising line. Visibility does not change until PlotVisible is called.
            /// </summary>
            public void SetAlarmFlag(int alarmFlag)
            {
                PeakArea_use = ((alarmFlag >> 2) & 0x0001) != 0;
                PointMonitorLine_use = ((alarmFlag >> 4) & 0x0001) != 0;
                RisingLine_use = ((alarmFlag >> 5) & 0x0001) != 0;
                FallingLine_use = ((alarmFlag >> 6) & 0x0001) != 0;
                EjectMonitorArea_use = ((alarmFlag >> 9) & 0x0001) != 0;
                Zone0_use = ((alarmFlag >> 10) & 0x0001) != 0;
                Zone1_use = ((alarmFlag >> 11) & 0x0001) != 0;
            }
        }
    }
}
