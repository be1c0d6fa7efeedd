/*
 * Wraps one of a sequence step's actions (slot 1, 2 or 3) for editing and offers a fixed list of
 * candidate action view models to choose from. The constructor builds that list. It puts the
 * step's current action in its matching position and fresh defaults in the others, then assigns
 * the current one through the Action setter. The setter writes the chosen model action back into
 * the step slot, moves the change subscriptions and revalidates, so every selection change must go
 * through it. Change notifications from the model action reach listeners through OnActionChanged
 * and the ActionChanged event.
 */
using Instrument;
using SMU.Model.Sequence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SMU.ViewModel.Sequence
{
    public class ActionViewModel : ViewModelBase, IDetails
    {

        SequenceStep step;
        /// <summary>
        /// Selects which step slot this edits; only 1, 2 and 3 are written back by the Action
        /// setter, and any other value leaves the step untouched.
        /// </summary>
        int actionIndex;
        private int maxStepNum;
        private IActionViewModel action;
        private ObservableCollection<IActionViewModel> items;

        /// <summary>
        /// Raised from RaiseChangeEvent, including when the underlying model action reports a
        /// change through OnActionChanged.
        /// </summary>
        public event EventHandler ActionChanged;
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            if (ActionChanged != null)
            {
                ActionChanged(this, EventArgs.Empty);
            }
        }
        private void OnActionChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        /// <summary>
        /// This indexer reports no error text for any property name.
        /// </summary>
        public override string this[string parameterName] => "";

        /// <summary>
        /// Items always ends up in the order none, DIO, jump-to-step, stop. Types are compared
        /// exactly, so a subclass of one of these matches none of them, and Action is then left
        /// unset.
        /// </summary>
        public ActionViewModel(IAction action, SequenceStep step, int actionIndex, int maxStepNum, DIOConfig dioConfig)
        {
            this.actionIndex = actionIndex; ;
            this.step = step;
            MaxStepNum = maxStepNum;
            Items = new ObservableCollection<IActionViewModel>();

            // Item0 ActionNone
            if (action.GetType() == typeof(ActionNone))
            {
                Action = new ActionNoneViewModel(action as ActionNone);
                // Using the same instance for Action and its Items entry keeps the selection
                // identical to one of the listed candidates.
                Items.Add(Action);
            }
            else
            {
                Items.Add(new ActionNoneViewModel(new ActionNone()));
            }

            // Item ActionDIO
            if (action.GetType() == typeof(ActionDIO))
            {
                Action = new ActionDIOViewModel(action as ActionDIO);
                Items.Add(Action);
            }
            else
            {
                Items.Add(new ActionDIOViewModel(new ActionDIO(dioConfig)));
            }

            // Item 3 ActionJumpToStep
            if (action.GetType() == typeof(ActionJumpToStep))
            {
                Action = new ActionJumpToStepViewModel(action as ActionJumpToStep);
                Items.Add(Action);
            }
            else
            {
                // The default jump target is step 1, bounded by the current maximum step number.
                Items.Add(new ActionJumpToStepViewModel(new ActionJumpToStep(1, maxStepNum)));
            }

            // Item 4 ActionStop
            if (action.GetType() == typeof(ActionStop))
            {
                Action = new ActionStopViewModel(action as ActionStop);
                Items.Add(Action);
            }
            else
            {
                Items.Add(new ActionStopViewModel(new ActionStop()));
            }

            RaisePropertyChanged(nameof(Items));
         }
        /// <summary>
        /// Values above 25 are ignored without notice, and the previous maximum is kept.
        /// </summary>
        public int MaxStepNum
        {
            get => maxStepNum;
            set
            {
                if (value <= 25)
                {
                    maxStepNum = value;
                    RaisePropertyChanged(nameof(MaxStepNum));
                }
            }
        }

        public IActionViewModel Action
        {
            get => action;
            set
            {
                // Detach from the previous view model first, so a replaced action no longer
                // reports its validation to this one.
                if (action != null)
                {
                    action.IsValidChanged -= ViewModel_ValidationDone;
                }
                action = value;
                action.IsValidChanged += ViewModel_ValidationDone;
                // Before the new model action is stored in the step, the handler is removed from
                // the outgoing one. Only the action currently in the slot can then raise
                // OnActionChanged.
                switch (actionIndex)
                {
                    case 1:
                        step.Action1.ActionChanged -= OnActionChanged;
                        step.Action1 = value.iAction;
                        step.Action1.ActionChanged += OnActionChanged;

                        break;
                    case 2:
                        step.Action2.ActionChanged -= OnActionChanged;
                        step.Action2 = value.iAction;
                        step.Action2.ActionChanged += OnActionChanged;

                        break;
                    case 3:
                        step.Action3.ActionChanged -= OnActionChanged;
                        step.Action3 = value.iAction;
                        step.Action3.ActionChanged += OnActionChanged;
                        break;
                }
                RaiseChangeEvent();
                // Forces a fresh validation pass with a passing result after the switch. The step
                // limit is then reapplied so the newly chosen action gets the current maximum.
                ViewModel_ValidationDone(this, new ViewModelUIValidationEventArgs(true, new System.Windows.Controls.ValidationResult(true, "ReValidate")));
                SetMaxStepNum(maxStepNum);
                RaisePropertyChanged(nameof(Action));
            }
        }

        
        /// <summary>
        /// Name, Info and Value all read from the selected Action and require it to be set.
        /// </summary>
        public string Name => Action.Name;

        public string Info => Action.Info;

        public string Value => string.Format("{0}", Action.Value);
        public ObservableCollection<IActionViewModel> Items
        {
            get => items;
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Pushes the limit to the selected action and to every candidate in Items, so switching
        /// later keeps the same bound; a value above 25 changes nothing.
        /// </summary>
        public void SetMaxStepNum(int maxStepNum)
        {
            if (maxStepNum <= 25)
            {
                MaxStepNum = maxStepNum;
                Action.iAction.SetMaxStepNum(maxStepNum);
                foreach (var item in Items)
                {
                    item.iAction.SetMaxStepNum(maxStepNum);
                }
            }
        }

        /// <summary>
        /// Only the selected action receives the new DIO configuration; the other candidates in
        /// Items keep theirs.
        /// </summary>
        public void SetDIOConfig(DIOConfig dioConfig)
        {
            action.iAction.SetDIOConfig(dioConfig);
        }

        public void UpdateStepReferences(List<int> currentNumbers, List<int> newNumbers)
        {
            Action.UpdateStepReferences( currentNumbers, newNumbers);
        }
        /// <summary>
        /// True only when the selected view model is exactly a jump-to-step whose target equals
        /// stepNumber; other action types never count as references.
        /// </summary>
        public bool IsStepReferenced(int stepNumber)
        {
            if (Action.GetType() == typeof(ActionJumpToStepViewModel))
            {
                if (((ActionJumpToStepViewModel)Action).Action.Step == stepNumber)
                {
                    return true;
                }
            }
            return false;
        }    

        /// <summary>
        /// Path grows by one segment; for example, "Step 2&gt;" with number 1 becomes "Step
        /// 2&gt;Action 1&gt;". The non-short-circuit &amp;= runs both checks, so every error
        /// message is collected even after the first failure.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number)
        {
            var retval = true;
            path += $"Action {number}>";
            retval &= CheckRules(ref ErrorMessages, path);
            retval &= Action.GetIsValid(ref ErrorMessages, path);
            return retval;
        }

        public override void OpenAllExpanders(bool open)
        {
            Action.OpenAllExpanders(open);
        }
    }
}
