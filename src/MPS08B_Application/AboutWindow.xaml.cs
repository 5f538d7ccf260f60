/*
 * Shows the running assembly's version in an about window and reveals a debug label when a typed
 * key sequence of the right length ends with Enter; Escape closes the window.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;


namespace MPS08B_Application {
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window {

        /// <summary>
        /// Public so a caller can set it before the window loads, which makes Window_Loaded show
        /// the debug label at once.
        /// </summary>
        public bool debugModeFlag = false;
        public int debugKeyCounter;

        public AboutWindow() {
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            // Only the count of keys is checked, not their order: F resets, then any ten of D, E,
            // U, G, B, A, T plus Return gives 11, the length of "futabadebug".
            switch (e.Key)
            {
                case Key.F:
                    debugKeyCounter = 0;
                    break;

                case Key.D:
                case Key.E:
                case Key.U:
                case Key.G:
                case Key.B:
                case Key.A:
                case Key.T:
                    debugKeyCounter++;
                    break;

                case Key.Return:
                        // Return counts as the eleventh key, so "futabadebug" typed and then Enter
                        // reaches exactly 11.
                        debugKeyCounter++;
                        if (debugKeyCounter == "futabadebug".Length) {
                            debugModeFlag = true;
                            DebugTxt.Visibility = Visibility.Visible;
                        }
                        else {
                            debugModeFlag = false;
                            DebugTxt.Visibility = Visibility.Hidden;
                        }
                        break;

                case Key.Escape:     //ESCキー判定
                    Close();        //ウィンドウを閉じる
                    break;

                default:
                    // Any other key pushes the count far past 11, so only a later F can make the
                    // sequence succeed again.
                    debugKeyCounter = 100;
                    break;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            VersionTxt.Text = "Mold Marshalling System MPS08B  Ver : " + ver.ToString();
            if (debugModeFlag) DebugTxt.Visibility = Visibility.Visible;
        }
    }
}
