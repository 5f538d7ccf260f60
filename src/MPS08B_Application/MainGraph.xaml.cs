/*
 * Hosts a MainWaveDataClass wave display in a user control and connects its toolbar buttons to it.
 * The constructor sets up 32 channels. The Loaded handler, run once per control, passes the
 * numeric Tag to the display and places the display's host element in the grid. The view-fit
 * buttons get this graph's measuring time and value range from the owner through
 * viewFitHandlerGetValue, which must be assigned before either button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MPS08B_Application
{
    public partial class MainGraph : UserControl
    {
        bool MultiLoadBlockFlag;
        int waveTagNum;

        public MainWaveDataClass waveScreen;
        public delegate void ViewFitHandlerGetValue(int TagNum, out double measuringTime,out double minValue,out double maxValue);
        public ViewFitHandlerGetValue viewFitHandlerGetValue;

        public Action ImageCopyAction; 

        public MainGraph()
        {
            this.InitializeComponent();
            waveScreen = new MainWaveDataClass(0);
            for (int i = 0; i < 32; i++)
            {
                waveScreen.ChannelInit(i,chk_p);
            }
        }

        private void Graph_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree. The flag stops the
            // host element from being added a second time to a grid that is already its parent.
            if (MultiLoadBlockFlag) return;
            MultiLoadBlockFlag = true;
            // Tag must be a string holding a number from 0 to 65535, otherwise parsing throws.
            ushort tag = ushort.Parse((string)this.Tag);
            waveTagNum = tag;
            waveScreen.SetTag(tag);
            graph_grid.Children.Add(waveScreen.wfh);
        }

        private void ChannelSetHandler(object sender, RoutedEventArgs e)
        {
            string tag = (sender as Button).Tag as string;
            switch (tag)
            {
                // Only the "ALL_SET" and "ALL_CLEAR" tags do anything; any other button tag is
                // ignored.
                case "ALL_SET": foreach (var chk in waveScreen.ch_chk) { chk.IsChecked = true; } break;
                case "ALL_CLEAR": foreach (var chk in waveScreen.ch_chk) { chk.IsChecked = false; } break;
            }

        }

        private void ViewFitHandler(object sender, RoutedEventArgs e)
        {
            viewFitHandlerGetValue(waveTagNum,out double mt,out double mn,out double mx);
            switch ((sender as Button).Tag as string)
            {
                case "ViewFit_WidthOnly": waveScreen.AxisValueChange(0, mt); break;
                // WidthOnly changes only the time range, while Fit also applies the returned
                // minimum and maximum.
                case "ViewFit_Fit": waveScreen.AxisValueChange(0, mt, mn, mx); break;
            }
        }

        private void CursolChangeHandler(object sender, RoutedEventArgs e)
        {
            var tb = (ToggleButton)sender;
            switch ((string)tb.Tag)
            {
                case "CursolMode_Measure":
                    waveScreen.measureCursol((bool)tb.IsChecked);
                    break;
                case "CursolMode_Magnifier":
                    // Magnifier and hand modes exclude each other. The other button is unchecked
                    // before the new mode is set, so the new mode is the one that stays in effect.
                    if ((bool)tb.IsChecked)
                    {
                        CursolMode_Hand_chk.IsChecked = false;
                        waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_ZOOM);
                    }
                    else waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_NONE);
                    break;
                case "CursolMode_Hand":
                    if ((bool)tb.IsChecked)
                    {
                        CursolMode_Magnifier_chk.IsChecked = false;
                        waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_HAND_PAN);
                    }
                    else waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_NONE);
                    break;
            }

        }



        /// <summary>
        /// Read-only mode clears the cursor mode. Leaving it restores the mode the toggle buttons
        /// still show, with hand checked first. If neither button is checked, the mode is left as
        /// it is.
        /// </summary>
        public void ReadOnlyMode(bool enable)
        {
            if (enable)
            {
                waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_NONE);
            }
            else
            {
                if (CursolMode_Hand_chk.IsChecked.Value) waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_HAND_PAN);
                else if (CursolMode_Magnifier_chk.IsChecked.Value) waveScreen.cursolmode(WaveDataClass.CURSOL_MODE.CURSOL_ZOOM);
            }
        }

        private void ImageCopyHandler(object sender, RoutedEventArgs e)
        {
            // Does nothing when no copy action has been assigned.
            if (ImageCopyAction != null) ImageCopyAction();
        }
    }
}
