/*
 * Builds fixed-layout command packets for a controller and its modules, sends them through the
 * shared TCP object, and decodes the replies into the shared device data and a few reply fields.
 * Every send fills a CMD_HEADER whose Length is the marshalled size of the whole packet. The
 * header-only requests built by cmd_request ask the device to answer with the matching command
 * code. Replies enter through CommandReceiveAnalysis, which checks the header and then dispatches
 * on the command code to one private receive method per reply type. Setting writers follow a fixed
 * order: send the setting, wait in cmd_E0_busy_check until a reply with option 0 clears
 * write_busy, then request the same code so the reply refreshes mps08_data.
 */
using MPS08B_Application;
using NationalInstruments.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class CommandClass
{
    private TCPCommunicationClass tcpCom;
    private MPSDataClass mps08_data;
    private Action<bool, byte> MasterSettingReceive;

    /// <summary>
    /// Set by cmd_E0_busy_check and cleared by any reply longer than a header whose option is 0. It
    /// is volatile so the polling loop sees a clear made by the receive path.
    /// </summary>
    volatile bool write_busy = false;
    /// <summary>
    /// Set to true only by cmd_40_time_receive, when the controller clock is within three seconds
    /// of the PC clock; nothing in this class sets it back to false.
    /// </summary>
    public volatile bool time_check = false;

    /// <summary>
    /// These hold the last shot counters stored from a command 306 reply; cmd_32_shot and
    /// cmd_32_shot_check hand them out.
    /// </summary>
    uint ok_Count;
    uint ng_Count;
    uint continuous_ng_Count;
    uint Counter;

    /// <summary>
    /// Each array is indexed by module number and holds four entries, so cmd_50_io_port_receive
    /// ignores replies for module 4 and above.
    /// </summary>
    public ushort[] InPortReadData { get; set; } = new ushort[4];
    public ushort[] OutPortReadData { get; set; } = new ushort[4];
    public byte[] PushSwitchReadData { get; set; } = new byte[4];

    /// <summary>
    /// Reply fields for the F1, F4 and F5 commands. Each sender first resets its field to null or
    /// uint.MaxValue, so an unchanged value means no reply has been stored since.
    /// </summary>
    byte[] CmdF1_ReceiveData;
    volatile uint CmdF4_ReceiveData;
    volatile uint CmdF5_ReceiveData;

    /// <summary>
    /// Version IDs at or above this value set MajorVersionCheck in cmd_10_ID_receive.
    /// </summary>
    const uint MajorCheck = 0x00050000;

    /// <summary>
    /// Keeps references to the window's TCP object, data object and callback, so everything decoded
    /// here is visible to the window directly.
    /// </summary>
    public CommandClass(MainWindow main)
    {
        this.tcpCom = main.tcpCom;
        this.mps08_data = main.mps08_data;
        this.MasterSettingReceive = main.MasterSettingReceive;
    }


    #region 命令の送受信関係
    /// <summary>
    /// The shorter overloads pass 0 for the header fields they leave out.
    /// </summary>
    private bool cmd_request(ushort cmd)
    {
        return cmd_request(cmd, 0, 0, 0);
    }
    private bool cmd_request(ushort cmd, byte module)
    {
        return cmd_request(cmd, module, 0, 0);
    }
    private bool cmd_request(ushort cmd, byte module, byte fileNumber)
    {
        return cmd_request(cmd, module, fileNumber, 0);
    }
    /// <summary>
    /// Sends a header-only packet whose Length is the header size. The device answers with the same
    /// command code, which CommandReceiveAnalysis routes to the matching receive method. Returns
    /// what str_tcp_send returns.
    /// </summary>
    private bool cmd_request(ushort cmd, byte module, byte fileNumber, byte channel)
    {
        CMD_HEADER cmd_str = new CMD_HEADER();
        cmd_str.module = module;
        cmd_str.cmd = cmd;
        cmd_str.file = fileNumber;
        cmd_str.channel = channel;
        cmd_str.Length = (ushort)Marshal.SizeOf(typeof(CMD_HEADER));
        return tcpCom.str_tcp_send(cmd_str, Marshal.SizeOf(typeof(CMD_HEADER)));
    }



    /// <summary>
    /// Sends one module's output word and DAC values as command 336. Outport is indexed by module,
    /// so it must have more than module entries; for example, module 2 sends Outport[2].
    /// </summary>
    public bool cmd_50_io_port(byte module, ushort[] Outport, ushort[] DAC_Value)
    {
        CMD_50_PortAndDAC cmd_str = default(CMD_50_PortAndDAC);
        cmd_str.header.module = module;
        cmd_str.header.cmd = 336;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);


        cmd_str.OUT = Outport[module];
        cmd_str.DAC_Value = DAC_Value;

        return tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }


    /// <summary>
    /// Handles the 336 reply. Option 0 clears write_busy here as well, then the module's input,
    /// output and push-switch states are stored, with the push-switch value cast to a byte.
    /// </summary>
    private void cmd_50_io_port_receive(CMD_50_PortAndDAC cmd_str)
    {
        if (cmd_str.header.option == 0)
            write_busy = false;

        int m = cmd_str.header.module;
        if (m >= InPortReadData.Length || m >= OutPortReadData.Length || m >= PushSwitchReadData.Length)
            return;
        InPortReadData[m] = cmd_str.IN;
        OutPortReadData[m] = cmd_str.OUT;
        PushSwitchReadData[m] = (byte)cmd_str.PushSwitch;
    }



    /// <summary>
    /// Sends NoTriggerTime to module 0 as command 481 without waiting. CommandReceiveAnalysis does
    /// not decode the 481 reply.
    /// </summary>
    public void cmd_E1_no_trigger(uint NoTriggerTime)
    {
        CMD_E1_NoTrigger cmd_str = default(CMD_E1_NoTrigger);
        cmd_str.header.module = 0;
        cmd_str.header.cmd = 481;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.NoTriggerTime = NoTriggerTime;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }


    /// <summary>
    /// Writes one file's settings as command 291 and waits for the busy flag. It then requests the
    /// file again, so cmd_23_fileSet_receive updates mps08_data from the module's reply.
    /// </summary>
    public void cmd_23_fileSet(byte module, byte fileNumber, FILE_INFO fileInfo)
    {
        CMD_23_FileSetting cmd_str = default(CMD_23_FileSetting);
        cmd_str.header.cmd = 291;
        cmd_str.header.module = module;
        cmd_str.header.file = fileNumber;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.file_info = fileInfo;
        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);


        cmd_E0_busy_check(module);
        cmd_request(cmd_str.header.cmd, module, fileNumber);
    }

    /// <summary>
    /// Ignores replies whose module or file index lies outside mps08_data. Otherwise it replaces
    /// the file info and copies setting_fileName into file_name.
    /// </summary>
    private void cmd_23_fileSet_receive(CMD_23_FileSetting cmd_str)
    {
        if (cmd_str.header.module >= mps08_data.module.Count())
            return;
        if (cmd_str.header.file >= mps08_data.module[cmd_str.header.module].file.Count())
            return;
        var file = mps08_data.module[cmd_str.header.module].file[cmd_str.header.file];
        file.file_info = cmd_str.file_info;

        file.file_name = file.file_info.setting_fileName;
    }


    /// <summary>
    /// Asks only for the system settings (289); cmd_21_System_receive handles the reply.
    /// </summary>
    public void MasterInformationGet()
    {
        this.cmd_21_setting();
    }


    /// <summary>
    /// Requests the ID, module settings and mode. Then, for every file, it requests the file
    /// settings, the eight channel settings and the IO settings. A full read sends 3 + 10 × 10 =
    /// 103 requests, or 1003 when 100 files are used.
    /// </summary>
    public void ModuleInformationGet(byte module)
    {
        this.cmd_request(272, module);
        this.cmd_request(290, module);
        this.cmd_request(305, module);

        // Uses the Version stored for the module at this moment: a value up to 0x0100FF00 gives 10
        // files, and any higher value gives 100. The module index is not checked against
        // mps08_data here.
        var fileNumber = (byte)((mps08_data.module[module].Version <= 0x0100FF00) ? 10 : 100);
        for (byte i = 0; i < fileNumber; i++)
        {
            cmd_request(291, module, i);
            for (byte j = 0; j < 8; j++)
            {
                // Module 0 requests are sent back to back; other modules get a 10 ms pause before
                // each channel request.
                if (module != 0)
                {
                    Thread.Sleep(10);
                }
                cmd_request(292, module, i, j);
            }
            cmd_request(293, module, i);
            Console.WriteLine("Mod:" + module + ", fi:" + i);
        }
    }


    /// <summary>
    /// Refreshes a single file: the same ID, module and mode requests, then that file, its eight
    /// channels and its IO settings. Each channel request is preceded by a 10 ms pause for every
    /// module. With TimeSetFlag set, the module clock is set last.
    /// </summary>
    public void ModuleInformationRequest(byte module, byte fileNumber, bool TimeSetFlag)
    {
        this.cmd_request(272, module);
        this.cmd_request(290, module);
        this.cmd_request(305, module);

        this.cmd_request(291, module, fileNumber);
        for (byte i = 0; i < 8; i++)
        {
            Thread.Sleep(10);
            this.cmd_request(292, module, fileNumber, i);
        }
        this.cmd_request(293, module, fileNumber);

        if (TimeSetFlag)
            cmd_40_time(module);
    }

    /// <summary>
    /// Stores the identification and its VersionID. For example, 0x00050000 or higher sets
    /// MajorVersionCheck, while 0x0004FFFF clears it.
    /// </summary>
    private void cmd_10_ID_receive(CMD_10_Identification cmd_str)
    {
        if (cmd_str.header.module >= mps08_data.module.Count())
            return;
        MPSDataClass.ModuleClass module = mps08_data.module[cmd_str.header.module];

        module.id_info = cmd_str.id_info;
        module.Version = module.id_info.VersionID;
        module.MajorVersionCheck = (module.id_info.VersionID >= MajorCheck);
    }


    /// <summary>
    /// Uses the same write, wait and read-back order as cmd_23_fileSet, for the module-wide
    /// settings (command 290).
    /// </summary>
    public void cmd_22_module_infoSet(byte module, MODULE_INFO module_info)
    {
        CMD_22_ModuleSetting cmd_str = default(CMD_22_ModuleSetting);
        cmd_str.header.cmd = 290;
        cmd_str.header.module = module;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.module_info = module_info;
        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);


        cmd_E0_busy_check(module);
        cmd_request(cmd_str.header.cmd, module);
    }

    /// <summary>
    /// Copies the module settings, and also keeps FileNumber (narrowed to a byte) and the set name
    /// in their own fields.
    /// </summary>
    private void cmd_22_module_info_receive(CMD_22_ModuleSetting cmd_str)
    {
        if (cmd_str.header.module >= mps08_data.module.Count())
            return;
        MPSDataClass.ModuleClass module = mps08_data.module[cmd_str.header.module];

        module.moduleInfo = cmd_str.module_info;
        module.fileNumber = (byte)cmd_str.module_info.FileNumber;
        module.modueSetName_string = cmd_str.module_info.modueSetName;
    }


    /// <summary>
    /// Collects up to 32 bytes, stops at the first byte below 0x20 or equal to 0xFF, and decodes
    /// the bytes as ASCII; for example, 0x41, 0x42, 0x00 gives "AB". name must hold 32 bytes unless
    /// a stop byte comes sooner, or indexing throws.
    /// </summary>
    private static string Byte2StringName(byte[] name)
    {
        const int str_length = 32;

        List<byte> name_List = new List<byte>(str_length);

        for (int i = 0; i < str_length; i++)
        {
            byte inData = name[i];
            if (inData < 0x20 || inData >= 0xff)
                break;

            name_List.Add(inData);
        }

        return Encoding.ASCII.GetString(name_List.ToArray());

    }


    /// <summary>
    /// Filled from each system reply (289).
    /// </summary>
    public byte ConnectMasterSlaveAddress { get; set; }


    public bool cmd_21_setting()
    {
        return cmd_request(289);
    }

    /// <summary>
    /// Set to true when a system reply reports a different file for module 0; nothing in this class
    /// clears it.
    /// </summary>
    public bool cmd21_file_change_flag {  get; set; }

    /// <summary>
    /// Applies a system reply. Sampling time and alarm counter are always copied, but measuring
    /// time only when it differs. Whether it changed is passed to MasterSettingReceive together
    /// with SensorUnit_0.
    /// </summary>
    private void cmd_21_System_receive(CMD_21_System cmd_str)
    {
        ConnectMasterSlaveAddress = cmd_str.MasterSlaveAddress;
        mps08_data.samplingTime = cmd_str.samplingTime;
        mps08_data.alarm_OnCounter = cmd_str.alarm_OnCounter;
        bool measuringTime_change = false;
        if(mps08_data.measuringTime != cmd_str.measuringTime)
        {
            mps08_data.measuringTime = cmd_str.measuringTime;
            measuringTime_change = true;
        }

        // Bit i of DeviceExsit marks module i as present; for example, 0x0005 marks modules 0 and
        // 2. mps08_data.module must have at least four entries, since indexes 0 to 3 are used
        // unchecked.
        for (int i = 0; i < 4; i++)
        {
            bool module_exist = ((cmd_str.DeviceExsit & ((ushort)(1 << i))) != 0);
            mps08_data.module[i].ExistSet(module_exist);
            // For module 0, the reply's header file field is taken as its current file number.
            if ((i == 0) && (module_exist))
            {
                if (mps08_data.module[0].fileNumber != cmd_str.header.file)
                {
                    cmd21_file_change_flag = true;
                }

                mps08_data.module[0].fileNumber = cmd_str.header.file;
            }
        }
        MasterSettingReceive(measuringTime_change, cmd_str.SensorUnit.SensorUnit_0);
    }


    /// <summary>
    /// Sends the mode as command 305 with the header module left at 0. The 305 reply is not
    /// decoded.
    /// </summary>
    public void cmd_31_modeSet(uint mode_cmd)
    {
        CMD_31_Mode cmd_str = default(CMD_31_Mode);
        cmd_str.header.cmd = 305;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);
        cmd_str.mode = mode_cmd;
        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }

    /// <summary>
    /// Sends a shot command to module 0 with up to 120 arguments. Argc is the full args length, but
    /// only the first 120 values are copied; 130 arguments send Argc 130 with 120 values. A null
    /// args sends Argc 0 and all-zero arguments.
    /// </summary>
    public void cmd_60_ShotCommand(ushort cmd,uint[] args)
    {
        CMD_60_ShotMessage cmd_str = default(CMD_60_ShotMessage);

        cmd_str.header.cmd = 352;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.header.module = 0;

        cmd_str.Args = new uint[120];

        cmd_str.ShotCommand = cmd;
        if(args != null)
        {
            cmd_str.Argc = (ushort)args.Length;
            Buffer.BlockCopy(args, 0, cmd_str.Args, 0, Math.Min(args.Length, cmd_str.Args.Length) * sizeof(uint));
        }

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }

    /// <summary>
    /// Only shot command 2 is acted on: a non-zero first argument enables the alarm and zero
    /// disables it. Command 1 and any other code change nothing.
    /// </summary>
    private void cmd_60_shotMessage_receive(CMD_60_ShotMessage cmd_str)
    {
        switch(cmd_str.ShotCommand)
        {
            case 1:
                break;
            case 2:
                {
                    mps08_data.alarm_enable = cmd_str.Args[0] != 0;
                }
                break;
        }
    }


    /// <summary>
    /// Blocks the caller while sending a busy request (480) every 15 ms. It returns only after a
    /// reply with header option 0 clears write_busy; no time limit is applied.
    /// </summary>
    private void cmd_E0_busy_check(byte module)
    {
        write_busy = true;
        while (write_busy)
        {
            Thread.Sleep(15);
            cmd_request(480, module);
        }
    }

    /// <summary>
    /// Writes one channel's settings as command 292, with ch in header.channel, and reads them back
    /// after the busy wait.
    /// </summary>
    public void cmd_24_ch_setting(byte module, byte fileNumber, byte ch, CMD_CH_Setting ch_Setting)
    {
        CMD_24_ChannelSetting cmd_str = default(CMD_24_ChannelSetting);
        cmd_str.header.cmd = 292;
        cmd_str.header.module = module;
        cmd_str.header.file = fileNumber;
        cmd_str.header.channel = ch;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.ch_setting = ch_Setting;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);


        cmd_E0_busy_check(module);
        cmd_request(cmd_str.header.cmd, module, fileNumber, ch);
    }

    /// <summary>
    /// Checks module, file and channel against mps08_data before storing. The channel name is then
    /// taken from the stored setting.
    /// </summary>
    private void cmd_24_ch_setting_receive(CMD_24_ChannelSetting cmd_str)
    {
        var ch = cmd_str.header.channel;
        if (cmd_str.header.module >= mps08_data.module.Count())
            return;
        if (cmd_str.header.file >= mps08_data.module[cmd_str.header.module].file.Count())
            return;
        var file = mps08_data.module[cmd_str.header.module].file[cmd_str.header.file];
        if (ch >= file.channel_setting.Count() || ch >= file.channel_name.Count())
            return;
        file.channel_setting[ch] = cmd_str.ch_setting;

        file.channel_name[ch] = file.channel_setting[ch].name;
    }


    /// <summary>
    /// Writes the IO port settings of one file as command 293, using the same write, wait and
    /// read-back order.
    /// </summary>
    public void cmd_25_io_setting(byte module, byte fileNumber, IOPortSetting ioportSetting)
    {
        CMD_25_IOSetting cmd_str = default(CMD_25_IOSetting);
        cmd_str.header.cmd = 293;
        cmd_str.header.module = module;
        cmd_str.header.file = fileNumber;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);
        cmd_str.ioportSetting = ioportSetting;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);

        cmd_E0_busy_check(module);
        cmd_request(cmd_str.header.cmd, module, fileNumber);
    }

    private void cmd_25_io_setting_receive(CMD_25_IOSetting cmd_str)
    {
        if (cmd_str.header.module >= mps08_data.module.Count())
            return;
        if (cmd_str.header.file >= mps08_data.module[cmd_str.header.module].file.Count())
            return;
        var file = mps08_data.module[cmd_str.header.module].file[cmd_str.header.file];
        file.ioportSetting = cmd_str.ioportSetting;
    }


    /// <summary>
    /// Sends the PC's local time as BCD fields (command 320); for example, 14:07:59 becomes Hour
    /// 0x14, Minute 0x07 and Second 0x59 | 0x80 = 0xD9. Week is DayOfWeek + 1, so Sunday is 1, and
    /// Year keeps only its last two digits.
    /// </summary>
    public void cmd_40_time(byte module)
    {
        CMD_40_Time cmd_str = default(CMD_40_Time);
        cmd_str.header.module = module;
        cmd_str.header.cmd = 320;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        DateTime dateTime = DateTime.Now;

        cmd_str.time_setting.Second = (byte)(Rtc_format_change(dateTime.Second) | 0x80);
        cmd_str.time_setting.Minute = Rtc_format_change(dateTime.Minute);
        cmd_str.time_setting.Hour = Rtc_format_change(dateTime.Hour);
        cmd_str.time_setting.Week = Rtc_format_change((int)dateTime.DayOfWeek + 1);
        cmd_str.time_setting.Date = Rtc_format_change(dateTime.Day);
        cmd_str.time_setting.Month = Rtc_format_change(dateTime.Month);
        cmd_str.time_setting.Year = Rtc_format_change(dateTime.Year);

        // Leap years set 0x20 in Month: a year divisible by 4 but not by 100, or divisible by 400.
        // For example, 2024 and 2000 set it, and 2100 does not.
        if (dateTime.Year % 4 == 0)
        {
            if (dateTime.Year % 100 == 0)
            {
                if (dateTime.Year % 400 == 0)
                {
                    cmd_str.time_setting.Month |= 0x20;
                }
            }
            else
            {
                cmd_str.time_setting.Month |= 0x20;
            }
        }

        cmd_str.time_setting.Control = 0x80;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }

    /// <summary>
    /// Decodes the controller's time and sets time_check when that time lies strictly within three
    /// seconds of the PC clock. Year is 2000 plus two digits, and masking Month with 0x1F drops the
    /// leap flag. An impossible date makes the DateTime constructor throw
    /// ArgumentOutOfRangeException, which propagates out of CommandReceiveAnalysis.
    /// </summary>
    private void cmd_40_time_receive(CMD_40_Time cmd_str)
    {
        DateTime main_time = DateTime.Now;

        CMD_TIME_SETTING time = cmd_str.time_setting;

        int year = 2000 + Rtc_format_reverse(time.Year);
        int month = Rtc_format_reverse((byte)(time.Month & (0x1F)));
        int day = Rtc_format_reverse(time.Date);

        int hour = Rtc_format_reverse(time.Hour);
        int minute = Rtc_format_reverse(time.Minute);
        int second = Rtc_format_reverse(time.Second);

        DateTime controller_time = new DateTime(year, month, day, hour, minute, second);

        if (main_time.AddSeconds(-3.0) < controller_time && controller_time < main_time.AddSeconds(3.0))
        {
            time_check = true;
        }
    }

    /// <summary>
    /// Encodes 0 to 99 as two BCD digits, reducing larger values mod 100 first; for example, 2024
    /// becomes 24 and then 0x24.
    /// </summary>
    private static byte Rtc_format_change(int arg)
    {
        const uint radix = 10;
        const uint high_shift = 4;

        arg %= 100;

        uint result;
        uint h_term, l_term;
        h_term = (uint)(arg / radix) << (int)high_shift;
        l_term = (uint)(arg % radix);

        result = h_term | l_term;

        return (byte)result;
    }

    /// <summary>
    /// Reverses the BCD coding with only three bits for the tens digit, so bit 7 is ignored. For
    /// example, 0xD9 gives tens 5 and units 9, which is 59.
    /// </summary>
    public int Rtc_format_reverse(byte arg)
    {
        const uint radix = 10;
        const uint high_shift = 4;

        uint tens = (uint)((arg >> (int)high_shift) & 7);
        uint units = (uint)arg & 0x0F;

        uint result = (tens * radix) + units;

        return (int)result;
    }


    /// <summary>
    /// Sends new counter values to module 0 (command 306), then overwrites the ref arguments with
    /// the counters last stored from a 306 reply. The ref values reflect this send only if its
    /// reply has been processed by the time str_tcp_send returns.
    /// </summary>
    public void cmd_32_shot(ref uint OK_count, ref uint NG_count, ref uint counter, ref uint continuousNG)
    {
        CMD_32_Shot cmd_str = default(CMD_32_Shot);
        cmd_str.header.module = 0;
        cmd_str.header.cmd = 306;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.shotCount.OK = OK_count;
        cmd_str.shotCount.NG = NG_count;
        cmd_str.shotCount.Counter = counter;
        cmd_str.shotCount.ContinuousNG = continuousNG;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);

        OK_count = ok_Count;
        NG_count = ng_Count;
        counter = Counter;
        continuousNG = continuous_ng_Count;
    }

    /// <summary>
    /// Requests the counters and returns the stored ones, with the same timing rule as cmd_32_shot.
    /// </summary>
    public void cmd_32_shot_check(out uint OK_count, out uint NG_count, out uint counter, out uint continuousNG)
    {
        this.cmd_request(306,0);
        OK_count = ok_Count;
        NG_count = ng_Count;
        counter = Counter;
        continuousNG = continuous_ng_Count;
    }

    private void cmd_32_shot_receive(CMD_32_Shot cmd_str)
    {
        Counter = cmd_str.shotCount.Counter;

        ok_Count = cmd_str.shotCount.OK;
        ng_Count = cmd_str.shotCount.NG;
        continuous_ng_Count = cmd_str.shotCount.ContinuousNG;
    }
    #endregion

    /// <summary>
    /// Writes one 512-byte block at address, asks for 512 bytes back, and compares data with the
    /// reply. data needs at least 512 bytes, and the whole array is compared, so only an exact
    /// 512-byte array can match. If no reply has been stored, the field is still null and
    /// SequenceEqual throws ArgumentNullException.
    /// </summary>
    public bool CustomDataTrans(byte module_id, byte[] data, uint address)
    {
        // Cleared first so that a reply left over from an earlier block is never compared with
        // this one.
        CmdF1_ReceiveData = null;

        CMD_F1_RAM ram = default(CMD_F1_RAM);
        ram.header.cmd = 0xFEF1;
        ram.header.module = module_id;
        ram.header.Length = (ushort)Marshal.SizeOf(ram);
        ram.write_length = 512;
        ram.read_length = 512;
        ram.address = address;

        ram.data = new byte[512];
        Buffer.BlockCopy(data, 0, ram.data, 0, 512);

        tcpCom.str_tcp_send(ram, ram.header.Length);

        return data.SequenceEqual(CmdF1_ReceiveData);
    }

    /// <summary>
    /// Reads Length bytes at address; a write_length of 0 means nothing is written. Returns the
    /// reply's data array, or null when no reply has been stored by the time the send returns.
    /// </summary>
    private byte[] CustomDataRead(byte module_id, ushort Length, uint address)
    {
        CmdF1_ReceiveData = null;

        CMD_F1_RAM ram = default(CMD_F1_RAM);
        ram.header.cmd = 0xFEF1;
        ram.header.module = module_id;
        ram.header.Length = (ushort)Marshal.SizeOf(ram);
        ram.write_length = 0;
        ram.read_length = Length;
        ram.address = address;

        ram.data = new byte[512];

        tcpCom.str_tcp_send(ram, ram.header.Length);

        return CmdF1_ReceiveData;
    }


    /// <summary>
    /// Sends data without reporting progress to the caller.
    /// </summary>
    public bool DataRamSend(byte module_id, byte[] data, uint address)
    {

        int progressValue = 0;
        return this.DataRamSend(module_id, data, address, ref progressValue);
    }

    /// <summary>
    /// Sends data as 512-byte blocks to consecutive addresses and returns false at the first block
    /// whose echo differs. A tail shorter than 512 is padded with 0xFF. For example, 1300 bytes go
    /// out at address, +512 and +1024, and the last block holds 276 data bytes and 236 bytes of
    /// 0xFF. Empty data sends nothing and returns true.
    /// </summary>
    public bool DataRamSend(byte module_id, byte[] data, uint address, ref int progressValue)
    {
        int count = data.Length / 512;
        int amari = data.Length % 512;

        int rcount = 0;
        for (int lp = 0; lp < count; lp++)
        {
            byte[] _data = new byte[512];

            Buffer.BlockCopy(data, rcount, _data, 0, _data.Length);

            // 比較して一致しない場合は処理を中止
            if (CustomDataTrans(module_id, _data, address) == false)
            {
                return false;
            }

            // Progress is computed before the current block is counted, so 4 blocks report 0, 25,
            // 50 and 75; it is not set to 100 here.
            rcount += _data.Length;
            address += (uint)_data.Length;

            // 進捗表示
            progressValue = (int)(((double)lp / count) * 100);
        }
        // The padded tail goes to the address after the last full block.
        if (amari > 0)
        {
            // あまりをもとめて送信
            byte[] _data = Enumerable.Repeat((byte)0xff, 512).ToArray();

            Buffer.BlockCopy(data, rcount, _data, 0, amari);

            // 比較して一致しない場合は処理を中止
            if (!CustomDataTrans(module_id, _data, address))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Reads length bytes in requests of at most 512 bytes and appends each reply's data. Any
    /// missing reply returns null and discards what was read so far. For example, 1300 bytes are
    /// read as 512, 512 and 276 at address, +512 and +1024. Each reply's whole data array is
    /// appended, and a length of 0 returns an empty list.
    /// </summary>
    public List<byte> DataRead(byte module_id, uint address, uint length, ref int progressValue)
    {
        uint count = length / 512;
        uint amari = length % 512;
        List<byte> result = new List<byte>();

        for (int lp = 0; lp < count; lp++)
        {

            var data = CustomDataRead(module_id, 512, address);
            if (data == null)
            {
                return null;
            }

            // データ抽出
            result.AddRange(data);
            // Progress is taken before the current block counts, as in DataRamSend.
            address += 512;

            // 進捗表示

            progressValue = (int)(((double)lp / count) * 100);
        }
        if (amari > 0)
        {
            // As in the loop above, an unanswered tail gives null.
            var data = CustomDataRead(module_id, (ushort)amari, address);
            if (data == null)
            {
                return null;
            }

            result.AddRange(data);

        }
        return result;
    }

    

    /// <summary>
    /// Stores the F1 reply data for CustomDataTrans and CustomDataRead.
    /// </summary>
    private void cmd_F1_CustomDataAccess_receive(CMD_F1_RAM cmd_str)
    {
        CmdF1_ReceiveData = cmd_str.data;
    }

    /// <summary>
    /// Sends a flash command with source, destination and length, rounding length up to a multiple
    /// of 4; for example, 10 becomes 12 and 12 stays 12. No busy wait follows.
    /// </summary>
    public void FirmwareUpdate(byte module_id, uint source_address, uint destination_address, int length)
    {
        CMD_F2_FlashFirmware cmd_str = default(CMD_F2_FlashFirmware);
        cmd_str.header.cmd = 0xfef2;
        cmd_str.header.module = module_id;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.fw.source_address = source_address;
        cmd_str.fw.destination_address = destination_address;
        cmd_str.fw.length = (uint)((length + 3) & ~3);

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }


    /// <summary>
    /// Sends the rotate hour and minute to module 0 as command 321.
    /// </summary>
    public void cmd_41_rotate_time_setting(int rotateHour, int RotateMinute)
    {
        CMD_41_rotateHourSettig cmd_str = default(CMD_41_rotateHourSettig);
        cmd_str.header.module = 0;
        cmd_str.header.cmd = 321;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.rotateHour = rotateHour;
        cmd_str.rotateMinute = RotateMinute;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
    }
    /// <summary>
    /// Sends a flash write of dataLength bytes for one channel, then waits for the busy flag. ch is
    /// reduced mod 8, so 10 selects channel 2.
    /// </summary>
    public void cmd_F3_LimitWave_write(byte module, int ch, uint dataLength)
    {
        CMD_F3_LimitWaveFlashData cmd_str = default(CMD_F3_LimitWaveFlashData);
        cmd_str.header.cmd = 0xFEF3;
        cmd_str.header.module = module;
        cmd_str.header.channel = (byte)(ch % 8);
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.fw.length = dataLength;
        cmd_str.fw.source_address = 0xC0000000;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
        cmd_E0_busy_check(module);
    }
    /// <summary>
    /// Sends a MAC address to module 0 and returns the F4 reply field. A return of uint.MaxValue
    /// means no reply was stored before the send returned.
    /// </summary>
    public uint cmd_F4_macAddress(uint macAddress)
    {
        CMD_F4_MAC_Address cmd_str = default(CMD_F4_MAC_Address);
        cmd_str.header.module = 0;
        cmd_str.header.cmd = 0xFEF4;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);
        cmd_str.MacAddress = macAddress;

        CmdF4_ReceiveData = uint.MaxValue;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);
        return CmdF4_ReceiveData;
    }

    /// <summary>
    /// Requests a module's MAC address; the same uint.MaxValue rule applies.
    /// </summary>
    public uint cmd_F4_GetmacAddress(byte module)
    {
        CmdF4_ReceiveData = uint.MaxValue;

        this.cmd_request(0xFEF4, module);
        return CmdF4_ReceiveData;
    }

    private void cmd_F4_GetmacAddressData(CMD_F4_MAC_Address cmd_str)
    {
        CmdF4_ReceiveData = cmd_str.MacAddress;
    }

    public enum USB_TEST_MODE : uint
    {
        UT_NOGHING = 0,
        UT_EXSIT_SUCCESS = 1,
        UT_WRITE_SUCCESS = 2,
        UT_READ_SUCCESS = 3,
        UT_ERASE_SUCCESS = 4,

        UT_ERROR = 0xFFFFFFFE,
        /// <summary>
        /// UT_TESTING equals uint.MaxValue, the value cmd_F5_usb_test uses to mean that no reply
        /// has arrived yet.
        /// </summary>
        UT_TESTING = 0xFFFFFFFF,
    }

    /// <summary>
    /// Starts a test mode, then polls the module every 100 ms until an F5 reply stores a value
    /// other than uint.MaxValue. A UT_TESTING reply keeps the field at that value, so polling
    /// continues until some other result arrives; no time limit is applied.
    /// </summary>
    public USB_TEST_MODE cmd_F5_usb_test(byte module, USB_TEST_MODE test_mode)
    {
        CMD_F5_USB_Test cmd_str = default(CMD_F5_USB_Test);
        cmd_str.header.cmd = 0xFEF5;
        cmd_str.header.module = module;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);
        cmd_str.test_mode = (uint)test_mode;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);


        CmdF5_ReceiveData = uint.MaxValue;
        while (CmdF5_ReceiveData == uint.MaxValue) //受信を待つ
        {
            cmd_request(0xFEF5, module);
            Thread.Sleep(100);

        }
        return (USB_TEST_MODE)CmdF5_ReceiveData;
    }

    private void cmd_F5_USBTest_receive(CMD_F5_USB_Test cmd_str)
    {
        CmdF5_ReceiveData = cmd_str.test_mode;
    }

    /// <summary>
    /// Works like cmd_F3_LimitWave_write, but sends a destination address and no channel; it also
    /// waits for the busy flag.
    /// </summary>
    public void cmd_F6_SpecialFlashWrite(byte module, uint DestinationAddress, uint dataLength)
    {
        CMD_F6_SpecialFlashData cmd_str = default(CMD_F6_SpecialFlashData);
        cmd_str.header.cmd = 0xFEF6;
        cmd_str.header.module = module;
        cmd_str.header.Length = (ushort)Marshal.SizeOf(cmd_str);

        cmd_str.fw.length = dataLength;
        cmd_str.fw.source_address = 0xC0000000;
        cmd_str.fw.destination_address = DestinationAddress;

        tcpCom.str_tcp_send(cmd_str, cmd_str.header.Length);

        cmd_E0_busy_check(module);
    }



    /// <summary>
    /// Handles each received packet and drops any that is not longer than a header. A header with
    /// option 0 clears write_busy before the Length check, so a busy wait ends even when the packet
    /// is then dropped. A Length below the header size or above 1600 also drops the packet.
    /// </summary>
    public void CommandReceiveAnalysis(byte[] data)
    {
        if (data.Length <= Marshal.SizeOf(typeof(CMD_HEADER)))
        {
            return;
        }
        GCHandle headerHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
        CMD_HEADER header = (CMD_HEADER)Marshal.PtrToStructure(headerHandle.AddrOfPinnedObject(), typeof(CMD_HEADER));
        ushort cmd = header.cmd;
        ushort length = header.Length;
        if (header.option == 0)
        {
            write_busy = false;
        }
        headerHandle.Free();
        if (length < Marshal.SizeOf(typeof(CMD_HEADER)) || length > 1600)
        {
            return;
        }
        // TryReadStructure reads from this handle's address, so the handle must pin this same data
        // array.
        GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
        // A handler that throws still releases the pinned buffer.
        try
        {
            // Each case reads its struct only when data is at least that struct's size, whatever
            // header.Length says. Codes 305, 480 and 481 are accepted without decoding, and
            // unknown codes are ignored.
            switch (cmd)
            {
                case 272:
                    if (TryReadStructure(data, dataHandle, out CMD_10_Identification c10))
                        cmd_10_ID_receive(c10);
                    break;
                case 289:
                    if (TryReadStructure(data, dataHandle, out CMD_21_System c21))
                        cmd_21_System_receive(c21);
                    break;
                case 290:
                    if (TryReadStructure(data, dataHandle, out CMD_22_ModuleSetting c22))
                        cmd_22_module_info_receive(c22);
                    break;
                case 291:
                    if (TryReadStructure(data, dataHandle, out CMD_23_FileSetting c23))
                        cmd_23_fileSet_receive(c23);
                    break;
                case 292:
                    if (TryReadStructure(data, dataHandle, out CMD_24_ChannelSetting c24))
                        cmd_24_ch_setting_receive(c24);
                    break;
                case 293:
                    if (TryReadStructure(data, dataHandle, out CMD_25_IOSetting c25))
                        cmd_25_io_setting_receive(c25);
                    break;
                case 306:
                    if (TryReadStructure(data, dataHandle, out CMD_32_Shot c32))
                        cmd_32_shot_receive(c32);
                    break;
                case 320:
                    if (TryReadStructure(data, dataHandle, out CMD_40_Time c40))
                        cmd_40_time_receive(c40);
                    break;
                case 336:
                    if (TryReadStructure(data, dataHandle, out CMD_50_PortAndDAC c50))
                        cmd_50_io_port_receive(c50);
                    break;
                case 352:
                    if (TryReadStructure(data, dataHandle, out CMD_60_ShotMessage c60))
                        cmd_60_shotMessage_receive(c60);
                    break;
                case 0xFEF1:
                    if (TryReadStructure(data, dataHandle, out CMD_F1_RAM cF1))
                        cmd_F1_CustomDataAccess_receive(cF1);
                    break;
                case 0xFEF4:
                    if (TryReadStructure(data, dataHandle, out CMD_F4_MAC_Address cF4))
                        cmd_F4_GetmacAddressData(cF4);
                    break;
                case 0xFEF5:
                    if (TryReadStructure(data, dataHandle, out CMD_F5_USB_Test cF5))
                        cmd_F5_USBTest_receive(cF5);
                    break;
                case 305:
                    break;
                case 480:
                    break;
                case 481:
                    break;
            }
        }
        finally
        {
            dataHandle.Free();
        }
    }

    /// <summary>
    /// Maps the start of the pinned buffer onto T. Returns false with a default value when data is
    /// shorter than T's marshalled size.
    /// </summary>
    private static bool TryReadStructure<T>(byte[] data, GCHandle handle, out T value) where T : struct
    {
        if (data.Length < Marshal.SizeOf(typeof(T)))
        {
            value = default(T);
            return false;
        }
        value = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
        return true;
    }

}
