/*
 * Wraps a step's Repeat model so the user can edit its value, see whether it is in range and be
 * told when it changes. The constructor attaches the given Repeat to the step through the Repeat
 * setter and subscribes to the model's RepeatChanged event. That event is passed on as this view
 * model's own change event. Edits to RepeatValue go straight into the model, and the indexer and
 * GetIsValid both judge that value by the model's IsValidValue.
 */
using SMU.Model.Sequence;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    public class RepeatViewModel : ViewModelBase,IDetails, IDataErrorInfo, INotifyDataErrorInfo
    {
        private SequenceStep step;

        public RepeatViewModel(Repeat repeat, SequenceStep step)
        {
            // The step must be stored before Repeat is assigned, because the Repeat setter writes
            // step.Repeat and would throw with a null step.
            this.step = step;
            Repeat = repeat;
            Repeat.RepeatChanged += OnRepeatChanged;
        }

        public event EventHandler RepeatChanged;
        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            RepeatChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnRepeatChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        public override string this[string columnName]
        {
            get
            {
                // Only RepeatValue is checked. An empty string means no error to the data-binding
                // error interface.
                if (columnName == "RepeatValue")
                {
                    if (Repeat.IsValidValue(Repeat.Value))
                    {
                        return "";
                    }
                    return $"Repeat, please enter a value in the range: {Repeat.Limits}";
                }
                return "";
            }
        }

        public string RepeatValue
        {
            get { return Repeat.Value; }
            set
            {
                // Comparing first means an unchanged value raises no PropertyChanged.
                if (RepeatValue != value)
                {
                    Repeat.Value = value;
                    RaisePropertyChanged("RepeatValue");
                }
            }
        }

        private Repeat repeat;

        public Repeat Repeat 
        { 
            get 
            { 
                return repeat;
            } 
            set
            {
                repeat = value;
                // Keeps the step and this view model pointing at the same Repeat object.
                step.Repeat = value;
                RaisePropertyChanged("Repeat");
            } 
        }

        public string Name => Repeat.Name;
        public string Info => Repeat.Info;
        /// <summary>
        /// Shows the repeat Count, not the editable text in Repeat.Value.
        /// </summary>
        public string Value => $"{Repeat.Count}";

        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool valid = true;

            path += "Repeat>";

            // The non-short-circuit & runs both checks, so the rule messages and the value-range
            // message are both added even when the first check fails.
            return valid & CheckRules(ref ErrorMessages, path) & ValidItem("RepeatValue", ref ErrorMessages, path);
        }

        public override void OpenAllExpanders(bool open)
        {
            
        }
    }
}
