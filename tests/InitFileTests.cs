/*
 * Round-trips an InitFileClass through XmlSerializer with UTF-8 written without a BOM, and checks
 * that plain fields, the nested display settings and single entries inside the fixed-size arrays
 * survive.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Xunit;

public class InitFileTests
{
    [Fact]
    public void InitFileKeepsTheProgramSettingsAcrossASaveAndOpen()
    {
        var init = new InitFileClass
        {
            IP_Address = "127.0.0.1",
            DataDirectory = "Data",
            Language = "ja-JP",
            SaveData_Alarm = true,
            ViewGridDivide = 2,
            displaySettingValue = new DisplaySettingValue { OverWriteTimes = 7, Grid_x_Transparent = 40 },
        };
        // waveColor, waveRange and InputPortName are indexed at once, so a new InitFileClass must
        // already hold their elements, and waveColor is expected to still have 32 after reading.
        init.waveColor[5].R = 200;
        init.waveRange[1].max_y = 35.5;
        init.InputPortName[39] = "Mold closed";

        // The same form MainWindow.xmlSave and xmlOpen use for init.xml.
        var serializer = new XmlSerializer(typeof(InitFileClass));
        var text = new MemoryStream();
        using (var writer = new StreamWriter(text, new UTF8Encoding(false)))
            serializer.Serialize(writer, init);
        // The new stream over the written bytes makes the serializer read from the start.
        var read = (InitFileClass)serializer.Deserialize(new MemoryStream(text.ToArray()));

        Assert.Equal("127.0.0.1", read.IP_Address);
        Assert.Equal("ja-JP", read.Language);
        Assert.True(read.SaveData_Alarm);
        Assert.Equal(2, read.ViewGridDivide);
        Assert.Equal(7, read.displaySettingValue.OverWriteTimes);
        Assert.Equal(40, read.displaySettingValue.Grid_x_Transparent);
        Assert.Equal(32, read.waveColor.Length);
        Assert.Equal(200, read.waveColor[5].R);
        Assert.Equal(35.5, read.waveRange[1].max_y);
        Assert.Equal("Mold closed", read.InputPortName[39]);
    }
}
