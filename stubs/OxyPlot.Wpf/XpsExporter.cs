// Stand-in for OxyPlot.Wpf (not served by NuGet here): XpsExporter.Print. A plain stand-in for a
// renderer: it prints a page of width x height with the plot's title, without drawing the plot.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class XpsExporter
    {
        public static void Print(IPlotModel model, double width, double height)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                string title = (model as PlotModel)?.Title ?? "";
                var visual = new DrawingVisual();
                using (var dc = visual.RenderOpen())
                {
                    dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), new Rect(0, 0, width, height));
                    dc.DrawText(new FormattedText(title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 14, Brushes.Black, 1), new Point(10, 10));
                }
                dialog.PrintVisual(visual, title);
            }
        }
    }
}
