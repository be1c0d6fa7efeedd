using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for a timeout condition. The time is typed with its unit (s, ms, µs or us) and
    /// checked against the instrument's timeout limits.
    /// </summary>
    public class ConditionTimeoutViewModel : ConditionViewModelBase
    {
        private ConditionTimeout condition;

        public ConditionTimeoutViewModel(ConditionTimeout condition)
        {
            Condition = condition;
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == "TimeoutValue")
                {
                    if (Condition.IsValidValue(Condition.Value))
                    {
                        return "";
                    }
                    return $"Timeout, please enter a value in the range: {Condition.Limits}";
                }
                return "";
            }
        }

        /// <summary>
        /// Text that does not parse makes the model throw, which the binding shows as the error.
        /// </summary>
        public string TimeoutValue
        {
            get { return Condition.Value; }
            set
            {
                if (TimeoutValue != value)
                {
                    Condition.Value = value;
                    RaisePropertyChanged("TimeoutValue");
                }
            }
        }

        public string Limits => Condition.Limits;

        public ConditionTimeout Condition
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
            path += "Timeout>";
            return CheckRules(ref ErrorMessages, path) & ValidItem("TimeoutValue", ref ErrorMessages, path);
        }
    }
}
