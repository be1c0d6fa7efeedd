/*
 * Maps a series number to a line colour and dash style for plotting. GetSeriesColour picks one of
 * eight colour rows, a channel rotation and a line style from the number. GraphSeriesSettings
 * carries the colour and style, and also offers the colour as a WPF brush.
 */
using OxyPlot;
using System.Windows.Media;

namespace SMU.Model.Data
{
    public static class GraphColours
    {
        public static GraphSeriesSettings GetSeriesColour(int seriesNumber)
        {
            LineStyle[] lineStyles = { LineStyle.Solid, LineStyle.Dot, LineStyle.Dash, LineStyle.DashDot, LineStyle.DashDashDot };
            byte[,] rgb = new byte[,] { { 255, 0, 0 }, { 255, 255, 0 }, { 255, 128, 0 }, { 255, 255, 128 }, { 255, 128, 128 }, { 128, 0, 0 }, { 128, 128, 0 }, { 128, 255, 0 } };
            // 8 rows times 3 channels gives 24 steps per cycle, and each row serves three
            // consecutive series, one per rotation.
            int rgbSequenceLength = (rgb.GetUpperBound(0) + 1) * (rgb.GetUpperBound(1) + 1);
            int quad = seriesNumber / rgbSequenceLength;
            // Example: series 25 gives quad 1, pos (25 - 24) / 3 = 0 and rotate 25 % 3 = 1, so it
            // uses row 0 rotated once, drawn with the second line style.
            int pos = (seriesNumber - quad * rgbSequenceLength) / 3;
            int rotate = (seriesNumber % 3);
            byte r = rgb[pos, 0];
            byte g = rgb[pos, 1];
            byte b = rgb[pos, 2];
            // Each pass moves the channels one place: r takes b, b takes g and g takes the old r.
            for (int i = 0; i < rotate; i++)
            {
                byte temp;
                temp = r;
                r = b;
                b = g;
                g = temp;
            }
            OxyColor colour = OxyColor.FromRgb(r, g, b);
            // After five full cycles the styles repeat; series 130 gives quad 5, which wraps to 0.
            if(quad >= lineStyles.Length)
            {
                quad = quad % lineStyles.Length;
            }
            return new GraphSeriesSettings(colour, lineStyles[quad]);
        }
    }
    public class GraphSeriesSettings
    {
        public GraphSeriesSettings(OxyColor colour, LineStyle lineStyle)
        {
            Colour = colour;
            LineStyle = lineStyle;
        }

        public OxyColor Colour { get; private set; }   
        public Brush Brush
        {
            // A new opaque brush is built from the stored RGB channels on every read.
            get { return new SolidColorBrush(System.Windows.Media.Color.FromRgb(Colour.R, Colour.G, Colour.B)); }
        }    
        public LineStyle LineStyle { get; private set; }   
    }
}
