// Stand-in for OxyPlot.Wpf's PlotView (a plain stand-in for a renderer): it keeps the model and
// the controller it is given, and draws nothing. The model itself is the real OxyPlot.Core one.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(OxyPlot.PlotModel), typeof(PlotView), new PropertyMetadata(null));

        public OxyPlot.PlotModel Model
        {
            get { return (OxyPlot.PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public OxyPlot.IPlotController Controller { get; set; }
    }
}
