using Instrument;
using System;
using System.ComponentModel;
using Utility;

namespace SMU.Model
{
    /// <summary>
    /// Measure only mode. No sourcing is performed in this mode.
    /// </summary>
    /// <seealso cref="ManualSetupMode" />
    public class MeasureCurrent : ManualSetupMode
    {
        /// <summary>
        /// The measure count
        /// </summary>
        private MeasurementCount measCount;

        /// <summary>
        /// The measure
        /// </summary>
        private MeasurePeriod measure;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureCurrent" /> class.
        /// </summary>
        public MeasureCurrent(GenericInstrument settings, bool sequence = false) : base(MeasurementType.Current, settings)
        {
            // Description is set to the static name "MC Mode".
            Description = Name;
            PrimaryMeasurement = MeasurementType.Current;
            // The default terminals and off state are passed in explicitly here, unlike
            // LoadResistance, which hard-codes them inside BuildAllowedLists.
            BuildAllowedLists(new TwoWire(), new HiZOffState(), settings);
            // MeasCount is assigned after BuildAllowedLists and defaults to an infinite count, or
            // to 100 inside a sequence so the step can finish. The constructor allows infinite and
            // caps the count at 100000.
            MeasCount = new MeasurementCount(true, 100000) { Value = sequence ? "100" : "Infinite" };
            // This needs AllSorting, which BuildAllowedLists fills, so it must come after that
            // call.
            Sorting = FindSorting(typeof(SortingNone));
        }

        /// <summary>
        /// Handles the Value and Validation Required PropertyChanged events of the Measure control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Measure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // propogate events
                case "Value":
                    // Both the measure period and the measurement count forward their value
                    // changes as the same generic "Value" event, so a listener cannot tell which
                    // one changed.
                    RaisePropertyChanged("Value");
                    break;

                case "ValidationRequired":
                    // Validation requests are forwarded only as quiet notifications while
                    // initialise is set.
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
            }
        }

        /// <summary>
        /// Handles the Value and Validation Required PropertyChanged events of the MeasCount control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void MeasCount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // propogate events
                case "Value":
                    RaisePropertyChanged("Value");
                    break;

                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    break;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the total list points.
        /// </summary>
        /// <value>The total list points.</value>
        public override int TotalListPoints
        {
            get
            {
                // This mode has no list shape, so it always reports zero points.
                return 0;
            }
        }

        /// <summary>
        /// Gets the information about mode.
        /// </summary>
        /// <value>The information.</value>
        public static string Info
        {
            get
            {
                return "Measure current. Source is not used";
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
                return "MC Mode";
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
                return "Measure Current";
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
                return CHNL_MODE.CHNL_MODE_MC;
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
                return true;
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
        /// Gets or sets the measure count.
        /// </summary>
        /// <value>The measure count.</value>
        public MeasurementCount MeasCount
        {
            get
            {
                return measCount;
            }
            protected set
            {
                // The handler is detached before the count is swapped, so the old count object
                // stops reporting into this mode.
                if (measCount != null)
                {
                    measCount.PropertyChanged -= MeasCount_PropertyChanged;
                }
                measCount = value;
                // A null count throws here, so the setter requires a non-null value.
                measCount.PropertyChanged += MeasCount_PropertyChanged;
                RaisePropertyChanged("MeasCount");
                RaiseChangeEvent();
            }
        }

        /// <summary>
        /// Gets or sets the measure.
        /// </summary>
        /// <value>The measure.</value>
        public MeasurePeriod Measure
        {
            get
            {
                return measure;
            }
            protected set
            {
                if (measure != null)
                {
                    measure.PropertyChanged -= Measure_PropertyChanged;
                }
                measure = value;
                measure.PropertyChanged += Measure_PropertyChanged;
                RaisePropertyChanged("Measure");
                RaiseChangeEvent();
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
            // Measure-only mode sources nothing, so there is no power limit to report.
            get { return ""; }
        }

        /// <summary>
        /// Sets the instrument.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>Empty string if instrument settings are valid or a string on the problem.</returns>
        public override string SetInstrument(GenericInstrument settings)
        {
            // SetInstrument passes the settings only to Measure. MeasCount has no
            // instrument-specific constraints to re-check.
            BeginInit();
            string full = base.SetInstrument(settings);

            if (Measure != null)
            {
                full += Measure.SetInstrument(settings);
            }

            RaisePropertyChanged("Settings");
            EndInit();

            RaiseValidationRequired();
            return full;
        }

        /// <summary>
        /// Sets the current range for items that contain a source or measurement.
        /// </summary>
        public override void SetCurrentRange()
        {
            // The lowercase fields are read directly here, while the other modes use the AutoMin
            // properties.
            if (autoMinCurrentRange != null)
            {
                CurrentRange.AutoMinLimit = autoMinCurrentRange.Min;
            }

            // Sorting and Math are the only range-dependent children in this mode, because there
            // is no shape or limit source.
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
            if (autoMinVoltageRange != null)
            {
                VoltageRange.AutoMinLimit = autoMinVoltageRange.Min;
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
            // Every child is dereferenced without a null check, so all of them must have been
            // created first.
            HasChanged = false;
            MeasCount.ResetHasChanged();
            Protection.ResetHasChanged();
            Measure.ResetHasChanged();
            Math.ResetHasChanged();
            Sorting.ResetHasChanged();
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the allowed lists of options for this mode.
        /// </summary>
        /// <param name="terminals">The terminals.</param>
        /// <param name="offState">off state.</param>
        private void BuildAllowedLists(ITerminals terminals, IOffState offState, GenericInstrument settings)
        {
            // which ranges are usable
            useableVoltageRanges.Add("Auto");
            // Auto voltage ranging is restricted to the 20mV entry only, unlike the other modes,
            // which allow all entries.
            useableAutoVoltageRanges.Add("20mV");
            useableCurrentRanges.Add("All");
            useableAutoCurrentRanges.Add("All");
            BaseBuildAllowedLists(useableVoltageRanges, useableAutoVoltageRanges, useableCurrentRanges, useableAutoCurrentRanges, true, Mode, settings);

            VoltageRange = FindVoltageRange(new VoltageRangeAuto(settings));
            CurrentRange = FindCurrentRange(new CurrentRangeAuto(Mode));

            AutoMinVoltageRange = FindVoltageRange(new VoltageRange20mV());
            AutoMinCurrentRange = FindCurrentRange(new CurrentRange200nA());

            // terminals
            AllowedTerminals.Add(new TwoWire());
            // Only two-wire is listed as allowed, but the terminals passed in are applied as
            // given.
            Terminals = terminals;

            // off states
            AllowedOffStates.Add(new OpenOffState());
            AllowedOffStates.Add(new HiZOffState());
            // This mode adds the ZeroV100uA off state alongside Open and HiZ, and HiZ stays the
            // default.
            AllowedOffStates.Add(new ZeroV100uAOffState());
            OffState = new HiZOffState();

            // measurements available
            AllowedMeasurementTypes.Add(MeasurementType.Current);

            // The measure period starts at 1.0.
            Measure = new MeasurePeriod(1.0, true, settings, "Measurement Timing");

            // sorting
            AllSorting.Add(new SortingNone(PrimaryMeasurement, PrimaryMeasurement));
            // Sorting uses current for both the primary and secondary inputs, because no secondary
            // measurement exists.
            AllSorting.Add(new SortingTolerance(PrimaryMeasurement, PrimaryMeasurement, CurrentRange, VoltageRange, Mode, settings));
        }

        /// <summary>
        /// Changes require a full content refresh for the user.
        /// </summary>
        /// <returns></returns>
        public override bool Changed()
        {
            // The value counts as changed when edited, or when New is set.
            return HasChanged || New;
        }

        /// <summary>
        /// Set the shape for the mode
        /// </summary>
        /// <param name="shape">The shape.</param>
        public override void SetShape(ISourceShape shape)
        {
            // no shapes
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
