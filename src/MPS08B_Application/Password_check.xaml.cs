/*
 * Modal password prompt that compares the typed password with the string given to the constructor
 * and closes after one attempt. Enter or the button runs the check; Escape or Cancel closes with
 * cancel_flag set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MPS08B_Application
{
    public partial class PassCheck : Window
    {
        string check_pass;
        /// <summary>
        /// True only after a match; it stays false after a wrong entry or a cancel.
        /// </summary>
        public bool pass_check_result;
        public bool cancel_flag;

        public PassCheck(string pass)
        {
            InitializeComponent();
            check_pass = pass;
            passwordBox.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case (Key.Return):
                    pass_check_func();
                    break;
                case (Key.Escape):
                case (Key.Cancel):
                    cancel_flag = true;
                    this.Close();
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            pass_check_func();
        }

        /// <summary>
        /// The window closes after every attempt; a wrong password first shows a message, and the
        /// caller can tell it apart from a cancel because cancel_flag stays false.
        /// </summary>
        private void pass_check_func()
        {
            if (passwordBox.Password.ToString() == check_pass)
            {
                pass_check_result = true;
            }
            else
            {
                MessageBox.Show((string)this.FindResource("PC_WrongPassword"), "", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            this.Close(); ;
        }
    }
}
