// Stand-in for OxyPlot.Wpf (not served by NuGet here): SvgExporter, which hands on to
// OxyPlot.Core's SVG exporter.
using System.IO;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Writes a plot as an SVG document of Width x Height.
    /// </summary>
    public class SvgExporter
    {
        public double Width { get; set; } = 600;

        public double Height { get; set; } = 400;

        public void Export(IPlotModel model, Stream stream)
        {
            new global::OxyPlot.SvgExporter { Width = Width, Height = Height }.Export(model, stream);
        }
    }
}
