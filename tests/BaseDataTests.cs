/*
 * Checks BaseData.ReadWaveDataFile on small Shift-JIS CSV files in temporary paths: which column a
 * channel number picks, that repeated times are skipped, and how interval and period are taken
 * from the header line or from the row times.
 */
using System.IO;
using System.Text;
using Xunit;

public class BaseDataTests
{
    static string WriteCsv(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines, Encoding.GetEncoding("shift-jis"));
        return path;
    }

    // The layout the program saves: a title line, the period and interval, the channel header, rows.
    static readonly string[] Saved =
    {
        "測定データ,2026/12/14 10:00:00",
        "Observation Period:0.03s Sampling Interval:10ms",
        "Elapsed Time,CH01,CH03",
        "0,0.10,1.00",
        "0.01,0.20,2.00",
        "0.01,0.25,2.50",
        "0.02,0.30,3.00",
        "0.03,0.40,4.00",
    };

    [Fact]
    public void ReadsTheChosenChannelIntervalAndPeriod()
    {
        string path = WriteCsv(Saved);
        try
        {
            // Channel 2 selects the CH03 column, whose rows hold 1, 2, 2.5, 3 and 4, and the
            // header's 10ms and 0.03s come back as interval 10 and period 0.03.
            var values = new BaseData().ReadWaveDataFile(path, 2, out int interval, out double period);
            // The repeated time 0.01 is skipped.
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, values);
            Assert.Equal(10, interval);
            Assert.Equal(0.03, period, 6);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void ChannelNotInTheFileGivesNull()
    {
        string path = WriteCsv(Saved);
        try
        {
            // Channel 1 would be CH02, which the header lacks.
            Assert.Null(new BaseData().ReadWaveDataFile(path, 1, out _, out _));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void IntervalComesFromTheRowsWhenTheHeaderHasNone()
    {
        string path = WriteCsv("Elapsed Time,CH01", "0,1", "0.005,2", "0.010,3");
        try
        {
            // With no period line, rows at 0, 0.005 and 0.010 s should give a 5 ms interval and
            // the last time, 0.01 s, as the period.
            var values = new BaseData().ReadWaveDataFile(path, 0, out int interval, out double period);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, values);
            Assert.Equal(5, interval);
            Assert.Equal(0.01, period, 6);
        }
        finally { File.Delete(path); }
    }
}
