/*
 * Wraps an LC-meter easy-setup model for binding and exposes its test voltage and current limit as
 * editable strings with range errors. A PropertyChanged handler on the model keeps both strings
 * current when the model's Value changes. Replacing the model through either EasySetup or
 * EasySetupInterface moves that handler to the new model. GetModeViewModel turns the setup into a
 * voltage-source manual view model, and GetIsValid checks both fields by name.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Instrument;
using SMU.Model;
using SMU.Model.EasySetup;

namespace SMU.ViewModel.EasySetup
{
    class EasySetupLCMeterViewModel : EasySetupViewModel, IDataErrorInfo, INotifyDataErrorInfo
    {
        private SMU.Model.EasySetup.EasySetupLCMeter easySetup;

        public EasySetupLCMeterViewModel(SMU.Model.EasySetup.EasySetupLCMeter easySetup)
        {
            EasySetup = easySetup;
        }

        void EasySetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both bound strings are refreshed, because a Value change on the model could concern
            // either the level or the limit.
            if (e.PropertyName == "Value")
            {
                RaisePropertyChanged("LevelValue");
                RaisePropertyChanged("LimitValue");
            }
        }

        /// <summary>
        /// Error text for IDataErrorInfo: a range message when the level or limit text fails
        /// IsValidValue, and an empty string otherwise, including for unknown property names.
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
                // Writes to the model and notifies only when the text really changes.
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

        public SMU.Model.EasySetup.EasySetupLCMeter EasySetup
        {
            get { return easySetup; }
            set
            {
                // Unsubscribes from the old model before it is replaced, so it stops refreshing
                // this view model; a null value would throw when the handler is attached.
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
                // Accepts only an exact EasySetupLCMeter. Going through the EasySetup property
                // moves the PropertyChanged handler, and LevelValue and LimitValue are raised
                // because the new model carries different values.
                if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupLCMeter))
                {
                    EasySetup = (SMU.Model.EasySetup.EasySetupLCMeter)value;
                    RaisePropertyChanged("EasySetupInterface");
                    RaisePropertyChanged("LevelValue");
                    RaisePropertyChanged("LimitValue");
                }
            }
        }

        public string Name => EasySetupInterface.Name;
        public string Info => EasySetupInterface.Info;

        public override IManualSetupViewModel GetModeViewModel(bool sequence, GenericInstrument settings)
        {
            // The LC setup runs as a voltage source: the level and limit are passed with
            // MultiplierNone, together with the terminals, the sequence flag and settings.
            return new SourceVoltageViewModel((new SourceVoltage(
                EasySetup.Level.Level, new MultiplierNone(),
                EasySetup.Limit.Level, new MultiplierNone(),
                EasySetup.Terminals, sequence, settings)));
        }
        public override string ToString()
        {
            return Name;
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "LC Meter>";

            // &= keeps all three checks running, so every failing field adds its message under the
            // "LC Meter>" path.
            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("LevelValue", ref ErrorMessages, path);
            valid &= ValidItem("LimitValue", ref ErrorMessages, path);

            return valid;
        }
    }
}
