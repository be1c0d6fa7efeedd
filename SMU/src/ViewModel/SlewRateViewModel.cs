using SMU.Model;
using System.ComponentModel;

namespace SMU.ViewModel
{
    /// <summary>
    /// Edits a slew rate: a rate with its units per time, or "Min" or "Max".
    /// </summary>
    public class SlewRateViewModel : ViewModelBase
    {
        #region Constructors
        public SlewRateViewModel(SlewRate slewRate)
        {
            SlewRate = slewRate;
            SlewRate.PropertyChanged += SlewRate_PropertyChanged;
        }
        #endregion

        #region Model Events
        /// <summary>
        /// A rate changed in the model, or new limits from another instrument, is shown again.
        /// </summary>
        private void SlewRate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                case "Rate":
                case "Limits":
                    RaisePropertyChanged(nameof(Value));
                    RaisePropertyChanged(nameof(Limits));
                    RaiseChangeEvent();
                    break;
            }
        }
        #endregion

        #region Validation
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Value):
                        if (!SlewRate.IsValidValue(SlewRate.Value))
                            return SlewRate.ErrorMessage;
                        break;
                }
                return "";
            }
        }
        #endregion

        #region Properties
        public SlewRate SlewRate { get; }

        public string Value
        {
            get => SlewRate.Value;
            set
            {
                if (Value != value)
                {
                    SlewRate.Value = value;
                    RaisePropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// The allowed range as text, for the tool tip.
        /// </summary>
        public string Limits => SlewRate.Limits;
        #endregion

        public override void OpenAllExpanders(bool open)
        {
            //Empty by design not needed for this viewmodel
        }
    }
}
