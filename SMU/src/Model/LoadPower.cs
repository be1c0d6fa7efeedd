/*
 * Defines the constant-power load mode of a channel on top of ModeWithSource. The constructor
 * first runs BuildAllowedLists, which collects the usable ranges, picks auto ranges, and fills the
 * terminal, off-state, measurement, shape and sorting lists. It then creates the slew rate, the
 * two limit sources (voltage dropout and current limit), the delay and the default sorting. Both
 * limit sources report their own changes through handlers that re-raise them as changes of this
 * mode. SetInstrument, SetCurrentRange, SetVoltageRange and ResetHasChanged then pass settings,
 * ranges and change flags down to the parts that hang off the mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SMU.Model
{
    /// <summary>
    /// Constant power load mode, with a voltage dropout and a current limit, both used as limits.
    /// </summary>
    public class LoadPower : ModeWithSource
    {
        /// <summary>
        /// Backing field for Limit. It is only written through the setter, which keeps exactly one
        /// Limit_PropertyChanged handler on whichever source is stored.
        /// </summary>
        private SteadySource limit;
        /// <summary>
        /// Backing field for VDropout. It is managed the same way through its setter, with
        /// VDropout_PropertyChanged as the handler.
        /// </summary>
        private SteadySource vDropout;

        /// <summary>
        /// The sequence flag only picks the measurement count of the steady shape: "Infinite" when
        /// false, "100" when true.
        /// </summary>
        public LoadPower(Instrument.GenericInstrument settings, bool sequence = false)
            : base(MeasurementType.Power, settings)
        {
            // Description takes the static Name, so a new mode is described as "LP Mode".
            Description = Name;
            PrimaryMeasurement = MeasurementType.Power;
            SecondaryMeasurement = MeasurementType.Voltage;
            
            // The ranges, Shape and AllSorting all come from this call. Every later line in the
            // constructor reads at least one of them.
            BuildAllowedLists(sequence, settings);
            // The slew rate is built for power directly, which is the same value as MeasType
            // passed to the base constructor.
            SlewRate = new SlewRate(MeasurementType.Power, settings, true);
            // Both limit sources start at 0 and need BuildAllowedLists to have set the ranges
            // first.
            VDropout = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 0, CurrentRange, VoltageRange, settings, "V Dropout", Mode, false, false, true, "", SourceType.Limit, true);
            // The limit is built like the dropout but measures current, uses the label "Current
            // Limit" and passes a different set of three boolean flags. Assigning it through the
            // setter hooks its handler and raises "Limit" and a change event.
            Limit = new SteadySource(MeasurementType.Current, new MultiplierNone(), 0, CurrentRange, VoltageRange, settings, "Current Limit", Mode, true, false, false, "", SourceType.Limit, true);
            // The current limit starts disabled.
            Limit.Disabled = true;
            // Delay is created after both limits, so it is the last child made before the sorting
            // is chosen.
            Delay = new Delay(settings, true);
            Sorting = FindSorting(typeof(SortingNone));
        }
        /// <summary>
        /// Value changes of the current limit are reported as LimitValue, while dropout value
        /// changes are reported as Value.
        /// </summary>
        private void Limit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Value" and "ValidationRequired" are forwarded. Any other property change on
            // the limit is dropped here.
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("LimitValue",false,true);
                    break;
                case "ValidationRequired":
                    // While initialise is set, both flags become false, so validation requests
                    // raised by the limit during setup are not passed on as active.
                    RaisePropertyChanged("ValidationRequired",!initialise,!initialise);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Mirrors Limit_PropertyChanged for the dropout, but a value change is re-raised under
        /// "VDropoutValue" so bindings on that property refresh.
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
        /// <summary>
        /// Static text, so it can be read without creating a mode.
        /// </summary>
        public static string Info
        {
            get
            {
                return "Load power with current limit & voltage dropout";
            }
        }
        public static string Name
        {
            get
            {
                return "LP Mode";
            }
        }
        public override string LongName
        {
            get
            {
                return "Load Power";
            }
        }
        /// <summary>
        /// BuildAllowedLists and both source constructors read Mode while the constructor is still
        /// running. This works because the value is a constant and not built from instance state.
        /// </summary>
        public override CHNL_MODE Mode
        {
            get
            {
                return CHNL_MODE.CHNL_MODE_LP;
            }
        }
        /// <summary>
        /// False is passed as allowNegative to every shape built in BuildAllowedLists, so power
        /// levels cannot go below zero. Zero itself stays allowed because of AllowZero.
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
        /// <summary>
        /// Help text shown for the high-reactance choice; it is identical to the text in the
        /// current mode.
        /// </summary>
        public string HighReactanceDescription
        {
            get
            {
                return "Off: Full bandwidth and optimal compensation for fastest response.\r\nOn: Reduced bandwidth/compensation to control potential instability.";
            }
        }
        /// <summary>
        /// The old handler is removed before the new source is stored, so a replaced limit no
        /// longer updates this mode. Assigning null throws.
        /// </summary>
        public SteadySource Limit
        {
            get { return limit; }
            protected set
            {
                if(limit != null)
                {
                    limit.PropertyChanged -= Limit_PropertyChanged;
                }
                // The handler is attached to the new value right after it is stored. This happens
                // before the change events, so listeners already see a fully hooked source.
                limit = value;
                limit.PropertyChanged += Limit_PropertyChanged;
                RaisePropertyChanged("Limit");
                RaiseChangeEvent();
            }
        }
        /// <summary>
        /// Reads and writes pass straight through to the limit source. The getter throws if Limit
        /// has not been created yet.
        /// </summary>
        public string LimitValue
        {
            get { return Limit.Value; }
            set
            {
                // The comparison goes through the getter. Writing the same text again therefore
                // neither sets Limit.Value nor raises "LimitValue".
                if (LimitValue != value)
                {
                    Limit.Value = value;
                    RaisePropertyChanged("LimitValue");
                }
            }
        }
        public SteadySource VDropout
        {
            get { return vDropout; }
            // Unlike in the current mode, the dropout setters are internal, so only code in this
            // assembly can replace or write it.
            internal set
            {
                if (vDropout != null)
                {
                    vDropout.PropertyChanged -= VDropout_PropertyChanged;
                }
                vDropout = value;
                vDropout.PropertyChanged += VDropout_PropertyChanged;
                RaisePropertyChanged("VDropout");
                RaiseChangeEvent();
            }
        }
        /// <summary>
        /// Same pass-through as LimitValue, but for the dropout source and with an internal setter.
        /// </summary>
        public string VDropoutValue
        {
            get { return VDropout.Value; }
            internal set
            {
                if (VDropoutValue != value)
                {
                    VDropout.Value = value;
                    RaisePropertyChanged("VDropoutValue");
                }
            }
        }
        /// <summary>
        /// This mode has no separate power limit: the getter returns empty text and the setter
        /// ignores its argument.
        /// </summary>
        public override string LimitPowerLimit { get { return ""; } }
        public override void LimitSetPowerLimit(string powerLimit) { }

        /// <summary>
        /// Applies the base settings, then the current limit, then the dropout, with events held
        /// back, and requests validation once at the end.
        /// </summary>
        public override string SetInstrument(Instrument.GenericInstrument settings)
        {
            // BeginInit is placed before the base call, so changes made by base.SetInstrument are
            // held back as well.
            BeginInit();
            string response = base.SetInstrument(settings);
            if (Limit != null)
            {
                // Each part returns a response string. The mode appends them in order: base first,
                // then the limit, then the dropout.
                response+=Limit.SetInstrument(settings);
            }
            if (VDropout != null)
            {
                response += VDropout.SetInstrument(settings);
            }
            RaisePropertyChanged("Settings",true);
            EndInit();
            // Validation is requested only after EndInit, so it is raised once for the whole batch
            // and not once per child.
            RaiseValidationRequired();
            return response;
        }
        
        /// <summary>
        /// This can run from range setters inside BuildAllowedLists, before Shape, the limits,
        /// Sorting or Math exist. That is why every child is null-checked.
        /// </summary>
        public override void SetCurrentRange()
        {
            if (AutoMinCurrentRange != null)
            {
                // Copies the minimum of the 20mV and 200nA auto-minimum ranges chosen in
                // BuildAllowedLists into the active range. Auto ranging is then held at that
                // floor.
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
            // The limit gets the range object assigned directly, while the other parts receive it
            // through SetCurrentRange with the flag set to true.
            if (Limit != null)
            {
                Limit.CurrentRange = CurrentRange;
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
            if (Limit != null)
            {
                // As in SetCurrentRange, the limit's range is replaced by a plain assignment
                // instead of a SetVoltageRange call.
                Limit.VoltageRange = VoltageRange;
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
        /// <summary>
        /// Every child, including Limit, must exist before this call.
        /// </summary>
        public override void ResetHasChanged()
        {
            // The mode's own flag is cleared first, then each child in turn. A null child throws
            // partway through and leaves the children after it unchanged.
            HasChanged = false;
            Shape.ResetHasChanged();
            SlewRate.ResetHasChanged();
            Limit.ResetHasChanged();
            VDropout.ResetHasChanged();
            Protection.ResetHasChanged();
            Delay.ResetHasChanged();
            Math.ResetHasChanged();
            Sorting.ResetHasChanged();
        }

        /// <summary>
        /// Unlike the current mode, this takes no level, multiplier or terminals. Every default is
        /// fixed inside the method.
        /// </summary>
        private void BuildAllowedLists(bool sequence, Instrument.GenericInstrument settings)
        {
            useableVoltageRanges.Add("Auto");
            useableAutoVoltageRanges.Add("All");
            useableCurrentRanges.Add("All");
            useableAutoCurrentRanges.Add("All");

            // The four lists each hold one entry, "Auto" or "All", before the base builds the
            // allowed range lists from them.
            BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);
            VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
            CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));

            // These are the lowest ranges auto ranging may reach. SetVoltageRange and
            // SetCurrentRange copy their Min values into AutoMinLimit.
            AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
            AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());

            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new FourWire());
            // Terminals are always two-wire here; this mode has no constructor that takes
            // terminals.
            Terminals = new TwoWire();

            // Power mode allows two more off states than current mode: ZeroV100uA and Zero.
            AllowedOffStates.Add(new OpenOffState());
            AllowedOffStates.Add(new HiZOffState());
            AllowedOffStates.Add(new ZeroV100uAOffState());
            AllowedOffStates.Add(new ZeroOffState());
            // High-Z is the default off state; a new instance is assigned rather than the one
            // added to the list above.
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
            // Measurement control starts off, and only the off and constant-level choices are
            // offered.
            MeasurementControl = new MeasurementControlOff();

            // Shapes use power as the level. The steady default is 0 with a milli multiplier; the
            // sweeps default to 0.5 to 2 for the plain sweep and 0.5 to 1 for the pulsed sweep.
            AllowedShapes = new List<ISourceShape>();
            if (sequence == false)
            {
                // Unlimited count when standalone, 100 measurements when part of a sequence.
                Shape = new SteadySourceShape(MeasType, new Milli(), 0, CurrentRange, VoltageRange, new MeasurementCount(true,100000){Value="Infinite"}, Mode, AllowNegative, AllowZero, settings, "");
            }
            else
            {
                Shape = new SteadySourceShape(MeasType, new Milli(), 0, CurrentRange, VoltageRange, new MeasurementCount(true,100000){Value="100"}, Mode, AllowNegative, AllowZero, settings, "");
            }
            // This count object starts at 1. It is shared by the pulse, sweep, list and
            // pulsed-sweep shapes, so a change made through one of them shows in all four.
            NumberCount numberOfTerminals = new NumberCount(true,settings,1);
            AllowedShapes.Add(Shape);
            // The pulse shape starts with both levels at 0 and no multiplier.
            AllowedShapes.Add(new PulseSourceShape(MeasurementType.Power, new MultiplierNone(), 0, 0, numberOfTerminals, CurrentRange, VoltageRange, new MeasurementCount(false,100000){Value="1"}, Mode, AllowNegative, AllowZero, settings, ""));
            AllowedShapes.Add(new SweepSourceShape(MeasurementType.Power, new MultiplierNone(), 0.5, 2, 100, numberOfTerminals, CurrentRange, VoltageRange, new MeasurePeriod(1.0, true,settings,"Measurement Timing"), new MeasurementCount(false,100000){Value="1"}, new TriggerDisabled(), Mode, AllowNegative, AllowZero, settings, ""));
            // Unlike the current mode's list shape, this one is given Mode rather than a literal
            // channel mode.
            AllowedShapes.Add(new ListSourceShape(MeasurementType.Power, numberOfTerminals, CurrentRange, VoltageRange, new MeasurePeriod(1.0, true,settings,"Measurement Timing"), new MeasurementCount(false,100000){Value="1"}, new TriggerDisabled(),"", Mode, AllowNegative, AllowZero, settings, ""));
            AllowedShapes.Add(new PulsedSweepSourceShape(MeasurementType.Power, new MultiplierNone(), 0.5, 1, 100, 0, numberOfTerminals, CurrentRange, VoltageRange, new MeasurementCount(false,100000){Value="1"}, Mode, AllowNegative, AllowZero, settings, ""));

            // Sorting must be added before the constructor calls FindSorting for SortingNone.
            AllSorting.Add(new SortingNone(PrimaryMeasurement, SecondaryMeasurement));
            // The tolerance sort gets the ranges picked above at the time it is built. Later range
            // changes reach it through SetCurrentRange and SetVoltageRange.
            AllSorting.Add(new SortingTolerance(PrimaryMeasurement, SecondaryMeasurement, CurrentRange, VoltageRange, Mode, settings));
        }

        /// <summary>
        /// Gives callers holding an instance the static Name, "LP Mode".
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
