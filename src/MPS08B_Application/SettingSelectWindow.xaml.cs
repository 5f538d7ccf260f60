using System.Windows;

namespace MPS08B_Application
{
    /// <summary>
    /// Asks whether to open the quick setting or the full settings window. Closing it any other
    /// way than with the quick button leaves IsQuickStart false, so the full window opens.
    /// </summary>
    public partial class SettingSelectWindow : Window
    {
        /// <summary>
        /// The user chose the quick setting.
        /// </summary>
        public bool IsQuickStart { get; private set; }

        /// <summary>
        /// "Do not ask again" was ticked; the caller then turns the question off.
        /// </summary>
        public bool adminQuickStartDisable { get { return NoAskChk.IsChecked == true; } }

        public SettingSelectWindow()
        {
            InitializeComponent();
        }

        private void QuickBtn_Click(object sender, RoutedEventArgs e)
        {
            IsQuickStart = true;
            Close();
        }

        private void FullBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
