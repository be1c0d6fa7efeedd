using System.Collections.Generic;
using System.ComponentModel;
using SMU.Model;

namespace SMU.ViewModel
{
    /// <summary>
    /// ViewModel for the Math % Ratio concrete class.
    /// </summary>
    public class MathPercentRatioViewModel : MathViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private MathPercentRatio math;
        /// <summary>
        /// Holds the reference source view-model. It is only replaced through SteadySourceVM, which
        /// moves the change subscription.
        /// </summary>
        private SteadySourceViewModel steadySourceVM;

        /// <summary>
        /// Construct for MathPercentRatioViewModel. 
        /// </summary>
        /// <param name="math"></param>
        public MathPercentRatioViewModel(MathPercentRatio math)
        {
            Math = math;
            // Wraps the model's Reference, the value the ratio is taken against.
            SteadySourceVM = new SteadySourceViewModel(math.Reference);
        }

        /// <summary>
        /// A new source value and new source settings both change the reference, so both are
        /// reported to bindings here as SourceValue.
        /// </summary>
        private void SourceVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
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
                // This view-model has no fields of its own to check; the reference source is
                // checked through GetIsValid.
                string result = "";
                return result;
            }
        }
        /// <summary>
        /// Math % ratio object, knows how to calc; V / Vref = % value.
        /// </summary>
        public MathPercentRatio Math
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
        /// <summary>
        /// Reference source view-model. The private setter unsubscribes from the old one before
        /// subscribing to the new one, and a null value throws.
        /// </summary>
        public SteadySourceViewModel SteadySourceVM
        {
            get => steadySourceVM;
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
            bool result = true;
            // For example, a path of "Step>" becomes "Step>% Ratio>".
            path += "% Ratio>";
            // With &=, the source check runs even if the rules fail, so all messages are
            // collected.
            result &= CheckRules(ref ErrorMessages, path);
            result &= SteadySourceVM.GetIsValid(ref ErrorMessages, path);
            return result;
        }

    }

}
