/*
 * Preset for leakage current measurement that sources a test voltage with a current limit in SV
 * channel mode. The allowed terminals are two-wire, guarded two-wire and four-wire, with two-wire
 * chosen first. Level starts at 20 as a voltage and Limit at 1e-3 as a current. A Value change on
 * either is passed to the other's SetPowerLimit and announced again as Value on this preset, and
 * child ModelChanged events reach ChildPropertyChanged.
 */
using Instrument;
using System.ComponentModel;

namespace SMU.Model.EasySetup
{
    public class EasySetupLCMeter: ModelBase, IEasySetup
    {
        internal List<ITerminals> allowedTerminals;

        private ITerminals terminals;
        private SteadySource level;
        private SteadySource limit;

        public EasySetupLCMeter(GenericInstrument settings)
        {
            // AllowedTerminals must be complete before the Terminals assignment below, which
            // searches it by type.
            AllowedTerminals = new List<ITerminals>();
            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new TwoWireGuard());
            AllowedTerminals.Add(new FourWire());
            Terminals = new TwoWire();
            // Created ahead of Limit, whose Value handler reads Level.
            Level = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 20, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Test Voltage", Mode, false, false, true, "", SourceType.Source, true);
            Limit = new SteadySource(MeasurementType.Current, new MultiplierNone(), 1e-3, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Current Limit", Mode, false, false, false, "", SourceType.Limit, true);
            // The initial pairing is done by hand, because the handlers only see changes made
            // after they are attached.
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
                // This is the reverse direction of the link: a new limit value goes to Level's
                // SetPowerLimit.
                Level.SetPowerLimit(Limit.Value);
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// The same SV mode is used for every source and current range built in the constructor.
        /// </summary>
        public CHNL_MODE Mode { get => CHNL_MODE.CHNL_MODE_SV; }

        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Leakage current measurement through the input connectors.";

        public string Name => "LC Meter";

        public ITerminals Terminals
        {
            get { return terminals; }
            set
            {
                // A type outside AllowedTerminals yields null here rather than the instance passed
                // in.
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
                // The old source is detached before the new one is attached, so only the current
                // source raises events into this preset.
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


        public override bool Changed()
        {
            return HasChanged || New;
        }
        public override bool IsValidValue(object value)
        {
            // Every value passes, and Min and Max both report 0.
            return true;
        }

        public ITerminals FindTerminals(ITerminals value)
        {
            Type type = value.GetType();

            // Uses exact type equality and returns the first entry with the same runtime type.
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
