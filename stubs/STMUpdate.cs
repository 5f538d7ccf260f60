// Stand-in for the USB loader library used by the firmware window (a device stand-in).
// No USB loader is attached here, so SystemCheck answers false and the window never offers "USB".
using System;
using System.Diagnostics;

public class STMUpdate
{
    /// <summary>書込み進捗 (0..1)</summary>
    public Action<double> ProgressFunc { get; set; }

    /// <summary>USBローダーが接続されていれば true。ここには無いので常に false。</summary>
    public bool SystemCheck()
    {
        return false;
    }

    /// <summary>書込みは行えない: そのことを報告するだけ。</summary>
    public void WriteStart(string binPath)
    {
        Trace.WriteLine("STMUpdate: no USB loader attached, " + binPath + " was not written.");
        ProgressFunc?.Invoke(0);
    }
}
