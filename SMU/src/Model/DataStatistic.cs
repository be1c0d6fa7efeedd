namespace SMU.Model
{
    /// <summary>
    /// Summary of one measured quantity over a data set, as built by
    /// SMUDataPoints.BuildStatistics.
    /// </summary>
    public class DataStatistic
    {
        public DataStatistic(string name, string unit, int count, double min, double max, double mean, double standardDeviation)
        {
            Name = name;
            Unit = unit;
            Count = count;
            Min = min;
            Max = max;
            Mean = mean;
            StandardDeviation = standardDeviation;
        }

        public string Name { get; private set; }

        public string Unit { get; private set; }

        /// <summary>
        /// The number of finite values the figures are built from.
        /// </summary>
        public int Count { get; private set; }

        public double Min { get; private set; }

        public double Max { get; private set; }

        public double Mean { get; private set; }

        /// <summary>
        /// The sample standard deviation, 0 for fewer than two values.
        /// </summary>
        public double StandardDeviation { get; private set; }
    }
}
