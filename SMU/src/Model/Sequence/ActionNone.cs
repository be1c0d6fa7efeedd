/*
 * Placeholder step that does nothing. It has fixed name and value text, accepts every value as
 * valid, and duplicates to a fresh instance, so no state is carried over.
 */
using Instrument;

namespace SMU.Model.Sequence
{
    public class ActionNone : ActionBase
    {
        public ActionNone() : base()
        {
        }

        public override string Name => "None";

        public override string Info => "Do nothing";

        public override string Value => "None";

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
            return new ActionNone();
        }
    }
}
