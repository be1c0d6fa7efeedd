/*
 * Builds the source-current channel mode, which forces current as the primary quantity and
 * measures voltage against a voltage limit. Each constructor first fills the allowed ranges,
 * terminals, off states, controls, shapes and sortings through BuildAllowedLists. It then creates
 * the slew rate, the voltage Limit, the delay and the default no-sorting choice. The Limit and the
 * Shape exchange a power limit: the constructor copies it once in each direction, and
 * Limit_PropertyChanged pushes every later limit change to the Shape. SetCurrentRange and
 * SetVoltageRange hand the selected range to each child, and SetInstrument re-applies instrument
 * settings to the base mode and the Limit.
 */
using System;
using System.Collections.Generic;


using Instrument;

using Utility;

namespace SMU.Model
{
    /// <summary>
    /// Single discrete constant current level
    /// </summary>
    public class SourceCurrent : ModeWithSource
    {
        #region Constructor
        /// <summary>
        /// Default setup: a level of 1 with the Milli multiplier, two-wire terminals, and a 5 V
        /// limit with no multiplier.
        /// </summary>
        public SourceCurrent(GenericInstrument settings, bool sequence = false)
            : base(MeasurementType.Current, settings)
        {
            this.Description = Name;
            this.PrimaryMeasurement = MeasurementType.Current;
            this.SecondaryMeasurement = MeasurementType.Voltage;
            // This call must come before the Limit is built, because it sets CurrentRange and
            // VoltageRange, which the Limit receives.
            this.BuildAllowedLists(new TwoWire(), 1, new Milli(), sequence, settings);
            // Passing true lets the slew rate accept values outside the instrument's range.
            this.SlewRate = new SlewRate(this.MeasType, settings, true);

            this.HighReactance = false;

            // The Limit is a voltage SteadySource of kind Limit. It uses the same current and
            // voltage ranges as the mode.
            this.Limit = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 5, this.CurrentRange, this.VoltageRange, settings, "Voltage Limit", this.Mode, false, false, false, "", SourceType.Limit, true);
            // The Shape was created inside BuildAllowedLists while Limit was still null, so it
            // received an empty power limit. This line gives it the limit's text now that Limit
            // exists.
            this.Shape.SetPowerLimit(this.LimitPowerLimit);
            // The Shape's resulting power limit value is copied back into the Limit, so both
            // objects hold the same bound.
            this.Limit.SetPowerLimit(this.Shape.PowerLimitValue);

            this.Delay = new Delay(settings, true, false, true, true, false);

            this.Sorting = (ISorting)this.FindSorting(typeof(SortingNone));
        }
        /// <summary>
        /// Same sequence as the default constructor, but the level, limit, multipliers and
        /// terminals come from the caller.
        /// </summary>
        public SourceCurrent(double currentLevel, IMultiplier currentMultiplier,
            double voltageLimit, IMultiplier voltageMultiplier, ITerminals terminals, bool sequence, GenericInstrument settings)
            : base(MeasurementType.Current, settings)
        {
            this.Description = Name;
            this.PrimaryMeasurement = MeasurementType.Current;
            this.SecondaryMeasurement = MeasurementType.Voltage;

            this.BuildAllowedLists(terminals, currentLevel, currentMultiplier, sequence, settings);
            this.SlewRate = new SlewRate(this.MeasType, settings, true);

            this.HighReactance = false;

            this.Limit = new SteadySource(MeasurementType.Voltage, voltageMultiplier, voltageLimit, this.CurrentRange, this.VoltageRange, settings, "Voltage Limit", this.Mode, false, false, false, "", SourceType.Limit, true);
            this.Shape.SetPowerLimit(this.LimitPowerLimit);
            this.Limit.SetPowerLimit(this.Shape.PowerLimitValue);

            this.Delay = new Delay(settings, true, false, true, true, false);

            this.Sorting = (ISorting)this.FindSorting(typeof(SortingNone));
        }

        #region Changed Event Handlers
        // Changed with child classes
        void Limit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Subscribed by the Limit setter. When the limit's Value changes, the Shape's power
            // limit is recomputed from the new text and LimitValue is announced again.
            // ValidationRequired is forwarded, with its first two flags false while the initialise
            // field is set.
            switch (e.PropertyName)
            {
                case "Value":
                    this.Shape.SetPowerLimit(this.LimitPowerLimit);
                    this.RaisePropertyChanged("LimitValue", false, true, false);
                    break;
                case "ValidationRequired":
                    this.RaisePropertyChanged("ValidationRequired", !this.initialise, !this.initialise, false);
                    break;
            }
        }
        #endregion /Changed Event Handlers
        #endregion /Constructor
        #region Statics
        /// <summary>
        /// The static Info and Name members hide the base class's statics with "new". GetName
        /// returns this Name, which is also used as the Description.
        /// </summary>
        public static new string Info { get { return "Source current with voltage limits for both polarities"; } }
        public static new string Name { get { return "SC Mode"; } }
        #endregion /Statics
        #region Properties
        public override string LongName { get { return "Source Current"; } }
        public override CHNL_MODE Mode { get { return CHNL_MODE.CHNL_MODE_SC; } }
        public override bool AllowNegative { get { return true; } }
        public override bool AllowZero { get { return true; } }

        public string HighReactanceDescription { get { return "Off: Full bandwidth and optimal compensation for fastest response.\r\nOn: Reduced bandwidth/compensation to control potential instability."; } }
        #endregion /Model Properties
        #region Properties specific to Source Current
        //Changed with all instances
        private SteadySource limit;
        /// <summary>
        /// The handler is moved from the old limit to the new one, so a replaced limit stops
        /// driving the Shape. The value must not be null, because it is subscribed to without a
        /// check.
        /// </summary>
        public SteadySource Limit
        {
            get { return this.limit; }
            protected set
            {
                if (this.limit != null)
                {
                    this.limit.PropertyChanged -= this.Limit_PropertyChanged;
                }
                this.limit = value;
                this.limit.PropertyChanged += this.Limit_PropertyChanged;

                this.RaisePropertyChanged("Limit", false, true, false);
                this.RaiseChangeEvent();
            }
        }

        // Value is only a string, and needs to have units
        public string LimitValue
        {
            get { return this.Limit.Value; }
            set
            {
                // The comparison avoids a redundant write and notification when the text is
                // unchanged.
                if (this.LimitValue != value)
                {
                    this.Limit.Value = value;
                    this.RaisePropertyChanged("LimitValue", false, true, false);
                }
            }
        }

        // The default Power Limit (the proper value is contained in the Shape below)
        public override string LimitPowerLimit { get { return (this.Limit != null) ? this.Limit.Value : ""; } }
        /// <summary>
        /// LimitPowerLimit returns the Limit's own Value text, or "" while Limit is null. This
        /// setter writes only when the power limit actually differs, then announces LimitValue.
        /// </summary>
        public override void LimitSetPowerLimit(string powerLimit)
        {
            if (this.Limit.PowerLimit != powerLimit)
            {
                this.Limit.SetPowerLimit(powerLimit);
                this.RaisePropertyChanged("LimitValue", false, true, false);
            }
        }

        
        #endregion /Properties specific to Source Current
        #region Methods
        /// <summary>
        /// The base mode is updated first and the Limit second. The error texts from both are
        /// joined in that order. ValidationRequired is raised only after EndInit closes the
        /// initialisation block.
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            this.BeginInit();

            string errors = base.SetInstrument(settings);

            if (this.Limit != null)
            {
                errors += this.Limit.SetInstrument(settings);
            }

            this.RaisePropertyChanged("Settings", true, true, false);
            this.EndInit();
            this.RaiseValidationRequired();


            return errors;
        }
 
        /// <summary>
        /// Copies the selected current range to each child. AutoMinLimit is taken from the Min of
        /// the auto-minimum choice. The null checks make the call harmless before a child exists.
        /// </summary>
        public override void SetCurrentRange()
        {
            if (this.AutoMinCurrentRange != null) { this.CurrentRange.AutoMinLimit = this.AutoMinCurrentRange.Min; }
            if (this.Shape != null) { this.Shape.SetCurrentRange(this.CurrentRange, true); }
            if (this.Limit != null) { this.Limit.CurrentRange = this.CurrentRange; }
            if (this.Sorting != null) { this.Sorting.SetCurrentRange(this.CurrentRange, true); }
            if (this.Math != null) { this.Math.SetCurrentRange(this.CurrentRange, true); }
        }
        /// <summary>
        /// Mirror of SetCurrentRange for the voltage range. The same children are updated in the
        /// same order.
        /// </summary>
        public override void SetVoltageRange()
        {
            if (this.AutoMinVoltageRange != null) { this.VoltageRange.AutoMinLimit = this.AutoMinVoltageRange.Min; }
            if (this.Shape != null) { this.Shape.SetVoltageRange(this.VoltageRange, true); }
            if (this.Limit != null) { this.Limit.VoltageRange = this.VoltageRange; }
            if (this.Sorting != null) { this.Sorting.SetVoltageRange(this.VoltageRange, true); }
            if (this.Math != null) { this.Math.SetVoltageRange(this.VoltageRange, true); }
        }

        /// <summary>
        /// Each child is reset without a null check, so every child must already be set before this
        /// is called.
        /// </summary>
        public override void ResetHasChanged()
        {
            this.HasChanged = false;

            this.Shape.ResetHasChanged();
            this.SlewRate.ResetHasChanged();
            this.Limit.ResetHasChanged();
            this.Protection.ResetHasChanged();
            this.Delay.ResetHasChanged();
            this.Math.ResetHasChanged();
            this.Sorting.ResetHasChanged();
        }
        #endregion /Methods
        #region Private Methods
        /// <summary>
        /// Collects the choices offered to the user and the defaults for this mode. Voltage ranges,
        /// including auto, are unrestricted. Auto current ranges are limited to the listed steps
        /// from 200nA to 1A.
        /// </summary>
        private void BuildAllowedLists(ITerminals terminals, double currentLevel, IMultiplier currentMultiplier, bool sequence, GenericInstrument settings)
        {
            // Start building lists of allowed values

            //Ranges
            this.useableVoltageRanges.Add("All");
            this.useableAutoVoltageRanges.Add("All");

            this.useableCurrentRanges.Add("All");
            this.useableAutoCurrentRanges.Add("200nA");
            this.useableAutoCurrentRanges.Add("2µA");
            this.useableAutoCurrentRanges.Add("20µA");
            this.useableAutoCurrentRanges.Add("200µA");
            this.useableAutoCurrentRanges.Add("2mA");
            this.useableAutoCurrentRanges.Add("20mA");
            this.useableAutoCurrentRanges.Add("200mA");
            this.useableAutoCurrentRanges.Add("1A");

            this.BaseBuildAllowedLists(
                this.useableVoltageRanges,
                this.useableAutoVoltageRanges,
                this.useableCurrentRanges,
                this.useableAutoCurrentRanges,
                true,
                this.Mode,
                settings);

            // The defaults are auto ranging for voltage and current, with 20mV and 200nA as the
            // lowest ranges auto ranging may reach.
            this.VoltageRange = this.FindVoltageRange(new VoltageRangeAuto(settings));
            this.CurrentRange = this.FindCurrentRange(new CurrentRangeAuto(this.Mode));
            this.AutoMinVoltageRange = this.FindVoltageRange(new VoltageRange20mV());
            this.AutoMinCurrentRange = this.FindCurrentRange(new CurrentRange200nA());

            //Terminals
            this.AllowedTerminals.Add(new TwoWire());
            this.AllowedTerminals.Add(new TwoWireGuard()); 
            this.AllowedTerminals.Add(new FourWire());
            // Three terminal layouts are offered, and the caller's choice becomes the current one.
            this.Terminals = terminals;

            // Build the offstates
            this.AllowedOffStates.Add(new OpenOffState());
            this.AllowedOffStates.Add(new HiZOffState());
            this.AllowedOffStates.Add(new ZeroV100uAOffState());
            this.AllowedOffStates.Add(new ZeroOffState());
            // Four off states are offered, and HiZ is the default.
            this.OffState = new HiZOffState();

            // Measurement Types
            this.allowedMeasurementTypes.Add(MeasurementType.Voltage);
            this.allowedMeasurementTypes.Add(MeasurementType.Current);
            this.allowedMeasurementTypes.Add(MeasurementType.Power);
            this.allowedMeasurementTypes.Add(MeasurementType.Resistance);

            // Measurement Control
            this.AllowedMeasurementControl = new List<IMeasurementControl>();
            this.AllowedMeasurementControl.Add(new MeasurementControlOff());
            this.AllowedMeasurementControl.Add(new MeasurementControlConstantLevel());
            // Measurement control defaults to off. Constant level is the only other choice.
            this.MeasurementControl = new MeasurementControlOff();

            // Shapes - Steady
            this.AllowedShapes = new List<ISourceShape>();
            // A standalone mode measures an "Infinite" count. Inside a sequence, the steady shape
            // measures "100" times instead.
            if (!sequence)
            {
                this.Shape = new SteadySourceShape(this.MeasType,
                    currentMultiplier, currentLevel, /* current multiplier and level */
                    this.CurrentRange, this.VoltageRange, /* current and voltage ranges */
                    new MeasurementCount(true, 100000){ Value = "Infinite" }, /* number of measurements */
                    this.Mode, this.AllowNegative, this.AllowZero, /* parent mode details */
                    settings, this.LimitPowerLimit); /* instrument settings & power limit */
            }
            else
            {
                this.Shape = new SteadySourceShape(this.MeasType,
                    currentMultiplier, currentLevel, /* current multiplier and level */
                    this.CurrentRange, this.VoltageRange, /* current and voltage ranges */
                    new MeasurementCount(true, 100000) { Value = "100" }, /* number of measurements */
                    this.Mode, this.AllowNegative, this.AllowZero, /* parent mode details */
                    settings, this.LimitPowerLimit); /* instrument settings & power limit */
            }
            // Common Number Count object for all pulsed shape settings
            NumberCount pulseNC = new NumberCount(true, settings, 1, 0);

            // Add the developed items
            this.AllowedShapes.Add(this.Shape);
            // One NumberCount instance, pulseNC, is handed to the pulse, sweep, list and
            // pulsed-sweep shapes, so a change made through one of them is seen by all four. The
            // steady Shape chosen above is listed first.
            this.AllowedShapes.Add(new PulseSourceShape(this.PrimaryMeasurement, new Milli(), 1, 100, pulseNC,
                         this.CurrentRange, this.VoltageRange,
                         new MeasurementCount(false, 100000) { Value = "1" },
                         this.Mode, this.AllowNegative, this.AllowZero,
                         settings, this.LimitPowerLimit));
            this.AllowedShapes.Add(new SweepSourceShape(this.PrimaryMeasurement, new Milli(), 1, 100, 100, pulseNC,
                         this.CurrentRange, this.VoltageRange,
                         new MeasurePeriod(1, true, settings, "Measurement Timing", ""),
                         new MeasurementCount(false, 100000) { Value = "1" },
                         new TriggerDisabled(),
                         this.Mode, this.AllowNegative, this.AllowZero,
                         settings, this.LimitPowerLimit));
            this.AllowedShapes.Add(new ListSourceShape(this.PrimaryMeasurement, pulseNC,
                         this.CurrentRange, this.VoltageRange,
                         new MeasurePeriod(1, true, settings, "Measurement Timing", ""),
                         new MeasurementCount(false, 100000) { Value = "1" },
                         new TriggerDisabled(),"",
                         this.Mode, this.AllowNegative, this.AllowZero,
                         settings, this.LimitPowerLimit));
            this.AllowedShapes.Add(new PulsedSweepSourceShape(this.PrimaryMeasurement, new Milli(), 1, 100, 100, 0, pulseNC,
                         this.CurrentRange, this.VoltageRange,
                         new MeasurementCount(false, 100000) { Value = "1" },
                         this.Mode, this.AllowNegative, this.AllowZero,
                         settings, this.LimitPowerLimit));


            // Add the developed items
            this.AllSorting.Add(new SortingNone(this.PrimaryMeasurement, this.SecondaryMeasurement ));
            // Only no sorting and tolerance sorting are offered. The constructor selects
            // SortingNone.
            this.AllSorting.Add(new SortingTolerance(this.PrimaryMeasurement, this.SecondaryMeasurement, this.CurrentRange, this.VoltageRange, this.Mode, settings));
        }
        #endregion /Private Methods

        #region ICloneable Members
        /// <summary>
        /// Returns the static Name shared by every SourceCurrent instance.
        /// </summary>
        public override string GetName()
        {
            return SourceCurrent.Name;
        }
        public override string GetLongName()
        {
            return this.LongName;
        }
        #endregion /ICloneable Members
    }
}
