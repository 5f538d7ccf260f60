/*
 * Main window of a measuring application that talks over TCP to up to four modules, indexed 0 to 3
 * with eight channels each, for 32 channels in all. A 10 ms DispatcherTimer drives the work. On
 * each tick it takes complete frames off the receive list held by tcpCom, turns them into
 * per-channel samples, CSV text and LineData statistics, and plots them on overwritten layers in
 * g0 and g1. The same tick also polls the connection, counts down screenshots and measuring time,
 * and refreshes the alarm and disk-space indicators. Window_Loaded must run before any tick: it
 * builds ErrorChannelDisplay and lineDatas, reads init.xml and creates cmdClass. Window_Closing
 * ends the data file, closes TCP and writes init.xml back. Other handlers send settings, counters
 * and limit waveforms to the modules, read limit waveforms back into CSV files, and switch
 * language and read-only lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.IO;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using Rectangle = System.Windows.Shapes.Rectangle;
using BigMT;

namespace MPS08B_Application
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Values for shcore's SetProcessDpiAwareness. The constructor asks for per-monitor
        /// awareness, so WM_DPICHANGED reaches WndProc when the window moves between monitors of
        /// different scale.
        /// </summary>
        enum ProcessDPIAwareness { ProcessDPIUnaware = 0, ProcessSystemDPIAware = 1, ProcessPerMonitorDPIAware = 2 }
        [DllImport("shcore.dll")]
        static extern int SetProcessDpiAwareness(ProcessDPIAwareness value);

        /// <summary>
        /// Called in Window_Loaded before the screen DPI is read, so GetDeviceCaps reports the real
        /// DPI and not a scaled 96.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();
        /// <summary>
        /// GetWindowDC with a zero handle gives the whole-screen device context. Window_Loaded uses
        /// it only to read LOGPIXELSX and releases it straight away through ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetWindowDC(IntPtr hwnd);
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
        /// <summary>
        /// GetDC and BitBlt copy the window's pixels into a bitmap in ImageCopyAction. Of the
        /// raster operations below, only SRCCOPY is used in this class.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);
        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hwnd);

        enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020,
            SRCPAINT = 0x00EE0086,
            SRCAND = 0x008800C6,
            SRCINVERT = 0x00660046,
            SRCERASE = 0x00440328,
            NOTSRCCOPY = 0x00330008,
            NOTSRCERASE = 0x001100A6,
            MERGECOPY = 0x00C000CA,
            MERGEPAINT = 0x00BB0226,
            PATCOPY = 0x00F00021,
            PATPAINT = 0x00FB0A09,
            PATINVERT = 0x005A0049,
            DSTINVERT = 0x00550009,
            BLACKNESS = 0x00000042,
            WHITENESS = 0x00FF0062,
            CAPTUREBLT = 0x40000000
        }

        /// <summary>
        /// Static because the static WndProc writes it when the DPI changes. Window_Loaded seeds it
        /// as LOGPIXELSX / 96 (144 dpi gives 1.5), and each timer tick copies it into both wave
        /// screens.
        /// </summary>
        private static double pixel_ratio = 1.0;

        /// <summary>
        /// init.xml sits beside the running executable, not in the working directory. InitFileOpen
        /// reads it at load and InitFileSave overwrites it at close.
        /// </summary>
        readonly string init_file = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\init.xml";
        /// <summary>
        /// One save stream for the window's lifetime. Cmd0A_Function_CmdCheck starts a file per
        /// shot, CmdAnalysis and Cmd0C_Function feed it CSV text, and FileUpdateCheck flushes it
        /// about once a second. Window_Closing ends it and Dispose releases it.
        /// </summary>
        readonly DataFileSaveStreamClass dataFileSaveStreamClass = new DataFileSaveStreamClass();
        /// <summary>
        /// Copies the admin settings, menu and check-box states, both graphs' axis ranges, the 32
        /// line colours and the channel-visibility bits into a fresh InitFileClass, then serialises
        /// it to init_file. Window_Closing calls it after tcpCom is disposed, so it must not need
        /// the connection.
        /// </summary>
        void InitFileSave()
        {
            InitFileClass init_file_class = new InitFileClass();
            init_file_class.DataDirectory = admin.DataDirectory;
            init_file_class.FileSettingsDirectory = admin.FileSettingsDirectory;
            init_file_class.MT_SettingsDirectory = admin.MT_SettingsDirectory;
            init_file_class.MT_UnitDataDirectory = admin.MT_UnitSpaceDirectory;
            init_file_class.IP_Address = admin.IP_address;
            init_file_class.Password = admin.Password;
            // Stores one less than g_state, with a result below zero replaced by 2. For example
            // g_state 1 stores 0 and g_state 0 stores 2. InitFileOpen writes the stored number
            // back into g_state unchanged, and Window_Loaded then calls wave_grid_change.
            init_file_class.ViewGridDivide = viewDivideSetting.g_state - 1 < 0 ? 2 : (viewDivideSetting.g_state - 1);
            init_file_class.QuickStartEnable = admin.QuickStartEnable;
            init_file_class.QuickStartFileName = admin.QuickStartFileName;

            init_file_class.SaveData_All = admin.SaveData_All;
            init_file_class.SaveData_Alarm = admin.SaveData_Alarm;
            init_file_class.SaveData_Interval = admin.SaveData_Interval;
            init_file_class.SaveData_IntervalTime = admin.SaveData_IntervalTime;

            init_file_class.SaveScreen_All = admin.SaveScreen_All;
            init_file_class.SaveScreen_Alarm = admin.SaveScreen_Alarm;
            init_file_class.SaveScreen_Interval = admin.SaveScreen_Interval;

            init_file_class.TypicalValueSetting_0 = admin.TypicalValueSetting_0;
            init_file_class.TypicalValueSetting_1 = admin.TypicalValueSetting_1;
            init_file_class.TimeSetShotCompleteFlag = admin.TimeSetShotCompleteFlag;

            init_file_class.SpacePercent = admin.SpaceValue;
            init_file_class.rotateHour = admin.rotateHour;
            init_file_class.RotateMinute = admin.RotateMinute;
            // The cast needs AutoConnectChk.IsChecked to hold a value. The other check boxes below
            // use ?? false instead.
            init_file_class.autoConnectCheck = (bool)AutoConnectChk.IsChecked;
            init_file_class.ReadOnlyLock = ReadOnlyLock;
            init_file_class.Force1msSamplingCheckView = Force1msSamplingCheckView;

            // LanguageChange checks exactly one of these menu items, so at most one line assigns.
            // If none is checked, Language keeps whatever a new InitFileClass holds.
            if ((bool)Lang_ja.IsChecked) init_file_class.Language = (string)Lang_ja.Tag;
            if ((bool)Lang_en.IsChecked) init_file_class.Language = (string)Lang_en.Tag;
            if ((bool)Lang_ko.IsChecked) init_file_class.Language = (string)Lang_ko.Tag;
            if ((bool)Lang_zh_Hant.IsChecked) init_file_class.Language = (string)Lang_zh_Hant.Tag;
            if ((bool)Lang_zh_CN.IsChecked) init_file_class.Language = (string)Lang_zh_CN.Tag;

            init_file_class.displaySettingValue = displaySettingValue;

            init_file_class.measuringTime = mps08_data.measuringTime;
            init_file_class.BaseLineFileName = BaseLineFileName;

            for (int wvscr = 0; wvscr < 2; wvscr++)
            {
                // Index 0 of waveRange is g0 and index 1 is g1. InitFileOpen restores them in the
                // same order.
                MainGraph mainGraph = (wvscr == 0) ? g0 : g1;
                double MinX, MaxX, MinY, MaxY;
                mainGraph.waveScreen.getAxisValue(out MinX, out MaxX, out MinY, out MaxY);
                init_file_class.waveRange[wvscr].min_x = MinX;
                init_file_class.waveRange[wvscr].max_x = MaxX;
                init_file_class.waveRange[wvscr].min_y = MinY;
                init_file_class.waveRange[wvscr].max_y = MaxY;
                init_file_class.waveRange[wvscr].MonitorLimitWaveDisplayChk = mainGraph.MonitorLimitWaveDisplayChk.IsChecked ?? false;
                init_file_class.waveRange[wvscr].BaseWaveDisplayChk = mainGraph.BaseWaveDisplayChk.IsChecked ?? false;
                init_file_class.waveRange[wvscr].WindowDisplayChk = mainGraph.WindowDisplayChk.IsChecked ?? false;
                init_file_class.waveRange[wvscr].StackDrawChk = mainGraph.StackDrawChk.IsChecked ?? false;
            }
            // Only R, G and B are stored. Colours therefore come back fully opaque through
            // Color.FromRgb in InitFileOpen.
            for (int i = 0; i < 32; i++)
            {
                System.Drawing.Color dc = lineColor.getDrawColor(i);
                init_file_class.waveColor[i].R = dc.R;
                init_file_class.waveColor[i].G = dc.G;
                init_file_class.waveColor[i].B = dc.B;
            }
            // Each checked channel box sets its bit in a fresh object, so channel index i lands in
            // bit i. With channels 1 and 3 ticked (indexes 0 and 2) on g0, WaveDisplayCheck0
            // becomes 0b101 = 5. InitFileOpen tests the same bits.
            for (int i = 0; i < 32; i++)
            {
                if (g0.waveScreen.ch_chk[i].IsChecked ?? false) init_file_class.WaveDisplayCheck0 |= 1 << i;
                if (g1.waveScreen.ch_chk[i].IsChecked ?? false) init_file_class.WaveDisplayCheck1 |= 1 << i;
            }
            // 40 input and 40 output port names. InitFileOpen turns null names back into "-".
            for(int i = 0; i < 40; i++)
            {
                init_file_class.InputPortName[i] = admin.InputPortName[i];
                init_file_class.OutputPortName[i] = admin.OutputPortName[i];
            }
            init_file_class.AlarmChannelDisplay = admin.AlarmChannelDisplay;
            xmlSave<InitFileClass>(init_file, init_file_class);
        }
        /// <summary>
        /// Writes obj as XML in UTF-8 without a byte-order mark, replacing any existing file.
        /// Serialisation or I/O errors are not caught here and reach the caller.
        /// </summary>
        internal void xmlSave<T>(string FileName, T obj)
        {
            using (StreamWriter sr = new StreamWriter(FileName, false, new UTF8Encoding(false)))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(sr, obj);
            }
        }
        /// <summary>
        /// Reads a T back with the same encoding. Only deserialisation failures are caught: they
        /// show "Xml file Error." and return default(T), which is null for a class. A file that
        /// cannot be opened throws from the StreamReader, outside the try.
        /// </summary>
        internal T xmlOpen<T>(string FileName)
        {
            using (StreamReader sr = new StreamReader(FileName, new UTF8Encoding(false)))
            using (XmlReader reader = XmlReader.Create(sr))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(reader);
                }
                catch
                {
                    MessageBox.Show("Xml file Error.");
                    return default(T);
                }
            }
        }
        /// <summary>
        /// Applies init.xml to admin, the menus and the graphs. Most groups sit in their own try
        /// block, so a failing group leaves the ones after it still applied. Window_Loaded calls it
        /// after ErrorChannelDisplay and lineDatas exist and before settingsWindow is created, then
        /// refreshes every channel colour.
        /// </summary>
        void InitFileOpen()
        {
            // Without init.xml every value keeps the default set by the field initialisers and the
            // constructor.
            if (!File.Exists(init_file)) return;
            InitFileClass init_file_class = xmlOpen<InitFileClass>(init_file);
            // Null here means xmlOpen has already shown its error, so nothing is applied.
            if (init_file_class == null) return;

            #region フォルダー設定読込
            try
            {
                if (init_file_class.IP_Address != null) admin.IP_address = init_file_class.IP_Address;
                if (init_file_class.DataDirectory != null) admin.DataDirectory = init_file_class.DataDirectory;
                viewDivideSetting.g_state = init_file_class.ViewGridDivide;
                // A stored time of zero or less becomes 4000. InfoTxt divides by 1000 and shows
                // this as "4s".
                mps08_data.measuringTime = (uint)((init_file_class.measuringTime > 0) ? (int)init_file_class.measuringTime : 4000);
            }
            catch (Exception e) { }
            #endregion

            #region  ワンボタン_quick設定
            try
            {
                // The save and screenshot flags and typical-value settings are restored only
                // together with a non-null QuickStartFileName. Otherwise admin keeps its own
                // defaults for all of them.
                if (init_file_class.QuickStartFileName != null)
                {
                    admin.QuickStartFileName = init_file_class.QuickStartFileName;
                    admin.QuickStartEnable = init_file_class.QuickStartEnable;
                    admin.SaveData_All = init_file_class.SaveData_All;
                    admin.SaveData_Alarm = init_file_class.SaveData_Alarm;
                    admin.SaveData_Interval = init_file_class.SaveData_Interval;
                    admin.SaveData_IntervalTime= init_file_class.SaveData_IntervalTime;
                    admin.SaveScreen_All = init_file_class.SaveScreen_All;
                    admin.SaveScreen_Alarm = init_file_class.SaveScreen_Alarm;
                    admin.SaveScreen_Interval = init_file_class.SaveScreen_Interval;
                    admin.TypicalValueSetting_0 = init_file_class.TypicalValueSetting_0;
                    admin.TypicalValueSetting_1 = init_file_class.TypicalValueSetting_1;
                    admin.TimeSetShotCompleteFlag = init_file_class.TimeSetShotCompleteFlag;
                }
            }
            catch (Exception e) { }
            #endregion

            #region  設定フォルダー 読込
            try
            {
                if (init_file_class.FileSettingsDirectory != null) admin.FileSettingsDirectory = init_file_class.FileSettingsDirectory;
                if (init_file_class.MT_SettingsDirectory != null) admin.MT_SettingsDirectory = init_file_class.MT_SettingsDirectory;
                if (init_file_class.MT_UnitDataDirectory != null) admin.MT_UnitSpaceDirectory = init_file_class.MT_UnitDataDirectory;
            }
            catch (Exception e) { }
            #endregion

            #region 空き容量
            try
            {
                // Zero is read as "not stored", so admin's default free-space threshold stays.
                // DriveInfoTake compares the free percentage against this value.
                if (init_file_class.SpacePercent != 0)
                    admin.SpaceValue = init_file_class.SpacePercent;
                admin.rotateHour = init_file_class.rotateHour;
                admin.RotateMinute = init_file_class.RotateMinute;
                AutoConnectChk.IsChecked = init_file_class.autoConnectCheck;
            }
            catch (Exception e) { }
            #endregion

            #region 言語設定
            // Overrides the culture-based choice made in the constructor. settingsWindow is still
            // null at this point, which LanguageChange allows for.
            if (init_file_class.Language != null)
                LanguageChange(init_file_class.Language);
            #endregion

            #region Display Setting Value
            try
            {
                if (init_file_class.displaySettingValue != null)
                    displaySettingValue = init_file_class.displaySettingValue;
            }
            catch (Exception e) { }
            #endregion

            #region  波形軸範囲
            try
            {
                // Axis ranges are applied only when both spans are positive. An all-zero range, as
                // left by a missing element, keeps the graph's current axes. The three display
                // check boxes below are restored whatever the range. MonitorLimitWaveDisplayChk is
                // turned on by MonitorWaveDisplay when a limit file is loaded.
                for (int wvscr = 0; wvscr < 2; wvscr++)
                {
                    InitFileClass.WaveRange waveRange = init_file_class.waveRange[wvscr];
                    if (waveRange.max_x > waveRange.min_x && waveRange.max_y > waveRange.min_y)
                        ((wvscr == 0) ? g0 : g1).waveScreen.AxisValueChange(waveRange.min_x, waveRange.max_x, waveRange.min_y, waveRange.max_y);
                    MainGraph mainGraph = (wvscr == 0) ? g0 : g1;
                    mainGraph.BaseWaveDisplayChk.IsChecked = init_file_class.waveRange[wvscr].BaseWaveDisplayChk;
                    mainGraph.WindowDisplayChk.IsChecked = init_file_class.waveRange[wvscr].WindowDisplayChk;
                    mainGraph.StackDrawChk.IsChecked = init_file_class.waveRange[wvscr].StackDrawChk;
                }
                // Only the name is restored here. Window_Loaded redraws the base wave from it once
                // settingsWindow exists and the file is still present.
                BaseLineFileName = init_file_class.BaseLineFileName;
            }
            catch (Exception e) { }
            #endregion

            #region 波形色設定
            try
            {
                // Colours go into lineColor only. Window_Loaded's ColorRefresh loop then pushes
                // them to the graphs and the value list.
                if (init_file_class.waveColor != null)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        lineColor.SetColor(i, Color.FromRgb(init_file_class.waveColor[i].R, init_file_class.waveColor[i].G, init_file_class.waveColor[i].B));
                    }
                }
            }
            catch (Exception e) { }
            #endregion

            #region  波形表示チェック

            // Inverse of the packing in InitFileSave: bit i of each mask ticks channel box i on g0
            // or g1. A file without the masks therefore unticks every channel.
            for (int i = 0; i < 32; i++)
            {
                g0.waveScreen.ch_chk[i].IsChecked = (init_file_class.WaveDisplayCheck0 & (1 << i)) != 0;
                g1.waveScreen.ch_chk[i].IsChecked = (init_file_class.WaveDisplayCheck1 & (1 << i)) != 0;
            }
            #endregion

            // Only a stored true is applied. The window starts unlocked anyway, so false needs no
            // call.
            if (init_file_class.ReadOnlyLock)
                ReadOnlyLockFunction(true);
            Force1msSamplingCheckView = init_file_class.Force1msSamplingCheckView;

            #region パスワード
            try
            {
                if (init_file_class.Password != null)
                    admin.Password = init_file_class.Password;
            }
            catch (Exception e) { }
            #endregion
            #region 外部入出力名称
            // Null names, as from a file written without them, show as "-" in admin and later in
            // the settings window.
            for(int i = 0;i < 40; i++)
            {
                admin.InputPortName[i] = (init_file_class.InputPortName[i] == null) ? "-" : init_file_class.InputPortName[i];
                admin.OutputPortName[i] = (init_file_class.OutputPortName[i] == null) ? "-" : init_file_class.OutputPortName[i];
            }
            
            #endregion

            admin.AlarmChannelDisplay = init_file_class.AlarmChannelDisplay;
        }

        #region Monitor Wave

        /// <summary>
        /// One channel's limit waveform from a CSV file. StartTime and EndTime are in milliseconds
        /// (seconds × 1000 from the se_Time row), and interval is the sample step in milliseconds.
        /// UpperData and LowerData are filled row by row.
        /// </summary>
        class LimitFileData
        {
            public short ch_number;
            public short interval;
            public int StartTime;
            public int EndTime;
            public List<float> UpperData = new List<float>();
            public List<float> LowerData = new List<float>();
            public LimitFileData(short ch)
            {
                ch_number = ch;
            }
        }

        /// <summary>
        /// Header and samples read back from one channel of a module. -1 means not read. Only a
        /// positive data_count marks a channel whose waveform is written to the CSV output.
        /// </summary>
        class WaveReadClass
        {
            public float[] LowerData;
            public float[] UpperData;
            public int data_count = -1;
            public short interval = -1;
            public short ch_number = -1;
            public int StartTime = -1;
            public int EndTime = -1;
        }

        /// <summary>
        /// Lets the user pick a CSV, parses it and always shows the limits on both graphs. When
        /// regist is true it also sends them to the modules. A cancelled dialog does nothing. The
        /// wait cursor is reset only on the normal path.
        /// </summary>
        void MonitorWaveRegisterAndDisplay(bool regist)
        {
            using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = (string)FindResource("CS_CSV_Fileter"),
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true
            })
            {
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Cursor = Cursors.Wait;
                    string fileName = fileDialog.FileName;
                    List<LimitFileData> limitData = MonitorWaveFileRead(fileName);
                    MonitorWaveDisplay(limitData);
                    if (regist)
                    {
                        MonitorWaveRegistFunction(limitData);
                        System.Windows.Forms.MessageBox.Show("Monitor Wave Regist OK!");
                    }
                    Cursor = null;
                }
            }
        }

        /// <summary>
        /// Parses a limit CSV with three states. State 0 looks for the "CH_Time" row naming the
        /// channels and the "se_Time" row with their start and end times. State 1 skips rows until
        /// one starts with time 0. State 2 takes each later row whose time is greater than the
        /// last. Each channel has two columns, Upper then Lower, in header order.
        /// MonitorWaveReadFunction writes this layout.
        /// </summary>
        List<LimitFileData> MonitorWaveFileRead(string FileName)
        {
            double lastTime = -1;
            int interval = 0;
            List<LimitFileData> limitData = new List<LimitFileData>();
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("shift-jis")))
            {
                int read_state = 0;
                while (!sr.EndOfStream)
                {
                    string[] items = sr.ReadLine().Split(',');
                    switch (read_state)
                    {
                        case 0:
                            // Rows in state 0 that are not one of the two keywords are skipped,
                            // such as the "LimitWaveData" title row.
                            switch (items[0])
                            {
                                case "CH_Time":
                                    for (int i = 1; i < items.Length; i++)
                                    {
                                        // A header such as "CH05_StartTime" is read as the two
                                        // digits at positions 2 and 3. Here "05" gives channel
                                        // index 4. Only two-digit numbers are read.
                                        if (items[i].StartsWith("CH", StringComparison.OrdinalIgnoreCase) && items[i].EndsWith("_StartTime", StringComparison.OrdinalIgnoreCase))
                                        {
                                            int ch = (items[i][2] - '0') * 10 + (items[i][3] - '0') - 1;
                                            // Indexes outside 0 to 31 are dropped, so CH00 or CH33
                                            // adds no entry. Entries keep header order.
                                            // MonitorWaveDisplay and MonitorWaveRegistFunction
                                            // match them only when channel numbers ascend.
                                            if (ch >= 0 && ch < 32)
                                                limitData.Add(new LimitFileData((short)ch));
                                        }
                                    }
                                    break;
                                // Columns pair up with limitData in order, two per channel,
                                // seconds converted to milliseconds: "1.250" becomes 1250. A value
                                // that fails to parse leaves the field at 0.
                                case "se_Time":
                                    int col = 1;
                                    for (int i = 0; i < limitData.Count; i++)
                                    {
                                        if (decimal.TryParse(items[col++], out decimal start))
                                            limitData[i].StartTime = (int)(start * 1000);
                                        if (decimal.TryParse(items[col++], out decimal end))
                                            limitData[i].EndTime = (int)(end * 1000);
                                    }
                                    // Moving to state 1 only after se_Time means the CH_Time row
                                    // must come before se_Time. Otherwise limitData is empty and
                                    // no columns are read.
                                    read_state = 1;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 1:
                            // The row of column names and anything else before the first sample
                            // has no numeric zero in column 0, so it is skipped. The zero row also
                            // fixes lastTime for the interval below.
                            if (float.TryParse(items[0], out float firstTime) && firstTime == 0)
                            {
                                lastTime = 0;
                                int col = 1;
                                for (int i = 0; i < limitData.Count; i++)
                                {
                                    if (float.TryParse(items[col++], out float upper))
                                        limitData[i].UpperData.Add(upper);
                                    if (float.TryParse(items[col++], out float lower))
                                        limitData[i].LowerData.Add(lower);
                                }
                                read_state = 2;
                            }
                            break;
                        case 2:
                            // A row whose time is not larger than the previous one, or is not a
                            // number, is ignored. Duplicate or backward timestamps therefore add
                            // no samples.
                            if (float.TryParse(items[0], out float nowTime) && nowTime > lastTime)
                            {
                                if (interval == 0)
                                {
                                    // The interval comes from the first row after time 0, in
                                    // milliseconds. The 0.4 absorbs a float product just under a
                                    // whole number: 0.005 s × 1000 may give 4.9999, plus 0.4 is
                                    // 5.3999, truncated to 5. All channels get the same interval.
                                    interval = (int)(nowTime * 1000f + 0.4);
                                    for (int i = 0; i < limitData.Count; i++)
                                        limitData[i].interval = (short)interval;
                                }
                                lastTime = nowTime;
                                int col = 1;
                                for (int i = 0; i < limitData.Count; i++)
                                {
                                    if (float.TryParse(items[col++], out float upper))
                                        limitData[i].UpperData.Add(upper);
                                    if (float.TryParse(items[col++], out float lower))
                                        limitData[i].LowerData.Add(lower);
                                }
                            }
                            break;
                    }
                }
            }
            return limitData;
        }

        /// <summary>
        /// Rebuilds the limit plots for all 32 channels on g0 and g1, then hands each channel's
        /// arrays to settingsWindow. Channels without an entry get nulls. p walks limitData once,
        /// so entries must ascend by channel number to be matched. interval carries over from the
        /// last matched channel, so unmatched channels pass that value (0 before any match).
        /// </summary>
        void MonitorWaveDisplay(List<LimitFileData> limitData)
        {
            int p = 0;
            short interval = 0;
            for (int ch = 0; ch < 32; ch++)
            {
                for (int i = 0; i < 2; i++)
                {
                    MainGraph mainGraph = (i == 0) ? g0 : g1;
                    // Removing before adding keeps a repeated load from adding the same plot
                    // twice. Channels without data in the new file end up with no limit plot at
                    // all.
                    mainGraph.waveScreen.MainWaveformGraph.Plots.Remove(mainGraph.waveScreen.LimitPlot[0][ch]);
                    mainGraph.waveScreen.MainWaveformGraph.Plots.Remove(mainGraph.waveScreen.LimitPlot[1][ch]);
                    mainGraph.waveScreen.LimitPlot[0][ch].ClearData();
                    mainGraph.waveScreen.LimitPlot[1][ch].ClearData();
                }
                ColorRefresh(ch);

                double[] upper = null;
                double[] lower = null;
                if (p < limitData.Count && ch == limitData[p].ch_number)
                {
                    upper = limitData[p].UpperData.Select(v => (double)v).ToArray();
                    lower = limitData[p].LowerData.Select(v => (double)v).ToArray();
                    for (int i = 0; i < 2; i++)
                    {
                        MainGraph mainGraph = (i == 0) ? g0 : g1;
                        // Capacity equal to the sample count keeps every point. For 1000 upper
                        // samples the plot holds exactly 1000.
                        mainGraph.waveScreen.LimitPlot[0][ch].HistoryCapacity = upper.Length;
                        mainGraph.waveScreen.LimitPlot[1][ch].HistoryCapacity = lower.Length;
                        mainGraph.waveScreen.MainWaveformGraph.Plots.Add(mainGraph.waveScreen.LimitPlot[0][ch]);
                        mainGraph.waveScreen.MainWaveformGraph.Plots.Add(mainGraph.waveScreen.LimitPlot[1][ch]);
                        // The x increment is the interval in seconds: a 5 ms interval appends
                        // points 0.005 s apart, matching the seconds axis of the measured waves.
                        mainGraph.waveScreen.LimitPlot[0][ch].PlotYAppend(upper, limitData[p].interval * 0.001);
                        mainGraph.waveScreen.LimitPlot[1][ch].PlotYAppend(lower, limitData[p].interval * 0.001);
                    }
                    interval = limitData[p].interval;
                    g0.MonitorLimitWaveDisplayChk.IsChecked = true;
                    g1.MonitorLimitWaveDisplayChk.IsChecked = true;
                    p++;
                }
                settingsWindow.LimitDataSet(ch, upper, lower, interval);
            }
        }

        /// <summary>
        /// Sends each channel's limit waveform to its module. It builds a binary block: 4-byte
        /// count, 2-byte interval, 2-byte channel, 4-byte start and 4-byte end (16 bytes), then
        /// count pairs of 4-byte floats (upper, lower), then a 4-byte uint.MaxValue terminator. For
        /// 1000 points that is 16 + 8000 + 4 = 8020 bytes. The block is staged in module RAM, then
        /// F3 is given the channel and length. BitConverter uses the machine's byte order, and
        /// MonitorWaveReadFunction decodes the header little-endian.
        /// </summary>
        void MonitorWaveRegistFunction(List<LimitFileData> limitData)
        {
            int p = 0;
            for (int ch = 0; ch < 32; ch++)
            {
                // Module index from the channel: channel 13 (CH14) is in module 1. Channels of
                // absent modules are skipped entirely, their entry in the file too.
                byte module = (byte)(ch / 8);
                if (!mps08_data.module[module].exist) { if (p < limitData.Count && ch == limitData[p].ch_number) p++; continue; }

                bool registered = false;
                if (p < limitData.Count && ch == limitData[p].ch_number)
                {
                    registered = true;
                    // ms.ToArray below runs after the BinaryWriter has closed the stream, which
                    // MemoryStream allows.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (BinaryWriter bw = new BinaryWriter(ms))
                        {
                            bw.Write(BitConverter.GetBytes(limitData[p].UpperData.Count));
                            bw.Write(BitConverter.GetBytes(limitData[p].interval));
                            bw.Write(BitConverter.GetBytes(limitData[p].ch_number));
                            bw.Write(BitConverter.GetBytes(limitData[p].StartTime));
                            bw.Write(BitConverter.GetBytes(limitData[p].EndTime));
                            // Indexed by UpperData's count, so LowerData must hold at least as
                            // many items.
                            for (int i = 0; i < limitData[p].UpperData.Count; i++)
                            {
                                bw.Write(BitConverter.GetBytes(limitData[p].UpperData[i]));
                                bw.Write(BitConverter.GetBytes(limitData[p].LowerData[i]));
                            }
                            bw.Write(BitConverter.GetBytes(uint.MaxValue));
                        }
                        byte[] data = ms.ToArray();
                        // The data must be in module RAM at the fixed staging address before F3 is
                        // sent with its length. QSPIFlashDataRegist uses the same address.
                        cmdClass.DataRamSend(module, data, 0xC0400000);
                        cmdClass.cmd_F3_LimitWave_write(module, ch, (uint)data.Length);
                    }
                    p++;
                }
                if (!registered)
                {
                    // A channel in an existing module with no entry in the file gets a one-byte
                    // 0xFF block in place of a waveform.
                    byte[] data = new byte[] { 0xFF };
                    cmdClass.DataRamSend(module, data, 0xC0400000);
                    cmdClass.cmd_F3_LimitWave_write(module, ch, (uint)data.Length);
                }
            }
        }

        /// <summary>
        /// Reads the registered limit waveforms back from every existing module and saves them as
        /// CSV in the format MonitorWaveFileRead parses. A 16-byte header per channel is read from
        /// 0x90780000 + (channel within module) × 0xEC000. For channel 10 (module 1, position 2)
        /// that is 0x90958000. The samples follow right after the header. Modules with data must
        /// agree on sample count and interval before the user is asked for a file name.
        /// </summary>
        void MonitorWaveReadFunction()
        {
            WaveReadClass[] waves = new WaveReadClass[32];
            // Per module, the largest positive data_count among its channels and that channel's
            // interval. -1 means the module has no channel with data.
            int[] moduleCount = new int[] { -1, -1, -1, -1 };
            int[] moduleInterval = new int[] { -1, -1, -1, -1 };

            for (byte ch = 0; ch < 32; ch++)
            {
                waves[ch] = new WaveReadClass();
                byte module = (byte)(ch / 8);
                if (mps08_data.module[module].exist)
                {
                    uint module_ch = (byte)(ch % 8);
                    uint address = 0x90780000 + module_ch * 0xEC000;
                    int n = 0;
                    List<byte> header = cmdClass.DataRead(module, address, 16, ref n);
                    // An unanswered read ends the job, as a failed firmware send does.
                    if (header == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Error");
                        return;
                    }
                    // Little-endian fields at the offsets MonitorWaveRegistFunction writes them.
                    // Bytes E8 03 00 00 give a count of 1000.
                    waves[ch].data_count = header[3] << 24 | header[2] << 16 | header[1] << 8 | header[0];
                    waves[ch].interval = (short)(header[5] << 8 | header[4]);
                    waves[ch].ch_number = (short)(header[7] << 8 | header[6]);
                    waves[ch].StartTime = header[11] << 24 | header[10] << 16 | header[9] << 8 | header[8];
                    waves[ch].EndTime = header[15] << 24 | header[14] << 16 | header[13] << 8 | header[12];
                    if (waves[ch].data_count > 0 && waves[ch].data_count > moduleCount[module])
                    {
                        moduleCount[module] = waves[ch].data_count;
                        moduleInterval[module] = waves[ch].interval;
                    }
                    Console.WriteLine(string.Format("CH : {0},  data_count : {1},  interval : {2},   ch_num : {3},   StartTime : {4},   EndTime : {5}",
                        ch, waves[ch].data_count, waves[ch].interval, waves[ch].ch_number, waves[ch].StartTime, waves[ch].EndTime));
                }
            }

            int dataCount = -1;
            int interval = -1;
            bool dataExist = false;
            // The first module with data sets dataCount and interval. Every module with data is
            // then compared with it, and any mismatch stops before anything is written.
            for (int m = 0; m < 4; m++)
            {
                if (moduleCount[m] > 0)
                {
                    if (dataCount == -1)
                    {
                        dataCount = moduleCount[m];
                        interval = moduleInterval[m];
                        dataExist = true;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        if (moduleCount[k] > 0 && (dataCount != moduleCount[k] || interval != moduleInterval[m]))
                        {
                            System.Windows.Forms.MessageBox.Show("The slave settings are different.\r\nPlease remove all slaves and try again.");
                            return;
                        }
                    }
                }
            }
            // No module reported a positive count, so there is nothing to export.
            if (!dataExist)
            {
                System.Windows.Forms.MessageBox.Show("Monitor Waves are not registted on all channels.");
                return;
            }

            using (System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = (string)FindResource("CS_CSV_Fileter")
            })
            {
                if (saveDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                // Samples are read for every existing channel, with the shared dataCount. Channels
                // whose own count is not positive are read too but left out of the file.
                for (byte ch = 0; ch < 32; ch++)
                {
                    byte module = (byte)(ch / 8);
                    if (mps08_data.module[module].exist)
                    {
                        uint module_ch = (byte)(ch % 8);
                        // The 16 skips the header, and dataCount × 8 bytes cover the float pairs:
                        // 1000 samples read 8000 bytes.
                        uint address = 0x90780000 + module_ch * 0xEC000 + 16;
                        int n = 0;
                        byte[] raw = cmdClass.DataRead(module, address, (uint)(dataCount * 8), ref n)?.ToArray();
                        if (raw == null)
                        {
                            System.Windows.Forms.MessageBox.Show("Error");
                            return;
                        }
                        waves[ch].UpperData = new float[dataCount];
                        waves[ch].LowerData = new float[dataCount];
                        int pos = 0;
                        // Each 8-byte step holds the upper value at pos and the lower value at pos
                        // + 4, the order MonitorWaveRegistFunction sends them.
                        for (int i = 0; i < dataCount; i++)
                        {
                            waves[ch].UpperData[i] = BitConverter.ToSingle(raw, pos);
                            waves[ch].LowerData[i] = BitConverter.ToSingle(raw, pos + 4);
                            pos += 8;
                        }
                    }
                }

                using (StreamWriter sw = new StreamWriter(saveDialog.FileName, false))
                {
                    string timeHeader = "CH_Time,";
                    string timeValues = "se_Time,";
                    string nameHeader = "CH,";
                    for (byte ch = 0; ch < 32; ch++)
                    {
                        // Channels are visited in ascending order, so the reader's single pass
                        // over limitData will match them.
                        if (waves[ch].data_count > 0)
                        {
                            timeHeader += "CH" + (ch + 1).ToString("00") + "_StartTime,EndTime,";
                            // Milliseconds become seconds with three decimals: 1250 becomes
                            // "1.250", which the reader multiplies back by 1000.
                            timeValues += ((decimal)waves[ch].StartTime * 0.001m).ToString("0.000") + ",";
                            timeValues += ((decimal)waves[ch].EndTime * 0.001m).ToString("0.000") + ",";
                            nameHeader += "CH" + (ch + 1).ToString("00") + "_Upper,Lower,";
                        }
                    }
                    // Row order is title, CH_Time, se_Time, column names, then samples. The reader
                    // ignores the title, needs CH_Time before se_Time, and skips the name row
                    // because its first column is not 0.
                    sw.WriteLine("LimitWaveData");
                    sw.WriteLine(timeHeader);
                    sw.WriteLine(timeValues);
                    sw.WriteLine(nameHeader);

                    // Time runs in milliseconds from 0, so the first row is the time-0 row the
                    // reader waits for. With a 5 ms interval the rows start 0.000, 0.005, 0.010.
                    decimal time = 0;
                    for (int i = 0; i < dataCount; i++)
                    {
                        string line = (time * 0.001m).ToString() + ",";
                        time += interval;
                        for (byte ch = 0; ch < 32; ch++)
                        {
                            if (waves[ch].data_count > 0)
                                line += waves[ch].UpperData[i].ToString("f2") + "," + waves[ch].LowerData[i].ToString("f2") + ",";
                        }
                        sw.WriteLine(line);
                    }
                }
                System.Windows.Forms.MessageBox.Show("Loading of monitor waveform is completed.");
            }
        }
        #endregion

        /// <summary>
        /// SensorUseFlag comes from the 0A frame's sensor bits and decides which channels collect
        /// samples. MonitorViewFlag says whether a channel's monitor shapes may be shown.
        /// SetMonitorPlots and Cmd0A_Function_LineWriteStart set it.
        /// </summary>
        bool[] SensorUseFlag = new bool[32];
        bool[] MonitorViewFlag = new bool[32];

        public MPSDataClass mps08_data { get; } = new MPSDataClass();

        LineColorClass lineColor = new LineColorClass();

        /// <summary>
        /// Replaced by DisplaySettings and by InitFileOpen. Code that keeps a reference keeps the
        /// old object.
        /// </summary>
        public DisplaySettingValue displaySettingValue { get; set; } = new DisplaySettingValue();
        public TCPCommunicationClass tcpCom { get; } = new TCPCommunicationClass();

        /// <summary>
        /// Created and started in Window_Loaded with a 10 ms interval. All periodic work hangs off
        /// its Tick.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Set from the 0A frame's mode field and cleared at the end of every non-backup 0C or 0D
        /// frame. While set, data files, counters and alarms from the shot end are skipped.
        /// </summary>
        private bool maintenance_mode;
        /// <summary>
        /// Percent of the measuring time covered by the latest sample, set by 0B and 0C frames.
        /// WaveViewTimerSet copies it to GraphProgress every other tick.
        /// </summary>
        private int ProgressValue;
        private bool ProgressComplete;
        /// <summary>
        /// Milliseconds left before the unit is treated as idle. A non-maintenance 0A sets it to
        /// 1500, each 0B refreshes it, each tick subtracts 10, and 0C zeroes it. 1500 is 150 ticks
        /// without data. While it is non-zero, settings and maintenance-mode buttons are ignored.
        /// </summary>
        private int MeasureMode_MeasuringCounter = 0;
        bool FileOpenErrorFlag = false;

        /// <summary>
        /// Ticks left before a screenshot. Cmd0C_Function sets 10, so the capture happens about 100
        /// ms after the shot ends, after the graph updates of the ticks in between. It is skipped
        /// if disk space is short at that moment.
        /// </summary>
        private int ScreenShotFlag = 0;

        #region MesuringWarningMessage
        MessageWindow fileOpenErrorMessageWindow;
        public bool fileOpenErrorDisplay;
        #endregion

        private int nop_counter = 0;
        /// <summary>
        /// True from a valid 0A frame until the batch containing a 0D frame has been handled. 0B
        /// and 0C frames are ignored while it is false.
        /// </summary>
        private bool data_rec_check = false;
        /// <summary>
        /// Taken from the 0A option flags and passed to file_save_end when the shot ends.
        /// </summary>
        bool NoAlarmCheckFlag = false;
        #region CmdAnalysis
        MessageWindow WaveMemoryErrorMessageWindow;
        public bool WaveMemoryErrorDisplay;
        #endregion

        /// <summary>
        /// Saved to and restored from init.xml here.
        /// </summary>
        public bool Force1msSamplingCheckView;

        SettingsWindow settingsWindow;
        ItemDiagnosis itemDiagnosisView;

        /// <summary>
        /// The language first follows the UI culture, and InitFileOpen may switch it later.
        /// Per-monitor DPI awareness is requested here. Window_Loaded also calls
        /// SetProcessDPIAware.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //lang 設定
            string selectCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            LanguageChange(selectCulture);
            //Grid表示状態設定
            viewDivideSetting = new ViewDivideSetting(GraphGird0, GraphGird1, wave_div_image);

            SetProcessDpiAwareness(ProcessDPIAwareness.ProcessPerMonitorDPIAware);
        }

        /// <summary>
        /// Starts at 100, so the first tick's increment reaches the limit and flushes and checks
        /// disk space straight away.
        /// </summary>
        int file_update_time = 100;

        /// <summary>
        /// Each entry is created in Window_Loaded and reset by Cmd0A_Function_LineWriteStart at
        /// every shot start.
        /// </summary>
        LineData[] lineDatas = new LineData[32];
        List<Rectangle> ErrorChannelDisplay = new List<Rectangle>();

        #region 


        /// <summary>
        /// The 0C frame whose header.cmd is 3099, kept until the next 0C or 0D frame. Its ch_status
        /// entries fill the first channels of the combined list in Cmd0C_Function.
        /// </summary>
        CMD_0C_END Cmd_0c_Backup;
        #endregion


        /// <summary>
        /// Counts ticks so WaveViewTimerSet does its work on every second tick, about every 20 ms.
        /// </summary>
        private int text_update_time = 0;
        /// <summary>
        /// Updates the progress bar, the value list and the visibility of every plot from the check
        /// boxes. For each channel on each graph, limit, base and monitor shapes show only when
        /// both the graph's option box and that channel's box are ticked.
        /// </summary>
        void WaveViewTimerSet()
        {
            text_update_time++;
            if (text_update_time >= 2)
            {
                text_update_time = 0;
            
                GraphProgress.Value = ProgressValue;
                GraphProgress.Foreground = (ProgressComplete) ? Brushes.DeepPink : Brushes.HotPink;

                for (int i = 0; i < 32; i++)
                {
                    MainValueList.valueGridData[i].ValueSet(lineDatas[i]);

                    for (int wvscr = 0; wvscr < 2; wvscr++)
                    {
                        MainGraph mainGraph = (wvscr == 0) ? g0 : g1;
                        bool chk_state = mainGraph.waveScreen.ch_chk[i].IsChecked ?? false;
                        mainGraph.waveScreen.LimitPlot[0][i].Visible = ((wvscr == 0) ? g0.MonitorLimitWaveDisplayChk : g1.MonitorLimitWaveDisplayChk).IsChecked ?? false ? chk_state : false ;
                        mainGraph.waveScreen.LimitPlot[1][i].Visible = ((wvscr == 0) ? g0.MonitorLimitWaveDisplayChk : g1.MonitorLimitWaveDisplayChk).IsChecked ?? false ? chk_state : false;
                        mainGraph.waveScreen.BasePlot[i].Visible = ((wvscr == 0) ? g0.BaseWaveDisplayChk : g1.BaseWaveDisplayChk).IsChecked ?? false ? chk_state : false;

                        bool stack = ((wvscr == 0) ? g0.StackDrawChk : g1.StackDrawChk).IsChecked ?? false;
                        // pplot holds 100 layers per channel. Stacked drawing shows all layers of
                        // a ticked channel. Otherwise only layer now_line_counter is shown, and
                        // while it is -1 no layer is visible.
                        for (int p = 0; p < 100; p++)
                        {
                            if (stack)
                                mainGraph.waveScreen.pplot[p][i].Visible = chk_state;
                            else
                                mainGraph.waveScreen.pplot[p][i].Visible = (p == now_line_counter) ? chk_state : false;
                        }
                        bool monitorViewFlag = MonitorViewFlag[i] & chk_state;
                        mainGraph.waveScreen.monitorPlots[i].PlotVisible(((wvscr == 0) ? g0.WindowDisplayChk : g1.WindowDisplayChk).IsChecked ?? false ? monitorViewFlag : false);
                    }
                }
            }
        }
        /// <summary>
        /// About once a second (every 100 ticks) it flushes the data file and refreshes the
        /// free-space display.
        /// </summary>
        void FileUpdateCheck()
        {
            if (++file_update_time >= 100)
            {
                file_update_time = 0;
                dataFileSaveStreamClass.file_manual_flush();
                #region driveInfo

                DriveInfoTake();

                #endregion
            }
        }

        private bool DiskWriteSpeceExistFlag { get; set; }
        /// <summary>
        /// Shows free space on the data directory's drive and sets DiskWriteSpeceExistFlag. Only a
        /// percentage strictly above admin.SpaceValue counts as enough. A missing directory or a
        /// drive that is not ready leaves the flag false, which stops new data files and
        /// screenshots.
        /// </summary>
        private void DriveInfoTake()
        {
            bool exist_check = false;
            if (!Directory.Exists(admin.DataDirectory))
            {
                DiskSpaceTxt.Text = "";
                DiskSpaceBar.Visibility = Visibility.Hidden;
                DiskSpaceMessageRec.Fill = Brushes.Red;
                DiskSpaceMessageTxt.Text = (string)FindResource("CS_NoExsit");
            }
            else
            {
                string driveRoot = Path.GetPathRoot(Path.GetFullPath(admin.DataDirectory));
                DriveInfo drive = new DriveInfo(driveRoot);
                if (drive.IsReady)
                {
                    DiskSpaceBar.Visibility = Visibility.Visible;
                    // Integer percentage, truncated: 50 GB free of 200 GB gives 25. With
                    // SpaceValue 10 that is OK, and with SpaceValue 25 it is not.
                    long p = drive.TotalFreeSpace * 100 / drive.TotalSize;
                    DiskSpaceTxt.Text = p.ToString() + "%  :  (" + driveRoot + ")";
                    DiskSpaceBar.Value = p;
                    if (p > admin.SpaceValue)
                    {
                        DiskSpaceBar.ClearValue(ProgressBar.BackgroundProperty);
                        DiskSpaceMessageRec.Fill = Brushes.SkyBlue;
                        DiskSpaceMessageTxt.Text = (string)FindResource("OK");
                        exist_check = true;
                    }
                    else
                    {
                        DiskSpaceBar.Background = Brushes.Red;
                        DiskSpaceMessageRec.Fill = Brushes.Red;
                        DiskSpaceMessageTxt.Text = (string)FindResource("CS_NoSave");
                    }
                }
                else
                {
                    DiskSpaceTxt.Text = (string)FindResource("Unknown");
                    DiskSpaceBar.Visibility = Visibility.Hidden;
                    DiskSpaceMessageRec.Fill = Brushes.Gray;
                    DiskSpaceMessageTxt.Text = (string)FindResource("CS_NoSave");
                }
            }

            DiskWriteSpeceExistFlag = exist_check;
        }
        /// <summary>
        /// While alarms are enabled, a zero alarm_OnCounter shows lime and clears the channel
        /// marks. A non-zero count shows red and leaves the marks Cmd0C_Function set. With alarms
        /// disabled everything is grey.
        /// </summary>
        void AlarmDisplayTimer()
        {
            if (mps08_data.alarm_enable)
            {
                AlarmColor.Fill = (mps08_data.alarm_OnCounter == 0) ? Brushes.Lime : Brushes.Red;
                if (mps08_data.alarm_OnCounter == 0)
                    for (int i = 0; i < 32; i++) ErrorChannelDisplay[i].Fill = Brushes.Transparent;
            }
            else
            {
                AlarmColor.Fill = Brushes.Gray;
                for (int i = 0; i < 32; i++) ErrorChannelDisplay[i].Fill = Brushes.Transparent;
            }
        }
        #region dispachar process

        /// <summary>
        /// Each tick runs a pending screenshot, parses received frames, refreshes the display,
        /// flushes files, checks alarms, polls the connection, runs the no-trigger command and
        /// refreshes the status line, in that order.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            #region ScreenShotTask
            if (ScreenShotFlag > 0)
            {
                ScreenShotFlag--;
                if (ScreenShotFlag == 0 && DiskWriteSpeceExistFlag)
                {
                    ImageCopyAction();
                }
            }
            #endregion

            //受取データ解析
            CmdAnalysis();
            //波形-表示
            WaveViewTimerSet();
            //自動 ファイル Update
            FileUpdateCheck();
            //アラーム表示
            AlarmDisplayTimer();
            //接続チェック
            ConnectionCheck();

            // Also counts MeasureMode_MeasuringCounter down by the tick length.
            TriggerDisableTask();

            FileErrorMessageTask();
            string mt_Text = "" ;
            if (mtMethodSettingWindow != null && mtMethodSettingWindow.baseData.DataEnable)
            {
                mt_Text = "MT_Enable";
            }

            // Time in seconds with up to two decimals: 4000 ms shows as "4s" and 1500 ms as
            // "1.5s". The base wave name appears only after a successful BaseWaveWrite.
            InfoTxt.Text = (string)FindResource("MW_MeasureTime") + " : " + (((decimal)mps08_data.measuringTime / 1000)).ToString("#,0.##") + "s" +
                       "    " + (string)FindResource("MW_SamplingTime") + " : " + mps08_data.samplingTime.ToString("#,0") + "ms" +
                       "    " + (string)FindResource("MW_BaseWave") + " : " + (BaseLineFileNameCheck ? Path.GetFileName(BaseLineFileName) : (string)FindResource("MW_NA")) + 
                       "    " + (string)FindResource("MW_SettingFile") + " : " + mps08_data.FileName + "    " + mt_Text;
            g0.waveScreen.pixel_ratio = pixel_ratio;
            g1.waveScreen.pixel_ratio = pixel_ratio;

        }
        /// <summary>
        /// Shows the file-open error once per raised flag. An open window is focused, not
        /// duplicated, and a closed one is replaced.
        /// </summary>
        private void FileErrorMessageTask()
        {
            #region MessageWindow
            if (FileOpenErrorFlag)
            {
                FileOpenErrorFlag = false;
                if (fileOpenErrorMessageWindow != null)
                {
                    if (fileOpenErrorMessageWindow.IsClosed)
                    {
                        fileOpenErrorMessageWindow = new MessageWindow(this, (string)FindResource("MW_FileErrorMessage"));
                        fileOpenErrorMessageWindow.Show();
                    }
                    else
                        fileOpenErrorMessageWindow.Focus();
                }
                else
                {
                    fileOpenErrorMessageWindow = new MessageWindow(this, (string)FindResource("MW_FileErrorMessage"));
                    fileOpenErrorMessageWindow.Show();
                }
            }
            #endregion
        }
        #endregion

        ViewDivideSetting viewDivideSetting;
        #region CmdAnalysis_Function
        /// <summary>
        /// Index of the pplot layer receiving the current shot. It is -1 until the first 0A frame,
        /// then runs from 0 to OverWriteTimes and wraps. GraphLineClear sets it to 0.
        /// </summary>
        int now_line_counter = -1;
        /// <summary>
        /// Takes every complete frame off tcpCom.r_d under its lock. A frame starts with byte 27,
        /// has its command at byte 1 and its total length little-endian at bytes 2 and 3. An
        /// incomplete frame stays for the next tick. A byte that cannot start a valid frame is
        /// dropped alone, so parsing picks up again at the next 27. Samples go into ni_data and CSV
        /// text into sb, and both are written once the lock is released.
        /// </summary>
        private void CmdAnalysis()
        {
            if (++nop_counter < 1) return;
            nop_counter = 0;

            // One list per channel for this call only. Frames from several shots in one call share
            // them, which Cmd0A_Function handles.
            List<double>[] ni_data = new List<double>[32].Select(x => new List<double>()).ToArray();
            bool ni_data_have = false;
            bool end_flag = false;
            StringBuilder sb = new StringBuilder();
            lock (tcpCom.r_d)
            {
                while (tcpCom.r_d.ToArray().Count() > 0)
                {
                    // Incoming data holds off ConnectionCheck's polling, which waits for the
                    // counter to pass 100.
                    connection_check_counter = 0;
                    if (tcpCom.r_d[0] == 27)
                    {
                        // Needs the whole header before its command and length can be read.
                        if (tcpCom.r_d.ToArray().Count() < Marshal.SizeOf(typeof(CMD_HEADER))) break;

                        byte cmd_num = tcpCom.r_d[1];
                        // Bytes 0x10 0x02 at positions 2 and 3 give 0x0210 = 528 bytes for the
                        // whole frame.
                        ushort cmd_length = (ushort)((tcpCom.r_d[3] << 8) | tcpCom.r_d[2]);
                        bool data_check_flag = false;

                        switch (cmd_num)
                        {
                            // Commands 0A to 0D must match their structure sizes exactly, and 0D
                            // shares the 0C layout. Any other command is accepted with a length
                            // from 1 to 1559, then removed whole without being handled.
                            case 0x0A: if (cmd_length == Marshal.SizeOf(typeof(CMD_0A_START))) data_check_flag = true; break;
                            case 0x0B: if (cmd_length == Marshal.SizeOf(typeof(CMD_0B_DATA))) data_check_flag = true; break;
                            case 0x0C: if (cmd_length == Marshal.SizeOf(typeof(CMD_0C_END))) data_check_flag = true; break;
                            case 0x0D: if (cmd_length == Marshal.SizeOf(typeof(CMD_0C_END))) data_check_flag = true; break;
                            default: if (cmd_length < 1400 + 160 && cmd_length > 0) data_check_flag = true; break;
                        }

                        if (data_check_flag)
                        {
                            // The frame is still arriving, so the loop stops and the bytes wait
                            // for the next tick.
                            if (cmd_length > tcpCom.r_d.Count) break;
                            byte[] data_frame = new byte[cmd_length];
                            Buffer.BlockCopy(tcpCom.r_d.ToArray(), 0, data_frame, 0, cmd_length);
                            // Pinned so PtrToStructure can read the structure from the frame's
                            // address. It is freed after the switch.
                            GCHandle pinnedPacket = GCHandle.Alloc(data_frame, GCHandleType.Pinned);
                            switch (cmd_num)
                            {
                                case 0x0A:
                                    // A new shot drops any CSV text still pending in sb and clears
                                    // end_flag, so an earlier 0D in the same call no longer ends
                                    // recording.
                                    sb.Clear();
                                    end_flag = false;
                                    if (cmd_length == Marshal.SizeOf(typeof(CMD_0A_START)))
                                    {
                                        data_rec_check = true;
                                        CMD_0A_START cmd_str = (CMD_0A_START)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(CMD_0A_START));
                                        Cmd0A_Function(cmd_str, ni_data, ref ni_data_have);
                                    }
                                    break;
                                case 0x0B:
                                    if (data_rec_check && cmd_length == Marshal.SizeOf(typeof(CMD_0B_DATA)))
                                    {
                                        CMD_0B_DATA cmd_str = (CMD_0B_DATA)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(CMD_0B_DATA));
                                        Cmd0B_Function(cmd_str, ni_data, ref ni_data_have, sb);
                                    }
                                    break;
                                case 0x0D:
                                case 0x0C:
                                    // 0C and 0D are handled alike. Only 0D sets end_flag, which
                                    // makes LineData take the unit's final values and stops
                                    // recording after this batch.
                                    if (data_rec_check == true && cmd_length == Marshal.SizeOf(typeof(CMD_0C_END)))
                                    {
                                        CMD_0C_END cmd_str = (CMD_0C_END)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(CMD_0C_END));
                                        Cmd0C_Function(cmd_str, ni_data, ref ni_data_have, sb);
                                        if (cmd_num == 0x0D)
                                            end_flag = true;
                                    }
                                    break;
                            }
                            pinnedPacket.Free();
                            tcpCom.r_d.RemoveRange(0, cmd_length);
                        }
                        else
                        {
                            // A start byte with an unexpected length is discarded alone, so the
                            // scan moves to the next byte.
                            tcpCom.r_d.RemoveAt(0);
                        }
                    }
                    else
                    {
                        tcpCom.r_d.RemoveAt(0);
                    }
                }
            }
            // File text and plots are written once per call, after the lock is released. The data
            // is written before LineWriteTask, which receives end_flag.
            if (data_rec_check)
            {
                if (ni_data_have)
                {
                    dataFileSaveStreamClass.file_save_data(sb);
                    LineWriteTask(ni_data, end_flag);
                }
            }
            // Cleared only after the final batch is written, so 0B and 0C frames without a new 0A
            // are ignored afterwards.
            if (end_flag) data_rec_check = false;
            nop_counter = 0;
        }
        /// <summary>
        /// Appends this call's samples to the current layer on g0 and g1 and adds them to each
        /// channel's LineData.
        /// </summary>
        void LineWriteTask(List<double>[] ni_data, bool end_flag)
        {
            for (int ch = 0; ch < 32; ch++)
            {
                g0.waveScreen.pplot[now_line_counter][ch].PlotYAppend(ni_data[ch].ToArray());
                g1.waveScreen.pplot[now_line_counter][ch].PlotYAppend(ni_data[ch].ToArray());
                lineDatas[ch].DataSet(ni_data[ch], mps08_data.samplingTime, end_flag);
            }
        }
        /// <summary>
        /// Starts a shot. Settings come from the frame first. Samples already collected in this
        /// call belong to the previous shot, so they are drawn on the old layer and cleared before
        /// the layer is switched and reset.
        /// </summary>
        void Cmd0A_Function(CMD_0A_START cmd_str, List<double>[] ni_data, ref bool ni_data_have)
        {
            Cmd0A_Function_CmdCheck(cmd_str);
            if (ni_data_have)
            {
                ni_data_have = false;
                Parallel.For(0, 32, ch =>
                {
                    g0.waveScreen.pplot[now_line_counter][ch].PlotYAppend(ni_data[ch].ToArray());
                    g1.waveScreen.pplot[now_line_counter][ch].PlotYAppend(ni_data[ch].ToArray());
                    ni_data[ch].Clear();
                });
            }

            Cmd0A_Function_LineWriteStart();

            // 経過時間 プロクレスバー
            ProgressValue = 0;
            ProgressComplete = false;
        }

        /// <summary>
        /// Copies the shot's measuring and sampling times, trigger interval, sensor bits and mode
        /// from the 0A frame. A data file is opened only outside maintenance mode, when the
        /// shot-count option bit is clear and there is enough disk space.
        /// </summary>
        private void Cmd0A_Function_CmdCheck(CMD_0A_START cmd_str)
        {
            mps08_data.module[0].fileNumber = cmd_str.header.file;

            mps08_data.measuringTime = cmd_str.measuringTime;
            mps08_data.samplingTime = cmd_str.samplingTime;

            g0.waveScreen.samplingTime = cmd_str.samplingTime;
            g1.waveScreen.samplingTime = cmd_str.samplingTime;

            dataFileSaveStreamClass.triggerInterval = (float)cmd_str.triggerInterval / 1000;

            // Bit i of sensor_flag enables channel i: 0x0F enables channels 0 to 3.
            for (int i = 0; i < 32; i++) SensorUseFlag[i] = (cmd_str.sensor_flag & ((long)1 << i)) != 0;
            maintenance_mode = cmd_str.mode != 0;
            // Data is saved only when the ShotCountSetMask bit is clear.
            bool MonitorSave = (cmd_str.optionFlag & (uint)CMD_0A_START.SET_OPTION_FLAG.ShotCountSetMask) == 0;
            NoAlarmCheckFlag = (cmd_str.optionFlag & (uint)CMD_0A_START.SET_OPTION_FLAG.AlarmErrorCheckMask) != 0;
            if (maintenance_mode)
            {
                ModeMaintenace.Visibility = Visibility.Visible;
            }
            else
            {
                ModeMaintenace.Visibility = Visibility.Hidden;
                // Starts the 1.5 s busy window that blocks settings and maintenance buttons until
                // data stops or the shot ends.
                MeasureMode_MeasuringCounter = 1500;
            }

            if (!maintenance_mode && MonitorSave && DiskWriteSpeceExistFlag)
            {
                #region TimeDecode
                CMD_TIME_SETTING trg_date = cmd_str.triggerDate;
                // Each RTC field is converted by cmdClass.Rtc_format_reverse. The year is offset
                // by 2000 and only the low five bits of the month are used. An impossible date
                // makes the DateTime constructor throw.
                int trg_date_year = cmdClass.Rtc_format_reverse(trg_date.Year) + 2000;
                int trg_date_month = cmdClass.Rtc_format_reverse((byte)(trg_date.Month & 0x1F));
                int trg_date_date = cmdClass.Rtc_format_reverse(trg_date.Date);
                int trg_date_hour = cmdClass.Rtc_format_reverse(trg_date.Hour);
                int trg_date_min = cmdClass.Rtc_format_reverse(trg_date.Minute);
                int trg_date_second = cmdClass.Rtc_format_reverse(trg_date.Second);
                DateTime dt = new DateTime(trg_date_year, trg_date_month, trg_date_date, trg_date_hour, trg_date_min, trg_date_second);
                // The file date is moved back by the rotate time, so a trigger at 03:10 with a 6 h
                // 0 min rotate is filed under 21:10 of the previous day.
                DateTime data_dt = dt.AddHours(-admin.rotateHour).AddMinutes(-admin.RotateMinute);
                #endregion

                dataFileSaveStreamClass.SaveFlagSet(admin.SaveData_All, admin.SaveData_Alarm, admin.SaveData_Interval, admin.SaveData_IntervalTime, admin.SaveScreen_All, admin.SaveScreen_Alarm, admin.SaveScreen_Interval);
                // shot_number + 1 is passed as the shot number. A false result raises
                // FileOpenErrorFlag, which FileErrorMessageTask shows on the same tick.
                if (!dataFileSaveStreamClass.file_save_start(dt, mps08_data.FileName, cmd_str.shot_number + 1, data_dt, admin.DataDirectory, mps08_data.measuringTime, mps08_data.samplingTime, SensorUseFlag, unit_number))
                {
                    FileOpenErrorFlag = true;
                }
            }
        }

        /// <summary>
        /// Fades the finished layer, moves to the next one and resets its 32 plots per graph for
        /// the new shot. Transparency is OverWriteTransparent percent of 255: 40 gives 102.
        /// </summary>
        private void Cmd0A_Function_LineWriteStart()
        {
            MainValueList.MD_ValueTxt.Text = "-";
            if (itemDiagnosisView != null)
            {
                itemDiagnosisView.Close();
                itemDiagnosisView = null;
            }

            if (now_line_counter >= 0) Parallel.For(0, 32, ch =>
            {
                System.Drawing.Color dc = lineColor.getDrawColor(ch, (displaySettingValue.OverWriteTransparent * 255) / 100);
                g0.waveScreen.pplot[now_line_counter][ch].LineColor = dc;
                g1.waveScreen.pplot[now_line_counter][ch].LineColor = dc;
            });
            now_line_counter++;
            // With OverWriteTimes 3 the layers run 0, 1, 2, 3 and then 0 again. MaxTimesErase
            // clears all layers at the wrap.
            if (now_line_counter > displaySettingValue.OverWriteTimes)
            {
                now_line_counter = 0;
                if (displaySettingValue.MaxTimesErase)
                {
                    g0.waveScreen.all_line_clear();
                    g1.waveScreen.all_line_clear();
                }
            }

            // Becomes false after the first exception from setting the capacity. Enabled channels
            // after that keep capacity 1 and their old visibility, and the memory error window
            // opens once at the end.
            bool plot_props_check = true;

            for (int wvscr = 0; wvscr < 2; wvscr++)
            {
                MainGraph mainGraph = (wvscr == 0) ? g0 : g1;
                for (int i = 0; i < 32; i++)
                {
                    WaveformPlot p0 = mainGraph.waveScreen.pplot[now_line_counter][i];
                    mainGraph.waveScreen.MainWaveformGraph.Plots.Remove(p0);
                    p0.ClearData();
                    p0.HistoryCapacity = 1;
                    p0.LineColor = lineColor.getDrawColor(i);

                    if (SensorUseFlag[i])
                    {
                        if (plot_props_check)
                        {
                            try
                            {
                                // Capacity for the whole shot plus 10: 4000 ms at 1 ms sampling
                                // gives 4010 points.
                                p0.HistoryCapacity = (int)(mps08_data.measuringTime / mps08_data.samplingTime) + 10;
                            }
                            catch (Exception e)
                            {
                                plot_props_check = false;
                            }

                            MonitorViewFlag[i] = true;
                            p0.Visible = mainGraph.waveScreen.ch_chk[i].IsChecked ?? false;
                            mainGraph.waveScreen.ch_chk[i].Background = Brushes.Transparent;
                            MainValueList.valueGridData[i].MaskSet(Brushes.Transparent);
                        }
                    }
                    else
                    {
                        MonitorViewFlag[i] = false;
                        p0.Visible = false;
                        mainGraph.waveScreen.ch_chk[i].Background = Brushes.Gray;
                        MainValueList.valueGridData[i].MaskSet(Brushes.Gray);
                    }
                    // Sampling time in seconds as the x step: 1 ms gives 0.001.
                    p0.DefaultIncrement = mps08_data.samplingTime * 0.001;
                    mainGraph.waveScreen.MainWaveformGraph.Plots.Add(p0);

                    // Each LineData is reset with its channel's settings from the module's current
                    // file, using module 0's file number.
                    lineDatas[i].Clear(mps08_data.module[i / 8].file[mps08_data.module[0].fileNumber].channel_setting[i % 8]);
                }
            }
            if (!plot_props_check)
            {
                WaveMemoryErrorMessageTask();
            }
        }

        /// <summary>
        /// Same single-window pattern as FileErrorMessageTask, for the memory error.
        /// </summary>
        private void WaveMemoryErrorMessageTask()
        {
            if (WaveMemoryErrorMessageWindow != null)
            {
                if (WaveMemoryErrorMessageWindow.IsClosed)
                {
                    WaveMemoryErrorMessageWindow = new MessageWindow(this, (string)FindResource("MW_MemoryErrorMessage"));
                    WaveMemoryErrorMessageWindow.Show();
                }
                else
                {
                    WaveMemoryErrorMessageWindow.Focus();
                }
            }
            else
            {
                WaveMemoryErrorMessageWindow = new MessageWindow(this, (string)FindResource("MW_MemoryErrorMessage"));
                WaveMemoryErrorMessageWindow.Show();
            }
        }

        /// <summary>
        /// Each frame holds count rows of 32 values, channel-major within a row. wvc moves on for
        /// unused channels too, so value wv of row i is data[i × 32 + wv]. Row time is
        /// measuringPoint × samplingTime ms in seconds. Progress is measuringPoint × samplingTime ×
        /// 100 / measuringTime: point 2000 at 1 ms in 4000 ms gives 50.
        /// </summary>
        private void Cmd0B_Function(CMD_0B_DATA cmd_str, List<double>[] ni_data, ref bool ni_data_have, StringBuilder sb)
        {

            double lineTime = cmd_str.measuringPoint * mps08_data.samplingTime * 0.001;
            ProgressValue = (int)(cmd_str.measuringPoint * mps08_data.samplingTime * 100 / mps08_data.measuringTime);
            // Only a shot already marked as measuring gets its busy window refreshed. Maintenance
            // shots never start it.
            if (MeasureMode_MeasuringCounter > 0)
                MeasureMode_MeasuringCounter = 1500;
            int wvc = 0;
            for (int i = 0; i < cmd_str.count; i++)
            {
                sb.Append(lineTime.ToString("f3") + ",");
                for (int wv = 0; wv < 32; wv++)
                {
                    if (SensorUseFlag[wv])
                    {
                        float data = cmd_str.data[wvc];
                        ni_data[wv].Add(data);
                        sb.Append(dataFileSaveStreamClass.ftoa(data) + ",");
                        ni_data_have = true;
                    }
                    wvc++;
                }
                sb.AppendLine();
                lineTime += mps08_data.samplingTime * 0.001;
            }
        }
        /// <summary>
        /// Ends a shot. A frame with header.cmd 3099 carries the first channel statuses and is only
        /// stored. The next 0C or 0D adds its own statuses after them, giving one status per
        /// channel index 0 to 31, used for the final row, file end, alarms and the MD display.
        /// </summary>
        void Cmd0C_Function(CMD_0C_END cmd_str, List<double>[] ni_data, ref bool ni_data_have, StringBuilder sb)
        {
            if (cmd_str.header.cmd == 3099)
            {
                Cmd_0c_Backup = cmd_str;
                return;
            }

            List<CH_STATUS> ch_statusReceve = new List<CH_STATUS>(32);
            ch_statusReceve.AddRange(Cmd_0c_Backup.ch_status);
            ch_statusReceve.AddRange(cmd_str.ch_status);

            #region カウンタ用TextBox
            Count_Check.Text = cmd_str.shotCount.Counter.ToString();
            Count_OK.Text = cmd_str.shotCount.OK.ToString();
            Count_NG.Text = cmd_str.shotCount.NG.ToString();
            Count_ContinuousNG.Text = cmd_str.shotCount.ContinuousNG.ToString();

            #endregion

            // When count is positive the final sample of each used channel comes from last_data,
            // and its LineData receives the channel's status.
            if (cmd_str.count > 0)
            {
                double lineTime = cmd_str.measuringPoint * mps08_data.samplingTime * 0.001;
                ProgressValue = (int)(cmd_str.measuringPoint * mps08_data.samplingTime * 100 / mps08_data.measuringTime);
                ProgressComplete = true;
                sb.Append(lineTime.ToString("f3") + ",");
                for (int wv = 0; wv < 32; wv++)
                {
                    if (SensorUseFlag[wv])
                    {
                        float data = ch_statusReceve[wv].last_data;
                        ni_data[wv].Add(data);
                        sb.Append(dataFileSaveStreamClass.ftoa(data) + ",");
                        ni_data_have = true;
                        lineDatas[wv].FinalDataSet(ch_statusReceve[wv]);
                    }
                }
                sb.AppendLine();
            }
            // The CSV text is written here and again after the lock in CmdAnalysis. Clearing sb
            // keeps the second write from repeating it.
            dataFileSaveStreamClass.file_save_data(sb);
            sb.Clear();

            if (!maintenance_mode)
            {
                // 101 makes the next tick's ConnectionCheck pass its limit, so counters and module
                // state are refreshed right after the shot. ShotFinishFlag asks that pass to send
                // a time set.
                connection_check_counter = 101;
                ShotFinishFlag = true;
                // MD_Error 0 shows "-" and 1 shows "Setting Error". Any other value shows
                // MD_Value.
                switch (cmd_str.MD_Error)
                {
                    case 0: MainValueList.MD_ValueTxt.Text = "-"; break;
                    case 1: MainValueList.MD_ValueTxt.Text = "Setting Error"; break;
                    case 4:
                    default:
                        MainValueList.MD_ValueTxt.Text = dataFileSaveStreamClass.ftoa(cmd_str.MD_Value); break;
                }

                (bool AlarmCMD_Exec, bool ImageSave) =
                    dataFileSaveStreamClass.file_save_end(ch_statusReceve, SensorUseFlag, cmd_str.shotCount.Counter.ToString(),
                    cmd_str.MD_Error, cmd_str.MD_Value, NoAlarmCheckFlag);

                // ScreenShotFlag 10 makes the timer capture the window about ten ticks later.
                if (ImageSave)
                    ScreenShotFlag = 10;

                if (AlarmCMD_Exec)
                {
                    if (mps08_data.alarm_enable)
                    {
                        //アラーム表示セット
                        AlarmColor.Fill = Brushes.Red;
                        // A red mark for each channel whose error_status is non-zero.
                        // alarm_OnCounter 1 keeps AlarmDisplayTimer from clearing them until
                        // AlarmClearClick.
                        for (int i = 0; i < 32; i++)
                        {
                            if (ch_statusReceve[i].error_status != 0)
                                ErrorChannelDisplay[i].Fill = Brushes.Red;
                        }
                        mps08_data.alarm_OnCounter = 1;
                    }
                    // When MT results are enabled, the MD result for the shot's file is turned
                    // into rows: one row per non-null group, then one row per item with a channel
                    // and time label. The rows are shown in a new ItemDiagnosis window, which the
                    // next shot start closes.
                    if (dataFileSaveStreamClass.MD_DisplaySetFlag)
                    {
                        string fileName = dataFileSaveStreamClass.now_txt;
                        if (mtMethodSettingWindow != null && mtMethodSettingWindow.baseData.DataEnable)
                        {

                            MD_ResultData mD_ResultData = mtMethodSettingWindow.getMD_Result(fileName);
                            if (mD_ResultData != null)
                            {
                                ObservableCollection<Item> itemDiagnosis = new ObservableCollection<Item>();
                                if (mD_ResultData.TotalDiagnosis != null)
                                {
                                    // TotalDiagnosis is packed over non-null groups only. With
                                    // groups 0 and 2 present, "Group1" takes TotalDiagnosis[0] and
                                    // "Group3" takes TotalDiagnosis[1].
                                    int p = 0;
                                    for (int i = 0; i < mD_ResultData.ItemDiagnosis.Length; i++)
                                    {
                                        if (mD_ResultData.ItemDiagnosis[i] != null)
                                        {
                                            itemDiagnosis.Add(new Item { Label = "Group" + (i + 1).ToString(), TotalDiagnosis = mD_ResultData.TotalDiagnosis[p] });
                                            p++;
                                        }
                                    }
                                }
                                List<string> label = new List<string>();
                                for (int i = 0; i < mD_ResultData.getData.Length; i++)
                                {
                                    GroupItems groupItems = mD_ResultData.getData[i];
                                    if (groupItems != null)
                                    {
                                        for (int j = 0; j < groupItems.items.Count; j++)
                                        {
                                            GroupItems.Item item = groupItems.items[j];
                                            // Channel index 2 with time 1250 ms gives "CH03" and
                                            // "Time:1.25" on two lines.
                                            string item_label = "CH" + (item.Channel + 1).ToString("00");
                                            item_label += "\r\nTime:" + ((decimal)item.Time / 1000).ToString("0.00");
                                            label.Add(item_label);
                                        }
                                    }
                                }
                                int label_index = 0;
                                // Non-null groups alternate between the ItemDiagnosis_0 and
                                // ItemDiagnosis_1 columns. Labels are used in the same order they
                                // were built.
                                bool odd_group = false;
                                for (int i = 0; i < mD_ResultData.ItemDiagnosis.Length; i++)
                                {
                                    if (mD_ResultData.ItemDiagnosis[i] != null)
                                    {
                                        for (int j = 0; j < mD_ResultData.ItemDiagnosis[i].Length; j++)
                                        {
                                            if (!odd_group)
                                                itemDiagnosis.Add(new Item { Label = label[label_index++], ItemDiagnosis_0 = mD_ResultData.ItemDiagnosis[i][j] });
                                            else
                                                itemDiagnosis.Add(new Item { Label = label[label_index++], ItemDiagnosis_1 = mD_ResultData.ItemDiagnosis[i][j] });
                                        }
                                        odd_group = !odd_group;
                                    }
                                }
                                // A NaN total falls back to the first MD_Value that is not NaN.
                                double mdv = double.IsNaN(mD_ResultData.TotalMD_Value) ? mD_ResultData.MD_Value.First(v => !double.IsNaN(v)) : mD_ResultData.TotalMD_Value;
                                itemDiagnosisView = new ItemDiagnosis(itemDiagnosis, fileName, mdv);
                                itemDiagnosisView.Show();
                            }
                        }
                    }
                }
            }
            // Reached for every 0C and 0D except the stored 3099 frame, so the busy window and
            // maintenance state end with the shot.
            maintenance_mode = false;
            MeasureMode_MeasuringCounter = 0;
        }

        #endregion

        /// <summary>
        /// Ticks since the last received data or the last poll. Data resets it to 0, Cmd0C_Function
        /// sets 101 and AlarmCheckClick adds 90 to bring the poll forward.
        /// </summary>
        private int connection_check_counter = 0;

        /// <summary>
        /// Previous tick's AlarmEnableCheck state, used to spot it being newly ticked.
        /// </summary>
        bool AlarmEnableCheck_IsChecked_Back = false;

        /// <summary>
        /// Makes ConnectionCheck try to reopen the port even with auto connect off. It is cleared
        /// once the port is found open or opens.
        /// </summary>
        public bool firmware_update_after_port_check = false;

        /// <summary>
        /// Runs its body when the counter passes 100, about once a second without data. With the
        /// port open it rereads the master settings and, on success, refreshes everything in
        /// ConnectionCheckFunction, otherwise it closes. With the port closed it resets module
        /// state, then reopens when auto connect or the firmware flag asks.
        /// </summary>
        void ConnectionCheck()
        {
            if (connection_check_counter++ > 100)
            {
                connection_check_counter = 0;

                if (tcpCom.IsPortOpen())
                {
                    firmware_update_after_port_check = false;
                    if (MasterSettingGet())
                    {
                        ConnectionCheckFunction();

                        // Setting 100 makes the check run two ticks later: 100 > 100 fails and
                        // leaves 101, then 101 > 100 passes. The new alarm-enable state reaches
                        // the unit almost at once.
                        if ((bool)AlarmEnableCheck.IsChecked && !AlarmEnableCheck_IsChecked_Back)
                            connection_check_counter = 100;
                        AlarmEnableCheck_IsChecked_Back = (bool)AlarmEnableCheck.IsChecked;
                    }
                    else
                        PortClose();
                }
                else
                {
                    if (mps08_data.module[0].exist)
                        PortClose();
                    if ((AutoConnectChk.IsChecked ?? false) || firmware_update_after_port_check)
                        if (PortOpen(false))
                            firmware_update_after_port_check= false;
                }
            }
        }

        /// <summary>
        /// NoTriggerFlag is raised while the settings and IO test dialogs are open. Their
        /// ShowDialog loops still deliver timer ticks.
        /// </summary>
        int NoTriggerCounter = 0;
        bool NoTriggerFlagBefore = false;
        bool NoTriggerFlag = false;
        /// <summary>
        /// On the tick the flag rises, the counter is forced to 101, so E1 with 5000 goes out at
        /// once and is repeated about every 101 ticks. When the flag drops, E1 with 0 is sent once.
        /// Both need the port to be open.
        /// </summary>
        private void TriggerDisableTask()
        {
            if (NoTriggerFlag)
            {
                if (!NoTriggerFlagBefore)
                    NoTriggerCounter = 101;
                if (NoTriggerCounter++ > 100)
                {
                    NoTriggerCounter = 0;
                    if (tcpCom.IsPortOpen())
                        cmdClass.cmd_E1_no_trigger(5000);
                }
            }
            else
            {
                if (NoTriggerFlagBefore && tcpCom.IsPortOpen())
                    cmdClass.cmd_E1_no_trigger(0);
            }
            NoTriggerFlagBefore = NoTriggerFlag;

            // Counts the busy window down by the tick length (10 ms), and holds it at 0 once it
            // reaches zero or below.
            if (MeasureMode_MeasuringCounter > 0)
                MeasureMode_MeasuringCounter -= dispatcherTimer.Interval.Milliseconds;
            else
                MeasureMode_MeasuringCounter = 0;
        }

        public CommandClass cmdClass { get; set; }

        /// <summary>
        /// The low word of wParam on WM_DPICHANGED is the new horizontal DPI, so 144 gives
        /// pixel_ratio 1.5. handled stays false, so WPF still processes the message itself.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DPICHANGED)
            {
                double pix = (int)wParam & 0xFFFF;
                pixel_ratio = pix / 96;
                Console.WriteLine("DPI Changed : " + string.Format(" pix : {0} , pixel_ratio {1}", pix, pixel_ratio));
            }
            return IntPtr.Zero;
        }


        private const int WM_DPICHANGED = 0x02E0;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// Pressure unit code from the last MasterSettingReceive, passed to each new data file.
        /// </summary>
        int unit_number = 0;


        /// <summary>
        /// True while a version message box is open on a worker task, so polls do not stack further
        /// boxes.
        /// </summary>
        bool VersionCheckDialog = false;
        /// <summary>
        /// Each module's existence as of the last poll. A module seen as present while still false
        /// gets ModuleInformationRequest. cmd21_file_change_flag and PortClose reset all four.
        /// </summary>
        bool[] ExistCheck = new bool[4] { false, false, false, false };
        bool ShotFinishFlag = false;

        public string BaseLineFileName { get; set; } = "";
        bool BaseLineFileNameCheck = false;
        public bool debugModeFlag = false;
        bool ReadOnlyLock = false;
        private AdministrationSetting.Data admin = new AdministrationSetting.Data();

        /// <summary>
        /// Sets up the window. It reads the screen DPI and hooks WndProc, builds
        /// ErrorChannelDisplay and lineDatas, reads init.xml, wires graph callbacks, then starts
        /// the timer. Timer ticks run on this same thread, so none runs before this handler returns
        /// and cmdClass exists. settingsWindow is created after InitFileOpen, and the base wave is
        /// drawn last because BaseWaveWrite uses settingsWindow.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //dpi アプリ入力ミス対策
            SetProcessDPIAware();
            IntPtr hdc = GetWindowDC(IntPtr.Zero);
            // 96 dpi gives 1.0 and 120 dpi gives 1.25.
            pixel_ratio = GetDeviceCaps(hdc, LOGPIXELSX) / 96.0;
            ReleaseDC(IntPtr.Zero, hdc);

            var hwnd_source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            hwnd_source.AddHook(WndProc);

            #region ライン色関係
            // Each channel's value-list swatch gets its colour and LineColorChange as its click
            // handler.
            for (int i = 0; i < 32; i++)
            {
                MainValueList.valueGridData[i].ColorSet(lineColor.getBrush(i), LineColorChange);
                ErrorChannelDisplay.Add(ErrorCH01);
                ErrorChannelDisplay.Add(ErrorCH02);
                ErrorChannelDisplay.Add(ErrorCH03);
                ErrorChannelDisplay.Add(ErrorCH04);
                ErrorChannelDisplay.Add(ErrorCH05);
                ErrorChannelDisplay.Add(ErrorCH06);
                ErrorChannelDisplay.Add(ErrorCH07);
                ErrorChannelDisplay.Add(ErrorCH08);
                ErrorChannelDisplay.Add(ErrorCH09);
                ErrorChannelDisplay.Add(ErrorCH10);
                ErrorChannelDisplay.Add(ErrorCH11);
                ErrorChannelDisplay.Add(ErrorCH12);
                ErrorChannelDisplay.Add(ErrorCH13);
                ErrorChannelDisplay.Add(ErrorCH14);
                ErrorChannelDisplay.Add(ErrorCH15);
                ErrorChannelDisplay.Add(ErrorCH16);
                ErrorChannelDisplay.Add(ErrorCH17);
                ErrorChannelDisplay.Add(ErrorCH18);
                ErrorChannelDisplay.Add(ErrorCH19);
                ErrorChannelDisplay.Add(ErrorCH20);
                ErrorChannelDisplay.Add(ErrorCH21);
                ErrorChannelDisplay.Add(ErrorCH22);
                ErrorChannelDisplay.Add(ErrorCH23);
                ErrorChannelDisplay.Add(ErrorCH24);
                ErrorChannelDisplay.Add(ErrorCH25);
                ErrorChannelDisplay.Add(ErrorCH26);
                ErrorChannelDisplay.Add(ErrorCH27);
                ErrorChannelDisplay.Add(ErrorCH28);
                ErrorChannelDisplay.Add(ErrorCH29);
                ErrorChannelDisplay.Add(ErrorCH30);
                ErrorChannelDisplay.Add(ErrorCH31);
                ErrorChannelDisplay.Add(ErrorCH32);
                // ErrorChannelDisplay is only read at indexes 0 to 31, so those map to ErrorCH01
                // to ErrorCH32.
                lineDatas[i] = new LineData();
            }
            #endregion

            #region InitFile 読込
            InitFileOpen();
            // The stored colours, or lineColor's own when init.xml gave none, reach both graphs
            // and the value list.
            for (int i = 0; i < 32; i++) ColorRefresh(i);
            #endregion
            g0.viewFitHandlerGetValue = new MainGraph.ViewFitHandlerGetValue(ViewFitHandlerGetValue);
            g1.viewFitHandlerGetValue = new MainGraph.ViewFitHandlerGetValue(ViewFitHandlerGetValue);
            g0.ImageCopyAction = ImageCopyAction;
            g1.ImageCopyAction = ImageCopyAction;
            g0.waveScreen.GetCursorLineMpaStr = GetCursorLineMpaStr;
            g1.waveScreen.GetCursorLineMpaStr = GetCursorLineMpaStr;
            g0.waveScreen.VirtualButtonChk = VirtualButtonChk;
            g1.waveScreen.VirtualButtonChk = VirtualButtonChk;
            g0.waveScreen.GridTransparentSetting(displaySettingValue.Grid_x_Transparent, displaySettingValue.Grid_y_Transparent);
            g1.waveScreen.GridTransparentSetting(displaySettingValue.Grid_x_Transparent, displaySettingValue.Grid_y_Transparent);
            // Applies the view division restored into g_state by InitFileOpen.
            viewDivideSetting.wave_grid_change();

            IP_address_txt.Text = admin.IP_address;
            AlarmChannelGrid.Visibility = admin.AlarmChannelDisplay ? Visibility.Visible : Visibility.Collapsed;
            //timer スタート
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Start();

            valueGridChannelNameSet();

            // Must exist before BaseWaveWrite, MonitorWaveDisplay or LanguageChange try to reach
            // it.
            settingsWindow = new SettingsWindow(this);

            // Received bytes reach cmdClass through data_analysis, which also resets the polling
            // counter.
            tcpCom.data_analysis = data_analysis;
            // データ 保存
            // ディレクトリ名
            DataPathTxt.Text = Path.GetFileName(admin.DataDirectory);

            // 通信用 変数初期化
            Inst_01_Bar.Visibility = Visibility.Collapsed;
            Inst_01_Grid.Visibility = Visibility.Collapsed;
            Inst_02_Bar.Visibility = Visibility.Collapsed;
            Inst_02_Grid.Visibility = Visibility.Collapsed;
            Inst_03_Bar.Visibility = Visibility.Collapsed;
            Inst_03_Grid.Visibility = Visibility.Collapsed;

            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Title = "Mold Marshalling System MPS08B  Ver : " + ver.ToString();


            // Created after the timer has started. The first tick still comes later, after this
            // handler returns.
            cmdClass = new CommandClass(this);

            FindResource("Language");

            Point readOnlyBtn_p = ReadOnlyBtn.TranslatePoint(new Point(0.0, 0.0), this);
            ReadOnlyBtn_Position.Width = readOnlyBtn_p.X;
            ReadOnlyBtn_Position.Height = readOnlyBtn_p.Y;

            MainValueList.typicalDataItemSet(admin.TypicalValueSetting_0, admin.TypicalValueSetting_1);

            // A base wave named in init.xml is drawn only if the file is still there. The check
            // flag records whether any channel was plotted.
            if (File.Exists(BaseLineFileName))
                BaseLineFileNameCheck = BaseWaveWrite(BaseLineFileName);
        }

        /// <summary>
        /// Marks the child windows with TrueClose before closing them, ends the data file, closes
        /// TCP, writes init.xml and releases resources, in that order. InitFileSave runs after
        /// tcpCom is disposed and before Dispose.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs e)
        {
            settingsWindow.TrueClose = true;
            settingsWindow.Close();
            if (mtMethodSettingWindow != null)
            {
                mtMethodSettingWindow.TrueClose = true;
                mtMethodSettingWindow.Close();
            }
            dataFileSaveStreamClass.file_save_end();
            tcpCom.Dispose();
            InitFileSave();
            Dispose();
        }

        /// <summary>
        /// Channel i's name is taken from module i / 8, position i % 8, in that module's current
        /// file.
        /// </summary>
        void valueGridChannelNameSet()
        {
            for (int i = 0; i < 32; i++)
            {
                int module_num = i / 8;
                int ch_num = i % 8;

                MainValueList.valueGridData[i].ChannelNameSet(i, mps08_data.module[module_num].file[mps08_data.module[module_num].fileNumber].channel_name[ch_num]);
            }
        }

        /// <summary>
        /// Registered as tcpCom.data_analysis. Any received data postpones the next connection
        /// poll.
        /// </summary>
        void data_analysis(byte[] data)
        {
            connection_check_counter = 0;
            cmdClass.CommandReceiveAnalysis(data);
        }

        void VirtualButtonChk(bool b)
        {
            Cursor = (b) ? Cursors.Hand : Cursors.Arrow;
        }
        /// <summary>
        /// The swatch's Tag holds the channel index. The new colour reaches both graphs and the
        /// list at once.
        /// </summary>
        void LineColorChange(object sender, MouseButtonEventArgs e)
        {
            int ch = (int)((Rectangle)sender).Tag;
            lineColor.ColorDialogSet(ch);
            ColorRefresh(ch);
        }
        /// <summary>
        /// Both graphs get the current layer index, so the current layer and the faded older ones
        /// can be recoloured with the display settings.
        /// </summary>
        void ColorRefresh(int ch)
        {
            g0.waveScreen.ColorRefresh(ch, displaySettingValue, lineColor.getColor(ch), now_line_counter);
            g1.waveScreen.ColorRefresh(ch, displaySettingValue, lineColor.getColor(ch), now_line_counter);
            MainValueList.valueGridData[ch].ColorSet(lineColor.getBrush(ch));
        }

        /// <summary>
        /// Builds the cursor read-out. Time in seconds becomes a sample index: 1.234 s at 1 ms
        /// sampling is index 1234. Each used, ticked channel with that many samples adds its value
        /// and its running integral divided by 1000, in value-seconds since the integral adds value
        /// × milliseconds.
        /// </summary>
        StringBuilder GetCursorLineMpaStr(double Time, ushort tag)
        {
            StringBuilder ret = new StringBuilder();
            int now_line = (int)(Time / (0.001 * mps08_data.samplingTime));
            MainGraph mainGraph = (tag == 0) ? g0 : g1;
            for (int ch = 0; ch < 32; ch++)
            {
                if (lineDatas[ch].all_data.Count > now_line && now_line >= 0 && SensorUseFlag[ch])
                {
                    if (mainGraph.waveScreen.ch_chk[ch].IsChecked ?? false)
                    {
                        string laminated_str = (lineDatas[ch].LaminatedVal[now_line] / 1000).ToString("f2");
                        ret.Append("CH" + (ch + 1).ToString("00") + " : " + lineDatas[ch].all_data[now_line].ToString("f2") + "  :  " + laminated_str + "\n");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Two objects are equal when their XML serialisations match byte for byte.
        /// SettingDataChangeSet uses this so unchanged sections are not resent.
        /// </summary>
        private bool ClassCompare<T>(T a, T b)
        {
            using (MemoryStream ma = new MemoryStream(), mb = new MemoryStream())
            {
                var sera = new XmlSerializer(typeof(T));
                var serb = new XmlSerializer(typeof(T));
                sera.Serialize(ma, a);
                serb.Serialize(mb, b);
                if (ma.ToArray().SequenceEqual(mb.ToArray()))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Sends the edited settings for select_file to every existing module whose major version
        /// matches. File info, IO port and channel settings go only when they differ from the
        /// current mps08_data, and module info always. It returns true if any module got module
        /// info. Master settings are then reread and a new parameter file header is made. Channel
        /// names and monitor plots are refreshed whether or not the port is open.
        /// </summary>
        public bool SettingDataChangeSet(MPSDataClass mps_data, int select_file)
        {
            bool set_flag = false;
            if (mps_data == null) return false;
            if (tcpCom.IsPortOpen())
            {
                bool[] SensorUse = new bool[32];
                #region ファイル情報を一致
                // Bit module × 8 + channel marks an enabled sensor: module 1, channel 2 sets bit
                // 10. Absent modules add no bits.
                uint use_sensor = 0;
                for (byte m = 0; m < 4; m++)
                    if (mps_data.module[m].exist)
                        for (int c = 0; c < 8; c++)
                            if ((mps_data.module[m].file[select_file].channel_setting[c].SensorKind & CMD_CH_Setting.SET_SENSOR_KIND.SENSOR_SETTING_ENABLE) == CMD_CH_Setting.SET_SENSOR_KIND.SENSOR_SETTING_ENABLE)
                                use_sensor |= ((uint)1) << (m * 8 + c);

                // Every module's file info gets the same 32-bit mask, including absent ones.
                for (byte m = 0; m < 4; m++)
                    mps_data.module[m].file[select_file].file_info.use_sensor_info = use_sensor;
                #endregion

                #region ファイル以下の送信
                for (byte mn = 0; mn < 4; mn++)
                {
                    byte fn = (byte)select_file;
                    //送信前 設定情報-変更チェック
                    if (mps_data.module[mn].exist && mps_data.module[mn].MajorVersionCheck)
                    {
                        MPSDataClass.ModuleClass.FileData current_file_data = mps08_data.module[mn].file[fn];
                        MPSDataClass.ModuleClass.FileData new_file_data = mps_data.module[mn].file[fn];
                        // Names are cut to 31 Shift_JIS bytes before comparing, so an over-long
                        // name is sent and compared in its cut form.
                        new_file_data.file_info.setting_fileName = StringName2Byte(new_file_data.file_name);

                        #region file setting
                        //ファイル情報 送信
                        if (!ClassCompare(current_file_data.file_info, new_file_data.file_info))
                            cmdClass.cmd_23_fileSet(mn, fn, new_file_data.file_info);
                        #endregion

                        #region IOPort setting
                        //入出力設定 送信
                        if (!ClassCompare(current_file_data.ioportSetting, new_file_data.ioportSetting))
                            if (!current_file_data.ioportSetting.Equals(new_file_data.ioportSetting))
                                cmdClass.cmd_25_io_setting(mn, fn, new_file_data.ioportSetting);
                        #endregion

                        for (byte ch = 0; ch < 8; ch++)
                        {
                            #region ch setting
                            new_file_data.channel_setting[ch].name = StringName2Byte(new_file_data.channel_name[ch]);
                            if (!ClassCompare(current_file_data.channel_setting[ch], new_file_data.channel_setting[ch]))
                                cmdClass.cmd_24_ch_setting(mn, fn, ch, new_file_data.channel_setting[ch]);

                            if (select_file == fn)
                                SensorUse[mn * 8 + ch] = (new_file_data.channel_setting[ch].SensorKind & CMD_CH_Setting.SET_SENSOR_KIND.SENSOR_SETTING_ENABLE) == CMD_CH_Setting.SET_SENSOR_KIND.SENSOR_SETTING_ENABLE;
                            #endregion
                        }

                        mps_data.module[mn].moduleInfo.modueSetName = StringName2Byte(mps_data.module[mn].modueSetName_string);
                        // Every module is told module 0's file number, so all modules run the same
                        // file.
                        mps_data.module[mn].moduleInfo.FileNumber = mps_data.module[0].fileNumber;
                        cmdClass.cmd_22_module_infoSet(mn, mps_data.module[mn].moduleInfo);
                        set_flag = true;
                    }
                }
                #endregion
                MasterSettingGet();

                #region ディレクトリ作成
                #region TimeDecode
                // Directory time is now minus the rotate hours and minutes, the same shift
                // Cmd0A_Function_CmdCheck applies to shot files.
                DateTime dt;
                DateTime wd = DateTime.Now;
                wd = wd.AddHours(-admin.rotateHour);
                dt = wd.AddMinutes(-admin.RotateMinute);
                #endregion
                dataFileSaveStreamClass.ParameterFileHeaderMake(mps08_data.FileName, dt, admin.DataDirectory,SensorUse);
                #endregion
            }
            valueGridChannelNameSet();
            SetMonitorPlots();
            return set_flag;
        }
        #region Callback method

        /// <summary>
        /// Stages data in module 0's RAM at the same address used for limit waves, then has F6
        /// write it to the given flash address. True means only that the port was open when the
        /// commands were sent.
        /// </summary>
        public bool QSPIFlashDataRegist(uint address, byte[] data)
        {
            bool send_ok = false;
            if (tcpCom.IsPortOpen())
            {
                cmdClass.DataRamSend(0, data, 0xC0400000);
                cmdClass.cmd_F6_SpecialFlashWrite(0, address, (uint)data.Length);
                send_ok = true;
            }
            return send_ok;
        }

        /// <summary>
        /// Returns an empty list when the port is closed. Otherwise it returns what DataRead gives,
        /// and MonitorWaveReadFunction treats null from it as a failed read.
        /// </summary>
        public List<byte> SpecialDataRead(uint address, uint length)
        {
            List<byte> rdata = new List<byte>();
            if (tcpCom.IsPortOpen())
            {
                int n = 0;
                rdata = cmdClass.DataRead(0, address, length, ref n);
            }
            return rdata;
        }
        #endregion


        #region Send Data & Command

        bool MasterSettingGet()
        {
            return cmdClass.cmd_21_setting();
        }

        /// <summary>
        /// calc_change rescales the x axis of both graphs to 0 to measuringTime in seconds, for
        /// example 0 to 4 for 4000 ms. Module indicators follow existence and major version: a
        /// present module whose major version does not match turns light grey with its bar shown,
        /// and absent modules 1 to 3 are hidden.
        /// </summary>
        public void MasterSettingReceive(bool calc_change, byte Sensor_Unit)
        {
            #region 計測時間指定受取周り
            if (calc_change)
            {
                double dp = (double)(mps08_data.measuringTime / (decimal)1000);
                g0.waveScreen.AxisValueChange(0, dp);
                g1.waveScreen.AxisValueChange(0, dp);
                //受信した計測時間 でグラフ軸を更新
            }

            WaveUnitSet(Sensor_Unit);
            #endregion

            #region int Slave情報反映

            #region 基板-存在チェック
            for (int i = 0; i < 4; i++)
            {
                if (mps08_data.module[i].exist)
                {
                    if (!mps08_data.module[i].MajorVersionCheck)
                    {
                        switch (i)
                        {
                            // continue inside these switches moves on to the next module.
                            case 0: Inst_00_Rect.Fill = Brushes.LightGray; Inst_00_VerTxt.Text = ""; continue;
                            case 1: Inst_01_Rect.Fill = Brushes.LightGray; Inst_01_VerTxt.Text = ""; Inst_01_Bar.Visibility = Visibility.Visible; Inst_01_Grid.Visibility = Visibility.Visible; continue;
                            case 2: Inst_02_Rect.Fill = Brushes.LightGray; Inst_02_VerTxt.Text = ""; Inst_02_Bar.Visibility = Visibility.Visible; Inst_02_Grid.Visibility = Visibility.Visible; continue;
                            case 3: Inst_03_Rect.Fill = Brushes.LightGray; Inst_03_VerTxt.Text = ""; Inst_03_Bar.Visibility = Visibility.Visible; Inst_03_Grid.Visibility = Visibility.Visible; continue;
                        }
                    }
                }
                else
                {
                    switch (i)
                    {
                        case 0: Inst_00_Rect.Fill = Brushes.LightGray; Inst_00_VerTxt.Text = ""; continue;
                        case 1: Inst_01_Bar.Visibility = Visibility.Collapsed; Inst_01_Grid.Visibility = Visibility.Collapsed; continue;
                        case 2: Inst_02_Bar.Visibility = Visibility.Collapsed; Inst_02_Grid.Visibility = Visibility.Collapsed; continue;
                        case 3: Inst_03_Bar.Visibility = Visibility.Collapsed; Inst_03_Grid.Visibility = Visibility.Collapsed; continue;
                    }
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// Unit codes 0 to 3 select MPa, kgf/cm2, psi and bar. Any other code keeps the MPa
        /// caption.
        /// </summary>
        void WaveUnitSet(int unit)
        {
            unit_number = unit;
            string p = (string)FindResource("Pressure") + " [MPa]";
            switch (unit)
            {
                case 0: p = (string)FindResource("Pressure") + " [MPa]"; break;
                case 1: p = (string)FindResource("Pressure") + " [kgf/cm2]"; break;
                case 2: p = (string)FindResource("Pressure") + " [psi]"; break;
                case 3: p = (string)FindResource("Pressure") + " [bar]"; break;
            }
            string t = (string)FindResource("TimeUnit");
            g0.waveScreen.YCaptionSet(t, p);
            g1.waveScreen.YCaptionSet(t, p);
        }

        /// <summary>
        /// Encodes to Shift_JIS, keeps at most 31 bytes and decodes again. A 40-character ASCII
        /// name comes back as its first 31 characters. With two-byte characters the cut can fall
        /// inside one.
        /// </summary>
        string StringName2Byte(string str_name)
        {
            byte[] sname = Encoding.GetEncoding("Shift_JIS").GetBytes(str_name);

            int p = (sname.Length >= 31) ? 31 : sname.Length;
            byte[] name = new byte[p];
            Buffer.BlockCopy(sname, 0, name, 0, p);
            return Encoding.GetEncoding("Shift_JIS").GetString(name);
        }
        #endregion
        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            PortOpen(true);
            if (tcpCom.IsPortOpen())
            {
                ConnectionCheckFunction();
            }
        }

        /// <summary>
        /// Closes the port when it is already open, otherwise tries to open it at admin.IP_address.
        /// Error boxes appear only when message_display is true, so automatic reconnects stay
        /// silent. On success the settings and shot counters are read once, and SettingGetCheck is
        /// reset so the next settings click rereads all modules.
        /// </summary>
        bool PortOpen(bool message_display)
        {
            bool ret = false;
            //通信接続OK の場合は 動作変更・許可
            Inst_01_Bar.Visibility = Visibility.Collapsed; Inst_01_Grid.Visibility = Visibility.Collapsed;
            Inst_02_Bar.Visibility = Visibility.Collapsed; Inst_02_Grid.Visibility = Visibility.Collapsed;
            Inst_03_Bar.Visibility = Visibility.Collapsed; Inst_03_Grid.Visibility = Visibility.Collapsed;
            Inst_00_Rect.Fill = Brushes.DarkGray;
            Inst_01_Rect.Fill = Brushes.DarkGray;
            Inst_02_Rect.Fill = Brushes.DarkGray;
            Inst_03_Rect.Fill = Brushes.DarkGray;
            Inst_00_VerTxt.Text = "";

            ModeMonitor.Visibility = Visibility.Hidden;
            ModeMaintenace.Visibility = Visibility.Hidden;

            //port check
            if (!tcpCom.IsPortOpen())
            {
                TCPCommunicationClass.PORT_ERROR port_answer = tcpCom.PortOpen(admin.IP_address);
                // Resets the poll counter so the next automatic check waits about another second.
                this.connection_check_counter = 0;
                switch (port_answer)
                {
                    case TCPCommunicationClass.PORT_ERROR.PING_ERROR:
                        if (message_display)
                            MessageBox.Show((string)FindResource("MW_PortPingError"), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); break;
                    case TCPCommunicationClass.PORT_ERROR.HANDLE_ERROR:
                        if (message_display)
                            MessageBox.Show((string)FindResource("MW_PortHandleError"), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); break;
                    case TCPCommunicationClass.PORT_ERROR.STREAM_ERROR:
                        if (message_display)
                            MessageBox.Show((string)FindResource("MW_PortStreamError"), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); break;
                }
                if (port_answer == TCPCommunicationClass.PORT_ERROR.PORT_OPEN_OK)
                {
                    SettingGetCheck = false;
                    ModeMonitor.Visibility = Visibility.Visible;
                    ModeMaintenace.Visibility = Visibility.Hidden;
                    ret = true;
                }
                else PortClose();
            }
            else
            {
                PortClose();
            }

            if (ret)
            {
                this.dataFileSaveStreamClass.ReParameterHeaderFlag();
                #region 設定一度読込
               if (cmdClass.cmd_21_setting())
               {
                    uint shot_ok, shot_ng, shot_counter, shot_continuousNg;
                    cmdClass.cmd_32_shot_check(out shot_ok, out shot_ng, out shot_counter, out shot_continuousNg);
                    Count_Check.Text = shot_counter.ToString();
                    Count_OK.Text = shot_ok.ToString();
                    Count_NG.Text = shot_ng.ToString();
                    Count_ContinuousNG.Text = shot_continuousNg.ToString();
                }
                #endregion
            }
            return ret;
        }
        /// <summary>
        /// Marks all modules absent and alarms disabled, resets the indicators and closes the
        /// socket. ExistCheck is cleared so the next connection requests module information again.
        /// </summary>
        public void PortClose()
        {
            SettingGetCheck = false;
            Inst_01_Bar.Visibility = Visibility.Collapsed; Inst_01_Grid.Visibility = Visibility.Collapsed;
            Inst_02_Bar.Visibility = Visibility.Collapsed; Inst_02_Grid.Visibility = Visibility.Collapsed;
            Inst_03_Bar.Visibility = Visibility.Collapsed; Inst_03_Grid.Visibility = Visibility.Collapsed;
            Inst_00_Rect.Fill = Brushes.DarkGray;
            Inst_01_Rect.Fill = Brushes.DarkGray;
            Inst_02_Rect.Fill = Brushes.DarkGray;
            Inst_03_Rect.Fill = Brushes.DarkGray;
            for (int i = 0; i < 4; i++)
            {
                mps08_data.module[i].ExistSet(false);
                ExistCheck[i] = false;
            }
            mps08_data.alarm_enable = false;
            ModeMonitor.Visibility = Visibility.Hidden;
            ModeMaintenace.Visibility = Visibility.Hidden;

            tcpCom.PortClose();
        }

        /// <summary>
        /// Draws each channel's monitor limits on both graphs from module 0's current file number:
        /// rising, falling, point, peak, two zones and eject. The calls pass -1 in the positions
        /// not taken from the monitor settings. Channels in absent modules or without an enabled
        /// sensor are greyed and get MonitorViewFlag false.
        /// </summary>
        private void SetMonitorPlots()
        {
            byte fileNumber = mps08_data.module[0].fileNumber;

            mps08_data.FileName = mps08_data.module[0].file[fileNumber].file_name;
            for (byte module = 0; module < 4; module++)
            {
                for (int ch = 0; ch < 8; ch++)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        MainGraph mainGraph = (i == 0) ? g0 : g1;
                        var mp = mainGraph.waveScreen.monitorPlots[ch + module * 8];
                        Monitor monitor = mps08_data.module[module].file[fileNumber].channel_setting[ch].monitor;
                        UpDown upDown_Rising = monitor.Rising;
                        UpDown upDown_Fall = monitor.Falling;
                        PointMonitor pointMonitor = monitor.pointMonitor;
                        TimeLimit peakTime = monitor.PeakTime;
                        Zone zone_0 = monitor.zone[0];
                        Zone zone_1 = monitor.zone[1];
                        TimeAndVal timeAndVal = monitor.EjectMonitor;

                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_RisingLine, upDown_Rising.Time.min, upDown_Rising.Time.max, upDown_Rising.val, -1);
                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_FallingLine, upDown_Fall.Time.min, upDown_Fall.Time.max, upDown_Fall.val, -1);
                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_MonitorLine, pointMonitor.time, -1, pointMonitor.Val.min, pointMonitor.Val.max);
                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_PeakArea, peakTime.min, peakTime.max, -1, -1);
                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_ZoneArea0, zone_0.Time.min, zone_0.Time.max, zone_0.Val.min, zone_0.Val.max);
                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_ZoneArea1, zone_1.Time.min, zone_1.Time.max, zone_1.Val.min, zone_1.Val.max);
                        mp.Plot(MainWaveDataClass.MonitorPlot.PLOT_TYPE.PLOT_EjectArea, timeAndVal.Time.min, timeAndVal.Time.max, timeAndVal.Val.min, timeAndVal.Val.max);

                        int ch_num = module * 8 + ch;

                        if (mps08_data.module[module].exist)
                        {
                            if ((mps08_data.module[module].file[fileNumber].channel_setting[ch].SensorKind & CMD_CH_Setting.SET_SENSOR_KIND.SENSOR_SETTING_ENABLE) == CMD_CH_Setting.SET_SENSOR_KIND.SENSOR_SETTING_ENABLE)
                            {
                                MonitorViewFlag[ch_num] = true;
                                mainGraph.waveScreen.ch_chk[ch_num].Background = Brushes.Transparent;
                                MainValueList.valueGridData[ch_num].MaskSet(Brushes.Transparent);
                            }
                            else
                            {
                                MonitorViewFlag[ch_num] = false;
                                mainGraph.waveScreen.ch_chk[ch_num].Background = Brushes.Gray;
                                MainValueList.valueGridData[ch_num].MaskSet(Brushes.Gray);
                            }
                        }
                        else
                        {
                            MonitorViewFlag[ch_num] = false;
                            mainGraph.waveScreen.ch_chk[ch_num].Background = Brushes.Gray;
                            MainValueList.valueGridData[ch_num].MaskSet(Brushes.Gray);
                        }
                        mp.SetAlarmFlag(monitor.alarm_flag);
                    }
                }
            }
        }


        /// <summary>
        /// Refreshes master information. When ConnectMasterSlaveAddress is 0 it also reads
        /// counters, sends the alarm-enable state, sends the post-shot time set, requests module
        /// information, compares versions and redraws monitor plots. Module indicators and channel
        /// names are refreshed either way.
        /// </summary>
        void ConnectionCheckFunction()
        {
            cmdClass.MasterInformationGet();
            if (cmdClass.ConnectMasterSlaveAddress == 0)
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                int app_ver = 0;
                app_ver |= (byte)version.Major << 24;
                app_ver |= (byte)version.Minor << 16;
                app_ver |= (byte)version.Build << 8;
                app_ver |= (byte)version.Revision;

                bool ApplicationLower = false;
                bool ModuleFirmLower = false;
                string ModuleNames = "";
                #region カウンタ 通常読み出し
                // Counters are not overwritten while the user is typing into Count_Check.
                if (!Count_Check.IsFocused)
                {
                    uint shot_ok, shot_ng, shot_counter, shot_continuousNg;
                    cmdClass.cmd_32_shot_check(out shot_ok, out shot_ng, out shot_counter, out shot_continuousNg);
                    Count_Check.Text = shot_counter.ToString();
                    Count_OK.Text = shot_ok.ToString();
                    Count_NG.Text = shot_ng.ToString();
                    Count_ContinuousNG.Text = shot_continuousNg.ToString();
                }
                #endregion

                #region Alarm Error Check
                uint[] data = new uint[] { (uint)((bool)AlarmEnableCheck.IsChecked ? 1 : 0) };
                cmdClass.cmd_60_ShotCommand(2, data);
                #endregion

                #region Shot後 Data Time Set
                if (ShotFinishFlag)
                {
                    ShotFinishFlag = false;
                    // The unit's clock is set once after each finished shot, and only when the
                    // admin option is on.
                    if (admin.TimeSetShotCompleteFlag)
                    {
                        cmdClass.cmd_40_time(0);
                    }
                }
                #endregion

                #region モジュール情報 更新
                if (cmdClass.cmd21_file_change_flag)
                {
                    cmdClass.cmd21_file_change_flag = false;
                    for (byte m = 0; m < 4; m++)
                        ExistCheck[m] = false;
                }
                for (byte m = 0; m < 4; m++)
                {
                    if (mps08_data.module[m].exist)
                    {
                        if (mps08_data.module[m].Version > 0)
                        {
                            if (!mps08_data.module[m].VersionCheck)
                            {
                                mps08_data.module[m].VersionCheck = true;
                                // Each module is compared once per connection. A newer module
                                // firmware flags the application as older, and an older one lists
                                // the module by name.
                                if (mps08_data.module[m].Version > app_ver)
                                    ApplicationLower = true;
                                else
                                {
                                    if (mps08_data.module[m].Version < app_ver)
                                    {
                                        ModuleFirmLower = true;
                                        string module_name = (m == 0) ? "Master" : "Slave " + (m).ToString();
                                        ModuleNames += "  " + module_name;
                                    }
                                }
                            }

                        }
                        if (!ExistCheck[m])
                        {
                            //master slaveがつながれば　通信を確立
                            byte file_module = (!mps08_data.module[0].exist) ? m : (byte)0;
                            cmdClass.ModuleInformationRequest(m, mps08_data.module[file_module].fileNumber, mps08_data.module[m].TimeSetFlag);
                            mps08_data.module[m].TimeSetFlag = false;
                        }
                    }
                    ExistCheck[m] = mps08_data.module[m].exist;
                }
                #endregion

                #region Version Errorチェック
                string MessageStr = "";
                if (ApplicationLower)
                    MessageStr = (string)FindResource("MW_AppliVerMessage");
                else if (ModuleFirmLower)
                    MessageStr = (string)FindResource("MW_FirmVerMessage");
                if (!VersionCheckDialog)
                {
                    if (MessageStr != "")
                    {
                        VersionCheckDialog = true;
                        // The message box runs on a worker task so the timer keeps running.
                        // VersionCheckDialog is cleared when the box closes.
                        Task.Run(() =>
                        {
                            MessageBox.Show(MessageStr, (string)FindResource("MW_VersionErrorMessage") + ((ApplicationLower) ? "" : ModuleNames), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            VersionCheckDialog = false;
                        });
                    }
                }
                #endregion

                #region モニタープロット
                SetMonitorPlots();
                #endregion
            }

            Inst_00_VerTxt.Text = InstInformationSet(mps08_data.module[0].id_info.InformatinString);
            Inst_01_VerTxt.Text = InstInformationSet(mps08_data.module[1].id_info.InformatinString);
            Inst_02_VerTxt.Text = InstInformationSet(mps08_data.module[2].id_info.InformatinString);
            Inst_03_VerTxt.Text = InstInformationSet(mps08_data.module[3].id_info.InformatinString);
            Inst_00_Rect.Fill = (mps08_data.module[0].MajorVersionCheck) ? Brushes.SkyBlue : Brushes.Red;
            Inst_01_Rect.Fill = (mps08_data.module[1].MajorVersionCheck) ? Brushes.SkyBlue : Brushes.Red;
            Inst_02_Rect.Fill = (mps08_data.module[2].MajorVersionCheck) ? Brushes.SkyBlue : Brushes.Red;
            Inst_03_Rect.Fill = (mps08_data.module[3].MajorVersionCheck) ? Brushes.SkyBlue : Brushes.Red;

            valueGridChannelNameSet();
        }
        /// <summary>
        /// Drops every "Name:" from the module's information string. Null gives an empty string.
        /// </summary>
        string InstInformationSet(string infomation)
        {
            string ret = "";
            if (infomation != null)
            {
                ret = infomation.Replace("Name:", "");
            }
            return ret;
        }

        /// <summary>
        /// Maps the button's Tag to a mode code for cmd_31_modeSet. Monitor, manual start and
        /// manual stop always send. Maintenance, zero set and voltage mode send only outside the
        /// busy window. "DispClear" clears the graphs.
        /// </summary>
        private void ModeSelBtn_Click(object sender, RoutedEventArgs e)
        {
            string tag_str = ((Button)sender).Tag as string;
            if (tag_str != null)
                switch (tag_str)
                {
                    case "monitor_in":
                        mode_set_cmd(1);
                        ModeMonitor.Visibility = Visibility.Visible;
                        ModeMaintenace.Visibility = Visibility.Hidden;
                        break;
                    case "manual_start":
                        mode_set_cmd(2);
                        ModeMonitor.Visibility = Visibility.Visible;
                        ModeMaintenace.Visibility = Visibility.Hidden;
                        break;
                    case "manual_stop":
                        mode_set_cmd(3);
                        ModeMonitor.Visibility = Visibility.Visible;
                        ModeMaintenace.Visibility = Visibility.Hidden;
                        break;
                    case "maintenance_mode_in":
                        if (MeasureMode_MeasuringCounter == 0)
                            mode_set_cmd(0x11);
                        break;
                    case "maintenance_mode_zero_set":
                        if (MeasureMode_MeasuringCounter == 0)
                            mode_set_cmd(0x12);
                        break;
                    case "DispClear":
                        GraphLineClear();
                        break;
                    case "voltage_mode_in":
                        if (MeasureMode_MeasuringCounter == 0)
                            mode_set_cmd(0x22);
                        break;
                }
        }
        private void mode_set_cmd(uint mode_cmd)
        {
            if (tcpCom.IsPortOpen())
                cmdClass.cmd_31_modeSet(mode_cmd);
        }

        /// <summary>
        /// Clears every layer and sets the counter to 0, so the next 0A draws on layer 1.
        /// </summary>
        private void GraphLineClear()
        {
            g0.waveScreen.all_line_clear();
            g1.waveScreen.all_line_clear();
            now_line_counter = 0;
        }

        /// <summary>
        /// Reset by PortOpen and PortClose, so the first settings click after connecting rereads
        /// every module.
        /// </summary>
        bool SettingGetCheck = false;
        /// <summary>
        /// Does nothing during the busy window. The no-trigger command runs for the whole dialog
        /// time. The settings folder is created if needed, and on failure an error is shown and the
        /// method returns. With quick start enabled the user picks between the quick path and the
        /// full settings window.
        /// </summary>
        private void SettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MeasureMode_MeasuringCounter == 0)
            {
                NoTriggerFlag = true;
                if (!SettingGetCheck)
                {
                    SettingGetCheck = true;
                    Cursor = Cursors.Wait;
                    All_Data_Get();
                    Cursor = null;
                }
                if (!Directory.Exists(admin.FileSettingsDirectory))
                {
                    try
                    {
                        Directory.CreateDirectory(admin.FileSettingsDirectory);
                    }
                    catch
                    {
                        MessageBox.Show((string)FindResource("MW_SettingFolderLost"), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        NoTriggerFlag = false;
                        return;
                    }
                }

                bool quick_start = false;
                if (admin.QuickStartEnable)
                {
                    SettingSelectWindow ssw = new SettingSelectWindow() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    ssw.ShowDialog();
                    if (ssw.IsQuickStart)
                        quick_start = true;
                    if (ssw.adminQuickStartDisable)
                    {
                        admin.QuickStartEnable = false;
                    }
                }
                if (!quick_start)
                {
                    for(int i = 0; i < 40;i++)
                    {
                        settingsWindow.InputPortName[i] = admin.InputPortName[i];
                        settingsWindow.OutputPortName[i] = admin.OutputPortName[i];
                    }
                    settingsWindow.FileSettingsDirectory = admin.FileSettingsDirectory;
                    settingsWindow.TreeInitialize();
                    settingsWindow.ShowDialog();
                    for (int i = 0; i < 40; i++)
                    {
                        admin.InputPortName[i] = settingsWindow.InputPortName[i];
                        admin.OutputPortName[i] = settingsWindow.OutputPortName[i];
                    }
                }
                else
                {
                    #region ファイル保存名作成
                    DateTime dt = DateTime.Now;
                    // Quick-start files are named after the setting folder, the current date and
                    // QuickStartFileName.
                    string trgFilePath = admin.FileSettingsDirectory + "\\" + dt.ToString("yyyyMMdd") + "_" + admin.QuickStartFileName;
                    string ext = ".xml";
                    // If "name.xml" exists, "name000.xml" is tried next, then "name001.xml" and so
                    // on. The first free name ends the loop.
                    if (File.Exists(trgFilePath + ext))
                        for (int i = 0; i < 1000; i++)
                        {
                            if (!File.Exists(trgFilePath + ext)) break;
                            ext = i.ToString("000") + ".xml";
                        }
                    trgFilePath += ext;
                    #endregion

                    SettingQuickWindow sqw = new SettingQuickWindow(Path.GetFileNameWithoutExtension(trgFilePath));
                    sqw.Owner = this;
                    sqw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    sqw.ShowDialog();

                    if (sqw.result)
                    {
                        int sel_num = 0;
                        // The clone is edited so mps08_data keeps the old settings for
                        // SettingDataChangeSet's comparison. Slot 0 becomes the active file.
                        MPSDataClass mpsTemp = mps08_data.Clone<MPSDataClass>();

                        mpsTemp.module[0].fileNumber = (byte)sel_num;

                        ArrayList al = new ArrayList();
                        for (int i = 0; i < 4; i++)
                        {
                            mpsTemp.module[i].file[sel_num] = sqw.fileData[i];
                            al.Add(mpsTemp.module[i].file[sel_num]);
                        }
                        // The four modules' file data are saved together before they are sent.
                        settingsWindow.xmlArraySave<MPSDataClass.ModuleClass.FileData>(trgFilePath, al);
                        SettingDataChangeSet(mpsTemp, sel_num);
                    }
                }
                NoTriggerFlag = false;
            }
        }
        /// <summary>
        /// Rereads master information and, when ConnectMasterSlaveAddress is 0, every present
        /// module's information, then refreshes the channel names.
        /// </summary>
        private void All_Data_Get()
        {
            if (tcpCom.IsPortOpen())
            {
                #region マスター更新
                cmdClass.MasterInformationGet();
                #endregion
                #region スレーブ情報更新
                if (cmdClass.ConnectMasterSlaveAddress == 0)
                {
                    for (byte slave = 0; slave < 4; slave++)
                    {
                        if (mps08_data.module[slave].exist)
                        {
                            cmdClass.ModuleInformationGet(slave);
                        }
                    }
                }
                #endregion
                valueGridChannelNameSet();
            }
        }

        private void wave_div_change_handler(object sender, RoutedEventArgs e)
        {
            viewDivideSetting.wave_grid_change();
        }

        /// <summary>
        /// Supplies a graph's fit values: the measuring time in seconds and the stored y range of
        /// graph 0 or 1.
        /// </summary>
        void ViewFitHandlerGetValue(int TagNum, out double measuringTime, out double minValue, out double maxValue)
        {
            measuringTime = (double)(mps08_data.measuringTime / (decimal)1000);
            minValue = (TagNum == 0) ? displaySettingValue.Graph0_Min : displaySettingValue.Graph1_Min;
            maxValue = (TagNum == 0) ? displaySettingValue.Graph0_Max : displaySettingValue.Graph1_Max;
        }
        /// <summary>
        /// Replaces admin only when the dialog reports CloseResult. The rotate time is sent from
        /// the dialog's data whenever its flag is set and the port is open.
        /// </summary>
        private void AdministrationSettigs(object sender, RoutedEventArgs e)
        {
            AdministrationSetting a = new AdministrationSetting();
            a.settingData = admin;
            a.ShowDialog();
            if (a.CloseResult)
            {
                admin = a.settingData;
                IP_address_txt.Text = admin.IP_address;
                DataPathTxt.Text = Path.GetFileName(admin.DataDirectory);
                MainValueList.typicalDataItemSet(admin.TypicalValueSetting_0, admin.TypicalValueSetting_1);
            }

            if (a.RotateSetFlag)
            {
                if (tcpCom.IsPortOpen())
                    cmdClass.cmd_41_rotate_time_setting(a.settingData.rotateHour, a.settingData.RotateMinute);
            }

            AlarmChannelGrid.Visibility = admin.AlarmChannelDisplay ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Always takes the dialog's settings back. Axes, grid, base wave and colours are then
        /// reapplied. Changing the overwrite settings clears the graphs so layer indexes start
        /// again.
        /// </summary>
        private void DisplaySettings(object sender, RoutedEventArgs e)
        {
            DisplaySetting ds = new DisplaySetting();
            ds.displaySettingValue = displaySettingValue;
            ds.ShowDialog();
            displaySettingValue = ds.displaySettingValue;

            if (ds.OverWriteChangeFlag)
            {
                GraphLineClear();
            }
            double dp = (mps08_data.measuringTime / 1000.0);
            g0.waveScreen.AxisValueChange(0, dp, displaySettingValue.Graph0_Min, displaySettingValue.Graph0_Max);
            g1.waveScreen.AxisValueChange(0, dp, displaySettingValue.Graph1_Min, displaySettingValue.Graph1_Max);
            g0.waveScreen.GridTransparentSetting(displaySettingValue.Grid_x_Transparent, displaySettingValue.Grid_y_Transparent);
            g1.waveScreen.GridTransparentSetting(displaySettingValue.Grid_x_Transparent, displaySettingValue.Grid_y_Transparent);
            if (File.Exists(BaseLineFileName))
                BaseLineFileNameCheck = BaseWaveWrite(BaseLineFileName);
            else
                BaseLineFileNameCheck = false;
            for (int i = 0; i < 32; i++) ColorRefresh(i);
        }

        private void LineColorInit(object sender, RoutedEventArgs e)
        {
            lineColor.Init();
            for (int ch = 0; ch < 32; ch++)
                ColorRefresh(ch);
        }
        /// <summary>
        /// The About window can toggle debug mode, which shows or hides the voltage test, ID write
        /// and USB test controls.
        /// </summary>
        private void AboutVersion(object sender, RoutedEventArgs e)
        {
            AboutWindow aw = new AboutWindow();
            aw.Owner = this;
            aw.debugModeFlag = debugModeFlag;
            aw.ShowDialog();
            debugModeFlag = aw.debugModeFlag;
            if (debugModeFlag)
            {
                VoltageTestBtn.Visibility = Visibility.Visible;
                ID_Txt.Visibility = Visibility.Visible;
                ID_WriteBtn.Visibility = Visibility.Visible;
                USB_testView.Visibility = Visibility.Visible;
            }
            else
            {
                VoltageTestBtn.Visibility = Visibility.Collapsed;
                ID_Txt.Visibility = Visibility.Collapsed;
                ID_WriteBtn.Visibility = Visibility.Collapsed;
                USB_testView.Visibility = Visibility.Collapsed;
            }
        }
        private void MonitorWaveRegistHandler(object sender, RoutedEventArgs e)
        {
            if (tcpCom.IsPortOpen())
                MonitorWaveRegisterAndDisplay(true);
        }
        private void MonitorWaveReadHandler(object sender, RoutedEventArgs e)
        {
            if (tcpCom.IsPortOpen())
                MonitorWaveReadFunction();
        }
        private void FirmwareUpdateHandler(object sender, RoutedEventArgs e)
        {
            FirmUpdateWindow fw = new FirmUpdateWindow(this);
            fw.ShowDialog();
        }

        /// <summary>
        /// 0xFFFFFFFE marks "nothing to send". Clear sends uint.MaxValue as the counter. Set needs
        /// all four fields numeric, or nothing is sent.
        /// </summary>
        private void ShotHandler(object sender, RoutedEventArgs e)
        {
            if (tcpCom.IsPortOpen())
            {
                uint shot_ok = 0;
                uint shot_ng = 0;
                uint shot_counter = 0xFFFFFFFE;
                uint shot_continuousNg = 0;
                string tagstr = (string)((Button)sender).Tag;
                switch (tagstr)
                {
                    case "Set":
                        uint u;
                        // All four boxes must parse, or the switch leaves shot_counter at
                        // 0xFFFFFFFE and nothing is sent. Values then go to cmd_32_shot, and the
                        // boxes show what it returns.
                        if (!uint.TryParse(Count_Check.Text, out u) || !uint.TryParse(Count_OK.Text, out shot_ok)
                            || !uint.TryParse(Count_NG.Text, out shot_ng) || !uint.TryParse(Count_ContinuousNG.Text, out shot_continuousNg))
                        {
                            break;
                        }
                        shot_counter = u;
                        break;
                    case "Clear":
                        shot_counter = uint.MaxValue;
                        break;
                }

                if (shot_counter != 0xFFFFFFFE)
                {
                    cmdClass.cmd_32_shot(ref shot_ok, ref shot_ng, ref shot_counter, ref shot_continuousNg);
                    Count_Check.Text = shot_counter.ToString();
                    Count_OK.Text = shot_ok.ToString();
                    Count_NG.Text = shot_ng.ToString();
                    Count_ContinuousNG.Text = shot_continuousNg.ToString();
                }
            }
        }
        /// <summary>
        /// The editor window is disposed as soon as its dialog closes.
        /// </summary>
        private void WaveFormEditorHandler(object sender, RoutedEventArgs e)
        {
            MonitorWaveWindow monitorWaveWindow = new MonitorWaveWindow(displaySettingValue);
            monitorWaveWindow.ShowDialog();
            monitorWaveWindow.Dispose();
            monitorWaveWindow = null;
        }
        private void MonitorWaveDisplayHandler(object sender, RoutedEventArgs e)
        {
            MonitorWaveRegisterAndDisplay(false);
        }
        /// <summary>
        /// Removes every channel's base wave from both graphs and the settings window, then reads
        /// each channel from the file and plots the channels that have samples. It returns true if
        /// at least one channel was plotted.
        /// </summary>
        bool BaseWaveWrite(string FileName)
        {
            bool ret = false;
            Cursor = Cursors.Wait;

            for (int ch = 0; ch < 32; ch++)
            {
                g0.waveScreen.BaseWaveDispose(ch);
                g1.waveScreen.BaseWaveDispose(ch);
                settingsWindow.BaseWaveDispose(ch);
            }

            for (int ch = 0; ch < 32; ch++)
            {
                BaseData reader = new BaseData();
                List<double> wave = reader.ReadWaveDataFile(FileName, ch, out int samplingInterval, out double timeSpan);
                if (wave != null && wave.Count > 0)
                {
                    g0.waveScreen.BaseWavePlot(ch, wave, samplingInterval, displaySettingValue.BaseWavePlotDelay);
                    g1.waveScreen.BaseWavePlot(ch, wave, samplingInterval, displaySettingValue.BaseWavePlotDelay);
                    settingsWindow.BaseWavePlot(ch, wave, samplingInterval, displaySettingValue.BaseWavePlotDelay);

                    ColorRefresh(ch);
                    ret = true;
                }
            }
            Cursor = null;
            return ret;
        }
        /// <summary>
        /// A base wave file picked here is remembered even when no channel could be plotted. The
        /// display boxes are ticked only on success.
        /// </summary>
        private void BaseWaveDisplayHandler(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = (string)FindResource("CS_CSV_Fileter"),
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true
            })
            {
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    BaseLineFileName = fileDialog.FileName;
                    if (BaseWaveWrite(BaseLineFileName))
                    {
                        g0.BaseWaveDisplayChk.IsChecked = true;
                        g1.BaseWaveDisplayChk.IsChecked = true;
                        BaseLineFileNameCheck = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sends each existing module its output ports and eight DAC values: entries 8 to 15 go to
        /// module 1. The return value has bit m set for each module written, so modules 0 and 2
        /// give 5. The read-back arrays are taken from cmdClass even when the port is closed.
        /// </summary>
        public int io_check(out ushort[] Inport, ref ushort[] Outport, ref ushort[] DAC_Value, out byte[] PushSwitch)
        {
            int ret = 0;

            if (tcpCom.IsPortOpen())
            {
                for (byte module = 0; module < 4; module++)
                {
                    if (mps08_data.module[module].exist)
                    {
                        ushort[] DAC8 = new ushort[8];
                        for (byte ch = 0; ch < 8; ch++)
                        {
                            DAC8[ch] = DAC_Value[ch + module * 8];
                        }
                        ret |= (1 << module);
                        cmdClass.cmd_50_io_port(module, Outport, DAC8);
                    }
                }
            }
            Inport = cmdClass.InPortReadData;
            Outport = cmdClass.OutPortReadData;
            PushSwitch = cmdClass.PushSwitchReadData;
            return ret;
        }

        private void IOTestSettings(object sender, RoutedEventArgs e)
        {
            NoTriggerFlag = true;
            IOTest f = new IOTest(this);
            f.ShowDialog();
            NoTriggerFlag = false;
        }

        private void LanguageChangeHandler(object sender, RoutedEventArgs e)
        {
            LanguageChange((string)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// Loads the string resources for the language, falling back to English, and ticks only the
        /// matching menu item. "zh-TW" matches neither Chinese prefix and so gets English. Each
        /// call adds another merged dictionary, and the last one added wins lookups.
        /// </summary>
        private void LanguageChange(string language)
        {
            ResourceDictionary resource = new ResourceDictionary();

            Lang_en.IsChecked = false;
            Lang_ja.IsChecked = false;
            Lang_ko.IsChecked = false;
            Lang_zh_CN.IsChecked = false;
            Lang_zh_Hant.IsChecked = false;

            resource.Source = new Uri(@"StringResources/StringResource.xaml", UriKind.Relative);


            if (language.StartsWith("ja", StringComparison.OrdinalIgnoreCase))
            {
                resource.Source = new Uri(@"StringResources/StringResource.ja-JP.xaml", UriKind.Relative);
                Lang_ja.IsChecked = true;
            }
            else if (language.StartsWith("zh-CN", StringComparison.OrdinalIgnoreCase))
            {
                resource.Source = new Uri(@"StringResources/StringResource.zh-CN.xaml", UriKind.Relative);
                Lang_zh_CN.IsChecked = true;
            }
            else if (language.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase))
            {
                resource.Source = new Uri(@"StringResources/StringResource.zh-Hant.xaml", UriKind.Relative);
                Lang_zh_Hant.IsChecked = true;
            }
            else if (language.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
            {
                resource.Source = new Uri(@"StringResources/StringResource.ko-KR.xaml", UriKind.Relative);
                Lang_ko.IsChecked = true;
            }
            else
                Lang_en.IsChecked = true;

            Application.Current.Resources.MergedDictionaries.Add(resource);

            if (settingsWindow != null)
                settingsWindow.LanguageChange();
            MainValueList.SelDataInit();
        }

        #region IDisposable
        /// <summary>
        /// Disposing also disposes settingsWindow and the save stream.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                settingsWindow.Dispose();
                dataFileSaveStreamClass.Dispose();
            }
        }
        ~MainWindow()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Sends the number typed in ID_Txt through cmd_F4_macAddress. Text that does not parse as
        /// uint sends nothing.
        /// </summary>
        private void ID_WriteHandler(object sender, RoutedEventArgs e)
        {
            uint MAC_Address;
            if (tcpCom.IsPortOpen())
            {
                if (uint.TryParse(ID_Txt.Text, out MAC_Address))
                {
                    cmdClass.cmd_F4_macAddress(MAC_Address);
                }
            }
        }
        #region アラーム表示関係
        private void AlarmColorClearHandler(object sender, MouseButtonEventArgs e)
        {
            AlarmClearClick(sender, e);
        }
        #endregion

        /// <summary>
        /// Runs one USB test on module 0 and reports OK when the returned mode equals the one
        /// requested.
        /// </summary>
        private void USBTestHandler(object sender, RoutedEventArgs e)
        {
            if (tcpCom.IsPortOpen())
            {
                string mode_tag = (string)((MenuItem)sender).Tag;
                CommandClass.USB_TEST_MODE test_mode = CommandClass.USB_TEST_MODE.UT_EXSIT_SUCCESS;
                switch (mode_tag)
                {
                    case "Exist": test_mode = CommandClass.USB_TEST_MODE.UT_EXSIT_SUCCESS; break;
                    case "Write": test_mode = CommandClass.USB_TEST_MODE.UT_WRITE_SUCCESS; break;
                    case "Read": test_mode = CommandClass.USB_TEST_MODE.UT_READ_SUCCESS; break;
                    case "Erase": test_mode = CommandClass.USB_TEST_MODE.UT_ERASE_SUCCESS; break;
                }
                CommandClass.USB_TEST_MODE test_result = cmdClass.cmd_F5_usb_test(0, test_mode);
                System.Windows.Forms.MessageBox.Show(mode_tag + " : " + ((test_result == test_mode) ? "OK" : "NG"));
            }
        }
        /// <summary>
        /// Saves a PNG of the window into a per-day "_Image" folder under the data directory, named
        /// with the setting name, time and shot count. Width and height are converted to device
        /// pixels, then 16 is cut from the width and 48 from the height, scaled. A 1200 × 800
        /// window at 1.5 gives 1776 × 1128.
        /// </summary>
        private void ImageCopyAction()
        {
            if (!Directory.Exists(admin.DataDirectory))
                return;
            DateTime dt = DateTime.Now;
            string foldername = admin.DataDirectory + "\\" + mps08_data.FileName + "_" + dt.ToString("yyyyMMdd") + "_Image";
            if (!Directory.Exists(foldername))
                Directory.CreateDirectory(foldername);
            // An unreadable counter gives 0, written as "000000".
            uint.TryParse(Count_Check.Text, out uint ct);
            string filePath = foldername + "\\" + mps08_data.FileName + "_" + dt.ToString("yyyyMMdd_HHmmss") + "_" + ct.ToString("000000") + ".png";


            Matrix matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            int gridWidth = (int)Math.Round(ActualWidth * matrix.M11);
            int gridHeight = (int)Math.Round(ActualHeight * matrix.M22);

            gridWidth -= (int)(matrix.M11 * 16);
            gridHeight -= (int)(matrix.M22 * 16);
            gridHeight -= (int)(matrix.M22 * 32);

            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(gridWidth, gridHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                {
                    var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    IntPtr wndHdc = GetDC(handle);
                    IntPtr memHdc = g.GetHdc();
                    try
                    {
                        BitBlt(memHdc, 0, 0, gridWidth, gridHeight, wndHdc, 0, 0, TernaryRasterOperations.SRCCOPY);
                    }
                    finally
                    {
                        g.ReleaseHdc(memHdc);
                        ReleaseDC(handle, wndHdc);
                    }
                }
                bmp.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
        /// <summary>
        /// Needs the admin password. The button's Tag chooses lock or release.
        /// </summary>
        private void ReadOnlyBtn_Click(object sender, RoutedEventArgs e)
        {
            PassCheck passCheck = new PassCheck(admin.Password);
            passCheck.ShowDialog();
            if (!passCheck.cancel_flag)
            {
                if (passCheck.pass_check_result)
                {
                    string senderStr = (string)((Button)sender).Tag;
                    switch (senderStr)
                    {
                        case "Set":
                            ReadOnlyLockFunction(true);
                            MessageBox.Show((string)FindResource("MW_LockSet"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                        case "Release":
                            ReadOnlyLockFunction(false);
                            MessageBox.Show((string)FindResource("MW_LockRelease"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk); break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the lock overlay, switches range editing and read-only mode on g0 and g1,
        /// and dims every button except the two lock buttons to 0.4 opacity, plus every toggle
        /// button. The search stops at the first Button on each branch, so buttons nested inside a
        /// button are not visited.
        /// </summary>
        void ReadOnlyLockFunction(bool lock_enable)
        {
            if (lock_enable)
            {
                ReadOnlyLockGrid.Visibility = Visibility.Visible;
                g0.waveScreen.RangeEditMode = false;
                g1.waveScreen.RangeEditMode = false;
                g0.ReadOnlyMode(true);
                g1.ReadOnlyMode(true);
                ReadOnlyBtn.Visibility = Visibility.Hidden;
                ReadOnlyLock = true;
            }
            else
            {
                ReadOnlyLockGrid.Visibility = Visibility.Collapsed;
                g0.waveScreen.RangeEditMode = true;
                g1.waveScreen.RangeEditMode = true;
                g0.ReadOnlyMode(false);
                g1.ReadOnlyMode(false);
                ReadOnlyBtn.Visibility = Visibility.Visible;
                ReadOnlyLock = false;
            }
            double LockOpacity = 0.4;
            IEnumerable<Button> FindVisualButton(DependencyObject d)
            {
                if (d is Button b) return new Button[] { b };
                return
                 Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(d))
                 .Select(i => VisualTreeHelper.GetChild(d, i))
                 .SelectMany(i => FindVisualButton(i));
            }

            foreach (var item in FindVisualButton(this))
            {
                if ((item.Name != "ReadOnlyBtn") && (item.Name != "ReadOnlyReleaseBtn"))
                    item.Opacity = lock_enable ? LockOpacity : 1.0;
            }
            IEnumerable<System.Windows.Controls.Primitives.ToggleButton> FindVisualToggleButton(DependencyObject d)
            {
                if (d is System.Windows.Controls.Primitives.ToggleButton b) return new System.Windows.Controls.Primitives.ToggleButton[] { b };
                return
                 Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(d))
                 .Select(i => VisualTreeHelper.GetChild(d, i))
                 .SelectMany(i => FindVisualToggleButton(i));
            }

            foreach (var item in FindVisualToggleButton(this))
            {
                item.Opacity = lock_enable ? LockOpacity : 1.0;
            }
        }

        #region Alarm Clear

        /// <summary>
        /// Tells the unit to clear its alarm when connected, but clears the local display and
        /// counter in any case.
        /// </summary>
        private void AlarmClearClick(object sender, RoutedEventArgs e)
        {
            if (tcpCom.IsPortOpen())
                cmdClass.cmd_60_ShotCommand(1, null);
            AlarmColor.Fill = Brushes.Lime;
            for (int i = 0; i < 32; i++) ErrorChannelDisplay[i].Fill = Brushes.Transparent;
            mps08_data.alarm_OnCounter = 0;
        }
        #endregion

        MTMethodSettingWindow mtMethodSettingWindow;

        /// <summary>
        /// Creates the MT setting folders if possible, ignoring failures. The window is created
        /// once and reused. Its MPS file buttons are shown only while connected.
        /// </summary>
        private void MTWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(admin.MT_UnitSpaceDirectory))
            {
                try
                {
                    Directory.CreateDirectory(admin.MT_UnitSpaceDirectory);
                }
                catch { }
            }
            if (!Directory.Exists(admin.MT_SettingsDirectory))
            {
                try
                {
                    Directory.CreateDirectory(admin.MT_SettingsDirectory);
                }
                catch { }
            }
            if (mtMethodSettingWindow == null)
                mtMethodSettingWindow = new MTMethodSettingWindow(this);
            if (tcpCom.IsPortOpen())
            {
                mtMethodSettingWindow.MPS_FileWrite.Visibility = Visibility.Visible;
                mtMethodSettingWindow.MPS_FileRead.Visibility = Visibility.Visible;

            }
            else
            {
                mtMethodSettingWindow.MPS_FileWrite.Visibility = Visibility.Collapsed;
                mtMethodSettingWindow.MPS_FileRead.Visibility = Visibility.Collapsed;
            }
            mtMethodSettingWindow.UnitSpaceDirectory = admin.MT_UnitSpaceDirectory;
            mtMethodSettingWindow.SettingsDirectory = admin.MT_SettingsDirectory;
            mtMethodSettingWindow.ShowDialog();
        }
        /// <summary>
        /// Brings the next connection poll forward by 90 ticks, so the new alarm-enable state is
        /// sent sooner.
        /// </summary>
        private void AlarmCheckClick(object sender, RoutedEventArgs e)
        {
            connection_check_counter += 90;
        }

        #region LineData
        /// <summary>
        /// Per-channel results for the current shot, computed as samples arrive: running integral,
        /// peak with its time and integral, point value, eject peak, section average and two
        /// section integrals. Time is in milliseconds from the shot start. Clear must run before
        /// DataSet, because DataSet reads the monitor settings it stores.
        /// </summary>
        public class LineData
        {
            double LaminatedCalc;
            uint nowTime;
            bool pointCheck;
            Monitor monitor;
            CH_STATUS ch_status;

            public double PeakVal { get; private set; }
            public double IntegralVal { get; private set; }
            public uint SectionTime { get; private set; }
            public double AverageVal { get; private set; }
            public double pointVal { get; private set; }
            public uint PeakTime { get; private set; }
            public double PeakIntegral { get; private set; }
            double sectionAverageIntegral { get; set; }
            public double sectionAverage { get; private set; }
            public double EjectPeak { get; private set; }
            public double SectionIntegral_1 { get; private set; }
            public double SectionIntegral_2 { get; private set; }

            public List<double> LaminatedVal = new List<double>();
            public List<double> all_data = new List<double>();

            public void Clear(CMD_CH_Setting ch_setting)
            {
                all_data.Clear();
                LaminatedVal.Clear();
                LaminatedCalc = 0;
                PeakVal = 0;
                PeakIntegral = 0;
                PeakTime = 0;
                IntegralVal = 0;
                AverageVal = 0;
                pointVal = 0;
                pointCheck = false;
                EjectPeak = 0;
                sectionAverageIntegral = 0;
                sectionAverage = 0;
                SectionIntegral_1 = 0;
                SectionIntegral_2 = 0;
                nowTime = 0;
                SectionTime = 0;
                monitor = ch_setting.monitor;
            }

            /// <summary>
            /// Only stored here. DataSet uses it when end_flag arrives.
            /// </summary>
            public void FinalDataSet(CH_STATUS ch_s)
            {
                ch_status = ch_s;
            }

            /// <summary>
            /// Adds a batch of samples. With 1 ms sampling and values 10 then 20, the integral
            /// reads 10 then 30, and the samples sit at times 0 and 1. Window tests include both
            /// ends. The average covers every sample so far.
            /// </summary>
            public void DataSet(List<double> ni_data, uint samplingTime, bool end_flag)
            {
                all_data.AddRange(ni_data);
                foreach (double value in ni_data)
                {
                    LaminatedCalc += value * samplingTime;
                    LaminatedVal.Add(LaminatedCalc);

                    // The point value is the first sample at or after the monitor's point time.
                    if (!pointCheck && nowTime >= monitor.pointMonitor.time)
                    {
                        pointVal = value;
                        pointCheck = true;
                    }
                    // Only strictly larger values count, and the peak starts at 0. A shot with
                    // only negative values keeps peak 0 at time 0.
                    if (value > PeakVal)
                    {
                        PeakVal = value;
                        PeakTime = nowTime;
                        PeakIntegral = LaminatedCalc;
                    }
                    if (monitor.EjectMonitor.Time.min <= nowTime && nowTime <= monitor.EjectMonitor.Time.max && value > EjectPeak)
                    {
                        EjectPeak = value;
                    }
                    if (monitor.SectionAverage.Time.min <= nowTime && nowTime <= monitor.SectionAverage.Time.max)
                    {
                        // A section from 10 to 12 ms at 1 ms sampling adds three samples. Their
                        // sum times 1 divided by SectionTime 3 is their mean.
                        sectionAverageIntegral += value * samplingTime;
                        SectionTime += samplingTime;
                        // SectionTime counts this sample before the division.
                        if (SectionTime != 0)
                            sectionAverage = sectionAverageIntegral / SectionTime;
                    }
                    if (monitor.SectionIntegral.Time.min <= nowTime && nowTime <= monitor.SectionIntegral.Time.max)
                    {
                        SectionIntegral_1 += value * samplingTime;
                    }
                    if (monitor.SectionIntegral_2.Time.min <= nowTime && nowTime <= monitor.SectionIntegral_2.Time.max)
                    {
                        SectionIntegral_2 += value * samplingTime;
                    }
                    // Advances after all tests, so the first sample of each shot is at time 0.
                    nowTime += samplingTime;
                }
                if (all_data.Count > 0)
                    AverageVal = all_data.Average();
                IntegralVal = LaminatedCalc;

                // end_flag is set only by the 0D frame. FinalDataSet has already stored ch_status
                // from the same batch. The unit's integral values are scaled by 1000 as they
                // arrive.
                if (end_flag)
                {
                    PeakVal = ch_status.peak;
                    PeakIntegral = ch_status.peak_integral * 1000f;
                    IntegralVal = ch_status.integral * 1000f;
                    sectionAverage = ch_status.section_average;
                    SectionIntegral_1 = ch_status.section_integral * 1000f;
                    SectionIntegral_2 = ch_status.section_integral_2 * 1000f;
                    EjectPeak = ch_status.eject_Monitor;
                }
            }
        }
        #endregion
    }
}
