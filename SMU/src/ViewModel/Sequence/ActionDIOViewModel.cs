using SMU.Model.Sequence;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the action that sets DIO output pins; the view edits the state of each pin
    /// in Pins, which follow the output pins of the DIO configuration.
    /// </summary>
    public class ActionDIOViewModel : ActionViewModelBase
    {
        private ActionDIO action;

        public ActionDIOViewModel(ActionDIO action)
        {
            Action = action;
            // A new DIO configuration rebuilds the model's pin list, so the view is told to
            // rebind.
            Action.PropertyChanged += Action_PropertyChanged;
        }

        private void Action_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Pins")
            {
                RaisePropertyChanged("Pins");
            }
        }

        public override string this[string columnName] => "";

        public ActionDIO Action
        {
            get { return action; }
            set
            {
                action = value;
                RaisePropertyChanged("Action");
            }
        }

        public List<Pin> Pins => Action.Pins;

        public override IAction iAction
        {
            get { return Action; }
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            path += "DIO>";
            return CheckRules(ref ErrorMessages, path);
        }
    }
}
