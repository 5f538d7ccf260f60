using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using static MPS08B_Application.MPSDataClass;
using MessageBox = System.Windows.MessageBox;

namespace MPS08B_Application
{
    /// <summary>
    /// Settings editor. One instance lives for the whole run and is shown with ShowDialog many
    /// times; closing only hides it until TrueClose is set. It edits the four module files of one
    /// setting (a controller file slot or a setting file), saves them as XML and sends them.
    /// </summary>
    public partial class SettingsWindow : Window, IDisposable
    {
        private MainWindow main;
        private MonitorWaveDataClass wave = new MonitorWaveDataClass();
        private sensor_sense[] sensor_Senses = new sensor_sense[32];

        /// <summary>
        /// The four module files being edited (CH01-CH08 in [0], CH09-CH16 in [1], ...).
        /// </summary>
        private ModuleClass.FileData[] fileData;

        public bool TrueClose { get; set; }
        public string FileSettingsDirectory { get; set; } = "Settings";
        /// <summary>
        /// Ten input and ten output port names per module; the caller copies them in and out.
        /// </summary>
        public string[] InputPortName { get; } = new string[40];
        public string[] OutputPortName { get; } = new string[40];

        public SettingsWindow(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            Owner = main;
            graph_grid.Children.Add(wave.wfh);

            // Row 0 of SenseGrid holds the headers, channel i sits in row i+1.
            for (int i = 0; i < 33; i++)
                SenseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int i = 0; i < 32; i++)
            {
                sensor_Senses[i] = new sensor_sense(i, SenseGrid);
                sensor_Senses[i].ChannelName.Text = "CH" + (i + 1).ToString("00");
                ChannelBox.Items.Add("CH" + (i + 1).ToString("00"));
            }
            for (int i = 0; i < 100; i++)
                SlotBox.Items.Add(i.ToString("00"));
            for (int i = 0; i < 4; i++)
                ModuleBox.Items.Add((i + 1).ToString());

            FileDataSet(new ModuleClass.FileData[] { new ModuleClass.FileData(), new ModuleClass.FileData(), new ModuleClass.FileData(), new ModuleClass.FileData() });
            ChannelBox.SelectedIndex = 0;
            ModuleBox.SelectedIndex = 0;
            LanguageChange();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!TrueClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Lists the controller's file slots (names from module 0) and the setting files in
        /// FileSettingsDirectory.
        /// </summary>
        public void TreeInitialize()
        {
            ControllerNode.Items.Clear();
            for (int f = 0; f < 100; f++)
                ControllerNode.Items.Add(new TreeViewItem { Header = f.ToString("00") + " : " + main.mps08_data.module[0].file[f].file_name, Tag = f });
            FilesNode.Items.Clear();
            if (Directory.Exists(FileSettingsDirectory))
                foreach (string path in Directory.GetFiles(FileSettingsDirectory, "*.xml"))
                    FilesNode.Items.Add(new TreeViewItem { Header = Path.GetFileNameWithoutExtension(path), Tag = path });
            // The controller's active file is the default send slot.
            SlotBox.SelectedIndex = main.mps08_data.module[0].fileNumber < 100 ? main.mps08_data.module[0].fileNumber : 0;
        }

        private void FileTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = FileTree.SelectedItem as TreeViewItem;
            if (item == null) return;
            if (item.Tag is int slot)
            {
                // A copy, so mps08_data keeps what the controller holds.
                ModuleClass.FileData[] src = new ModuleClass.FileData[4];
                for (int m = 0; m < 4; m++)
                    src[m] = main.mps08_data.module[m].file[slot];
                FileDataSet(ArrayCopy(src));
                SlotBox.SelectedIndex = slot;
            }
            else if (item.Tag is string path)
            {
                ModuleClass.FileData[] data = main.xmlOpen<ModuleClass.FileData[]>(path);
                if (data != null && data.Length == 4)
                    FileDataSet(data);
            }
        }

        /// <summary>
        /// Shows the four files in the editor. The file information comes from module 0 only;
        /// ItemGet copies it to the other three, as the quick setting does.
        /// </summary>
        private void FileDataSet(ModuleClass.FileData[] data)
        {
            fileData = data;
            FileNameBox.Text = data[0].file_name;
            List<FieldRow> rows = new List<FieldRow>();
            Flatten(rows, "", typeof(FILE_INFO), () => fileData[0].file_info, v => fileData[0].file_info = (FILE_INFO)v);
            FileGrid.ItemsSource = rows;
            for (int i = 0; i < 32; i++)
                sensor_Senses[i].ItemSet(data[i / 8].channel_setting[i % 8].sensor);
            ChannelRowsSet();
            IORowsSet();
        }

        /// <summary>
        /// Writes the file name, the file information and the sensor editors back into fileData.
        /// The grids write into fileData as they are edited.
        /// </summary>
        private void ItemGet()
        {
            for (int m = 0; m < 4; m++)
            {
                fileData[m].file_name = FileNameBox.Text;
                if (m > 0) fileData[m].file_info = fileData[0].file_info;
            }
            for (int i = 0; i < 32; i++)
            {
                CMD_CH_Setting[] cs = fileData[i / 8].channel_setting;
                cs[i % 8].sensor = sensor_Senses[i].ItemGet(cs[i % 8].sensor);
            }
        }

        private void ChannelBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChannelRowsSet();
        }

        /// <summary>
        /// Name, flags, trigger offsets and monitor limits of the chosen channel; the sensor is on
        /// the sensor tab.
        /// </summary>
        private void ChannelRowsSet()
        {
            int ch = ChannelBox.SelectedIndex;
            if (ch < 0 || fileData == null) return;
            ModuleClass.FileData fd = fileData[ch / 8];
            int c = ch % 8;
            List<FieldRow> rows = new List<FieldRow>();
            rows.Add(new FieldRow("channel_name", typeof(string), () => fd.channel_name[c], v => fd.channel_name[c] = (string)v));
            Flatten(rows, "", typeof(CMD_CH_Setting), () => fd.channel_setting[c], v => fd.channel_setting[c] = (CMD_CH_Setting)v);
            ChannelGrid.ItemsSource = rows;
            PreviewUpdate();
        }

        private void ModuleBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IORowsSet();
        }

        /// <summary>
        /// Port names (InputPortName / OutputPortName [module*10 + port]) and port settings of the
        /// chosen module.
        /// </summary>
        private void IORowsSet()
        {
            int m = ModuleBox.SelectedIndex;
            if (m < 0 || fileData == null) return;
            InputPort_Setting[] ip = fileData[m].ioportSetting.in_port;
            OutputPort_Setting[] op = fileData[m].ioportSetting.out_port;
            List<FieldRow> rows = new List<FieldRow>();
            for (int k = 0; k < 10; k++)
            {
                int p = k, n = m * 10 + k;
                string name = "IN" + (k + 1).ToString("00");
                rows.Add(new FieldRow(name + ".Name", typeof(string), () => InputPortName[n], v => InputPortName[n] = (string)v));
                if (ip != null) Flatten(rows, name, typeof(InputPort_Setting), () => ip[p], v => ip[p] = (InputPort_Setting)v);
            }
            for (int k = 0; k < 10; k++)
            {
                int p = k, n = m * 10 + k;
                string name = "OUT" + (k + 1).ToString("00");
                rows.Add(new FieldRow(name + ".Name", typeof(string), () => OutputPortName[n], v => OutputPortName[n] = (string)v));
                if (op != null) Flatten(rows, name, typeof(OutputPort_Setting), () => op[p], v => op[p] = (OutputPort_Setting)v);
            }
            IOGrid.ItemsSource = rows;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = Path.GetFullPath(FileSettingsDirectory),
                FileName = FileNameBox.Text,
                DefaultExt = ".xml",
                Filter = "XML (*.xml)|*.xml",
            };
            if (sfd.ShowDialog(this) != true) return;
            ItemGet();
            xmlArraySave<ModuleClass.FileData>(sfd.FileName, new ArrayList(fileData));
            TreeInitialize();
        }

        /// <summary>
        /// Puts the edited files in the chosen slot of a copy of the controller data, makes that
        /// slot the active file and sends the differences.
        /// </summary>
        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            int sel = SlotBox.SelectedIndex;
            if (sel < 0) return;
            ItemGet();
            MPSDataClass mpsTemp = main.mps08_data.Clone<MPSDataClass>();
            mpsTemp.module[0].fileNumber = (byte)sel;
            for (int m = 0; m < 4; m++)
                mpsTemp.module[m].file[sel] = fileData[m];
            if (!main.SettingDataChangeSet(mpsTemp, sel))
                MessageBox.Show((string)FindResource("SW_SendError"), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            TreeInitialize();
        }

        #region XML files
        /// <summary>
        /// Writes the list as an array of T through MainWindow.xmlSave; opening a file reads it
        /// back through MainWindow.xmlOpen.
        /// </summary>
        public void xmlArraySave<T>(string fileName, ArrayList list)
        {
            main.xmlSave(fileName, (T[])list.ToArray(typeof(T)));
        }

        /// <summary>
        /// Deep copy through the same XML form as the files.
        /// </summary>
        private static T[] ArrayCopy<T>(T[] src)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T[]));
                serializer.Serialize(ms, src);
                ms.Position = 0;
                return (T[])serializer.Deserialize(ms);
            }
        }
        #endregion

        #region Editor rows
        /// <summary>
        /// One editable value. get returns the current value, set stores a new one through the
        /// boxed struct chain back into fileData; a value that does not convert is left unchanged.
        /// </summary>
        private class FieldRow
        {
            private readonly Type type;
            private readonly Func<object> get;
            private readonly Action<object> set;

            public FieldRow(string name, Type type, Func<object> get, Action<object> set)
            {
                Name = name;
                this.type = type;
                this.get = get;
                this.set = set;
            }
            public string Name { get; }
            public string Value
            {
                get { return Convert.ToString(get(), CultureInfo.InvariantCulture); }
                set
                {
                    try { set(Convert.ChangeType(value, type, CultureInfo.InvariantCulture)); }
                    catch (FormatException) { }
                    catch (OverflowException) { }
                }
            }
        }

        /// <summary>
        /// Set from the channel name, the file name or other editors, or computed when sending.
        /// </summary>
        private static readonly string[] SkipMembers = { "name", "sensor", "setting_fileName", "Reserve", "use_sensor_info" };

        /// <summary>
        /// Adds a row for each number or string inside a struct, walking nested structs and
        /// arrays. A nested struct is read as a boxed copy, changed and assigned back to its
        /// parent, up to the root's set.
        /// </summary>
        private static void Flatten(List<FieldRow> rows, string name, Type t, Func<object> get, Action<object> set)
        {
            if (t.IsPrimitive || t == typeof(string))
            {
                rows.Add(new FieldRow(name, t, get, set));
            }
            else if (t.IsArray)
            {
                Array a = (Array)get();
                for (int i = 0; a != null && i < a.Length; i++)
                {
                    int k = i;
                    Flatten(rows, name + "[" + i + "]", t.GetElementType(), () => a.GetValue(k), v => a.SetValue(v, k));
                }
            }
            else
            {
                string prefix = (name == "") ? "" : name + ".";
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && Array.IndexOf(SkipMembers, p.Name) < 0)
                        Flatten(rows, prefix + p.Name, p.PropertyType, () => p.GetValue(get()), v => { object o = get(); p.SetValue(o, v); set(o); });
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (Array.IndexOf(SkipMembers, f.Name) < 0)
                        Flatten(rows, prefix + f.Name, f.FieldType, () => f.GetValue(get()), v => { object o = get(); f.SetValue(o, v); set(o); });
            }
        }
        #endregion

        #region Preview graph
        /// <summary>
        /// Limit band and base wave of the chosen channel only.
        /// </summary>
        private void PreviewUpdate()
        {
            int ch = ChannelBox.SelectedIndex;
            if (ch < 0) return;
            wave.Plot(MonitorWaveDataClass.PLOT_TYPE.PLOT_MonitorWaveLine, ch, true);
            for (int i = 0; i < 32; i++)
                wave.BasePlot[i].Visible = (i == ch);
        }

        public void LimitDataSet(int ch, double[] upper, double[] lower, short interval)
        {
            wave.LimitDataSet(ch, upper, lower, interval);
            if (ch == ChannelBox.SelectedIndex) PreviewUpdate();
        }

        public void BaseWavePlot(int ch, List<double> data, int samplingInterval, int delayTime)
        {
            wave.BaseWavePlot(ch, data, samplingInterval, delayTime);
        }

        public void BaseWaveDispose(int ch)
        {
            wave.BaseWaveDispose(ch);
        }
        #endregion

        /// <summary>
        /// The XAML texts follow the dictionaries by themselves; only the graph captions are set
        /// in code.
        /// </summary>
        public void LanguageChange()
        {
            wave.YCaptionSet((string)FindResource("TimeUnit"), (string)FindResource("Pressure"));
        }

        public void Dispose()
        {
            wave.Dispose();
        }

        /// <summary>
        /// One row of sensor editors for a channel: name, type, sensitivity, correction factor,
        /// shape and its sizes. The controls go into row+1 of the grid; the first row made in a
        /// grid adds the columns and the headers in row 0.
        /// </summary>
        public class sensor_sense
        {
            /// <summary>
            /// A choice with its code byte; the ComboBox shows Text.
            /// </summary>
            private class SenseItem
            {
                public byte Key;
                public string Text;
                public override string ToString() { return Text; }
            }

            public TextBlock ChannelName { get; } = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            public ComboBox SenseType { get; } = new ComboBox { Width = 100 };
            public DecimalUpDown SenseVal { get; } = new DecimalUpDown { Width = 80, Minimum = 0, Maximum = 65535, FormatString = "F0" };
            public ComboBox SenseHosei { get; } = new ComboBox { Width = 70 };
            public ComboBox Shape { get; } = new ComboBox { Width = 90 };
            public DecimalUpDown Diameter { get; } = new DecimalUpDown { Width = 70, Minimum = 0, Increment = 0.1m, FormatString = "F2" };
            public DecimalUpDown Width { get; } = new DecimalUpDown { Width = 70, Minimum = 0, Increment = 0.1m, FormatString = "F2" };
            public DecimalUpDown Height { get; } = new DecimalUpDown { Width = 70, Minimum = 0, Increment = 0.1m, FormatString = "F2" };
            public DecimalUpDown Area { get; } = new DecimalUpDown { Width = 70, Minimum = 0, Increment = 0.1m, FormatString = "F2" };

            public sensor_sense(int row, Grid grid)
            {
                string[] header = { "", "Type", "Sensitivity", "Correction", "Shape", "Diameter [mm]", "Width [mm]", "Height [mm]", "Area [mm²]" };
                if (grid.ColumnDefinitions.Count == 0)
                {
                    for (int i = 0; i < header.Length; i++)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        TextBlock tb = new TextBlock { Text = header[i], HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(2) };
                        Grid.SetColumn(tb, i);
                        grid.Children.Add(tb);
                    }
                }
                // sensor.Type code: 0x31, the default, is the only one the program knows.
                SenseType.Items.Add(new SenseItem { Key = 0x31, Text = "Pressure" });
                // Item j is the correction factor 0.1 - 0.005*j (0.100 down to 0.000); its key is
                // the factor in thousandths.
                for (int j = 0; j <= 20; j++)
                    SenseHosei.Items.Add(new SenseItem { Key = (byte)(100 - 5 * j), Text = (0.1 - 0.005 * j).ToString("0.000") });
                // Index is SHAPE_SETTING.shape: round (diameter), rectangle (width x height), area.
                Shape.Items.Add("Round");
                Shape.Items.Add("Rectangle");
                Shape.Items.Add("Area");

                FrameworkElement[] items = { ChannelName, SenseType, SenseVal, SenseHosei, Shape, Diameter, Width, Height, Area };
                for (int i = 0; i < items.Length; i++)
                {
                    items[i].Margin = new Thickness(2);
                    Grid.SetRow(items[i], row + 1);
                    Grid.SetColumn(items[i], i);
                    grid.Children.Add(items[i]);
                }
            }

            /// <summary>
            /// Code byte of a SenseType or SenseHosei item; 0 for null.
            /// </summary>
            public byte getKeyCode(object item)
            {
                SenseItem s = item as SenseItem;
                return (s == null) ? (byte)0 : s.Key;
            }

            internal void ItemSet(SENSOR_SETTING s)
            {
                SenseType.SelectedIndex = -1;
                for (int j = 0; j < SenseType.Items.Count; j++)
                    if (getKeyCode(SenseType.Items[j]) == s.Type)
                        SenseType.SelectedIndex = j;
                SenseVal.Value = s.Sensitivity;
                // Nearest item, clamped to the list.
                SenseHosei.SelectedIndex = Math.Max(0, Math.Min(SenseHosei.Items.Count - 1, (int)Math.Round((0.1 - s.CorrectionFactor) / 0.005)));
                Shape.SelectedIndex = (s.Shape.shape < Shape.Items.Count) ? (int)s.Shape.shape : -1;
                Diameter.Value = (decimal)s.Shape.RoundDiameter;
                Width.Value = (decimal)s.Shape.RectWidth;
                Height.Value = (decimal)s.Shape.RectHeight;
                Area.Value = (decimal)s.Shape.Area;
            }

            /// <summary>
            /// Returns s with the edited values; an empty editor or no choice keeps the value in s.
            /// </summary>
            internal SENSOR_SETTING ItemGet(SENSOR_SETTING s)
            {
                if (SenseType.SelectedItem != null) s.Type = getKeyCode(SenseType.SelectedItem);
                if (SenseVal.Value != null) s.Sensitivity = (ushort)SenseVal.Value.Value;
                if (SenseHosei.SelectedIndex >= 0) s.CorrectionFactor = 0.1f - 0.005f * SenseHosei.SelectedIndex;
                if (Shape.SelectedIndex >= 0) s.Shape.shape = (uint)Shape.SelectedIndex;
                if (Diameter.Value != null) s.Shape.RoundDiameter = (float)Diameter.Value.Value;
                if (Width.Value != null) s.Shape.RectWidth = (float)Width.Value.Value;
                if (Height.Value != null) s.Shape.RectHeight = (float)Height.Value.Value;
                if (Area.Value != null) s.Shape.Area = (float)Area.Value.Value;
                return s;
            }
        }
    }
}
