using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for an empty condition slot; it has no editable fields, so the indexer never
    /// reports an error.
    /// </summary>
    public class ConditionNoneViewModel : ConditionViewModelBase
    {
        private ConditionNone condition;

        public ConditionNoneViewModel(ConditionNone condition)
        {
            Condition = condition;
        }

        public override string this[string columnName] => "";

        public ConditionNone Condition
        {
            get { return condition; }
            set
            {
                condition = value;
                RaisePropertyChanged("Condition");
            }
        }

        public override ICondition iCondition
        {
            get { return Condition; }
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            path += "None>";
            return CheckRules(ref ErrorMessages, path);
        }
    }
}
