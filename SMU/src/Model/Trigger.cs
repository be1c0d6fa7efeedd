/*
 * Three trigger modes, each a fixed Name returned by ToString plus an Info text: no trigger, a
 * trigger before each next level, or a trigger before each shape repeat.
 */
namespace SMU.Model
{
    public class TriggerDisabled : ITrigger
    {
        public string Info => "All measurements will be processed without a trigger.";

        public string Name => "Disabled";

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Waits on every level step, whereas TriggerRepeatShape waits only between whole shapes.
    /// </summary>
    public class TriggerLevel : ITrigger
    {
        public string Info => "A trigger event will be necessary prior to setting the next level.";

        public string Name => "Level";

        public override string ToString()
        {
            return Name;
        }
    }

    public class TriggerRepeatShape : ITrigger
    {
        public string Info => "A trigger event will be necessary prior to repeating the next shape.";
        public string Name => "Repeat Shape";

        public override string ToString()
        {
            return Name;
        }
    }
}
