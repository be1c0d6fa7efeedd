using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the condition met while the measured level is at or below the level.
    /// </summary>
    public class ConditionLevelLtEqViewModel : ConditionSingleLevelViewModel
    {
        public ConditionLevelLtEqViewModel(ConditionLevelLtEq condition) : base(condition, "Level <=")
        {
        }
    }
}
