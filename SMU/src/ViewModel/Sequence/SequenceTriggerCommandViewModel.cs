/*
 * Wraps a command-type sequence trigger so the base class can read its name, info and value
 * through iTrigger. It has no field errors, and validation only runs the shared rules under a
 * "Command>" path.
 */
using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    public class SequenceTriggerCommandViewModel : SequenceTriggerViewModelBase
    {
        private SequenceTriggerCommand trigger;

        public SequenceTriggerCommandViewModel(SequenceTriggerCommand trigger)
        {
            Trigger = trigger;
        }

        public override string this[string columnName]
        {
            get
            {
                return "";
            }
        }

        public SequenceTriggerCommand Trigger
        {
            get
            {
                return trigger;
            }
            set
            {
                trigger = value;
                RaisePropertyChanged("Trigger");
            }
        }

        public override ISequenceTrigger iTrigger
        {
            get { return Trigger; }
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;

            path += "Command>";

            // With valid fixed at true, the result is just what CheckRules returns.
            return valid & CheckRules(ref ErrorMessages, path);
        }

    }
}
