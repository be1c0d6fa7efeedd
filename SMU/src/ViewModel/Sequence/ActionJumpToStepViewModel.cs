using SMU.Model.Sequence;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the action that jumps to another step. The target is a step number, so it
    /// is remapped whenever the steps are renumbered.
    /// </summary>
    public class ActionJumpToStepViewModel : ActionViewModelBase
    {
        private ActionJumpToStep action;

        public ActionJumpToStepViewModel(ActionJumpToStep action)
        {
            Action = action;
            // The model rebuilds Steps when the step count changes and may have its Step set by a
            // renumbering, so both are passed on to the view.
            Action.PropertyChanged += Action_PropertyChanged;
        }

        private void Action_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Step":
                    RaisePropertyChanged("Step");
                    break;
                case "Steps":
                    RaisePropertyChanged("Steps");
                    RaisePropertyChanged("Limits");
                    break;
            }
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == "Step")
                {
                    if (Action.IsValidValue(Action.Step))
                    {
                        return "";
                    }
                    return $"Jump, please select a step in the range: {Action.Limits}";
                }
                return "";
            }
        }

        public ActionJumpToStep Action
        {
            get { return action; }
            set
            {
                action = value;
                RaisePropertyChanged("Action");
            }
        }

        public int Step
        {
            get { return Action.Step; }
            set
            {
                if (Step != value)
                {
                    Action.Step = value;
                }
            }
        }

        public ObservableCollection<int> Steps => Action.Steps;

        public string Limits => Action.Limits;

        public override IAction iAction
        {
            get { return Action; }
        }

        /// <summary>
        /// The target moves to the new number paired with its old one. The search stops at the
        /// first match: after a duplicate or a move the old numbers can repeat or cross, e.g. old
        /// [1,3,2] to new [1,2,3] must turn 3 into 2 and not on into 3 again.
        /// </summary>
        public override void UpdateStepReferences(List<int> currentNumbers, List<int> newNumbers)
        {
            for (int i = 0; i < currentNumbers.Count; i++)
            {
                if (currentNumbers[i] == Action.Step)
                {
                    Step = newNumbers[i];
                    break;
                }
            }
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            path += "Jump>";
            // & rather than && so both checks add their messages.
            return CheckRules(ref ErrorMessages, path) & ValidItem("Step", ref ErrorMessages, path);
        }
    }
}
