using System;
using System.Linq;

using MvvmHelper;

namespace SMU.Model.Data
{
    /// <summary>
    /// Table row implementation
    /// </summary>
    public class TableRow : ObservableObject
    {
        /// <summary>
        /// Index field
        /// </summary>
        private uint index;

        /// <summary>
        /// Step field
        /// </summary>
        private uint step;

        /// <summary>
        /// Repeat field
        /// </summary>
        private uint repeat;

        /// <summary>
        /// X field
        /// </summary>
        private string x;

        /// <summary>
        /// Y field
        /// </summary>
        private string y;

        /// <summary>
        /// Initializes a new instance of the <see cref="TableRow"/> class.
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="step">Step</param>
        /// <param name="repeat">Repeat</param>
        /// <param name="timeStamp">TimeStamp (DateTime)</param>
        /// <param name="y">Y</param>
        public TableRow(uint index, uint step, uint repeat, DateTime timeStamp, double y)
        {
            this.Index = index;
            this.Step = step;
            this.Repeat = repeat;
            // The ':' in a custom date format is replaced by the current culture's time separator.
            // The ffff specifier keeps four fractional digits by truncating, not rounding, so
            // 05.123456 s shows as 05.1234.
            this.X = string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff}", timeStamp);
            // Seven significant digits, and the exponent always has a sign and at least two
            // digits. For example, 0.0012345 becomes "1.234500e-03". The decimal mark follows the
            // current culture.
            this.Y = string.Format("{0:0.000000e+00}", y);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableRow"/> class.
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="step">Step</param>
        /// <param name="repeat">Repeat</param>
        /// <param name="timeSpan">Time Span</param>
        /// <param name="y">Y</param>
        public TableRow(uint index, uint step, uint repeat, TimeSpan timeSpan, double y)
        {
            this.Index = index;
            this.Step = step;
            this.Repeat = repeat;
            // TimeSpan custom formats need the literal '.' and ':' escaped. Whole days go into d
            // without padding, so 1 day 2 h 3 min 4.56789 s gives "1.02:03:04.5678".
            this.X = timeSpan.ToString(@"d\.hh\:mm\:ss\.ffff");
            this.Y = string.Format("{0:0.000000e+00}", y);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableRow"/> class.
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="step">Step</param>
        /// <param name="repeat">Repeat</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="xAxis">X-axis option</param>
        /// <param name="yAxis">Y-axis option</param>
        public TableRow(uint index, uint step, uint repeat, double x, double y, XAxisOptions xAxis, YAxisOptions yAxis)
        {
            this.Index = index;
            this.Step = step;
            this.Repeat = repeat;
            string formatX;
            // Elapsed time is plain seconds with six decimals, so 12.5 gives "12.500000". Every
            // other X option uses the same scientific form as Y.
            if (xAxis == XAxisOptions.ElapsedTime) 
                formatX = string.Format("{0:0.000000}", x);
            else 
                formatX = string.Format("{0:0.000000e+00}", x);
            this.X = formatX;
            // Every Y option, and any value outside the enum, produces the same scientific string,
            // so Y looks the same as in the other constructors.
            string formatY = yAxis switch
            {
                YAxisOptions.Voltage => string.Format("{0:0.000000e+00}", y),
                YAxisOptions.Current => string.Format("{0:0.000000e+00}", y),
                YAxisOptions.Power => string.Format("{0:0.000000e+00}", y),
                YAxisOptions.Resistance => string.Format("{0:0.000000e+00}", y),
                _ => string.Format("{0:0.000000e+00}", y)
            };
            this.Y = formatY;
        }

        /// <summary>
        /// Gets or sets Index
        /// </summary>
        public uint Index { get { return this.index; } set { this.index = value; RaisePropertyChanged(nameof(this.Index)); } }
        
        /// <summary>
        /// Gets or sets Step
        /// </summary>
        public uint Step { get { return this.step; } set { this.step = value; RaisePropertyChanged(nameof(this.Step)); } }

        /// <summary>
        /// Gets or sets Repeat
        /// </summary>
        public uint Repeat { get { return this.repeat; } set { this.repeat = value; RaisePropertyChanged(nameof(this.Repeat)); } }
        
        /// <summary>
        /// Gets or sets X
        /// </summary>
        public string X { get { return this.x; } set { this.x = value; RaisePropertyChanged(nameof(this.X)); } }
        
        /// <summary>
        /// Gets or sets Y
        /// </summary>
        public string Y { get { return this.y; } set { this.y = value; RaisePropertyChanged(nameof(this.Y)); } }
        
    }
}
