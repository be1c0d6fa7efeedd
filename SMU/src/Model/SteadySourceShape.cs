using Instrument;
using System;

namespace SMU.Model
{
    /// <summary>
    /// Holds a single source level for the whole action, with one measurement period.
    /// </summary>
    public class SteadySourceShape : Shape, ISourceShape
    {
        /// <summary>
        /// Steady Source Shape constructor
        /// </summary>
        /// <param name="type">The type of Source Shape V or I</param>
        /// <param name="multiplier">12V or 1V for voltage, 100mA, 10mA, 1mA, 100uA, 10uA or 1uA for current</param>
        /// <param name="level">Level to be measured</param>
        /// <param name="currentRange">Range control uses</param>
        /// <param name="voltageRange">Range control uses</param>
        /// <param name="measCount">Number of measurements</param>
        /// <param name="modeType">modeType the SMU is being measured in</param>
        /// <param name="allowNegative">Whether negative levels are allowed</param>
        /// <param name="allowZero">Whether a zero level is allowed</param>
        public SteadySourceShape(MeasurementType type, IMultiplier multiplier, double level, CurrentRange currentRange
            , VoltageRange voltageRange, MeasurementCount measCount, CHNL_MODE modeType,
            bool allowNegative, bool allowZero, GenericInstrument settings, string powerLimit)
            : base(measCount, modeType)
        {
            Level = new SteadySource(type, multiplier, level, currentRange, voltageRange, settings,
                "Source Level", modeType, false, allowNegative: allowNegative, allowZero, powerLimit);
            // Without a given period, timing starts at one unit with the true flag passed to
            // MeasurePeriod.
            Timing = new MeasurePeriod(1, true, settings, "Measurement Timing");
        }

        /// <summary>
        /// Steady Source Shape constructor
        /// </summary>
        /// <param name="type">The type of Source Shape V or I</param>
        /// <param name="multiplier">12V or 1V for voltage, 100mA, 10mA, 1mA, 100uA, 10uA or 1uA for current</param>
        /// <param name="level">Level to be measured</param>
        /// <param name="currentRange">Range control uses</param>
        /// <param name="voltageRange">Range control uses</param>
        /// <param name="timing">Measurment period for each measurement</param>
        /// <param name="measCount">Number of measurements</param>
        /// <param name="modeType">modeType the SMU is being measured in</param>
        /// <param name="allowNegative">Whether negative levels are allowed</param>
        /// <param name="allowZero">Whether a zero level is allowed</param>
        public SteadySourceShape(MeasurementType type, IMultiplier multiplier, double level, CurrentRange currentRange
            , VoltageRange voltageRange, MeasurePeriod timing, MeasurementCount measCount,
            CHNL_MODE modeType, bool allowNegative, bool allowZero, GenericInstrument settings, string powerLimit)
            : base(measCount, modeType)
        {
            Level = new SteadySource(type, multiplier, level, currentRange, voltageRange, settings,
                "Source Level", modeType, false, allowNegative: allowNegative, allowZero, powerLimit);
            Timing = timing;
        }


        void Level_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    // The power limit follows the level, so it is re-raised whenever the level
                    // value changes.
                    RaisePropertyChanged("PowerLimitValue");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }
        void Timing_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    RaisePropertyChanged("Value");
                    return;
                case "ValidationRequired":
                    RaisePropertyChanged("ValidationRequired", !initialise, !initialise);
                    return;
                case "HasChanged":
                    RaisePropertyChanged("HasChanged");
                    return;
            }
        }


        public override string PowerLimitValue
        {
            // With one level, that level alone sets the power limit.
            get { return Level.Value; }
        }

        public GenericInstrument Settings
        {
            get { return Level.Settings; }
        }

        private SteadySource level;
        /// <summary>
        /// Measured level
        /// </summary>
        public SteadySource Level
        {
            get { return level; }
            set
            {
                // The previous level is unhooked so its notices stop reaching this shape once
                // replaced.
                if (level != null)
                    level.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Level_PropertyChanged);

                level = value;
                // A null level throws here; a level is always required.
                level.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Level_PropertyChanged);
                RaisePropertyChanged("Level");
                // Replacing the level marks the shape changed.
                RaiseChangeEvent();
            }
        }

        private MeasurePeriod timing;
        /// <summary>
        /// Measurement period
        /// </summary>
        public MeasurePeriod Timing
        {
            get { return timing; }
            set
            {
                if (timing != null)
                    timing.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Timing_PropertyChanged);

                timing = value;
                // A null period throws here; a period is always required.
                timing.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Timing_PropertyChanged);
                RaisePropertyChanged("Timing");
                RaiseChangeEvent();
            }
        }

        /// <summary>
        /// Information about the SteadySourceShape
        /// </summary>
        public string Info { get { return "Source level is steady throughout action"; } }
        public override string ToString() { return "Steady"; }

        /// <summary>
        /// Sets the current
        /// </summary>
        /// <param name="range">The current range to set</param>
        /// <param name="raiseEvents">Whether to raise events from range change or not</param>
        public void SetCurrentRange(CurrentRange range, bool raiseEvents) { Level.SetCurrentRange(range, raiseEvents); }

        /// <summary>
        /// Sets the voltage
        /// </summary>
        /// <param name="range">The voltage range to set</param>
        /// <param name="raiseEvents">Whether to raise events from range change or not</param>
        public void SetVoltageRange(VoltageRange range, bool raiseEvents) { Level.SetVoltageRange(range, raiseEvents); }

        /// <summary>
        /// The power limit to be used
        /// </summary>
        /// <param name="value">The new power limit</param>
        public void SetPowerLimit(string value) { Level.SetPowerLimit(value); }

        /// <summary>
        /// Has any sub property changed returns true if it has
        /// </summary>
        /// <returns>bool</returns>
        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// Whether the value being passed as an argument is a valid value to be set as a Source Level. 
        /// Use to check single values (not a full list)
        /// </summary>
        /// <param name="value">Value to be verified, as a string</param>
        /// <returns>bool</returns>
        public override bool IsValidValue(object value) { return Level.IsValidValue(value); }

        /// <summary>
        /// Resets HasChanged to false
        /// </summary>
        public void ResetHasChanged()
        {
            // Clears the shape's flag and then each child's, so Changed reports false until the
            // next edit.
            HasChanged = false;
            Level.ResetHasChanged();
            Timing.ResetHasChanged();
        }

        /// <summary>
        /// Set the properties onto the instrument
        /// </summary>
        public override string SetInstrument(GenericInstrument settings)
        {
            // Notices from children while commands are built are held until EndInit.
            BeginInit();

            string cmd = "";

            // Command order is level, then timing, then anything the base adds; the base adds
            // nothing here.
            cmd += Level.SetInstrument(settings);
            cmd += Timing.SetInstrument(settings);

            cmd += base.SetInstrument(settings);

            // Settings is raised once after all commands are built, not once per child.
            RaisePropertyChanged("Settings");

            EndInit();

            return cmd;
        }
    }
}
