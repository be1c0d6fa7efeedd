/*
 * Binds the two text levels of a range condition to its model. The setters write Value1 and Value2
 * into the model, the model's change events are renamed to the view's property names, and the
 * indexer asks the model to judge each level. pathName, given by each subclass, names the
 * condition in the error path that GetIsValid builds.
 */
using SMU.Model.Sequence;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Base for the range conditions. Level 1 is the lower and level 2 the upper bound; both are
    /// typed with a unit and share it, and each is checked against the other.
    /// </summary>
    public abstract class ConditionDoubleLevelViewModel : ConditionViewModelBase
    {
        private ConditionDoubleLevel condition;
        private readonly string pathName;

        protected ConditionDoubleLevelViewModel(ConditionDoubleLevel condition, string pathName)
        {
            this.pathName = pathName;
            Condition = condition;
            // Either level moves the allowed span of the other, so both are checked again.
            Condition.PropertyChanged += Condition_PropertyChanged;
        }

        /// <summary>
        /// Raising a level's name again makes the binding read the indexer again, so the error
        /// shown for that level follows the model.
        /// </summary>
        private void Condition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value1":
                    RaisePropertyChanged("Level1Value");
                    RaisePropertyChanged("Limits1");
                    break;
                case "Value2":
                    RaisePropertyChanged("Level2Value");
                    RaisePropertyChanged("Limits2");
                    break;
                // The model's Limits belongs to level 1 and is shown as Limits1, while Limits2
                // keeps its name.
                case "Limits":
                    RaisePropertyChanged("Limits1");
                    break;
                case "Limits2":
                    RaisePropertyChanged("Limits2");
                    break;
            }
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == "Level1Value")
                {
                    // An empty string means valid; otherwise the model's own message for that
                    // level is shown.
                    return Condition.IsValidValue1(Condition.Value1) ? "" : Condition.ErrorMessage1;
                }
                if (columnName == "Level2Value")
                {
                    return Condition.IsValidValue2(Condition.Value2) ? "" : Condition.ErrorMessage2;
                }
                return "";
            }
        }

        public string Level1Value
        {
            get { return Condition.Value1; }
            set
            {
                // Equal text is skipped, so the model is not written and no change is raised.
                if (Level1Value != value)
                {
                    Condition.Value1 = value;
                    RaisePropertyChanged("Level1Value");
                }
            }
        }

        public string Level2Value
        {
            get { return Condition.Value2; }
            set
            {
                if (Level2Value != value)
                {
                    Condition.Value2 = value;
                    RaisePropertyChanged("Level2Value");
                }
            }
        }

        public string Limits1 => Condition.Limits;

        public string Limits2 => Condition.Limits2;

        public ConditionDoubleLevel Condition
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
            // Single & makes all three checks run, so a bad level 1 still lets level 2 add its
            // message.
            return CheckRules(ref ErrorMessages, path)
                & ValidItem("Level1Value", ref ErrorMessages, path)
                & ValidItem("Level2Value", ref ErrorMessages, path);
        }
    }
}
