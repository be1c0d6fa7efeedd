/*
 * Preset for resistance measurement that sources a test current with a voltage limit in MR channel
 * mode. Two-wire and four-wire terminals are offered, with two-wire as the default. Level starts
 * at 1e-3 as a current and Limit at 5 as a voltage. A Value change on either is passed to the
 * other's SetPowerLimit and raised again as Value on this preset, while child ModelChanged events
 * go to ChildPropertyChanged.
 */
using Instrument;
using System.ComponentModel;

namespace SMU.Model.EasySetup
{
    public class EasySetupOhmmeter: ModelBase, IEasySetup
    {
        internal List<ITerminals> allowedTerminals;

        private ITerminals terminals;
        private SteadySource level;
        private SteadySource limit;

        public EasySetupOhmmeter(GenericInstrument settings)
        {
            AllowedTerminals = new List<ITerminals>();
            AllowedTerminals.Add(new TwoWire());
            // Guarded two-wire is absent, so FindTerminals returns null for it.
            AllowedTerminals.Add(new FourWire());
            // Set after the list is filled, since the setter looks the type up in it.
            Terminals = new TwoWire();
            // Level comes first because Limit's handler reads Level.Value whenever Limit's Value
            // changes.
            Level = new SteadySource(MeasurementType.Current, new MultiplierNone(), 1e-3, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Test Current", Mode, false, false, true, "", SourceType.Source, true);
            Limit = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 5, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Voltage Limit", Mode, false, false, false, "", SourceType.Limit, true);
            // Applied once by hand, since the handlers only react to changes made after
            // subscription.
            Limit.SetPowerLimit(Level.Value);
        }

        private void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes are forwarded; other notifications from Level are ignored.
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
        /// Fixed MR mode shared by both sources and their current ranges.
        /// </summary>
        public CHNL_MODE Mode { get => CHNL_MODE.CHNL_MODE_MR; }

        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Resistance measurement through the input connectors.";

        public string Name => "Ohmmeter";

        public ITerminals Terminals
        {
            get { return terminals; }
            set
            {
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
                // Handlers are removed from the old source before the new one is taken, so a
                // discarded source no longer updates Limit.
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
            // An edited or new preset counts as changed.
            return HasChanged || New;
        }
        public override bool IsValidValue(object value)
        {
            return true;
        }

        public ITerminals FindTerminals(ITerminals value)
        {
            Type type = value.GetType();

            // Uses exact type equality, and the first matching entry wins.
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
