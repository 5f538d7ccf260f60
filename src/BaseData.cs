/*
 * Reads one channel of a baseline waveform from a comma-separated, Shift-JIS encoded log and
 * returns its samples as a list of doubles. It reads the file in one pass with two phases. Until
 * the selected channel's column is found, header lines are scanned for the observation period, the
 * sampling interval and the "Elapsed Time" column row. After that, each line with a numeric
 * elapsed time can add one sample. The sampling interval and total time span are returned through
 * out parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
public class BaseData
{
   

    //CSVファイルからベースライン波形のデータを取得する
    public List<double> ReadWaveDataFile(string FileName, int sel_ch, out int SamplingIntervalBuff, out  double TimeSpanSecBuff)
    {
        List<double> ReadDataList = new List<double>();
        SamplingIntervalBuff = 0;
        TimeSpanSecBuff = 0;
        // FileShare.ReadWrite lets the file be opened even while another process still holds it
        // open for writing.
        using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var sr = new StreamReader(fs, Encoding.GetEncoding("shift-jis")))
        {
            // Set to -1 once the channel column is found, so the first numeric time is accepted;
            // from then on it holds the last accepted time.
            double x_old = 120000000;
            // Index of the selected channel's column; 0 means the header phase is still running,
            // since column 0 holds the time.
            int ytag=0;
            while (!sr.EndOfStream)
            {
                string[] data = sr.ReadLine().Split(',');
                if (ytag == 0)
                {
                    if (data[0].IndexOf("Observation Period:", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        int index_temp = data[0].IndexOf("Sampling Interval:", StringComparison.OrdinalIgnoreCase);

                        if (index_temp >= 0)
                        {
                            // For a header such as "Observation Period:10s Sampling Interval:5ms",
                            // the text after the interval label gives 5 and the text before it
                            // gives 10.
                            if (int.TryParse((data[0].Substring(index_temp + "Sampling Interval:".Length)).Replace("ms", ""), out int samplingTemp))
                            {
                                SamplingIntervalBuff = samplingTemp;
                            }
                            if (double.TryParse((data[0].Remove(index_temp)).Replace("Observation Period:", "").Replace("s ", ""), out double timeTemp))
                            {
                                TimeSpanSecBuff = timeTemp;
                            }
                        }
                    }

                    if (data[0] == "Elapsed Time")
                    {
                        for (int i = 1; i < data.Length; i++)
                        {
                            if (data[i].Length == 4 && data[i].StartsWith("CH", StringComparison.OrdinalIgnoreCase))
                            {
                                // Two-digit labels map to zero-based numbers: "CH12" gives 1*10 +
                                // 2 - 1 = 11, which is compared with sel_ch; if several columns
                                // match, the last one wins.
                                int ch = ((data[i][2] - '0') * 10) + ((data[i][3] - '0') - 1);
                                if (ch == sel_ch)
                                {
                                    ytag = i;
                                    x_old = -1;
                                }
                            }
                        }
                        if (ytag == 0)
                        {
                            // A header row with no matching channel column gives null rather than
                            // an empty list.
                            return null;
                        }
                    }

                }
                else
                {
                    if (double.TryParse(data[0], out double x_val))
                    {
                        // When the previous accepted time is exactly 0, this row's time in seconds
                        // becomes the interval in ms, e.g. 0.005 s gives 5.
                        if (x_old == 0)
                        {
                            SamplingIntervalBuff = (int)(x_val * 1000);
                        }
                        // Rows whose time is not strictly greater than the last accepted one are
                        // skipped; a non-numeric value still advances the time but adds no sample.
                        if (x_val > x_old)
                        {
                            x_old = x_val;
                            if (double.TryParse(data[ytag], out double y_val))
                            {
                                ReadDataList.Add( y_val );
                            }
                        }
                    }
                }
                
            }
        }
        // Replaces any period read from the header with interval × (samples - 1): 5 ms and 201
        // samples give 1.0 s.
        TimeSpanSecBuff = SamplingIntervalBuff * ((double)ReadDataList.Count() - 1) / 1000;
        return ReadDataList;
    }
}
