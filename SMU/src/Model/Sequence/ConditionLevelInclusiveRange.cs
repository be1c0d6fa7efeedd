/*
 * A two-level condition for a measurement within Number1 to Number2 inclusive. Duplicate copies
 * both levels, the ranges, the unit and the settings into a new instance.
 */
using Instrument;
using System;

namespace SMU.Model.Sequence
{
    public class ConditionLevelInclusiveRange : ConditionDoubleLevel
    {
        public ConditionLevelInclusiveRange(double number1, double number2, VoltageRange voltageRange, CurrentRange currentRange, IUnits units, GenericInstrument settings) : base(voltageRange, currentRange, units, settings)
        { 
            // Number2 still holds 0 here, so for 0 < number1 < number2, setting level 1 first
            // would briefly put it above level 2.
            if(Number2 < number1 && number1 < number2)
            {
                // Assign Number2 first. The magic of COM interfaces wants to assign Number 1 before Number 2
                Number2 = number2;
                Number1 = number1;
            }
            else
            {
                Number1 = number1;
                Number2 = number2;
            }
        }

        public override string Name => "Range";

        public override string Info => "Within range\r\nMin <= level <= Max";

        public override string Value { get { return "Range"; } set { } }
        public override ICondition Duplicate()
        {
            return new ConditionLevelInclusiveRange(Number1, Number2, voltageRange, currentRange, units, Settings);
        }
    }
}
