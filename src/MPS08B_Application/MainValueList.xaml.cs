/*
 * Builds a 32-row value table with one ValueGridDataClass per channel, each placing a color cell,
 * a channel name and two value cells in Val_grid. Two combo boxes choose which of nine
 * measurements the two value columns show. Their selections are copied into every row's
 * typicalDataIndex, and ValueSet then formats a row's LineData according to those indexes. When
 * the control loads, SelDataInit fills both boxes with names from resources and keeps the earlier
 * selections.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MPS08B_Application
{
    /// <summary>
    /// MainValueList.xaml の相互作用ロジック
    /// </summary>
    public partial class MainValueList : UserControl
    {
        /// <summary>
        /// Indexed by channel from 0 to 31, matching the channel number each row was built with.
        /// </summary>
        public ValueGridDataClass[] valueGridData = new ValueGridDataClass[32];

        public MainValueList()
        {
            InitializeComponent();
            for (int i = 0; i < 32; i++)
            {
                valueGridData[i] = new ValueGridDataClass(i, Val_grid);
            }
        }

        /// <summary>
        /// Both combo boxes share this handler, so both indexes are copied whichever box changed.
        /// An index of -1, meaning nothing is selected, makes ValueSet leave the cell empty.
        /// </summary>
        private void typicalData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ValueGridDataClassのtypicalDataIndexに、
            // 各コンボボックスの選択位置を入力する。
            for (int i = 0; i < 32; i++)
            {
                valueGridData[i].typicalDataIndex[0] = typicalData0.SelectedIndex;
                valueGridData[i].typicalDataIndex[1] = typicalData1.SelectedIndex;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SelDataInit();
        }

        public void SelDataInit()
        {
            int savedIndex0 = typicalData0.SelectedIndex;
            int savedIndex1 = typicalData1.SelectedIndex;

            // Replacing ItemsSource resets the selection, which would otherwise reach the handler
            // and write -1 into every row. The handlers stay detached until the saved indexes are
            // restored.
            typicalData0.SelectionChanged -= typicalData_SelectionChanged;
            typicalData1.SelectionChanged -= typicalData_SelectionChanged;
            // The order of these names must match the case numbers in ValueSet, because one combo
            // box index chooses both the label shown and the value displayed.
            string[] comboResName ={
                    (string)this.FindResource("VL_N00_Peak"),
                    (string)this.FindResource("VL_N01_Integral"),
                    (string)this.FindResource("VL_N02_PeakTime"),
                    (string)this.FindResource("VL_N03_PeakIntegral"),
                    (string)this.FindResource("VL_N04_tPoint"),
                    (string)this.FindResource("VL_N05_SectionAverage"),
                    (string)this.FindResource("VL_N06_SectionIntegral1"),
                    (string)this.FindResource("VL_N07_SectionIntegral2"),
                    (string)this.FindResource("VL_N08_EjectPeak")
                };
            typicalData0.ItemsSource = comboResName;
            typicalData1.ItemsSource = comboResName;
            typicalData0.SelectedIndex = savedIndex0;
            typicalData1.SelectedIndex = savedIndex1;
            typicalData0.SelectionChanged += typicalData_SelectionChanged;
            typicalData1.SelectionChanged += typicalData_SelectionChanged;
        }

        /// <summary>
        /// 各コンボボックスの選択位置を設定する。
        /// </summary>
        /// <param name="index0"></param>
        /// <param name="index1"></param>
        public void typicalDataItemSet(int index0, int index1)
        {
            // While the handlers are attached, each assignment raises SelectionChanged and so
            // updates every row.
            typicalData0.SelectedIndex = index0;
            typicalData1.SelectedIndex = index1;

        }



        /// <summary>
        /// チャネル毎の数値表示クラス
        /// </summary>
        public class ValueGridDataClass
        {
            /// <summary>
            /// チャネル毎の色を表示する部分
            /// </summary>
            Rectangle ColorRec;
            public void ColorSet(Brush SetColor)
            {
                ColorRec.Fill = SetColor;
            }

            /// <summary>
            /// Adds the handler to left-clicks on the color cell, alongside any handlers already
            /// attached. The cell's Tag holds the channel index, so the handler can tell which row
            /// was clicked.
            /// </summary>
            public void ColorSet(Brush SetColor, MouseButtonEventHandler mouseButtonEventHandler)
            {
                ColorRec.MouseLeftButtonDown += mouseButtonEventHandler;
                ColorSet(SetColor);
            }

            TextBlock ch_name;

            Rectangle MaskRec;
            /// <summary>
            /// Fills the rectangle that spans the whole row beneath its other elements, which
            /// shades the entire row.
            /// </summary>
            public void MaskSet(Brush SetColor)
            {
                MaskRec.Fill = SetColor;
            }
            TextBlock[] typicalText = new TextBlock[2];
            /// <summary>
            /// Positions 0 and 1 hold the selected measurement for the two value columns, copied in
            /// by MainValueList from its combo boxes.
            /// </summary>
            public int[] typicalDataIndex= new int[2];
            
            /// <summary>
            /// チャネル毎に、指定した９項目から表示を選択シた項目を表示するようにする。
            /// </summary>
            /// <param name="lineData"></param>
            public void ValueSet(MainWindow.LineData lineData)
            {
                string[] setString = new string[2];
                for (int i = 0; i < 2; i++)
                {
                    setString[i] = "";
                    // Both integrals, the peak integral and the peak time are divided by 1000
                    // before display. For example, a PeakTime of 1500 shows as "1.500", and a
                    // PeakVal of 12345.67 shows as "12,345.7" where commas group digits. An index
                    // outside 0 to 8 leaves the cell empty.
                    switch (typicalDataIndex[i])
                    {
                        case 0: setString[i] = lineData.PeakVal.ToString("#,0.0"); break;
                        case 1: setString[i] = (lineData.IntegralVal / 1000).ToString("#,0.0"); break;
                        case 2: setString[i] = ((double)lineData.PeakTime / 1000).ToString("#,0.000"); break;
                        case 3: setString[i] = (lineData.PeakIntegral / 1000).ToString("#,0.0"); break;
                        case 4: setString[i] = (lineData.pointVal).ToString("#,0.0"); break;
                        case 5: setString[i] = (lineData.sectionAverage).ToString("#,0.0"); break;
                        case 6: setString[i] = (lineData.SectionIntegral_1 / 1000).ToString("#,0.0"); break;
                        case 7: setString[i] = (lineData.SectionIntegral_2 / 1000).ToString("#,0.0"); break;
                        case 8: setString[i] = lineData.EjectPeak.ToString("#,0.0"); break;

                    }
                    if (i == 0) typicalText[0].Text = setString[i];
                    else typicalText[1].Text = setString[i];

                }

            }
            

            public ValueGridDataClass(int ch,Grid Val_grid)
            {
                //ch毎の行  
                MaskRec = new Rectangle();
                // Row ch + 1 holds channel ch. Column 0 is the color cell, column 1 the name, and
                // columns 2 and 3 the two values, while the mask and the border span all four. The
                // mask is added first so every later element draws over it.
                MaskRec.SetValue(Grid.ColumnProperty, 0);
                MaskRec.SetValue(Grid.ColumnSpanProperty, 4);
                MaskRec.SetValue(Grid.RowProperty, ch + 1);
                MaskRec.Fill = Brushes.Transparent;
                Val_grid.Children.Add(MaskRec);
                 
                ch_name = new TextBlock();
                ch_name.SetValue(Grid.ColumnProperty, 1);
                ch_name.SetValue(Grid.RowProperty, ch + 1);
                ch_name.Margin = new Thickness(1, 1, 5, 0);
                Val_grid.Children.Add(ch_name);

                typicalText[0] = new TextBlock();
                typicalText[0].SetValue(Grid.ColumnProperty, 2);
                typicalText[0].SetValue(Grid.RowProperty, ch + 1);
                typicalText[0].HorizontalAlignment = HorizontalAlignment.Right;
                typicalText[0].Margin = new Thickness(2, 1, 5, 0);
                Val_grid.Children.Add(typicalText[0]);

                typicalText[1] = new TextBlock();
                typicalText[1].SetValue(Grid.ColumnProperty, 3);
                typicalText[1].SetValue(Grid.RowProperty, ch + 1);
                typicalText[1].HorizontalAlignment = HorizontalAlignment.Right;
                typicalText[1].Margin = new Thickness(2, 1, 5, 0);
                Val_grid.Children.Add(typicalText[1]);

                ColorRec = new Rectangle();
                ColorRec.Tag = ch;
                ColorRec.Margin = new Thickness(1);
                ColorRec.SetValue(Grid.ColumnProperty, 0);
                ColorRec.SetValue(Grid.RowProperty, ch + 1);
                Val_grid.Children.Add(ColorRec);

                // The border is added last and has no fill. It draws a thin outline over the row
                // while clicks inside it still reach the color cell beneath.
                Rectangle bk_ck = new Rectangle();
                bk_ck.Stroke = Brushes.Gray;
                bk_ck.StrokeThickness = 0.1;
                bk_ck.SetValue(Grid.ColumnProperty, 0);
                bk_ck.SetValue(Grid.ColumnSpanProperty, 4);
                bk_ck.SetValue(Grid.RowProperty, ch + 1);
                Val_grid.Children.Add(bk_ck);
                //ch毎の行
                ChannelNameSet(ch, "");
            }

            public void ChannelNameSet(int ch, string txt)
            {
                // The channel number is shown 1-based with two digits, so ch 0 gives "CH01 : "
                // followed by txt.
                ch_name.Text = "CH" + (ch + 1).ToString("00") + " : " + txt;
            }
        }
    }
}
