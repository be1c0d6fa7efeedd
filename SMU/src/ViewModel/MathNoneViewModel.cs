using System.Collections.Generic;
using SMU.Model;

namespace SMU.ViewModel
{
    /// <summary>
    /// ViewModel for the Math None concrete class.
    /// </summary>
    public class MathNoneViewModel : MathViewModelBase
    {
        /// <summary>
        /// Placeholder math with no user values.
        /// </summary>
        private MathNone math;

        /// <summary>
        /// Construct for MathNoneViewModel
        /// </summary>
        /// <param name="math">Math object that inherits from IMath</param>
        public MathNoneViewModel(MathNone math)
        {
            Math = math;
        }

        /// <summary>
        /// Error reporting by property, will report on calibration properties.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public override string this[string columnName]
        {
            // There is nothing to validate, so every column reports no error.
            get
            {
                string result = "";
                return result;
            }
        }

        /// <summary>
        /// Math None object, doesn't have any user variables, but serves as placeholder.
        /// </summary>
        public MathNone Math
        {
            get { return math; }
            // There is no equality check, so assigning the same object still raises a change.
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

        /// <summary>
        ///  Determines if valid based on this or child view-models construction.
        /// </summary>
        /// <param name="ErrorMessages"> </param>
        /// <returns></returns>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            // Unlike the other math view-models, no path is added and CheckRules is not run, so
            // this is always valid.
            return true; //Nothing to check.
        }
    }
}
