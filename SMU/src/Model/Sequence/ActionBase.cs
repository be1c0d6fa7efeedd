/*
 * Shared base for sequence actions. RaiseChangeEvent fires ActionChanged, Min and Max are fixed at
 * 0, and an action counts as changed when HasChanged or New is set. Name, info, value text,
 * resetting changes and duplication are left to subclasses. SetMaxStepNum and SetDIOConfig do
 * nothing here, and SetInstrument returns an empty string.
 */
using Instrument;
using System;

namespace SMU.Model.Sequence
{
    public abstract class ActionBase : ModelBase, IAction
    {
        public ActionBase() : base()
        {

        }

        public event EventHandler ActionChanged;

        public override void RaiseChangeEvent()
        {
            ActionChanged?.Invoke(this, EventArgs.Empty);
        }

        public override double Min => 0;

        public override double Max => 0;

        public abstract string Name { get; }

        public abstract string Info { get; }

        public abstract string Value { get; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Changed()
        {
            return HasChanged || New;
        }

        public abstract void ResetHasChanged();

        public virtual void SetMaxStepNum(int maxStepNum)
        {

        }

        public virtual void SetDIOConfig(DIOConfig dioConfig)
        {

        }

        public string SetInstrument(GenericInstrument settings)
        {
            return "";
        }

        public abstract IAction Duplicate();
    }
}
