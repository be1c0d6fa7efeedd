using Instrument;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Utility;

namespace SMU.Model
{
    /// <summary>
    ///     Mode used for Load Resistance. In this mode the source provides a load while limiting the
    /// current not to exceed the current limit programmed and the voltage not to drop-out below 
    /// the programmed value.
    /// </summary>
    /// <seealso cref="ModeWithSource" />
    public class LoadResistance : ModeWithSource
    {
        /// <summary>
        ///     voltage limit source
        /// </summary>
        private SteadySource vDropout;

        /// <summary>
        ///     current limit source
        /// </summary>
        private SteadySource limit;

        /// <summary>
        ///     Initializes a new instance of the <see cref="LoadResistance" /> class.
        /// </summary>
        /// <param name="sequence">if set to <c>true</c> this is in a sequence.</param>
        public LoadResistance(GenericInstrument settings, bool sequence = false) : base(MeasurementType.Resistance, settings)
        {
            // Description takes the static mode name, so it reads "LR Mode" until something else
            // overwrites it.
            Description = Name;
            PrimaryMeasurement = MeasurementType.Resistance;
            SecondaryMeasurement = MeasurementType.Voltage;
            // BuildAllowedLists must run before the limit sources are created, because it sets
            // CurrentRange and VoltageRange, and both SteadySource constructors below receive
            // those ranges.
            BuildAllowedLists(sequence, settings);

            // The slew rate here is expressed in current, not resistance, even though the primary
            // measurement is resistance.
            SlewRate = new SlewRate(MeasurementType.Current, settings, true);

            // V Dropout is a voltage source starting at 0 with no multiplier. Its handler forwards
            // value changes as "VDropoutValue".
            VDropout = new SteadySource(MeasurementType.Voltage, new MultiplierNone(), 0d, CurrentRange, VoltageRange, settings,
                                  "V Dropout", Mode, false, false, true);

            // The current limit starts at 0 and is created disabled right after. In this mode the
            // user programs only the dropout and the resistance level.
            Limit = new SteadySource(MeasurementType.Current, new MultiplierNone(), 0d, CurrentRange, VoltageRange, settings,
                               "Current Limit", Mode, true);
            Limit.Disabled = true;

            Delay = new Delay(settings, true, false);
            // FindSorting relies on AllSorting, which BuildAllowedLists fills, so the "no sorting"
            // entry must already exist by this point.
            Sorting = FindSorting(typeof(SortingNone));
        }

        /// <summary>
        /// Handles the Value and Validation Required PropertyChanged events of the Limit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Limit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Value" and "ValidationRequired" are forwarded. Every other property change on
            // the limit source is ignored.
            switch (e.PropertyName)
            {
                // propogate events
                case "Value":
                    // A change to the limit's value is re-raised as "LimitValue", so bindings on
                    // the wrapper property refresh.
                    RaisePropertyChanged("LimitValue");
                    break;

                case "ValidationRequired":
                    // While initialise is set, the forwarded validation request is raised with
                    // both flags false. This keeps validation quiet during setup.
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
            }
        }

        /// <summary>
        /// Handles the Value and Validation Required PropertyChanged events of the VDropout control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void VDropout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // propogate events
                case "Value":
                    RaisePropertyChanged("VDropoutValue");
                    break;

                case "ValidationRequired":
                    // Validation requests are forwarded the same way as for the limit, and are
                    // suppressed during initialisation.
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
                return "Load resistance with current limit & voltage dropout";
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
                return "LR Mode";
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
                return "Load Resistance";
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
                return CHNL_MODE.CHNL_MODE_LR;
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
                // The handler is detached from the old source before replacing it. Without this, a
                // discarded source would keep raising events on this mode.
                if (limit != null)
                {
                    limit.PropertyChanged -= Limit_PropertyChanged;
                }
                // A null value throws on the next line when the handler is attached, so callers
                // must always pass a source.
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
                // The string is compared first so that assigning the same text does not trigger
                // source validation or a redundant notification.
                if (LimitValue != value)
                {
                    Limit.Value = value;
                    RaisePropertyChanged("LimitValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the v dropout limit source.
        /// </summary>
        /// <value>The v dropout.</value>
        public SteadySource VDropout
        {
            get
            {
                return vDropout;
            }
            protected set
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
        /// Gets or sets the v dropout limit value.
        /// </summary>
        /// <value>The v dropout value.</value>
        public string VDropoutValue
        {
            get
            {
                // Throws if VDropout has not been assigned. The constructor always assigns it, so
                // this holds only after construction.
                return VDropout.Value;
            }
            set
            {
                if (VDropoutValue != value)
                {
                    VDropout.Value = value;
                    RaisePropertyChanged("VDropoutValue");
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
            // This mode has no power limit, so the property returns an empty string and
            // LimitSetPowerLimit below ignores its argument.
            get { return ""; }
        }

        /// <summary>
        /// Sets the power limit for the limit source
        /// </summary>
        /// <param name="powerLimit">The power limit.</param>
        public override void LimitSetPowerLimit(string powerLimit)
        {
            return;
        }

        /// <summary>
        /// Sets the instrument.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>Empty string if instrument settings are valid or a string on the problem.</returns>
        public override string SetInstrument(GenericInstrument settings)
        {
            // BeginInit and EndInit bracket the updates to the base class and the sub-sources, so
            // the validation requests they cause are held back. Validation is raised once after
            // EndInit.
            BeginInit();
            // The error strings from each part are concatenated. An empty result means every part
            // accepted the settings.
            string full = base.SetInstrument(settings);

            if (Limit != null)
            {
                full += Limit.SetInstrument(settings);
            }

            if (VDropout != null)
            {
                full += VDropout.SetInstrument(settings);
            }

            RaisePropertyChanged("Settings");
            EndInit();

            // Validation is raised outside the init bracket, so the single request is not
            // suppressed.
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
                // The auto-range lower bound is taken from the auto-min range, which is 200nA as
                // chosen in BuildAllowedLists. This must happen before the range is pushed to the
                // children.
                CurrentRange.AutoMinLimit = AutoMinCurrentRange.Min;
            }

            Shape?.SetCurrentRange(CurrentRange, true);

            VDropout?.SetCurrentRange(CurrentRange, true);

            if (Limit != null)
            {
                // The limit source receives the range object by assignment, unlike the others,
                // which use SetCurrentRange.
                Limit.CurrentRange = CurrentRange;
            }

            Sorting?.SetCurrentRange(CurrentRange, true);
            Math?.SetCurrentRange(CurrentRange, true);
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

            Shape?.SetVoltageRange(VoltageRange, true);

            VDropout?.SetVoltageRange(VoltageRange, true);

            if (Limit != null)
            {
                Limit.VoltageRange = VoltageRange;
            }

            Sorting?.SetVoltageRange(VoltageRange, true);
            Math?.SetVoltageRange(VoltageRange, true);
        }

        /// <summary>
        ///  Resets the has changed.
        /// </summary>
        public override void ResetHasChanged()
        {
            // Every sub-control is dereferenced without a null check, so all of them must be
            // assigned before this is called.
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

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the allowed lists of options for this mode.
        /// </summary>
        /// <param name="sequence">if set to <c>true</c> this is to be used in a sequence.</param>
        private void BuildAllowedLists(bool sequence, GenericInstrument settings)
        {
            // which ranges are usable
            useableVoltageRanges.Add("Auto");
            // Voltage ranges are restricted to Auto, while auto-voltage ranges and both current
            // lists allow all ranges.
            useableAutoVoltageRanges.Add("All");
            useableCurrentRanges.Add("All");
            useableAutoCurrentRanges.Add("All");
            BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);

            // terminals
            AllowedTerminals.Add(new TwoWire());
            AllowedTerminals.Add(new FourWire());
            // Two-wire is the default, with four-wire available as an option.
            Terminals = new TwoWire();

            // off states
            AllowedOffStates.Add(new OpenOffState());
            AllowedOffStates.Add(new HiZOffState());
            // After a run the output defaults to HiZ, and Open is the other allowed choice.
            OffState = new HiZOffState();

            // voltage and current ranges
            VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
            CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));

            AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
            // These auto-min ranges set the floors pushed into CurrentRange and VoltageRange by
            // SetCurrentRange and SetVoltageRange.
            AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());

            // measurements available
            AllowedMeasurementTypes.Add(MeasurementType.Voltage);
            AllowedMeasurementTypes.Add(MeasurementType.Current);
            AllowedMeasurementTypes.Add(MeasurementType.Power);
            AllowedMeasurementTypes.Add(MeasurementType.Resistance);

            // measurement controls
            AllowedMeasurementControl = new List<IMeasurementControl>();
            AllowedMeasurementControl.Add(new MeasurementControlOff());
            AllowedMeasurementControl.Add(new MeasurementControlConstantLevel());
            // The output switches off after the last measurement by default, and holding the level
            // is optional.
            MeasurementControl = new MeasurementControlOff();

            // stimulus
            AllowedShapes = new List<ISourceShape>();
            // Standalone, the steady shape measures indefinitely. Inside a sequence it must
            // terminate, so it is given a count of 100.
            if (sequence == false)
            {
                Shape = new SteadySourceShape(MeasType, new MultiplierNone(), 100d, CurrentRange, VoltageRange,
                new MeasurementCount(true, 100000) { Value = "Infinite" }, Mode, AllowNegative, AllowZero, settings, "");
            }
            else
            {
                Shape = new SteadySourceShape(MeasType, new MultiplierNone(), 100d, CurrentRange, VoltageRange,
                new MeasurementCount(true, 100000) { Value = "100" }, Mode, AllowNegative, AllowZero, settings, "");
            }
            // A single pulse-count object is shared by all the non-steady shapes, so a change made
            // through one shape is seen by the others.
            NumberCount pulsecount = new NumberCount(true, settings, 1, 0);
            AllowedShapes.Add(Shape);
            // Only the steady shape allows an infinite measurement count. Every other shape uses a
            // finite count starting at 1.
            AllowedShapes.Add(new PulseSourceShape(PrimaryMeasurement, new MultiplierNone(), 100d, 100d, pulsecount, CurrentRange, VoltageRange,
                new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, ""));

            // The sweep runs from 10 to 100 with the Kilo multiplier, over 100 points.
            AllowedShapes.Add(new SweepSourceShape(PrimaryMeasurement, new Kilo(), 10d, 100d, 100,
                    pulsecount, CurrentRange, VoltageRange,
                    new MeasurePeriod(1, true, settings, "Measurement Timing"),
                    new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), Mode, AllowNegative, AllowZero, settings, ""));

            AllowedShapes.Add(new ListSourceShape(PrimaryMeasurement, pulsecount, CurrentRange, VoltageRange,
                new MeasurePeriod(1, true, settings, "Measurement Timing"),
                new MeasurementCount(false, 100000) { Value = "1" }, new TriggerDisabled(), "", Mode, AllowNegative, AllowZero, settings, ""));

            AllowedShapes.Add(new PulsedSweepSourceShape(PrimaryMeasurement, new Kilo(), 10d, 100d,
                100, 0.1, pulsecount, CurrentRange, VoltageRange,
                new MeasurementCount(false, 100000) { Value = "1" }, Mode, AllowNegative, AllowZero, settings, ""));

            // sorting
            AllSorting.Add(new SortingNone(PrimaryMeasurement, SecondaryMeasurement));
            // Sorting compares the primary resistance reading together with the secondary voltage
            // reading.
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
