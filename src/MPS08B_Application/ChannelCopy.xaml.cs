/*
 * Runs a dialog that picks target channels for copying from one source channel. The constructor
 * builds 32 checkboxes, eight in each of four list boxes. Per-group buttons check a whole group.
 * When the dialog closes through OK or Return, the checkbox states are copied into ch_copy_flag
 * for the caller to read.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MPS08B_Application
{
    /// <summary>
    /// ChannelCopy.xaml の相互作用ロジック
    /// </summary>
    public partial class ChannelCopy : Window
    {
        CheckBox[] channelBox = new CheckBox[32];
        bool CloseResult { set; get; }
        /// <summary>
        /// Left all false unless the dialog closes with CloseResult set. Index 0 is CH01.
        /// </summary>
        public bool[] ch_copy_flag = new bool[32];


        /// <summary>
        /// input_channel is zero-based and is shown one-based, so 0 displays as "CH01".
        /// </summary>
        public ChannelCopy(int input_channel)
        {
            InitializeComponent();
            this.SouceChannelText.Text = "CH" + (input_channel + 1).ToString("00");
            int ch = 0;
            for (int mm = 0; mm < 4; mm++)
            {
                ListBox origin;
                switch (mm)
                {
                    case 0: origin = this.M1_List; break;
                    case 1: origin = this.M2_List; break;
                    case 2: origin = this.M3_List; break;
                    case 3: origin = this.M4_List; break;
                    default: origin = this.M1_List; break;
                }
                // ch keeps counting across groups, so M1 holds CH01 to CH08 and M4 holds CH25 to
                // CH32.
                for (int kk = 0; kk < 8; kk++)
                {
                    this.channelBox[ch] = new CheckBox() { Content = "CH" + (ch + 1).ToString("00") };
                    origin.Items.Add(this.channelBox[ch]);
                    ch++;
                }

            }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string s_tag = (string)((Button)sender).Tag;
            if (s_tag == "AllOn_M1" || s_tag == "AllOn_M2" || s_tag == "AllOn_M3" || s_tag == "AllOn_M4")
            {
                // Index 7 is the group digit of "AllOn_Mn". For example, "AllOn_M3" gives bd 2 and
                // checks channelBox 16 to 23 (CH17 to CH24). These buttons only check boxes and
                // never clear them.
                int bd = s_tag[7] - '1';
                for (int ch = 0; ch < 8; ch++)
                {
                    this.channelBox[ch + bd * 8].IsChecked = true;

                }
            }
            else if (s_tag == "OK")
            {
                this.CloseResult = true;
                this.Close();
            }
            else if (s_tag == "Cancel")
            {
                this.Close();
            }
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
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
        /// Cancel, Escape or the title bar leave CloseResult false, so ch_copy_flag is not updated.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.CloseResult)
            {
                for (int cc = 0; cc < 32; cc++)
                {
                    this.ch_copy_flag[cc] = this.channelBox[cc].IsChecked.Value;
                }
            }
        }

    }
}
