/*
 * The empty condition. It shows "None", accepts any value, and ignores range updates, DIO updates
 * and writes to Value. It reports a change only when edited or still New. SetInstrument binds
 * nothing and returns an empty string, and Duplicate returns a fresh instance.
 */
using Instrument;

namespace SMU.Model.Sequence
{
    public class ConditionNone : ConditionBase
    {
        public override string Name => "None";

        public override string Info => "No Condition Set";

        public override string Value { get { return "None"; } set { } }

        /// <summary>
        /// Min and Max are both 0, since no level is involved.
        /// </summary>
        public override double Min => 0;

        public override double Max => 0;

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return "None";
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        public override void SetCurrentRange(CurrentRange range)
        {
        }

        public override void SetVoltageRange(VoltageRange range)
        {
        }


        public override void SetDIOConfig(DIOConfig dioConfig)
        {
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

        public override ICondition Duplicate()
        {
            return new ConditionNone();
        }

        public override string SetInstrument(GenericInstrument settings)
        {
            return "";
        }
    }
}
