/*
 * Supplies the name, info and value of a sequence trigger view model from the trigger model each
 * subclass returns through iTrigger. Each subclass supplies its own validation.
 */
using System.Collections.Generic;
using SMU.Model.Sequence;

namespace SMU.ViewModel.Sequence
{
    public abstract class SequenceTriggerViewModelBase : ViewModelBase, ISequenceTriggerViewModel
    {
        public abstract ISequenceTrigger iTrigger { get; }
        public string Name { get { return iTrigger.Name; } }
        public string Info { get { return iTrigger.Info; } }
        /// <summary>
        /// Joins the two texts in the form "Name: Info".
        /// </summary>
        public string FullInfo { get { return Name + ": " + Info; } }

        public string Value { get { return iTrigger.Value; } }

        public abstract bool GetIsValid(ref List<string> ErrorMessages, string path);

        public override void OpenAllExpanders(bool open)
        {

        }

    }
}
