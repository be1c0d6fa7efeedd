/*
 * Range stores a fixed min, max and units, written once in the constructor, and formats them as
 * text. It accepts every value and counts as changed when flagged changed or new.
 */
using System;
using System.Linq;

namespace SMU.Model
{
    public class Range : ModelBase
    {
        private IUnits units;
        private double min;
        private double max;
        
        public Range(double min, double max, IUnits units)
        {
            this.min = min;
            this.max = max;
            this.Units = units;

            // Min and Max have no setters, so their change notifications are raised here after the
            // fields are stored.
            RaisePropertyChanged("Min", false, true, false);
            RaisePropertyChanged("Max", false, true, false);
        }

        public IUnits Units
        {
            get { return this.units; }
            private set
            {
                this.units = value;
                this.RaisePropertyChanged("Units");
            }
        }

        public override double Min { get { return this.min; } }
        public override double Max { get { return this.max; } }



        public override string ToString()
        {
            string s;
            // Format item {2} appends the units after both numbers, each given 2 as the second
            // argument to ToEngineeringNotation.
            s = String.Format("from {0}{2} to {1}{2}", Helpers.ToEngineeringNotation(this.Min, 2), Helpers.ToEngineeringNotation(this.Max, 2), Units);
            return s;
        }

        public override bool Changed()
        {
            return this.HasChanged || this.New;
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }
    }
}
