/*
 * Wraps a stop action for the sequence editor. The base class reads its name and info through
 * iAction, and validation runs only the shared rules, under the path segment "Stop>".
 */
using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the action that ends the sequence; it has no editable fields.
    /// </summary>
    public class ActionStopViewModel : ActionViewModelBase
    {
        private ActionStop action;

        public ActionStopViewModel(ActionStop action)
        {
            Action = action;
        }

        /// <summary>
        /// An empty string for every column means no field can ever show an error.
        /// </summary>
        public override string this[string columnName] => "";

        public ActionStop Action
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
            // The segment goes onto a local copy of path, so the caller's string stays unchanged
            // for the next item.
            path += "Stop>";
            return CheckRules(ref ErrorMessages, path);
        }
    }
}
