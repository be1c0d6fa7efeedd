/*
 * A sequence action that stops the sequence. It has no value to edit, so every value is accepted
 * as valid, and a duplicate is a fresh instance.
 */
namespace SMU.Model.Sequence
{
    public class ActionStop : ActionBase
    {
        public ActionStop()
        {
        }

        public override string Name => "Stop";

        public override string Info => "Stop Sequence";

        public override string Value => "Stop";

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

        public override IAction Duplicate()
        {
            return new ActionStop();
        }
    }
}
