/*
 * Shows a window with a stacked column chart that has one column per Item. Each column stacks the
 * item's TotalDiagnosis, ItemDiagnosis_0 and ItemDiagnosis_1 values in blue, light green and light
 * sea green. The constructor builds the OxyPlot model, axes and controller once. Afterwards,
 * dragging with the left button pans, double-clicking restores the full view, and Escape or the
 * close handler closes the window.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace MPS08B_Application
{
    /// <summary>
    /// ItemDiagnosis.xaml の相互作用ロジック
    /// </summary>
    public partial class ItemDiagnosis : Window
    {
        PlotModel MyPlotModel;
        LinearAxis Y_Axis;
        CategoryAxis X_Axis;

        /// <summary>
        /// The window title shows FileName as given. The plot title keeps only the file-name part
        /// of FileName and shows MD_Value with two decimals, so 3.14159 becomes "3.14".
        /// </summary>
        public ItemDiagnosis(ObservableCollection<Item> Items, string FileName, double MD_Value)
        {
            InitializeComponent();
            Title = this.FindResource("MT_ItemDiagnosisTitle")?.ToString() + "  " + FileName;
            MyPlotModel = new PlotModel
            {
                
                Title = this.FindResource("MT_ItemDiagnosisTitle")?.ToString() + "  " + Path.GetFileName(FileName) + "   , " + this.FindResource("MT_MD_Value")?.ToString() + " : " + MD_Value.ToString("f2"),//MT_ItemDiagnosisTitle
            };
            
            // All three series share one ItemsSource and are stacked, so each category's bar is
            // its three values placed one on top of the next, in the order they are added.
            MyPlotModel.Series.Add(new ColumnSeries { ValueField = "TotalDiagnosis", ItemsSource = Items, TrackerKey = "InvisibleTracker", IsStacked = true, FillColor = OxyColors.Blue });
            MyPlotModel.Series.Add(new ColumnSeries { ValueField = "ItemDiagnosis_0", ItemsSource = Items, TrackerKey = "InvisibleTracker", IsStacked = true, FillColor = OxyColors.LightGreen });
            MyPlotModel.Series.Add(new ColumnSeries { ValueField = "ItemDiagnosis_1", ItemsSource = Items, TrackerKey = "InvisibleTracker", IsStacked = true, FillColor = OxyColors.LightSeaGreen });
            // The value axis cannot be zoomed or panned, never goes below zero, and leaves 10%
            // headroom above the tallest stack.
            Y_Axis = new LinearAxis()
            {
                Title = (string)this.FindResource("MT_TwoItemAllMD"),//MT_TwoItemAllMD
                Position = AxisPosition.Left,
                IsZoomEnabled = false,
                AxisTitleDistance = 10,
                MaximumPadding = 0.1,
                AbsoluteMinimum = 0,
                IsPanEnabled = false
            };
            MyPlotModel.Axes.Add(Y_Axis);

            // Category i is centred at position i, so the limits -0.5 and Count - 0.5 fit every
            // column with half a slot on either side. For 5 items the range is -0.5 to 4.5, and
            // zooming or panning cannot go past it.
            X_Axis = new CategoryAxis
            {
                LabelField = "Label",
                ItemsSource = Items,
                IsZoomEnabled = true,
                Title = (string)this.FindResource("MT_Item"),//マハラノビス距離演算項目
                AxisTitleDistance = 10,
                AbsoluteMinimum = -0.5,
                AbsoluteMaximum = Items.Count - 0.5
            };
            MyPlotModel.Axes.Add(X_Axis);

            // Left-button drag pans the chart, but only the category axis allows panning, so the
            // chart moves sideways only.
            PlotController controller = new PlotController();
            controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            ItemPlot.Controller = controller;

            this.DataContext = MyPlotModel;

        }




        private void CloseHandler(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Reset drops the zoom and pan on both axes, and the redraw then applies the change.
        /// </summary>
        private void PlotView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Y_Axis.Reset();
            X_Axis.Reset();
            MyPlotModel.InvalidatePlot(true);
        }
    }
    public class Item
    {
        public string Label { get; set; }
        public double TotalDiagnosis { get; set; }
        public double ItemDiagnosis_0 { get; set; }
        public double ItemDiagnosis_1 { get; set; }
    }
}
