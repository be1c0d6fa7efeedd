using SMU.Model;
using SMU.Model.Sequence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Wraps one of a step's three condition slots and offers a candidate view model for each
    /// condition type, so switching type keeps an edited candidate.
    /// </summary>
    public class ConditionViewModel : ViewModelBase, IDetails
    {
        SequenceStep step;
        int conditionIndex;
        private IConditionViewModel condition;
        private ObservableCollection<IConditionViewModel> items;

        public event EventHandler ConditionChanged;
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            ConditionChanged?.Invoke(this, EventArgs.Empty);
        }
        private void OnConditionChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        public override string this[string parameterName] => "";

        /// <summary>
        /// conditionIndex selects step.Cond1 to Cond3. Items is built in a fixed order (None,
        /// Level &lt;=, Level &gt;=, Range, Ex Range, Timeout, Ext Cmd, DIO), and the condition's own
        /// type becomes the selected entry. New level candidates start at 0 V on the step's
        /// ranges, a new timeout at the instrument's shortest timeout.
        /// </summary>
        public ConditionViewModel(ICondition condition, SequenceStep step, int conditionIndex, DIOConfig dioConfig)
        {
            this.conditionIndex = conditionIndex;
            this.step = step;
            Items = new ObservableCollection<IConditionViewModel>();

            VoltageRange voltageRange = step.Mode.VoltageRange;
            CurrentRange currentRange = step.Mode.CurrentRange;

            if (condition.GetType() == typeof(ConditionNone))
            {
                Condition = new ConditionNoneViewModel(condition as ConditionNone);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionNoneViewModel(new ConditionNone()));
            }

            if (condition.GetType() == typeof(ConditionLevelLtEq))
            {
                Condition = new ConditionLevelLtEqViewModel(condition as ConditionLevelLtEq);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionLevelLtEqViewModel(new ConditionLevelLtEq(0, voltageRange, currentRange, new Volt(), step.Settings)));
            }

            if (condition.GetType() == typeof(ConditionLevelGtEq))
            {
                Condition = new ConditionLevelGtEqViewModel(condition as ConditionLevelGtEq);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionLevelGtEqViewModel(new ConditionLevelGtEq(0, voltageRange, currentRange, new Volt(), step.Settings)));
            }

            if (condition.GetType() == typeof(ConditionLevelInclusiveRange))
            {
                Condition = new ConditionLevelInclusiveRangeViewModel(condition as ConditionLevelInclusiveRange);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionLevelInclusiveRangeViewModel(new ConditionLevelInclusiveRange(0, 0, voltageRange, currentRange, new Volt(), step.Settings)));
            }

            if (condition.GetType() == typeof(ConditionLevelExclusiveRange))
            {
                Condition = new ConditionLevelExclusiveRangeViewModel(condition as ConditionLevelExclusiveRange);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionLevelExclusiveRangeViewModel(new ConditionLevelExclusiveRange(0, 0, voltageRange, currentRange, new Volt(), step.Settings)));
            }

            if (condition.GetType() == typeof(ConditionTimeout))
            {
                Condition = new ConditionTimeoutViewModel(condition as ConditionTimeout);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionTimeoutViewModel(new ConditionTimeout(step.Settings.Limits.SequenceConditionTimeoutMin, step.Settings)));
            }

            if (condition.GetType() == typeof(ConditionExternalInputCmd))
            {
                Condition = new ConditionExternalInputCmdViewModel(condition as ConditionExternalInputCmd);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionExternalInputCmdViewModel(new ConditionExternalInputCmd()));
            }

            if (condition.GetType() == typeof(ConditionExternalInputDIO))
            {
                Condition = new ConditionExternalInputDIOViewModel(condition as ConditionExternalInputDIO);
                Items.Add(Condition);
            }
            else
            {
                Items.Add(new ConditionExternalInputDIOViewModel(new ConditionExternalInputDIO(dioConfig)));
            }

            RaisePropertyChanged(nameof(Items));
        }

        public IConditionViewModel Condition
        {
            get => condition;
            set
            {
                // The validation handler is moved from the old condition to the new one so that
                // only the selected condition reports.
                if (condition != null)
                {
                    condition.IsValidChanged -= ViewModel_ValidationDone;
                }
                condition = value;
                condition.IsValidChanged += ViewModel_ValidationDone;
                switch (conditionIndex)
                {
                    case 1:
                        // The step's slot is swapped for the new model, and change notification
                        // moves from the old condition model to the new one.
                        step.Cond1.ConditionChanged -= OnConditionChanged;
                        step.Cond1 = value.iCondition;
                        step.Cond1.ConditionChanged += OnConditionChanged;
                        break;
                    case 2:
                        step.Cond2.ConditionChanged -= OnConditionChanged;
                        step.Cond2 = value.iCondition;
                        step.Cond2.ConditionChanged += OnConditionChanged;
                        break;
                    case 3:
                        step.Cond3.ConditionChanged -= OnConditionChanged;
                        step.Cond3 = value.iCondition;
                        step.Cond3.ConditionChanged += OnConditionChanged;
                        break;
                }
                // The step passes range changes only to the conditions it holds, so a candidate
                // gets the mode's present ranges when it is selected.
                value.iCondition.SetVoltageRange(step.Mode.VoltageRange);
                value.iCondition.SetCurrentRange(step.Mode.CurrentRange);
                RaiseChangeEvent();
                // A successful validation result is raised so that listeners re-validate after the
                // type change.
                ViewModel_ValidationDone(this, new ViewModelUIValidationEventArgs(true, new System.Windows.Controls.ValidationResult(true, "ReValidate")));
                RaisePropertyChanged(nameof(Condition));
            }
        }

        public string Name => Condition.Name;

        public string Info => Condition.Info;

        public string Value => string.Format("{0}", Condition.Value);

        public ObservableCollection<IConditionViewModel> Items
        {
            get => items;
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number)
        {
            var retval = true;
            // The path gains a "Condition n>" segment, so error messages show where each failure
            // occurred.
            path += $"Condition {number}>";
            retval &= CheckRules(ref ErrorMessages, path);
            retval &= Condition.GetIsValid(ref ErrorMessages, path);
            return retval;
        }

        public override void OpenAllExpanders(bool open)
        {
            Condition.OpenAllExpanders(open);
        }
    }
}
