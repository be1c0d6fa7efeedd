using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the condition met while the measured level lies within the two levels.
    /// </summary>
    public class ConditionLevelInclusiveRangeViewModel : ConditionDoubleLevelViewModel
    {
        public ConditionLevelInclusiveRangeViewModel(ConditionLevelInclusiveRange condition) : base(condition, "Range")
        {
        }
    }
}
