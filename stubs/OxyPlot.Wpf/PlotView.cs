// Stand-in for OxyPlot.Wpf (not served by NuGet here): the PlotView control with Model and
// Controller. A plain stand-in for a renderer: it holds the model and the controller and shows
// the plot's title, but does not draw the plot.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).Content = ((PlotModel)e.NewValue)?.Title));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            "Controller", typeof(IPlotController), typeof(PlotView), new PropertyMetadata(null));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }
    }
}
