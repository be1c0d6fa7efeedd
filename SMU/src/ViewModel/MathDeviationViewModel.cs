using System.Collections.Generic;
using System.ComponentModel;
using SMU.Model;

namespace SMU.ViewModel
{
    /// <summary>
    /// ViewModel for the Math Deviation concrete class.
    /// </summary>
    public class MathDeviationViewModel : MathViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private MathDeviation math;
        /// <summary>
        /// Holds the reference source view-model. It is only replaced through SteadySourceVM, which
        /// moves the change subscription.
        /// </summary>
        private SteadySourceViewModel steadySourceVM;

        /// <summary>
        /// Construct for MathDeviationViewModel
        /// </summary>
        /// <param name="math">Math Deviation object inheriting from IMath</param>
        public MathDeviationViewModel(MathDeviation math)
        {
            Math = math;
            // Wraps the model's Reference in its own view-model. Going through the property
            // subscribes to its changes.
            SteadySourceVM = new SteadySourceViewModel(math.Reference);
        }

        /// <summary>
        /// A new source value and new source settings both change what the reference shows, so both
        /// are reported to bindings here as SourceValue.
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
            // This view-model has no fields of its own to check; the reference source is checked
            // through GetIsValid.
            get
            {
                string result = "";
                return result;
            }
        }

        /// <summary>
        /// Math property, implemented to IMath, represents 'V - Vref'... Resulting value of sensor less this steady source's value.
        /// </summary>
        public MathDeviation Math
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
        /// Readonly property, just reference into the model to make access easier from this viewmodel for the referenced steady source.
        /// </summary>
        public SteadySourceViewModel SteadySourceVM { get => steadySourceVM;
            private set
            {
                // The old view-model is unsubscribed before it is replaced, so it can no longer
                // raise changes here. value must not be null, or the subscription below throws.
                if(steadySourceVM != null)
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
            // For example, a path of "Step>" becomes "Step>Deviation>" for both this view-model's
            // messages and the reference source's.
            path += "Deviation>";
            // With &=, the source check runs even if the rules fail, so all messages are
            // collected.
            result &= CheckRules(ref ErrorMessages, path);
            result &= SteadySourceVM.GetIsValid(ref ErrorMessages, path);
            return result;
        }
    }
}
