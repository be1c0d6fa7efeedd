using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Base for action view models; display properties forward to iAction, so a subclass must
    /// return a non-null action before any of them is read.
    /// </summary>
    public abstract class ActionViewModelBase : ViewModelBase, IActionViewModel
    {
        public abstract IAction iAction { get; }
        public string Name { get { return iAction.Name; } }
        public string Info { get { return iAction.Info; } }
        public string FullInfo { get { return Name + ": " + Info; } }
        public string Value { get { return iAction.Value; } }

        /// <summary>
        /// Only a jump refers to other steps; every other action keeps nothing to remap.
        /// </summary>
        public virtual void UpdateStepReferences(List<int> currentNumbers, List<int> newNumbers)
        {
        }

        public abstract bool GetIsValid(ref List<string> ErrorMessages, string path);

        public override void OpenAllExpanders(bool open)
        {

        }
    }
}
