/*
 * A sequence action that jumps to a numbered step, valid from 1 up to the current step count.
 * SetMaxStepNum rebuilds the Steps list offered for selection. Setting Step or Steps raises the
 * change event and a property notification.
 */
using System.Collections.ObjectModel;

namespace SMU.Model.Sequence
{
    public class ActionJumpToStep : ActionBase
    {
        int step;
        int min = 1;
        int max;
        ObservableCollection<int> steps;
        public ActionJumpToStep(int step, int maxStepNum)
        {
            Step = step;
            SetMaxStepNum(maxStepNum);
        }
        public override string Name => "Jump";


        public override string Info => "Jump to Step x";

        public override string Value => string.Format("To S{0}", Step);

        public string Limits
        {
            get
            {
                return string.Format("Step {0} to {1}", min, max);
            }
        }

        public int Step
        {
            get
            {
                return step;
            }
            set
            {
                step = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Step", true);
            }
        }
        public override double Min => min;

        public override double Max => max;

        public ObservableCollection<int> Steps
        {
            get
            {
                return steps;
            }
            set
            {
                steps = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Steps", false);
            }
        }

        public override void ResetHasChanged()
        {
            HasChanged = false;
        }
        /// <summary>
        /// Rebuilds Steps as 1 to maxStepNum, so a count of 3 gives 1, 2, 3 and zero or a negative
        /// count gives an empty list. The Steps setter runs once, before the items are added.
        /// </summary>
        public override void SetMaxStepNum(int maxStepNum)
        {
            max = maxStepNum;
            Steps = new ObservableCollection<int>();
            for (int i = 1; i <= maxStepNum; i++)
            {
                Steps.Add(i);
            }
        }
        public override bool IsValidValue(object value)
        {
            try
            {
                // A boxed value that is not an int fails the cast and is caught, giving false.
                // Ints from 1 to Max pass, so with Max at 3 both 0 and 4 are rejected.
                int step = (int)value;
                if (step > 0 && step <= Max)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        public override IAction Duplicate()
        {
            return new ActionJumpToStep(step, max);
        }
    }
}
