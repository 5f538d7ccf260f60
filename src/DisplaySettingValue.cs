/*
 * Holds display settings for two graphs: Y limits, an overwrite count, several transparency
 * levels, a baseline plot delay and an erase flag, each starting at its initializer value.
 */
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

public class DisplaySettingValue
{

    public double Graph0_Max { get; set; } = 100;
    /// <summary>
    /// The minimums default to 0, so both graphs start at 0 to 100.
    /// </summary>
    public double Graph0_Min { get; set; }
    public double Graph1_Max { get; set; } = 100;
    public double Graph1_Min { get; set; }
    public int OverWriteTimes { get; set; } = 3;
    public int OverWriteTransparent { get; set; } = 20;
    public int Grid_x_Transparent { get; set; } = 22;
    public int Grid_y_Transparent { get; set; } = 22;
    public int BaseWaveTransparent { get; set; } = 15;
    public int MonitoringAreaTransparent { get; set; } = 15;
    public int MonitoringLineTransparent { get; set; } = 80;
    public int MonitorTransparent { get; set; } = 25;
    public int BaseWavePlotDelay { get; set; }
    public bool MaxTimesErase { get; set; }
    public DisplaySettingValue()
    {

    }
}
