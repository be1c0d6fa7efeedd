/*
 * Preset that sets the channel to sink a user-set current in LC mode. Only two-wire and four-wire
 * terminals are allowed, with two-wire as the default. Level (current) and Dropout (voltage) both
 * start at 0.0. Their PropertyChanged handlers are empty and no SetPowerLimit pairing is made, so
 * the two values stay independent. ModelChanged events from both sources still reach
 * ChildPropertyChanged.
 */
using Instrument;
using System.ComponentModel;

namespace SMU.Model.EasySetup
{
    public class EasySetupLoad: ModelBase, IEasySetup
    {
        internal List<ITerminals> allowedTerminals;

        private ITerminals terminals;
        private SteadySource level;
        private SteadySource dropout;

        public EasySetupLoad(GenericInstrument settings)
        {
            AllowedTerminals = new List<ITerminals>();
            AllowedTerminals.Add(new TwoWire());
            // There is no guarded two-wire option here, so assigning a TwoWireGuard to Terminals
            // leaves it null.
            AllowedTerminals.Add(new FourWire());
            Terminals = new TwoWire();
            Level = new SteadySource(MeasurementType.Current, new MultiplierNone(), 0.0, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Current Load", Mode, false, false, true, "", SourceType.Source, true);
            Dropout = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 0.0, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Voltage Dropout", Mode, false, false, false, "", SourceType.Limit, true);
        }

        /// <summary>
        /// Empty, so a Level change does nothing to Dropout; subscribing still lets the setters
        /// pair each add with a remove.
        /// </summary>
        private void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void Dropout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fixed LC mode, passed to both sources and to their current ranges.
        /// </summary>
        public CHNL_MODE Mode { get => CHNL_MODE.CHNL_MODE_LC; }

        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Configure the unit sinking current specified by the user.";

        public string Name => "Load";

        public ITerminals Terminals
        {
            get { return terminals; }
            set
            {
                // Returns the list's own instance for the requested type, or null if that type is
                // not allowed.
                terminals = FindTerminals(value);
                RaisePropertyChanged("Terminals");
            }
        }

        public List<ITerminals> AllowedTerminals
        {
            get { return allowedTerminals; }
            private set
            {
                allowedTerminals = value;
                RaisePropertyChanged("AllowedTerminals", false);
            }
        }

        public SteadySource Level
        {
            get { return level; }
            set
            {
                // The old source is unhooked before replacement, so it stops forwarding
                // ModelChanged to this preset.
                if (level != null)
                {
                    level.ModelChanged -= ChildPropertyChanged;
                    level.PropertyChanged -= Level_PropertyChanged;
                }
                level = value;
                level.ModelChanged += ChildPropertyChanged;
                level.PropertyChanged += Level_PropertyChanged;
                RaisePropertyChanged("Level");
            }
        }

        public SteadySource Dropout
        {
            get { return dropout; }
            set
            {
                // Uses the same unhook-then-hook order as Level, for the Dropout source.
                if (dropout != null)
                {
                    dropout.ModelChanged -= ChildPropertyChanged;
                    dropout.PropertyChanged -= Dropout_PropertyChanged;
                }
                dropout = value;
                dropout.ModelChanged += ChildPropertyChanged;
                dropout.PropertyChanged += Dropout_PropertyChanged;
                RaisePropertyChanged("Dropout");
            }
        }


        public override bool Changed()
        {
            // True for an edited preset and for a new one.
            return HasChanged || New;
        }
        public override bool IsValidValue(object value)
        {
            return true;
        }

        public ITerminals FindTerminals(ITerminals value)
        {
            Type type = value.GetType();

            // Compares exact runtime types and returns the first matching entry.
            foreach (ITerminals terminals in AllowedTerminals)
            {
                if (terminals.GetType() == type)
                {
                    return terminals;
                }
            }
            return null;
        }
    }
}
