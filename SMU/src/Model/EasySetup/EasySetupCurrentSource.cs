/*
 * Preset that configures the channel to source current with a voltage limit. The constructor fills
 * the allowed terminal list, selects two-wire, then builds Level (1e-3, current) and Limit (5,
 * voltage) as SteadySource objects. When either source's Value changes, the new value goes to the
 * other's SetPowerLimit and Value is raised again on this preset. ModelChanged events from both
 * sources go to ChildPropertyChanged. Terminals holds either an instance from AllowedTerminals or
 * null.
 */
using Instrument;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SMU.Model.EasySetup
{
    public class EasySetupCurrentSource: ModelBase, IEasySetup
    {
        internal List<ITerminals> allowedTerminals;

        private ITerminals terminals;
        private SteadySource level;
        private SteadySource limit;

        public EasySetupCurrentSource(GenericInstrument settings)
        {
            // The list must be filled before Terminals is set, because the Terminals setter
            // searches it.
            AllowedTerminals = new List<ITerminals>();
            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new TwoWireGuard());
            AllowedTerminals.Add(new FourWire());
            Terminals = new TwoWire();
            // Level is created before Limit because Limit's handler reads Level.
            Level = new SteadySource(MeasurementType.Current, new MultiplierNone(), 1e-3, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Current Output", Mode, false, true, true, "", SourceType.Source, true);
            Limit = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 5, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Voltage Limit", Mode, false, false, false, "", SourceType.Limit, true);
            // The handlers react only to later changes, so the initial pairing is applied once by
            // hand.
            Limit.SetPowerLimit(Level.Value);
        }
        private void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes are linked; other notifications from the child are ignored here.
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
                Level.SetPowerLimit(Limit.Value);
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Fixed channel mode, passed to each source and to its current range at construction.
        /// </summary>
        public CHNL_MODE Mode { get => CHNL_MODE.CHNL_MODE_SC; }

        /// <summary>
        /// Both bounds are 0, and IsValidValue accepts every value.
        /// </summary>
        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Configure the unit sourcing current with a voltage limit.";

        public string Name => "Current Source";

        public ITerminals Terminals
        {
            get { return terminals; }
            set 
            {
                // Stores the matching instance from AllowedTerminals rather than the object passed
                // in; a type not in the list leaves null, and a null argument throws in
                // FindTerminals.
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
                // The old source is unhooked first, so it no longer drives this preset once
                // replaced.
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

        /// <summary>
        /// True when the preset has been edited or is new.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged || New;
        }
        public override bool IsValidValue(object value)
        {
            return true;
        }

        public ITerminals FindTerminals(ITerminals value)
        {
            Type type = value.GetType();

            foreach (ITerminals terminals in AllowedTerminals)
            {
                // Matching uses the exact runtime type, so a subclass of an allowed type is not
                // found; the first match wins.
                if (terminals.GetType() == type)
                {
                    return terminals;
                }
            }
            return null;
        }
    }
}
