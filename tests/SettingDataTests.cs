/*
 * Checks that MPSDataClass.Clone copies nested channel, sensor, monitor and I/O port settings
 * deeply, and that CMD_0B_DATA marshals to 564 bytes.
 */
using System.Runtime.InteropServices;
using MPS08B_Application;
using Xunit;

public class SettingDataTests
{
    [Fact]
    public void CloneKeepsTheSettingsAndIsIndependent()
    {
        var data = new MPSDataClass();
        MPSDataClass.ModuleClass.FileData file = data.module[1].file[5];
        file.channel_name[3] = "Gate";
        file.channel_setting[3].sensor.Sensitivity = 1234;
        file.channel_setting[3].sensor.Shape.RoundDiameter = 2.5f;
        file.channel_setting[3].monitor.zone[1].Val.max = 77;
        file.ioportSetting.in_port[4].Type = 3;
        file.ioportSetting.out_port[2].ch_sel = 0x0F;

        MPSDataClass copy = data.Clone<MPSDataClass>();
        MPSDataClass.ModuleClass.FileData copied = copy.module[1].file[5];
        Assert.Equal("Gate", copied.channel_name[3]);
        Assert.Equal(1234, copied.channel_setting[3].sensor.Sensitivity);
        Assert.Equal(2.5f, copied.channel_setting[3].sensor.Shape.RoundDiameter);
        Assert.Equal(77, copied.channel_setting[3].monitor.zone[1].Val.max);
        // Time.min was not set above, so 3000 is the constructed value that the copy carries over.
        Assert.Equal(3000, copied.channel_setting[3].monitor.zone[1].Time.min);
        Assert.Equal(3, copied.ioportSetting.in_port[4].Type);
        Assert.Equal(0x0Fu, copied.ioportSetting.out_port[2].ch_sel);

        // Changing the copy must leave the source untouched, which a copy sharing the nested
        // objects would not do.
        copied.channel_setting[3].monitor.zone[1].Val.max = 10;
        copied.channel_name[3] = "Runner";
        Assert.Equal(77, file.channel_setting[3].monitor.zone[1].Val.max);
        Assert.Equal("Gate", file.channel_name[3]);
    }

    [Fact]
    public void DataFrameHasTheSizeCmdAnalysisAccepts()
    {
        // Marshal.SizeOf gives the unmanaged layout size, which must equal the 564-byte frame.
        Assert.Equal(564, Marshal.SizeOf(typeof(CMD_0B_DATA)));
    }
}
