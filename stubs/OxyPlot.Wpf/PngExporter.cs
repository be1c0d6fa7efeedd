// Stand-in for OxyPlot.Wpf (not served by NuGet here): PngExporter. A plain stand-in for a
// renderer: it writes a PNG image of the plot's size and background, without drawing the plot.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        public int Width { get; set; } = 700;

        public int Height { get; set; } = 400;

        public OxyColor Background { get; set; } = OxyColors.White;

        public double Resolution { get; set; } = 96;

        /// <summary>
        /// The model argument is never read, so any model, even null, gives the same plain
        /// background image; OxyPlot.Wpf's exporter renders the plot into it.
        /// </summary>
        public void ExportToFile(IPlotModel model, string fileName)
        {
            int width = (int)Math.Round(Width * Resolution / 96);
            int height = (int)Math.Round(Height * Resolution / 96);
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = Background.B;
                pixels[i + 1] = Background.G;
                pixels[i + 2] = Background.R;
                pixels[i + 3] = Background.A;
            }
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(width, height, Resolution, Resolution, PixelFormats.Bgra32, null, pixels, width * 4)));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        public static void Export(IPlotModel model, string fileName, int width, int height, OxyColor background, double resolution = 96)
        {
            new PngExporter { Width = width, Height = height, Background = background, Resolution = resolution }.ExportToFile(model, fileName);
        }
    }
}
