/*
 * Runs DataFileSaveStreamClass through whole shots in a fresh temporary folder: file_save_start,
 * then file_save_data with two rows, then file_save_end, which returns the alarm and image flags.
 * The tests check the per-shot ALL file, the ALM copy made on alarm and the daily summary CSV.
 * Dispose removes the folder and every sibling entry whose name begins with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

public class DataFileSaveTests : IDisposable
{
    /// <summary>
    /// The GUID in the name gives each test instance its own folder, so tests do not see each
    /// other's files.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "mps08b_" + Guid.NewGuid().ToString("N"));
    static readonly DateTime Shot = new DateTime(2026, 12, 14, 10, 0, 0);

    public DataFileSaveTests() { Directory.CreateDirectory(dir); }

    public void Dispose()
    {
        // The save folder is built with backslashes, so under Mono it is a sibling entry of dir.
        foreach (string path in Directory.GetFileSystemEntries(Path.GetDirectoryName(dir), Path.GetFileName(dir) + "*"))
        {
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        }
    }

    // The paths are read back through the same strings the save code builds.
    string Folder => dir + "\\MOLD_20261214";
    string AllFile => Folder + "\\ALL_MOLD_20261214_100000_000042.csv";
    string AlarmFile => Folder + "\\ALM_MOLD_20261214_100000_000042.csv";
    string Summary => Folder + "\\MOLD_20261214.csv";

    static bool[] Channels()
    {
        var flags = new bool[32];
        flags[0] = true;
        flags[2] = true;
        return flags;
    }

    (bool, bool) SaveShot(DataFileSaveStreamClass save, uint alarmStatus, float peak = 2.5f)
    {
        // The 12345 and 1 arguments are expected to appear in the ALL file header as Observation
        // Period 12.3s and Sampling Interval 1ms.
        Assert.True(save.file_save_start(Shot, "MOLD", 42, Shot, dir, 12345, 1, Channels(), 0));
        save.file_save_data(new StringBuilder("0.000,1.00,2.00,\r\n0.001,1.50,2.50,\r\n"));
        var status = new List<CH_STATUS>(new CH_STATUS[32]);
        // Only CH03, index 2, gets the status under test, and the other entries are left as new
        // CH_STATUS[32] made them.
        status[2] = new CH_STATUS { error_status = alarmStatus, peak = peak };
        return save.file_save_end(status, Channels(), "42", 4, 1.5f, false);
    }

    [Fact]
    public void ShotWithAlarmKeepsAllFileAlarmCopyAndSummaryRow()
    {
        var save = new DataFileSaveStreamClass();
        save.SaveFlagSet(true, true, false, 0, false, false, false);
        // Alarm status 1 on CH03 should mark the shot NG with Error in its summary row and return
        // true for the alarm.
        var (alarm, image) = SaveShot(save, 1);

        Assert.True(alarm);
        Assert.False(image);
        string[] lines = File.ReadAllLines(AllFile);
        Assert.Equal(new[]
        {
            "Time:2026/12/14 10:00:00",
            "Observation Period:12.3s Sampling Interval:1ms",
            "Elapsed Time,CH01,CH03,",
            "Unit,[MPa],[MPa],",
            "0.000,1.00,2.00,",
            "0.001,1.50,2.50,",
        }, lines);
        Assert.Equal(lines, File.ReadAllLines(AlarmFile));

        string[] summary = File.ReadAllLines(Summary);
        Assert.Equal(2, summary.Length);
        Assert.StartsWith("DateTime,interval,Shot,Result,Error,MT_State,MD,CH01_error,CH03_error,CH01_integral,", summary[0]);
        Assert.StartsWith("2026/12/14 10:00:00,", summary[1]);
        Assert.Contains(",42,NG,Error,OK,", summary[1]);
    }

    [Fact]
    public void WithoutSaveAllTheAllFileIsGoneAndNoAlarmCopyIsMade()
    {
        var save = new DataFileSaveStreamClass();
        save.SaveFlagSet(false, true, false, 0, false, false, false);
        var (alarm, _) = SaveShot(save, 0);

        Assert.False(alarm);
        Assert.False(File.Exists(AllFile));
        Assert.False(File.Exists(AlarmFile));
        // With no alarm, the Result column holds "-" and the Error column is empty.
        Assert.Contains(",42,-,,OK,", File.ReadAllLines(Summary)[1]);
    }

    [Fact]
    public void NegativeValueRoundsAwayFromZeroInTheSummaryRow()
    {
        var save = new DataFileSaveStreamClass();
        save.SaveFlagSet(false, true, false, 0, false, false, false);
        SaveShot(save, 0, -1.5f);

        // The CH03 peak of -1.5 is expected as -1.50 in the summary row.
        Assert.Contains(",-1.50,", File.ReadAllLines(Summary)[1]);
    }

    [Fact]
    public void ShotThatWasNotStartedLeavesThePreviousShotsFileAlone()
    {
        var save = new DataFileSaveStreamClass();
        save.SaveFlagSet(true, true, true, 1, false, false, false);
        SaveShot(save, 0);

        // The next shot is not saved (no disk space, or saving off) but ends with an alarm.
        var status = new List<CH_STATUS>(new CH_STATUS[32]);
        status[0] = new CH_STATUS { error_status = 1 };
        // Shot 43 goes straight to file_save_end without file_save_start. It still reports the
        // alarm on CH01, but it must write no ALM file and must leave shot 42's ALL file in place.
        var (alarm, image) = save.file_save_end(status, Channels(), "43", 0, 0, false);
        Assert.True(alarm);
        Assert.False(image);
        Assert.False(File.Exists(AlarmFile));
        Assert.True(File.Exists(AllFile));
    }

    [Fact]
    public void SaveNeedsAnExistingDataFolder()
    {
        var save = new DataFileSaveStreamClass();
        // dir + "_missing" is never created, so the start is refused.
        Assert.False(save.file_save_start(Shot, "MOLD", 1, Shot, dir + "_missing", 1000, 1, Channels(), 0));
    }
}
