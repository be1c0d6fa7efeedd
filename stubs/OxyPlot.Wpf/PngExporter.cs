// Stand-in for OxyPlot.Wpf (not served by NuGet here): PngExporter, which draws a PlotModel into
// a bitmap through WpfRenderContext and writes it as PNG.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Writes a plot as a PNG image of Width x Height (device-independent pixels) on Background.
    /// </summary>
    public class PngExporter
    {
        public int Width { get; set; } = 700;

        public int Height { get; set; } = 400;

        public OxyColor Background { get; set; } = OxyColors.White;

        public double Resolution { get; set; } = 96;

        public void ExportToFile(IPlotModel model, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                var bitmap = Render(model, Width, Height, Background, Resolution);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(stream);
            }
        }

        public static void Export(IPlotModel model, string fileName, int width, int height, OxyColor background, double resolution = 96)
        {
            new PngExporter { Width = width, Height = height, Background = background, Resolution = resolution }.ExportToFile(model, fileName);
        }

        /// <summary>
        /// Draws the plot into a visual (shared with XpsExporter): the background, then the model
        /// updated and laid out for this size.
        /// </summary>
        internal static DrawingVisual DrawPlot(IPlotModel model, double width, double height, OxyColor background)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                if (background.IsVisible())
                {
                    dc.DrawRectangle(new SolidColorBrush(WpfRenderContext.ToColor(background)), null, new Rect(0, 0, width, height));
                }
                var rc = new WpfRenderContext(dc, false);
                lock ((model as Model)?.SyncRoot ?? model)
                {
                    model.Update(true);
                    model.Render(rc, width, height);
                }
                rc.ResetClip();
            }
            return visual;
        }

        private static BitmapSource Render(IPlotModel model, int width, int height, OxyColor background, double resolution)
        {
            var visual = DrawPlot(model, width, height, background);
            var bitmap = new RenderTargetBitmap(
                (int)Math.Round(width * resolution / 96), (int)Math.Round(height * resolution / 96), resolution, resolution, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }
    }
}
