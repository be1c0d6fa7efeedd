/*
 * Preset for insulation resistance measurement that applies a test voltage with a current limit in
 * the fixed MHR channel mode. The constructor offers two-wire, guarded two-wire and four-wire
 * terminals and selects two-wire. It then builds Level (20, voltage) and Limit (1e-3, current). A
 * Value change on either source hands the new value to the other's SetPowerLimit and raises Value
 * here again; ModelChanged events from both sources feed ChildPropertyChanged.
 */
using Instrument;
using System.ComponentModel;

namespace SMU.Model.EasySetup
{
    public class EasySetupIRMeter: ModelBase, IEasySetup
    {
        internal List<ITerminals> allowedTerminals;

        private ITerminals terminals;
        private SteadySource level;
        private SteadySource limit;

        public EasySetupIRMeter(GenericInstrument settings)
        {
            // Filled before Terminals is assigned, because that setter looks up types in this
            // list.
            AllowedTerminals = new List<ITerminals>();
            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new TwoWireGuard());
            AllowedTerminals.Add(new FourWire());
            Terminals = new TwoWire();
            // Level must exist before Limit is assigned, since Limit's Value handler reads
            // Level.Value.
            Level = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 20, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Test Voltage", Mode, false, false, true, "", SourceType.Source, true);
            Limit = new SteadySource(MeasurementType.Current, new MultiplierNone(), 1e-3, new CurrentRangeAuto(Mode), new VoltageRangeAuto(settings), settings, "Current Limit", Mode, false, false, false, "", SourceType.Limit, true);
            // The link is applied once here because the handlers fire only on later changes.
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
            // Other property names are ignored; only Value is passed on.
            if (e.PropertyName == "Value")
            {
                Level.SetPowerLimit(Limit.Value);
                RaisePropertyChanged("Value");
            }
        }

        public CHNL_MODE Mode { get => CHNL_MODE.CHNL_MODE_MHR; }

        public override double Min => 0.0;

        public override double Max => 0.0;

        public string Info => "Insulation resistance measurement through the input connectors.";

        public string Name => "IR Meter";

        public ITerminals Terminals
        {
            get { return terminals; }
            set
            {
                // Keeps the list's own instance of the requested type, or null when the type is
                // not allowed; a null argument throws in FindTerminals.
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
                // Unsubscribing the previous source before the swap stops a replaced source from
                // still updating Limit and this preset.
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
        /// An edited preset and a new one both report as changed.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged || New;
        }
        public override bool IsValidValue(object value)
        {
            return true;
        }

        /// <summary>
        /// Compares exact runtime types and returns the first list entry that matches.
        /// </summary>
        public ITerminals FindTerminals(ITerminals value)
        {
            Type type = value.GetType();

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
