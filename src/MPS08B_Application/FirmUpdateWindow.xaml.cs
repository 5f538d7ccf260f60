/*
 * Writes a firmware image to a selected device module, using either the embedded image or a file
 * chosen by the user. Both images are accepted only if BinDataCheck finds a "$Header$" text block
 * at offset 512. For a module, FirmUpdateHandler sends the image through mainWindow.cmdClass on a
 * background task. It stages the image in SDRAM, issues the flash command, then polls until the
 * module reappears or a timeout passes. The "USB" path instead writes the image to b.bin and hands
 * it to STMUpdate. Both paths report progress through progress_value, which a 10 ms
 * DispatcherTimer copies into the progress bar.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using Microsoft.Win32;

namespace MPS08B_Application
{
    /// <summary>
    /// FirmUpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FirmUpdateWindow : Window
    {
        MainWindow mainWindow;
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Starts at the default ROM address. FileSelectHandler replaces it with the address that
        /// the hex or mot conversion reports.
        /// </summary>
        uint Select_CPU_ROM_Address = FirmWareInformation.CPU_ROM_Address;

        STMUpdate stmUpdate = new STMUpdate();
        /// <summary>
        /// The temporary image beside the executable that the USB path passes to STMUpdate. Each
        /// USB update overwrites it.
        /// </summary>
        string BinfileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\b.bin";

        byte[] BuiltInData;
        byte[] SelectBinaryData;

        /// <summary>
        /// A percentage from 0 to 100. It is written by the worker task or the STMUpdate callback
        /// and read only by the UI timer, so the background code never touches ProgressBar
        /// directly.
        /// </summary>
        int progress_value;

        public FirmUpdateWindow(MainWindow main)
        {
            this.mainWindow = main;

            InitializeComponent();

            // Polls every 10 ms so the bar follows progress_value whichever thread changes it.
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = new TimeSpan(0, 0, 0, 0, 10)
            };

            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Start();

            // Module indices 0 to 3 appear as "Master" and "Slave 1" to "Slave 3".
            // FirmUpdateHandler switches on these exact strings.
            if (mainWindow.mps08_data.module[0].exist == true)
            {
                MPS_CmbBox.Items.Add("Master");
            }
            if (mainWindow.mps08_data.module[1].exist == true)
            {
                MPS_CmbBox.Items.Add("Slave 1");
            }
            if (mainWindow.mps08_data.module[2].exist == true)
            {
                MPS_CmbBox.Items.Add("Slave 2");
            }
            if (mainWindow.mps08_data.module[3].exist == true)
            {
                MPS_CmbBox.Items.Add("Slave 3");
            }
            // USB is offered, and its progress callback hooked, only when SystemCheck succeeds.
            if (stmUpdate.SystemCheck())
            {
                stmUpdate.ProgressFunc = ProgressUpdate;
                MPS_CmbBox.Items.Add("USB");
            }
            // Preselects the first entry. If nothing was added, Text stays empty and
            // FirmUpdateHandler stops at "Device No Select.".
            MPS_CmbBox.SelectedIndex = 0;

            // The built-in option starts disabled and becomes selectable only if the embedded
            // image passes the header check.
            BuiltInData = Properties.Resources.MPS08B;
            rBtn_BuiltIn.IsEnabled = false;
            rBtn_BuiltIn.IsChecked = false;
            if (BinDataCheck(BuiltInData, out string information))
            {
                rBtn_BuiltIn.IsEnabled = true;
                rBtn_BuiltIn.IsChecked = true;
            }
            BuiltinInfo.Text = information;
        }
        void ProgressUpdate(double pValue)
        {
            // Scales a 0–1 fraction to a percent, for example 0.37 becomes 37.
            this.progress_value = (int)(pValue * 100);
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            ProgressBar.Value = progress_value;
        }


        private void FirmUpdateHandler(object sender, RoutedEventArgs e)
        {
            byte[] bin_data;
            uint CPU_ROM_Address;
            // The USB case keeps this default but never uses it, because that path returns before
            // module_id is read.
            byte module_id = FirmWareInformation.MASTER_MODULE_ID;

            progress_value = 0;
            switch (MPS_CmbBox.Text)
            {
                case "Master":
                    module_id = FirmWareInformation.MASTER_MODULE_ID;
                    break;

                case "Slave 1":
                    module_id = FirmWareInformation.SLAVE_MODULE_ID_1;
                    break;

                case "Slave 2":
                    module_id = FirmWareInformation.SLAVE_MODULE_ID_2;
                    break;

                case "Slave 3":
                    module_id = FirmWareInformation.SLAVE_MODULE_ID_3;
                    break;

                case "USB":
                    break;

                default:
                    MessageBox.Show("Device No Select.");
                    return;
            }

            // The built-in image always goes to the fixed ROM address. A selected file uses the
            // address taken from its conversion.
            CPU_ROM_Address = FirmWareInformation.CPU_ROM_Address;
            if (rBtn_BuiltIn.IsChecked == true)
            {
                bin_data = BuiltInData;
            }
            else if (rBtn_Select.IsChecked == true)
            {
                bin_data = SelectBinaryData;
                CPU_ROM_Address = this.Select_CPU_ROM_Address;
            }
            else
            {
                MessageBox.Show("File Select Error.");
                return;
            }

            if (MPS_CmbBox.Text == "USB")
            {
                // FileMode.Create truncates any b.bin left from an earlier run.
                using (BinaryWriter sw = new BinaryWriter(File.Open(BinfileName, FileMode.Create)))
                {
                    sw.Write(bin_data);
                }

                // Returns at once; STMUpdate then drives progress through ProgressFunc.
                stmUpdate.WriteStart(BinfileName);
                return;
            }


            // The image is staged in device RAM at this address, and FirmwareUpdate then copies it
            // to CPU_ROM_Address.
            uint CPU_SDRAM_Buffer_Address = 0xC0300000;
            Task.Run(() => { 
                // Runs off the UI thread. DataRamSend advances progress_value through the ref
                // field while sending.
                bool ret = mainWindow.cmdClass.DataRamSend(module_id, bin_data, CPU_SDRAM_Buffer_Address, ref progress_value);
                if (ret == true)
                {
                    mainWindow.cmdClass.FirmwareUpdate(module_id, CPU_SDRAM_Buffer_Address, CPU_ROM_Address, bin_data.Length);
                    // Progress restarts at 5 after the flash command. The loop below then adds 20
                    // over 2 seconds, reaching 25.
                    progress_value = 5;
                    bool module_returned = false;
                    if (module_id == FirmWareInformation.MASTER_MODULE_ID)
                    {
                        mainWindow.tcpCom.PortClose();
                    }
                    for (int i = 0; i < 20; i++)
                    {
                        Thread.Sleep(100);
                        progress_value++;
                    }

                    if (module_id == FirmWareInformation.MASTER_MODULE_ID)
                    {
                        mainWindow.firmware_update_after_port_check = true;
                    }

                    // From 25, each 500 ms step adds 1, so waiting for the module's return gives
                    // up after about 75 steps, roughly 37.5 seconds.
                    while (progress_value < 100)
                    {
                        Thread.Sleep(500);
                        progress_value++;
                        if (module_id == FirmWareInformation.MASTER_MODULE_ID)
                        {
                            // For the master, the flag set above becoming false again counts as
                            // the module having returned.
                            if (mainWindow.firmware_update_after_port_check == false)
                            {
                                module_returned = true;
                                break;
                            }
                        }
                        else 
                        {
                            // For a slave, module_id is used directly as the index into module,
                            // and the module's exist flag turning true ends the wait.
                            if (mainWindow.mps08_data.module[module_id].exist == true)
                            {
                                module_returned = true;
                                break;
                            }
                        }
                    }
                    // The bar is filled even on timeout. In that case no message appears, because
                    // only a returned module reports success.
                    progress_value = 100;

                    if (module_returned == true)
                    {
                        MessageBox.Show("FirmwareUpdate OK!");
                    }
                }
                else
                {
                    MessageBox.Show("Error");
                }
            });
        }

        /// <summary>
        /// Reads the whole file into an array sized to the file's length.
        /// </summary>
        private byte[] ReadFile(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                return data;
            }
        }


        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:    //OK
                    break;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops the progress timer once the window is gone.
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// An image is valid only if it is longer than 768 bytes and the zero-terminated text at
        /// offset 512 starts with "$Header$\r\n". The remaining text is returned in Information.
        /// For example, a 768-byte image fails at once, and a header whose remainder is exactly
        /// "Unkown" also fails.
        /// </summary>
        private bool BinDataCheck(byte[] bin_data, out string Information)
        {
            Information = "Unkown";

            if (bin_data.Length <= 512 + 256)
            {
                return false;
            }

            int index = 512;
            List<char> char_list = new List<char>(256);
            // Reads until a zero byte or the end of the array. The 256 capacity does not cap the
            // length, and each byte maps straight to one char.
            while (index < bin_data.Length && bin_data[index] != 0x00)
            {
                char_list.Add((char)bin_data[index]);
                index++;
            }

            string header_text = new string(char_list.ToArray());
            if (header_text.StartsWith("$Header$\r\n"))
            {
                Information = header_text.Replace("$Header$\r\n", "");
            }

            if (Information == "Unkown")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void FileSelectHandler(object sender, RoutedEventArgs e)
        {
            // Clearing first means a cancelled dialog or failed conversion leaves no earlier file
            // selectable.
            SelectBinaryData = null;

            rBtn_Select.IsEnabled = false;
            rBtn_Select.IsChecked = false;

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "bin file(*.bin)|*.bin|hex file(*.hex)|*.hex|All File|*.*";
            ofd.Title = "Select program hex file";
            bool? result = ofd.ShowDialog();			// 表示
            if (result != true)
            {
                return;
            }

            string file = ofd.FileName;
            // Intel hex and Motorola files are converted to a binary image, along with the ROM
            // address they target. If conversion fails, the option stays disabled.
            if (file.EndsWith(".hex", StringComparison.OrdinalIgnoreCase))
            {                
                intel_mot_fileChange intel_Mot_FileChange = new intel_mot_fileChange();
                if (intel_Mot_FileChange.intel_format_file_change(file, out Select_CPU_ROM_Address, out SelectBinaryData) == false)
                {
                    return;
                }
            }
            else if (file.EndsWith(".mot", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".srec", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".s19", StringComparison.OrdinalIgnoreCase))
            {
                intel_mot_fileChange intel_Mot_FileChange = new intel_mot_fileChange();
                if (intel_Mot_FileChange.mot_format_file_change(file, out Select_CPU_ROM_Address, out SelectBinaryData) == false)
                {
                    return;
                }
            }else
            {
                // Any other extension is taken as a raw image for the default ROM address.
                Select_CPU_ROM_Address = FirmWareInformation.CPU_ROM_Address;
                SelectBinaryData = ReadFile(file);
            }

            if (BinDataCheck(SelectBinaryData, out string information))
            {
                rBtn_Select.IsEnabled = true;
                rBtn_Select.IsChecked = true;
            }
            else
            {
                rBtn_Select.IsEnabled = false;
                rBtn_Select.IsChecked = false;
            }
            // Shows the header text, or "Unkown" when the check fails.
            SelectInfo.Text = information;
        }
    }
}
