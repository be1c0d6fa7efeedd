/*
 * View model for the mx+b math setting: M is edited as text through MathMValue and checked against
 * the model's range, while B is a steady source handled by its own SteadySourceViewModel. Property
 * changes from that child view model are re-raised under this view model's names so bindings here
 * refresh. GetIsValid appends "mx+b>" to the path and combines the base rules, the child's
 * validation and the M check.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SMU.Model;

namespace SMU.ViewModel
{
    /// <summary>
    /// ViewModel for the Math MX + B concrete class.
    /// </summary>
    public class MathMXPlusBViewModel : MathViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private MathMXPlusB math;
        private SteadySourceViewModel steadySourceVM;
        /// <summary>
        /// Construct for MathMXPlusBViewModel
        /// </summary>
        /// <param name="math">Math object inheriting from IMath</param>
        public MathMXPlusBViewModel(MathMXPlusB math)
        {
            Math = math;
            SteadySourceVM = new SteadySourceViewModel(math.B);
        }

        /// <summary>
        /// Maps child names to this view model's names: MValue becomes MathMValue, and both
        /// SourceValue and Settings become SourceValue; other names are not forwarded.
        /// </summary>
        private void SourceVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MValue":
                    RaisePropertyChanged("MathMValue");
                    break;
                case "SourceValue":
                case "Settings":
                    RaisePropertyChanged("SourceValue");
                    break;
            }
        }
        /// <summary>
        /// Error reporting by property, will report on calibration properties.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public override string this[string columnName]
        {
            get
            {
                // Only MathMValue is checked: an invalid M returns a message naming Math.MLimits,
                // and anything else returns an empty string, meaning no error.
                if (columnName == "MathMValue")
                {
                    if (Math.IsValidValue(Math.MValue))
                    {
                        return "";
                    }
                    else
                    {
                        return string.Format("M, please enter a value in the range: {0}", Math.MLimits);
                    }

                }

                return "";
            }
        }

        public string MathMValue
        {
            get { return Math.MValue; }
            set
            {
                if (MathMValue != value)
                {
                    Math.MValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        public MathMXPlusB Math
        {
            get { return math; }
            set
            {
                math = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// IMath construct required by base abstract class
        /// </summary>
        public override IMath iMath { get => Math; }

        public SteadySourceViewModel SteadySourceVM
        {
            get => steadySourceVM;
            // The old subscription is removed before the new one is added, so replacing the child
            // never leaves two handlers forwarding changes; the value must not be null.
            private set
            {
                if (steadySourceVM != null)
                {
                    steadySourceVM.PropertyChanged -= SourceVM_PropertyChanged;
                }
                steadySourceVM = value;
                steadySourceVM.PropertyChanged += SourceVM_PropertyChanged;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///  Determines if valid based on this or child view-models construction.
        /// </summary>
        /// <param name="ErrorMessages"> </param>
        /// <returns></returns>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            // &= keeps evaluating after a failure, so all three checks add their messages; path
            // "Seq>" becomes "Seq>mx+b>" in each of them.
            bool result = true;
            path += "mx+b>";
            result &= CheckRules(ref ErrorMessages, path);
            result &= SteadySourceVM.GetIsValid(ref ErrorMessages, path);
            result &= ValidItem("MathMValue", ref ErrorMessages, path);
            return result;
        }

    }

}
