/*
 * Writes one measurement shot's waveform samples to a per-shot CSV and appends a one-row result
 * summary for that shot to a per-day CSV in the same dated folder. A shot runs in this order:
 * SaveFlagSet stores the keep, copy and image choices; file_save_start opens the summary file for
 * appending, writing its column header when needed, and creates the waveform file with its header;
 * file_save_data appends caller-built sample text; the list-taking file_save_end closes the
 * waveform file, copies or deletes it according to the flags and the alarm result, then writes and
 * closes the summary row. Both writers are fields that stay open between these calls, and the
 * paths and timestamp chosen in file_save_start are reused at the end. The summary header and each
 * row are built from the same twelve per-channel column groups in the same order, so their columns
 * line up only while both lists stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

class DataFileSaveStreamClass : IDisposable
{
    /// <summary>
    /// Path of the current shot's ALL_ waveform CSV, including any "_n" suffix chosen to avoid an
    /// existing file; the list-taking file_save_end checks, copies and may delete this path after
    /// closing it.
    /// </summary>
    public string now_txt { get; set; }
    /// <summary>
    /// Copy targets for the alarm and interval copies of the waveform file; they always take the
    /// same suffix as now_txt.
    /// </summary>
    private string alarm_txt { get; set; }
    private string interval_txt { get; set; }
    /// <summary>
    /// Waveform writer, open from file_save_start until file_save_end(); while it is null,
    /// file_save_data discards its input.
    /// </summary>
    private StreamWriter sw = null;
    /// <summary>
    /// Summary writer, opened in append mode by ParameterFileChannelHeaderMake and kept open
    /// through the shot so the row can be appended at the end; ParameterFileHeaderMake refuses to
    /// run while it is non-null.
    /// </summary>
    private StreamWriter sw_param = null;
    /// <summary>
    /// Becomes the DateTime column of the summary row; the "/" in its format is replaced by .NET
    /// with the current culture's date separator.
    /// </summary>
    private string file_time_stamp;

    // パラメータFile用
    private bool[] BeforeSensorFlag = new bool[32];     // 直前で保存したセンサフラグ
    /// <summary>
    /// While false, the next header check writes a header line even if the channel selection is
    /// unchanged.
    /// </summary>
    private bool NotFirstSensorFlag=false;
    /// <summary>
    /// Set by the caller and written into the interval column through ftoa, e.g. 1.5f gives "1.50".
    /// </summary>
    public float triggerInterval = 0;
    public void ReParameterHeaderFlag()
    {   //計測のデータをクリアした時、新規にパラメータヘッダーを作る必要があるため、Falseにセットしておく。
        NotFirstSensorFlag = false;
    }



    // データを文字列に
    public string time2string(uint time_n)
    {
        // Formats a count of thousandths as seconds with three decimals: 12345 splits into digits
        // 0,0,0,1,2,3,4,5 from most to least significant, the three leading zeros are dropped, and
        // the result is "12.345"; 5 gives "0.005". Only the lowest eight decimal digits are used,
        // so values of 100000000 and above wrap.
        string out_s="";
        bool NoZeroFlag = false;
        byte[] c= new byte[8];

        //算術的に分解
        c[7] = (byte)((time_n / 10000000) % 10);
        c[6] = (byte)((time_n / 1000000) % 10);
        c[5] = (byte)((time_n / 100000) % 10);
        c[4] = (byte)((time_n / 10000) % 10);
        c[3] = (byte)((time_n / 1000) % 10);
        c[2] = (byte)((time_n / 100) % 10);
        c[1] = (byte)((time_n / 10) % 10);
        c[0] = (byte)((time_n / 1) % 10);

        //小数点3位秒までの表記
        {
            // Leading zeros are dropped only until the first non-zero digit; after that inner
            // zeros print, e.g. 1002345 gives "1002.345". The units digit is always printed, so
            // values under one second read "0.xxx".
            if(c[7]>0)
            {
                out_s += ((char)(c[7] + '0')).ToString();
                NoZeroFlag = true;
            }else if (NoZeroFlag == true) out_s += "0";

            if (c[6] > 0)
            {
                out_s += ((char)(c[6] + '0')).ToString();
                NoZeroFlag = true;
            }else if (NoZeroFlag == true) out_s += "0";

            if (c[5] > 0)
            {
                out_s += ((char)(c[5] + '0')).ToString();
                NoZeroFlag = true;
            }else if (NoZeroFlag == true) out_s += "0";

            if (c[4] > 0)
            {
                out_s += ((char)(c[4] + '0')).ToString();
            }else if (NoZeroFlag == true) out_s += "0";

            out_s += ((char)(c[3] + '0')).ToString();
            out_s += "."; // 小数点
            out_s += ((char)(c[2] + '0')).ToString();
            out_s += ((char)(c[1] + '0')).ToString();
            out_s += ((char)(c[0] + '0')).ToString();
        }

        return out_s;
    }
    //float変数をString変換
    public string ftoa(float f)
    {
        // Values that round below 1000 get two decimals, 1000 to below 10000 get one, 10000 to
        // below 1000000 get none, and larger ones are truncated to an integer; e.g. 12.345f gives
        // i=1235 and "12.35", 1234.567f gives i=123457 and "1234.5", 0.5f gives "0.50".
        if (float.IsNaN(f))
        {
            return "NAN";
        }

        string out_s="";
        bool NoZeroFlag = false;
        // 1000000以下
        if(f<1000000)
        {
            byte[] c = new byte[8];
            // Adding 0.005 away from zero before scaling rounds to hundredths.
            int i = (int)((f + (f < 0 ? -0.005f : 0.005f)) * 100f);
            // A negative value that rounds to zero, such as -0.001, yields i=0 and prints "0.00"
            // without a minus sign.
            if(i<0)
            {
                out_s += "-";
                i*=-1;
            }
            //算術的に分解
            c[7] = (byte)((i / 10000000) % 10);
            c[6] = (byte)((i / 1000000) % 10);
            c[5] = (byte)((i / 100000) % 10);
            c[4] = (byte)((i / 10000) % 10);
            c[3] = (byte)((i / 1000) % 10);
            c[2] = (byte)((i / 100) % 10);

                // Digits c[7] to c[3] drop leading zeros; c[2] is the value's units digit and
                // always prints, so values under one show a leading "0".
                if (c[7] > 0)
                {
                    out_s += ((char)(c[7] + '0')).ToString();
                    NoZeroFlag = true;
                }
                else if (NoZeroFlag == true) out_s += "0";

                if (c[6] > 0)
                {
                    out_s += ((char)(c[6] + '0')).ToString();
                    NoZeroFlag = true;
                }
                else if (NoZeroFlag == true) out_s += "0";

                if (c[5] > 0)
                {
                    out_s += ((char)(c[5] + '0')).ToString();
                    NoZeroFlag = true;
                }
                else if (NoZeroFlag == true) out_s += "0";

                if (c[4] > 0)
                {
                    out_s += ((char)(c[4] + '0')).ToString();
                    NoZeroFlag = true;
                }
                else if (NoZeroFlag == true) out_s += "0";

                if (c[3] > 0)
                {
                    out_s += ((char)(c[3] + '0')).ToString();
                }
                else if (NoZeroFlag == true) out_s += "0";


                out_s += ((char)(c[2] + '0')).ToString();
                if (i < 1000000) // 1万未満は小数点を付ける
                {
                    out_s += ".";
                    c[1] = (byte)((i / 10) % 10);
                    c[0] = (byte)((i / 1) % 10);

                    out_s += ((char)(c[1] + '0')).ToString();
                    // The hundredths digit is added only while the value is below 1000, i.e. i
                    // below 100000.
                    if (i<100000)
                    {
                        out_s += ((char)(c[0] + '0')).ToString();
                    }
                }
        }else
        {
            // Only values of 1000000 and above reach here, since every negative value takes the
            // branch above; the fraction is truncated toward zero.
            out_s=((int)f).ToString();
        }

        return out_s;
    }

    /// <summary>
    /// Opens the summary CSV for appending and leaves it open in sw_param for the row written at
    /// shot end. A header line is written when the file is new, when NotFirstSensorFlag is false,
    /// or when the channel selection differs from the previous call's, so one file can hold several
    /// headers, each preceding rows for its channel set. If opening or writing throws, it returns
    /// false with sw_param null.
    /// </summary>
    public bool ParameterFileChannelHeaderMake(string param_txt,bool[] SensorFlag)
    {
        //まてまだ保存できてない場合は、強制的に作成する
        bool result = false;

        try
        {   //まずはdataFileHeader

            // A writer still open from an earlier call is closed first so the same file is not
            // opened twice.
            if (sw_param != null)
            {
                sw_param.Close();
                sw_param = null;
            }

            // A file that was deleted or never created gets a header even if the flags match the
            // last call.
            if (!File.Exists(param_txt)) NotFirstSensorFlag = false;  // 存在しないときは強制的に再度作る

            // ** パラメータ ファイルオープン
            sw_param = new StreamWriter(param_txt, true);
            // ** ヘッダ作成

            // 前回のフラグと今回のフラグに差分が出たタイミングで新規に書き出す
            if (!(NotFirstSensorFlag==true&&Enumerable.SequenceEqual(SensorFlag, BeforeSensorFlag)))
            {
                NotFirstSensorFlag = true;
                StringBuilder SensorChannelError = new StringBuilder();
                StringBuilder SensorChannelIntegral = new StringBuilder();
                StringBuilder SensorChannelPeak = new StringBuilder();
                StringBuilder SensorChannelPeakIntegral = new StringBuilder();
                StringBuilder SensorChannelPeakTime = new StringBuilder();
                StringBuilder SensorChannelSectionAverage = new StringBuilder();
                StringBuilder SensorChannelSectionIntegral1 = new StringBuilder();
                StringBuilder SensorChannelSectionIntegral2 = new StringBuilder();
                StringBuilder SensorChannelPointMonitor = new StringBuilder();
                StringBuilder SensorChannelEjectMonitor = new StringBuilder();
                StringBuilder SensorChannelRisingTime = new StringBuilder();
                StringBuilder SensorChannelFallingTime = new StringBuilder();
                // Channels are numbered from one with two digits, so index 0 gives "CH01"; each
                // selected channel adds one column to every group.
                for (int i = 0; i < 32; i++)
                {
                    if (SensorFlag[i] == true)
                    {
                        string channelNOdata = "CH" + (i + 1).ToString("00");
                        SensorChannelError.Append(channelNOdata + "_error,");
                        SensorChannelIntegral.Append(channelNOdata + "_integral,");
                        SensorChannelPeak.Append(channelNOdata + "_peak,");
                        SensorChannelPeakIntegral.Append(channelNOdata + "_peak_integral,");
                        SensorChannelPeakTime.Append(channelNOdata + "_peak_time,");
                        SensorChannelSectionAverage.Append(channelNOdata + "_section_average,");
                        SensorChannelSectionIntegral1.Append(channelNOdata + "_section_integral_1,");
                        SensorChannelSectionIntegral2.Append(channelNOdata + "_section_integral_2,");
                        SensorChannelPointMonitor.Append(channelNOdata + "_pointMonitor,");
                        SensorChannelEjectMonitor.Append(channelNOdata + "_eject_Monitor,");
                        SensorChannelRisingTime.Append(channelNOdata + "_RisingTime,");
                        SensorChannelFallingTime.Append(channelNOdata + "_FallingTime,");
                    }
                }

                // Seven fixed columns precede the channel groups; DateTime and interval are filled
                // by file_save_end(StringBuilder), the rest by the list-taking file_save_end in
                // this same order.
                StringBuilder _param = new StringBuilder();
                _param.Append("DateTime,");
                _param.Append("interval,");
                _param.Append("Shot,");
                _param.Append("Result,");   // 計測結果   OK NG
                _param.Append("Error,");
                _param.Append("MT_State,"); // 圧力測定結果状態　
                _param.Append("MD,");       // 圧力測定値

                _param.Append(SensorChannelError);
                _param.Append(SensorChannelIntegral);
                _param.Append(SensorChannelPeak);
                _param.Append(SensorChannelPeakIntegral);
                _param.Append(SensorChannelPeakTime);
                _param.Append(SensorChannelSectionAverage);
                _param.Append(SensorChannelSectionIntegral1);
                _param.Append(SensorChannelSectionIntegral2);
                _param.Append(SensorChannelPointMonitor);
                _param.Append(SensorChannelEjectMonitor);
                _param.Append(SensorChannelRisingTime);
                _param.Append(SensorChannelFallingTime);

                sw_param.WriteLine(_param);
            }

            result = true;
        }
        catch (Exception)
        {
            // The writer is closed so the summary file is not left locked; a flush that fails
            // again is dropped with it.
            try { if (sw_param != null) sw_param.Dispose(); } catch (Exception) { }
            sw_param = null;
        }
        // パラメータのフラグを記憶しておく。次回ハンドリングに利用
        for (int ch = 0; ch < 32; ch++)
        {
            // The selection is stored even after a failure above, so the next call compares
            // against it; this loop is outside the try, so a SensorFlag shorter than 32 entries
            // throws to the caller here.
            BeforeSensorFlag[ch] = SensorFlag[ch];
        }
        return result;
    }

    // ** ファイルオープン・ヘッダ作成
    public bool ParameterFileHeaderMake(string UseFileName, DateTime folderTime, string MMS_DataDirectory, bool[] SensorFlag)
    {
        // Writes a fresh header to the day's summary file outside a shot; it returns false without
        // touching any file when the base directory is missing or a shot currently holds sw_param.
        if (!Directory.Exists(MMS_DataDirectory))
        {
            return false;
        }
        if (sw_param != null) return false;     //サンプリング動時で書き込まれている場合は、処理をとばす

        // Clearing the flag makes ParameterFileChannelHeaderMake write the header even when the
        // file exists with the same channels.
        NotFirstSensorFlag = false;     // フラグを初期化

        // Folder and file share the name and date, e.g. UseFileName "A" gives folder "A_yyyyMMdd"
        // holding "A_yyyyMMdd.csv"; paths are joined with a backslash.
        string save_folder = MMS_DataDirectory + "\\" + UseFileName + "_" + folderTime.ToString("yyyyMMdd");//データ専用フォルダ

        if (!Directory.Exists(save_folder))
        {
            Directory.CreateDirectory(save_folder);//データフォルダの作成
        }
        string param_txt;
        bool result;

        // ファイル名生成
        param_txt = save_folder + "\\" + UseFileName + "_" + folderTime.ToString("yyyyMMdd") + ".csv";

        // ファイルを開いてセットアップ
        result = ParameterFileChannelHeaderMake(param_txt, SensorFlag);

        // パラメータレポートファイルClose;
        if(sw_param!=null)
        {
            // Closed at once because no result row follows a header written this way.
            sw_param.Close();
            sw_param=null;
        }

        return result;
    }

    private bool ALL_SaveFlag { get; set; }
    private bool ALM_SaveFlag { get; set; }
    private bool INT_SaveFlag { get; set; }
    private int INT_Save_Interval{ get; set; }

    private bool ALL_ImageFlag { get; set; }
    private bool ALM_ImageFlag { get; set; }
    private bool INT_ImageFlag { get; set; }
        
    
    /// <summary>
    /// ALL keeps the waveform file, ALM copies it to an ALM_ file on alarm, and INT copies it to an
    /// INT_ file on every interval-th shot; the Image flags only feed the imageOut value returned
    /// at shot end. It needs to run before file_save_start, which may clear the INT flags.
    /// </summary>
    public void SaveFlagSet(bool ALL, bool ALM, bool INT,int interval,bool ALL_Image, bool ALM_Image, bool INT_Image)
    {
        ALL_SaveFlag = ALL;
        ALM_SaveFlag = ALM;
        INT_SaveFlag = INT;
        INT_Save_Interval = interval;

        ALL_ImageFlag = ALL_Image;
        ALM_ImageFlag = ALM_Image;
        INT_ImageFlag = INT_Image;

    }

    // ** ファイルオープン・ヘッダ作成
    public bool file_save_start(DateTime dt,string UseFileName,uint shotNumber,
        DateTime folderTime, string MMS_DataDirectory,
        UInt32 measuringTime, UInt32 samplingTime, bool[] SensorFlag,int unit_number)
    {
        // Starts a shot by opening the summary file, then creating the ALL_ waveform file and
        // writing its three header lines. It returns false if the waveform file could not be
        // created, otherwise the summary file's result, so true means both are ready.
        if(!Directory.Exists(MMS_DataDirectory))
        {
            return false;
        }


        string save_folder = MMS_DataDirectory + "\\" + UseFileName + "_" + folderTime.ToString("yyyyMMdd");//データ専用フォルダ

        if (!Directory.Exists(save_folder))
        {
            Directory.CreateDirectory(save_folder);//データフォルダの作成
        }
        string param_txt;
        bool result;


        // ファイル名生成
        param_txt = save_folder + "\\" + UseFileName + "_" + folderTime.ToString("yyyyMMdd") + ".csv";

        // sw_param stays open after this call for the row written by file_save_end.
        result = ParameterFileChannelHeaderMake(param_txt, SensorFlag);


        // Shot 123 is written as "000123"; numbers above 999999 print in full.
        string dataFileTitle = UseFileName + "_" + dt.ToString("yyyyMMdd_HHmmss") + "_" + shotNumber.ToString("000000");

        string all_txt = save_folder + "\\ALL_" + dataFileTitle;
        string alm_txt = save_folder + "\\ALM_" + dataFileTitle;
        string int_txt = save_folder + "\\INT_" + dataFileTitle;

        now_txt = all_txt + ".csv";
        alarm_txt = alm_txt + ".csv";
        interval_txt = int_txt + ".csv";

        file_time_stamp = dt.ToString("yyyy/MM/dd HH:mm:ss");

        // ファイル存在したらsearch_no+1する。保険のためのコード
        {
            int search_no = 0;
            // Only the ALL_ name is tested; the first collision tries "_0", then "_1" and so on,
            // and the ALM_ and INT_ names take the same suffix.
            while (File.Exists(now_txt))
            {
                now_txt = all_txt + "_" + search_no.ToString() + ".csv";
                alarm_txt = alm_txt + "_" + search_no.ToString() + ".csv";
                interval_txt = int_txt + "_" + search_no.ToString() + ".csv";
                search_no++;
            }
        }


        //INT保存チェック周期毎の処理
        if (INT_Save_Interval != 0) { 
            // With interval 10, shot 20 keeps interval saving and shot 25 clears both INT flags.
            // The fields are cleared, not restored, so they stay off for later shots until
            // SaveFlagSet runs again.
            if (shotNumber % INT_Save_Interval != 0) { // 保存間隔に当たらないタイミングは保存しない
                INT_SaveFlag = false;
                INT_ImageFlag = false;
            }
        }
        else  // 保存間隔が0は強制的にに保存しない
        {
            INT_SaveFlag = false;
            INT_ImageFlag = false;
        }

        // ファイルを開いてセットアップ
        if (sw != null)
        {
            // A writer left open by an earlier shot is flushed and closed before being replaced.
            sw.Flush();
            sw.Close();
        }
        try
        {
            // The file is overwritten and written as ASCII; with AutoFlush off, samples stay
            // buffered until file_manual_flush or file_save_end.
            sw = new StreamWriter(now_txt, false, Encoding.GetEncoding("ascii"));
            sw.AutoFlush = false;
            //ヘッダ部作成
            sw.WriteLine("Time:" + file_time_stamp);
            // measuringTime is read as milliseconds shown with one decimal, e.g. 12345 gives
            // "12.3s".
            sw.WriteLine("Observation Period:" + (measuringTime / 1000).ToString() + "." + ((measuringTime / 100) % 10).ToString() + "s Sampling Interval:" + samplingTime.ToString() + "ms");
            string Channel_Title = "Elapsed Time,";
            string Channel_Unit = "Unit,";
            string Channel_Unit_Index = "[MPa],";

            //表示単位のセットアップ
            switch (unit_number)
            {
                // A unit_number outside 0 to 3 keeps the "[MPa]," default.
                case 0:
                    {
                        Channel_Unit_Index = "[MPa],";
                        break;
                    }
                case 1:
                    {
                        Channel_Unit_Index = "[kfg/cm2],";
                        break;
                    }
                case 2:
                    {
                        Channel_Unit_Index = "[psi],";
                        break;
                    }
                case 3:
                    {
                        Channel_Unit_Index = "[bar],";
                        break;
                    }
            }


            // One title and one unit column per selected channel in channel order; the sample
            // lines written later are expected to follow this layout.
            for (int i = 0; i < 32; i++)
            {
                if (SensorFlag[i] == true)
                {
                    Channel_Title = Channel_Title + "CH" + (i + 1).ToString("00") + ",";
                    Channel_Unit = Channel_Unit + Channel_Unit_Index;
                }
            }
            sw.WriteLine(Channel_Title);
            sw.WriteLine(Channel_Unit);


        }
        catch (Exception)
        {
            // The writer is closed so the waveform file is not left locked.
            try { if (sw != null) sw.Dispose(); } catch (Exception) { }
            sw = null;
            return false;
        }

        return result;
    }
    // ** データ保存
    public void file_save_data(StringBuilder sb)
    {
        // Sample text is written exactly as given, with no separators or line breaks added.
        if (sw != null&&sb.Length>0)
        {
            sw.Write(sb);
        }
    }

    public void file_manual_flush()
    {
        // Pushes buffered sample text to disk without closing the file.
        if (sw != null)
        {
            sw.Flush();
        }
    }
    // ** データ保存
    public void file_save_end(StringBuilder param)
    {
        // The caller's builder is changed in place: the start timestamp and triggerInterval are
        // inserted as the first two columns before the line is written. Without an open summary
        // file the row is lost; sw_param is null afterwards either way.
        if (sw_param != null)
        {
            param.Insert(0, file_time_stamp + "," + ftoa(triggerInterval) + ",");
            sw_param.WriteLine(param);
            sw_param.Close();
        }
        sw_param = null;

    }

    /// <summary>
    /// Reset at every shot end; set true only when MT_State falls into the error case with a
    /// non-NaN MD value.
    /// </summary>
    public bool MD_DisplaySetFlag { get; set; }

    // ** ファイルクローズ
    public (bool, bool) file_save_end(
        List<CH_STATUS> ch_s, bool[] SensorFlag, string ShotCounter,
        UInt32 MT_State, float MD_Value, bool NoAlarmCheckFlag)
    {

        // Ends a shot: it builds the summary row, closes and distributes the waveform file, writes
        // the row, and returns whether the shot alarmed and whether an image should be saved.
        bool AlarmFlag = false;
        bool ErrorFlag = false;
        StringBuilder SensorChannelError = new StringBuilder();
        StringBuilder SensorChannelIntegral = new StringBuilder();
        StringBuilder SensorChannelPeak = new StringBuilder();
        StringBuilder SensorChannelPeakIntegral = new StringBuilder();
        StringBuilder SensorChannelPeakTime = new StringBuilder();
        StringBuilder SensorChannelSectionAverage = new StringBuilder();
        StringBuilder SensorChannelSectionIntegral1 = new StringBuilder();
        StringBuilder SensorChannelSectionIntegral2 = new StringBuilder();
        StringBuilder SensorChannelPointMonitor = new StringBuilder();
        StringBuilder SensorChannelEjectMonitor = new StringBuilder();
        StringBuilder SensorChannelRisingTime = new StringBuilder();
        StringBuilder SensorChannelFallingTime = new StringBuilder();


        for (int ch = 0; ch < 32; ch++)
        {
            if (SensorFlag[ch] == true)
            {
                // Any bit in the low word sets AlarmFlag; the error column shows the low word as
                // four hex digits only when the high word is non-zero, e.g. 0x00010002 sets both
                // flags and writes "0002h", while 0x00000002 sets AlarmFlag and writes "-". ch_s
                // is indexed by channel number, so it needs an entry at every selected index.
                UInt16 status_low = (UInt16)(ch_s[ch].error_status);
                UInt16 status_high = (UInt16)(ch_s[ch].error_status >> 16);
                if (status_low > 0) AlarmFlag = true;
                if (status_high > 0)
                {
                    ErrorFlag = true;
                    SensorChannelError.Append(status_low.ToString("X4") + "h,");
                }
                else {
                    SensorChannelError.Append("-,");
                }
                SensorChannelIntegral.Append(ftoa(ch_s[ch].integral) + ",");
                SensorChannelPeak.Append(ftoa(ch_s[ch].peak) + ",");
                SensorChannelPeakIntegral.Append(ftoa(ch_s[ch].peak_integral) + ",");
                // Times go through time2string and all other values through ftoa.
                SensorChannelPeakTime.Append(time2string(ch_s[ch].peak_time) + ",");
                SensorChannelSectionAverage.Append(ftoa(ch_s[ch].section_average) + ",");
                SensorChannelSectionIntegral1.Append(ftoa(ch_s[ch].section_integral) + ",");
                SensorChannelSectionIntegral2.Append(ftoa(ch_s[ch].section_integral_2) + ",");
                SensorChannelPointMonitor.Append(ftoa(ch_s[ch].pointMonitor) + ",");
                SensorChannelEjectMonitor.Append(ftoa(ch_s[ch].eject_Monitor) + ",");
                SensorChannelRisingTime.Append(time2string(ch_s[ch].RisingTime) + ",");
                SensorChannelFallingTime.Append(time2string(ch_s[ch].FallingTime) + ",");


            }

        }

        MD_DisplaySetFlag =false;
        StringBuilder SensorChannelMT_MD = new StringBuilder();

        // 0 leaves both columns empty, 1 writes "SetError" with an empty MD and raises the alarm,
        // 4 writes "OK" with MD, and any other state writes "Error" with MD and raises the alarm.
        switch (MT_State)
        {
            case 0:
                {
                    SensorChannelMT_MD.Append(",,");
                    break;
                }
            case 1://センサオブジェクトセットエラー
                {
                    SensorChannelMT_MD.Append("SetError,,");
                    AlarmFlag = true;

                    break;
                }
            case 4://OK
                {
                    SensorChannelMT_MD.Append("OK,");
                    SensorChannelMT_MD.Append(ftoa(MD_Value) + ",");
                    break;
                }
            default://Error
                {
                    SensorChannelMT_MD.Append("Error,");
                    SensorChannelMT_MD.Append(ftoa(MD_Value) + ",");
                    AlarmFlag = true;
                    //WPFグラフ上で表示させるフラグ
                    if (!float.IsNaN(MD_Value))
                    {
                        MD_DisplaySetFlag = true;
                    }
                    break;
                }

        }




        StringBuilder _param = new StringBuilder();
        _param.Append(ShotCounter + ",");
        // This flag only changes the Result and Error text; AlarmFlag still drives the ALM_ copy,
        // the image flag and the return value.
        if (NoAlarmCheckFlag == true)
        {
            _param.Append("NoAlarm,");  // NGエラーなし
            _param.Append(",");    // Errorフラグ
        }
        else {
            // Without an alarm, "OK" appears only when some channel's high word was set, otherwise
            // "-", and the Error column stays empty.
            if (AlarmFlag == true) { _param.Append("NG,"); _param.Append("Error,"); }
            else { if (ErrorFlag == true) _param.Append("OK,"); else _param.Append("-,"); _param.Append(","); }
        }
        // This order must match the header built in ParameterFileChannelHeaderMake.
        _param.Append(SensorChannelMT_MD);
        _param.Append(SensorChannelError);
        _param.Append(SensorChannelIntegral);
        _param.Append(SensorChannelPeak);
        _param.Append(SensorChannelPeakIntegral);
        _param.Append(SensorChannelPeakTime);
        _param.Append(SensorChannelSectionAverage);
        _param.Append(SensorChannelSectionIntegral1);
        _param.Append(SensorChannelSectionIntegral2);
        _param.Append(SensorChannelPointMonitor);
        _param.Append(SensorChannelEjectMonitor);
        _param.Append(SensorChannelRisingTime);
        _param.Append(SensorChannelFallingTime);

        // A shot whose file was not started still holds the previous shot's names.
        bool started = sw != null;
        // ** 計測終了処理 計測の保存フラグの設定別対応
        file_save_end();


        //答えを格納する変数
        bool imageOut = false;

        // The waveform writer was closed just above, so its buffered samples are on disk before
        // the file is copied.
        if (started && File.Exists(now_txt))
        {

            // **  Settingからのセーブ管理モード
            //画像保存（Write Bitmap）のフラグを管理する変数
            imageOut = ALL_ImageFlag || INT_ImageFlag;


            //アラームハンドリン
            if (AlarmFlag == true)
            {
                // 画像書き込みフラグをON
                if(ALM_ImageFlag==true) imageOut = true;

                    //アラームファイル保存
                    if (ALM_SaveFlag == true)
                    {
                        // Existing copies are overwritten.
                        File.Copy(now_txt, alarm_txt, true);
                    }
            }

            if(INT_SaveFlag==true)
            {
                File.Copy(now_txt, interval_txt, true);
            }

            // 全部保存フラグが無い場合、削除する
            if (ALL_SaveFlag==false)
            {
                // The delete runs after the copies, so ALM_ and INT_ copies remain when the ALL_
                // file is not kept. An exception from a copy or delete leaves the method before
                // the summary row is written, with sw_param still open.
                File.Delete(now_txt);
            }

        }

        // ** 計測終了処理 CSV　１行のparameterファイル生成
        file_save_end(_param);

        return (AlarmFlag, imageOut);
    }

    // ** ファイルクローズ
    public void file_save_end()
    {
        // A second call finds sw null and does nothing.
        if (sw != null)
        {
            sw.Flush();
            sw.Close();
        }
        sw = null;
    }

    #region IDisposable Support
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Both writers are closed without writing any pending summary row.
            if (sw != null) sw.Dispose();
            sw = null;
            if (sw_param != null) sw_param.Dispose();
            sw_param = null;

        }
    }

    ~DataFileSaveStreamClass()
    {
        // The finalizer passes false, so it releases nothing itself.
        Dispose(false);
    }
    #endregion

}
