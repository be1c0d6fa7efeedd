using SMU.Model.Sequence;
using System.Collections.Generic;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// Base for condition view models; display properties forward to iCondition, so a subclass
    /// must return a non-null condition before any of them is read.
    /// </summary>
    public abstract class ConditionViewModelBase : ViewModelBase, IConditionViewModel
    {
        public abstract ICondition iCondition { get; }
        public string Name { get { return iCondition.Name; } }
        public string Info { get { return iCondition.Info; } }
        public string FullInfo { get { return Name + ": " + Info; } }
        public string Value { get { return iCondition.Value; } }

        public abstract bool GetIsValid(ref List<string> ErrorMessages, string path);

        public override void OpenAllExpanders(bool open)
        {

        }
    }
}
