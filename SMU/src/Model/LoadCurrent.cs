/*
 * Defines the load-current channel mode, a ModeWithSource whose primary measurement is current and
 * whose secondary is voltage, with a voltage-dropout limit held as a separate SteadySource. Both
 * constructors run BuildAllowedLists first, because the dropout source and the sorting choice
 * depend on the ranges and options it creates. Dropout changes are relayed as this mode's own
 * notifications, and range changes are pushed down to the shape, dropout, sorting and math
 * members. SetInstrument applies instrument settings to the base and the dropout inside one
 * BeginInit/EndInit bracket, then raises a single validation request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.Model
{
    public class LoadCurrent : ModeWithSource
    {
        /// <summary>
        /// Always assigned through the VDropout property, so the change handler moves along with
        /// the source.
        /// </summary>
        private SteadySource vDropout;

        /// <summary>
        /// Defaults to two-wire terminals, a level of 1.0 with the Milli multiplier, and a 5.0
        /// dropout with no multiplier. The sequence flag changes only the steady shape's
        /// measurement count.
        /// </summary>
        public LoadCurrent(Instrument.GenericInstrument settings, bool sequence = false)
            : base(MeasurementType.Current, settings)
        {
            Description = Name;
            PrimaryMeasurement = MeasurementType.Current;
            SecondaryMeasurement = MeasurementType.Voltage;

            BuildAllowedLists(new TwoWire(), 1.0, new Milli(), sequence, settings);
            SlewRate = new SlewRate(MeasType, settings, true);
            // Created as a Limit source after BuildAllowedLists, because it takes CurrentRange and
            // VoltageRange, which that call assigns.
            VDropout = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 5.0, CurrentRange, VoltageRange, settings, "V Dropout", Mode, false, false, true, "", SourceType.Limit, true);
            Delay = new Delay(settings, true);
            // Picks SortingNone from the options BuildAllowedLists added, so this line must come
            // after that call.
            Sorting = FindSorting(typeof(SortingNone));
        }
        /// <summary>
        /// Follows the same order of steps as the default constructor, with level, multipliers,
        /// dropout value and terminals supplied by the caller.
        /// </summary>
        public LoadCurrent(double currentLevel, IMultiplier currentMultiplier, double voltageDropout, IMultiplier voltageMultiplier, ITerminals terminals, bool sequence, Instrument.GenericInstrument settings)
            : base(MeasurementType.Current, settings)
        {
            Description = Name;
            PrimaryMeasurement = MeasurementType.Current;
            SecondaryMeasurement = MeasurementType.Voltage;

            BuildAllowedLists(terminals, currentLevel, currentMultiplier, sequence, settings);
            SlewRate = new SlewRate(MeasType, settings, true);
            VDropout = new SteadySource(MeasurementType.Voltage, voltageMultiplier, voltageDropout, CurrentRange, VoltageRange, settings, "V Dropout", Mode, false, false, true, "", SourceType.Limit, true);
            Delay = new Delay(settings, true);
            Sorting = FindSorting(typeof(SortingNone));
        }
        /// <summary>
        /// A new Value is re-raised as VDropoutValue so bindings to the wrapper string refresh.
        /// ValidationRequired is forwarded with both flags taken from !initialise. Other property
        /// names are ignored.
        /// </summary>
        private void VDropout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("VDropoutValue",false,true);
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired",!initialise,!initialise);
                    break;
                default:
                    break;
            }
        }
        public static string Info
        {
            get
            {
                return "Load current with voltage dropout";
            }
        }
        public static string Name
        {
            get
            {
                return "LC Mode";
            }
        }
        public override string LongName
        {
            get
            {
                return "Load Current";
            }
        }

        public override CHNL_MODE Mode
        {
            get
            {
                return CHNL_MODE.CHNL_MODE_LC;
            }
        }
        /// <summary>
        /// AllowNegative false and AllowZero true are passed into every shape built in
        /// BuildAllowedLists, so levels may be zero but not negative.
        /// </summary>
        public override bool AllowNegative
        {
            get
            {
                return false;
            }
        }
        public override bool AllowZero
        {
            get
            {
                return true;
            }
        }
        public string HighReactanceDescription
        {
            get
            {
                return "Off: Full bandwidth and optimal compensation for fastest response.\r\nOn: Reduced bandwidth/compensation to control potential instability.";
            }
        }
        public SteadySource VDropout
        {
            get { return vDropout; }
            // Detaches the handler from the previous source first, so a replaced source stops
            // raising events into this mode. value must not be null, since the handler is attached
            // to it unconditionally.
            protected set
            {
                if(vDropout != null)
                {
                    vDropout.PropertyChanged -= VDropout_PropertyChanged;
                }
                vDropout = value;
                vDropout.PropertyChanged += VDropout_PropertyChanged;
                RaisePropertyChanged("VDropout");
                RaiseChangeEvent();
            }
        }
        public string VDropoutValue
        {
            get { return VDropout.Value; }
            set
            {
                // Writes and notifies only when the text differs, so setting the same value raises
                // nothing.
                if (VDropoutValue != value)
                {
                    VDropout.Value = value;
                    RaisePropertyChanged("VDropoutValue");
                }
            }
        }

        /// <summary>
        /// This mode has no power limit: the getter reports an empty string and the setter ignores
        /// its input.
        /// </summary>
        public override string LimitPowerLimit { get { return ""; } }
        public override void LimitSetPowerLimit(string powerLimit) { }

        public override string SetInstrument(Instrument.GenericInstrument settings)
        {
            // BeginInit/EndInit bracket the updates so they apply as one initialisation, and
            // validation is requested once afterwards. Responses from the base and the dropout are
            // concatenated, base first.
            BeginInit();
            string response = base.SetInstrument(settings);
            if (VDropout != null)
            {
                response += VDropout.SetInstrument(settings);
            }
            RaisePropertyChanged("Settings",true);
            EndInit();
            RaiseValidationRequired();
            return response;
        }
        
        public override void SetCurrentRange()
        {
            // Each member is null-checked because, during construction, CurrentRange is assigned
            // before Shape, VDropout and Sorting are.
            if (AutoMinCurrentRange != null)
            {
                CurrentRange.AutoMinLimit = AutoMinCurrentRange.Min;
            }
            if (Shape != null)
            {
                Shape.SetCurrentRange(CurrentRange,true);
            }
            if (VDropout != null)
            {
                VDropout.SetCurrentRange(CurrentRange,true);
            }
            if (Sorting != null)
            {
                Sorting.SetCurrentRange(CurrentRange,true);
            }
            if (Math != null)
            {
                Math.SetCurrentRange(CurrentRange,true);
            }
        }
        /// <summary>
        /// Voltage counterpart of SetCurrentRange. It copies the auto floor, then fans the range
        /// out to the same members in the same order.
        /// </summary>
        public override void SetVoltageRange()
        {
            if (AutoMinVoltageRange != null)
            {
                VoltageRange.AutoMinLimit = AutoMinVoltageRange.Min;
            }
            if (Shape != null)
            {
                Shape.SetVoltageRange(VoltageRange,true);
            }
            if (VDropout != null)
            {
                VDropout.SetVoltageRange(VoltageRange,true);
            }
            if (Sorting != null)
            {
                Sorting.SetVoltageRange(VoltageRange,true);
            }
            if (Math != null)
            {
                Math.SetVoltageRange(VoltageRange,true);
            }
        }
        public override void ResetHasChanged()
        {
            // Unlike the range setters, this calls each member without a null check, so it needs a
            // fully constructed mode.
            HasChanged = false;
            Shape.ResetHasChanged();
            SlewRate.ResetHasChanged();
            VDropout.ResetHasChanged();
            Protection.ResetHasChanged();
            Delay.ResetHasChanged();
            Math.ResetHasChanged();
            Sorting.ResetHasChanged();
        }

        private void BuildAllowedLists(ITerminals terminals, double currentLevel, IMultiplier currentMultiplier, bool sequence, Instrument.GenericInstrument settings)
        {
            // The Auto and All entries are added before the four lists are handed to
            // BaseBuildAllowedLists with this mode and instrument.
            useableVoltageRanges.Add("Auto");
            useableAutoVoltageRanges.Add("All");
            useableCurrentRanges.Add("All");
            useableAutoCurrentRanges.Add("All");
            BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);
            // Both ranges start in auto. The auto-minimum floors start at 20 mV and 200 nA and are
            // copied into AutoMinLimit by the range setters.
            VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
            CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));

            AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
            AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());

            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new FourWire());
            Terminals = terminals;

            // HiZ is chosen as the initial off state from the two allowed ones.
            AllowedOffStates.Add(new OpenOffState());
            AllowedOffStates.Add(new HiZOffState());
            OffState = new HiZOffState();

            AllowedMeasurementTypes.Add(MeasurementType.Voltage);
            AllowedMeasurementTypes.Add(MeasurementType.Current);
            AllowedMeasurementTypes.Add(MeasurementType.Power);
            AllowedMeasurementTypes.Add(MeasurementType.Resistance);

            AllowedMeasurementControl = new List<IMeasurementControl>
            {
                new MeasurementControlOff(),
                new MeasurementControlConstantLevel()
            };
            MeasurementControl = new MeasurementControlOff();

            // AllowedShapes is replaced, then the steady shape assigned to Shape is added as its
            // first entry, so the current shape is one of the choices. Its measurement count
            // starts as Infinite for a standalone mode and as 100 inside a sequence.
            AllowedShapes = new List<ISourceShape>();
            if (sequence == false)
            {
                Shape = new SteadySourceShape(MeasType, currentMultiplier, currentLevel, CurrentRange, VoltageRange, new MeasurementCount(true,100000){Value="Infinite"}, Mode, AllowNegative, AllowZero, settings, "");
            }
            else
            {
                Shape = new SteadySourceShape(MeasType, currentMultiplier, currentLevel, CurrentRange, VoltageRange, new MeasurementCount(true,100000){Value="100"}, Mode, AllowNegative, AllowZero, settings, "");
            }
            // The same NumberCount object is passed to the pulse, sweep, list and pulsed sweep
            // shapes.
            NumberCount numberOfTerminals = new NumberCount(true,settings,1);
            AllowedShapes.Add(Shape);
            AllowedShapes.Add(new PulseSourceShape(PrimaryMeasurement, new Milli(), 1, 100, numberOfTerminals, CurrentRange, VoltageRange, new MeasurementCount(false,100000){Value="1"}, Mode, AllowNegative, AllowZero, settings, ""));
            AllowedShapes.Add(new SweepSourceShape(PrimaryMeasurement, new Milli(), 1, 100, 100, numberOfTerminals, CurrentRange, VoltageRange, new MeasurePeriod(1.0, true,settings,"Measurement Timing"), new MeasurementCount(false,100000){Value="1"}, new TriggerDisabled(), Mode, AllowNegative, AllowZero, settings, ""));
            AllowedShapes.Add(new ListSourceShape(PrimaryMeasurement, numberOfTerminals, CurrentRange, VoltageRange, new MeasurePeriod(1.0, true,settings,"Measurement Timing"), new MeasurementCount(false,100000){Value="1"}, new TriggerDisabled(),"", CHNL_MODE.CHNL_MODE_LC, AllowNegative, AllowZero, settings, ""));
            AllowedShapes.Add(new PulsedSweepSourceShape(PrimaryMeasurement, new Milli(), 1, 100, 100, 0, numberOfTerminals, CurrentRange, VoltageRange, new MeasurementCount(false,100000){Value="1"}, Mode, AllowNegative, AllowZero, settings, ""));

            // Both sorting options are built on the current and voltage measurements, and the
            // constructors select SortingNone from this list.
            AllSorting.Add(new SortingNone(PrimaryMeasurement, SecondaryMeasurement));
            AllSorting.Add(new SortingTolerance(PrimaryMeasurement, SecondaryMeasurement, CurrentRange, VoltageRange, Mode, settings));
        }

        /// <summary>
        /// Gives instance access to the static Name for callers that hold the mode by its base
        /// type.
        /// </summary>
        public override string GetName()
        {
            return Name;
        }

        public override string GetLongName()
        {
            return LongName;
        }
    }
}
