/*
 * A WPF window that loads several measurement CSV files and builds a limit band for one of 32
 * channels. It averages the chosen channel sample by sample across the checked files, then takes
 * the per-sample standard deviation and places upper and lower limits around the average. It
 * smooths these limits and widens them over a time window before drawing. Settings are kept per
 * channel in param: getValue copies the controls into param and setValue copies them back. Edits
 * set ChangeCounter, and a 10 ms timer recalculates once the count runs out. FileChannelDataMake
 * reads the files, then ValueChange runs Deviation, which builds the average and both limits. The
 * two save functions repeat this for every channel with drawing turned off.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;


namespace MPS08B_Application
{
    /// <summary>
    /// MonitorWaveWindow.xaml の相互作用ロジック
    /// </summary>

    // IDisposable を追加
    public partial class MonitorWaveWindow : System.Windows.Window, IDisposable
    {

        /// <summary>
        /// Holds the editable limit settings of one channel; the window keeps one instance per
        /// channel in param.
        /// </summary>
        class PARAMETER
        {
            public decimal EffectiveStartTimeValue { get; set; }
            public decimal EffectiveEndTimeValue { get; set; }
            public int AvgSmoothSliderValue { get; set; }
            public double UpperPermissibleRange { get; set; }
            public double LowerPermissibleRange { get; set; }
            public int UpperMinimumOffsetValue { get; set; }
            public int LowerMinimumOffsetValue { get; set; }
            public int UpperAllowedTimeValue { get; set; }
            public int LowerAllowedTimeValue { get; set; }
            public int UpperSmoothValue { get; set; }
            public int LowerSmoothValue { get; set; }


            public PARAMETER()
            {
                init();
            }

            /// <summary>
            /// Defaults: each permissible range factor is 0.2 and every other setting is 0, which
            /// turns off smoothing, the minimum offsets and the allowed-time widening.
            /// </summary>
            public void init()
            {
                EffectiveStartTimeValue = 0;
                EffectiveEndTimeValue = 0;
                AvgSmoothSliderValue = 0;
                UpperPermissibleRange = 0.2;
                LowerPermissibleRange = 0.2;
                UpperMinimumOffsetValue = 0;
                LowerMinimumOffsetValue = 0;
                UpperAllowedTimeValue = 0;
                LowerAllowedTimeValue = 0;
                UpperSmoothValue = 0;
                LowerSmoothValue = 0;

            }
            /// <summary>
            /// Copies all eleven settings from src by value. The ChCopy button uses it to give
            /// other channels the settings of the selected one.
            /// </summary>
            public void DeepCopy(PARAMETER src)
            {
                this.EffectiveStartTimeValue = src.EffectiveStartTimeValue;
                this.EffectiveEndTimeValue = src.EffectiveEndTimeValue;
                this.AvgSmoothSliderValue = src.AvgSmoothSliderValue;
                this.UpperPermissibleRange = src.UpperPermissibleRange;
                this.LowerPermissibleRange = src.LowerPermissibleRange;
                this.UpperMinimumOffsetValue = src.UpperMinimumOffsetValue;
                this.LowerMinimumOffsetValue = src.LowerMinimumOffsetValue;
                this.UpperAllowedTimeValue = src.UpperAllowedTimeValue;
                this.LowerAllowedTimeValue = src.LowerAllowedTimeValue;
                this.UpperSmoothValue = src.UpperSmoothValue;
                this.LowerSmoothValue = src.LowerSmoothValue;

            }

        }

        /// <summary>
        /// Per-channel settings indexed 0..31 (CH01..CH32). The constructor fills every slot before
        /// the first setValue call.
        /// </summary>
        PARAMETER[] param = new PARAMETER[32];



        private EditorWaveDataClass editorWaveData;
        /// <summary>
        /// When false, Deviation still computes the average and limits but does not draw them; the
        /// save functions use this while they loop over all channels.
        /// </summary>
        private bool viewWaveMake = true;
        /// <summary>
        /// Full paths of the opened files, kept in the same order as the check boxes in
        /// FileListBox, so a file's index is the same in both.
        /// </summary>
        private List<string> FileFullPathList = new List<string>();

        private List<List<double>> SensorData = new List<List<double>>();                           //選択したCHのデータ(ファイル数分)

        /// <summary>
        /// Parallel to SensorData: whether each kept file is checked and so takes part in the
        /// average and the deviation.
        /// </summary>
        private List<bool> DataUseFlag = new List<bool>();
        // FileListBox index of each file kept in SensorData.
        private List<int> DataFileNo = new List<int>();


        /// <summary>
        /// Results of the last Deviation run for the selected channel. SensorAverage is cleared and
        /// refilled in place, while both limit lists are replaced by new list objects on every run.
        /// </summary>
        private List<double> SensorAverage = new List<double>();
        private List<double> UpperLimitData = new List<double>();
        private List<double> LowerLimitData = new List<double>();

        /// <summary>
        /// Blocks recalculation while it is false, so control-change events raised during
        /// construction or by setValue do not schedule or run a recompute.
        /// </summary>
        private bool init_finalize = false;
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;



        List<string> ChannelList = new List<string>();
        const int WM_DPICHANGED = 0x2e0;
        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;

        private enum ProcessDPIAwareness
        {
            ProcessDPIUnaware = 0,
            ProcessSystemDPIAware = 1,
            ProcessPerMonitorDPIAware = 2
        }

        private DisplaySettingValue displaySettingValue;
        /// <summary>
        /// Sets up the graph control and its callbacks, fills the channel list CH01..CH32 and shows
        /// channel 0's default settings. No data exists until files are opened.
        /// </summary>
        public MonitorWaveWindow(DisplaySettingValue displaySettingValueArg)
        {
            InitializeComponent();

            SetProcessDpiAwareness(ProcessDPIAwareness.ProcessPerMonitorDPIAware); //モニターごとのDPI設定を行う

            // ウィンドウがロードされたらDPI設定を追加で行う
            this.Loaded += new RoutedEventHandler(
                (o, e) =>
                {
                    // Reads the screen's horizontal logical DPI once the window exists and keeps
                    // its ratio to 96 DPI. WndProc updates that ratio later when the DPI changes.
                    SetProcessDPIAware();
                    IntPtr hdc = GetWindowDC(IntPtr.Zero);
                    // Example: a display at 144 DPI gives 144 / 96 = 1.5.
                    pixel_ratio = (double)GetDeviceCaps(hdc, LOGPIXELSX) / 96;
                    ReleaseDC(IntPtr.Zero, hdc);
                    // The hook can only be added here because the window handle does not exist
                    // before Loaded.
                    HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);

                    return;
                }
                );

            editorWaveData = new EditorWaveDataClass();
            displaySettingValue = displaySettingValueArg;

            monitor_graph_grid.Children.Add(editorWaveData.wfh);
            editorWaveData.GetCursorLineMpaStr = GetCursorLineMpaStr;
            editorWaveData.GridTransparentSetting(displaySettingValue.Grid_x_Transparent, displaySettingValue.Grid_y_Transparent);
            editorWaveData.VirtualButtonChk = VirtualButtonChk;


            for (int ch_block = 0; ch_block < 4; ch_block++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // The number is block*8 + j + 1, so block 2, j 3 gives "CH20". Two digits keep
                    // the names in the same form as the file headers that UseChannelCheck reads.
                    string str = $"CH{((ch_block * 8) + j + 1).ToString("00")}";
                    ChannelList.Add(str);
                    ChannelCmbBox.Items.Add(str);
                }
            }
            ChannelCmbBox.SelectedIndex = 0;
            // The handler is attached only after SelectedIndex is set, so the initial selection
            // does not run getValue or FileChannelDataMake.
            ChannelCmbBox.SelectionChanged += ChannelCmbBox_SelectionChanged;

            //MonitorDataの初期化
            for (int i = 0; i < 32; i++)
            {
                param[i] = new PARAMETER();
            }

            // Channel 0's defaults fill the controls; init_finalize is still false, so the change
            // handlers it triggers do not schedule a recalculation.
            setValue(0);
            editorWaveData.AxisValueChange(0, 4, displaySettingValue.Graph0_Min, displaySettingValue.Graph0_Max);
            init_finalize = true;

        }

        /// <summary>
        /// Stores the current control values into param[ch]. It must run before sel_channel
        /// changes, or edits to the channel being left are lost.
        /// </summary>
        void getValue(int ch)
        {
            // An empty spinner is reset to 0 so the read below has a value.
            if (!EffectiveStartTime.Value.HasValue) EffectiveStartTime.Value = 0;
            param[ch].EffectiveStartTimeValue = EffectiveStartTime.Value.Value;
            if (!EffectiveEndTime.Value.HasValue) EffectiveEndTime.Value = 0;
            param[ch].EffectiveEndTimeValue = EffectiveEndTime.Value.Value;
            param[ch].AvgSmoothSliderValue = (int)AvgSmoothSlider.Value;
            // double.Parse uses the current culture, so these text fields must hold a number in
            // that format.
            param[ch].UpperPermissibleRange = double.Parse( UpperPermissibleRangeTxt.Text);
            param[ch].LowerPermissibleRange =  double.Parse(LowerPermissibleRangeTxt.Text);
            if (!UpperMinimumOffset.Value.HasValue) UpperMinimumOffset.Value = 0;
            // The spinner value is a decimal, and the cast truncates it, so 2.7 becomes 2.
            param[ch].UpperMinimumOffsetValue = (int)UpperMinimumOffset.Value.Value;
            if (!LowerMinimumOffset.Value.HasValue) LowerMinimumOffset.Value = 0;
            param[ch].LowerMinimumOffsetValue = (int)LowerMinimumOffset.Value.Value;
            if (!UpperAllowedTime.Value.HasValue) UpperAllowedTime.Value = 0;
            param[ch].UpperAllowedTimeValue = (int)UpperAllowedTime.Value.Value;
            if (!LowerAllowedTime.Value.HasValue) LowerAllowedTime.Value = 0;
            param[ch].LowerAllowedTimeValue = (int)LowerAllowedTime.Value.Value;
            param[ch].UpperSmoothValue = (int)UpperSmoothSlider.Value;
            param[ch].LowerSmoothValue = (int)LowerSmoothSlider.Value;
        }
        /// <summary>
        /// Shows param[ch] in the controls. The permissible ranges are written to the sliders here
        /// but read back from the text boxes in getValue.
        /// </summary>
        void setValue(int ch)
        {
            EffectiveStartTime.Value = param[ch].EffectiveStartTimeValue;
            EffectiveEndTime.Value = param[ch].EffectiveEndTimeValue;
            AvgSmoothSlider.Value = param[ch].AvgSmoothSliderValue;
            UpperPermissibleRangeSlider.Value = param[ch].UpperPermissibleRange;
            LowerPermissibleRangeSlider.Value = param[ch].LowerPermissibleRange;
            UpperMinimumOffset.Value = param[ch].UpperMinimumOffsetValue;
            LowerMinimumOffset.Value = param[ch].LowerMinimumOffsetValue;
            UpperAllowedTime.Value = param[ch].UpperAllowedTimeValue;
            LowerAllowedTime.Value = param[ch].LowerAllowedTimeValue;
            UpperSmoothSlider.Value = param[ch].UpperSmoothValue;
            LowerSmoothSlider.Value = param[ch].LowerSmoothValue;

        }

        /// <summary>
        /// Channel index 0..31 into param and ChannelList. It is not the combo box index, because
        /// the combo box lists only the channels found in the opened files.
        /// </summary>
        int sel_channel = 0;
        /// <summary>
        /// Time between samples in milliseconds. 0 means no file has set it yet;
        /// FileChannelDataMake takes it from the first file with data, and the open and save
        /// functions reset it to 0 first.
        /// </summary>
        int SamplingInterval = 0;
        /// <summary>
        /// Longest time span of any file read so far, in seconds; it is only ever raised, and it
        /// sets the end of the time axis.
        /// </summary>
        double TimeSpanSec = 0d;

        /// <summary>
        /// Saves the old channel's settings, maps the new selection to its channel number, loads
        /// that channel's settings into the controls and reloads the data for it.
        /// </summary>
        private void ChannelCmbBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            getValue(sel_channel);
            if (ChannelCmbBox.SelectedIndex >= 0)
            {
                // Example: if the combo box holds CH03 and CH05, index 1 is "CH05", which gives
                // channel 4. When nothing is selected (index -1), sel_channel stays as it was.
                int index = ChannelList.IndexOf((string)ChannelCmbBox.Items[ChannelCmbBox.SelectedIndex]);
                sel_channel = (index >= 0) ? index : 0;
            }
            init_finalize = false;
            setValue(sel_channel);
            init_finalize = true;
            FileChannelDataMake(sel_channel);

        }

        /// <summary>
        /// Starts the 10 ms timer that drives the delayed recalculation and passes on the DPI
        /// ratio.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();
        }
        int ChangeCounter = 0;
        /// <summary>
        /// Debounce: each edit resets ChangeCounter to 10, and a recalculation runs only when it
        /// reaches 0. That is about 100 ms after the last edit, so a burst of edits gives one
        /// recalculation.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (ChangeCounter > 0)
            {
                ChangeCounter--;
                if (ChangeCounter == 0)
                {
                    getValue(sel_channel);
                    ValueChange(sel_channel);
                }

            }
            // pixel_ratio is static and is changed by WndProc outside this window's code path, so
            // it is copied to the graph on every tick.
            editorWaveData.pixel_ratio = pixel_ratio;
        }


        /// <summary>
        /// Called by the graph for the cursor readout. It returns the upper, average and lower
        /// values at time Time, or an empty text when the time is outside the data.
        /// </summary>
        private StringBuilder GetCursorLineMpaStr(double Time, ushort tag)
        {

            StringBuilder mpa = new StringBuilder();
            // Time is in seconds and SamplingInterval in milliseconds. Example: 1.25 s at 5 ms per
            // sample gives sample 250.
            int TimeCnt = (int)(Time / (0.001 * SamplingInterval));

            if (TimeCnt < 0)
            {
                return mpa;
            }
            // The upper and lower lists are always equally long and SensorAverage is never
            // shorter, so checking UpperLimitData covers all three.
            if (UpperLimitData.Count > TimeCnt)
            {
                mpa.Append("Upper   : " + UpperLimitData[TimeCnt].ToString("f2") + "\n");
                mpa.Append("Average : " + SensorAverage[TimeCnt].ToString("f2") + "\n");
                mpa.Append("Lower   : " + LowerLimitData[TimeCnt].ToString("f2") + "\n");
            }

            return mpa;
        }

        /// <summary>
        /// Copies each kept file's check box state into DataUseFlag, then recalculates. It does
        /// nothing before construction ends or while no files are listed.
        /// </summary>
        void ValueChange(int sel_ch)
        {
            if (!init_finalize)
            {
                return;
            }
            if (FileListBox.Items.Count == 0)
            {
                return;
            }
            // Check box states are copied through DataFileNo, since skipped files keep their
            // place in FileListBox.
            for (int filecnt = 0; filecnt < DataUseFlag.Count(); filecnt++)
            {
                DataUseFlag[filecnt] = (bool)((CheckBox)FileListBox.Items[DataFileNo[filecnt]]).IsChecked;
            }

            Deviation(sel_ch);
        }


        /// <summary>
        /// Returns a bit mask of the channels named in the file's "Elapsed Time" header line: bit n
        /// is set for channel n+1. The file is opened with ReadWrite sharing so a file still being
        /// written can be read.
        /// </summary>
        static public int UseChannelCheck(string FileName)
        {
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("shift-jis")))
            {
                while (!sr.EndOfStream)
                {
                    string[] line = sr.ReadLine().Split(',');
                    if (line[0] == "Elapsed Time")
                    {
                        int mask = 0;
                        for (int i = 1; i < line.Length; i++)
                        {
                            if (line[i].Length == 4 && line[i].StartsWith("CH", StringComparison.OrdinalIgnoreCase))
                            {
                                // The two digits give the channel number minus one. Example:
                                // "CH12" gives 1*10 + 2 - 1 = 11, so bit 11 (0x800) is set.
                                int ch = (line[i][2] - 0x30) * 10 + (line[i][3] - 0x30) - 1;
                                mask |= (1 << ch);
                            }
                        }

                        return mask;
                    }
                }
            }
            // A file with no "Elapsed Time" line adds no channels.
            return 0;
        }
        private void FileChannelDataMake(int sel_ch)
        {
            FileChannelDataMake(sel_ch, true);
        }
        /// <summary>
        /// Reads channel sel_ch from every listed file, keeps the files whose data fits, puts their
        /// source waves on the graph and then recalculates through ValueChange. ListRemove decides
        /// whether files that cannot be read are dropped from the lists.
        /// </summary>
        private void FileChannelDataMake(int sel_ch, bool ListRemove)
        {
            SensorData.Clear();
            DataUseFlag.Clear();
            DataFileNo.Clear();
            editorWaveData.SourceWaveClear();

            int cnt = 0;
            for (int fileCnt = 0; fileCnt < FileFullPathList.Count; fileCnt++)
            {
                BaseData wf = new BaseData();
                List<double> readData = wf.ReadWaveDataFile(FileFullPathList[fileCnt], sel_ch, out int Interval, out double timeSpan);
                if (readData == null)
                {
                    if(ListRemove)
                    {
                        // Both parallel lists lose the entry, and fileCnt is stepped back so that
                        // the file which moved into this index is not skipped.
                        FileFullPathList.RemoveAt(fileCnt);
                        FileListBox.Items.RemoveAt(fileCnt);
                        fileCnt--;
                    }
                }
                else
                {
                    // A file with no samples for this channel stays in the list but is left out of
                    // SensorData.
                    if (readData.Count != 0)
                    {
                        // The first file with data sets the interval. Later files with a different
                        // interval are skipped, because their samples would not line up by index.
                        if (SamplingInterval == 0)
                        {
                            SamplingInterval = Interval;
                        }
                        if (SamplingInterval == Interval)
                        {
                            if (TimeSpanSec < timeSpan)
                            {
                                TimeSpanSec = timeSpan;
                            }

                            SensorData.Add(readData);
                            DataUseFlag.Add(true);
                            // SensorData index cnt maps back to its FileListBox row here. Example:
                            // with files [A, B, C] and B empty, SensorData holds A and C, and
                            // DataFileNo is [0, 2].
                            DataFileNo.Add(fileCnt);
                            editorWaveData.AxisValueChange(0, TimeSpanSec);
                            editorWaveData.SourceWaveAdd(SensorData[cnt], cnt, Interval);
                            cnt++;
                        }
                    }

                }

            }

            // Recalculation runs once, after all files are read, so the average covers the whole
            // set.
            ValueChange(sel_ch);
        }



        //平均値のCSV形式での保存
        private void AverageSaveFunction()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = (string)FindResource("CS_CSV_Fileter");

            using (SaveFileDialog dialog = sfd)
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Stores the on-screen settings first, because the loop below recalculates
                    // every channel from param.
                    getValue(sel_channel);
                    List<double[]> WriteData = new List<double[]>();

                    // Turns drawing off for the 32 recalculations below; it is turned back on
                    // before the selected channel is redrawn.
                    viewWaveMake = false;

                    bool[] avg_header_label = new bool[32];
                    string headerlabel = "Elapsed Time,";
                    int size = 0;
                    // Resetting the interval lets the first file with data for each channel set it
                    // again.
                    SamplingInterval = 0;
                    for (int block = 0; block < 4; block++)
                    {
                        for (int channel = 0; channel < 8; channel++)
                        {
                            int sel_ch = (block * 8) + channel;
                            avg_header_label[channel] = false;
                            // Files are not removed from the list in this pass, so a file that
                            // fails for one channel is still read for the others.
                            FileChannelDataMake(sel_ch, false);
                            if (SensorAverage.Count > 0)
                            {
                                if (SensorAverage.Count > size)
                                {
                                    size = SensorAverage.Count;
                                }
                                string str = $"CH{((block * 8) + channel + 1).ToString("00")}";
                                headerlabel += str + ",";
                                avg_header_label[channel] = true;
                                // A copy is needed because AverageMake clears and refills this
                                // same list for the next channel.
                                WriteData.Add(SensorAverage.ToArray());
                            }
                        }
                    }


                    using (StreamWriter sw = new StreamWriter(dialog.FileName, false, Encoding.GetEncoding("Shift_JIS")))
                    {
                        sw.WriteLine("AverageData");
                        sw.WriteLine(headerlabel);

                        for (int lineCnt = 0; lineCnt < size; lineCnt++)
                        {
                            // The first column is the time in seconds. Example: row 3 at 5 ms per
                            // sample gives 15 / 1000 = 0.015.
                            string str = ((lineCnt * SamplingInterval) / 1000d).ToString() + ",";
                            for (int chCnt = 0; chCnt < WriteData.Count; chCnt++)
                            {
                                str += WriteData[chCnt][lineCnt].ToString("f2") + ",";
                            }
                            sw.WriteLine(str);
                        }
                    }

                    // Goes back to the channel named in the combo box (channel 0 if the name is
                    // not found) and redraws it.
                    int index = ChannelList.IndexOf(ChannelCmbBox.Text);
                    sel_channel = (index >= 0) ? index : 0;
                    viewWaveMake = true;
                    FileChannelDataMake(sel_channel);
                }
            }
        }

        //計測データの読み込み
        private void MeasureOpenFunction()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = (string)FindResource("CS_CSV_Fileter");
            dialog.RestoreDirectory = true;
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.Multiselect = true;

            using (OpenFileDialog ofd = dialog)
            {
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileListBox.Items.Clear();
                    FileFullPathList.Clear();
                    ChannelCmbBox.Items.Clear();
                    int ReadUseCheckFlag = 0;

                    foreach (string sourceFilePath in ofd.FileNames)
                    {
                        FileFullPathList.Add(sourceFilePath);

                        CheckBox chk = new CheckBox();
                        chk.Content = Path.GetFileName(sourceFilePath);
                        chk.IsChecked = true;
                        chk.Click += new RoutedEventHandler(FileUseCheckChecked);
                        FileListBox.Items.Add(chk);
                        // OR-ing the masks lists a channel if any selected file contains it.
                        ReadUseCheckFlag |= UseChannelCheck(sourceFilePath);
                    }

                    for (int i = 0; i < 32; i++)
                    {
                        if ((ReadUseCheckFlag & (1 << i)) != 0)
                        {
                            ChannelCmbBox.Items.Add(ChannelList[i]);
                        }
                    }

                    if (ChannelCmbBox.Items.Count > 0)
                    {
                        // Selecting the first listed channel goes through
                        // ChannelCmbBox_SelectionChanged, which sets sel_channel to that channel.
                        ChannelCmbBox.SelectedIndex = 0;
                    }

                    SamplingInterval = 0;
                    FileChannelDataMake(sel_channel);
                }
            }
        }


        //モニターウェーブの保存
        private void MonitorWaveSaveFunction()
        {
            // An empty time field counts as 0 in the comparison. The question is asked only when
            // both fields hold values and the start is not before the end; answering No cancels
            // the save.
            decimal? st = EffectiveStartTime.Value;
            decimal? ed = EffectiveEndTime.Value;
            if (st.GetValueOrDefault() >= ed.GetValueOrDefault())
            {
                if (st.HasValue && ed.HasValue)
                {
                    if (MessageBox.Show((string)FindResource("WE_TimeRange_OK_NG"), "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = (string)FindResource("CS_CSV_Fileter");

            using (SaveFileDialog dialog = sfd)
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    getValue(sel_channel);

                    List<List<double>> WriteData = new List<List<double>>();

                    viewWaveMake = false;

                    bool[] header_label = new bool[32];
                    string headerlabel = "CH,";
                    string headerlabel_se = "se_Time,";
                    string headerlabel_st = "CH_Time,";
                    int size = 0;
                    SamplingInterval = 0;

                    for (int block = 0; block < 4; block++)
                    {
                        for (int channel = 0; channel < 8; channel++)
                        {
                            int sel_ch = (block * 8) + channel;
                            header_label[channel] = false;
                            FileChannelDataMake(sel_ch,false);
                            if (UpperLimitData.Count > 0)
                            {
                                if (UpperLimitData.Count > size)
                                {
                                    size = UpperLimitData.Count;
                                }
                                string str = $"CH{((block * 8) + channel + 1).ToString("00")}";
                                headerlabel_st += str + "_StartTime,EndTime,";
                                headerlabel += str + "_Upper,Lower,";
                                // The effective start and end times of each channel come from
                                // param, written with three decimals.
                                headerlabel_se += param[sel_ch].EffectiveStartTimeValue.ToString("0.000") + "," + param[sel_ch].EffectiveEndTimeValue.ToString("0.000") + ",";
                                header_label[channel] = true;
                                // The list objects can be stored directly: StandardDevTblSet and
                                // AllowedTimeStep replace UpperLimitData and LowerLimitData with
                                // new lists on every run, so later channels do not change them.
                                WriteData.Add(UpperLimitData);
                                WriteData.Add(LowerLimitData);
                            }
                        }
                    }


                    using (StreamWriter sw = new StreamWriter(dialog.FileName, false, Encoding.GetEncoding("Shift_JIS")))
                    {
                        sw.WriteLine("LimitWaveData");
                        sw.WriteLine(headerlabel_st);
                        sw.WriteLine(headerlabel_se);
                        sw.WriteLine(headerlabel);

                        for (int lineCnt = 0; lineCnt < size; lineCnt++)
                        {
                            // The time column is computed in decimal, so 250 samples at 4 ms gives
                            // exactly 1.000.
                            string str = ((decimal)(lineCnt * SamplingInterval) * 0.001M).ToString() + ",";
                            // WriteData holds upper and lower lists in pairs, one pair per written
                            // channel, so the loop steps by two.
                            for (int chCnt = 0; chCnt < WriteData.Count; chCnt += 2)
                            {
                                str += WriteData[chCnt][lineCnt].ToString("f2") + "," + WriteData[chCnt + 1][lineCnt].ToString("f2") + ",";
                            }
                            sw.WriteLine(str);
                        }
                    }

                    int index = ChannelList.IndexOf(ChannelCmbBox.Text);
                    sel_channel = (index >= 0) ? index : 0;
                    viewWaveMake = true;
                    // Redraws the selected channel without removing unreadable files from the
                    // list.
                    FileChannelDataMake(sel_channel, false);

                }
            }
        }

        /// <summary>
        /// Routes the file buttons by their Tag text. MonitorOpen and MonitorOverWrite do nothing.
        /// </summary>
        private void FileHandler(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Tag as string)
            {
                case "AverageSave":
                    AverageSaveFunction();
                    break;
                case "MeasureOpen":
                    MeasureOpenFunction();
                    break;
                case "MonitorOpen":
                    break;
                case "MonitorSave":
                    MonitorWaveSaveFunction();
                    break;
                case "MonitorOverWrite":
                    break;
                case "ChCopy":
                    // The source is the combo box's selected channel. It copies the settings
                    // stored in param[src_index], as last saved by getValue, into every channel
                    // flagged in the ChannelCopy dialog. The controls are not refreshed
                    // afterwards.
                    int src_index = ChannelList.IndexOf((string)ChannelCmbBox.Items[ChannelCmbBox.SelectedIndex]);
                    ChannelCopy chCopyWindow = new ChannelCopy(src_index);
                    chCopyWindow.ShowDialog();
                    for (int i = 0; i < 32; i++)
                    {
                        if (chCopyWindow.ch_copy_flag[i])
                        {
                            param[i].DeepCopy(param[src_index]);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Measure mode toggles on its own. Zoom and hand-pan exclude each other: checking one
        /// unchecks the other, and unchecking either returns the cursor to no mode.
        /// </summary>
        private void CursolChangeHandler(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = (ToggleButton)sender;
            switch (btn.Tag.ToString())
            {
                case "CursolMode_Measure":
                    editorWaveData.measureCursol(btn.IsChecked.Value);
                    break;
                case "CursolMode_Magnifier":
                    if (btn.IsChecked.Value)
                    {
                        CursolMode_Hand_chk.IsChecked = false;
                        editorWaveData.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_ZOOM);
                    }
                    else
                    {
                        editorWaveData.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_NONE);
                    }
                    break;
                case "CursolMode_Hand":
                    if (btn.IsChecked.Value)
                    {
                        CursolMode_Magnifier_chk.IsChecked = false;
                        editorWaveData.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_HAND_PAN);
                    }
                    else
                    {
                        editorWaveData.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_NONE);
                    }
                    break;
                default:
                    break;

            }

        }

        private void ViewFitHandler(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            double st = (double)EffectiveStartTime.Value.GetValueOrDefault();
            double ed = (double)EffectiveEndTime.Value.GetValueOrDefault();
            // An empty field counts as 0. Ignored unless end is after start. Fit Width changes only
            // the time axis. Fit also sets the vertical range from the display settings.
            if (ed <= st)
            {
                return;
            }
            switch (btn.Tag as string)
            {
                case "ViewFit_WidthOnly":
                    editorWaveData.AxisValueChange(st, ed);
                    break;
                case "ViewFit_Fit":
                    editorWaveData.AxisValueChange(st, ed, displaySettingValue.Graph0_Min, displaySettingValue.Graph0_Max);
                    break;
                default:
                    break;
            }
        }
        private void FileUseCheckChecked(object sender, RoutedEventArgs e)
        {
            // Schedules a recalculation about 100 ms later through the timer, so several quick
            // clicks recalculate only once.
            ChangeCounter = 10;
        }

        //標準偏差の計算
        public static void StandardDeviation(List<double> p_Values, out double Deviation)
        {
            // This is the population standard deviation, dividing by N. Example: {2, 4} has mean 3
            // and squared deviations 1 + 1 = 2, so 2 / 2 = 1 gives 1. The list must not be empty,
            // or Average throws.
            double avg = p_Values.Average();                // 平均値
            double Variance = 0;                               // 分散

            // 分散計算
            foreach (double value in p_Values)
            {
                Variance += (value - avg) * (value - avg);
            }
            Deviation = Math.Sqrt(Variance / (p_Values.Count()));      // 標準偏差
        }

        //標準偏差設定
        private void StandardDevTblSet(int sel_ch, List<List<double>> AllReadSensorData, List<bool> ReadFileUseFlg, out List<double> StandardDevUpData, out List<double> StandardDevDownData, List<double> SensorAvgData)
        {
            // For each sample index, gathers the values of the checked files that reach that
            // index. Each limit is the average plus or minus the larger of range factor × standard
            // deviation and the minimum offset.
            int count = SensorAvgData.Count();
            StandardDevUpData = new List<double>(count);
            StandardDevDownData = new List<double>(count);

            for (int i = 0; i < count; i++)
            {
                List<double> DataSet = new List<double>();
                for (int filecnt = 0; filecnt < AllReadSensorData.Count; filecnt++)
                {
                    if (ReadFileUseFlg[filecnt] && i < AllReadSensorData[filecnt].Count)
                    {
                        DataSet.Add(AllReadSensorData[filecnt][i]);
                    }
                }

                if (DataSet.Count > 0)
                {
                    // Example: average 100, deviation 5, range 0.2 and offset 3 give max(1.0, 3) =
                    // 3, so the upper limit is 103.
                    StandardDeviation(DataSet, out double deviationUp);
                    var deviationUp_list = new List<double>()
                    {
                        param[sel_ch].UpperPermissibleRange * deviationUp,
                        param[sel_ch].UpperMinimumOffsetValue
                    };

                    var UpAdd = SensorAvgData[i] + deviationUp_list.Max();
                    StandardDevUpData.Add(UpAdd);

                    // The same DataSet gives the same deviation as above; only the lower range
                    // factor and lower offset differ.
                    StandardDeviation(DataSet, out double deviationDown);
                    var deviationDown_list = new List<double>()
                    {
                        param[sel_ch].LowerPermissibleRange * deviationDown,
                        param[sel_ch].LowerMinimumOffsetValue
                    };
                    var DownAdd = SensorAvgData[i] - deviationDown_list.Max();
                    // The lower limit is clamped at 0. Example: average 2 minus a margin of 3
                    // gives 0, not -1.
                    StandardDevDownData.Add((DownAdd > 0) ? DownAdd : 0);
                }
            }
        }

        /// <summary>
        /// Builds the limit band for sel_ch from the current SensorData and DataUseFlag, then draws
        /// it when viewWaveMake is set.
        /// </summary>
        private void Deviation(int sel_ch)
        {
            AverageMake(sel_ch);


            //標準偏差を作成する
            StandardDevTblSet(sel_ch, SensorData, DataUseFlag, out UpperLimitData, out LowerLimitData, SensorAverage);
            // Order matters: each limit is smoothed first, and then widened to its maximum or
            // minimum over the allowed time.
            SmoothingStep(UpperLimitData, param[sel_ch].UpperSmoothValue);
            SmoothingStep(LowerLimitData, param[sel_ch].LowerSmoothValue);
            AllowedTimeStep(ref UpperLimitData, param[sel_ch].UpperAllowedTimeValue, true);
            AllowedTimeStep(ref LowerLimitData, param[sel_ch].LowerAllowedTimeValue, false);
            if (viewWaveMake)
            {
                editorWaveData.WaveMakeFromData(UpperLimitData, LowerLimitData, SensorAverage, SamplingInterval);
            }
        }

        /// <summary>
        /// Returns the largest (MaxMinFlg true) or smallest value within AllowedTimePoint samples
        /// on each side of NowPoint, with the window clipped to the list.
        /// </summary>
        private static double AllowedTimePointGet(List<double> SensorData, int NowPoint, int AllowedTimePoint, bool MaxMinFlg)
        {
            // Example: 10 samples, NowPoint 1 and AllowedTimePoint 3 give start 0 and end 4, so 5
            // values are compared.
            int start = NowPoint - AllowedTimePoint;
            start = (start < 0) ? 0 : start;

            int end = NowPoint + AllowedTimePoint;
            int lastIndex = SensorData.Count - 1;
            end = (end > lastIndex) ? lastIndex : end;
            double[] arr = new double[end - start + 1];

            SensorData.CopyTo(start, arr, 0, arr.Length);

            if (!MaxMinFlg)
            {
                return arr.Min();
            }
            else
            {
                return arr.Max();
            }
        }

        /// <summary>
        /// Replaces sourceData with a new list in which each sample is the max (upper limit) or min
        /// (lower limit) of its neighbourhood. The list is passed by ref because the caller's field
        /// must point to the new list.
        /// </summary>
        private void AllowedTimeStep(ref List<double> sourceData, int AllowedTimeValue, bool max_flag)
        {

            // Skipped when the allowed time is 0 or no interval is known, which also avoids
            // dividing by zero.
            if (AllowedTimeValue > 0 && SamplingInterval != 0)
            {
                // Integer division: 25 ms at 10 ms per sample gives 2 samples on each side. A time
                // shorter than one interval gives 0, which leaves the data unchanged.
                int AllowedTimePoint = AllowedTimeValue / SamplingInterval;
                double[] tmp = new double[sourceData.Count];

                for (int k = 0; k < sourceData.Count; k++)
                {
                    // Every window reads the unchanged sourceData, because the results go into tmp
                    // first.
                    tmp[k] = AllowedTimePointGet(sourceData, k, AllowedTimePoint, max_flag);
                }
                sourceData = new List<double>(tmp);
            }
        }

        /// <summary>
        /// Shows or hides each source wave by its check state, then averages the checked files
        /// sample by sample into SensorAverage and smooths the result.
        /// </summary>
        private void AverageMake(int sel_ch)
        {
            SensorAverage.Clear();
            List<int> count = new List<int>();
            for (int filecnt = 0; filecnt < SensorData.Count(); filecnt++)
            {
                editorWaveData.SourceWaveVisible(DataUseFlag[filecnt], filecnt);

                if (DataUseFlag[filecnt])
                {
                    count.Add(SensorData[filecnt].Count());
                }
            }

            // With no checked file, SensorAverage stays empty, and so do both limits built from
            // it.
            if (count.Count == 0)
            {
                return;
            }

            // The average is as long as the longest checked file; setting Capacity right after
            // Clear makes it that exact length, which the loop uses as its bound.
            SensorAverage.Capacity = count.Max();
            for (int i = 0; i < SensorAverage.Capacity; i++)
            {
                List<double> set = new List<double>();

                for (int filecnt = 0; filecnt < SensorData.Count(); filecnt++)
                {
                    if (DataUseFlag[filecnt])
                    {
                        if (i < SensorData[filecnt].Count())
                        {
                            set.Add(SensorData[filecnt][i]);
                        }
                    }
                }
                // Only the files long enough to have index i are averaged. Example: with files of
                // 3 and 5 samples, indexes 3 and 4 come from the longer file alone.
                SensorAverage.Add(set.Average());
            }

            SmoothingStep(SensorAverage, param[sel_ch].AvgSmoothSliderValue);
        }

        /// <summary>
        /// Moving average over 2*SmoothingCnt+1 samples, written back into SourceData in place.
        /// </summary>
        private static void SmoothingStep(List<double> SourceData, int SmoothingCnt)
        {

            if (SmoothingCnt == 0 || SourceData.Count == 0)
            {
                return;
            }

            double[] tmp = new double[SourceData.Count()];
            int LengthMax = SmoothingCnt * 2 + 1;

            // A ring buffer of window size, seeded with copies of the first sample. At first the
            // window mixes these copies with samples from SmoothingCnt+1 onward; from index
            // 2*SmoothingCnt+1 on, each output is the mean of the samples centred on it.
            double[] LengthCheck = Enumerable.Repeat(SourceData[0], LengthMax).ToArray();
            int LengthCnt = 0;
            for (int i = 0; i < tmp.Count(); i++)
            {
                double avg = LengthCheck.Average();
                tmp[i] = avg;
                SourceData[i] = avg;

                // The sample added is always ahead of i, so it has not yet been overwritten by the
                // in-place writes. Once st passes the end, the window stops changing, and the last
                // SmoothingCnt outputs repeat the mean of the final full window.
                int st = i + SmoothingCnt + 1;
                if (st < SourceData.Count())
                {
                    LengthCheck[LengthCnt] = SourceData[st];
                    if (++LengthCnt >= LengthCheck.Length)
                    {
                        LengthCnt = 0;
                    }
                }
            }
        }


        private void ValueChangeHandler()
        {
            // Starts or restarts the 10-tick countdown in DispatcherTimer_Tick.
            ChangeCounter = 10;
        }
        private void ValueChangeHandler(object sender, EventArgs e)
        {
            // Ignored while init_finalize is false, so values written by setValue or the
            // constructor do not trigger a recalculation.
            if (init_finalize)
            {
                ValueChangeHandler();
            }
        }

        private void ValueChangeHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Enter key schedules a recalculation.
            if (e.Key == Key.Return)
            {
                ValueChangeHandler();
            }
        }

        private void CloseHandler(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ValueChangeHandler(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // Spin events schedule a recalculation without checking init_finalize.
            ChangeCounter = 10;
        }

        //=====================================このフォームのリソース解放
        public void Dispose()
        {
            // Suppressing finalization keeps the finalizer from running the cleanup a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        //=====================================このフォームのメモリ解放
        protected virtual void Dispose(bool disposing)
        {
            // The timer is unhooked and stopped on both the Dispose and finalizer paths.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Tick -= DispatcherTimer_Tick;
                dispatcherTimer.Stop();
            }
            if (disposing)
            {
                // The graph object is managed, so it is disposed only on the Dispose path, not
                // from the finalizer.
                this.editorWaveData.Dispose();
            }
        }
        //=====================================デストラクタ
        ~MonitorWaveWindow()
        {
            // Runs cleanup without touching other managed objects.
            Dispose(false);
        }

        /// <summary>
        /// Callback from the graph: shows a hand cursor when its argument is true and an arrow
        /// otherwise.
        /// </summary>
        private void VirtualButtonChk(bool b)
        {
            if (b)
            {
                this.Cursor = Cursors.Hand;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }


        //WindowsDisplaySetingを変更しても、画面に送られるDPIの情報を送られなくなる問題を解決する
        [DllImport("shcore.dll")]
        static extern int SetProcessDpiAwareness(ProcessDPIAwareness value);

        /// <summary>
        /// Used in the Loaded handler in addition to the per-monitor setting made in the
        /// constructor.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();
        /// <summary>
        /// With a zero handle this returns a device context for the whole screen; ReleaseDC must
        /// free it, as the Loaded handler does.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        static extern IntPtr GetWindowDC(IntPtr hwnd);
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);


        /// <summary>
        /// Ratio of the current DPI to 96. It is static, so WndProc can update it, and it is shared
        /// by every instance of this window.
        /// </summary>
        static double pixel_ratio = 1;

        // WndProcのフック処理
        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_DPICHANGED carries the new X DPI in the low word of wParam and the Y DPI in the
            // high word.
            if (msg == WM_DPICHANGED)
            {
                int wParamInt = (int)wParam;
                //下位2バイトが横方向のDPI値。
                uint wParamUInt = (uint)wParamInt & 0xFFFF;
                // Example: a low word of 120 gives 120 / 96 = 1.25. The timer tick then passes it
                // to the graph.
                pixel_ratio = (double)wParamUInt / 96;
                Console.WriteLine("DPI Changed : " + string.Format(" pix : {0} , pixel_ratio {1}", wParamUInt,pixel_ratio));
            }
            // handled is left false, so WPF still processes the message itself.
            return IntPtr.Zero;
        }

    }
}
