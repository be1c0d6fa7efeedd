/*
 * Wraps the no-trigger choice for a sequence step and exposes it through iTrigger, so name, info
 * and value come from the model. No field errors are reported, and validation runs the shared
 * rules under a "None>" path.
 */
using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    public class SequenceTriggerNoneViewModel : SequenceTriggerViewModelBase
    {
        private SequenceTriggerNone trigger;

        public SequenceTriggerNoneViewModel(SequenceTriggerNone trigger)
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

        public SequenceTriggerNone Trigger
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

            path += "None>";

            // The result equals CheckRules, since valid never changes from true.
            return valid & CheckRules(ref ErrorMessages, path);
        }
    }
}
