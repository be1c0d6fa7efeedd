/*
 * Time units for display, each pairing a symbol, which ToString returns, with a scale factor.
 */
namespace SMU.Model
{
    public abstract class TimeUnit : ITimeUnit
    {
        public abstract string Unit { get; }

        /// <summary>
        /// A factor relative to Second, which is 1; for example, 250 ms times 0.001 is 0.25 s.
        /// </summary>
        public abstract double Multiplier { get; }

        public override string ToString()
        {
            return string.Format("{0}", Unit);
        }
    }

    public class MilliSecond : TimeUnit
    {
        public override string Unit => "ms";

        public override double Multiplier => 0.001;

    }

    public class Second : TimeUnit
    {
        public override string Unit => "s";

        public override double Multiplier => 1;

    }

    public class MicroSecond : TimeUnit
    {
        public override string Unit => "µs";

        public override double Multiplier => 0.000001;
    }
}
