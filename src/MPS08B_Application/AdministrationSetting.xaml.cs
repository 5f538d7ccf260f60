/*
 * Runs an administration settings dialog that edits a shared Data object. Window_Loaded fills the
 * controls from settingData, so the caller must assign settingData before the window loads. The OK
 * button or the Return key sets CloseResult, and Window_Closing then copies the controls back into
 * settingData. Any other close leaves settingData untouched. SaveDirButtonHandler fills the
 * directory boxes through a folder picker, and SaveScreenCheckClick keeps the three screen-saving
 * checkboxes consistent.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MPS08B_Application
{
    /// <summary>
    /// AdministrationSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class AdministrationSetting : Window
    {
        // 回転量設定が要求されたか.
        public bool RotateSetFlag { set; get; }

        /// <summary>
        /// Holds the values the dialog shows and edits. The caller may replace it before showing
        /// the window and reads it back after close.
        /// </summary>
        public Data settingData = new Data();

        /// <summary>
        /// The nine resource strings fill both combo boxes in a fixed order, so a stored
        /// TypicalValueSetting index refers to a position in this array (0 is the peak entry, 8 the
        /// eject-peak entry).
        /// </summary>
        public AdministrationSetting()
        {
            InitializeComponent();
            string[] type = new string[9] {
                (string)this.FindResource("VL_N00_Peak"),
                (string)this.FindResource("VL_N01_Integral"),
                (string)this.FindResource("VL_N02_PeakTime"),
                (string)this.FindResource("VL_N03_PeakIntegral"),
                (string)this.FindResource("VL_N04_tPoint"),
                (string)this.FindResource("VL_N05_SectionAverage"),
                (string)this.FindResource("VL_N06_SectionIntegral1"),
                (string)this.FindResource("VL_N07_SectionIntegral2"),
                (string)this.FindResource("VL_N08_EjectPeak")
            };
            this.TypicalValueSetting_0_Combobox.ItemsSource = type;
            this.TypicalValueSetting_1_Combobox.ItemsSource = type;
        }

        /// <summary>
        /// The Tag of the pressed button picks which text box receives the chosen folder. A tag
        /// that matches no case falls back to the data directory box.
        /// </summary>
        private void SaveDirButtonHandler(object sender, RoutedEventArgs e)
        {
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.InitialDirectory = Environment.CurrentDirectory;
                TextBox targetTxt = this.DataDirTxt;
                string tag = ((Button)sender).Tag as string;
                switch (tag)
                {
                    case "Data": targetTxt = this.DataDirTxt; break;
                    case "MT_Settings": targetTxt = this.MT_SettingsTxt; break;
                    case "MT_UnitSpace": targetTxt = this.MT_UnitSpaceTxt; break;
                    case "FileSettings": targetTxt = this.FileSettings; break;

                }
                // A text box holding a relative path is resolved against the current directory, so
                // the picker opens at the folder already configured. Otherwise it opens at the
                // current directory.
                if (Directory.Exists(targetTxt.Text))
                {
                    dialog.InitialDirectory = Path.GetFullPath(targetTxt.Text);
                }



                dialog.IsFolderPicker = true;
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    string add_DirectoryName = dialog.FileName;
                    string current_Directory = Environment.CurrentDirectory + "\\";
                    // A folder under the current directory is stored relative to it. For example,
                    // with current directory C:\Work, picking C:\Work\Logs\Day stores "Logs\Day".
                    // A folder elsewhere is stored as a full path.
                    if (add_DirectoryName.StartsWith(current_Directory))
                    {
                        targetTxt.Text = add_DirectoryName.Substring(current_Directory.Length);
                    }
                    else
                    {
                        targetTxt.Text = add_DirectoryName;
                    }
                }
            }
            // Returns focus to this window after the modal picker closes.
            this.Focus();
        }

        /// <summary>
        /// Set only by the OK button or the Return key. It decides whether Window_Closing writes
        /// the edits into settingData.
        /// </summary>
        public bool CloseResult { set; get; }
        private void CloseHandler(object sender, RoutedEventArgs e)
        {
            if ((string)((Button)sender).Tag == "OK") this.CloseResult = true;
            this.Close();
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    this.CloseResult = true;
                    this.Close();
                    break;
                case Key.Escape:
                    this.Close();
                    break;

            }
        }
        /// <summary>
        /// Every close path (button, key or title bar) passes through here. With CloseResult false,
        /// settingData keeps the values it had before the dialog opened.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.CloseResult)
            {
                // IP_3 holds the first octet, so the fields are joined from high to low. A cleared
                // field keeps the previous address.
                if (IP_3.Value.HasValue && IP_2.Value.HasValue && IP_1.Value.HasValue && IP_0.Value.HasValue)
                    settingData.IP_address = IP_3.Value.ToString() + "." + IP_2.Value.ToString() + "." + IP_1.Value.ToString() + "." + IP_0.Value.ToString();
                settingData.DataDirectory = DataDirTxt.Text;
                settingData.MT_SettingsDirectory = MT_SettingsTxt.Text;
                settingData.MT_UnitSpaceDirectory = MT_UnitSpaceTxt.Text;
                settingData.FileSettingsDirectory = FileSettings.Text;
                // Value is a nullable decimal. A cleared field keeps the previous value, and the
                // cast to int drops any fraction.
                settingData.SpaceValue = (int)SpaceDecimal.Value.GetValueOrDefault(settingData.SpaceValue);
                settingData.rotateHour = (int)rotateHourDec.Value.GetValueOrDefault(settingData.rotateHour);
                settingData.RotateMinute = (int)RotateMinuteDec.Value.GetValueOrDefault(settingData.RotateMinute);
                settingData.Password = PasswordTxt.Text;
                settingData.QuickStartEnable = QuckStartEnableCheck.IsChecked.Value;
                settingData.QuickStartFileName = QuickStartFileNameTxt.Text;
                settingData.SaveData_All = SaveData_All_Check.IsChecked.Value;
                settingData.SaveData_Alarm = SaveData_Alarm_Check.IsChecked.Value;
                settingData.SaveData_Interval = SaveData_Interval_Check.IsChecked.Value;
                settingData.SaveScreen_All = SaveScreen_All_Check.IsChecked.Value;
                settingData.SaveScreen_Alarm = SaveScreen_Alarm_Check.IsChecked.Value;
                settingData.SaveScreen_Interval = SaveScreen_Interval_Check.IsChecked.Value;
                int SD_intTime;
                // Text that is not a whole number keeps the previous interval time instead of
                // failing.
                if (int.TryParse(SaveData_IntervalTimeTxt.Text, out SD_intTime))
                {
                    settingData.SaveData_IntervalTime = SD_intTime;
                }
                // These indexes follow the order of the array built in the constructor. A combo
                // box with nothing selected yields -1.
                settingData.TypicalValueSetting_0 = this.TypicalValueSetting_0_Combobox.SelectedIndex;
                settingData.TypicalValueSetting_1 = this.TypicalValueSetting_1_Combobox.SelectedIndex;
                settingData.TimeSetShotCompleteFlag = TimeSetShotComplete.IsChecked.Value;
                this.settingData.AlarmChannelDisplay = AlarmChannelDisplay.IsChecked.Value;
            }
        }
        /// <summary>
        /// Plain settings container whose initializers are the values used when no saved settings
        /// replace them.
        /// </summary>
        public class Data
        {
            public string IP_address { set; get; } = "192.168.2.3";
            public string DataDirectory { set; get; } = "MMS_DATA";
            public string FileSettingsDirectory { set; get; } = "Settings";
            public string MT_UnitSpaceDirectory { set; get; } = "MT_UnitSpace";
            public string MT_SettingsDirectory { set; get; } = "MT_Settings";
            public int SpaceValue { set; get; } = 10;
            public int rotateHour { get; set; }
            public int RotateMinute { get; set; }
            public string Password { set; get; } = "";
            public bool QuickStartEnable { set; get; } = true;
            public string QuickStartFileName { set; get; } = "setting";
            public bool SaveData_All { set; get; } = true;
            public bool SaveData_Alarm { set; get; } = false;
            public bool SaveData_Interval { set; get; } = false;
            public int SaveData_IntervalTime { set; get; } = 10;
            public bool SaveScreen_All { set; get; } = false;
            public bool SaveScreen_Alarm { set; get; } = false;
            public bool SaveScreen_Interval { set; get; } = false;
            public int TypicalValueSetting_0 { set; get; } = 0;
            public int TypicalValueSetting_1 { set; get; } = 1;
            public bool TimeSetShotCompleteFlag { get; set; } = true;
            /// <summary>
            /// A public field, unlike the properties around it. The dialog reads and writes it the
            /// same way.
            /// </summary>
            public bool AlarmChannelDisplay = true;
            /// <summary>
            /// Forty entries each, with "-" as the initial name. This dialog neither shows nor
            /// edits these arrays.
            /// </summary>
            public string[] InputPortName = new string[40] { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
            public string[] OutputPortName = new string[40] { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataDirTxt.Text = this.settingData.DataDirectory;
            this.FileSettings.Text = this.settingData.FileSettingsDirectory;
            this.MT_SettingsTxt.Text = this.settingData.MT_SettingsDirectory;
            this.MT_UnitSpaceTxt.Text = this.settingData.MT_UnitSpaceDirectory;
            // The first dotted part goes to IP_3 and the last to IP_0, matching the order
            // Window_Closing joins them in. With fewer than four parts, the IP fields keep their
            // XAML values.
            string[] iparray = this.settingData.IP_address.Split('.');
            if (iparray.Length >= 4)
            {
                this.IP_3.Value = byte.Parse(iparray[0]);
                this.IP_2.Value = byte.Parse(iparray[1]);
                this.IP_1.Value = byte.Parse(iparray[2]);
                this.IP_0.Value = byte.Parse(iparray[3]);
            }

            this.SpaceDecimal.Value = settingData.SpaceValue;
            this.rotateHourDec.Value = settingData.rotateHour;
            this.RotateMinuteDec.Value = settingData.RotateMinute;
            this.PasswordTxt.Text = settingData.Password;
            this.QuckStartEnableCheck.IsChecked = settingData.QuickStartEnable;
            this.QuickStartFileNameTxt.Text = settingData.QuickStartFileName;
            this.SaveData_Alarm_Check.IsChecked = settingData.SaveData_Alarm;
            this.SaveData_All_Check.IsChecked = settingData.SaveData_All;
            this.SaveData_Interval_Check.IsChecked = settingData.SaveData_Interval;
            this.SaveData_IntervalTimeTxt.Text = settingData.SaveData_IntervalTime.ToString();
            this.SaveScreen_All_Check.IsChecked = settingData.SaveScreen_All;
            this.SaveScreen_Alarm_Check.IsChecked = settingData.SaveScreen_Alarm;
            this.SaveScreen_Interval_Check.IsChecked = settingData.SaveScreen_Interval;
            this.TypicalValueSetting_0_Combobox.SelectedIndex = settingData.TypicalValueSetting_0;
            this.TypicalValueSetting_1_Combobox.SelectedIndex = settingData.TypicalValueSetting_1;
            this.TimeSetShotComplete.IsChecked = this.settingData.TimeSetShotCompleteFlag;
            this.AlarmChannelDisplay.IsChecked = this.settingData.AlarmChannelDisplay;
            // Called with null arguments to apply the enable rules to the loaded checkbox states;
            // the handler ignores its parameters.
            SaveScreenCheckClick(null, null);
        }
        /// <summary>
        /// Only sets the flag; nothing in this class clears it, so it stays true for the rest of
        /// this window's life once set.
        /// </summary>
        private void RotateSetHandler(object sender, RoutedEventArgs e)
        {
            this.RotateSetFlag = true;
        }

        /// <summary>
        /// Checking All disables Alarm and Interval, and checking either of those disables All. A
        /// disabled box keeps its checked state and is still saved on close.
        /// </summary>
        private void SaveScreenCheckClick(object sender, RoutedEventArgs e)
        {
            bool chk_all = this.SaveScreen_All_Check.IsChecked.GetValueOrDefault();
            bool chk_alarm = this.SaveScreen_Alarm_Check.IsChecked.GetValueOrDefault();
            bool chk_inter = this.SaveScreen_Interval_Check.IsChecked.GetValueOrDefault();
            this.SaveScreen_Alarm_Check.IsEnabled = (!chk_all);
            this.SaveScreen_Interval_Check.IsEnabled = (!chk_all);
            this.SaveScreen_All_Check.IsEnabled = (!chk_alarm && !chk_inter);
        }

    }
}
