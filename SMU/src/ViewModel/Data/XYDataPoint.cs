/*
 * A pair of X and Y values with their timestamps and index, step and repeat tags, set once through
 * the constructor, built by the two-dataset join and read by the graph and table builders.
 */
using System;

namespace SMU.ViewModel.Data
{
    public class XYDataPoint
    {
        public XYDataPoint(uint index, uint step, uint repeat, double x, double y, DateTime dtX, DateTime dtY)
        {
            Index = index;
            Step = step;
            Repeat = repeat;
            X = x;
            Y = y;
            DtX = dtX;
            DtY = dtY;
        }

        public uint Index { get; private set; }
        public uint Step { get; private set; }
        public uint Repeat { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public DateTime DtX { get; private set; }
        public DateTime DtY { get; private set; }
    }
}
