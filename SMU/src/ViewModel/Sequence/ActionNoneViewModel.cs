using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for an empty action slot; it has no editable fields, so the indexer never
    /// reports an error.
    /// </summary>
    public class ActionNoneViewModel : ActionViewModelBase
    {
        private ActionNone action;

        public ActionNoneViewModel(ActionNone action)
        {
            Action = action;
        }

        public override string this[string columnName] => "";

        public ActionNone Action
        {
            get { return action; }
            set
            {
                action = value;
                RaisePropertyChanged("Action");
            }
        }

        public override IAction iAction
        {
            get { return Action; }
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            path += "None>";
            return CheckRules(ref ErrorMessages, path);
        }
    }
}
