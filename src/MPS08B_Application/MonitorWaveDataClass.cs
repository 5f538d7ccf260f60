/*
 * Sets up a fixed set of monitor overlay plots on the inherited MainWaveformGraph and shows a
 * limit band for one channel at a time. The constructor adds every overlay and 32 inherited
 * BasePlot entries to the graph once and styles them: transparent-edged filled areas, marker lines
 * and a dotted voltage line. LimitDataSet stores upper and lower limit arrays per channel along
 * with one shared sample interval, and Plot later draws the stored arrays for a chosen channel as
 * a red band. Free disposes the overlays and is called only from the finalizer.
 */
namespace MPS08B_Application
{
    class MonitorWaveDataClass : WaveDataClass
    {
        /// <summary>
        /// Plot handles only PLOT_MonitorWaveLine; passing any other value changes nothing.
        /// </summary>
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
            PLOT_VP_Line,
        };
        /// <summary>
        /// One interval serves all channels: each LimitDataSet call overwrites it, so the last call
        /// decides the x step Plot uses for every channel.
        /// </summary>
        private short LimitInterval = 0;
        private NationalInstruments.UI.WaveformPlot[] PeakArea { get; } = {
            new NationalInstruments.UI.WaveformPlot(),
            new NationalInstruments.UI.WaveformPlot()
        };               //Peak検知ゾーン

        private NationalInstruments.UI.WaveformPlot PointMonitorLine { get; } = new NationalInstruments.UI.WaveformPlot();   //悪いPOINT 監視部
        private NationalInstruments.UI.WaveformPlot RisingLine { get; } = new NationalInstruments.UI.WaveformPlot();   //悪いPOINT 監視部
        private NationalInstruments.UI.WaveformPlot FallingLine { get; } = new NationalInstruments.UI.WaveformPlot();   //悪いPOINT 監視部

        private NationalInstruments.UI.WaveformPlot EjectMonitorArea { get; } = new NationalInstruments.UI.WaveformPlot();
        private NationalInstruments.UI.WaveformPlot[] ZoneArea { get; } = {
            new NationalInstruments.UI.WaveformPlot(),
            new NationalInstruments.UI.WaveformPlot()
        };             //ZONE範囲表示エリア

        private NationalInstruments.UI.WaveformPlot MonitorWaveLine { get; } = new NationalInstruments.UI.WaveformPlot(); //波形外監視エリア
        private NationalInstruments.UI.WaveformPlot MonitorWaveBaseLine { get; } = new NationalInstruments.UI.WaveformPlot(); //波形外監視エリア

        private NationalInstruments.UI.WaveformPlot VP_Line { get; } = new NationalInstruments.UI.WaveformPlot();  // VP電圧線

        /// <summary>
        /// Indexed by channel 0 to 31; a null entry means no limits were set for that channel,
        /// which Plot treats as nothing to show.
        /// </summary>
        private double[][] UpperLimitData { get; } = new double[32][];  //リミットデータ保持UPPER
        private double[][] LowerLimitData { get; } = new double[32][];  //リミットデータ保持LOWER

        public MonitorWaveDataClass()
        {
            MainWaveformGraph.Plots.Add(PeakArea[0]);
            MainWaveformGraph.Plots.Add(PeakArea[1]);
            MainWaveformGraph.Plots.Add(ZoneArea[0]);
            MainWaveformGraph.Plots.Add(ZoneArea[1]);
            MainWaveformGraph.Plots.Add(PointMonitorLine);
            MainWaveformGraph.Plots.Add(RisingLine);
            MainWaveformGraph.Plots.Add(FallingLine);
            MainWaveformGraph.Plots.Add(EjectMonitorArea);
            MainWaveformGraph.Plots.Add(MonitorWaveLine);
            MainWaveformGraph.Plots.Add(MonitorWaveBaseLine);
            MainWaveformGraph.Plots.Add(VP_Line);

            // The loop bound of 32 must not exceed the length of the inherited BasePlot array.
            for (int i = 0; i < 32; i++)
            {
                MainWaveformGraph.Plots.Add(BasePlot[i]);
                BasePlot[i].LineColor = System.Drawing.Color.Pink;
            }
            // Transparent edges leave only the fills of these area plots visible.
            PeakArea[0].LineColor = System.Drawing.Color.Transparent;
            PeakArea[1].LineColor = System.Drawing.Color.Transparent;
            ZoneArea[0].LineColor = System.Drawing.Color.Transparent;
            ZoneArea[1].LineColor = System.Drawing.Color.Transparent;

            // PeakArea[0] is hidden and serves only as the lower boundary that PeakArea[1] fills
            // down to.
            PeakArea[0].Visible = false;
            PeakArea[1].BasePlot = PeakArea[0];
            PeakArea[1].FillBase = NationalInstruments.UI.XYPlotFillBase.Plot;
            PeakArea[1].FillMode = NationalInstruments.UI.PlotFillMode.Fill;
            // Zone areas fill from their trace to a fixed Y value rather than to another plot.
            ZoneArea[0].FillBase = NationalInstruments.UI.XYPlotFillBase.YValue;
            ZoneArea[0].FillMode = NationalInstruments.UI.PlotFillMode.Fill;
            ZoneArea[1].FillBase = NationalInstruments.UI.XYPlotFillBase.YValue;
            ZoneArea[1].FillMode = NationalInstruments.UI.PlotFillMode.Fill;
            ZoneArea[1].LineColor = System.Drawing.Color.Transparent;

            EjectMonitorArea.FillBase = NationalInstruments.UI.XYPlotFillBase.YValue;
            EjectMonitorArea.FillMode = NationalInstruments.UI.PlotFillMode.Fill;
            EjectMonitorArea.LineColor = System.Drawing.Color.Transparent;

            RisingLine.PointStyle = NationalInstruments.UI.PointStyle.SolidCircle;
            FallingLine.PointStyle = NationalInstruments.UI.PointStyle.SolidCircle;
            PointMonitorLine.PointStyle = NationalInstruments.UI.PointStyle.SolidCircle;
            VP_Line.LineStyle = NationalInstruments.UI.LineStyle.Dot;

            // After masking RGB with 0x00FFFFFF, 0x40000000 sets alpha 64 and 0x80000000 sets
            // alpha 128, so the peak and limit bands are fainter than the eject and zone areas;
            // unchecked is required because 0x80000000 exceeds int.MaxValue.
            PeakArea[1].FillToBaseColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Yellow.ToArgb() & 0x00FFFFFF | 0x40000000);
            EjectMonitorArea.FillToBaseColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Aqua.ToArgb() & 0x00FFFFFF | unchecked((int)0x80000000));
            RisingLine.LineColor = System.Drawing.Color.Blue;
            FallingLine.LineColor = System.Drawing.Color.Blue;
            PointMonitorLine.LineColor = System.Drawing.Color.Cyan;
            ZoneArea[0].FillToBaseColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Violet.ToArgb() & 0x00FFFFFF | unchecked((int)0x80000000));
            ZoneArea[1].FillToBaseColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Lime.ToArgb() & 0x00FFFFFF | unchecked((int)0x80000000));
            MonitorWaveLine.LineColor = System.Drawing.Color.Transparent;
            // The limit band is MonitorWaveLine filling down to the hidden MonitorWaveBaseLine;
            // Plot loads upper limits into the first and lower limits into the second.
            MonitorWaveLine.BasePlot = MonitorWaveBaseLine;
            MonitorWaveLine.FillBase = NationalInstruments.UI.XYPlotFillBase.Plot;
            MonitorWaveLine.FillMode = NationalInstruments.UI.PlotFillMode.Fill;
            MonitorWaveLine.FillToBaseColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Red.ToArgb() & 0x00FFFFFF | 0x40000000);
            MonitorWaveBaseLine.Visible = false;
            VP_Line.LineColor = System.Drawing.Color.Red;
        }

        ~MonitorWaveDataClass()
        {
            Free();
        }
        private void Free()
        {
            PeakArea[0].Dispose();
            PeakArea[1].Dispose();
            PointMonitorLine.Dispose();
            RisingLine.Dispose();
            FallingLine.Dispose();
            EjectMonitorArea.Dispose();
            ZoneArea[0].Dispose();
            ZoneArea[1].Dispose();
            MonitorWaveLine.Dispose();
            MonitorWaveBaseLine.Dispose();
            VP_Line.Dispose();
        }
        /// <summary>
        /// プロットコントロールを指定したチャネル、指定した状態に変更
        /// </summary>
        public void Plot(PLOT_TYPE plot, int ch, bool displayCheck)
        {
            // wplot stays null for unhandled plot types, so the final visibility step is skipped
            // and no plot changes.
            NationalInstruments.UI.WaveformPlot wplot = null;
            bool visible = false;

            if (plot == PLOT_TYPE.PLOT_MonitorWaveLine)
            {
                wplot = MonitorWaveLine;
                // ch must be 0 to 31. If displayCheck is false or no upper limits exist for ch,
                // visible stays false and the band is hidden.
                if (displayCheck && UpperLimitData[ch] != null)
                {
                    visible = true;
                    // Samples start at x 0 with LimitInterval scaled by 0.001 as the step: an
                    // interval of 5 places them at 0, 0.005, 0.010 and so on.
                    wplot.PlotY(UpperLimitData[ch], 0, (double)LimitInterval * 0.001);
                    MonitorWaveBaseLine.PlotY(LowerLimitData[ch], 0, (double)LimitInterval * 0.001);
                }
            }
            if (wplot != null)
            {
                wplot.Visible = visible;
            }
        }

        /// <summary>
        /// リミットデータをセット
        /// </summary>
        public void LimitDataSet(int ch, double[] Upper, double[] Lower, short Interval)
        {
            // The arrays are stored by reference, so later changes the caller makes to them appear
            // the next time Plot draws this channel; a ch outside 0 to 31 throws
            // IndexOutOfRangeException.
            UpperLimitData[ch] = Upper;
            LowerLimitData[ch] = Lower;
            LimitInterval = Interval;
        }
    }
}
