/*
 * A two-level condition for a measurement outside the span from Number1 to Number2. It differs
 * from the inclusive range only in its name, info and fixed Value text.
 */
using Instrument;
using System;

namespace SMU.Model.Sequence
{
    public class ConditionLevelExclusiveRange : ConditionDoubleLevel
    {
        public ConditionLevelExclusiveRange(double number1, double number2, VoltageRange voltageRange, CurrentRange currentRange, 
            IUnits units, GenericInstrument settings) : base(voltageRange, currentRange, units, settings)
        {
            // Number2 is still 0 here, so when 0 < number1 < number2 the upper level is set first
            // and Number1 never exceeds Number2 while change events fire. Otherwise level 1 goes
            // first.
            if (Number2 < number1 && number1 < number2)
            {
                Number2 = number2;
                Number1 = number1;
            }
            else
            {
                Number1 = number1;
                Number2 = number2;
            }
        }

        public override string Name => "Exclusive Range";

        public override string Info => "Outside range\r\nlevel <= Min or Max <= level";

        public override string Value { get { return "Ex Range"; } set { } }

        public override ICondition Duplicate()
        {
            return new ConditionLevelExclusiveRange(Number1, Number2, voltageRange, currentRange, units, Settings);
        }
    }
}
