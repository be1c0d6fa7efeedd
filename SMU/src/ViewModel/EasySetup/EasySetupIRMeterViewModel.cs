/*
 * Wraps an IR-meter easy-setup model for binding and exposes its test voltage (Level) and current
 * limit (Limit) as editable strings that report range errors. Model-side Value changes come back
 * through a PropertyChanged handler that refreshes both strings. For execution, GetModeViewModel
 * turns the two levels, the terminals and the sequence flag into a high-resistance measurement
 * view model. GetIsValid checks the same two fields by name.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Instrument;
using SMU.Model;
using SMU.Model.EasySetup;

namespace SMU.ViewModel.EasySetup
{
    class EasySetupIRMeterViewModel : EasySetupViewModel, IDataErrorInfo, INotifyDataErrorInfo
    {
        private SMU.Model.EasySetup.EasySetupIRMeter easySetup;

        public EasySetupIRMeterViewModel(SMU.Model.EasySetup.EasySetupIRMeter easySetup)
        {
            EasySetup = easySetup;
        }

        void EasySetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model event does not name the field that changed, so both LevelValue and
            // LimitValue are raised.
            if (e.PropertyName == "Value")
            {
                RaisePropertyChanged("LevelValue");
                RaisePropertyChanged("LimitValue");
            }
        }

        /// <summary>
        /// Returns an error only for LevelValue or LimitValue when the current text fails
        /// IsValidValue, and quotes the allowed range from Limits. Every other case returns an
        /// empty string, which the view treats as no error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "LevelValue":
                        if (!EasySetup.Level.IsValidValue(EasySetup.Level.Value))
                        {
                            return string.Format("Test Voltage, please enter a value in the range: {0}", EasySetup.Level.Limits);
                        }
                        break;
                    case "LimitValue":
                        if (!EasySetup.Limit.IsValidValue(EasySetup.Limit.Value))
                        {
                            return string.Format("Current Limit, please enter a value in the range: {0}", EasySetup.Limit.Limits);
                        }
                        break;
                }
                return "";
            }
        }
        public string LevelValue
        {
            get => EasySetup.Level.Value;
            set
            {
                // The comparison avoids writing to the model and raising events when the text is
                // unchanged.
                if (LevelValue != value)
                {
                    EasySetup.Level.Value = value;
                    RaisePropertyChanged("LevelValue");
                }
            }
        }
        public string LimitValue
        {
            get => EasySetup.Limit.Value;
            set
            {
                if (LimitValue != value)
                {
                    EasySetup.Limit.Value = value;
                    RaisePropertyChanged("LimitValue");
                }
            }
        }

        public SMU.Model.EasySetup.EasySetupIRMeter EasySetup
        {
            get { return easySetup; }
            set
            {
                // The handler moves from the old model to the new one, so only the current model
                // can trigger refreshes; the value must not be null, because += runs on it
                // unconditionally.
                if (easySetup != null)
                {
                    easySetup.PropertyChanged -= EasySetup_PropertyChanged;
                }
                easySetup = value;
                easySetup.PropertyChanged += EasySetup_PropertyChanged;
                RaisePropertyChanged("EasySetup");
            }
        }
        public override IEasySetup EasySetupInterface
        {
            get => easySetup;
            set
            {
                // The exact runtime type must match; other IEasySetup types are ignored without
                // any notification.
                if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupIRMeter))
                {
                    easySetup = (SMU.Model.EasySetup.EasySetupIRMeter)value;
                    RaisePropertyChanged("EasySetupInterface");
                }
            }
        }

        public string Name => EasySetupInterface.Name;
        public string Info => EasySetupInterface.Info;

        public override IManualSetupViewModel GetModeViewModel(bool sequence, GenericInstrument settings)
        {
            // The level and limit go in as plain Level values with MultiplierNone, together with
            // the terminals, the sequence flag and settings.
            return new MeasureHighResistanceViewModel(new MeasureHighResistance(
                EasySetup.Level.Level, new MultiplierNone(),
                EasySetup.Limit.Level, new MultiplierNone(),
                EasySetup.Terminals, sequence, settings));
        }
        public override string ToString()
        {
            return Name;
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "IR Meter>";

            // &= evaluates every check, so the base rules and both fields all add their messages
            // under the "IR Meter>" path.
            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("LevelValue", ref ErrorMessages, path);
            valid &= ValidItem("LimitValue", ref ErrorMessages, path);

            return valid;
        }
    }
}
