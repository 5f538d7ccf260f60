using MPS08B_Application;
using System;
using System.Runtime.InteropServices;

// Protocol structs sent and received by CommandClass and MainWindow.CmdAnalysis.
// No StructLayout attribute: default sequential layout, so declaration order is the wire order.
// Scalars are auto-properties (XmlSerializer sees them); nested structs, strings and arrays are
// public fields so callers can write their members in place.

/// <summary>
/// Common header of every frame: cmd at offset 0, Length (whole frame in bytes) at offset 2.
/// </summary>
public struct CMD_HEADER
{
    public UInt16 cmd { get; set; }
    public UInt16 Length { get; set; }
    public byte module { get; set; }
    public byte file { get; set; }
    public byte channel { get; set; }
    public byte option { get; set; }    //  0 = not busy (clears write_busy)
};

/// <summary>
/// RTC date and time, every byte in BCD.
/// </summary>
public struct CMD_TIME_SETTING
{
    public byte Second { get; set; }    //  bit7 set on write
    public byte Minute { get; set; }
    public byte Hour { get; set; }
    public byte Week { get; set; }      //  Sunday = 1
    public byte Date { get; set; }
    public byte Month { get; set; }     //  bit5 = leap year
    public byte Year { get; set; }      //  last two digits
    public byte Control { get; set; }
};

/// <summary>
/// Shot counters.
/// </summary>
public struct SHOT_COUNT
{
    public UInt32 OK { get; set; }
    public UInt32 NG { get; set; }
    public UInt32 Counter { get; set; }
    public UInt32 ContinuousNG { get; set; }
};

/// <summary>
/// Flash write request: copy length bytes from source_address to destination_address.
/// </summary>
public struct FLASH_WRITE
{
    public UInt32 source_address { get; set; }
    public UInt32 destination_address { get; set; }
    public UInt32 length { get; set; }
};

/// <summary>
/// Result of one channel at the end of a shot.
/// </summary>
public struct CH_STATUS
{
    public UInt32 error_status { get; set; }    //  low word = alarm, high word = error
    public float integral { get; set; }
    public float peak { get; set; }
    public float peak_integral { get; set; }
    public UInt32 peak_time { get; set; }
    public float section_average { get; set; }
    public float section_integral { get; set; }
    public float section_integral_2 { get; set; }
    public float pointMonitor { get; set; }
    public float eject_Monitor { get; set; }
    public UInt32 RisingTime { get; set; }
    public UInt32 FallingTime { get; set; }
    public float last_data { get; set; }        //  last sample of the shot
};

/// <summary>
/// 0x0A: start of a shot.
/// </summary>
public struct CMD_0A_START
{
    public CMD_HEADER header;
    public UInt32 measuringTime { get; set; }
    public UInt32 samplingTime { get; set; }
    public UInt32 triggerInterval { get; set; }
    public UInt32 sensor_flag { get; set; }     //  bit n = channel n in use
    public UInt32 mode { get; set; }            //  0 = monitor, otherwise maintenance
    public UInt32 optionFlag { get; set; }      //  SET_OPTION_FLAG bits
    public UInt32 shot_number { get; set; }
    public CMD_TIME_SETTING triggerDate;

    public enum SET_OPTION_FLAG : uint
    {
        ShotCountSetMask = 0x00000001,      //  set: the shot is not saved
        AlarmErrorCheckMask = 0x00000002,
    }
};

/// <summary>
/// 0x0B: wave data, 32 values per row (one per channel), count rows.
/// </summary>
public struct CMD_0B_DATA
{
    public CMD_HEADER header;
    public UInt32 measuringPoint { get; set; }  //  sample number of the first row
    public UInt32 count { get; set; }
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 137)]
    public float[] data;
};

/// <summary>
/// 0x0C / 0x0D: end of a shot; 0x0C carries channels 0-15, 0x0D channels 16-31.
/// </summary>
public struct CMD_0C_END
{
    public CMD_HEADER header;
    public UInt32 measuringPoint { get; set; }
    public UInt32 count { get; set; }
    public SHOT_COUNT shotCount;
    public UInt32 MD_Error { get; set; }
    public float MD_Value { get; set; }
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public CH_STATUS[] ch_status;
};

public struct CMD_10_Identification
{
    public CMD_HEADER header;
    public ID_INFO id_info;
};

public struct CMD_21_System
{
    public CMD_HEADER header;
    public UInt32 measuringTime { get; set; }
    public UInt32 samplingTime { get; set; }
    public UInt32 alarm_OnCounter { get; set; }
    public UInt16 DeviceExsit { get; set; }     //  bit n = module n present
    public byte MasterSlaveAddress { get; set; }
    public byte reserve { get; set; }
    public SENSOR_UNIT SensorUnit;
};

public struct CMD_22_ModuleSetting
{
    public CMD_HEADER header;
    public MODULE_INFO module_info;
};

public struct CMD_23_FileSetting
{
    public CMD_HEADER header;
    public FILE_INFO file_info;
};

public struct CMD_24_ChannelSetting
{
    public CMD_HEADER header;
    public CMD_CH_Setting ch_setting;
};

public struct CMD_25_IOSetting
{
    public CMD_HEADER header;
    public IOPortSetting ioportSetting;
};

public struct CMD_31_Mode
{
    public CMD_HEADER header;
    public UInt32 mode { get; set; }
};

public struct CMD_32_Shot
{
    public CMD_HEADER header;
    public SHOT_COUNT shotCount;
};

public struct CMD_40_Time
{
    public CMD_HEADER header;
    public CMD_TIME_SETTING time_setting;
};

public struct CMD_41_rotateHourSettig
{
    public CMD_HEADER header;
    public int rotateHour { get; set; }
    public int rotateMinute { get; set; }
};

public struct CMD_50_PortAndDAC
{
    public CMD_HEADER header;
    public UInt16 IN { get; set; }
    public UInt16 OUT { get; set; }
    public UInt16 PushSwitch { get; set; }
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public UInt16[] DAC_Value;
};

public struct CMD_60_ShotMessage
{
    public CMD_HEADER header;
    public UInt16 ShotCommand { get; set; }
    public UInt16 Argc { get; set; }
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 120)]
    public UInt32[] Args;
};

public struct CMD_E1_NoTrigger
{
    public CMD_HEADER header;
    public UInt32 NoTriggerTime { get; set; }
};

/// <summary>
/// RAM read/write in 512-byte blocks.
/// </summary>
public struct CMD_F1_RAM
{
    public CMD_HEADER header;
    public UInt16 write_length { get; set; }
    public UInt16 read_length { get; set; }
    public UInt32 address { get; set; }
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
    public byte[] data;
};

public struct CMD_F2_FlashFirmware
{
    public CMD_HEADER header;
    public FLASH_WRITE fw;
};

public struct CMD_F3_LimitWaveFlashData
{
    public CMD_HEADER header;
    public FLASH_WRITE fw;
};

public struct CMD_F4_MAC_Address
{
    public CMD_HEADER header;
    public UInt32 MacAddress { get; set; }
};

public struct CMD_F5_USB_Test
{
    public CMD_HEADER header;
    public UInt32 test_mode { get; set; }       //  CommandClass.USB_TEST_MODE
};

public struct CMD_F6_SpecialFlashData
{
    public CMD_HEADER header;
    public FLASH_WRITE fw;
};

/// <summary>
/// Ten inputs and ten outputs; both arrays must hold exactly ten items when marshalled.
/// </summary>
public struct IOPortSetting
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
    public InputPort_Setting[] in_port;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
    public OutputPort_Setting[] out_port;
};

/// <summary>
/// Sensor shape and size.
/// </summary>
public struct SHAPE_SETTING
{
    public UInt32 shape { get; set; }           //  index of the shape choice
    public float RoundDiameter { get; set; }
    public float RectWidth { get; set; }
    public float RectHeight { get; set; }
    public float Area { get; set; }
};

/// <summary>
/// Sensor kind and scaling.
/// </summary>
public struct SENSOR_SETTING
{
    public byte Type { get; set; }              //  sensor type code
    public UInt16 Sensitivity { get; set; }
    public float CorrectionFactor { get; set; }
    public SHAPE_SETTING Shape;
};

/// <summary>
/// Setting of one channel. trigger_offset must hold exactly eight items when marshalled.
/// </summary>
public struct CMD_CH_Setting
{
    public byte use_flag { get; set; }
    public byte SensorKind { get; set; }        //  SET_SENSOR_KIND bits
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string name;
    public SENSOR_SETTING sensor;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public float[] trigger_offset;
    public MPS08B_Application.Monitor monitor;

    public static class SET_SENSOR_KIND
    {
        public const byte SENSOR_SETTING_ENABLE = 0x80;     //  the channel is in use
    }
};

namespace MPS08B_Application
{
    /// <summary>
    /// Alarm limits of one channel. zone must hold exactly two items when marshalled.
    /// </summary>
    public struct Monitor
    {
        public int alarm_flag { get; set; }     //  bit per alarm overlay (SetAlarmFlag)
        public MeasureLimit Average;
        public MeasureLimit IntegrationCheck;
        public MeasureLimit PeakIntegration;
        public TimeLimit PeakTime;
        public PointMonitor pointMonitor;
        public UpDown Rising;
        public UpDown Falling;
        public TimeAndVal SectionAverage;
        public TimeAndVal SectionIntegral;
        public TimeAndVal SectionIntegral_2;
        public TimeAndVal EjectMonitor;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Zone[] zone;
    };

    public struct Zone
    {
        public TimeLimit Time;
        public MeasureLimit Val;
        public int method { get; set; }
    };

    public struct TimeAndVal
    {
        public TimeLimit Time;
        public MeasureLimit Val;
    };

    /// <summary>
    /// Rising / falling edge: the time window in which the wave must cross val.
    /// </summary>
    public struct UpDown
    {
        public TimeLimit Time;
        public float val { get; set; }
    };

    /// <summary>
    /// Value limits checked at one point in time.
    /// </summary>
    public struct PointMonitor
    {
        public int time { get; set; }
        public MeasureLimit Val;
    };
}
