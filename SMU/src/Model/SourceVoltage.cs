/*
 * Source-voltage mode, with a current limit as its companion setting. The constructors build the
 * allowed ranges, terminals, off states, measurement types, controls, shapes and sortings, then
 * create the slew rate, the current Limit and the delay. The Limit and the active Shape exchange
 * values in both directions: a change to Limit.Value becomes the shape's power limit through
 * Limit_PropertyChanged, and the shape's PowerLimitValue is handed back to Limit through
 * LimitSetPowerLimit. Range changes are pushed to the shape, the limit, the sorting and the math.
 */
using Instrument;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace SMU.Model
{
    public class SourceVoltage : ModeWithSource
    {
        /// <summary>
        /// Defaults are two-wire terminals, a level of 1 with no multiplier, and a Limit of 100
        /// with a Milli multiplier; sequence selects the measurement count of the default steady
        /// shape.
        /// </summary>
        public SourceVoltage(GenericInstrument settings, bool sequence = false)
            : base(MeasurementType.Voltage, settings)
        {
            // Name here is the static "SV Mode" below, not an instance property.
            Description = Name;
            PrimaryMeasurement = MeasurementType.Voltage;
            SecondaryMeasurement = MeasurementType.Current;

            // Must come first: it sets the ranges and the Shape that the Limit construction and
            // the lines after it read.
            BuildAllowedLists(new TwoWire(),  new MultiplierNone(), 1, sequence, settings);

            this.SlewRate = new SlewRate(MeasurementType.Voltage, settings, true);
            HighReactance = false;

            // Limit is built from the ranges chosen in BuildAllowedLists and is subscribed by its
            // setter.
            Limit = new SteadySource(MeasurementType.Current, new Milli(), 100, this.CurrentRange, this.VoltageRange, settings, "Current Limit", Mode);
            // While BuildAllowedLists ran, Limit was still null, so the shapes received "" from
            // LimitPowerLimit; this gives the current Shape the real limit value. The next line
            // pushes the shape's power-limit value back into Limit.
            this.Shape.SetPowerLimit(LimitPowerLimit);
            Limit.SetPowerLimit(this.Shape.PowerLimitValue);

            this.Delay = new Delay(settings, true, false, true, true);
            Sorting = FindSorting(typeof(SortingNone));
        }

        /// <summary>
        /// Same sequence as the default constructor, with the level, limit, multipliers, terminals
        /// and sequence flag supplied by the caller.
        /// </summary>
        public SourceVoltage(double voltageLevel, IMultiplier voltageMultiplier, double currentLimit, IMultiplier currentMultiplier, ITerminals terminals, bool sequence, GenericInstrument settings)
            : base(MeasurementType.Voltage, settings)
        {
            Description = Name;
            PrimaryMeasurement = MeasurementType.Voltage;
            SecondaryMeasurement = MeasurementType.Current;

            BuildAllowedLists(terminals, voltageMultiplier, voltageLevel, sequence, settings);

            this.SlewRate = new SlewRate(MeasurementType.Voltage, settings, true);
            HighReactance = false;

            Limit = new SteadySource(MeasurementType.Current, currentMultiplier, currentLimit, this.CurrentRange, this.VoltageRange, settings, "Current Limit", Mode);
            this.Shape.SetPowerLimit(LimitPowerLimit);
            Limit.SetPowerLimit(this.Shape.PowerLimitValue);

            this.Delay = new Delay(settings, true, false, true, true);
            Sorting = FindSorting(typeof(SortingNone));
        }

        #region Event Handlers

        private void Limit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A new limit value becomes the shape's power limit and is announced as
                // LimitValue.
                case "Value":
                    this.Shape.SetPowerLimit(LimitPowerLimit);
                    RaisePropertyChanged("LimitValue");
                    break;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
            }
        }

        #endregion

        #region Properties

        public static string Info
        {
            get { return "Source voltage with current limits for both polarities"; }
        }

        public static string Name
        {
            get { return "SV Mode"; }
        }

        public override string LongName
        {
            get { return "Source Voltage"; }
        }

        public override CHNL_MODE Mode
        {
            get { return CHNL_MODE.CHNL_MODE_SV; }
        }

        public override bool AllowNegative
        {
            get { return true; }
            
        }

        public override bool AllowZero
        {
            get { return true; }
        }

        public string HighReactanceDescription
        {
            get => "Off: Full bandwidth and optimal compensation for fastest response.\r\n" +
                "On: Reduced bandwidth/compensation to control potential instability.";
        }

        /// <summary>
        /// The incoming value is subscribed without a null check, so it must not be null.
        /// </summary>
        SteadySource limit;
        public SteadySource Limit
        {
            get => limit;
            private set
            {
                if (limit != null) limit.PropertyChanged -= Limit_PropertyChanged; // remove event handler from old object
                limit = value;
                limit.PropertyChanged += Limit_PropertyChanged; // add event handler to new object
                RaisePropertyChanged(nameof(Limit));
                RaiseChangeEvent();
            }
        }

        public string LimitValue
        {
            get => Limit.Value;
            set
            {
                if (LimitValue != value)
                {
                    Limit.Value = value;
                    RaisePropertyChanged(nameof(LimitValue));
                }
            }
        }


        public override string LimitPowerLimit
        {
            get
            {
                // Returns "" until Limit exists, as happens during construction.
                if (Limit != null)
                    return Limit.Value;
                else
                    return "";
            }
        }

        public override void LimitSetPowerLimit(string powerLimit)
        {
            // Does nothing while Limit is null, or when it already holds the same power limit, so
            // no notification is raised for an unchanged value.
            if (Limit != null && Limit.PowerLimit != powerLimit)
            {
                Limit.SetPowerLimit(powerLimit);
                RaisePropertyChanged("LimitValue");
            }
        }
        #endregion

        #region Methods

        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            // The base call covers the shape, delay, slew rate and allowed shapes; Limit is
            // updated afterwards.
            string command = base.SetInstrument(settings);
            Limit?.SetInstrument(settings);
            RaisePropertyChanged("Settings", raiseValidationRequired: true);
            EndInit();
            RaiseValidationRequired();
            return command;
        }

        /// <summary>
        /// Sets the auto-range floor when one is configured, then pushes the range to each child
        /// present. Math here is a member of this mode, since the static System.Math could not be
        /// used with ?.
        /// </summary>
        public override void SetCurrentRange()
        {
            if (AutoMinCurrentRange != null)
                this.CurrentRange.AutoMinLimit = AutoMinCurrentRange.Min;
            this.Shape?.SetCurrentRange(this.CurrentRange, true);
            Limit?.SetCurrentRange(this.CurrentRange, true);
            Sorting?.SetCurrentRange(this.CurrentRange, true);
            Math?.SetCurrentRange(this.CurrentRange, true);
        }

        /// <summary>
        /// Same propagation as SetCurrentRange, but for the voltage range.
        /// </summary>
        public override void SetVoltageRange()
        {
            if (AutoMinVoltageRange != null)
                this.VoltageRange.AutoMinLimit = AutoMinVoltageRange.Min;
            if (this.Shape != null)
                this.Shape.SetVoltageRange(this.VoltageRange, true);
            if (Limit != null)
                Limit.SetVoltageRange(this.VoltageRange, true);
            if (Sorting != null)
                Sorting.SetVoltageRange(this.VoltageRange, true);
            if (Math != null)
                Math.SetVoltageRange(this.VoltageRange, true);
        }

        public override void ResetHasChanged()
        {
            // Clears this mode's flag and then each child's; none of them are null-checked, so all
            // must exist.
            HasChanged = false;
            this.Shape.ResetHasChanged();
            this.SlewRate.ResetHasChanged();
            Limit.ResetHasChanged();
            this.Protection.ResetHasChanged();
            this.Delay.ResetHasChanged();
            Math.ResetHasChanged();
            Sorting.ResetHasChanged();
        }

        #endregion

        /// <summary>
        /// Fills the allowed lists and picks defaults. The order matters: the ranges come before
        /// the shapes that take them, and each list comes before the setter that searches it.
        /// </summary>
        private void BuildAllowedLists(ITerminals terminals, IMultiplier voltageMultiplier, double voltageLevel, bool sequence, GenericInstrument settings)
        {
            // Add allowed ranges
            useableVoltageRanges.Add("All");
            useableAutoVoltageRanges.Add("All");
            useableCurrentRanges.Add("All");
            useableAutoCurrentRanges.Add("All");

            // Starts from every range, by way of the "All" entries, before the base builds the
            // usable range lists for this mode.
            BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);

            this.VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
            this.CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));

            AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
            // The auto-range floors come from the VoltageRange20mV and CurrentRange200nA entries.
            AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());
            // add allowed terminals
            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new TwoWireGuard());
            AllowedTerminals.Add(new FourWire());
            Terminals = terminals;

            // add allowed offstates
            AllowedOffStates.Add(new OpenOffState());
            AllowedOffStates.Add(new HiZOffState());
            AllowedOffStates.Add(new ZeroV100uAOffState());
            AllowedOffStates.Add(new ZeroOffState());
            // The default is a new ZeroV100uAOffState object, not the one added to the list above.
            OffState = new ZeroV100uAOffState();

            //Measurement types
            AllowedMeasurementTypes.Add(MeasurementType.Voltage);
            AllowedMeasurementTypes.Add(MeasurementType.Current);
            AllowedMeasurementTypes.Add(MeasurementType.Power);
            AllowedMeasurementTypes.Add(MeasurementType.Resistance);

            // add measurement control
            AllowedMeasurementControl = new List<IMeasurementControl>();
            AllowedMeasurementControl.Add(new MeasurementControlOff());
            AllowedMeasurementControl.Add(new MeasurementControlConstantLevel());
            MeasurementControl = new MeasurementControlOff();

            // add allowed shapes - pass through powerlimit level
            AllowedShapes = new List<ISourceShape>();
            // A standalone mode uses an "Infinite" measurement count on the steady shape; a
            // sequence step uses "100".
            if (!sequence)
                this.Shape = new SteadySourceShape(MeasType, voltageMultiplier, voltageLevel,
                                                       this.CurrentRange, this.VoltageRange, new MeasurementCount(true, 100000) { Value = "Infinite" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit);
            else
                this.Shape = new SteadySourceShape(MeasType, voltageMultiplier, voltageLevel,
                                                       this.CurrentRange, this.VoltageRange, new MeasurementCount(true, 100000) { Value = "100" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit);

            // pulse and sweep metrics
            NumberCount numPoints = new NumberCount(true, settings);

            // The pulse, sweep, list and pulsed-sweep shapes share one numPoints object, so a
            // change to it is seen by all four.
            AllowedShapes.Add(this.Shape);
            AllowedShapes.Add(new PulseSourceShape(PrimaryMeasurement, new MultiplierNone(), 0, 0, numPoints,
                                                   this.CurrentRange, this.VoltageRange, new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            AllowedShapes.Add(new SweepSourceShape(PrimaryMeasurement, new MultiplierNone(), 0.5, 2, 100, numPoints,
                                                   this.CurrentRange, this.VoltageRange, new MeasurePeriod(1, true, settings, "Measurement Timing"), new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            AllowedShapes.Add(new ListSourceShape(PrimaryMeasurement, numPoints, this.CurrentRange, this.VoltageRange,
                                                   new MeasurePeriod(1, true, settings, "Measurement Timing"), new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), "", Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            AllowedShapes.Add(new PulsedSweepSourceShape(PrimaryMeasurement, new MultiplierNone(), 0.5, 1, 100, 0, numPoints,
                                                   this.CurrentRange, this.VoltageRange, new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            // SortingNone is listed first, and the constructors then select it through
            // FindSorting.
            AllSorting.Add(new SortingNone(PrimaryMeasurement, SecondaryMeasurement));
            AllSorting.Add(new SortingTolerance(PrimaryMeasurement, SecondaryMeasurement, this.CurrentRange, this.VoltageRange, Mode, settings));
        }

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
