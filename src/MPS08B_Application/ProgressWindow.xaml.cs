/*
 * Shows a progress bar for work run by the owning MTMethodSettingWindow by polling its FileCount
 * and FileN every 10 ms through a DispatcherTimer started in the constructor. The window closes
 * itself shortly after the count reaches the total, at once when the count turns negative, or when
 * Cancel sets the owner's CancelFlag.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace MPS08B_Application
{
    /// <summary>
    /// ProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow(MTMethodSettingWindow _mw)
        {
            InitializeComponent();
            mw = _mw;
            // Makes the settings window the owner, so this window stays in front of it.
            Owner = Window.GetWindow(mw);
            // ProgressBar邨碁℃譎る俣
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Start();
        }

        private MTMethodSettingWindow mw;
        private DispatcherTimer dispatcherTimer;
        private int SuccessDisp;
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            pBar.Maximum = mw.FileN;
            pBar.Value = mw.FileCount;
            if(mw.FileCount == mw.FileN) // 澶画吅
            {
                // SuccessDisp post-increments from 0, so the window closes on the 12th tick that
                // sees the count equal to the total, about 120 ms at the nominal interval, leaving
                // the full bar shown for that time.
                if(SuccessDisp++ > 10)
                {
                    Close();
                }
            }
            else
            {
                // A negative count ends the display without waiting.
                if(mw.FileCount< 0)
                {
                    Close();
                }
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            mw.CancelFlag = true;
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Every way of closing stops the polling, so no tick reaches the closed window.
            dispatcherTimer.Stop();
        }
    }
}
