/*
 * Preset that sources a set voltage with a current limit in SV channel mode. Two-wire, guarded
 * two-wire and four-wire terminals are offered, with two-wire as the default. Level starts at 1.0
 * as a voltage and Limit at 0.1 as a current. When either Value changes, the new value goes to the
 * other's SetPowerLimit and a Value notification is raised on this preset. ModelChanged events
 * from both sources go to ChildPropertyChanged.
 */
using Instrument;
using System.ComponentModel;

namespace SMU.Model.EasySetup
{
    public class EasySetupPowerSupply: ModelBase, IEasySetup
    {
        internal List<ITerminals> allowedTerminals;

        private ITerminals terminals;
        private SteadySource level;
        private SteadySource limit;

        public EasySetupPowerSupply(GenericInstrument settings)
        {
            // Must be filled before Terminals is set below, because the setter resolves the
            // terminal type against this list.
            AllowedTerminals = new List<ITerminals>();
            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new TwoWireGuard());
            AllowedTerminals.Add(new FourWire());
            Terminals = new TwoWire();
            // Level is built before Limit, whose Value handler reads Level.
            Level = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 1.0, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Voltage Output", Mode, false, true, true, "", SourceType.Source, true);
            Limit = new SteadySource(MeasurementType.Current, new MultiplierNone(), 0.1, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Current Limit", Mode, false, false, false, "", SourceType.Limit, true);
            // A one-off initial pairing, since the handlers cover only later changes.
            Limit.SetPowerLimit(Level.Value);
        }

        private void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                Limit.SetPowerLimit(Level.Value);
                RaisePropertyChanged("Value");
            }
        }

        private void Limit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Mirror of the Level handler: a new limit value goes to Level's SetPowerLimit.
                Level.SetPowerLimit(Limit.Value);
                RaisePropertyChanged("Value");
            }
        }

        public CHNL_MODE Mode { get => CHNL_MODE.CHNL_MODE_SV; }

        /// <summary>
        /// Both bounds report 0, and IsValidValue accepts any value.
        /// </summary>
        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Configure the unit sourcing a specified voltage, current limited.";

        public string Name => "Power Supply";

        public ITerminals Terminals
        {
            get { return terminals; }
            set
            {
                // Stores the allowed instance of the same type, not the argument itself; an
                // unlisted type stores null.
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
                // The old source is detached first, so only the current one drives Limit and this
                // preset.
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

        public SteadySource Limit
        {
            get { return limit; }
            set
            {
                // The limit source uses the same detach-before-attach order.
                if (limit != null)
                {
                    limit.ModelChanged -= ChildPropertyChanged;
                    limit.PropertyChanged -= Limit_PropertyChanged;
                }
                limit = value;
                limit.ModelChanged += ChildPropertyChanged;
                limit.PropertyChanged += Limit_PropertyChanged;
                RaisePropertyChanged("Limit");
            }
        }

        public override bool Changed()
        {
            // True when the preset has been edited or is new.
            return HasChanged || New;
        }
        public override bool IsValidValue(object value)
        {
            return true;
        }

        public ITerminals FindTerminals(ITerminals value)
        {
            Type type = value.GetType();

            // Matches on exact runtime type and returns the first hit.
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
