/*
 * Four-page wizard that edits measurement settings for 32 sensor channels, held as four FileData
 * records of eight channels each, all given the same file name. The constructor builds the
 * sampling choices, one sensor_sense editor per channel in the sense grids and one row of summary
 * TextBlocks per channel in the SenserGrid grids, then ItemSet copies the FileData values into the
 * controls. Next and Back move now_page; reaching the last page fills the summary, and pressing
 * Next there runs ItemGet to write the controls back into fileData, sets result to true and
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using static MPS08B_Application.MPSDataClass;
using static MPS08B_Application.SettingsWindow;

namespace MPS08B_Application
{
    /// <summary>
    /// SettingQuickWindow 繧ク縺ョ謠丞・譁・Ο繧ク繝・け
    /// </summary>
    public partial class SettingQuickWindow : Window
    {
        /// <summary>
        /// True only after the wizard is finished from its last page; closing any other way leaves
        /// it false.
        /// </summary>
        public bool result { get; private set; }
        private List<Grid> pageList = new List<Grid>();

        // 繧オ繝ウ繝励Μ繝ウ繧ー髢馴囿钚ク諡ャ
        private ObservableCollection<SamplingClass> SamplingBoxItem = new ObservableCollection<SamplingClass>();

        // 繧シ繝壹せ縺ョ鬘樔264・・
        public ModuleClass.FileData[] fileData { get; set; } = new ModuleClass.FileData[4];
        /// <summary>
        /// Editors for channels 0 to 31; channel ch sits in group ch/8 at row ch%8.
        /// </summary>
        sensor_sense[] sensor_Senses = new sensor_sense[32];

        List<Grid> senserGrid = new List<Grid>();
        /// <summary>
        /// Summary cells shown on the last page, indexed like sensor_Senses.
        /// </summary>
        SensorTextBlock[] sensorTextBlock = new SensorTextBlock[32];
        private class SensorTextBlock
        {
            public TextBlock SensorType;
            public TextBlock SensorVal;
            public TextBlock SensorHosei;
            public TextBlock Shape;

            /// <summary>
            /// ch is the row within one group of eight; cells go to row ch+1 and columns 1 to 4, so
            /// row 0 and column 0 stay free of these cells.
            /// </summary>
            public SensorTextBlock(int ch)
            {
                // 繧ュ繝・け荳崎・縺ォ縺吶ｋ
                SensorType = new TextBlock{HorizontalAlignment = HorizontalAlignment.Center};
                SensorType.SetValue(Grid.ColumnProperty, 1);
                SensorType.SetValue(Grid.RowProperty, ch+1);

                // 繧ュ繝・け豈碑ｼ・
                SensorVal = new TextBlock{HorizontalAlignment = HorizontalAlignment.Center};
                SensorVal.SetValue(Grid.ColumnProperty, 2);
                SensorVal.SetValue(Grid.RowProperty, ch+1);

                SensorHosei = new TextBlock{HorizontalAlignment = HorizontalAlignment.Center};
                SensorHosei.SetValue(Grid.ColumnProperty, 3);
                SensorHosei.SetValue(Grid.RowProperty, ch+1);

                Shape = new TextBlock{HorizontalAlignment = HorizontalAlignment.Center};
                Shape.SetValue(Grid.ColumnProperty, 4);
                Shape.SetValue(Grid.RowProperty, ch+1);
            }
        }

        public SettingQuickWindow(string fileName)
        {
            InitializeComponent();
            pageList.Add(Page00);
            pageList.Add(Page01);
            pageList.Add(Page02);
            pageList.Add(Page03);

            senserGrid.Add(SenserGrid00);
            senserGrid.Add(SenserGrid01);
            senserGrid.Add(SenserGrid02);
            senserGrid.Add(SenserGrid03);

            SamplingBoxItem.Add(new SamplingClass() { val = 1, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 2, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 5, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 10, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 20, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 50, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 100, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 200, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 500, unit = "ms" });
            SamplingBoxItem.Add(new SamplingClass() { val = 1000, unit = "ms" });
            SamplingIntervalBox.ItemsSource = this.SamplingBoxItem;

            for (int i = 0; i < 4; i++) {
                fileData[i] = new ModuleClass.FileData();
                fileData[i].file_name = fileName;

                // Group i's editors go into grid i, at row j.
                Grid[] grids = new Grid[4] { sense_grid00, sense_grid01, sense_grid02, sense_grid03 };
                for (int j = 0; j < 8; j++)
                {
                    int ch = j + (8 * i);
                    sensor_Senses[ch] = new sensor_sense(j, grids[i]);
                    // Numbers channels from one with two digits: ch 0 gives CH01, ch 31 gives
                    // CH32.
                    sensor_Senses[ch].ChannelName.Text = "CH" + (ch + 1).ToString("00");
                }
            }
            for (int i = 0; i < 4; i++)
            {
                // Attaches the summary cells for group i to the matching SenserGrid.
                Grid grid = senserGrid[i];
                for (int j = 0; j < 8; j++)
                {
                    int ch = j + (8 * i);
                    sensorTextBlock[ch] = new SensorTextBlock(j);
                    SensorTextBlock row = sensorTextBlock[ch];
                    grid.Children.Add(row.SensorType);
                    grid.Children.Add(row.SensorVal);
                    grid.Children.Add(row.SensorHosei);
                    grid.Children.Add(row.Shape);
                }
            }

            // Needs fileData and sensor_Senses filled first; at this point it reads the freshly
            // created FileData objects.
            ItemSet();
        }

        // 現在の設定状態を更新
        private void ItemSet()
        {
            // Time and sampling come from the first record only; ItemGet writes the same values
            // into all four.
            FILE_INFO fileInfo = fileData[0].file_info;
            // 計測時間
            MeasuringTimeVal.Value = (decimal)fileInfo.measuringTime / 1000;

            // サンプリング間隔
            for (int i = 0; i < SamplingBoxItem.Count; i++)
            {
                // With no matching choice the selection is left as it is.
                if (SamplingBoxItem[i].val == fileInfo.samplingTime)
                {
                    SamplingIntervalBox.SelectedIndex = i;
                }
            }

            for (int i = 0; i < 32; i++) {
                // Channel 13, for example, reads record 1, slot 5.
                int fIndex = i / 8;
                int index = i % 8;
                CMD_CH_Setting fItem = fileData[fIndex].channel_setting[index];
                sensor_sense oItem = sensor_Senses[i];

                for (int j = 0; j < oItem.SenseType.Items.Count; j++)
                {
                    if (oItem.getKeyCode(oItem.SenseType.Items[j]) == fItem.sensor.Type)
                    {
                        
                        oItem.SenseType.SelectedIndex = j;
                    }
                }

                oItem.SenseVal.Value = fItem.sensor.Sensitivity;
                float val = 0.0975f;
                // Picks the first list index whose threshold the factor exceeds; thresholds start
                // at 0.0975 and drop by 0.005, halfway between the steps ItemGet writes (0.1,
                // 0.095, ...). A factor of 0.09 fails at 0.0975 and 0.0925, passes at 0.0875 and
                // picks index 2, which ItemGet turns back into 0.09. If none passes, the selection
                // is unchanged.
                for (int j = 0; j < oItem.SenseHosei.Items.Count; j++)
                {
                    if(fItem.sensor.CorrectionFactor > val)
                    {
                        oItem.SenseHosei.SelectedIndex = j;
                        break;
                    }
                    val -= 0.005f;
                }
                // The stored shape value is used directly as the list index.
                oItem.Shape.SelectedIndex = (int)fItem.sensor.Shape.shape;
                oItem.Diameter.Value = (decimal)fItem.sensor.Shape.RoundDiameter;
                oItem.Width.Value = (decimal)fItem.sensor.Shape.RectWidth;
                oItem.Height.Value = (decimal)fItem.sensor.Shape.RectHeight;
                oItem.Area.Value = (decimal)fItem.sensor.Shape.Area;
            }
        }

        // 設定の書き込み
        private void ItemGet()
        {
            const int msCoef = 100;
            // 計測時間
            for (int f = 0; f < 4; f++) { 
                // This local shadows the fileData property inside the loop.
                ModuleClass.FileData fileData = this.fileData[f];
                if (MeasuringTimeVal.Value != null)
                {
                    // Seconds to milliseconds in 10 ms steps: 1.234 s gives 123.4, truncated to
                    // 123, then 1230 ms.
                    uint ms = (uint)((MeasuringTimeVal.Value ?? 0) * msCoef) * 10;
                    // The result is clamped to the range 100 ms through 120000000 ms.
                    if (ms <= 100)
                    {
                        ms = 100;
                    }
                    else if (ms > 120000000)
                    {
                        ms = 120000000;
                    }
                    fileData.file_info.measuringTime = ms;
                }
                // サンプリング間隔
    	        fileData.file_info.samplingTime = SamplingBoxItem[SamplingIntervalBox.SelectedIndex].val;

                // Record f takes channels 8f to 8f+7, stored at slots 0 to 7.
                for (int i = (0 + (8 * f)); i < (8 + (8 * f)); i++)
                {
                    int ch = i % 8;
                    sensor_sense sItem = sensor_Senses[i];

                    // タイプ
                    fileData.channel_setting[ch].sensor.Type = sItem.getKeyCode(sItem.SenseType.SelectedItem);

                    // 感度
                    if(sItem.SenseVal.Value != null)
                    {
                        // Only reached for a non-empty field, so an empty one keeps the stored
                        // sensitivity; the shape sizes below follow the same rule.
                        fileData.channel_setting[ch].sensor.Sensitivity = (ushort)(sItem.SenseVal.Value ?? 0);
                    }

                    // 補正係数
                    fileData.channel_setting[ch].sensor.CorrectionFactor = 0.1f - 0.005f * sItem.SenseHosei.SelectedIndex;

                    // 形状
                    fileData.channel_setting[ch].sensor.Shape.shape = (uint)sItem.Shape.SelectedIndex;

                    if(sItem.Diameter.Value != null)
                    {
                        fileData.channel_setting[ch].sensor.Shape.RoundDiameter = (float)(sItem.Diameter.Value ?? 0);
                    }
                    if (sItem.Width.Value != null)
                    {
                        fileData.channel_setting[ch].sensor.Shape.RectWidth = (float)(sItem.Width.Value ?? 0);
                    }
                    if (sItem.Height.Value != null)
                    {
                        fileData.channel_setting[ch].sensor.Shape.RectHeight = (float)(sItem.Height.Value ?? 0);
                    }
                    if (sItem.Area.Value != null)
                    {
                        fileData.channel_setting[ch].sensor.Shape.Area = (float)(sItem.Area.Value ?? 0);
                    }
                }
            }
        }


        /// <summary>
        /// Index into pageList of the visible page; starts at 0.
        /// </summary>
        private int now_page { get; set; }

        private void BackBtnHandler(object sender, RoutedEventArgs e)
        {
            // Back stops at the first page.
            if (now_page > 0) now_page--;
            ViewPageSelect(now_page);
        }
        private void NextBtnHandler(object sender, RoutedEventArgs e)
        {
            now_page++;
            // Next on the last page (index 3) finishes: the controls are written back and the
            // window closes.
            if (now_page >= pageList.Count)
            {
                result = true;
                // 設定の書き込み
                ItemGet();
                Close();
            }
            else if (now_page == pageList.Count - 1) 
            {
                // View Update
                MeasuringTimeValTxt.Text = MeasuringTimeVal.Text;
                // Shows the selected choice's value with an ms suffix.
                SamplingIntervalTxt.Text = ((SamplingClass)SamplingIntervalBox.SelectedItem).val.ToString() + "ms";
                FileNameTxt.Text = fileData[0].file_name;
                for (int i = 0; i < 32; i++) {
                    sensor_sense sItem = sensor_Senses[i];
                    SensorTextBlock Sensor = sensorTextBlock[i];
                    // The summary is refilled on every arrival at the last page, so edits made
                    // after going Back are reflected.
                    Sensor.SensorType.Text = sItem.getKeyCode(sItem.SenseType.SelectedItem).ToString();
                    Sensor.SensorVal.Text = sItem.SenseVal.Text;
                    // The correction factor is shown through the same getKeyCode lookup used for
                    // the sensor type.
                    Sensor.SensorHosei.Text = sItem.getKeyCode(sItem.SenseHosei.SelectedItem).ToString();
                    Sensor.Shape.Text = sItem.Shape.Text;
                }
            }
            ViewPageSelect(now_page);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only page 0 is shown at start.
            ViewPageSelect(now_page);
        }

        private void ViewPageSelect(int page_num)
        {
            for(int i = 0; i < pageList.Count; i++)
            {
                // Hidden rather than Collapsed, so the other pages keep their layout space.
                pageList[i].Visibility = (i == page_num) ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }

    public class SamplingClass
    {
        /// <summary>
        /// Sampling interval in milliseconds, matched against samplingTime in ItemSet and written
        /// back to it in ItemGet.
        /// </summary>
        public uint val { get; set; }
        public string unit { get; set; }
    }
}
