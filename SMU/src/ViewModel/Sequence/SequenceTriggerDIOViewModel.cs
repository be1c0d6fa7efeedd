/*
 * Wraps a DIO sequence trigger for the step editor and exposes it through iTrigger for the shared
 * base properties. The indexer reports no field errors, so validation is only the shared rule
 * check under a "DIO>" path.
 */
using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    public class SequenceTriggerDIOViewModel : SequenceTriggerViewModelBase
    {
        private SequenceTriggerDIO trigger;

        public SequenceTriggerDIOViewModel(SequenceTriggerDIO trigger)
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

        public SequenceTriggerDIO Trigger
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

            path += "DIO>";

            // valid is always true here, so CheckRules alone decides the result.
            return valid & CheckRules(ref ErrorMessages, path);
        }
    }
}
