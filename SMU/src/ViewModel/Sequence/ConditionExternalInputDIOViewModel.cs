using SMU.Model.Sequence;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for a condition met by DIO input pins; the view edits the state each pin waits
    /// for in Pins, which follow the input pins of the DIO configuration.
    /// </summary>
    public class ConditionExternalInputDIOViewModel : ConditionViewModelBase
    {
        private ConditionExternalInputDIO condition;

        public ConditionExternalInputDIOViewModel(ConditionExternalInputDIO condition)
        {
            Condition = condition;
            // A new DIO configuration rebuilds the model's pin list, so the view is told to
            // rebind.
            Condition.PropertyChanged += Condition_PropertyChanged;
        }

        private void Condition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Pins")
            {
                RaisePropertyChanged("Pins");
            }
        }

        public override string this[string columnName] => "";

        public ConditionExternalInputDIO Condition
        {
            get { return condition; }
            set
            {
                condition = value;
                RaisePropertyChanged("Condition");
            }
        }

        public ObservableCollection<Pin> Pins => Condition.Pins;

        public override ICondition iCondition
        {
            get { return Condition; }
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            path += "DIO>";
            return CheckRules(ref ErrorMessages, path);
        }
    }
}
