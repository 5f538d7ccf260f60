/*
 * Shows MD analysis results for a set of sample files in a data grid and reports count, mean,
 * standard deviation, maximum and minimum of their MD values. The constructor builds the grid
 * columns from the group layout in baseData. It then turns each MD_ResultData into a Sample row
 * whose nested groups list is bound through index paths such as groups[1].data[2], so the
 * row-building order must match the column order. A threshold then drives a recalculation over the
 * rows at or below it, or a confirmed deletion of the files above it, which sets FileDeleteFlag
 * and closes the window. Ctrl+C copies the table as tab-separated text, and double-clicking a row
 * opens a per-item diagnosis dialog labelled from ItemNameList.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace MPS08B_Application
{
    public partial class MTResultDataWidow : Window
    {
        /// <summary>
        /// Group layout for the grid: GroupCount decides whether a Total MD column exists,
        /// GroupNumberList gives which groups appear and in what order, and
        /// EachGroupData[gn].sampleDatas.Count gives how many item columns a group gets.
        /// </summary>
        private MT_BaseData baseData;

        /// <summary>
        /// Rows bound to dataGrid; the clipboard copy, delete, recalculation and double-click
        /// handlers all read from this same collection.
        /// </summary>
        ObservableCollection<Sample> sampleDatas = new ObservableCollection<Sample>();

        /// <summary>
        /// Directory of the first result file; the delete handler joins it with each row's bare
        /// file name, so deletion only ever targets this one directory.
        /// </summary>
        private string FileListDir = "";
        /// <summary>
        /// Public flag set to true only after the user confirms a deletion; it stays false if the
        /// window is closed any other way.
        /// </summary>
        public bool FileDeleteFlag = false;

        /// <summary>
        /// One label per item of every non-null group in the first result, in group order; the
        /// double-click handler consumes it by a running index.
        /// </summary>
        List<string> ItemNameList = new List<string>();


        /// <summary>
        /// One grid row: file name, total MD, per-group MD and item values, plus the diagnosis
        /// arrays passed on to the detail dialog.
        /// </summary>
        public class Sample
        {
            public string FileName { get; set; }
            public double TotalMD { get; set; }

            public class Group
            {
                public double MD { get; set; }
                public List<double> data { get; set; }
            }

            /// <summary>
            /// One entry per GroupNumberList entry in the same order, so groups[gi] lines up with
            /// the columns bound to groups[gi].
            /// </summary>
            public List<Group> groups { get; set; }

            /// <summary>
            /// Entries may be null and are skipped; TotalDiagnosis is read with a counter that
            /// advances only on non-null ItemDiagnosis entries.
            /// </summary>
            public double[][] ItemDiagnosis { get; set; }
            public double[] TotalDiagnosis { get; set; }
        }

        /// <summary>
        /// sampleData must hold at least one result, because column headers and FileListDir come
        /// from sampleData[0]; the other results are shown under those same headers. When
        /// DeleteGroup is false the delete controls are collapsed and their grid columns set to
        /// zero width.
        /// </summary>
        public MTResultDataWidow(MT_BaseData _base, List<MD_ResultData> sampleData, bool DeleteGroup)
        {
            InitializeComponent();

            if (!DeleteGroup)
            {
                DeleteButtonGroup.Visibility = Visibility.Collapsed;
                ArrowWidth.Width = new GridLength(0, GridUnitType.Pixel);
                DeleteWidth.Width = new GridLength(0, GridUnitType.Pixel);
            }

            baseData = _base;

            // File name column keeps default alignment; only the numeric columns below get the
            // right-aligned baseStyle.
            var FilenameCol = new DataGridTextColumn
            {
                IsReadOnly = true,
                Header = ("FileName"),
                Binding = new Binding("FileName"),
            };

            var FilenameStyle = new Style(typeof(DataGridCell));
            FilenameStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, System.Windows.Media.Brushes.White));
            FilenameStyle.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
            FilenameStyle.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, System.Windows.Media.Brushes.White));
            FilenameCol.CellStyle = FilenameStyle;
            dataGrid.Columns.Add(FilenameCol);

            // Shared by every numeric column: cell text is right-aligned and headers stretch
            // across the full column width.
            var baseStyle = new Style(typeof(TextBlock));
            baseStyle.Setters.Add(new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            var headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));

            // With several groups the grid gets a Total MD column, then for each group its MD
            // column followed by one column per item; with one group there is no total column.
            if (baseData.GroupCount > 1)
            {
                var style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(DataGridCell.BackgroundProperty, System.Windows.Media.Brushes.Plum));
                style.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
                style.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, System.Windows.Media.Brushes.White));

                var TotalMDCol = new DataGridTextColumn
                {
                    IsReadOnly = true,
                    Header = $"  Total  \r\n   MD",
                    Binding = new Binding("TotalMD") { StringFormat = "0.000" },
                    CellStyle = style,
                    ElementStyle = baseStyle,
                    HeaderStyle = headerStyle,
                };
                dataGrid.Columns.Add(TotalMDCol);

                // gi is the position in GroupNumberList and goes into the binding path, while gn
                // is the real group number used for lookups and the 1-based header; e.g.
                // GroupNumberList {0, 2} at gi = 1 gives gn = 2, header "Group 3" and binding
                // groups[1].MD.
                for (int gi = 0; gi < baseData.GroupNumberList.Length; gi++)
                {
                    int gn = baseData.GroupNumberList[gi];
                    var style2 = new Style(typeof(DataGridCell));
                    style2.Setters.Add(new Setter(DataGridCell.BackgroundProperty, System.Windows.Media.Brushes.LightPink));
                    style2.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
                    style2.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, System.Windows.Media.Brushes.White));

                    string Label = $" Group {gn + 1} " + $"\r\n  MD";
                    string BindingPath = $"groups[{gi}].MD";
                    var MDCol = new DataGridTextColumn
                    {
                        IsReadOnly = true,
                        Header = (Label),
                        Binding = new Binding(BindingPath) { StringFormat = "0.000" },
                        CellStyle = style2,
                        ElementStyle = baseStyle,
                        HeaderStyle = headerStyle,
                    };
                    dataGrid.Columns.Add(MDCol);

                    // The column count comes from baseData.EachGroupData[gn] but the header text
                    // from sampleData[0].getData[gn].items[di], so both must hold at least this
                    // many items.
                    for (int di = 0; di < baseData.EachGroupData[gn].sampleDatas.Count; di++)
                    {
                        var style3 = new Style(typeof(DataGridCell));
                        style3.Setters.Add(new Setter(DataGridCell.BackgroundProperty, System.Windows.Media.Brushes.MintCream));
                        style3.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
                        style3.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, System.Windows.Media.Brushes.White));

                        // Channel is shown 1-based with two digits and Time divided by 1000 as a
                        // decimal; e.g. Channel 4 and Time 1250 give "CH05" and "1.25".
                        int ch = sampleData[0].getData[gn].items[di].Channel + 1;
                        decimal time = (decimal)sampleData[0].getData[gn].items[di].Time / 1000;

                        Label = $" Group {gn + 1} " + $"\r\n  CH{ch:00}" + $"\r\n   {time:0.00}";
                        BindingPath = $"groups[{gi}].data[{di}]";
                        var DataCol = new DataGridTextColumn
                        {
                            IsReadOnly = true,
                            Header = (Label),
                            Binding = new Binding(BindingPath) { StringFormat = "0.00" },
                            CellStyle = style3,
                            ElementStyle = baseStyle,
                            HeaderStyle = headerStyle,
                        };
                        dataGrid.Columns.Add(DataCol);
                    }
                }

            }
            else
            {
                // Only the first GroupNumberList entry is shown, and its columns bind to
                // groups[0], the first group each row builds.
                int gn = baseData.GroupNumberList[0];

                var style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(DataGridCell.BackgroundProperty, System.Windows.Media.Brushes.Plum));
                style.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
                style.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, System.Windows.Media.Brushes.White));

                string BindingPath = $"groups[0].MD";
                var TotalMDCol = new DataGridTextColumn
                {
                    IsReadOnly = true,
                    Header = ($" Group {gn + 1} " + $"\r\n  MD"),
                    Binding = new Binding(BindingPath) { StringFormat = "0.000" },
                    CellStyle = style,
                    ElementStyle = baseStyle,
                    HeaderStyle = headerStyle,
                };
                dataGrid.Columns.Add(TotalMDCol);

                for (int di = 0; di < baseData.EachGroupData[gn].sampleDatas.Count; di++)
                {
                    var style3 = new Style(typeof(DataGridCell));
                    style3.Setters.Add(new Setter(DataGridCell.BackgroundProperty, System.Windows.Media.Brushes.MintCream));
                    style3.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
                    style3.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, System.Windows.Media.Brushes.White));

                    int ch = sampleData[0].getData[gn].items[di].Channel + 1;
                    decimal time = (decimal)sampleData[0].getData[gn].items[di].Time / 1000;

                    string Label = $" Group {gn + 1} " + $"\r\n  CH{ch:00}" + $"\r\n   {time:0.00}";
                    BindingPath = $"groups[0].data[{di}]";
                    var DataCol = new DataGridTextColumn
                    {
                        IsReadOnly = true,
                        Header = (Label),
                        Binding = new Binding(BindingPath) { StringFormat = "0.00" },
                        CellStyle = style3,
                        ElementStyle = baseStyle,
                        HeaderStyle = headerStyle,
                    };
                    dataGrid.Columns.Add(DataCol);
                }
            }

            // FileListDir is taken from the first file only; every other row's file name is later
            // resolved against it.
            sampleDatas = new ObservableCollection<Sample>();
            FileListDir = Path.GetDirectoryName(sampleData[0].fileName);

            foreach (var sd in sampleData)
            {
                var samp = new Sample();
                samp.FileName = Path.GetFileName(sd.fileName);
                samp.TotalMD = sd.TotalMD_Value;
                samp.groups = new List<Sample.Group>();

                // Groups are built in GroupNumberList order with MD from MD_Value[gn]; from each
                // item only data[0] is kept, and the item count is this result's own, not the
                // header count.
                for (int gi = 0; gi < baseData.GroupNumberList.Length; gi++)
                {
                    var group = new Sample.Group();
                    int gn = baseData.GroupNumberList[gi];
                    group.MD = sd.MD_Value[gn];
                    group.data = new List<double>();
                    for (int di = 0; di < sd.getData[gn].items.Count; di++)
                    {
                        group.data.Add(sd.getData[gn].items[di].data[0]);
                    }

                    samp.groups.Add(group);
                }

                samp.ItemDiagnosis = sd.ItemDiagnosis;
                samp.TotalDiagnosis = sd.TotalDiagnosis;

                sampleDatas.Add(samp);
            }

            {
                // Item labels come from the first result only and walk every getData entry, not
                // just GroupNumberList, skipping null groups; e.g. Channel 4, Time 1250 gives
                // "CH05\r\nTime:1.25".
                var sd = sampleData[0];
                for (int gi = 0; gi < sd.getData.Length; gi++)
                {
                    GroupItems group = sd.getData[gi];
                    if (group != null)
                    {
                        for (int di = 0; di < group.items.Count; di++)
                        {
                            var item = group.items[di];
                            string str = "CH" + (item.Channel + 1).ToString("00");
                            str += "\r\nTime:" + ((decimal)item.Time / 1000).ToString("0.00");
                            ItemNameList.Add(str);
                        }
                    }
                }
            }



            dataGrid.ItemsSource = sampleDatas;

            // Same selection rule as the delete and recalculation handlers: TotalMD with several
            // groups, otherwise the first group's MD.
            var MDSet = new List<double>();
            for (int i = 0; i < sampleDatas.Count; i++)
            {
                MDSet.Add((baseData.GroupCount > 1) ? sampleDatas[i].TotalMD : sampleDatas[i].groups[0].MD);
            }

            {
                var average = MDSet.Average();
                var sqsum = 0.0;
                foreach (var d in MDSet)
                    sqsum += d * d;

                // Population standard deviation as the square root of mean of squares minus
                // squared mean; e.g. values 1 and 3 give mean 2, sqsum 10, 10 / 2 − 4 = 1, so std
                // 1.
                var std = Math.Sqrt(sqsum / MDSet.Count() - (average * average));

                // "Before" figures cover every row; AdjustCalcClick fills the matching "After"
                // fields.
                Tx_FileBeofore.Text = MDSet.Count.ToString();
                Tx_AverageBeofore.Text = average.ToString("0.00");
                Tx_StdBeofore.Text = std.ToString("0.00");
                Tx_UpperBeofore.Text = MDSet.Max().ToString("0.00");
                Tx_LowerBeofore.Text = MDSet.Min().ToString("0.00");
            }
        }

        /// <summary>
        /// Escape closes the window; Ctrl+C copies only when Control is the sole modifier, since
        /// the comparison is exact, so Ctrl+Shift+C does nothing.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    break;

                case Key.C:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        StringBuilder sb = new StringBuilder();
                        var cols = dataGrid.Columns;
                        for (int i = 0; i < cols.Count; i++)
                        {
                            // Line breaks are removed so each header fits one tab-separated cell;
                            // " Group 1 \r\n  MD" becomes " Group 1   MD".
                            var header = cols[i].Header.ToString();
                            header = header.Replace("\r\n", "\n").Replace("\n", "");
                            sb.Append(header + "\t");
                        }
                        sb.Append("\r\n");

                        for (int i = 0; i < sampleDatas.Count; i++)
                        {
                            sb.Append(sampleDatas[i].FileName + "\t");
                            // A NaN TotalMD writes no cell at all rather than an empty one.
                            if (!double.IsNaN(sampleDatas[i].TotalMD))
                            {
                                sb.Append(sampleDatas[i].TotalMD.ToString() + "\t");
                            }

                            // Every group of the row is written, MD first and then its item
                            // values, using default ToString, so values keep full precision
                            // instead of the grid's rounding.
                            var groups = sampleDatas[i].groups;
                            for (int gi = 0; gi < groups.Count; gi++)
                            {
                                sb.Append(groups[gi].MD.ToString() + "\t");

                                var datas = groups[gi].data;
                                for (int di = 0; di < datas.Count; di++)
                                {
                                    sb.Append(datas[di] + "\t");
                                }
                            }
                            sb.Append("\r\n");
                        }

                        Clipboard.SetText(sb.ToString());
                    }
                    break;
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Collects rows whose MD is strictly greater than the threshold, asks for confirmation
        /// with their count, then deletes each file from FileListDir.
        /// </summary>
        private void FileAdjustDeleteClick(object sender, RoutedEventArgs e)
        {
            var DeleteFile = new List<string>();
            var Compare = (double)CompareValue.Value.Value;

            if (baseData.GroupCount > 1)
            {
                var list = new List<Sample>(sampleDatas.Where(d => d.TotalMD > Compare).ToArray());
                for (int i = 0; i < list.Count; i++)
                {
                    DeleteFile.Add(list[i].FileName);
                }
            }
            else
            {
                var list = new List<Sample>(sampleDatas.Where(d => d.groups[0].MD > Compare).ToArray());
                for (int i = 0; i < list.Count; i++)
                {
                    DeleteFile.Add(list[i].FileName);
                }
            }

            // Nothing above the threshold means no dialog and no change.
            if (DeleteFile.Count == 0) { return; }

            if (MessageBox.Show($"{DeleteFile.Count}" + this.FindResource("MT_Msg_FileDeleteCheck"),
                (string)this.FindResource("MT_Msg_Check"),
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                int del_cnt = 0;
                bool missing = false;

                // Each delete is tried on its own; any exception only sets missing and the loop
                // goes on, so del_cnt counts calls that did not throw.
                foreach (var filename in DeleteFile)
                {
                    var path = Path.Combine(FileListDir, filename);
                    try
                    {
                        File.Delete(path);
                        del_cnt++;
                    }
                    catch
                    {
                        missing = true;
                    }
                }

                var msg = "";
                if (missing)
                {
                    msg += this.FindResource("MT_Msg_FileDeleteMiss") + "\r\n";
                }
                msg += $"{del_cnt}" + this.FindResource("MT_Msg_FileDelete") + "\r\n";
                msg += this.FindResource("MT_Msg_AnalyzeRetry");

                // After a confirmed deletion the flag is set and the window closes, even if every
                // delete failed.
                this.FileDeleteFlag = true;
                MessageBox.Show(msg);
                Close();
            }
        }

        /// <summary>
        /// Recomputes the statistics over rows whose MD is at or below the threshold, the ones the
        /// delete button would leave; e.g. threshold 3 with MDs 1.2, 2.8, 3.0 and 4.1 uses the
        /// first three.
        /// </summary>
        private void AdjustCalcClick(object sender, RoutedEventArgs e)
        {
            var MDSet = new List<double>();

            var Compare = (double)CompareValue.Value.Value;

            if (baseData.GroupCount > 1)
            {
                var list = new List<Sample>(sampleDatas.Where(d => d.TotalMD <= Compare).ToArray());
                for (int i = 0; i < list.Count; i++)
                {
                    MDSet.Add(list[i].TotalMD);
                }
            }
            else
            {
                var list = new List<Sample>(sampleDatas.Where(d => d.groups[0].MD <= Compare).ToArray());
                for (int i = 0; i < list.Count; i++)
                {
                    MDSet.Add(list[i].groups[0].MD);
                }
            }

            // With no qualifying rows the "After" fields keep their previous text.
            if (MDSet.Count == 0) { return; }

            var average = MDSet.Average();
            var sqsum = 0.0;
            foreach (var d in MDSet)
                sqsum += d * d;

            var std = Math.Sqrt(sqsum / MDSet.Count() - (average * average));

            Tx_FileAfter.Text = MDSet.Count.ToString();
            Tx_AverageAfter.Text = average.ToString("0.00");
            Tx_StdAfter.Text = std.ToString("0.00");
            Tx_UpperAfter.Text = MDSet.Max().ToString("0.00");
            Tx_LowerAfter.Text = MDSet.Min().ToString("0.00");
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem != null)
            {
                // Ignores double-clicks that do not land on the selected row's generated container
                // or on any element inside it.
                if (!(dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) is DataGridRow clickedRow)) return;
                if (clickedRow.InputHitTest(e.GetPosition(clickedRow)) == null) return;

                var list = new ObservableCollection<Item> { };

                var data = (Sample)dataGrid.SelectedItem;

                // Summary rows first: one per non-null group, labelled with its ItemDiagnosis
                // index plus one, paired with the next TotalDiagnosis value.
                if (data.TotalDiagnosis != null)
                {
                    int pos = 0;
                    for (int i = 0; i < data.ItemDiagnosis.Length; i++)
                    {
                        if (data.ItemDiagnosis[i] != null)
                        {
                            list.Add(new Item()
                            {
                                Label = "Group" + (i + 1).ToString(),
                                TotalDiagnosis = data.TotalDiagnosis[pos]
                            });
                            pos++;
                        }
                    }
                }

                // item_pos runs across all non-null groups, so ItemNameList must list items in the
                // same order as ItemDiagnosis and be at least as long.
                int item_pos = 0;
                bool useSecondColumn = false;

                for (int i = 0; i < data.ItemDiagnosis.Length; i++)
                {
                    if (data.ItemDiagnosis[i] != null)
                    {
                        for (int j = 0; j < data.ItemDiagnosis[i].Length; j++)
                        {
                            // `useSecondColumn` flips after each non-null group, so neighbouring groups fill
                            // alternate columns, `ItemDiagnosis_0` and `ItemDiagnosis_1`.
                            if (!useSecondColumn)
                            {
                                list.Add(new Item()
                                {
                                    Label = ItemNameList[item_pos++],
                                    ItemDiagnosis_0 = data.ItemDiagnosis[i][j]
                                });
                            }
                            else
                            {
                                list.Add(new Item()
                                {
                                    Label = ItemNameList[item_pos++],
                                    ItemDiagnosis_1 = data.ItemDiagnosis[i][j]
                                });
                            }
                        }

                        useSecondColumn = !useSecondColumn;
                    }
                }

                // A NaN TotalMD falls back to the first group's MD for the dialog title value.
                var MD = double.IsNaN(data.TotalMD) ? data.groups[0].MD : data.TotalMD;

                // ShowDialog blocks until the detail window closes.
                var window = new ItemDiagnosis(list, data.FileName, MD);
                window.ShowDialog();
            }
        }
    }
}
