/*
 * Wraps a Delay model for the sequence editor: the value is edited as text through DelayValue,
 * checked by the indexer against the model's own range and reported with its limits. Assigning
 * Delay also writes it into the owning sequence step when one was given. Any property change on
 * the model re-raises the base change event plus DelayChanged. GetIsValid appends "Delay>" to the
 * error path and runs the base rules and the DelayValue check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SMU.Model;
using SMU.Model.Sequence;

namespace SMU.ViewModel
{
    public class DelayViewModel : ViewModelBase, IDetails
    {

        private SequenceStep step;
        private Delay delay;



        /// <summary>
        /// step is stored before Delay is assigned so that the setter can copy the delay into it;
        /// delay must not be null, since its PropertyChanged is subscribed right after.
        /// </summary>
        public DelayViewModel(Delay delay, SequenceStep step)
        {
            if (step != null)
            {
                this.step = step;
            }
            Delay = delay;
            this.Delay.PropertyChanged += OnDelayChanged;
        }

        public event EventHandler? DelayChanged;

        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            DelayChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDelayChanged(object? sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        private void Delay_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                RaisePropertyChanged("DelayValue");
            }
        }
        /// <summary>
        /// Only DelayValue is validated: an out-of-range value yields a message naming
        /// Delay.Limits, while a valid value or any other column yields an empty string, meaning no
        /// error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "DelayValue")
                {
                    if (Delay.IsValidValue(Delay.Value))
                    {
                        return "";
                    }
                    else
                    {
                        return string.Format("Delay, please enter a value in the range: {0}", Delay.Limits);
                    }
                    
                }
                else return "";
            }
        }

        public string DelayValue
        {
            get { return Delay.Value; }
            set
            {
                if (DelayValue != value)
                {
                    Delay.Value = value;
                    RaisePropertyChanged();
                }
            }
        }


        public Delay Delay
        {
            get { return delay; }
            set
            {
                delay = value;
                if (step != null)
                {
                    step.Delay = value;
                }
                RaiseChangeEvent();
                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get { return "Delay"; }
        }

        public string Info
        {
            get { return Delay.Limits; }
        }
        public string Value
        {
            get { return String.Format("{0}", Delay.Value); }
        }

        /// <summary>
        /// Uses &amp; rather than &amp;&amp; so both checks run and both add their messages; with
        /// path "Seq&gt;", each message carries "Seq&gt;Delay&gt;".
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool result = true;
            path += "Delay>";
            result &= CheckRules(ref ErrorMessages, path);
            result &= ValidItem("DelayValue", ref ErrorMessages, path);
            return result;
        }

        /// <summary>
        ///  For consistancy has to be here
        /// </summary>
        /// <param name="open"></param>
        public override void OpenAllExpanders(bool open)
        {
        }

    }

}
