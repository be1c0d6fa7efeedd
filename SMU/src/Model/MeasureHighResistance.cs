using Instrument;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Utility;

namespace SMU.Model
{
    /// <summary>
    ///     Mode used for measure high resistance. In this mode the source provides a constant
    /// voltage while limiting the current not to exceed the minimum current limit programmed
    /// with the accuracy specifications applicable down to that limit.
    /// </summary>
    /// <seealso cref="ModeWithSource" />
    public class MeasureHighResistance : ModeWithSource
    {
        /// <summary>
        /// current limit source
        /// </summary>
        private SteadySource limit;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureHighResistance" /> class.
        /// </summary>
        /// <param name="sequence">if set to <c>true</c> this is in a sequence.</param>
        public MeasureHighResistance(GenericInstrument settings, bool sequence = false) : base(MeasurementType.Voltage, settings)
        {
            // Description takes the static name "MHR Mode".
            Description = Name;

            PrimaryMeasurement = MeasurementType.Resistance;
            SecondaryMeasurement = MeasurementType.Current;
            // The parameterless constructor defaults to two-wire terminals and a 0 V level with no
            // multiplier.
            BuildAllowedLists(new TwoWire(), 0d, new MultiplierNone(), sequence, settings);
            // The base and slew rate are voltage-based, because this mode sources voltage and
            // measures resistance.
            SlewRate = new SlewRate(MeasurementType.Voltage, settings, true);
            HighReactance = false;
            // The default current limit is 1 mA.
            Limit = new SteadySource(MeasurementType.Current, new Milli(), 1d, CurrentRange, VoltageRange, settings, "Current Limit", Mode, false, false, false);

            // The shape's power limit takes the limit's value string, and the limit then takes
            // back the shape's resulting power limit, so the two stay paired. This must follow the
            // creation of Limit, because LimitPowerLimit is empty while Limit is null.
            Shape.SetPowerLimit(LimitPowerLimit);
            Limit.SetPowerLimit(Shape.PowerLimitValue);

            Delay = new Delay(settings, true, false);
            // This needs AllSorting, which BuildAllowedLists fills.
            Sorting = FindSorting(typeof(SortingNone));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureHighResistance" /> class.
        /// </summary>
        /// <param name="voltageLevel">The voltage level.</param>
        /// <param name="voltageMultiplier">The voltage multiplier.</param>
        /// <param name="currentLimit">The current limit.</param>
        /// <param name="currentMultiplier">The current multiplier.</param>
        /// <param name="terminals">The terminals.</param>
        /// <param name="sequence">if set to <c>true</c> this is in a sequence.</param>
        public MeasureHighResistance(double voltageLevel, IMultiplier voltageMultiplier, double currentLimit, IMultiplier currentMultiplier,
            ITerminals terminals, bool sequence, GenericInstrument settings) : base(MeasurementType.Voltage, settings)
        {
            // This overload takes the source level, the limit and the terminals from the caller,
            // and otherwise matches the parameterless constructor.
            Description = Name;
            
            PrimaryMeasurement = MeasurementType.Resistance;
            SecondaryMeasurement = MeasurementType.Current;
            BuildAllowedLists(terminals, voltageLevel, voltageMultiplier, sequence, settings);
            SlewRate = new SlewRate(MeasurementType.Voltage, settings, true);
            HighReactance = false;
            Limit = new SteadySource(MeasurementType.Current, currentMultiplier, currentLimit, CurrentRange, VoltageRange, settings, "Current Limit", Mode, false, false, false);

            // The same pairing of power limits as in the other constructor, which again needs
            // Limit to be created first.
            Shape.SetPowerLimit(LimitPowerLimit);
            Limit.SetPowerLimit(Shape.PowerLimitValue);

            Delay = new Delay(settings, true, false);
            Sorting = FindSorting(typeof(SortingNone));
        }

        /// <summary>
        /// Handles the Value and Validation Required PropertyChanged events of the Limit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Limit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // propogate events
                case "Value":
                    // Every change to the limit's value is pushed into the shape's power limit
                    // before listeners are notified, so the shape never works with a stale limit.
                    Shape.SetPowerLimit(LimitPowerLimit);
                    RaisePropertyChanged("LimitValue");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the information about mode.
        /// </summary>
        /// <value>The information.</value>
        public static string Info
        {
            get
            {
                return "Measure resistance using voltage source with a current limit";
            }
        }

        /// <summary>
        /// Gets the name of the mode.
        /// </summary>
        /// <value>The name.</value>
        public static string Name
        {
            get
            {
                return "MHR Mode";
            }
        }

        /// <summary>
        /// Gets the long name of the mode.
        /// </summary>
        /// <value>The long name.</value>
        public override string LongName
        {
            get
            {
                return "Measure High Resistance";
            }
        }

        /// <summary>
        /// Gets the mode of the control.
        /// </summary>
        /// <value>The mode.</value>
        public override CHNL_MODE Mode
        {
            get
            {
                return CHNL_MODE.CHNL_MODE_MHR;
            }
        }

        /// <summary>
        /// Gets a value indicating whether negative values are allowed.
        /// </summary>
        /// <value><c>true</c> if negative is allowed; otherwise, <c>false</c>.</value>
        public override bool AllowNegative
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether zero values are allowed
        /// </summary>
        /// <value><c>true</c> if zero is allowed; otherwise, <c>false</c>.</value>
        public override bool AllowZero
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// How the High reactance works
        /// </summary>
        /// <value>description</value>
        public string HighReactanceDescription
        {
            get
            {
                return "Off: Full bandwidth and optimal compensation for fastest response.\r\n" +
                       "On: Reduced bandwidth/compensation to control potential instability.";
            }
        }

        /// <summary>
        /// Gets or sets the current limit source.
        /// </summary>
        /// <value>The limit.</value>
        public SteadySource Limit
        {
            get
            {
                return limit;
            }
            protected set
            {
                // The handler is detached from the old limit before it is replaced, to avoid
                // duplicate or stale notifications.
                if (limit != null)
                {
                    limit.PropertyChanged -= Limit_PropertyChanged;
                }
                limit = value;
                limit.PropertyChanged += Limit_PropertyChanged;
                RaisePropertyChanged("Limit");
                RaiseChangeEvent();
            }
        }

        /// <summary>
        /// Gets or sets the limit value.
        /// </summary>
        /// <value>The limit value.</value>
        public string LimitValue
        {
            get
            {
                return Limit.Value;
            }
            set
            {
                if (LimitValue != value)
                {
                    Limit.Value = value;
                    RaisePropertyChanged("LimitValue");
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Gets the power limit for the limit source should it be used
        /// </summary>
        /// <value>The power limit for the limit source should it be used.</value>
        public override string LimitPowerLimit
        {
            get
            {
                if (Limit != null)
                {
                    // Here the "power limit" is the current-limit source's value text, not a
                    // separate power quantity.
                    return Limit.Value;
                }
                // An empty string is returned while Limit is unset. This happens during
                // BuildAllowedLists, so the shapes created there get an empty power limit.
                return "";
            }
        }

        /// <summary>
        /// Sets the power limit for the limit source
        /// </summary>
        /// <param name="powerLimit">The power limit.</param>
        public override void LimitSetPowerLimit(string powerLimit)
        {
            // An unchanged power limit string is skipped, to avoid re-setting it and raising a
            // redundant notification. Limit must not be null.
            if (Limit.PowerLimit != powerLimit)
            {
                Limit.SetPowerLimit(powerLimit);
                RaisePropertyChanged("LimitValue");
            }
        }

        /// <summary>
        /// Sets the instrument.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>Empty string if instrument settings are valid or a string on the problem.</returns>
        public override string SetInstrument(GenericInstrument settings)
        {
            BeginInit();
            // Errors from the base class and from the limit are concatenated. An empty string
            // means both accepted the settings.
            string full = base.SetInstrument(settings);

            if (Limit != null)
            {
                full += Limit.SetInstrument(settings);
            }

            RaisePropertyChanged("Settings");
            EndInit();

            // Validation runs once, after EndInit, so it is not suppressed.
            RaiseValidationRequired();
            return full;
        }

        /// <summary>
        /// Sets the current range for items that contain a source or measurement.
        /// </summary>
        public override void SetCurrentRange()
        {
            if (AutoMinCurrentRange != null)
            {
                // The auto-range floor is applied before the range is pushed to the shape, the
                // limit and the other children.
                CurrentRange.AutoMinLimit = AutoMinCurrentRange.Min;
            }

            if (Shape != null)
            {
                Shape.SetCurrentRange(CurrentRange, true);
            }
            if (Limit != null)
            {
                Limit.CurrentRange = CurrentRange;
            }
            if (Sorting != null)
            {
                Sorting.SetCurrentRange(CurrentRange, true);
            }
            if (Math != null)
            {
                Math.SetCurrentRange(CurrentRange, true);
            }
        }

        /// <summary>
        /// Sets the voltage range for items that contain a source or measurement.
        /// </summary>
        public override void SetVoltageRange()
        {
            if (AutoMinVoltageRange != null)
            {
                VoltageRange.AutoMinLimit = AutoMinVoltageRange.Min;
            }

            if (Shape != null)
            {
                Shape.SetVoltageRange(VoltageRange, true);
            }
            if (Limit != null)
            {
                Limit.VoltageRange = VoltageRange;
            }
            if (Sorting != null)
            {
                Sorting.SetVoltageRange(VoltageRange, true);
            }
            if (Math != null)
            {
                Math.SetVoltageRange(VoltageRange, true);
            }
        }

        /// <summary>
        ///  Resets the has changed.
        /// </summary>
        public override void ResetHasChanged()
        {
            // Every child is dereferenced without a null check, so this must not be called before
            // construction finishes.
            HasChanged = false;
            Shape.ResetHasChanged();
            SlewRate.ResetHasChanged();
            Limit.ResetHasChanged();
            Protection.ResetHasChanged();

            Delay.ResetHasChanged();
            Math.ResetHasChanged();
            Sorting.ResetHasChanged();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the allowed lists of options for this mode.
        /// </summary>
        /// <param name="terminals">The terminals.</param>
        /// <param name="voltageLevel">The voltage level.</param>
        /// <param name="voltageMultiplier">The voltage multiplier.</param>
        /// <param name="sequence">if set to <c>true</c> this is to be used in a sequence.</param>
        private void BuildAllowedLists(ITerminals terminals, double voltageLevel, IMultiplier voltageMultiplier, 
            bool sequence, GenericInstrument settings)
        {
            // which ranges are usable
            useableVoltageRanges.Add("All");
            useableAutoVoltageRanges.Add("All");
            useableCurrentRanges.Add("All");
            useableAutoCurrentRanges.Add("All");
            BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);

            VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
            CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));
            AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
            AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());

            // terminals
            AllowedTerminals.Add(new TwoWire());
            // A guarded two-wire option is offered here, unlike the other two modes.
            AllowedTerminals.Add(new TwoWireGuard());
            AllowedTerminals.Add(new FourWire());
            Terminals = terminals;

            // off states
            AllowedOffStates.Add(new OpenOffState());
            AllowedOffStates.Add(new HiZOffState());
            AllowedOffStates.Add(new ZeroV100uAOffState());
            AllowedOffStates.Add(new ZeroOffState());
            // After a run the output defaults to ZeroV100uA, rather than HiZ as in the other
            // modes.
            OffState = new ZeroV100uAOffState();

            // measurements available
            AllowedMeasurementTypes.Add(MeasurementType.Voltage);
            AllowedMeasurementTypes.Add(MeasurementType.Current);
            AllowedMeasurementTypes.Add(MeasurementType.Power);
            AllowedMeasurementTypes.Add(MeasurementType.Resistance);

            // measurement controls
            AllowedMeasurementControl = new List<IMeasurementControl>();
            AllowedMeasurementControl.Add(new MeasurementControlOff());
            AllowedMeasurementControl.Add(new MeasurementControlConstantLevel());
            MeasurementControl = new MeasurementControlOff();

            // stimulus
            AllowedShapes = new List<ISourceShape>();
            // Standalone, the steady shape runs indefinitely, while inside a sequence it is
            // limited to 100 measurements.
            if (sequence == false)
            {
                // LimitPowerLimit is still empty at this point, because Limit is created later in
                // the constructor, which then sets the real value.
                Shape = new SteadySourceShape(MeasType, voltageMultiplier, voltageLevel, CurrentRange, VoltageRange,
                    new MeasurementCount(true, 100000) { Value = "Infinite" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit);
            }
            else
            {
                Shape = new SteadySourceShape(MeasType, voltageMultiplier, voltageLevel, CurrentRange, VoltageRange,
                    new MeasurementCount(true, 100000) { Value = "100" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit);
            }

            // One pulse-count object is shared by all the non-steady shapes.
            NumberCount pulsecount = new NumberCount(true, settings, 1, 0);
            AllowedShapes.Add(Shape);
            AllowedShapes.Add(new PulseSourceShape(MeasurementType.Voltage, new MultiplierNone(), 0d, 0d, pulsecount, CurrentRange, VoltageRange,
                new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            // This sweep runs from 0.5 V to 2 V over 100 points with no multiplier.
            AllowedShapes.Add(new SweepSourceShape(MeasurementType.Voltage, new MultiplierNone(), 0.5, 2d, 100, pulsecount, CurrentRange, 
                VoltageRange, new MeasurePeriod(1, true, settings, "Measurement Timing"),
                new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            AllowedShapes.Add(new ListSourceShape(MeasurementType.Voltage, pulsecount, CurrentRange, VoltageRange,
                new MeasurePeriod(1, true, settings, "Measurement Timing"),
                new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), "", Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));
            // This pulsed sweep runs from 0.5 V to 1 V over 100 points.
            AllowedShapes.Add(new PulsedSweepSourceShape(MeasurementType.Voltage, new MultiplierNone(), 0.5, 1d, 100, 0d, pulsecount, CurrentRange, VoltageRange,
                new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, LimitPowerLimit));

            // sorting
            AllSorting.Add(new SortingNone(PrimaryMeasurement, SecondaryMeasurement));
            // Sorting uses resistance as the primary reading and current as the secondary one.
            AllSorting.Add(new SortingTolerance(PrimaryMeasurement, SecondaryMeasurement, CurrentRange, VoltageRange, Mode, settings));
        }

        /// <summary>
        /// Gets the name of this control.
        /// </summary>
        /// <returns>
        /// Name.
        /// </returns>
        public override string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gets the long name of this control
        /// </summary>
        /// <returns></returns>
        public override string GetLongName()
        {
            return LongName;
        }
        #endregion Private Methods
    }
}
