using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the condition met while the measured level is at or above the level.
    /// </summary>
    public class ConditionLevelGtEqViewModel : ConditionSingleLevelViewModel
    {
        public ConditionLevelGtEqViewModel(ConditionLevelGtEq condition) : base(condition, "Level >=")
        {
        }
    }
}
