/*
 * Models the digital I/O pins. DIOConfig owns five Pin objects and sorts them into InputPins and
 * OutputPins by their Status. DIOSetup holds copies of the output pins with the levels a sequence
 * step drives. Pin carries one pin's number, direction and state, and raises PinChanged when
 * Number, Status, State or Enabled change. DIOConfig listens to rebuild its lists, and DIOSetup
 * listens to report its own change. Setups copy the config's pins only when SetDIOConfig runs, so
 * a later direction change reaches a setup only through another call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMU.Model.Sequence
{
    public class DIOConfig : ModelBase
    {
        private List<Pin> pins;
        private List<Pin> outputPins;
        private List<Pin> inputPins;
        private DIO_ACTION action;

        /// <summary>
        /// Builds pins numbered 2 to 6 with indexes 0 to 4, all with status Disable and state
        /// Ignore, so InputPins and OutputPins both start empty.
        /// </summary>
        public DIOConfig()
        {
            Pins = new List<Pin>();
            for (int i = 0; i < 5; i++)
            {
                AddPin(i + 2, PinStatus.Disable, PinState.Ignore, i, false);
            }
            UpdateAllowedPins();

        }

        /// <summary>
        /// Any edit to one of this config's pins, including a plain state change, rebuilds both
        /// lists.
        /// </summary>
        private void DIOConfig_PinChanged(object sender, EventArgs e)
        {
            UpdateAllowedPins();
        }

        public override double Min
        {
            get { return 0; }
        }

        public override double Max
        {
            // Max also caps the pin count in AddPin, so the constructor's five pins fill the
            // config.
            get { return 5; }
        }

        public List<Pin> Pins
        {
            get { return pins; }
            set
            {
                pins = value;
                RaisePropertyChanged("Pins");
            }
        }

        public List<Pin> OutputPins
        {
            get { return outputPins; }
            set
            {
                outputPins = value;
                RaisePropertyChanged("OutputPins");
            }
        }

        public List<Pin> InputPins
        {
            get { return inputPins; }
            set
            {
                inputPins = value;
                RaisePropertyChanged("InputPins");
            }
        }

        public DIO_ACTION Action
        {
            get { return action; }
            set
            {
                action = value;
                RaisePropertyChanged("Action", true);
            }
        }

        public void ResetHasChanged()
        {
            HasChanged = false;
            foreach (var item in Pins)
            {
                item.ResetHasChanged();
            }
        }

        public override string ToString()
        {
            return "DIO Config";
        }

        public override bool Changed()
        {
            return HasChanged | New;
        }

        public void UpdateAllowedPins()
        {
            // Each call makes new lists, so code that kept an earlier InputPins or OutputPins list
            // holds an old snapshot. Both lists contain the same Pin objects as Pins, not copies.
            // Pins whose status is neither Input nor Output, such as Disable, go in neither list.
            InputPins = new List<Pin>();
            OutputPins = new List<Pin>();
            foreach (var item in Pins)
            {
                if (item.Status == PinStatus.Input)
                {
                    InputPins.Add(item);
                }
                if (item.Status == PinStatus.Output)
                {
                    OutputPins.Add(item);
                }
            }
        }

        private void AddPin(int number, PinStatus status, PinState state, int index, bool firstStep)
        {
            // Pins.Count is compared with Max (5), so once five pins exist further calls add
            // nothing.
            if (Pins.Count < Max)
            {
                var newPin = new Pin(number, status, state, index, firstStep, false);
                newPin.PinChanged += new EventHandler(DIOConfig_PinChanged);
                Pins.Add(newPin);
                UpdateAllowedPins();
            }
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }

        /// <summary>
        /// The new pins are hooked to DIOConfig_PinChanged, and UpdateAllowedPins is run so the
        /// copy's InputPins and OutputPins match its pins.
        /// </summary>
        public DIOConfig Duplicate()
        {
            // The five default pins made by the constructor are replaced on the next line, so only
            // the copied pins remain.
            var dio = new DIOConfig();
            dio.Pins = new List<Pin>();
            foreach (var item in Pins)
            {
                var newPin = new Pin(item.Number, item.Status, item.State, item.Index, item.FirstStep, item.Enabled);
                newPin.PinChanged += new EventHandler(dio.DIOConfig_PinChanged);
                dio.Pins.Add(newPin);
            }
            dio.UpdateAllowedPins();
            dio.Action = Action;
            return dio;
        }


    }

    public class Pin : ModelBase
    {
        private int index;
        private int number;
        private PinStatus status;
        private PinState state;
        private bool firstStep;
        private bool enabled;

        public Pin(int number, PinStatus status, PinState state, int index, bool firstStep, bool enabled)
        {
            // Number, Status and State go through their setters, so construction already raises
            // PinChanged, though no handler can be attached yet. State is assigned before
            // FirstStep, so a pin built with firstStep true still accepts Ignore here.
            Number = number;
            Status = status;
            State = state;
            this.index = index;
            this.FirstStep = firstStep;
            this.Enabled = enabled;
        }

        public event EventHandler PinChanged;

        public override void RaiseChangeEvent()
        {
            // The base change handling runs first, then pin listeners are notified: the owning
            // DIOConfig, or the setup, condition or trigger that holds the copy.
            base.RaiseChangeEvent();
            PinChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool FirstStep
        {
            get { return firstStep; }
            // Changing FirstStep does not call RaiseChangeEvent, so it raises no PinChanged. It
            // only refreshes FirstStep and the PinStates choice list.
            set
            {
                firstStep = value;
                RaisePropertyChanged("FirstStep");
                RaisePropertyChanged("PinStates", true);
            }
        }

        public override double Min
        {
            get { return 0; }
        }

        public override double Max
        {
            get { return 0; }
        }

        public int Number
        {
            get { return number; }
            set
            {
                number = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Number", true);
            }
        }

        public int Index
        {
            get { return index; }
        }

        public PinStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Status", true);
            }
        }

        public PinState State
        {
            get { return state; }
            set
            {
                // A first-step pin keeps its current state when asked for Ignore, yet the change
                // events below still fire.
                if (!(FirstStep && (value == PinState.Ignore)))
                {
                    state = value;
                }
                RaiseChangeEvent();
                RaisePropertyChanged("State", true, true, true);
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                RaiseChangeEvent();
                RaisePropertyChanged("Enabled", true);
            }
        }

        public IEnumerable<PinState> PinStates
        {
            get
            {
                // Example: a first-step pin offers every PinState value except Ignore and Enabled;
                // any other pin leaves out only Enabled.
                var ret = Enum.GetValues(typeof(PinState)).Cast<PinState>().ToList();
                if (FirstStep)
                    ret.RemoveAt(ret.IndexOf(PinState.Ignore));
                ret.RemoveAt(ret.IndexOf(PinState.Enabled));
                return ret.AsEnumerable();
            }
        }

        public void ResetHasChanged()
        {
            HasChanged = false;
        }

        public override string ToString()
        {
            return string.Format("Pin {0}", Number);
        }

        public override bool Changed()
        {
            return HasChanged | New;
        }

        public Pin Duplicate()
        {
            // The copy has no PinChanged subscribers, so callers hook it themselves.
            return new Pin(Number, Status, State, Index, FirstStep, Enabled);
        }

        public override bool IsValidValue(object value)
        {
            return true;
        }
    }

    public class DIOSetup : ModelBase
    {
        private bool firstStep;
        private DIOConfig dioConfig;
        private System.Collections.ObjectModel.ObservableCollection<Pin> pins;

        public DIOSetup(DIOConfig dioConfig, bool firstStep)
        {
            // SetDIOConfig runs while firstStep is still false, so new pins start on Ignore. The
            // FirstStep assignment after it then gives outputs their default level when firstStep
            // is true.
            Pins = new System.Collections.ObjectModel.ObservableCollection<Pin>();
            SetDIOConfig(dioConfig);
            FirstStep = firstStep;
        }

        void OnPinChanged(object sender, EventArgs e)
        {
            RaiseChangeEvent();
        }

        public bool FirstStep
        {
            get { return firstStep; }
            // A first step may not leave an output ignored. Such outputs get a default level: Low
            // when the config's Action is Active Low, High otherwise.
            set
            {
                firstStep = value;
                if (value)
                {
                    foreach (var item in Pins)
                    {
                        item.FirstStep = value;
                        if (item.Status == PinStatus.Output)
                            if (item.State == PinState.Ignore)
                            {
                                if (dioConfig.Action == DIO_ACTION.DIO_ACTIVE_LOW)
                                    item.State = PinState.Low;
                                else
                                    item.State = PinState.High;
                            }
                    }
                }
                else
                {
                    // Clearing the flag leaves pin states unchanged, so pins on Low or High stay
                    // there.
                    foreach (var item in Pins)
                    {
                        item.FirstStep = value;
                    }
                }
                RaisePropertyChanged("FirstStep", true);
            }
        }

        public bool IgnoreInUse
        {
            get
            {
                // True when any held output pin is on Ignore, which a first step does not allow.
                var ignoreInUse = false;
                foreach (var item in Pins)
                {
                    ignoreInUse |= ((item.Status == PinStatus.Output) && (item.State == PinState.Ignore));
                }
                return ignoreInUse;
            }
        }

        public override double Min
        {
            get { return 0; }
        }

        public override double Max
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "DIO Setup"; }
        }

        public string Value
        {
            get
            {
                // Example: pin 2 on High and pin 3 on Ignore give "P 2". An empty list, or one
                // with only ignored pins, gives "None".
                if (Pins.Count == 0)
                    return "None";
                var v = "P";
                foreach (var pin in Pins)
                {
                    if (pin.State != PinState.Ignore)
                    {
                        v += String.Format(" {0}", pin.Number);
                    }
                }
                if (v == "P")
                    return "None";
                return v;
            }
        }

        public string Info
        {
            get { return "DIO Setup"; }
        }

        public System.Collections.ObjectModel.ObservableCollection<Pin> Pins
        {
            get { return pins; }
            set
            {
                pins = value;
                RaisePropertyChanged("Pins");
            }
        }

        public void ResetHasChanged()
        {
            HasChanged = false;
            // Also clears the shared config's flags, including those of all its pins.
            dioConfig.ResetHasChanged();
            foreach (var item in Pins)
            {
                item.ResetHasChanged();
            }
        }

        public override string ToString()
        {
            return "DIO Setup";
        }

        public override bool Changed()
        {
            return HasChanged | New;
        }

        public void SetDIOConfig(DIOConfig dioConfig)
        {
            this.dioConfig = dioConfig;
            var npins = new System.Collections.ObjectModel.ObservableCollection<Pin>();
            foreach (var item in Pins)
            {
                // A new EventHandler for the same method and instance compares equal, so this
                // drops each earlier subscription before the kept pins are hooked again.
                item.PinChanged -= new EventHandler(OnPinChanged);
            }
            foreach (var item in dioConfig.OutputPins)
            {
                var exists = false;
                // A held pin with the same number is kept with its level. A new output is copied
                // from the config and given the first-step default or Ignore. Example: held 2 on
                // Low, outputs 2 and 3, not a first step: the result is 2 on Low and 3 on Ignore.
                foreach (var thispin in Pins)
                {
                    if(item.Number == thispin.Number)
                    {
                        npins.Add(thispin);
                        thispin.PinChanged += new EventHandler(OnPinChanged);
                        exists = true;
                    }
                }
                if (!exists)
                {
                    var npin = item.Duplicate();
                    npin.PinChanged += new EventHandler(OnPinChanged);
                    npins.Add(npin);
                    // The state is set after the handler is attached, so setting it on a new pin
                    // also raises this setup's change event.
                    if(FirstStep)
                    {
                        if (dioConfig.Action == DIO_ACTION.DIO_ACTIVE_LOW)
                            npin.State = PinState.Low;
                        else
                            npin.State = PinState.High;
                    }
                    else
                    {
                        npin.State = PinState.Ignore;
                    }
                }
            }
            Pins = npins;
        }
        
        public override bool IsValidValue(object value)
        {
            // The argument is unused. The setup is valid only while each held pin number is still
            // an output in the config, and an empty list is valid.
            var pinnums = new List<int>();
            foreach (var item in dioConfig.OutputPins)
            {
                pinnums.Add(item.Number);
            }
            foreach (var item in Pins)
            {
                if(!pinnums.Exists(p => p == item.Number))
                {
                    return false;
                }
            }
            return true;
        }

        internal DIOSetup Duplicate()
        {
            // The copy is built with firstStep false, so its new pins start on Ignore and its
            // FirstStep stays false. Each pin then takes the state of the pin at the same position
            // in this setup.
            var dio = new DIOSetup(dioConfig, false);
            for (int i = 0; i < Pins.Count;i++ )
            {
                dio.Pins[i].State = Pins[i].State;
            }
            return dio;
        }
    }
}
