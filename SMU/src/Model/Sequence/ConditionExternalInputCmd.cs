/*
 * A condition met by an external command, with no level, unit or instrument binding. Value is
 * fixed text and ignores writes, Min and Max are 0, the range and DIO hooks do nothing, and every
 * value is valid.
 */
using Instrument;

namespace SMU.Model.Sequence
{
    public class ConditionExternalInputCmd : ConditionBase
    {
        public override string Name => "Ext Cmd";

        public override string Info => "External Command";

        public override string Value { get { return "Ext Cmd"; } set { } }

        public override double Min => 0;

        public override double Max => 0;

        public override string SetInstrument(GenericInstrument settings)
        {
            return "";
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return "Ext Cmd";
        }

        /// <summary>
        /// Reports a change for an edited condition or for one still marked New.
        /// </summary>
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
            return new ConditionExternalInputCmd();
        }
    }
}
