/*
 * A single-level condition for a measurement at or above Number. The constructor assigns through
 * the Number setter, so a level outside Min and Max leaves Number at 0.
 */
using Instrument;

namespace SMU.Model.Sequence
{
    public class ConditionLevelGtEq : ConditionSingleLevel
    {
        public ConditionLevelGtEq(double number, VoltageRange voltageRange, CurrentRange currentRange, IUnits units, GenericInstrument settings) 
            : base(voltageRange, currentRange, units, settings) 
        { 
            Number = number;
        }

        public override string Name => "Level >=";

        public override string Info => "Greater than or equal to the selected level.";

        public override ICondition Duplicate()
        {
            return new ConditionLevelGtEq(Number, voltageRange, currentRange, units, Settings);
        }
    }
}
