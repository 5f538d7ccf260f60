/*
 * Holds the settings tree the application keeps for four modules and can deep-copy it through XML.
 * MPSDataClass owns four ModuleClass entries. Each ModuleClass owns 100 FileData slots. Each
 * FileData owns eight channel settings, eight channel names, a FILE_INFO block and ten input and
 * ten output port settings. Every level fills these child arrays with defaults in its constructor,
 * so a freshly built tree has no null slots in them. The structs at the bottom carry MarshalAs
 * attributes that fix inline string and array sizes for marshaling, while their public properties
 * wrap private fields so XmlSerializer, which reads only public members, still copies them.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using NationalInstruments.UI.WindowsForms;
using NationalInstruments.UI;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace MPS08B_Application
{
    /// <summary>
    /// Top of the settings tree; a default instance uses the same measuring and sampling times,
    /// 10000 and 1, as the FILE_INFO defaults set in FileData.
    /// </summary>
    public class MPSDataClass
    {
        public UInt32 measuringTime { get; set; }
        public UInt32 samplingTime { get; set; }
        public UInt32 alarm_OnCounter { get; set; }
        public UInt32 alarm_pulse_flag { get; set; }
        public string FileName { get; set; }
        public bool alarm_enable { get; set; }

        /// <summary>
        /// Fixed at four modules; the constructor fills every slot, so module[0] to module[3] can
        /// be indexed without null checks.
        /// </summary>
        public ModuleClass[] module { get; set; } = new ModuleClass[4];

        public MPSDataClass()
        {
            measuringTime = 10000;
            samplingTime = 1;
            alarm_OnCounter = 0;
            alarm_pulse_flag = 1;
            for (int i = 0; i < 4; i++)
            {
                module[i] = new ModuleClass();
            }
        }

        /// <summary>
        /// Deep copy by round trip: the object is written as XML into memory and read back, so the
        /// copy shares no references with the source. Only members XmlSerializer can see, which are
        /// public fields and public read-write properties, survive the trip. T must be a type the
        /// serializer can write this instance as; Clone&lt;MPSDataClass&gt;() returns an
        /// independent MPSDataClass.
        /// </summary>
        public T Clone<T>()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stream, this);
                // Rewind before reading, otherwise the reader would start at the end of the XML
                // just written and find nothing.
                stream.Position = 0;
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// モジュール情報構造体
        /// ボード情報の保持
        /// </summary>
        public class ModuleClass
        {

            /// <summary>
            /// ExistSet changes this together with the flags tied to it; assigning it directly
            /// skips that bookkeeping.
            /// </summary>
            public bool exist { get; set; }
            /// <summary>
            /// 最初読み込みから、時刻設定を行うかの判定フラグ
            /// </summary>
            public bool TimeSetFlag { get; set; }
            /// <summary>
            /// ファームウェアのバージョン
            /// </summary>
            public UInt32 Version { get; set; }
            /// <summary>
            /// ファームウェアのバージョンチェック（設定通り設定されているか）
            /// </summary>
            public bool VersionCheck { set; get; }

            /// <summary>
            /// ファームウェアのメジャー（より）バージョンチェック（最低要求バージョンを満たしているか）
            /// </summary>
            public bool MajorVersionCheck { set; get; }
            /// <summary>
            /// STM Filingの一時保存用ファイル番号
            /// </summary>
            public byte fileNumber { get; set; }

            public string modueSetName_string { get; set; } = "";
            public ID_INFO id_info { get; set; }
            public MODULE_INFO moduleInfo;

            /// <summary>
            /// Each slot is built with full default settings, so one module alone holds 800 channel
            /// settings.
            /// </summary>
            public FileData[] file { get; set; } = new FileData[100];
            public ModuleClass()
            {
                for (int i = 0; i < 100; i++)
                {
                    file[i] = new FileData();
                }
            }

            /// <summary>
            /// Records whether the module is present. Only a change from absent to present raises
            /// TimeSetFlag; a repeated true leaves it alone, and this method never clears it.
            /// Marking the module absent zeroes Version and clears both version checks so that
            /// firmware data does not outlive the module. Example: with exist false, ExistSet(true)
            /// sets TimeSetFlag; a second ExistSet(true) changes nothing.
            /// </summary>
            public void ExistSet(bool e)
            {
                if (e == true)
                {
                    if (exist == false)
                    {
                        TimeSetFlag = true;
                    }
                }
                else
                {
                    this.Version = 0;
                    this.VersionCheck = false;
                    this.MajorVersionCheck = false;
                }
                exist = e;
            }

            /// <summary>
            /// One stored setting set for a module: timing and alarm values, eight named channels
            /// with sensor data and monitor limits, and the I/O port assignment.
            /// </summary>
            public class FileData
            {
                /// <summary>
                /// A public field, not a property: FILE_INFO is a struct, so assigning
                /// file_info.measuringTime writes into this stored value, which a property getter's
                /// copy would not allow. Defaults are a measuring time of 10000 and an alarm pulse
                /// time of 1000, both in µs by FILE_INFO's comments, with sampling time 1.
                /// </summary>
                public FILE_INFO file_info = new FILE_INFO { measuringTime = 10000, samplingTime = 1, alarm_pulse_flag = 1, alarm_pulse_time = 1000 };

                public CMD_CH_Setting[] channel_setting { get; set; } = new CMD_CH_Setting[8];
                public string[] channel_name { get; set; } = new string[8];

                public IOPortSetting ioportSetting;
                public string file_name { get; set; } = "";

                /// <summary>
                /// Gives every channel the same default sensor data and monitor limits and names it
                /// by its one-based number, then sets up the ports. Each monitor sub-object is
                /// created before its limits are written.
                /// </summary>
                public FileData()
                {
                    for (int j = 0; j < 8; j++)
                    {
                        this.channel_setting[j] = new CMD_CH_Setting();
                        this.channel_setting[j].use_flag = 0xFF;
                        this.channel_setting[j].SensorKind = 0x80;
                        // Example: j = 0 gives "Sensor_1" and j = 7 gives "Sensor_8".
                        this.channel_name[j] = "Sensor_" + (j + 1);
                        this.channel_setting[j].sensor.Type = 0x31;
                        this.channel_setting[j].sensor.Sensitivity = 1000;
                        this.channel_setting[j].sensor.CorrectionFactor = 0;
                        this.channel_setting[j].sensor.Shape.Area = 1;
                        this.channel_setting[j].sensor.Shape.RectHeight = 1;
                        this.channel_setting[j].sensor.Shape.RectWidth = 1;
                        this.channel_setting[j].sensor.Shape.RoundDiameter = 1;


                        // Eight trigger offsets per channel, all starting at 0.
                        this.channel_setting[j].trigger_offset = new float[8];
                        this.channel_setting[j].monitor = new MPS08B_Application.Monitor();
                        this.channel_setting[j].monitor.zone = new Zone[2];
                        this.channel_setting[j].monitor.EjectMonitor = new TimeAndVal();
                        this.channel_setting[j].monitor.SectionAverage = new TimeAndVal();
                        this.channel_setting[j].monitor.SectionIntegral = new TimeAndVal();
                        this.channel_setting[j].monitor.PeakIntegration = new MeasureLimit();
                        this.channel_setting[j].monitor.PeakTime = new TimeLimit();
                        this.channel_setting[j].monitor.Rising = new UpDown();
                        this.channel_setting[j].monitor.Falling = new UpDown();
                        this.channel_setting[j].monitor.Average = new MeasureLimit();
                        this.channel_setting[j].monitor.pointMonitor = new PointMonitor();
                        // Default zone windows: zone 0 spans 1000–2000 with values 40–80, zone 1
                        // spans 3000–4000 with values 10–30. MonitorPlot.Plot scales times by
                        // 0.001, so drawn there these become 1–2 s and 3–4 s on the graph.
                        this.channel_setting[j].monitor.zone[0].Time.min = 1000;
                        this.channel_setting[j].monitor.zone[0].Time.max = 2000;

                        this.channel_setting[j].monitor.zone[0].Val.min = 40;
                        this.channel_setting[j].monitor.zone[0].Val.max = 80;
                        this.channel_setting[j].monitor.zone[0].method = 0;

                        this.channel_setting[j].monitor.zone[1].Time.min = 3000;
                        this.channel_setting[j].monitor.zone[1].Time.max = 4000;

                        this.channel_setting[j].monitor.zone[1].Val.min = 10;
                        this.channel_setting[j].monitor.zone[1].Val.max = 30;
                        this.channel_setting[j].monitor.zone[1].method = 1;
                        // Integration check, average and peak integration all share the range
                        // 0–12000.
                        this.channel_setting[j].monitor.IntegrationCheck.min = 0;
                        this.channel_setting[j].monitor.IntegrationCheck.max = 12000;
                        this.channel_setting[j].monitor.Average.min = 0;
                        this.channel_setting[j].monitor.Average.max = 12000;
                        this.channel_setting[j].monitor.PeakIntegration.min = 0;
                        this.channel_setting[j].monitor.PeakIntegration.max = 12000;
                        this.channel_setting[j].monitor.pointMonitor.time = 1000;
                        this.channel_setting[j].monitor.pointMonitor.Val.min = 40;
                        this.channel_setting[j].monitor.pointMonitor.Val.max = 80;

                        // PeakTime is an integer TimeLimit, unlike the float MeasureLimit ranges
                        // above.
                        this.channel_setting[j].monitor.PeakTime.min = 0;
                        this.channel_setting[j].monitor.PeakTime.max = 2000;

                        // Rising and falling checks each take a time window and one threshold
                        // value rather than a value range.
                        this.channel_setting[j].monitor.Rising.Time.min = 1000;
                        this.channel_setting[j].monitor.Rising.Time.max = 2000;
                        this.channel_setting[j].monitor.Rising.val = 60;

                        this.channel_setting[j].monitor.Falling.Time.min = 3000;
                        this.channel_setting[j].monitor.Falling.Time.max = 4000;
                        this.channel_setting[j].monitor.Falling.val = 30;

                        this.channel_setting[j].monitor.SectionAverage.Time.min = 1000;
                        this.channel_setting[j].monitor.SectionAverage.Time.max = 2000;
                        this.channel_setting[j].monitor.SectionAverage.Val.min = 0;
                        this.channel_setting[j].monitor.SectionAverage.Val.max = 6000;

                        this.channel_setting[j].monitor.SectionIntegral.Time.min = 1000;
                        this.channel_setting[j].monitor.SectionIntegral.Time.max = 2000;
                        this.channel_setting[j].monitor.SectionIntegral.Val.min = 0;
                        this.channel_setting[j].monitor.SectionIntegral.Val.max = 6000;

                        this.channel_setting[j].monitor.SectionIntegral_2.Time.min = 1000;
                        this.channel_setting[j].monitor.SectionIntegral_2.Time.max = 2000;
                        this.channel_setting[j].monitor.SectionIntegral_2.Val.min = 0;
                        this.channel_setting[j].monitor.SectionIntegral_2.Val.max = 6000;
                        this.channel_setting[j].monitor.EjectMonitor.Time.min = 3000;
                        this.channel_setting[j].monitor.EjectMonitor.Time.max = 4000;
                        this.channel_setting[j].monitor.EjectMonitor.Val.min = 0;
                        this.channel_setting[j].monitor.EjectMonitor.Val.max = 10;
                    }
                    // Ten ports in each direction; the arrays must exist before any element below
                    // is written.
                    ioportSetting.in_port = new InputPort_Setting[10];
                    ioportSetting.out_port = new OutputPort_Setting[10];
                    for (int k = 0; k < 10; k++)
                    {
                        ioportSetting.in_port[k] = new InputPort_Setting();
                        ioportSetting.out_port[k] = new OutputPort_Setting();
                    }
                    // Only the first two inputs and the first output get non-zero defaults; the
                    // other ports keep all-zero settings. Because the port types are structs,
                    // indexing the array writes straight into the stored element.
                    ioportSetting.in_port[0].Type = 1;
                    ioportSetting.in_port[0].Option = 0;
                    ioportSetting.in_port[0].edge = 0;
                    ioportSetting.in_port[1].Type = 2;
                    ioportSetting.in_port[1].Option = 0;
                    ioportSetting.in_port[1].edge = 0;
                    ioportSetting.out_port[0].Type = 1;
                    ioportSetting.out_port[0].Option = 0;
                    ioportSetting.out_port[0].action = 0;
                    // ch_sel is a 32-bit mask; this default sets every bit.
                    ioportSetting.out_port[0].ch_sel = 0xFFFFFFFF;
                }
            }
        }
    }
    /// <summary>
    /// Identity block read from a module. The private fields come first, and with the default
    /// sequential struct layout they fix the marshaled order. InformatinString is marshaled as a
    /// fixed 128-character inline buffer. The properties expose the private fields to
    /// XmlSerializer, which ignores non-public members.
    /// </summary>
    public struct ID_INFO
    {
        private UInt32 _moduleUniqueNumber;
        private UInt32 _versionID;
        private UInt32 _structVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string InformatinString;
        public UInt32 moduleUniqueNumber { get { return _moduleUniqueNumber; } set { _moduleUniqueNumber = value; } }      //  モジュールの固有情報（機種情報など）
        public UInt32 VersionID { get { return _versionID; } set { _versionID = value; } }                  //  モジュールのファームウェアバージョン
        public UInt32 StructVersion { get { return _structVersion; } set { _structVersion = value; } }           //  モジュールのPC用構造体バージョン
    };

    /// <summary>
    /// Holds a file number and a set name; the name is marshaled as a fixed 32-character inline
    /// buffer.
    /// </summary>
    public struct MODULE_INFO
    {
        private UInt32 _fileNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string modueSetName;
        public UInt32 FileNumber { get { return _fileNumber; } set { _fileNumber = value; } }

    };

    /// <summary>
    /// Four single-byte values; as auto-properties their backing fields keep this order and form a
    /// four-byte block inside FILE_INFO.
    /// </summary>
    public struct SENSOR_UNIT
    {
        public byte SensorUnit_0 { get; set; }
        public byte SensorUnit_1 { get; set; }
        public byte Reserve { get; set; }
        public byte SamplingUnitCheck { get; set; }
    };
    /// <summary>
    /// Per-file timing and alarm block. Field order, not property order, sets the marshaled layout:
    /// the 32-character name, eight UInt32 values, SENSOR_UNIT, use_sensor_info, then ten reserved
    /// UInt32s.
    /// </summary>
    public struct FILE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string setting_fileName;
        private UInt32 _measuringTime;
        private UInt32 _samplingTime;
        private UInt32 _triggerDelayTime;
        private UInt32 _alarmPulseTime;
        private UInt32 _alarmPulseFlag;
        private UInt32 _alarmContinueErrorCheck;
        private UInt32 _shotCompletePulseWidth;
        private UInt32 _productScheduleCount;
        public SENSOR_UNIT SensorUnit;
        private UInt32 _useSensorInfo;
        /// <summary>
        /// Marshaled as exactly ten inline values; FileData's initializer does not set it, so it
        /// stays null there.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public UInt32[] Reserve;
        public UInt32 measuringTime { get { return _measuringTime; } set { _measuringTime = value; } }//[uS]
        public UInt32 samplingTime { get { return _samplingTime; } set { _samplingTime = value; } }//[uS]
        public UInt32 trigger_delay_time { get { return _triggerDelayTime; } set { _triggerDelayTime = value; } }  //  トリガー開始から、トリガー入力遅延処理時間 [uS]
        public UInt32 alarm_pulse_time { get { return _alarmPulseTime; } set { _alarmPulseTime = value; } }  //  アラームごとの出力パルス幅 [uS]
        public UInt32 alarm_pulse_flag { get { return _alarmPulseFlag; } set { _alarmPulseFlag = value; } }  //  アラーム：パルス発光オンオフ
        public UInt32 alarm_continue_error_check { get { return _alarmContinueErrorCheck; } set { _alarmContinueErrorCheck = value; } }
        public UInt32 ShotCompletePulseWidth { get { return _shotCompletePulseWidth; } set { _shotCompletePulseWidth = value; } }  //[uS]
        public UInt32 product_schedule_count { get { return _productScheduleCount; } set { _productScheduleCount = value; } }  //    品番指定の品番トリガー用の品番のデフォルト値
        public UInt32 use_sensor_info { get { return _useSensorInfo; } set { _useSensorInfo = value; } }  //  センサ情報セットを使うか

    };
    /// <summary>
    /// FileData gives input port 0 Type 1 and input port 1 Type 2, and leaves every other input at
    /// zero.
    /// </summary>
    public struct InputPort_Setting
    {
        public UInt16 Type { get; set; }
        public Byte Option { get; set; }
        public byte edge { get; set; }
    };

    public struct OutputPort_Setting
    {
        public UInt16 Type { get; set; }
        public Byte Option { get; set; }
        public byte action { get; set; }
        public UInt32 ch_sel { get; set; }
    };

    /// <summary>
    /// Float value range used for measured-value limits; TimeLimit below is the integer counterpart
    /// used for time windows such as PeakTime.
    /// </summary>
    public struct MeasureLimit
    {
        public float max { get; set; }
        public float min { get; set; }
    };
    public struct TimeLimit
    {
        public int max { get; set; }
        public int min { get; set; }
    };
}
