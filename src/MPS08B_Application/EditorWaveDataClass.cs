/*
 * Draws sensor traces on the inherited MainWaveformGraph for an editor view: any number of thin
 * green source traces kept in a list, plus a yellow average line and a red band between upper and
 * lower limit lines. SensorLineDraw is the shared drawing step; it loads a plot with data, puts it
 * on the graph once and leaves it hidden, so each caller sets visibility afterwards. The band and
 * average plots live as long as the object and are disposed by Free, while source traces are
 * created by SourceWaveAdd and are taken off the graph and disposed by SourceWaveClear.
 */
using NationalInstruments.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MPS08B_Application
{
    class EditorWaveDataClass : WaveDataClass
    {
        /// <summary>
        /// The source wave plots are not disposed by Free; SourceWaveClear takes them off the graph
        /// and disposes them.
        /// </summary>
        private List<WaveformPlot> SourceWave = new List<WaveformPlot>();
        /// <summary>
        /// Upper limit line; WaveMakeFromData makes it fill down to the lower line, so the two draw
        /// as one shaded band.
        /// </summary>
        private WaveformPlot StandardDeviationUpDataPlot { get; } = new WaveformPlot();
        private WaveformPlot StandardDeviationDownDataPlot { get; } = new WaveformPlot();
        private WaveformPlot SensorAvgDataPlot { get; } = new WaveformPlot();
        public EditorWaveDataClass()
        {
        }
        ~EditorWaveDataClass()
        {
            Free();
        }
        public void Free()
        {
            StandardDeviationUpDataPlot.Dispose();
            StandardDeviationDownDataPlot.Dispose();
            SensorAvgDataPlot.Dispose();
        }
        /// <summary>
        /// Hides and empties each plot, then takes it off the graph and disposes it before
        /// dropping it.
        /// </summary>
        public void SourceWaveClear()
        {
            for(int i =0; i < SourceWave.Count; i++)
            {
                SourceWave[i].ClearData();
                SourceWave[i].Visible = false;
                MainWaveformGraph.Plots.Remove(SourceWave[i]);
                SourceWave[i].Dispose();
            }
            SourceWave.Clear();
        }
        /// <summary>
        /// ReadCntM is expected to equal the list's count before this call, so it indexes the plot
        /// just added; the trace stays hidden until SourceWaveVisible shows it by that same index.
        /// </summary>
        public void SourceWaveAdd(List<double> SensorData, int ReadCntM, int increment)
        {
            SourceWave.Add(new WaveformPlot());
            SensorLineDraw(SourceWave[ReadCntM], SensorData, increment);
            SourceWave[ReadCntM].LineColor = System.Drawing.Color.Green; 
            SourceWave[ReadCntM].LineWidth = 0.1f;
        }
        public void SourceWaveVisible(bool Visible, int fi)
        {
            SourceWave[fi].Visible = Visible;
        }
        public void WaveMakeFromData(List<double> UpperLimitData, List<double> LowerLimitData, List<double> SensorAverage, int interval)
        {
            SensorLineDraw(StandardDeviationUpDataPlot, UpperLimitData, interval);
            // Masking with 0x00FFFFFF keeps red's RGB and OR-ing 0x80000000 sets alpha 128 for a
            // half-transparent line; unchecked is needed because that constant exceeds
            // int.MaxValue.
            StandardDeviationUpDataPlot.LineColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Red.ToArgb() & 0x00FFFFFF | unchecked((int)0x80000000));
            StandardDeviationUpDataPlot.Visible = true;
            StandardDeviationUpDataPlot.BasePlot = StandardDeviationDownDataPlot;
            StandardDeviationUpDataPlot.FillBase = XYPlotFillBase.Plot;
            StandardDeviationUpDataPlot.FillMode = PlotFillMode.Fill;
            // The fill uses alpha 0x40 (64), fainter than the 128 of the two edge lines.
            StandardDeviationUpDataPlot.FillToBaseColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Red.ToArgb() & 0x00FFFFFF | 0x40000000);
            SensorLineDraw(StandardDeviationDownDataPlot, LowerLimitData, interval);
            StandardDeviationDownDataPlot.LineColor = System.Drawing.Color.FromArgb(System.Drawing.Color.Red.ToArgb() & 0x00FFFFFF | unchecked((int)0x80000000));
            StandardDeviationDownDataPlot.Visible = true;
            SensorLineDraw(SensorAvgDataPlot, SensorAverage, interval);
            SensorAvgDataPlot.LineColor = System.Drawing.Color.Yellow;
            SensorAvgDataPlot.LineWidth = 2;
            SensorAvgDataPlot.Visible = true;
        }

        public void SensorLineDraw(WaveformPlot WaveformPlot, List<double> SensorData, int Increment)
        {
            WaveformPlot.ClearData();
            WaveformPlot.Visible = false;
            // Empty data ends here with the plot cleared and hidden.
            if (SensorData.Count() > 0)
            {
                WaveformPlot.HistoryCapacity = SensorData.Count();
                // Increment is scaled by 0.001: an Increment of 10 gives an x step of 0.01, so 500
                // samples span 0 to 4.99.
                WaveformPlot.DefaultIncrement = Increment * 0.001;
                // Removing before adding keeps a single entry for this plot in the graph when it
                // is drawn again.
                MainWaveformGraph.Plots.Remove(WaveformPlot);
                MainWaveformGraph.Plots.Add(WaveformPlot);
                WaveformPlot.PlotY(SensorData.ToArray());
            }
        }
    }
}
