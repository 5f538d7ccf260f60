/*
 * Shows a message on red and, when its button is pressed, clears the main window's file-open error
 * flag and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MPS08B_Application
{
    /// <summary>
    /// MessageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageWindow : Window
    {
        private MainWindow mainWindow;

        /// <summary>
        /// Set by the Closed handler, whichever way the window closes.
        /// </summary>
        public bool IsClosed { get; set; }
        public MessageWindow(MainWindow main, string message)
        {
            InitializeComponent();
            Closed += MessageWindow_Closed;
            mainWindow = main;
            BackColor.Background = new SolidColorBrush(Colors.Red);
            msgTxt.Text = message;
        }

        private void MessageWindow_Closed(object sender, EventArgs e)
        {
            IsClosed = true;
        }

        private void CloseBtnHandler(object sender, RoutedEventArgs e)
        {
            // Cleared only on this button path, not when the window closes otherwise.
            mainWindow.fileOpenErrorDisplay = false;
            Close();
        }
    }
}
