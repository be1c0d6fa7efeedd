using SMU.Model.Sequence;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Base for the conditions that compare a measurement with one level. The level is typed with
    /// its unit (V, A, W or Ohm, with n, µ, u, m, k or M), and the unit typed decides what is
    /// measured.
    /// </summary>
    public abstract class ConditionSingleLevelViewModel : ConditionViewModelBase
    {
        private ConditionSingleLevel condition;
        private readonly string pathName;

        protected ConditionSingleLevelViewModel(ConditionSingleLevel condition, string pathName)
        {
            this.pathName = pathName;
            Condition = condition;
            // Range and instrument changes move the limits, so the level is checked again.
            Condition.PropertyChanged += Condition_PropertyChanged;
        }

        private void Condition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                case "Limits":
                    RaisePropertyChanged("LevelValue");
                    RaisePropertyChanged("Limits");
                    break;
            }
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == "LevelValue")
                {
                    if (Condition.IsValidValue(Condition.Value))
                    {
                        return "";
                    }
                    return $"Level Condition, please enter a value in the range: {Condition.ActiveLimits}";
                }
                return "";
            }
        }

        /// <summary>
        /// Text whose unit does not parse makes the model throw, which the binding shows as the
        /// error; the model then shows the rejected text until a good value is entered.
        /// </summary>
        public string LevelValue
        {
            get { return Condition.Value; }
            set
            {
                if (LevelValue != value)
                {
                    Condition.Value = value;
                    RaisePropertyChanged("LevelValue");
                }
            }
        }

        /// <summary>
        /// The span allowed for the unit in use, e.g. "2V to 21V".
        /// </summary>
        public string Limits => Condition.ActiveLimits;

        public ConditionSingleLevel Condition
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
            path += pathName + ">";
            return CheckRules(ref ErrorMessages, path) & ValidItem("LevelValue", ref ErrorMessages, path);
        }
    }
}
