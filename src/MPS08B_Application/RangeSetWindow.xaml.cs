/*
 * Dialog that edits one range value; the caller reads SetFlag and SetRange after it closes, and
 * SetFlag stays false unless Set or Return confirmed a non-empty value.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MPS08B_Application
{
    /// <summary>
    /// RangeSetWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class RangeSetWindow : Window
    {
        public RangeSetWindow(double range)
        {
            InitializeComponent();
            // 繝ｬ繝ｳ繧ｸ繝・№譖ｴ譁ｰ
            RangeValue.Value = (decimal)(Math.Floor(range * 1000) / 1000);
            RangeValue.Focus();
        }
        public bool SetFlag { get; private set; }
        public double SetRange { get; private set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Any button whose Tag is not "Set" only closes, leaving SetFlag false.
            switch(((System.Windows.Controls.Button)sender).Tag as string)
            {
                case "Set":
                    // An empty field closes like Cancel.
                    SetRange = (double)RangeValue.Value.GetValueOrDefault();
                    SetFlag = RangeValue.Value.HasValue;
                    break;
            }
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Cancel:
                case Key.Escape:
                    Close();
                    break;
                case Key.Return:
                    // Return repeats the Set path, while Escape and Cancel close with SetFlag
                    // false.
                    SetRange = (double)RangeValue.Value.GetValueOrDefault();
                    SetFlag = RangeValue.Value.HasValue;
                    Close();
                    break;
            }
        }
    }
}
