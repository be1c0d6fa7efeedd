// Stand-in for OxyPlot.Wpf (not served by NuGet here): XpsExporter.Print, which prints a
// PlotModel through the WPF print dialog.
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public static class XpsExporter
    {
        /// <summary>
        /// Asks for a printer, then prints the plot drawn at width x height on white.
        /// </summary>
        public static void Print(IPlotModel model, double width, double height)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                var visual = PngExporter.DrawPlot(model, width, height, OxyColors.White);
                dialog.PrintVisual(visual, (model as PlotModel)?.Title ?? "Plot");
            }
        }
    }
}
