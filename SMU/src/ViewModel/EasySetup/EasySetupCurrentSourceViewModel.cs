/*
 * Wraps a current-source easy-setup model for data binding and exposes its level and limit as
 * editable strings. It reports a range error for each string. A handler on the model's
 * PropertyChanged raises both string properties again whenever the model reports a Value change,
 * so the view stays in step with edits made on the model side. GetIsValid sends the same two
 * fields through ValidItem, and GetModeViewModel turns the setup into a current-source manual view
 * model.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Instrument;
using SMU.Model;
using SMU.Model.EasySetup;

namespace SMU.ViewModel.EasySetup
{
    class EasySetupCurrentSourceViewModel : EasySetupViewModel, IDataErrorInfo, INotifyDataErrorInfo
    {
        private SMU.Model.EasySetup.EasySetupCurrentSource easySetup;

        public EasySetupCurrentSourceViewModel(SMU.Model.EasySetup.EasySetupCurrentSource easySetup)
        {
            EasySetup = easySetup;
        }

        void EasySetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model event does not say which of the two values changed, so both bound
            // properties are refreshed.
            if (e.PropertyName == "Value")
            {
                RaisePropertyChanged("LevelValue");
                RaisePropertyChanged("LimitValue");
            }
        }

        /// <summary>
        /// Error text for IDataErrorInfo. It is non-empty only when the named field's current
        /// string fails IsValidValue, for example a level outside Level.Limits; the message then
        /// quotes those limits. Unknown names and valid values give an empty string.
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
                            return string.Format("Current Output, please enter a value in the range: {0}", EasySetup.Level.Limits);
                        }
                        break;
                    case "LimitValue":
                        if (!EasySetup.Limit.IsValidValue(EasySetup.Limit.Value))
                        {
                            return string.Format("Voltage Limit, please enter a value in the range: {0}", EasySetup.Limit.Limits);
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
                // Writes and notifies only on a real change, so entering the same text again
                // raises no event.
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

        public SMU.Model.EasySetup.EasySetupCurrentSource EasySetup
        {
            get { return easySetup; }
            set
            {
                // Detaches from the previous model first, so a replaced model no longer drives
                // notifications here. The new value must not be null, because the handler is
                // attached to it unconditionally.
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
                // Only an exact EasySetupCurrentSource type is accepted; any other setup type
                // leaves the current model in place.
                if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupCurrentSource))
                {
                    easySetup = (SMU.Model.EasySetup.EasySetupCurrentSource)value;
                    RaisePropertyChanged("EasySetupInterface");
                }
            }
        }

        public string Name => EasySetupInterface.Name;
        public string Info => EasySetupInterface.Info;
        public override IManualSetupViewModel GetModeViewModel(bool sequence, GenericInstrument settings)
        {
            // Both numbers are passed as Level values with MultiplierNone, and the sequence flag
            // and settings are passed through unchanged to the new model.
            return new SourceCurrentViewModel((new SourceCurrent(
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
            path += "Current Source>";

            // Uses &= rather than &&, so all three checks run and each one adds its own messages
            // even after an earlier failure.
            valid &= CheckRules(ref ErrorMessages, path);
            valid &= ValidItem("LevelValue", ref ErrorMessages, path);
            valid &= ValidItem("LimitValue", ref ErrorMessages, path);

            return valid;
        }
    }
}
