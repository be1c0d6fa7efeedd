/*
 * Shows an ammeter easy-setup model to the view and, on request, turns it into a manual
 * current-measurement view model. It has no editable fields, so it does no per-field validation,
 * and GetIsValid checks only the base rules.
 */
using System.Collections.Generic;

using Instrument;
using SMU.Model;
using SMU.Model.EasySetup;

namespace SMU.ViewModel.EasySetup
{
    class EasySetupAmmeterViewModel : EasySetupViewModel
    {
        private SMU.Model.EasySetup.EasySetupAmmeter easySetup;

        public EasySetupAmmeterViewModel(SMU.Model.EasySetup.EasySetupAmmeter easySetup)
        {
            EasySetup = easySetup;
        }
        /// <summary>
        /// No field-level errors are ever reported, so a bound control never shows an error text
        /// from here.
        /// </summary>
        public override string this[string columnName] => "";
        public SMU.Model.EasySetup.EasySetupAmmeter EasySetup
        {
            get { return easySetup; }
            set
            {
                easySetup = value;
                RaisePropertyChanged("EasySetup");
            }
        }
        public override IEasySetup EasySetupInterface
        {
            get => easySetup;
            set
            {
                // Only an exact EasySetupAmmeter type is accepted; a subclass or any other setup
                // kind is ignored and the current model stays in place.
                if (value.GetType() == typeof(SMU.Model.EasySetup.EasySetupAmmeter))
                {
                    easySetup = (SMU.Model.EasySetup.EasySetupAmmeter)value;
                    RaisePropertyChanged("EasySetupInterface");
                }
            }
        }

        public string Name => EasySetupInterface.Name;
        public string Info => EasySetupInterface.Info;
        public override IManualSetupViewModel GetModeViewModel(bool sequence, GenericInstrument settings)
        {
            // Neither the sequence flag nor the setup model is used, so the result depends only on
            // settings.
            return new MeasureCurrentViewModel(new MeasureCurrent(settings));
        }
        public override string ToString()
        {
            return Name;
        }

        public override bool GetIsValid(ref List<string> ErrorMessages, string path)
        {
            bool valid = true;
            path += "Ammeter>";

            valid &= CheckRules(ref ErrorMessages, path);

            return valid;
        }
    }
}
