/*
 * Wraps an external-command condition for the sequence editor. The base class reads its details
 * through iCondition, the indexer reports no error for any column, and validation checks only the
 * shared rules, under the path segment "Ext Cmd>".
 */
using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for a condition met by an external command; it has no editable fields.
    /// </summary>
    public class ConditionExternalInputCmdViewModel : ConditionViewModelBase
    {
        private ConditionExternalInputCmd condition;

        public ConditionExternalInputCmdViewModel(ConditionExternalInputCmd condition)
        {
            Condition = condition;
        }

        public override string this[string columnName] => "";

        public ConditionExternalInputCmd Condition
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
            // The segment goes onto a local copy of path, so the caller's string stays unchanged
            // for the next item.
            path += "Ext Cmd>";
            return CheckRules(ref ErrorMessages, path);
        }
    }
}
