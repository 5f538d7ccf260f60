/*
 * Lets the user edit display settings in a dialog that works on the DisplaySettingValue instance
 * assigned before the window loads. Window_Loaded copies each value into its control.
 * Window_Closing writes the controls back into that same object only when the dialog was confirmed
 * by the "OK"-tagged button or the Return key. Closing any other way leaves the object as it was,
 * and OverWriteChangeFlag records whether the overwrite count changed.
 */
using System.Windows;
using System.Windows.Input;

namespace MPS08B_Application
{
    /// <summary>
    /// DisplaySetting.xaml の相互作用ロジック
    /// </summary>
    public partial class DisplaySetting : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads it without a null
        /// check.
        /// </summary>
        public DisplaySettingValue displaySettingValue { get; set; }
        /// <summary>
        /// Only ever set to true here, and only when a confirmed close changes OverWriteTimes.
        /// </summary>
        public bool OverWriteChangeFlag = false;
        /// <summary>
        /// Holds the overwrite count as loaded, so Window_Closing can tell whether the user changed
        /// it.
        /// </summary>
        private int OverWriteChangeBackup;
        /// <summary>
        /// Stays false unless the OK button or Return is used, so Escape, Cancel or the title-bar
        /// close discard every edit.
        /// </summary>
        bool final_OK = false;

        public DisplaySetting()
        {
            InitializeComponent();

            // Both graph boxes get the same five presets. Window_Closing parses each box's Text
            // rather than its selected item.
            string[] Max = { "25", "50", "100", "200", "400" };
            for (int i = 0; i < Max.Length; i++)
            {
                G0_MaxBox.Items.Add(Max[i]);
                G1_MaxBox.Items.Add(Max[i]);
            }
        }

        private void CloseHandler(object sender, RoutedEventArgs e)
        {
            // OK and Cancel share this handler, and the button's Tag tells them apart. Any tag
            // other than "OK" closes without saving.
            string Ok_Cancel = (string)((System.Windows.Controls.Button)sender).Tag;

            if (Ok_Cancel == "OK")
            {
                final_OK = true;
            }
            //閉じる
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // "f0" rounds to a whole number, so a stored 37.6 shows as "38" and is saved back as
            // 38 on OK.
            G0_MaxBox.Text = displaySettingValue.Graph0_Max.ToString("f0");
            G1_MaxBox.Text = displaySettingValue.Graph1_Max.ToString("f0");
            OverWriteNum.Value = displaySettingValue.OverWriteTimes;
            // Snapshot taken in the same step as the control is filled, so the comparison at close
            // starts from the loaded value.
            OverWriteChangeBackup = displaySettingValue.OverWriteTimes;
            MaxTimesEraseChk.IsChecked = displaySettingValue.MaxTimesErase;
            OverWriteTransparentSlider.Value = displaySettingValue.OverWriteTransparent;
            Grid_X_TransparentSlider.Value = displaySettingValue.Grid_x_Transparent;
            Grid_Y_TransparentSlider.Value = displaySettingValue.Grid_y_Transparent;
            BaseWaveTransparentSlider.Value = displaySettingValue.BaseWaveTransparent;
            BaseWaveDelay.Value = displaySettingValue.BaseWavePlotDelay;
            MonitoringAreaTransparentSlider.Value = displaySettingValue.MonitoringAreaTransparent;
            MonitoringLineTransparentSlider.Value = displaySettingValue.MonitoringLineTransparent;
            MonitorTransparentSlider.Value = displaySettingValue.MonitorTransparent;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:    //OK
                    final_OK = true;
                    Close();
                    break;

                case Key.Escape:    //Cancel
                    Close();
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (final_OK)
            {
                // If the text is not a number, the previous maximum is kept instead of failing.
                if (double.TryParse(G0_MaxBox.Text, out double each_num))
                {
                    displaySettingValue.Graph0_Max = each_num;
                }
                if (double.TryParse(G1_MaxBox.Text, out each_num))
                {
                    displaySettingValue.Graph1_Max = each_num;
                }
                displaySettingValue.OverWriteTimes = (int)OverWriteNum.Value;
                // For example, going from 3 to 5 sets the flag, and 3 to 3 leaves it unchanged.
                if (OverWriteChangeBackup != displaySettingValue.OverWriteTimes)
                {
                    OverWriteChangeFlag = true;
                }
                displaySettingValue.MaxTimesErase = MaxTimesEraseChk.IsChecked.Value;
                // The cast truncates the slider's double, so 42.7 is stored as 42.
                displaySettingValue.OverWriteTransparent = (int)OverWriteTransparentSlider.Value;
                displaySettingValue.Grid_x_Transparent = (int)Grid_X_TransparentSlider.Value;
                displaySettingValue.Grid_y_Transparent = (int)Grid_Y_TransparentSlider.Value;
                displaySettingValue.BaseWaveTransparent = (int)BaseWaveTransparentSlider.Value;
                displaySettingValue.BaseWavePlotDelay = (int)BaseWaveDelay.Value;
                displaySettingValue.MonitoringAreaTransparent = (int)MonitoringAreaTransparentSlider.Value;
                displaySettingValue.MonitoringLineTransparent = (int)MonitoringLineTransparentSlider.Value;
                displaySettingValue.MonitorTransparent = (int)MonitorTransparentSlider.Value;
            }
        }
    }
}
