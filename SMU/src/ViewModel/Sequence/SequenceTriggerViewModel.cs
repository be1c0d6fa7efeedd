/*
 * Holds the trigger choice for one sequence step: a fixed list of three trigger view models (none,
 * command, DIO) for the view to choose from, with Trigger as the selected one. Selecting a trigger
 * writes its model into the step and moves the step's TriggerChanged subscription to that model.
 * Later trigger edits then surface through RaiseChangeEvent and this class's own TriggerChanged
 * event. Validation adds a "Trigger>" path segment and hands off to the selected trigger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    public class SequenceTriggerViewModel : ViewModelBase, IDetails
    {
        private SequenceStep step;
        private ISequenceTriggerViewModel trigger;

        public SequenceTriggerViewModel(ISequenceTrigger trigger, SequenceStep step)
        {
            this.step = step;

            Items = new ObservableCollection<ISequenceTriggerViewModel>();

            // Each check compares exact types. The matching kind wraps the given trigger and
            // becomes Trigger, and the other two wrap fresh defaults, so Items always holds three
            // entries in None, Command, DIO order. A trigger of any other type leaves Trigger
            // unset.
            if (trigger.GetType() == typeof(SequenceTriggerNone))
            {
                Trigger = new SequenceTriggerNoneViewModel(trigger as SequenceTriggerNone);
                Items.Add(Trigger);
            }
            else
            {
                Items.Add(new SequenceTriggerNoneViewModel(new SequenceTriggerNone()));
            }
            if (trigger.GetType() == typeof(SequenceTriggerCommand))
            {
                Trigger = new SequenceTriggerCommandViewModel(trigger as SequenceTriggerCommand);
                Items.Add(Trigger);
            }
            else
            {
                Items.Add(new SequenceTriggerCommandViewModel(new SequenceTriggerCommand()));
            }
            if (trigger.GetType() == typeof(SequenceTriggerDIO))
            {
                Trigger = new SequenceTriggerDIOViewModel(trigger as SequenceTriggerDIO);
                Items.Add(Trigger);
            }
            else
            {
                // The default DIO trigger takes the step's DIO configuration, so choosing it later
                // uses the same pins as the step.
                Items.Add(new SequenceTriggerDIOViewModel(new SequenceTriggerDIO(step.DioConfig)));
            }
        }

        public event EventHandler TriggerChanged;
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            // The base notification runs first, then outside listeners learn that this step's
            // trigger changed.
            TriggerChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnTriggerChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }
        public override string this[string columnName] => "";
        public ISequenceTriggerViewModel Trigger
        {
            get { return trigger; }
            set
            {
                if (trigger != null)
                {
                    // Moves the validation subscription to the new trigger, so results from the
                    // old one no longer reach this view model.
                    trigger.IsValidChanged -= ViewModel_ValidationDone;
                }
                trigger = value;
                trigger.IsValidChanged += ViewModel_ValidationDone;

                // The handler must come off the step's current model trigger before step.Trigger
                // is replaced; otherwise the discarded trigger would keep calling
                // OnTriggerChanged.
                step.Trigger.TriggerChanged -= OnTriggerChanged;
                step.Trigger = value.iTrigger;
                step.Trigger.TriggerChanged += OnTriggerChanged;

                // Runs after the swap, so TriggerChanged listeners already see the new model
                // trigger on the step.
                RaiseChangeEvent();

                RaisePropertyChanged("Trigger");
            }

        }
        public string Name => Trigger.Name;
        public string Info => Trigger.Info;
        /// <summary>
        /// string.Format turns a null trigger Value into an empty string instead of throwing.
        /// </summary>
        public string Value => string.Format("{0}", Trigger.Value);
        public ObservableCollection<ISequenceTriggerViewModel> Items { get; private set; }
        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool valid = true;
            path += "Trigger>";

            // &= runs both checks, so messages from this view model's rules and from the selected
            // trigger are all collected.
            valid &= CheckRules(ref ErrorMessages, path);
            valid &= Trigger.GetIsValid(ref ErrorMessages, path);

            return valid;
        }
        public override void OpenAllExpanders(bool open)
        {
            Trigger.OpenAllExpanders(open);
        }
    }
}
