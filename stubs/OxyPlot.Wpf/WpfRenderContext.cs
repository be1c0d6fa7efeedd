// Stand-in for OxyPlot.Wpf (not served by NuGet here): the drawing surface that PlotView and the
// exporters hand to OxyPlot.Core's PlotModel.Render, drawing onto a WPF DrawingContext.
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Draws lines, polygons, rectangles, ellipses and text with a DrawingContext. Without a
    /// DrawingContext it only measures text (for the SVG exporter).
    /// </summary>
    internal class WpfRenderContext : RenderContextBase
    {
        private readonly DrawingContext dc;
        private bool clipped;

        public WpfRenderContext(DrawingContext dc, bool rendersToScreen)
        {
            this.dc = dc;
            RendersToScreen = rendersToScreen;
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (points.Count < 2 || !stroke.IsVisible() || thickness <= 0)
            {
                return;
            }
            dc.DrawGeometry(null, CreatePen(stroke, thickness, dashArray, lineJoin), CreateGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (points.Count < 2)
            {
                return;
            }
            dc.DrawGeometry(CreateBrush(fill), CreatePen(stroke, thickness, dashArray, lineJoin), CreateGeometry(points, true));
        }

        public override void DrawRectangle(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            dc.DrawRectangle(CreateBrush(fill), CreatePen(stroke, thickness, null, LineJoin.Miter), ToRect(rect));
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            var centre = new Point(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2));
            dc.DrawEllipse(CreateBrush(fill), CreatePen(stroke, thickness, null, LineJoin.Miter), centre, rect.Width / 2, rect.Height / 2);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
            {
                return;
            }

            var formatted = CreateText(text, fontFamily, fontSize, fontWeight, CreateBrush(fill));
            if (maxSize.HasValue)
            {
                formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
                formatted.Trimming = TextTrimming.CharacterEllipsis;
            }

            double dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;

            dc.PushTransform(new RotateTransform(rotate, p.X, p.Y));
            dc.DrawText(formatted, new Point(p.X + dx, p.Y + dy));
            dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return OxySize.Empty;
            }
            var formatted = CreateText(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override bool SetClip(OxyRect clippingRect)
        {
            ResetClip();
            dc.PushClip(new RectangleGeometry(ToRect(clippingRect)));
            clipped = true;
            return true;
        }

        public override void ResetClip()
        {
            if (clipped)
            {
                dc.Pop();
                clipped = false;
            }
        }

        private static FormattedText CreateText(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var weight = fontWeight > 0 ? FontWeight.FromOpenTypeWeight((int)Math.Clamp(fontWeight, 1, 999)) : System.Windows.FontWeights.Normal;
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize > 0 ? fontSize : 12, brush, 1.0);
        }

        private static Geometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(ToPoint(points[0]), closed, closed);
                context.PolyLineTo(points.Skip(1).Select(ToPoint).ToList(), true, true);
            }
            geometry.Freeze();
            return geometry;
        }

        private static Brush CreateBrush(OxyColor color)
        {
            if (!color.IsVisible())
            {
                return null;
            }
            var brush = new SolidColorBrush(ToColor(color));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// OxyPlot gives dashes in units of the line thickness, as WPF does.
        /// </summary>
        private static Pen CreatePen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0)
            {
                return null;
            }
            var pen = new Pen(CreateBrush(stroke), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter
            };
            if (dashArray != null && dashArray.Length > 0)
            {
                pen.DashStyle = new DashStyle(dashArray, 0);
            }
            pen.Freeze();
            return pen;
        }

        internal static Color ToColor(OxyColor color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static Point ToPoint(ScreenPoint point)
        {
            return new Point(point.X, point.Y);
        }

        internal static Rect ToRect(OxyRect rect)
        {
            return new Rect(rect.Left, rect.Top, Math.Max(0, rect.Width), Math.Max(0, rect.Height));
        }
    }
}
