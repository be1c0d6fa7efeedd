using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the condition met while the measured level lies outside the two levels.
    /// </summary>
    public class ConditionLevelExclusiveRangeViewModel : ConditionDoubleLevelViewModel
    {
        public ConditionLevelExclusiveRangeViewModel(ConditionLevelExclusiveRange condition) : base(condition, "Ex Range")
        {
        }
    }
}
