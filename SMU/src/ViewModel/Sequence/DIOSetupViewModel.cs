using SMU.Model.Sequence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SMU.ViewModel.Sequence
{
    /// <summary>
    /// View model for the DIO output levels a step sets. It keeps the step's DioSetup pointing at
    /// the same object; the view edits the state of each pin in Pins.
    /// </summary>
    public class DIOSetupViewModel : ViewModelBase, IDetails
    {
        private SequenceStep step;
        private DIOSetup dioSetup;

        /// <summary>
        /// step is stored before DIOSetup is set, because the setter writes the setup into the
        /// step. The pins come from the setup, which follows the configuration the step holds.
        /// </summary>
        public DIOSetupViewModel(DIOSetup dioSetup, SequenceStep step, DIOConfig dioConfig)
        {
            this.step = step;
            DIOSetup = dioSetup;
            // Pin edits and a new pin list on the model are forwarded as DIOSetupChanged.
            DIOSetup.PropertyChanged += OnDIOSetupChanged;
        }

        public event EventHandler DIOSetupChanged;

        public override void RaiseChangeEvent()
        {
            base.RaiseChangeEvent();
            DIOSetupChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDIOSetupChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Pins")
            {
                RaisePropertyChanged("Pins");
            }
            RaiseChangeEvent();
        }

        public override string this[string columnName] => "";

        public DIOSetup DIOSetup
        {
            get { return dioSetup; }
            set
            {
                dioSetup = value;
                step.DioSetup = value;
                RaiseChangeEvent();
                RaisePropertyChanged("DIOSetup");
            }
        }

        public ObservableCollection<Pin> Pins => DIOSetup.Pins;

        public string Name => DIOSetup.Name;

        public string Info => DIOSetup.Info;

        public string Value => string.Format("{0}", DIOSetup.Value);

        /// <summary>
        /// Appends "DIO&gt;" to the path so messages show where the fault lies.
        /// </summary>
        public bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            path += "DIO>";
            return CheckRules(ref ErrorMessages, path);
        }

        public override void OpenAllExpanders(bool open)
        {
        }
    }
}
