/*
 * Draws a line series through the render context's clipped-line call with an Aliased flag that
 * callers can switch. A point list is created on the first render, sized to that render's point
 * count, and then reused for later renders.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Collections.Generic;

namespace SMU.View
{
    public class MyLineSeries : LineSeries
    {
        /// <summary>
        /// Starts as true and is passed as the aliased argument of every clipped-line call, so
        /// lines draw aliased unless a caller sets this to false.
        /// </summary>
        public  bool Aliased { get; set; } = true;

        private List<ScreenPoint> outputBuffer;

        /// <summary>
        /// The minimum segment length is squared before the call (2 becomes 4) because the
        /// clipped-line call takes a squared distance.
        /// </summary>
        protected override void RenderLine(IRenderContext rc, OxyRect clippingRect, IList<ScreenPoint> pointsToRender)
        {
            var dashArray = this.ActualDashArray;

            // The buffer is only allocated once; later renders pass the same list back.
            if (this.outputBuffer == null)
            {
                this.outputBuffer = new List<ScreenPoint>(pointsToRender.Count);
            }

            // We can reuse the output list, since the renderer will not reference it after DrawLine returns.
            rc.DrawClippedLine(
                clippingRect,
                pointsToRender,
                this.MinimumSegmentLength * this.MinimumSegmentLength,
                this.GetSelectableColor(this.ActualColor),
                this.StrokeThickness,
                dashArray,
                this.LineJoin,
                this.Aliased,
                this.outputBuffer);
        }
    }
}
