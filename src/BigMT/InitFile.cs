using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using NationalInstruments.UI.WindowsForms;
using System.Windows.Media;
//==========================================================
//　概　要　：　システム初期設定保存クラス
//　注　意　：　初期設定値を定義する
//==========================================================
public class InitFileClass
{
    /// <summary>
    /// The constructor replaces the null defaults of waveColor and waveRange, since property
    /// initializers run before the constructor body. Callers can then index waveColor[0..31] and
    /// waveRange[0..1] without null checks. Each element starts with its type's defaults: R, G and
    /// B of 0, ranges of 0.0, and every flag false.
    /// </summary>
    public InitFileClass()
    {
        //波形色・波形範囲初期化
        waveColor = new InitFileClass.WaveColor[32];
        for (int ch = 0; ch < waveColor.Length; ch++)
        {
            waveColor[ch] = new InitFileClass.WaveColor();
        }



        // Exactly two range entries are made. Each holds its own axis limits and display flags.
        waveRange = new InitFileClass.WaveRange[2];
        for (int ch = 0; ch < waveRange.Length; ch++)
        {
            waveRange[ch] = new InitFileClass.WaveRange();
        }
    }

    /// <summary>
    /// One set of X and Y axis limits plus display check flags. The four flags are independent and
    /// are not checked against the limits.
    /// </summary>
    public class WaveRange
    {
        public double min_x { get; set; }
        public double max_x { get; set; }
        public double min_y { get; set; }
        public double max_y { get; set; }
        public bool MonitorLimitWaveDisplayChk { set; get; }

        public bool BaseWaveDisplayChk { set; get; }

        public bool WindowDisplayChk { get; set; }

        public bool StackDrawChk { get; set; }
    }

    /// <summary>
    /// Only the red, green and blue bytes are kept, with no alpha, so a color rebuilt from this
    /// always comes out opaque.
    /// </summary>
    public class WaveColor
    {
        public byte R { set; get; }
        public byte G { set; get; }
        public byte B { set; get; }
    }
    public string IP_Address { get; set; }

    public string DataDirectory { set; get; }

    public string FileSettingsDirectory { set; get; }

    public string MT_UnitDataDirectory { set; get; }

    public string MT_SettingsDirectory { set; get; }

    public bool QuickStartEnable { get; set; }

    public string QuickStartFileName { set; get; }

    public WaveRange[] waveRange { set; get; } = null;

    public bool SaveData_All { set; get; }

    public bool SaveData_Alarm { set; get; }

    public bool SaveData_Interval { set; get; }

    public int SaveData_IntervalTime { set; get; }

    public bool SaveScreen_All { set; get; }

    public bool SaveScreen_Alarm { set; get; }

    public bool SaveScreen_Interval { set; get; }

    public int TypicalValueSetting_0 { set; get; }

    public int TypicalValueSetting_1 { set; get; }
    public bool TimeSetShotCompleteFlag { set; get; }

    public string Password { set; get; }

    public string Language { set; get; }
    public int SpacePercent { set; get; }

    public int rotateHour { set; get; }

    public int RotateMinute { set; get; }

    public int ViewGridDivide { set; get; }

    public DisplaySettingValue displaySettingValue { set; get; }

    public bool autoConnectCheck { set; get; }

    public bool ReadOnlyLock { set; get; }

    public uint measuringTime { set; get; }

    public uint samplingTime { set; get; }

    /// <summary>
    /// Both port name arrays hold 40 entries, and each entry is null until something assigns it.
    /// </summary>
    public string[] InputPortName { set; get; } = new string[40];
    public string[] OutputPortName { set; get; } = new string[40];

    public string               BaseLineFileName                { set; get; }

    public bool AlarmChannelDisplay { set; get; }

    //トレンド複数波形表示チェック(0:1ch △、1:8ch ◇）
    public int WaveDisplayCheck0 { set; get; }
    public int WaveDisplayCheck1 { set; get; }
    /// <summary>
    /// Sized to 32 by the constructor, matching the 32 channel colors kept by LineColorClass.
    /// </summary>
    public InitFileClass.WaveColor[] waveColor { set; get; } = null;

    public bool Force1msSamplingCheckView { get; set; } = false;
}
//==========================================================
//　概　要　：　intel_mot_fileChange class
//　注　意　：　変換用動的ライブラリ不使用
//==========================================================
class intel_mot_fileChange
{
    //==========================================================
    //　概　要　：　intel format file change method
    //　機　能　：　intelフォーマットファイルのデータをbyte配列に変換
    //　注　意　：　変換用動的ライブラリ不使用
    //==========================================================
    public bool intel_format_file_change(string file_adrs, out UInt32 start_address, out byte[] bin_data)
    {
        // The lines are read twice. The first pass finds the lowest and highest data addresses to
        // size the buffer. The second writes each data byte at its address minus start_address.
        // Both passes must track extended address records the same way, or bytes land at wrong
        // offsets.
        string[] file_list = ReadFile(file_adrs);
        //変数初期化
        start_address = UInt32.MaxValue;
        bin_data = null;

        // The end is exclusive: one past the last data byte. The buffer length is end_adrs minus
        // start_address.
        ulong end_adrs = 0;
        ulong up_adr = 0;

        //開始アドレスと終了アドレスの探索
        for (int index = 0; index < file_list.Length; index++)
        {
            // Only lines starting with ':' count as records. Empty lines, including the empty
            // element after a trailing newline, are skipped.
            if (!string.IsNullOrEmpty(file_list[index]) && file_list[index][0] == ':')
            {
                // In the record layout, characters 1-2 hold the byte count, 3-6 the 16-bit offset,
                // 7-8 the type, and data begins at 9.
                uint dt_cnt = Convert.ToUInt32(file_list[index].Substring(1, 2), 16); //バイト数
                uint dt_adrs = Convert.ToUInt32(file_list[index].Substring(3, 4), 16); //オフセットアドレス
                int type = Convert.ToInt32(file_list[index].Substring(7, 2), 16);    //タイプ

                switch (type)
                {
                    case 0: //データ
                        // The start is the lowest data record address, with the current upper
                        // address added, whatever the record order.
                        if ((dt_adrs + up_adr) < start_address) { start_address = dt_adrs + (uint)up_adr; }
                        // For example, ":10010000..." gives a count of 16 at offset 0x0100. With
                        // no extended address, the end becomes 0x0110.
                        if ((dt_cnt + dt_adrs + up_adr) > end_adrs){ end_adrs = dt_cnt + dt_adrs + up_adr; }
                        break;
                    case 2://拡張セグメントアドレス
                        // For type 2, the segment value is shifted left by four, so "1000" gives
                        // an upper address of 0x10000.
                        up_adr = (Convert.ToUInt32(file_list[index].Substring(9, 4), 16) << 4);
                        break;
                    case 4://拡張リニアアドレス
                        // For type 4, the value supplies the upper 16 bits, so "0800" gives
                        // 0x08000000. It applies to every later data record until another type 2
                        // or type 4 record replaces it.
                        up_adr = Convert.ToUInt32(file_list[index].Substring(9, 4), 16) * 0x10000;
                        break;
                }
            }
        }

        // If no data record was found, start_address is still MaxValue, and false is returned with
        // bin_data left null.
        if (start_address == UInt32.MaxValue || end_adrs < start_address)
        {
            return false;
        }

        //ファイル格納用byte配列の用意
        bin_data = Enumerable.Repeat((byte)0xFF, (int)(end_adrs - start_address)).ToArray();

        //アドレスの起点初期化
        up_adr = 0;

        //バイナリデータの配列格納
        for (int index = 0; index < file_list.Length; index++)
        {
            if (!string.IsNullOrEmpty(file_list[index]) && file_list[index][0] == ':')
            {
                int dt_cnt = Convert.ToInt32(file_list[index].Substring(1, 2), 16); //バイト数
                uint dt_adrs = Convert.ToUInt32(file_list[index].Substring(3, 4), 16); //オフセットアドレス
                int type = Convert.ToInt32(file_list[index].Substring(7, 2), 16);    //タイプ

                //アドレスの設定
                dt_adrs += (uint)up_adr;

                switch (type)
                {
                    case 0: //データ
                        // Each data byte is two hex characters, starting at position 9 and moving
                        // by two for each byte.
                        for (int unit = 0; unit < dt_cnt; unit++)
                        {
                            // The absolute address minus start_address gives the buffer index.
                            // Addresses that no record covers keep the 0xFF fill.
                            bin_data[dt_adrs++ - start_address] =
                                Convert.ToByte(Convert.ToUInt16(file_list[index].Substring(9 + (unit * 2), 2), 16));
                        }
                        break;
                    case 2://拡張セグメントアドレス
                        up_adr = (Convert.ToUInt32(file_list[index].Substring(9, 4), 16) << 4);
                        break;
                    case 4://拡張リニアアドレス
                        up_adr = Convert.ToUInt32(file_list[index].Substring(9, 4), 16) * 0x10000;
                        break;
                }
            }
        }//バイナリデータの配列格納

        return true;
    }


    //==========================================================
    //　概　要　：　motorola format file change method
    //　機　能　：　motフォーマットファイルのデータをbyte配列に変換
    //　注　意　：　変換用動的ライブラリ不使用
    //==========================================================
    public bool mot_format_file_change(string file_adrs, out UInt32 start_address, out byte[] bin_data)
    {
        // This follows the same plan as the Intel reader. One scan finds the lowest data address,
        // a second finds the highest end, and a third copies the bytes into a buffer filled with
        // 0xFF.
        string[] file_list = ReadFile(file_adrs);
        //変数初期化
        start_address = UInt32.MaxValue;
        bin_data = null;

        //開始アドレスの探索
        foreach (var item in file_list)
        {
            if (!string.IsNullOrEmpty(item))
            {
                // Characters 0-1 hold the record type. Characters 2-3 hold a count that covers the
                // address bytes, the data and the one-byte checksum.
                string data_type = item.Substring(0, 2);    //データタイプ
                int size = Convert.ToInt32(item.Substring(2, 2), 16);   //バイト数

                UInt32 kari_addrs = UInt32.MaxValue;

                // S1, S2 and S3 carry 16-, 24- and 32-bit addresses, that is 4, 6 and 8 hex
                // characters.
                switch (data_type)
                {
                    case "S1":
                        kari_addrs = Convert.ToUInt32(item.Substring(4, 4), 16);
                        break;
                    case "S2":
                        kari_addrs = Convert.ToUInt32(item.Substring(4, 6), 16);
                        break;
                    case "S3":
                        kari_addrs = Convert.ToUInt32(item.Substring(4, 8), 16);
                        break;
                    default:
                        break;
                }
                // Records of any other type keep kari_addrs at MaxValue, so they never lower the
                // start.
                start_address = (kari_addrs < start_address) ? kari_addrs : start_address;
            }
        }//for

        //終了アドレスの探索
        UInt32 end_adrs = 0;
        // Scans every line from the last back. The highest record end decides the end, whatever
        // the record order.
        for (int index = file_list.Length - 1; 0 <= index; index--)
        {
            if (!string.IsNullOrEmpty(file_list[index]))
            {
                string data_type = file_list[index].Substring(0, 2);    //データタイプ
                int size = Convert.ToInt32(file_list[index].Substring(2, 2), 16);   //バイト数
                if (data_type == "S1")
                {
                    // S1 subtracts 3: two address bytes and the checksum. For example,
                    // "S1131000..." has 0x13 = 19, which gives 16 data bytes at 0x1000, so the end
                    // is 0x1010, exclusive.
                    end_adrs = Math.Max(end_adrs, Convert.ToUInt32(file_list[index].Substring(4, 4), 16) + (uint)(size - 3));
                }
                else if (data_type == "S2")
                {
                    end_adrs = Math.Max(end_adrs, Convert.ToUInt32(file_list[index].Substring(4, 6), 16) + (uint)(size - 4));
                }
                else if (data_type == "S3")
                {
                    end_adrs = Math.Max(end_adrs, Convert.ToUInt32(file_list[index].Substring(4, 8), 16) + (uint)(size - 5));
                }
            }
        }

        // A file with no S1, S2 or S3 record leaves start at MaxValue and end at 0. The check then
        // fails and false is returned.
        if (start_address < 0 || end_adrs < start_address)
        {
            return false;
        }

        //ファイル格納用byte配列の用意
        bin_data = Enumerable.Repeat((byte)0xFF, (int)(end_adrs - start_address)).ToArray();

        //バイナリデータの配列格納
        foreach (var item in file_list)
        {
            if (!string.IsNullOrEmpty(item))
            {
                string data_type = item.Substring(0, 2);    //データタイプ
                uint bin_count = Convert.ToUInt32(item.Substring(2, 2), 16);   //バイト数

                switch (data_type)
                {
                    // Header records carry no data to store.
                    case "S0": break;
                    case "S1":
                        UInt32 kari_addrs = Convert.ToUInt32(item.Substring(4, 4), 16);
                        // As in the end scan, count minus 3 is the number of data bytes in an S1
                        // record.
                        for (int unit = 0; unit < bin_count-3; unit++)
                        {
                            // Data starts at character 8, after the type, the count and the four
                            // address characters.
                            bin_data[kari_addrs++ - start_address] = Convert.ToByte(Convert.ToInt16(item.Substring(8 + (unit * 2), 2), 16));
                        }
                        break;
                    case "S2":
                        UInt32 kari_addrs_2 = Convert.ToUInt32(item.Substring(4, 6), 16);
                        for (int unit = 0; unit < bin_count-4; unit++)
                        {
                            // For S2, data starts at character 10 because the address takes six
                            // characters.
                            bin_data[kari_addrs_2++ - start_address] = Convert.ToByte(Convert.ToInt16(item.Substring(10 + (unit * 2), 2), 16));
                        }
                        break;
                    case "S3":
                        UInt32 kari_addrs_3 = Convert.ToUInt32(item.Substring(4, 8), 16);
                        for (int unit = 0; unit < bin_count-5; unit++)
                        {
                            // For S3, data starts at character 12 because the address takes eight
                            // characters.
                            bin_data[kari_addrs_3++ - start_address] = Convert.ToByte(Convert.ToInt16(item.Substring(12 + (unit * 2), 2), 16));
                        }
                        break;
                    // Termination records carry only a start address, which this method does not
                    // use.
                    case "S7":
                    case "S8":
                    case "S9": break;
                    default: break;
                }
            }
        }

        return true;
    }

    //==========================================================
    //　概　要　：　ファイル割振りメソッド
    //　機　能　：　ファイルを1行ごとに配列化
    //==========================================================
    static string[] ReadFile(string filePath)
    {
        using (var sr = new StreamReader(filePath, Encoding.GetEncoding("Shift_JIS")))
        {
            // CRLF is first turned into LF, so files with either line ending split the same way. A
            // trailing newline leaves an empty last element, which the callers skip.
            return sr.ReadToEnd().Replace("\r\n","\n").Split('\n');
        }
    }
}
namespace BigMT
{
    //==========================================================
    //　概　要　：　波形線色設定クラス
    //==========================================================
    
    class LineColorClass
    {
        /// <summary>
        /// One color per channel. Every accessor indexes this directly, so a channel outside 0 to
        /// 31 throws IndexOutOfRangeException.
        /// </summary>
        private System.Windows.Media.Color[] colorSetting = new System.Windows.Media.Color[32];


        public LineColorClass()
        {
            Init();
        }

        /// <summary>
        /// Opens the Windows Forms color dialog set to the channel's current color. The table
        /// changes only when the user presses OK.
        /// </summary>
        public void ColorDialogSet(int ch)
        {
            using (var dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.Color = getDrawColor(ch);
                dialog.FullOpen = true;
                dialog.AnyColor = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // FromRgb sets alpha to 255, so any alpha from the dialog is dropped.
                    SetColor(ch, System.Windows.Media.Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
                }
            }
        }

        public void Init()
        {
            // Eight colors repeat four times, so by default channels ch and ch+8 share a color.
            // For example, 0, 8, 16 and 24 are all red.
            Color[] defColor =
            {
             Colors.Red,     Colors.Orange,     Colors.Yellow,     Colors.Lime,     Colors.LimeGreen,     Colors.Green,     Colors.Aqua,          Colors.Blue,
             Colors.Red,     Colors.Orange,     Colors.Yellow,     Colors.Lime,     Colors.LimeGreen,     Colors.Green,     Colors.Aqua,          Colors.Blue,
             Colors.Red,     Colors.Orange,     Colors.Yellow,     Colors.Lime,     Colors.LimeGreen,     Colors.Green,     Colors.Aqua,          Colors.Blue,
             Colors.Red,     Colors.Orange,     Colors.Yellow,     Colors.Lime,     Colors.LimeGreen,     Colors.Green,     Colors.Aqua,          Colors.Blue
            };
            for (int ch = 0; ch < 32; ch++)
            {
                colorSetting[ch] = defColor[ch];
            }
        }

        /// <summary>
        /// Each call returns a new brush, so a later SetColor does not change brushes that were
        /// already handed out.
        /// </summary>
        public SolidColorBrush getBrush(int ch)
        {
            return new SolidColorBrush(colorSetting[ch]);
        }

        public System.Drawing.Color getDrawColor(int ch)
        {
            // The three-argument FromArgb sets alpha to 255, so this overload always gives an
            // opaque color.
            return System.Drawing.Color.FromArgb(colorSetting[ch].R, colorSetting[ch].G, colorSetting[ch].B);
        }

        public System.Drawing.Color getDrawColor(int ch, int alpha)
        {
            // alpha must be 0 to 255. System.Drawing.Color.FromArgb throws ArgumentException for
            // values outside that range.
            return System.Drawing.Color.FromArgb(alpha, colorSetting[ch].R, colorSetting[ch].G, colorSetting[ch].B);
        }
        public System.Windows.Media.Color getColor(int ch)
        {
            return colorSetting[ch];
        }

        /// <summary>
        /// The color is stored as given, alpha included, until Init restores the default palette.
        /// </summary>
        public void SetColor(int ch, System.Windows.Media.Color color)
        {
            colorSetting[ch] = color;
        }
    };
}
