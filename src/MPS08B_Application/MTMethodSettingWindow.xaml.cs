using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace MPS08B_Application
{
    /// <summary>
    /// MT法設定ウィンドウ。演算項目（グループ、チャネル、時間）を編集し、単位空間フォルダの CSV から
    /// グループごとの MT_Method_Class を作ります。MainWindow が1つだけ作り、何度も ShowDialog します。
    /// </summary>
    public partial class MTMethodSettingWindow : Window
    {
        /// <summary>
        /// Group numbers and channels are 0-31, as the 32 slots of MD_ResultData.MD_Value.
        /// </summary>
        private const int GROUP_MAX = 32;
        private const int CHANNEL_MAX = 32;
        /// <summary>
        /// Flash place of the unit space: a 4-byte length, then the same XML as the settings file.
        /// Chosen after the limit-wave area (0x90780000 + 8 * 0xEC000); the firmware must keep it free.
        /// </summary>
        private const uint MT_FlashAddress = 0x90F00000;
        private const uint MT_FlashSize = 0x100000;

        private MainWindow mainWindow;

        /// <summary>
        /// One row of the item grid: group and channel are shown 1-based, times as "100,200".
        /// </summary>
        public class ChannelRow
        {
            public int Group { get; set; } = 1;
            public int Channel { get; set; } = 1;
            public string Times { get; set; } = "";
        }
        private ObservableCollection<ChannelRow> rows = new ObservableCollection<ChannelRow>();

        /// <summary>
        /// The unit space in use. Replaced as a whole when it is made again, so the shot end never
        /// sees one half made.
        /// </summary>
        public MT_BaseData baseData { get; set; } = new MT_BaseData();
        /// <summary>
        /// Set before Close when the window is really to be closed; otherwise Closing only hides it.
        /// </summary>
        public bool TrueClose { get; set; }
        public string UnitSpaceDirectory
        {
            get { return UnitSpaceTxt.Text; }
            set { UnitSpaceTxt.Text = value; }
        }
        public string SettingsDirectory
        {
            get { return SettingsTxt.Text; }
            set { SettingsTxt.Text = value; }
        }
        // ProgressWindow polls these three while the unit space is read.
        public int FileN { get; set; }
        /// <summary>
        /// Files read so far; negative when the reading was stopped.
        /// </summary>
        public int FileCount { get; set; }
        public bool CancelFlag { get; set; }

        public MTMethodSettingWindow(MainWindow m)
        {
            InitializeComponent();
            mainWindow = m;
            ItemGrid.ItemsSource = rows;
            StatusTxt.Text = "MT_Disable";
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!TrueClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AddClick(object sender, RoutedEventArgs e)
        {
            ItemGrid.CommitEdit(DataGridEditingUnit.Row, true);
            rows.Add(new ChannelRow());
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            ItemGrid.CommitEdit(DataGridEditingUnit.Row, true);
            if (ItemGrid.SelectedItem is ChannelRow row)
            {
                rows.Remove(row);
            }
        }

        #region 演算項目

        /// <summary>
        /// Grid rows to the channel list, or null when a row is wrong or there is none.
        /// </summary>
        private List<MT_Channel> RowsToChannels()
        {
            ItemGrid.CommitEdit(DataGridEditingUnit.Row, true);
            var list = new List<MT_Channel>();
            foreach (var r in rows)
            {
                var times = new List<uint>();
                foreach (var s in (r.Times ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!uint.TryParse(s, out uint t)) return null;
                    times.Add(t);
                }
                if (r.Group < 1 || r.Group > GROUP_MAX || r.Channel < 1 || r.Channel > CHANNEL_MAX || times.Count == 0) return null;
                list.Add(new MT_Channel
                {
                    group_number = (byte)(r.Group - 1),
                    sel_ch = (byte)(r.Channel - 1),
                    measure_time = times.ToArray(),
                    group_ch_position = (ushort)list.Count(c => c.group_number == r.Group - 1),
                });
            }
            return list.Count == 0 ? null : list;
        }

        private void ChannelsToRows(List<MT_Channel> list)
        {
            rows.Clear();
            foreach (var c in list)
            {
                rows.Add(new ChannelRow { Group = c.group_number + 1, Channel = c.sel_ch + 1, Times = string.Join(",", c.measure_time ?? new uint[0]) });
            }
        }

        /// <summary>
        /// The settings file and the flash hold the unit space as made while the grid still shows
        /// its items; otherwise the grid's items alone.
        /// </summary>
        private byte[] ToXml(List<MT_Channel> list)
        {
            var items = new MT_BaseData { ChannelList = list };
            bool made = baseData.DataEnable && ToXml(items).SequenceEqual(ToXml(new MT_BaseData { ChannelList = baseData.ChannelList }));
            return ToXml(made ? baseData : items);
        }

        private static byte[] ToXml(MT_BaseData bd)
        {
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(typeof(MT_BaseData)).Serialize(ms, bd);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Puts a stored unit space in use: the rows follow its items, and its models are made
        /// again from the stored samples.
        /// </summary>
        private void UseStoredXml(byte[] xml)
        {
            MT_BaseData bd;
            using (var ms = new MemoryStream(xml))
            {
                bd = (MT_BaseData)new XmlSerializer(typeof(MT_BaseData)).Deserialize(ms);
            }
            ChannelsToRows(bd.ChannelList);
            // Items stored alone (DataEnable false) have no models.
            bool made = bd.DataEnable;
            bd.DataEnable = made && bd.GroupNumberList.Select(gn => bd.EachGroupData[gn])
                .Concat(bd.GroupCount > 1 ? new[] { bd.TotalGroupData } : new MT_Method_Class[0])
                .All(mt => { mt.MakeDiagnosisItems(); return mt.MakeCorrelation(); });
            SetBaseData(bd, made);
        }

        /// <summary>
        /// The unit space in use and the status shown; one made (or stored as made) that is not
        /// enabled gives the make error.
        /// </summary>
        private bool SetBaseData(MT_BaseData bd, bool made)
        {
            baseData = bd;
            StatusTxt.Text = bd.DataEnable ? "MT_Enable" : "MT_Disable";
            ResultButton.IsEnabled = bd.DataEnable;
            if (made && !bd.DataEnable) Message("MT_Msg_MakeError");
            return bd.DataEnable;
        }

        private void Message(string key)
        {
            MessageBox.Show((string)FindResource(key));
        }

        #endregion

        #region 単位空間

        /// <summary>
        /// Reads every item of one measurement CSV: the value at each item's time. The result is
        /// indexed by group number (null for unused groups), items in ChannelList order. Null when
        /// the file, a channel or a time is missing.
        /// </summary>
        private static GroupItems[] ReadItems(List<MT_Channel> list, string file)
        {
            try
            {
                var items = new GroupItems[GROUP_MAX];
                var waves = new List<double>[CHANNEL_MAX];
                var interval = new int[CHANNEL_MAX];
                var reader = new BaseData();
                foreach (var c in list)
                {
                    if (waves[c.sel_ch] == null)
                    {
                        waves[c.sel_ch] = reader.ReadWaveDataFile(file, c.sel_ch, out interval[c.sel_ch], out double span);
                        if (waves[c.sel_ch] == null || interval[c.sel_ch] <= 0) return null;
                    }
                    if (items[c.group_number] == null) items[c.group_number] = new GroupItems();
                    foreach (uint t in c.measure_time)
                    {
                        long index = t / interval[c.sel_ch];
                        if (index >= waves[c.sel_ch].Count) return null;
                        items[c.group_number].items.Add(new GroupItems.Item { Channel = c.sel_ch, Time = t, data = new[] { waves[c.sel_ch][(int)index] } });
                    }
                }
                return items;
            }
            catch
            {
                return null;
            }
        }

        private static double[] Values(GroupItems group)
        {
            return group.items.Select(i => i.data[0]).ToArray();
        }

        /// <summary>
        /// MD of each group (MD_Value[group number]) and their diagnosis; with more than one group
        /// the total model, whose items are the group MDs in GroupNumberList order, gives
        /// TotalMD_Value and TotalDiagnosis (otherwise NaN and null).
        /// </summary>
        private static MD_ResultData MakeResult(MT_BaseData bd, string file, GroupItems[] getData)
        {
            var result = new MD_ResultData { fileName = file, getData = getData };
            var mds = new double[bd.GroupCount];
            for (int gi = 0; gi < bd.GroupCount; gi++)
            {
                int gn = bd.GroupNumberList[gi];
                double[] values = Values(getData[gn]);
                bd.EachGroupData[gn].GetMDValue(out mds[gi], values);
                result.MD_Value[gn] = mds[gi];
                result.ItemDiagnosis[gn] = bd.EachGroupData[gn].ItemDiagnosis(values);
            }
            if (bd.GroupCount > 1)
            {
                bd.TotalGroupData.GetMDValue(out double total, mds);
                result.TotalMD_Value = total;
                result.TotalDiagnosis = bd.TotalGroupData.ItemDiagnosis(mds);
            }
            return result;
        }

        /// <summary>
        /// Builds the models from the read files. DataEnable is set only when every correlation
        /// (and its inverse) could be made.
        /// </summary>
        private static MT_BaseData MakeBaseData(List<MT_Channel> list, List<MD_ResultData> read)
        {
            var bd = new MT_BaseData { ChannelList = list };
            bd.GroupNumberList = list.Select(c => c.group_number).Distinct().OrderBy(g => g).ToArray();
            bd.GroupCount = bd.GroupNumberList.Length;
            bd.EachGroupData = new MT_Method_Class[GROUP_MAX];
            // One file gives no deviation.
            if (read.Count < 2) return bd;

            bool ok = true;
            foreach (int gn in bd.GroupNumberList)
            {
                var mt = new MT_Method_Class();
                int n = read[0].getData[gn].items.Count;
                mt.MT_Method_Class_Init(n);
                for (int i = 0; i < n; i++)
                {
                    mt.SampleDataSet(i, read.Select(r => r.getData[gn].items[i].data[0]).ToArray());
                }
                ok &= mt.MakeCorrelation();
                mt.MakeDiagnosisItems();
                bd.EachGroupData[gn] = mt;
            }
            if (!ok) return bd;

            if (bd.GroupCount > 1)
            {
                var total = new MT_Method_Class();
                total.MT_Method_Class_Init(bd.GroupCount);
                for (int gi = 0; gi < bd.GroupCount; gi++)
                {
                    var mt = bd.EachGroupData[bd.GroupNumberList[gi]];
                    total.SampleDataSet(gi, read.Select(r => { mt.GetMDValue(out double md, Values(r.getData[bd.GroupNumberList[gi]])); return md; }).ToArray());
                }
                ok = total.MakeCorrelation();
                total.MakeDiagnosisItems();
                bd.TotalGroupData = total;
                if (!ok) return bd;
            }

            bd.Sample_Data = read.Select(r => MakeResult(bd, r.fileName, r.getData)).ToList();
            bd.DataEnable = true;
            return bd;
        }

        /// <summary>
        /// Reads every CSV of UnitSpaceDirectory with ProgressWindow shown, and makes the unit space.
        /// Returns DataEnable; false also when stopped or when there is nothing to read.
        /// </summary>
        private bool MakeUnitSpace(List<MT_Channel> list)
        {
            string[] files;
            try
            {
                files = Directory.GetFiles(UnitSpaceDirectory, "*.csv");
            }
            catch
            {
                files = new string[0];
            }
            if (files.Length == 0)
            {
                Message("MT_Msg_NoCsv");
                return false;
            }

            CancelFlag = false;
            FileCount = 0;
            FileN = files.Length;
            var read = new List<MD_ResultData>();
            var task = Task.Run(() =>
            {
                foreach (var file in files)
                {
                    if (CancelFlag)
                    {
                        FileCount = -1;
                        return;
                    }
                    var items = ReadItems(list, file);
                    if (items != null) read.Add(new MD_ResultData { fileName = file, getData = items });
                    FileCount++;
                }
            });
            new ProgressWindow(this).ShowDialog();
            task.Wait();
            if (CancelFlag) return false;

            return SetBaseData(MakeBaseData(list, read), true);
        }

        /// <summary>
        /// Shows the unit space; when files were deleted there, makes it again from the files left.
        /// </summary>
        private void ShowResult()
        {
            while (baseData.DataEnable)
            {
                var window = new MTResultDataWidow(baseData, baseData.Sample_Data, true) { Owner = this };
                window.ShowDialog();
                if (!window.FileDeleteFlag || !MakeUnitSpace(baseData.ChannelList)) break;
            }
        }

        private void MakeUnitSpaceClick(object sender, RoutedEventArgs e)
        {
            var list = RowsToChannels();
            if (list == null)
            {
                Message("MT_Msg_ItemError");
                return;
            }
            if (MakeUnitSpace(list)) ShowResult();
        }

        private void ResultClick(object sender, RoutedEventArgs e)
        {
            ShowResult();
        }

        /// <summary>
        /// MD values and diagnosis of one measurement CSV against the unit space. Null when MT is
        /// not enabled or the file cannot be read (it may already be deleted at shot end).
        /// </summary>
        public MD_ResultData getMD_Result(string csv)
        {
            MT_BaseData bd = baseData;
            if (!bd.DataEnable) return null;
            GroupItems[] items = ReadItems(bd.ChannelList, csv);
            if (items == null) return null;
            return MakeResult(bd, csv, items);
        }

        #endregion

        #region 保存・読込

        private string SettingsFullPath()
        {
            return string.IsNullOrEmpty(SettingsDirectory) ? "" : Path.GetFullPath(SettingsDirectory);
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            var list = RowsToChannels();
            if (list == null)
            {
                Message("MT_Msg_ItemError");
                return;
            }
            var dialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml", InitialDirectory = SettingsFullPath() };
            if (dialog.ShowDialog(this) == true)
            {
                try
                {
                    File.WriteAllBytes(dialog.FileName, ToXml(list));
                }
                catch
                {
                    Message("CS_NoSave");
                }
            }
        }

        private void LoadClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "XML (*.xml)|*.xml", InitialDirectory = SettingsFullPath() };
            if (dialog.ShowDialog(this) == true)
            {
                try
                {
                    UseStoredXml(File.ReadAllBytes(dialog.FileName));
                }
                catch
                {
                    Message("MT_Msg_ReadError");
                }
            }
        }

        /// <summary>
        /// Writes the settings-file XML to the controller flash, after its length, so the controller
        /// judges each shot by the same unit space.
        /// </summary>
        private void MPS_FileWriteClick(object sender, RoutedEventArgs e)
        {
            var list = RowsToChannels();
            if (list == null)
            {
                Message("MT_Msg_ItemError");
                return;
            }
            byte[] xml = ToXml(list);
            byte[] data = BitConverter.GetBytes((uint)xml.Length).Concat(xml).ToArray();
            Message(mainWindow.QSPIFlashDataRegist(MT_FlashAddress, data) ? "MT_Msg_Done" : "MT_Msg_CommError");
        }

        private void MPS_FileReadClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The replies come in whole blocks: only the asked length is used.
                byte[] head = mainWindow.SpecialDataRead(MT_FlashAddress, 4).ToArray();
                if (head.Length < 4)
                {
                    Message("MT_Msg_CommError");
                    return;
                }
                uint length = BitConverter.ToUInt32(head, 0);
                // An erased flash reads 0xFFFFFFFF.
                if (length == 0 || length > MT_FlashSize - 4)
                {
                    Message("MT_Msg_ReadError");
                    return;
                }
                byte[] xml = mainWindow.SpecialDataRead(MT_FlashAddress + 4, length).Take((int)length).ToArray();
                UseStoredXml(xml);
            }
            catch
            {
                Message("MT_Msg_ReadError");
            }
        }

        #endregion
    }
}
