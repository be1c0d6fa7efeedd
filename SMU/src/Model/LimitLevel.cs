/*
 * Holds a numeric limit alongside a fixed display label that joins its engineering-notation value,
 * unit and description.
 */
using SMU.Model;

namespace SMU.Model
{
    public class LimitLevel
    {
        public LimitLevel(double value, string info, string unit)
        {
            Value = value;
            // The label is built once here, so it does not follow later changes.
            Info = Helpers.ToEngineeringNotation(value, 7) + unit + " (" + info + ")";
        }

        public double Value { get; private set; }
        public string Info { get; private set; }
    }
}
