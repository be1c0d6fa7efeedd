using SMU.Model;
using System.ComponentModel;

namespace SMU.ViewModel
{
    /// <summary>
    /// Edits a mode's protection levels: over-current, over-voltage and over-power, each typed
    /// with its units or "Disabled".
    /// </summary>
    public class ProtectionViewModel : ViewModelBase
    {
        #region Constructors
        public ProtectionViewModel(Protection protection)
        {
            Protection = protection;
            Protection.PropertyChanged += Protection_PropertyChanged;
        }
        #endregion

        #region Model Events
        /// <summary>
        /// A level changed in the model is shown again and counts as a change of the view model.
        /// </summary>
        private void Protection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "OCPValue":
                case "OVPValue":
                case "OPPValue":
                    RaisePropertyChanged(e.PropertyName);
                    RaiseChangeEvent();
                    break;
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Each level reports the message of its own model when its text is not valid.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "OCPValue":
                        if (!Protection.OCP.IsValidValue(Protection.OCP.Value))
                            return Protection.OCP.ErrorMessage;
                        break;
                    case "OVPValue":
                        if (!Protection.OVP.IsValidValue(Protection.OVP.Value))
                            return Protection.OVP.ErrorMessage;
                        break;
                    case "OPPValue":
                        if (!Protection.OPP.IsValidValue(Protection.OPP.Value))
                            return Protection.OPP.ErrorMessage;
                        break;
                }
                return "";
            }
        }
        #endregion

        #region Properties
        public Protection Protection { get; }

        public string OCPValue
        {
            get => Protection.OCPValue;
            set
            {
                if (OCPValue != value)
                {
                    Protection.OCPValue = value;
                    RaisePropertyChanged(nameof(OCPValue));
                }
            }
        }

        public string OVPValue
        {
            get => Protection.OVPValue;
            set
            {
                if (OVPValue != value)
                {
                    Protection.OVPValue = value;
                    RaisePropertyChanged(nameof(OVPValue));
                }
            }
        }

        public string OPPValue
        {
            get => Protection.OPPValue;
            set
            {
                if (OPPValue != value)
                {
                    Protection.OPPValue = value;
                    RaisePropertyChanged(nameof(OPPValue));
                }
            }
        }
        #endregion

        public override void OpenAllExpanders(bool open)
        {
            //Empty by design not needed for this viewmodel
        }
    }
}
